using System;
using System.Windows.Forms;
using System.Drawing;

using System.Diagnostics;

internal partial class CWndAddBookTDr : CWindow
{
  public static CWndAddBookTDr m_pInstance;

  public ValueType m_iComputer = null;
  public ValueType m_iSequence = null;

  public CPanel m_pLayout;



// GLOBAL VARIABLES
  public ValueType m_iDocumentItem = null;
// GLOBAL VARIABLES



  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CComboBox m_pStorage;
  public CDateTimePicker m_pCreated;
  public CTextBox m_pNotice;
  public CComboBox m_pOutputTaxPercent;
  public CTextBox m_pInputTotal;
  public CTextBox m_pIInputTotalNett;
  public CTextBox m_pIOriginalTotalNett;
  public CDataGridView m_pDataGrid;

  public CWndAddBookTDr()
  {
    bool bOk = false;

    try
    {
      // If an instance is already registered, this returns before any layout or control is built,
      // so this object stays empty. The window is meant to be reached through Instance.
      if (m_pInstance != null)
      {
        bOk = true; return;
      }

      // Registration happens before the controls are built, so Instance returns this object even
      // while construction is still running.
      m_pInstance = this;
      Size = new Size(770, 590);
      Text = CTranslator.Translate("WndAddBookTDr" + "_" + "4BBF1DBE", "Ročni vnos v knjigo TDr");
      Load += new EventHandler(OnLoad);

      Shown += new EventHandler(OnShown);
      KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // Each id in this markup is looked up by name below, as m_pLayout["pCompany"] and so on.
      // Renaming an id here without the matching lookup breaks that lookup.
      m_pLayout.Initialize ("" +
        "<table>" + 
          "<tr height=\"*\">" + 
            "<td width=\"*\" style=\"padding: 2px\">" + 
              "<table cellpadding=\"2px\" cellspacing=\"2px\">" +
                "<tr height=\"95px\">" + 
                  "<td width=\"50%\" height=\"50px\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" + 
                    "<table>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "COMPANY", "Podjetje")) + "</td>" + 
                        "<td id=\"pCompany\" style=\"width: 200px\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "OFFICE", "Poslovalnica")) + "</td>" + 
                        "<td id=\"pOffice\" style=\"width: 200px\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "STORAGE", "Skladišče")) + "</td>" + 
                        "<td id=\"pStorage\" style=\"width: 200px\">" + 
                        "</td>" + 
                      "</tr>" + 
                    "</table>" + 
                  "</td>" + 
                  "<td width=\"50%\" valign=\"top\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" + 
                    "<table>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "DATE", "Datum")) + "</td>" +
                        "<td id=\"pCreated\" style=\"width: 200px\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"*\">" + 
                        "<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "4BD0D0D0", "Opombe")) + "</td>" + 
                        "<td width=\"200px\" id=\"pNotice\">" +
                        "</td>" + 
                      "</tr>" + 
                    "</table>" + 
                  "</td>" + 
                "</tr>" + 
                "<tr height=\"110px\">" +   
                  "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" + 
                    "<table cellpadding=\"0px\" cellspacing=\"1px\">" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"160px\" style=\"padding-right: 10px\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "4BE97AD7", "DDV %")) + "</td>" + 
                        "<td width=\"100px\" id=\"pOutputTaxPercent\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"160px\" style=\"padding-right: 10px\">Nab. vred. nabave</td>" + 
                        "<td width=\"100px\" id=\"pIInputTotalNett\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"22px\">" + 
                        "<td width=\"160px\" style=\"padding-right: 10px\">Nab. vred. prodaje</td>" + 
                        "<td width=\"100px\" id=\"pIOriginalTotalNett\">" + 
                        "</td>" + 
                      "</tr>" + 
                      "<tr height=\"22px\">" +
                        "<td width=\"160px\" style=\"padding-right: 10px\">" + CXml.Escape(CTranslator.Translate("WndAddBookTDr" + "_" + "4BD0D1BA", "Prod. vred. nabave")) + "</td>" + 
                        "<td width=\"100px\" id=\"pInputTotal\">" + 
                        "</td>" + 
                      "</tr>" + 
                    "</table>" + 
                  "</td>" + 
                "</tr>" + 
                "<tr height=\"*\">" + 
                  "<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\">" + 
                  "</td>" + 
                "</tr>" + 
              "</table>" + 
            "</td>" + 
          "</tr>" + 
          "<tr height=\"30px\" id=\"pStatus\">" + 
            "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" + 
              "<table bgcolor=\"#808080\">" + 
                "<tr height=\"*\">" + 
                  "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" + 
                  "</td>" + 
                "</tr>" + 
              "</table>" + 
            "</td>" + 
          "</tr>" + 
        "</table>" + 
        "");

      Controls.Add (m_pLayout);

      CPanel oResolution = new CPanel();
      oResolution.Initialize (
        "<table bgcolor=\"#808080\">" + 
          "<tr height=\"*\">" + 
            "<td width=\"*\" id=\"pShortcutsLeft\">" + 
            "</td>" + 
            "<td width=\"200px\" id=\"pShortcutsRight\">" + 
            "</td>" + 
          "</tr>" + 
        "</table>" + 
         "");
      // The status bar is split in two. The left part stretches, and the right part is fixed at
      // 200px.
      m_pLayout["pShortcuts"].Controls.Add (oResolution);


      FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
      pShortcutsLeft.Dock = DockStyle.Fill;
      oResolution["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

      FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
      pShortcutsRight.Dock = DockStyle.Fill;
      // Right-to-left flow keeps the F12 button against the right edge of the bar.
      pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
      oResolution["pShortcutsRight"].Controls.Add(pShortcutsRight);

      // Only the F12 label goes through the translator. The F2 to F4 labels are fixed text.
      AddShortcutButton(pShortcutsLeft, Keys.F2, "popravi vnos");
      AddShortcutButton(pShortcutsLeft, Keys.F3, "zaključi vnos");
      AddShortcutButton(pShortcutsLeft, Keys.F4, "briši vnos");
      AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddBookTDr" + "_" + "SUBMITLOWER", "potrdi"));



      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add (m_pCompany);
      m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add (m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
      m_pStorage = new CComboBox();
      m_pLayout["pStorage"].Controls.Add (m_pStorage);
      m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

      m_pCreated = new CDateTimePicker();
      m_pLayout["pCreated"].Controls.Add (m_pCreated);
      m_pCreated.ValueChanged += new EventHandler(OnValueChanged);
      
      m_pNotice = new CTextBox(typeof(string));
      m_pNotice.Height = 60;
      m_pNotice.Multiline = true;
      m_pLayout["pNotice"].Controls.Add (m_pNotice);


      // N2 shows two decimals with group separators that follow the current culture. For example,
      // 1234.5 appears as 1,234.50 under an English culture.
      m_pIInputTotalNett = new CTextBox(typeof(decimal));
      m_pIInputTotalNett.m_sFormat = "N2";
      m_pLayout["pIInputTotalNett"].Controls.Add (m_pIInputTotalNett);
      m_pIOriginalTotalNett = new CTextBox(typeof(decimal));
      m_pIOriginalTotalNett.m_sFormat = "N2";
      m_pLayout["pIOriginalTotalNett"].Controls.Add (m_pIOriginalTotalNett);
      m_pInputTotal = new CTextBox(typeof(decimal));
      m_pInputTotal.m_sFormat = "N2";
      m_pLayout["pInputTotal"].Controls.Add (m_pInputTotal);

      // Unlike the combos above, the tax rate combo gets no ValueChanged handler, so picking a
      // rate does not refresh the screen.
      m_pOutputTaxPercent = new CComboBox();
      m_pLayout["pOutputTaxPercent"].Controls.Add (m_pOutputTaxPercent);

      m_pDataGrid = new CDataGridView();
      m_pDataGrid.Dock = DockStyle.Fill;
      // The grid is read-only and allows no adding or deleting by the user, so rows change only
      // from code.
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pLayout["pDataGrid"].Controls.Add (m_pDataGrid);

      CDataGridViewTextBoxColumn p;
      // These three columns are hidden but still carry a value in each row. Their names match the
      // m_iComputer, m_iSequence and m_iDocumentItem fields.
      p = new CDataGridViewTextBoxColumn ("iComputer", "iComputer", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iSequence", "iSequence", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iDocumentItem", "iDocumentItem", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      // Column names are the control ids with a leading "i", and the visible columns follow the
      // order of the rows in the form.
      p = new CDataGridViewTextBoxColumn ("iOutputTaxPercent", CTranslator.Translate("WndAddBookTDr" + "_" + "4BE9770B", "DDV %"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iIInputTotalNett", CTranslator.Translate("WndAddBookTDr" + "_" + "4E7C8831", "Nab. vred. nabave"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iIOriginalTotalNett", CTranslator.Translate("WndAddBookTDr" + "_" + "4E7C884D", "Nab. vred. prodaje"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iInputTotal", CTranslator.Translate("WndAddBookTDr" + "_" + "4BE97709", "Prod. vred. nabave"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);






      bOk = true; return;
    }
    
    catch (Exception e)
    {
      // The message holds both the exception's own trace and the stack at the point where it was
      // caught.
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
      // Errors are reported and then swallowed, so the constructor never throws to its caller.
      bOk = true; return;
    }

    finally
    {
      if (bOk == false)
      {
        base.Dispose(true);
      }
    }
    
  }

  private void ReleaseResources()
  {
    try
    {
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
  }

  public static CWndAddBookTDr Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
          m_pInstance = new CWndAddBookTDr();
      }
      catch (Exception e)
      {
        string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
        CDebug.Debug (sMessage);
        CDebug.Write (sMessage);
        CDebug.SendMail ("Debug report", sMessage);
        CDebug.Show (sMessage, CDebug.Error);
      }
      return m_pInstance;
    }
  }

  public void InitializeScreen()
  {
    try
    {
      // Company, office and storage are locked as soon as the grid holds a row, so every entry in
      // the grid shares the same three values. They unlock only when the grid is empty again.
      if (m_pDataGrid.Rows.Count == 0)
      {
        m_pCompany.Enabled = true;
        m_pOffice.Enabled = true;
        m_pStorage.Enabled = true;
      }
      else
      {
        m_pCompany.Enabled = false;
        m_pOffice.Enabled = false;
        m_pStorage.Enabled = false;
      }


      // The three amount fields stay disabled until company, office and storage all have a value.
      if (m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_pStorage.m_pValue == null)
      {
        m_pIInputTotalNett.Enabled = false;
        m_pIOriginalTotalNett.Enabled = false;  
        m_pInputTotal.Enabled = false;
      }
      else
      {
        m_pIInputTotalNett.Enabled = true;
        m_pIOriginalTotalNett.Enabled = true;      
        m_pInputTotal.Enabled = true;    
      }
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
  }

  public void OnShown (object pSender, EventArgs pArgs)
  {
    try
    {
      // Focus goes to the first empty field, checked in this order: company, office, storage,
      // notes. When all four are filled, focus goes to the date.
      if (m_pCompany.m_pValue == null)
      {
        m_pCompany.Focus();
      }
      else if (m_pOffice.m_pValue == null)
      {
        m_pOffice.Focus();
      }
      else if (m_pStorage.m_pValue == null)
      {
        m_pStorage.Focus();
      }
      else if (m_pNotice.m_pValue == null)
      {
        m_pNotice.Focus();
      }
      else
      {
        m_pCreated.Focus();
      }
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
  }

  public void OnValueChanged (object pSender, EventArgs pArgs)
  {
    try
    {
      // Changing the company reloads the offices first and only then updates the enabled state, so
      // the state is worked out from the refreshed office value.
      if (pSender == m_pCompany)
      {
        InitializeOffices();
        InitializeScreen();    
      }
      // Changing the office reloads storages before the screen state is checked. It also reloads
      // the tax rates.
      if (pSender == m_pOffice)
      {
        InitializeStorages();
        InitializeScreen();
        InitializeTaxes();
      }
      // Changing the storage only affects which fields are enabled.
      if (pSender == m_pStorage)
      {
        InitializeScreen();    
      }
      // Tax rates are reloaded when the office or the date changes, never when the company or
      // storage changes.
      if (pSender == m_pCreated)
      {
        InitializeTaxes();
      }
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// ReleaseResources runs inside try/finally so that base disposal still happens if it throws.
  /// </summary>
  protected override void Dispose (bool disposing)
  {
    if (disposing)
    {
      try
      {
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
