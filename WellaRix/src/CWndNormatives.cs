/*
 * Keeps a list of products with amounts, entered by typed cipher, by choice in CWndItems (F2) or
 * by keys of touch menus, each product looked up with a GetItems request. LastRow puts one empty
 * entry row at the end, and AddRow reuses that row instead of adding a second; a row counts as
 * filled once its hidden iItem cell is set. OnLoad builds the menus from GetTouchKeyboards and the
 * rows from m_aNormatives, and F12 writes the filled rows back. The list's place, its column
 * widths and the menu places are saved per screen mode when the containers lock, and
 * PositionTouchMenu reads them back.
 */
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

  /// <summary>
  /// One filled row as F12 hands it back; OnLoad reads only m_iItem and m_iAmount from it.
  /// </summary>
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
  /// Pairs a container with the touch screen inside it, one for each keyboard shown, kept in
  /// m_pTouchMenus.
  /// </summary>
  public class TTouchMenu
  {
    public CMovableControl m_pTouchContainer;
    public CTouchScreen m_pTouchMenu;
  }

  /// <summary>
  /// The single window, made by Instance on first use or set by the first run of the constructor.
  /// </summary>
  public static CWndNormatives m_pInstance;

  /// <summary>
  /// Compared by Equals with the int keys of m_pRTouchKeyboards, so it has to box an int to match
  /// any keyboard.
  /// </summary>
  public ValueType m_iTouchKeyboard;

  /// <summary>
  /// Handed to CWndItems before F2 shows it.
  /// </summary>
  public ValueType m_iOffice;

  /// <summary>
  /// Input and output of the dialog; F12 replaces it with a new list rather than changing the one
  /// the opener set.
  /// </summary>
  public List<TNormative> m_aNormatives;

  /// <summary>
  /// Shown touch menus by keyboard id; the order the dictionary yields them is also the order of
  /// their default slots in PositionTouchMenu.
  /// </summary>
  public readonly Dictionary<int, TTouchMenu> m_pTouchMenus;

  public CPanel m_pLayout;

  public CDataGridView m_pDataGrid;

  public CMovableControl m_pDataGridContainer;

  public CPictureBox m_pLockContainer;

  public CPictureBox m_pResetContainer;

  public ToolTip m_pToolTip;

  /// <summary>
  /// The state LockContainer set last; OnSubmit toggles from it.
  /// </summary>
  public bool m_bContainerLocked;

  /// <summary>
  /// Each keyboard element of the last GetTouchKeyboards response, keyed by its iTouchKeyboard as
  /// int; sub-menu keys and the return of a menu to its own keyboard look up here.
  /// </summary>
  public Hashtable m_pRTouchKeyboards;

  /// <summary>
  /// Holds the F2, F3, F5 and F12 buttons.
  /// </summary>
  public ArrayList m_aShortcuts;

  public CButton m_pAmount;

  public CButton m_pItem;

  public CButton m_pAmountIncrement;

  public CButton m_pFinish;

  /// <summary>
  /// Called from Dispose(true) before the base disposal.
  /// </summary>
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
  /// Creates the window on first use; later calls return the same object.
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
        // Every method here reports a failure the same way: the message, the exception's stack and
        // the current stack go to CDebug.Debug, Write, SendMail and Show, and the method then goes
        // on after the try.
        xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(xT);
        CDebug.Write(xT);
        CDebug.SendMail("Debug report", xT);
        CDebug.Show(xT, CDebug.Error);
      }
      // If creation threw, m_pInstance is returned as it stands, which can be null.
      return m_pInstance;
    }
  }

  public void LockContainer([MarshalAs(UnmanagedType.U1)] bool bLock)
  {
    string xT;
    try
    {
      // The list's container and each touch container get the same m_bLocked value.
      m_pDataGridContainer.m_bLocked = bLock;
      // Column resizing follows the lock, allowed only while unlocked, so widths saved on locking
      // can't change until the next unlock.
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
      // Locked gives the lock icon, a hidden reset cell and a fixed border; unlocked gives the
      // other icon, a visible reset cell and a sizable window.
      if (bLock)
      {
        m_pLockContainer.Image = (Image)CImage.FromStream(CResources.GetBase64Resource("lock.gif.b64", "RCDATA"));
        m_pToolTip.SetToolTip((Control)m_pLockContainer, CTranslator.Translate("WndNormatives_4D07B3D9", "Odkleni Touch tipkovnico"));
        m_pLayout["pResetContainer"].m_bVisible = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
      }
      else
      {
        m_pLockContainer.Image = (Image)CImage.FromStream(CResources.GetBase64Resource("unlock.gif.b64", "RCDATA"));
        m_pToolTip.SetToolTip((Control)m_pLockContainer, CTranslator.Translate("WndNormatives_4D07B274", "Zakleni Touch tipkovnico"));
        m_pLayout["pResetContainer"].m_bVisible = true;
        FormBorderStyle = FormBorderStyle.Sizable;
      }
      // Set last, so OnSubmit reads the new state right after the call, and an exception earlier
      // leaves the old value.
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
      // GetOptions makes Positions/Normal and Positions/FullScreen when missing, so the mode
      // lookups below find their element.
      XmlElement xmlElement = GetOptions();
      // Positions are kept apart per screen mode; PositionTouchMenu chooses the element by the
      // same flag.
      if (CWndManager.Instance.m_bFullScreen)
      {
        text = "FullScreen";
      }
      else
      {
        text = "Normal";
      }
      if (xmlElement["Positions"][text]["DataGrid"] == null)
      {
        xmlElement["Positions"][text].AppendChild(COptions.m_pOptions.CreateElement("DataGrid"));
      }
      // Bounds go into iLeft, iTop, iWidth and iHeight; PositionTouchMenu hands this element to
      // CMovableControl.Place.
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iLeft", CXml.ObjToXml(m_pDataGridContainer.Left));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iTop", CXml.ObjToXml(m_pDataGridContainer.Top));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iWidth", CXml.ObjToXml(m_pDataGridContainer.Width));
      xmlElement["Positions"][text]["DataGrid"].SetAttribute("iHeight", CXml.ObjToXml(m_pDataGridContainer.Height));
      if (xmlElement["Positions"][text]["DataGrid"]["Columns"] == null)
      {
        xmlElement["Positions"][text]["DataGrid"].AppendChild(COptions.m_pOptions.CreateElement("Columns"));
      }
      // One attribute per column, named as the column (iItem, sCipher and so on) and holding its
      // width; hidden columns are included, and PositionTouchMenu restores widths by the same
      // names.
      for (int i = 0; i < m_pDataGrid.Columns.Count; i++)
      {
        DataGridViewColumn dataGridViewColumn = m_pDataGrid.Columns[i];
        xmlElement["Positions"][text]["DataGrid"]["Columns"].SetAttribute(dataGridViewColumn.Name, CXml.ObjToXml(dataGridViewColumn.Width));
      }
      foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
      {
        int key = rE.Key;
        // Element name per keyboard, e.g. key 3 gives TouchMenu3, the name PositionTouchMenu looks
        // up.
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

  /// <summary>
  /// Same as the four-argument form with bSetAmount true, so an item that is found starts with
  /// amount 1.
  /// </summary>
  public void SetRowByItem(DataGridViewRow pRow, ValueType iItem, [MarshalAs(UnmanagedType.U1)] bool bReadOnly)
  {
    string xT;
    try
    {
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
      // If the grid can't commit the current edit, nothing moves and the user stays in the cell
      // being edited.
      if (!m_pDataGrid.EndEdit())
      {
        return;
      }
      // An empty grid first gets a row; that row is empty, so the next check adds no second one
      // and at most one row is added per call.
      if (m_pDataGrid.Rows.Count == 0)
      {
        AddRow();
      }
      // A filled last row gets an empty entry row after it.
      if (!RowIsEmpty(m_pDataGrid.Rows.Count - 1))
      {
        AddRow();
      }
      // Focus goes to the cipher cell of the last row with its text selected, ready for the next
      // cipher.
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
      // An empty last row is returned as it is, with no recalculation, so repeated calls don't
      // pile up empty rows.
      if (m_pDataGrid.Rows.Count > 0 && RowIsEmpty(m_pDataGrid.Rows.Count - 1))
      {
        result = m_pDataGrid.Rows[m_pDataGrid.Rows.Count - 1];
      }
      else
      {
        int index = m_pDataGrid.Rows.Add();
        dataGridViewRow = m_pDataGrid.Rows[index];
        // The new row is cleared through SetRowByItem with no item, which leaves every visible
        // cell null and the cipher editable.
        SetRowByItem(dataGridViewRow, null, false);
        if (dataGridViewRow.Cells["pXmlItem"].Value is XmlElement)
        {
          InitializeTaxes(dataGridViewRow);
        }
        CalculateRow(dataGridViewRow);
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
      // On failure the row made so far, or null when none was added, goes back to the caller.
      result = dataGridViewRow;
    }
    return result;
  }

  /// <summary>
  /// Used by LastRow and DeleteCurrentRow; adds or reuses the entry row with bCalculateTotal true.
  /// </summary>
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
      // A row is empty exactly when its hidden iItem cell is null; SetRowByItem sets it only for
      // an item the server returned, so a cipher typed but not found leaves the row empty.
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
      // A row whose cell can't be read counts as empty.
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
      // Same test by row index; an index out of range throws inside and so reports the row as
      // empty.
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
      // An edit that can't be committed stops the whole delete.
      if (!m_pDataGrid.EndEdit())
      {
        return;
      }
      if (m_pDataGrid.CurrentRow != null)
      {
        dataGridViewRow = null;
        // On the empty entry row F4 deletes the row above it instead, e.g. with rows A, B and the
        // empty row current, B is removed; on a first row that is empty, nothing is deleted.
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
          // Rows filled with bReadOnly true keep their cipher locked and are refused here with a
          // message.
          if (dataGridViewRow.Cells["sCipher"].ReadOnly)
          {
            CDebug.Show(CTranslator.Translate("WndNormatives_4D777DA8", "Artikla ni mogoče izbrisati."), CDebug.Error);
          }
          else
          {
            m_pDataGrid.Rows.Remove(dataGridViewRow);
          }
        }
        // LastRow restores the trailing empty row and puts focus on it before the checks below.
        LastRow();
      }
      // Covers a grid left with no rows, e.g. when no row was current.
      if (m_pDataGrid.Rows.Count == 0)
      {
        AddRow();
      }
      CalculateTotal();
      // Focus moves to the cipher cell of whatever row is now current.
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
      // The maximized flag is saved on every resize, the size only when not maximized, so the
      // constructor can restore the normal size and then maximize.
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
        // Changing to locked saves the arrangement made while unlocked; unlocking saves nothing.
        LockContainer(!m_bContainerLocked);
        if (m_bContainerLocked)
        {
          RememberTouchMenuPositions();
        }
      }
      else if (sender == (object)m_pResetContainer)
      {
        XmlElement options = GetOptions();
        // Reset empties only the saved Normal positions, so in normal mode PositionTouchMenu falls
        // back to its default halves, while FullScreen positions stay.
        options["Positions"].RemoveChild(options["Positions"]["Normal"]);
        options["Positions"].AppendChild(COptions.m_pOptions.CreateElement("Normal"));
        COptions.SaveOptions();
        PositionTouchMenu();
      }
      // Both picture boxes and any other sender go on to the base handler.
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
      // Only a close by the user asks; other close reasons pass without a question.
      if (e.CloseReason != CloseReason.UserClosing)
      {
        return;
      }
      // Counts filled rows; the empty entry row doesn't count, so an untouched list closes without
      // asking.
      int num = 0;
      int num2 = 0;
      while (num2 < m_pDataGrid.Rows.Count)
      {
        if (!RowIsEmpty(m_pDataGrid.Rows[num2]))
        {
          num++;
        }
        num2++;
      }
      if (num > 0 && !CDebug.Question(CTranslator.Translate("WndNormatives_560A2AE3", "Ali ste prepričani, da želite razveljaviti spremembe?"), CDebug.Warning, false))
      {
        // Declining the question keeps the window open.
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
        ReleaseResources();
      }
      finally
      {
        // Base disposal sits in finally, so it runs even when ReleaseResources throws.
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }

  /// <summary>
  /// Touch-style entry of the products whose normatives a production order spends: the list of
  /// products (cipher or touch key, amount) in a movable container and the touch menus of the
  /// touch keyboards beside it. The opener sets m_iOffice, m_iTouchKeyboard (null: every root
  /// keyboard) and m_aNormatives; F12 ends with OK and the list back in m_aNormatives.
  /// </summary>
  public CWndNormatives()
  {
    // Made before the try and the early return, so m_pTouchMenus is never null, not even on an
    // instance that skipped setup.
    m_pTouchMenus = new Dictionary<int, TTouchMenu>();
    string xT;
    try
    {
      // Only one window is ever built; a second construction returns empty.
      if (m_pInstance != null)
      {
        return;
      }
      m_pInstance = this;

      Text = CTranslator.Translate("WndNormatives_TITLE", "Normativi");
      // 900 by 600 unless both iWidth and iHeight were saved by OnResize.
      Size = new Size(900, 600);
      m_aNormatives = new List<TNormative>();
      m_pRTouchKeyboards = new Hashtable();
      m_aShortcuts = new ArrayList();
      XmlElement pOptions = GetOptions();
      if (pOptions.GetAttribute("iWidth") != "" && pOptions.GetAttribute("iHeight") != "")
      {
        Size = new Size((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
      }
      // Maximized only when bMaximized is saved as true; a missing attribute keeps the normal
      // state.
      if (pOptions.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized")))
      {
        WindowState = FormWindowState.Maximized;
      }
      // Handlers are wired once, here, on the single instance.
      Load += new EventHandler(OnLoad);
      Shown += new EventHandler(OnShown);
      Closed += new EventHandler(OnClosed);
      Closing += new CancelEventHandler(OnClosing);
      FormClosing += new FormClosingEventHandler(OnFormClosing);
      Resize += new EventHandler(OnResize);
      KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // Cell ids name the areas used below: pWorkspace holds the list and the touch menus, and the
      // 30px bottom row holds the shortcuts, the reset box and the lock box; LockContainer shows
      // and hides pResetContainer.
      m_pLayout.Initialize(
        "<table>" +
          "<tr height=\"*\">" +
            "<td width=\"*\" id=\"pWorkspace\"></td>" +
          "</tr>" +
          "<tr height=\"30px\">" +
            "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcuts\"></td>" +
            "<td width=\"30px\" bgcolor=\"#808080\" id=\"pResetContainer\"></td>" +
            "<td width=\"30px\" bgcolor=\"#808080\" id=\"pLockContainer\"></td>" +
          "</tr>" +
        "</table>");
      Controls.Add(m_pLayout);

      m_pToolTip = new ToolTip();

      m_pDataGridContainer = new CMovableControl();
      m_pLayout["pWorkspace"].Controls.Add(m_pDataGridContainer);
      // The list and the touch menus are placed again whenever the workspace changes its size.
      m_pLayout["pWorkspace"].m_pPanel.Resize += new EventHandler(OnWorkspaceResize);
      m_pDataGrid = new CDataGridView();
      m_pDataGrid.Dock = DockStyle.Fill;
      // Users can't add or delete rows in the grid itself; rows change only through AddRow,
      // AddItem, DeleteCurrentRow and Rows.Clear.
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      // OnCellEndEdit looks up a typed cipher and recalculates the row.
      m_pDataGrid.CellEndEdit += new DataGridViewCellEventHandler(OnCellEndEdit);
      m_pDataGridContainer.Controls.Add(m_pDataGrid);
      // Hidden columns carry the row's state: iItem (tested by RowIsEmpty), pXmlItem (the GetItems
      // element) and bNett.
      CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
      pColumn.Visible = false;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("pXmlItem", "pXmlItem", typeof(object), null);
      pColumn.Visible = false;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("bNett", "bNett", typeof(bool), null);
      pColumn.Visible = false;
      m_pDataGrid.Columns.Add(pColumn);
      // Column names serve as keys for cell access across the class and as attribute names for the
      // saved widths.
      pColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndNormatives_CIPHER", "Šifra"), typeof(string), null);
      pColumn.m_bMarked = true;
      pColumn.Width = 80;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndNormatives_ITEM", "Artikel"), typeof(string), null);
      pColumn.ReadOnly = true;
      pColumn.Width = 160;
      m_pDataGrid.Columns.Add(pColumn);
      // Besides the cipher, the amount is the only visible column left editable; it shows four
      // decimals.
      pColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndNormatives_AMOUNT", "Količina"), typeof(decimal), "N4");
      pColumn.Width = 70;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("WndNormatives_UNIT", "Enota"), typeof(string), null);
      pColumn.ReadOnly = true;
      pColumn.Width = 40;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("iOriginalValue", CTranslator.Translate("WndNormatives_VALUE", "MP cena"), typeof(decimal), "N2");
      pColumn.ReadOnly = true;
      pColumn.Width = 70;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("iOutputTaxPercent", CTranslator.Translate("WndNormatives_TAX", "DDV"), typeof(decimal), "N2");
      pColumn.ReadOnly = true;
      pColumn.Width = 50;
      m_pDataGrid.Columns.Add(pColumn);
      pColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndNormatives_TOTAL", "Znesek"), typeof(decimal), "N2");
      pColumn.ReadOnly = true;
      pColumn.Width = 80;
      m_pDataGrid.Columns.Add(pColumn);

      FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
      pShortcuts.Dock = DockStyle.Fill;
      m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
      // The keys passed here match the cases handled in OnKeyDown.
      m_pItem = AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("WndNormatives_ITEMLOWER", "artikel"));
      m_pAmount = AddShortcutButton(pShortcuts, Keys.F3, CTranslator.Translate("WndNormatives_AMOUNTLOWER", "količina"));
      m_pAmountIncrement = AddShortcutButton(pShortcuts, Keys.F5, CTranslator.Translate("WndNormatives_AMOUNTINCREMENT", "količina +1"));
      AddShortcutButton(pShortcuts, Keys.F4, CTranslator.Translate("WndNormatives_DELETELOWER", "briši art."));
      m_pFinish = AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("WndNormatives_FINISHLOWER", "zaključi"));
      m_aShortcuts.AddRange(new object[] { m_pItem, m_pAmount, m_pAmountIncrement, m_pFinish });

      m_pResetContainer = new CPictureBox();
      // A blank 24 by 24 image; the lock box gets its image and tooltip from LockContainer, which
      // OnLoad calls.
      m_pResetContainer.Image = new Bitmap(24, 24);
      // Both boxes share OnSubmit, which tells them apart by sender.
      m_pResetContainer.Submit += new EventHandler(OnSubmit);
      m_pToolTip.SetToolTip(m_pResetContainer, CTranslator.Translate("WndNormatives_RESET", "Ponastavi postavitev"));
      m_pLayout["pResetContainer"].Controls.Add(m_pResetContainer);
      m_pLockContainer = new CPictureBox();
      m_pLockContainer.Submit += new EventHandler(OnSubmit);
      m_pLayout["pLockContainer"].Controls.Add(m_pLockContainer);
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
  /// Options/WndNormatives with its Positions/Normal and Positions/FullScreen elements, made
  /// when missing.
  /// </summary>
  public XmlElement GetOptions()
  {
    string xT;
    try
    {
      // This element also carries iWidth, iHeight and bMaximized, written by OnResize.
      XmlElement pOptions = COptions.m_pOptions["Options"]["WndNormatives"];
      if (pOptions == null)
      {
        pOptions = COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("WndNormatives")) as XmlElement;
      }
      if (pOptions["Positions"] == null)
      {
        pOptions.AppendChild(COptions.m_pOptions.CreateElement("Positions"));
      }
      foreach (string sMode in new string[] { "Normal", "FullScreen" })
      {
        if (pOptions["Positions"][sMode] == null)
        {
          pOptions["Positions"].AppendChild(COptions.m_pOptions.CreateElement(sMode));
        }
      }
      return pOptions;
    }
    catch (Exception ex)
    {
      xT = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(xT);
      CDebug.Write(xT);
      CDebug.SendMail("Debug report", xT);
      CDebug.Show(xT, CDebug.Error);
      // Null on failure; callers that index into it then throw into their own catch.
      return null;
    }
  }

  /// <summary>
  /// Places the list and the touch menus where RememberTouchMenuPositions saved them for the
  /// current mode (full screen or normal). Without a saved place the list takes the left half
  /// and the touch menus share the right half one under another.
  /// </summary>
  public void PositionTouchMenu()
  {
    string xT;
    try
    {
      XmlElement pPositions = GetOptions()["Positions"][CWndManager.Instance.m_bFullScreen ? "FullScreen" : "Normal"];
      Size pSpace = m_pLayout["pWorkspace"].m_pPanel.Size;
      // Example: a workspace 801 by 600 gives the list a default of 400 by 600 at the left and
      // gives the menus 401 in width.
      int iHalf = pSpace.Width / 2;
      CMovableControl.Place(m_pDataGridContainer, pPositions["DataGrid"], new Rectangle(0, 0, iHalf, pSpace.Height));
      // Only columns with a saved width change; the others keep their current width.
      if (pPositions["DataGrid"] != null && pPositions["DataGrid"]["Columns"] != null)
      {
        foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
        {
          string sWidth = pPositions["DataGrid"]["Columns"].GetAttribute(pColumn.Name);
          if (sWidth != "")
          {
            pColumn.Width = (int)CXml.XmlToObj(typeof(int), sWidth);
          }
        }
      }
      // At least 1, so the division below can't be by zero; with 3 menus on a workspace 600 high,
      // each default slot is 200 high, at y 0, 200 and 400.
      int iCount = Math.Max(m_pTouchMenus.Count, 1);
      int iIndex = 0;
      foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
      {
        int iHeight = pSpace.Height / iCount;
        CMovableControl.Place(rE.Value.m_pTouchContainer, pPositions[string.Format("TouchMenu{0}", rE.Key)], new Rectangle(iHalf, iIndex * iHeight, pSpace.Width - iHalf, iHeight));
        iIndex++;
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

  public void OnWorkspaceResize(object sender, EventArgs e)
  {
    string xT;
    try
    {
      PositionTouchMenu();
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
  /// Puts the item iItem (GetItems) into a row: its cipher, title, unit, retail price and output
  /// tax, and with bSetAmount an amount of 1 (none for an empty row). A read-only row keeps its
  /// cipher (and can't be deleted). Null makes the row empty.
  /// </summary>
  public void SetRowByItem(DataGridViewRow pRow, ValueType iItem, [MarshalAs(UnmanagedType.U1)] bool bReadOnly, [MarshalAs(UnmanagedType.U1)] bool bSetAmount)
  {
    string xT;
    try
    {
      XmlElement pXmlItem = null;
      if (iItem != null)
      {
        // Each call sends one GetItems request for the id, even for a row that already holds that
        // item.
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
        pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(iItem));
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        pXmlItem = pResponse == null ? null : pResponse["Packet"]["Item"];
        // With no response or no Item element, a message is shown and the row is made empty below.
        if (pXmlItem == null)
        {
          CDebug.Show(CTranslator.Translate("WndNormatives_ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
        }
      }
      // iItem is kept only when the server returned the item, so RowIsEmpty is true for an unknown
      // id.
      pRow.Cells["iItem"].Value = pXmlItem == null ? null : iItem;
      pRow.Cells["pXmlItem"].Value = pXmlItem;
      // bNett is always false here; F12 hands it on as m_bNett.
      pRow.Cells["bNett"].Value = false;
      pRow.Cells["sCipher"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sCipher");
      pRow.Cells["sTitle"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sTitle");
      pRow.Cells["sUnit"].Value = pXmlItem == null ? null : pXmlItem.GetAttribute("sUnit");
      // An empty iValue leaves the price null, and CalculateRow then gives no total; the tax
      // percent follows the same rule.
      pRow.Cells["iOriginalValue"].Value = pXmlItem == null || pXmlItem.GetAttribute("iValue") == "" ? null : CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iValue"));
      pRow.Cells["iOutputTaxPercent"].Value = pXmlItem == null || pXmlItem.GetAttribute("iOutputTaxPercent") == "" ? null : CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iOutputTaxPercent"));
      // Without bSetAmount the amount cell keeps its value, even for an item that wasn't found, so
      // a typed amount survives a change of cipher.
      if (bSetAmount)
      {
        pRow.Cells["iAmount"].Value = pXmlItem == null ? null : (object)1m;
      }
      // Set on every call, on an emptied row too; DeleteCurrentRow tests this flag.
      pRow.Cells["sCipher"].ReadOnly = bReadOnly;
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
  /// The row's amount: its retail price times its amount, to the cent.
  /// </summary>
  public void CalculateRow(DataGridViewRow pRow)
  {
    string xT;
    try
    {
      // Both cells must hold decimals; an empty amount or price clears the total.
      if (pRow.Cells["iAmount"].Value is decimal && pRow.Cells["iOriginalValue"].Value is decimal)
      {
        // Math.Round with no mode rounds halves to even: 3 × 1.255 = 3.765 gives 3.76, and 0.125
        // gives 0.12.
        pRow.Cells["iTotal"].Value = Math.Round((decimal)pRow.Cells["iAmount"].Value * (decimal)pRow.Cells["iOriginalValue"].Value, 2);
      }
      else
      {
        pRow.Cells["iTotal"].Value = null;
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

  /// <summary>
  /// Puts the item iItem with iAmount into the list: into the trailing empty row, and a new empty
  /// row after it.
  /// </summary>
  private void AddItem(ValueType iItem, ValueType iAmount)
  {
    // Gives back the trailing empty row when there is one, otherwise a fresh empty row.
    DataGridViewRow pRow = AddRow(false);
    // The cipher being typed in the entry row (or the edit a first row starts as it becomes the
    // current cell) is dropped, or ending its edit would empty the row.
    m_pDataGrid.CancelEdit();
    m_pDataGrid.EndEdit();
    SetRowByItem(pRow, iItem, false);
    // An amount is set only on a row whose item was found; otherwise SetRowByItem's value stands,
    // 1 or null when not found.
    if (iAmount != null && pRow.Cells["iItem"].Value != null)
    {
      // Convert.ToDecimal takes any boxed number, e.g. an int 2 becomes 2m.
      pRow.Cells["iAmount"].Value = Convert.ToDecimal(iAmount);
    }
    CalculateRow(pRow);
    // LastRow also moves focus to the cipher of the new entry row.
    LastRow();
  }

  /// <summary>
  /// Fills the touch menus (the keyboard m_iTouchKeyboard, or every root keyboard, from
  /// GetTouchKeyboards), the list from m_aNormatives, locks the containers and places them.
  /// </summary>
  public void OnLoad(object sender, EventArgs e)
  {
    string xT;
    try
    {
      // Menus from an earlier load are removed and disposed, so loading again doesn't stack
      // copies.
      foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
      {
        m_pLayout["pWorkspace"].Controls.Remove(rE.Value.m_pTouchContainer);
        rE.Value.m_pTouchContainer.Dispose();
      }
      m_pTouchMenus.Clear();
      // The keyboard table is rebuilt from scratch on each load.
      m_pRTouchKeyboards.Clear();
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTouchKeyboards"));
      CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      // Without a response no keyboards are known, so no touch menus are shown.
      if (pResponse != null)
      {
        foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
        {
          if (pNode is XmlElement && pNode.Name == "TouchKeyboard")
          {
            // Keyed by the iTouchKeyboard attribute as int; a repeated id keeps the last element.
            m_pRTouchKeyboards[(int)CXml.XmlToObj(typeof(int), ((XmlElement)pNode).GetAttribute("iTouchKeyboard"))] = pNode;
          }
        }
      }
      foreach (DictionaryEntry rE in m_pRTouchKeyboards)
      {
        XmlElement pXmlTouchKeyboard = rE.Value as XmlElement;
        // With m_iTouchKeyboard set, only that keyboard is shown; otherwise each keyboard whose
        // bRoot reads as true is shown, and any other is skipped.
        bool bShown = m_iTouchKeyboard != null ? m_iTouchKeyboard.Equals(rE.Key) : CXml.XmlToObj(typeof(bool), pXmlTouchKeyboard.GetAttribute("bRoot")) as bool? == true;
        if (!bShown)
        {
          continue;
        }
        TTouchMenu pTouchMenu = new TTouchMenu();
        pTouchMenu.m_pTouchContainer = new CMovableControl();
        pTouchMenu.m_pTouchMenu = new CTouchScreen(0, 0, typeof(CTouchMenu.CKey));
        pTouchMenu.m_pTouchMenu.Submit += new CTouchScreen.TouchEventHandler(OnTouchSubmit);
        pTouchMenu.m_pTouchContainer.Controls.Add(pTouchMenu.m_pTouchMenu);
        m_pLayout["pWorkspace"].Controls.Add(pTouchMenu.m_pTouchContainer);
        // The key is the keyboard id; OnTouchSubmit uses it to return a menu to its own keyboard,
        // and RememberTouchMenuPositions uses it to name TouchMenu{id}.
        m_pTouchMenus[(int)rE.Key] = pTouchMenu;
        CTouchMenu.Show(pTouchMenu.m_pTouchMenu, pXmlTouchKeyboard);
      }

      // Rows are rebuilt from m_aNormatives, with one GetItems request per entry.
      m_pDataGrid.Rows.Clear();
      foreach (TNormative pNormative in m_aNormatives)
      {
        AddItem(pNormative.m_iItem, pNormative.m_iAmount);
      }
      // For an empty m_aNormatives this makes the single entry row.
      LastRow();
      // The window opens with the containers locked.
      LockContainer(true);
      // Placement runs after the menus exist, so each gets its saved or default slot.
      PositionTouchMenu();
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
  /// A touch key: an item key puts its item into the list (with the key's amount, else 1) and the
  /// menu returns to its own keyboard; a sub-menu key shows its keyboard.
  /// </summary>
  public void OnTouchSubmit(object sender, CTouchScreen.TouchEventArgs e)
  {
    string xT;
    try
    {
      CTouchMenu.CKey pKey = e.m_pKey as CTouchMenu.CKey;
      CTouchScreen pTouchMenu = sender as CTouchScreen;
      // Keys without a type, or events from other key classes, do nothing.
      if (pKey == null || pKey.m_iKeyType == null)
      {
        return;
      }
      if ((int)pKey.m_iKeyType == CTouchMenu.KeyType.Item && pKey.m_iItem != null)
      {
        AddItem(pKey.m_iItem, pKey.m_iAmount);
        foreach (KeyValuePair<int, TTouchMenu> rE in m_pTouchMenus)
        {
          // The menu that sent the key goes back to its own keyboard unless the key's Tag is
          // already that keyboard's element, compared by reference.
          if (rE.Value.m_pTouchMenu == pTouchMenu && pKey.Tag != m_pRTouchKeyboards[rE.Key])
          {
            CTouchMenu.Show(pTouchMenu, m_pRTouchKeyboards[rE.Key] as XmlElement);
          }
        }
      }
      else if ((int)pKey.m_iKeyType == CTouchMenu.KeyType.SubMenu && pKey.m_iTouchMenu != null && m_pRTouchKeyboards[(int)pKey.m_iTouchMenu] != null)
      {
        // Reached only when the sub-menu's keyboard is in m_pRTouchKeyboards; the same touch
        // screen shows it in place.
        CTouchMenu.Show(pTouchMenu, m_pRTouchKeyboards[(int)pKey.m_iTouchMenu] as XmlElement);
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

  /// <summary>
  /// A cipher typed into a row finds its item (GetItems sCipher); a changed amount is calculated.
  /// </summary>
  public void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
  {
    string xT;
    try
    {
      DataGridViewRow pRow = m_pDataGrid.Rows[e.RowIndex];
      // Only the cipher column starts a lookup; an edit in any column recalculates the row.
      if (m_pDataGrid.Columns[e.ColumnIndex].Name == "sCipher")
      {
        string sCipher = pRow.Cells["sCipher"].Value as string;
        ValueType iItem = null;
        // A blank cipher leaves iItem null, so the row is emptied.
        if (sCipher != null && sCipher.Trim() != "")
        {
          CCommunicationDocument pRequest = new CCommunicationDocument();
          pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
          pRequest["Packet"]["GetItems"].SetAttribute("sCipher", CXml.ObjToXml(sCipher.Trim()));
          CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
          if (pResponse == null || pResponse["Packet"]["Item"] == null)
          {
            CDebug.Show(CTranslator.Translate("WndNormatives_ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
          }
          else
          {
            // The lookup by cipher gives an id, and SetRowByItem then fetches the item again by
            // that id.
            iItem = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Item"].GetAttribute("iItem")) as ValueType;
          }
        }
        // The amount is set to 1 only while its cell is still empty, so an amount typed before the
        // cipher is kept.
        SetRowByItem(pRow, iItem, false, pRow.Cells["iAmount"].Value == null);
      }
      CalculateRow(pRow);
      CalculateTotal();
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
  /// F2 chooses the current row's item in CWndItems, F3 edits its amount, F5 adds one to it, F4
  /// deletes the row, F12 ends: the list goes to m_aNormatives and the window closes with OK.
  /// </summary>
  public void OnKeyDown(object sender, KeyEventArgs e)
  {
    string xT;
    try
    {
      // Read before the switch; F3 and F5 act on this row only when it holds an item.
      DataGridViewRow pRow = m_pDataGrid.CurrentRow;
      switch (e.KeyCode)
      {
        case Keys.F2:
          e.Handled = true;
          CWndItems pItems = CWndItems.Instance;
          // CWndItems gets the same office before it is shown.
          pItems.m_iOffice = m_iOffice;
          if (pItems.ShowDialog() == DialogResult.OK && pItems.m_pDataGrid.CurrentRow != null)
          {
            // The item chosen there is the current row of its grid; AddItem passes no amount, so a
            // found item gets 1.
            AddItem(pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType, null);
          }
          break;
        case Keys.F3:
          e.Handled = true;
          if (pRow != null && !RowIsEmpty(pRow))
          {
            m_pDataGrid.CurrentCell = pRow.Cells["iAmount"];
            m_pDataGrid.BeginEdit(true);
          }
          break;
        case Keys.F5:
          e.Handled = true;
          if (pRow != null && !RowIsEmpty(pRow))
          {
            // An amount that isn't a decimal counts as 0, so F5 then sets 1; e.g. 2.5 becomes 3.5.
            pRow.Cells["iAmount"].Value = (pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0) + 1;
            CalculateRow(pRow);
            CalculateTotal();
          }
          break;
        case Keys.F4:
          e.Handled = true;
          DeleteCurrentRow();
          break;
        case Keys.F12:
          e.Handled = true;
          // An edit that can't be committed keeps the window open with nothing handed back.
          if (!m_pDataGrid.EndEdit())
          {
            return;
          }
          m_aNormatives = new List<TNormative>();
          foreach (DataGridViewRow pItemRow in m_pDataGrid.Rows)
          {
            if (RowIsEmpty(pItemRow))
            {
              continue;
            }
            TNormative pNormative = new TNormative();
            pNormative.m_iItem = (int)pItemRow.Cells["iItem"].Value;
            // True only when the cell holds a boxed true; null counts as false.
            pNormative.m_bNett = true.Equals(pItemRow.Cells["bNett"].Value);
            // Any cell not holding a decimal is handed on as 0.
            pNormative.m_iAmount = pItemRow.Cells["iAmount"].Value is decimal ? (decimal)pItemRow.Cells["iAmount"].Value : 0;
            pNormative.m_iOriginalValue = pItemRow.Cells["iOriginalValue"].Value is decimal ? (decimal)pItemRow.Cells["iOriginalValue"].Value : 0;
            pNormative.m_iOutputTaxPercent = pItemRow.Cells["iOutputTaxPercent"].Value is decimal ? (decimal)pItemRow.Cells["iOutputTaxPercent"].Value : 0;
            pNormative.m_iTotal = pItemRow.Cells["iTotal"].Value is decimal ? (decimal)pItemRow.Cells["iTotal"].Value : 0;
            m_aNormatives.Add(pNormative);
          }
          // The entries now live in m_aNormatives (OnLoad shows them again), so closing asks
          // nothing about discarding them.
          m_pDataGrid.Rows.Clear();
          DialogResult = DialogResult.OK;
          break;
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
}
