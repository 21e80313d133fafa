using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CWndItems : CWindow
{

  /// <summary>
  /// Shared window created on first use by Instance. It is kept apart from the per-key windows in
  /// m_pInstances.
  /// </summary>
  public static CWndItems m_pInstance;

  /// <summary>
  /// Boxed filter values set by the caller before showing. Null means no filter. OnClosing clears
  /// all of them.
  /// </summary>
  public ValueType m_iOffice;

  public ValueType m_iOfficeToRegion;

  public ValueType m_iRegion;

  public string m_sLanguage;

  public ValueType m_iOfficeToLanguage;

  public ValueType m_bService;

  public ValueType m_iItem;

  public CTextBox m_pInput;

  public ValueType m_bSellable;

  public ValueType m_iPartner;

  public ValueType m_iPriceList;

  public ValueType m_iCashier;

  public CPanel m_pLayout;

  public CDataGridView m_pDataGrid;

  public Hashtable m_pStorages;

  public CTouchKeyboard m_pTouchKeyboard;

  public ArrayList m_aShortcuts;

  public ContextMenuStrip m_pMenu;

  public CButton m_pAdd;

  public CButton m_pUpdate;

  public Image m_pOfficesStock;

  public Image m_pEmptyImage;

  public Timer m_pTimer;

  /// <summary>
  /// One window per key, created by get_Instance. Entries are never removed here, so each window is
  /// reused for every later request with the same key.
  /// </summary>
  public static readonly Dictionary<object, CWndItems> m_pInstances = new Dictionary<object, CWndItems>();

  private void ReleaseResources()
  {
    try
    {
    }
    catch (Exception a)
    {
      // Every handler reports errors the same way: exception text, its stack, then the current
      // stack, written to the debug log and file, mailed, and shown.
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  /// <summary>
  /// Creates the window the first time a key is requested; later calls with that key return the
  /// same object.
  /// </summary>
  public static CWndItems get_Instance(object pKey)
  {
    try
    {
      if (!m_pInstances.ContainsKey(pKey))
      {
        m_pInstances[pKey] = new CWndItems();
      }
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
    CWndItems c = m_pInstances[pKey];
    return c;
  }

  /// <summary>
  /// The window is reused between dialogs, so caller-set fields last until OnClosing clears them.
  /// </summary>
  public static CWndItems Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CWndItems();
        }
      }
      catch (Exception a)
      {
        string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(b);
        CDebug.Write(b);
        CDebug.SendMail("Debug report", b);
        CDebug.Show(b, CDebug.Error);
      }
      CWndItems c = m_pInstance;
      return c;
    }
  }

  /// <summary>
  /// Showing a form that is already visible as a dialog throws, so a second request returns Abort.
  /// This only applies when called through a CWndItems reference, because the method hides the base
  /// one rather than overriding it.
  /// </summary>
  public new DialogResult ShowDialog()
  {
    try
    {
      if (this.Visible)
      {
        return DialogResult.Abort;
      }
      return base.ShowDialog();
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
    return DialogResult.Abort;
  }

  /// <summary>
  /// With no current row, the error is shown and the dialog stays open. Setting DialogResult on a
  /// modal form closes it with OK.
  /// </summary>
  public void Submit()
  {
    try
    {
      if (m_pDataGrid.CurrentRow == null)
      {
        CDebug.Show(CTranslator.Translate("WndItems" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
        return;
      }

      this.DialogResult = DialogResult.OK;
    }
    catch (Exception a)
    {
      string b;
      b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  public void OnShown(object a, EventArgs b)
  {
    try
    {
      CWndProgress.Hide();
      m_pInput.Focus();
      // Putting the caret at the end lets typing extend a pre-filled filter instead of replacing
      // it.
      m_pInput.SelectionStart = m_pInput.Text.Length;
    }
    catch (Exception c)
    {
      string d;
      d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnValueChanged(object a, EventArgs b)
  {
    try
    {
      // Changes made before the window is visible, such as pre-filling the filter, do not start a
      // reload.
      if (this.Visible)
      {
        // Turning the timer off and on restarts its interval. A burst of keystrokes therefore
        // causes one reload after the last one.
        m_pTimer.Enabled = false;
        m_pTimer.Enabled = true;
      }
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnDoubleClick(object a, EventArgs b)
  {
    try
    {
      // Only a double-click on the grid accepts; other controls sharing this handler are ignored.
      if (a == m_pDataGrid)
      {
        Submit();
      }
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public override void OnSubmit(object a, System.EventArgs b)
  {
    try
    {
      base.OnSubmit(a, b);
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnTick(object a, EventArgs b)
  {
    try
    {
      // The timer is stopped after the reload, so each burst of changes causes only one reload.
      InitializeDataGrid();
      m_pTimer.Enabled = false;
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
  {
    try
    {
      // Clears the caller's filters so the next showing of this reused window starts with none
      // set.
      m_iOffice = null;
      m_iOfficeToRegion = null;
      m_iRegion = null;
      m_sLanguage = null;
      m_iOfficeToLanguage = null;
      m_bService = null;
      m_iItem = null;
      m_bSellable = null;
      m_iPartner = null;
      m_iPriceList = null;
      m_iCashier = null;
    }
    catch (Exception c)
    {
      string d = c.Message + "(" + c.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(d);
      CDebug.Write(d);
      CDebug.SendMail("Debug report", d);
      CDebug.Show(d, CDebug.Error);
    }
  }

  public void OnResize(object a, EventArgs b)
  {
    try
    {
      // The maximized flag is saved on every resize. The size is saved only when not maximized, so
      // the restored size survives.
      bool c = WindowState == FormWindowState.Maximized;
      COptions.m_pOptions["Options"]["WndItems"].SetAttribute("bMaximized", CXml.ObjToXml(c));
      if (!c)
      {
        COptions.m_pOptions["Options"]["WndItems"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
        COptions.m_pOptions["Options"]["WndItems"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
      }
      // Writes the options out on every resize event.
      COptions.SaveOptions();
    }
    catch (Exception d)
    {
      string e = d.Message + "(" + d.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(e);
      CDebug.Write(e);
      CDebug.SendMail("Debug report", e);
      CDebug.Show(e, CDebug.Error);
    }
  }

  /// <summary>
  /// Managed cleanup runs only when disposing is true. The finally block makes sure the base
  /// dispose always runs.
  /// </summary>
  protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool a)
  {
    if (!a)
    {
      base.Dispose(false);
      return;
    }
    try
    {
      ReleaseResources();
    }
    finally
    {
      base.Dispose(true);
    }
  }
}
