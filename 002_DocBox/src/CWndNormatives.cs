using System;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using System.Runtime.InteropServices;

internal partial class CWndNormatives : CWindow
{
  public delegate void LastRowDelegate();

  public class TNormative
  {
    public int m_iItem;
    public bool m_bNett;
    public decimal m_iAmount;
    public decimal m_iOriginalValue;
    public decimal m_iOutputTaxPercent;
    public decimal m_iTotal;
  }

  /// <summary>
  /// Pairs a movable container with the touch menu inside it. The dictionary key is also used in
  /// the saved option element name.
  /// </summary>
  public class TTouchMenu
  {
    public CMovableControl m_pTouchContainer;
    public CTouchScreen m_pTouchMenu;
  }

  public static CWndNormatives m_pInstance;

  public ValueType m_iTouchKeyboard;

  public ValueType m_iOffice;

  public List<TNormative> m_aNormatives;

  public readonly Dictionary<int, TTouchMenu> m_pTouchMenus;

  public CPanel m_pLayout;

  public CDataGridView m_pDataGrid;

  public CMovableControl m_pDataGridContainer;

  public CPictureBox m_pLockContainer;

  public CPictureBox m_pResetContainer;

  public ToolTip m_pToolTip;

  public bool m_bContainerLocked;

  public Hashtable m_pRTouchKeyboards;

  public ArrayList m_aShortcuts;

  public CButton m_pAmount;

  public CButton m_pItem;

  public CButton m_pAmountIncrement;

  public CButton m_pFinish;

  private void ReleaseResources()
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  /// <summary>
  /// Created lazily on first access. If the constructor throws, the error is reported and null is
  /// returned, and the next access tries again.
  /// </summary>
  public static CWndNormatives Instance
  {
    get
    {
      string xT;
      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CWndNormatives();
        }
      }
      catch (Exception ex)
      {
        xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(xT);
        CDebug.Write(xT);
        CDebug.SendMail("Debug report", xT);
        CDebug.Show(xT, CDebug.Error);
      }
      return m_pInstance;
    }
  }

  public void LockContainer([MarshalAs(UnmanagedType.U1)] bool bLock)
  {
    string xT;
    try
    {
      m_pDataGridContainer.m_bLocked = bLock;
      if (!bLock)
      {
        m_pDataGrid.AllowUserToResizeColumns = true;
      }
      else
      {
        m_pDataGrid.AllowUserToResizeColumns = false;
      }
      foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
      {
        rE.Value.m_pTouchContainer.m_bLocked = bLock;
      }
      if (bLock)
      {
        m_pLockContainer.Image = (Image)CImage.FromStream(CResources.GetBase64Resource("lock.gif.b64", "RCDATA"));
        m_pToolTip.SetToolTip((Control)m_pLockContainer, CTranslator.Translate("WndNormatives_4D07B3D9", "Odkleni Touch tipkovnico"));
        m_pLayout["pResetContainer"].m_bVisible = false;
        // A fixed border stops resizing while locked; unlocking makes the window sizable and shows
        // the reset button.
        FormBorderStyle = FormBorderStyle.FixedDialog;
      }
      else
      {
        m_pLockContainer.Image = (Image)CImage.FromStream(CResources.GetBase64Resource("unlock.gif.b64", "RCDATA"));
        m_pToolTip.SetToolTip((Control)m_pLockContainer, CTranslator.Translate("WndNormatives_4D07B274", "Zakleni Touch tipkovnico"));
        m_pLayout["pResetContainer"].m_bVisible = true;
        FormBorderStyle = FormBorderStyle.Sizable;
      }
      // The flag changes only after every step above succeeds; OnSubmit toggles from it.
      m_bContainerLocked = bLock;
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void RememberTouchMenuPositions()
  {
    string text;
    string format;
    CMovableControl value;
    string text2;
    string text3;
    try
    {
      XmlElement xmlElement = GetOptions();
      // Full-screen and normal mode each keep their own saved layout under Positions.
      if (CWndManager.Instance.m_bFullScreen)
      {
        text = "FullScreen";
      }
      else
      {
        text = "Normal";
      }
      // Positions and the mode element must already exist. If they do not, the indexer yields
      // null, and the exception is caught and reported.
      if (xmlElement["Positions"][text]["DataGrid"] == null)
      {
        xmlElement["Positions"][text].AppendChild(COptions.m_pOptions.CreateElement("DataGrid"));
      }
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iLeft", CXml.ObjToXml(m_pDataGridContainer.Left));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iTop", CXml.ObjToXml(m_pDataGridContainer.Top));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iWidth", CXml.ObjToXml(m_pDataGridContainer.Width));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iHeight", CXml.ObjToXml(m_pDataGridContainer.Height));
      if (xmlElement["Positions"][text]["DataGrid"]["Columns"] == null)
      {
        xmlElement["Positions"][text]["DataGrid"].AppendChild(COptions.m_pOptions.CreateElement("Columns"));
      }
      for (int i = 0; i < m_pDataGrid.Columns.Count; i++)
      {
        DataGridViewColumn dataGridViewColumn = m_pDataGrid.Columns[i];
        // Column widths are stored as attributes named after each column, for example Columns
        // iPrice="80".
        xmlElement["Positions"][text]["DataGrid"]["Columns"].SetAttribute(dataGridViewColumn.Name, CXml.ObjToXml(dataGridViewColumn.Width));
      }
      foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
      {
        int key = rE.Key;
        // Key 2 gives the element name "TouchMenu2", so keys must stay stable to match saved
        // positions.
        format = string.Format("TouchMenu{0}", key);
        value = rE.Value.m_pTouchContainer;
        if (xmlElement["Positions"][text][format] == null)
        {
          xmlElement["Positions"][text].AppendChild(COptions.m_pOptions.CreateElement(format));
        }
        xmlElement["Positions"][text][format].SetAttribute("iLeft", CXml.ObjToXml(value.Left));
        xmlElement["Positions"][text][format].SetAttribute("iTop", CXml.ObjToXml(value.Top));
        xmlElement["Positions"][text][format].SetAttribute("iWidth", CXml.ObjToXml(value.Width));
        xmlElement["Positions"][text][format].SetAttribute("iHeight", CXml.ObjToXml(value.Height));
      }
      // Options are written once, after every element is updated.
      COptions.SaveOptions();
    }
    catch (Exception ex)
    {
      text2 = ex.Message;
      text3 = text2;
      text2 = text3 + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(text2);
      CDebug.Write(text2);
      CDebug.SendMail("Debug report", text2);
      CDebug.Show(text2, CDebug.Error);
    }
  }

  public void SetRowByItem(DataGridViewRow pRow, ValueType iItem, [MarshalAs(UnmanagedType.U1)] bool bReadOnly)
  {
    string xT;
    try
    {
      // Forwards with the fourth argument fixed to true.
      SetRowByItem(pRow, iItem, bReadOnly, true);
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void CalculateTotal()
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void LastRow()
  {
    string xT;
    try
    {
      // If the pending edit fails validation, the grid is left untouched.
      if (!m_pDataGrid.EndEdit())
      {
        return;
      }
      if (m_pDataGrid.Rows.Count == 0)
      {
        AddRow();
      }
      // AddRow reuses an empty last row, so after the first call this check sees that row as empty
      // and adds nothing more.
      if (!RowIsEmpty(m_pDataGrid.Rows.Count - 1))
      {
        AddRow();
      }
      m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", m_pDataGrid.Rows.Count - 1];
      m_pDataGrid.BeginEdit(selectAll: true);
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public DataGridViewRow AddRow([MarshalAs(UnmanagedType.U1)] bool bCalculateTotal)
  {
    DataGridViewRow dataGridViewRow = null;
    string xT;
    DataGridViewRow result;
    try
    {
      // A trailing empty row is reused rather than a second blank one added, so repeated calls
      // leave at most one blank row at the end.
      if (m_pDataGrid.Rows.Count > 0 && RowIsEmpty(m_pDataGrid.Rows.Count - 1))
      {
        result = m_pDataGrid.Rows[m_pDataGrid.Rows.Count - 1];
      }
      else
      {
        int index = m_pDataGrid.Rows.Add();
        dataGridViewRow = m_pDataGrid.Rows[index];
        SetRowByItem(dataGridViewRow, null, false);
        // Taxes are initialised only when the row holds an XmlElement item; a blank row has none.
        if (dataGridViewRow.Cells["pXmlItem"].Value is XmlElement)
        {
          InitializeTaxes(dataGridViewRow);
        }
        CalculateRow(dataGridViewRow);
        // Passing false lets a caller add several rows and compute the total once afterwards.
        if (bCalculateTotal)
        {
          CalculateTotal();
        }
        result = dataGridViewRow;
      }
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
      // On failure this returns the new row if one was already added, otherwise null.
      result = dataGridViewRow;
    }
    return result;
  }

  public DataGridViewRow AddRow()
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
    return AddRow(bCalculateTotal: true);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public bool RowIsEmpty(DataGridViewRow pRow)
  {
    string xT;
    bool result;
    try
    {
      // A row counts as empty exactly when its iItem cell is null; other cells are ignored. On
      // error it is treated as empty.
      if (pRow.Cells["iItem"].Value != null)
      {
        result = false;
      }
      else
      {
        result = true;
      }
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
      result = true;
    }
    return result;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  public bool RowIsEmpty(int iRow)
  {
    string xT;
    bool result;
    try
    {
      // An index out of range throws here and is reported, and the row is then treated as empty.
      if (m_pDataGrid["iItem", iRow].Value != null)
      {
        result = false;
      }
      else
      {
        result = true;
      }
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
      result = true;
    }
    return result;
  }

  public void InitializeTaxes(DataGridViewRow pRow)
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void DeleteCurrentRow()
  {
    DataGridViewRow dataGridViewRow;
    string xT;
    try
    {
      if (!m_pDataGrid.EndEdit())
      {
        return;
      }
      if (m_pDataGrid.CurrentRow != null)
      {
        dataGridViewRow = null;
        // The current row being empty means the cursor is on the trailing entry row, so the row
        // above it is deleted instead. On the first row nothing is deleted.
        if (RowIsEmpty(m_pDataGrid.CurrentRow.Index))
        {
          if (m_pDataGrid.CurrentRow.Index > 0)
          {
            dataGridViewRow = m_pDataGrid.Rows[m_pDataGrid.CurrentRow.Index - 1];
          }
        }
        else
        {
          dataGridViewRow = m_pDataGrid.CurrentRow;
        }
        if (dataGridViewRow != null)
        {
          // A read-only cipher cell marks the row as undeletable; the user sees an error and the
          // row stays.
          if (dataGridViewRow.Cells["sCipher"].ReadOnly)
          {
            CDebug.Show(CTranslator.Translate("WndNormatives_4D777DA8", "Artikla ni mogoče izbrisati."), CDebug.Error);
          }
          else
          {
            m_pDataGrid.Rows.Remove(dataGridViewRow);
          }
        }
        // LastRow restores an empty trailing row and moves focus to it after the removal.
        LastRow();
      }
      if (m_pDataGrid.Rows.Count == 0)
      {
        AddRow();
      }
      CalculateTotal();
      // If CurrentRow is null here, the exception is caught and reported, and no cell is focused.
      m_pDataGrid.CurrentCell = m_pDataGrid["sCipher", m_pDataGrid.CurrentRow.Index];
      m_pDataGrid.BeginEdit(selectAll: true);
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void OnShown(object sender, EventArgs e)
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void OnClosed(object sender, EventArgs e)
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void OnResize(object sender, EventArgs e)
  {
    string xT;
    try
    {
      // The maximized flag is always saved. Width and height are saved only in the normal state,
      // so restoring later reuses the last unmaximized size.
      bool flag = WindowState == FormWindowState.Maximized;
      COptions.m_pOptions["Options"]["WndNormatives"].SetAttribute("bMaximized", CXml.ObjToXml(flag));
      if (!flag)
      {
        COptions.m_pOptions["Options"]["WndNormatives"].SetAttribute("iWidth", CXml.ObjToXml(base.Width));
        COptions.m_pOptions["Options"]["WndNormatives"].SetAttribute("iHeight", CXml.ObjToXml(base.Height));
      }
      COptions.SaveOptions();
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public override void OnSubmit(object sender, EventArgs e)
  {
    string xT;
    try
    {
      if (sender == (object)m_pLockContainer)
      {
        LockContainer(!m_bContainerLocked);
        if (m_bContainerLocked)
        {
          // Positions are persisted only on locking, so moves made while unlocked are kept only
          // once the user locks again.
          RememberTouchMenuPositions();
        }
      }
      else if (sender == (object)m_pResetContainer)
      {
        XmlElement options = GetOptions();
        // Only the Normal layout is cleared; the FullScreen layout keeps its saved positions.
        options["Positions"].RemoveChild(options["Positions"]["Normal"]);
        options["Positions"].AppendChild(COptions.m_pOptions.CreateElement("Normal"));
        COptions.SaveOptions();
        // This runs after saving so the menus are laid out from the now-empty Normal element.
        PositionTouchMenu();
      }
      // The base handler runs for every sender, including the lock and reset buttons.
      base.OnSubmit(sender, e);
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void OnClosing(object sender, CancelEventArgs e)
  {
    string xT;
    try
    {
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  public void OnFormClosing(object sender, FormClosingEventArgs e)
  {
    string xT;
    try
    {
      // Only a close started by the user asks for confirmation; closes started by the system or by
      // code skip the question.
      if (e.CloseReason != CloseReason.UserClosing)
      {
        return;
      }
      int num = 0;
      int num2 = 0;
      while (num2 < m_pDataGrid.Rows.Count)
      {
        // Only rows with an item count, so the blank entry row alone never triggers the question.
        if (!RowIsEmpty(m_pDataGrid.Rows[num2]))
        {
          num++;
        }
        num2++;
      }
      // The question defaults to false; declining it cancels the close.
      if (num > 0 && !CDebug.Question(CTranslator.Translate("WndNormatives_560A2AE3", "Ali ste prepričani, da želite razveljaviti spremembe?"), CDebug.Warning, false))
      {
        e.Cancel = true;
      }
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
    }
  }

  protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    if (disposing)
    {
      try
      {
        // base.Dispose runs in finally so the form is disposed even if releasing resources throws.
        ReleaseResources();
      }
      finally
      {
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
