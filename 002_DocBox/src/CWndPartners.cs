using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CWndPartners : CWindow
{
  /// <summary>
  /// Shared window created on first use by Instance and reused for every showing.
  /// </summary>
  public static CWndPartners m_pInstance;

  public ValueType m_iPartner;

  public ValueType m_iType;

  public ValueType m_iStatus;

  public ValueType m_iOffice;

  public string m_sDefaultCountry;

  /// <summary>
  /// Reset to false by OnClosing, so a caller must set it again before each showing.
  /// </summary>
  public bool m_bSelectCostCenter;

  public bool m_bDisplayNonActive;

  public CDataGridView m_pDataGrid;

  public ValueType m_iCostCenter;

  public CPanel m_pLayout;

  public CTextBox m_pInput;

  public CTouchKeyboard m_pTouchKeyboard;

  public ArrayList m_aShortcuts;

  public Timer m_pTimer;

  public ContextMenuStrip m_pMenu;

  static CWndPartners()
  {
  }

  private void ReleaseResources()
  {
    try
    {
    }
    catch (Exception a)
    {
      string b = a.Message + "(" + a.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(b);
      CDebug.Write(b);
      CDebug.SendMail("Debug report", b);
      CDebug.Show(b, CDebug.Error);
    }
  }

  public static CWndPartners Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CWndPartners();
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
      CWndPartners c = m_pInstance;
      return c;
    }
  }

  /// <summary>
  /// Returns Abort when the window is already visible, because showing a visible form as a dialog
  /// throws. This only works through a CWndPartners reference, because the method hides the base
  /// one.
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

  public void OnShown(object a, EventArgs b)
  {
    try
    {
      CWndProgress.Hide();
      m_pInput.Focus();
      // The caret goes to the end so typing extends the pre-filled filter.
      m_pInput.SelectionStart = m_pInput.Text.Length;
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

  public void OnValueChanged(object a, EventArgs b)
  {
    try
    {
      // Restarting the timer only while visible delays the reload until typing pauses; changes
      // made before showing are ignored.
      if (this.Visible)
      {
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
      // Only a grid double-click accepts the selection.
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

  public void OnResize(object a, EventArgs b)
  {
    try
    {
      // The size is stored only when not maximized, so the restored size is kept.
      bool c = WindowState == FormWindowState.Maximized;
      COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bMaximized", CXml.ObjToXml(c));
      if (!c)
      {
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
      }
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

  public void OnTick(object a, EventArgs b)
  {
    try
    {
      // Reload first, then stop the timer, so one burst of changes gives one reload.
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

  public void OnSubmit(object a, MenuEventArgs b)
  {
    try
    {
      CToolStripMenuItem cToolStripMenuItem = b.m_pItem;
      // Checked still holds the state from before the click, so the negated value is the new
      // setting. InitializeScreen rebuilds the view so the setting takes effect.
      if (cToolStripMenuItem.Name == "DisplayNotice")
      {
        bool flag = !cToolStripMenuItem.Checked;
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bDisplayNotice", CXml.ObjToXml(flag));
        COptions.SaveOptions();
        InitializeScreen();
      }
      if (cToolStripMenuItem.Name == "DisplayInternalNotice")
      {
        bool flag1 = !cToolStripMenuItem.Checked;
        COptions.m_pOptions["Options"]["WndPartners"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(flag1));
        COptions.SaveOptions();
        InitializeScreen();
      }
    }
    catch (Exception exception1)
    {
      string message = exception1.Message;
      string stackTrace = exception1.StackTrace;
      string str = message + "(" + stackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      CDebug.Show(str, CDebug.Error);
    }
  }

  public void OnClosing(object a, System.ComponentModel.CancelEventArgs b)
  {
    try
    {
      // Only these values are reset. The partner, type, office and cost center keep their values
      // into the next showing.
      m_iStatus = null;
      m_sDefaultCountry = null;
      m_bSelectCostCenter = false;
      m_bDisplayNonActive = false;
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

  /// <summary>
  /// Managed cleanup runs only when disposing; the finally block always calls the base dispose.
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
