/*
 * Provides a window for entering a TDr book document by hand: the user picks a company, an office
 * and a storage in a cascade, sets a date and notes, then builds lines of a VAT rate and three
 * decimal values, and F12 sends the whole entry to the server as one document. The cascade runs
 * through OnValueChanged: a company change refills the offices, an office change refills the
 * storages and VAT rates, and a date change refills the rates. InitializeScreen locks the three
 * choices once any line exists and enables the value fields only when all three are chosen. OnLoad
 * resets every field and, when m_iComputer and m_iSequence are set before the window loads, fills
 * the fields from the stored document; Submit writes those two fields back after a successful
 * store. Lines move between the grid and the fields through EditRow and FinishRow, and every
 * server call goes through Get or Send on the shared CManager session.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Diagnostics;

internal partial class CWndAddBookTDr : CWindow
{
  /// <summary>
  /// The single shared window, set by the constructor and read by Instance; a second constructor
  /// call while it is set returns without building any controls.
  /// </summary>
  public static CWndAddBookTDr m_pInstance;

  /// <summary>
  /// Key of the stored document, together with m_iSequence; boxed as ValueType so that null can
  /// mean no document. With both keys set, OnLoad loads that document and Submit updates it; with
  /// either one null, the window starts empty and Submit adds a new document.
  /// </summary>
  public ValueType m_iComputer = null;
  public ValueType m_iSequence = null;

  /// <summary>
  /// Root panel built from the table markup below; each control is placed into the cell whose id it
  /// is looked up by, such as m_pLayout["pCompany"].
  /// </summary>
  public CPanel m_pLayout;



// GLOBAL VARIABLES
  public ValueType m_iDocumentItem = null;
// GLOBAL VARIABLES



  public CComboBox m_pCompany;
  /// <summary>
  /// Filled by InitializeOffices from the chosen company; its value also selects the region whose
  /// VAT rates InitializeTaxes lists.
  /// </summary>
  public CComboBox m_pOffice;
  public CComboBox m_pStorage;
  /// <summary>
  /// The document date: Submit takes both iYear and pCreated from it, and InitializeTaxes evaluates
  /// each rate at this date.
  /// </summary>
  public CDateTimePicker m_pCreated;
  public CTextBox m_pNotice;
  /// <summary>
  /// Holds the rates valid on the chosen date as decimal item values; the first item carries null
  /// and stands for no rate chosen.
  /// </summary>
  public CComboBox m_pOutputTaxPercent;
  /// <summary>
  /// The three value fields of the line being entered, each created for decimal and shown with two
  /// decimals (N2); a null m_pValue means the field is empty.
  /// </summary>
  public CTextBox m_pInputTotal;
  public CTextBox m_pIInputTotalNett;
  public CTextBox m_pIOriginalTotalNett;
  /// <summary>
  /// Holds the finished lines; Rows.Add calls in OnLoad and FinishRow pass cells in the column
  /// order set up in the constructor.
  /// </summary>
  public CDataGridView m_pDataGrid;

  /// <summary>
  /// Builds the layout, the shortcut bar, the input controls and the grid columns, and wires the
  /// events; no data is loaded here, since OnLoad does that each time the window loads.
  /// </summary>
  public CWndAddBookTDr()
  {
    bool bOk = false;

    try
    {
      // While an instance already exists, the constructor returns at once, leaving this object
      // without a layout or controls.
      if (m_pInstance != null)
      {
        bOk = true; return;
      }

      // Registered before any control is built, so Instance returns this object even if a later
      // step throws.
      m_pInstance = this;
      Size = new Size(770, 590);
      Text = CTranslator.Translate("WndAddBookTDr" + "_" + "4BBF1DBE", "Ročni vnos v knjigo TDr");
      // OnLoad fills the data, Shown then moves focus to the first empty field, and KeyDown
      // carries the F-key shortcuts.
      Load += new EventHandler(OnLoad);

      Shown += new EventHandler(OnShown);
      KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      // The top row holds two bordered cells (company, office and storage; date and notes), the
      // next row holds the VAT and value fields, the grid fills the remaining height, and a 30px
      // grey status row at the bottom hosts the shortcut buttons.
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

      // A nested two-column table inside pShortcuts: a left cell that stretches and a right cell
      // fixed at 200px.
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
      m_pLayout["pShortcuts"].Controls.Add (oResolution);


      // The left flow holds the line shortcuts; the right flow runs right to left, so the submit
      // button sits at the far right edge.
      FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
      pShortcutsLeft.Dock = DockStyle.Fill;
      oResolution["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

      FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
      pShortcutsRight.Dock = DockStyle.Fill;
      pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
      oResolution["pShortcutsRight"].Controls.Add(pShortcutsRight);

      // These buttons label the keys that OnKeyDown handles: F2, F3 and F4 act on lines, and F12
      // submits.
      AddShortcutButton(pShortcutsLeft, Keys.F2, "popravi vnos");
      AddShortcutButton(pShortcutsLeft, Keys.F3, "zaključi vnos");
      AddShortcutButton(pShortcutsLeft, Keys.F4, "briši vnos");
      AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddBookTDr" + "_" + "SUBMITLOWER", "potrdi"));



      // Only the three choices and the date raise OnValueChanged, which drives the cascade; the
      // notes and value fields have no change handler.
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
      
      // The notes field is created for string and given 60px of height for several lines of text.
      m_pNotice = new CTextBox(typeof(string));
      m_pNotice.Height = 60;
      m_pNotice.Multiline = true;
      m_pLayout["pNotice"].Controls.Add (m_pNotice);


      m_pIInputTotalNett = new CTextBox(typeof(decimal));
      m_pIInputTotalNett.m_sFormat = "N2";
      m_pLayout["pIInputTotalNett"].Controls.Add (m_pIInputTotalNett);
      m_pIOriginalTotalNett = new CTextBox(typeof(decimal));
      m_pIOriginalTotalNett.m_sFormat = "N2";
      m_pLayout["pIOriginalTotalNett"].Controls.Add (m_pIOriginalTotalNett);
      m_pInputTotal = new CTextBox(typeof(decimal));
      m_pInputTotal.m_sFormat = "N2";
      m_pLayout["pInputTotal"].Controls.Add (m_pInputTotal);

      // No change handler is attached here: the rate is only read when a line is finished or
      // corrected.
      m_pOutputTaxPercent = new CComboBox();
      m_pLayout["pOutputTaxPercent"].Controls.Add (m_pOutputTaxPercent);

      // The grid is read-only, and users cannot add or delete rows in it; lines enter only through
      // FinishRow and OnLoad, and leave through EditRow and F4.
      m_pDataGrid = new CDataGridView();
      m_pDataGrid.Dock = DockStyle.Fill;
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
      m_pLayout["pDataGrid"].Controls.Add (m_pDataGrid);

      // Column names serve as the keys for Cells[...] in EditRow and Submit and match the Item
      // attribute names sent to the server; their order must match the argument order of every
      // Rows.Add call.
      CDataGridViewTextBoxColumn p;
      // Hidden key columns: each row repeats the document's iComputer and iSequence, and
      // iDocumentItem stays null for a line that is not yet stored.
      p = new CDataGridViewTextBoxColumn ("iComputer", "iComputer", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iSequence", "iSequence", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iDocumentItem", "iDocumentItem", typeof(int), null); p.Visible = false; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iOutputTaxPercent", CTranslator.Translate("WndAddBookTDr" + "_" + "4BE9770B", "DDV %"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iIInputTotalNett", CTranslator.Translate("WndAddBookTDr" + "_" + "4E7C8831", "Nab. vred. nabave"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iIOriginalTotalNett", CTranslator.Translate("WndAddBookTDr" + "_" + "4E7C884D", "Nab. vred. prodaje"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);
      p = new CDataGridViewTextBoxColumn ("iInputTotal", CTranslator.Translate("WndAddBookTDr" + "_" + "4BE97709", "Prod. vred. nabave"), typeof(decimal), "N2"); p.Width = 80; m_pDataGrid.Columns.Add (p);






      bOk = true; return;
    }
    
    catch (Exception e)
    {
      // Shared error report used by every handler: the message with the exception's stack, then
      // the current call stack, sent to debug output, the log, a mail report and an error box.
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
      // Setting bOk here keeps the finally block from disposing the window, so a partly built
      // window is still kept.
      bOk = true; return;
    }

    finally
    {
      // The base is disposed only when neither branch set bOk before leaving.
      if (bOk == false)
      {
        base.Dispose(true);
      }
    }
    
  }

  /// <summary>
  /// Dispose(true) calls this method before it disposes the base class.
  /// </summary>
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

  /// <summary>
  /// Creates the shared window on first use and otherwise returns the existing one; OnLoad, not
  /// this getter, resets its fields for each new entry.
  /// </summary>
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

  /// <summary>
  /// Derives enabled states only from the current grid and choices, so callers run it after any
  /// change to the lines or to the three choices.
  /// </summary>
  public void InitializeScreen()
  {
    try
    {
      // Once any line exists, the company, office and storage are locked so lines stay with one
      // storage; removing the last line through F4 or EditRow unlocks them.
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


      // Values can be typed only when all three choices are made; the rate box's enabled state is
      // not changed here.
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

  /// <summary>
  /// Focus goes to the first empty field in top-down order, and to the date when all of them are
  /// filled.
  /// </summary>
  public void OnShown (object pSender, EventArgs pArgs)
  {
    try
    {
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

  /// <summary>
  /// Each check compares against a different control, so at most one branch runs per event.
  /// </summary>
  public void OnValueChanged (object pSender, EventArgs pArgs)
  {
    try
    {
      if (pSender == m_pCompany)
      {
        // InitializeOffices refills the list with office events switched off, so the storages and
        // rates are not reloaded until the office itself changes.
        InitializeOffices();
        InitializeScreen();    
      }
      if (pSender == m_pOffice)
      {
        // Storages are refilled before InitializeScreen so that it sees any storage that
        // InitializeStorages picked on its own.
        InitializeStorages();
        InitializeScreen();
        InitializeTaxes();
      }
      if (pSender == m_pStorage)
      {
        InitializeScreen();    
      }
      if (pSender == m_pCreated)
      {
        // Rates depend on the date, because InitializeTaxes evaluates CPageTaxes.GetPercent at
        // m_pCreated.Value.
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
  /// Starts empty on today's date, or, when m_iComputer and m_iSequence name a stored entry, with
  /// that entry's company, office, storage, date, notes and lines.
  /// </summary>
  public void OnLoad (object pSender, EventArgs pArgs)
  {
    try
    {
      // Events are switched off while code sets the fields, so OnValueChanged does not reload
      // lists partway through; the finally block switches them back on even if loading fails.
      m_pCompany.m_bEventsDisabled = true;
      m_pOffice.m_bEventsDisabled = true;
      m_pStorage.m_bEventsDisabled = true;
      m_pCreated.m_bEventsDisabled = true;
      // Every field is reset because the shared window is reused between entries; without this, a
      // previous entry's lines and values would remain.
      m_pDataGrid.Rows.Clear();
      m_iDocumentItem = null;
      m_pNotice.m_pValue = null;
      m_pIInputTotalNett.m_pValue = null;
      m_pIOriginalTotalNett.m_pValue = null;
      m_pInputTotal.m_pValue = null;
      m_pCreated.Value = DateTime.Today;
      m_pCompany.Items.Clear();
      m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddBookTDr" + "_" + "CHOOSECOMPANY", "Izberite podjetje")));
      foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
        m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
      // With exactly one company (two items, the placeholder plus one), that company is chosen at
      // once; since events are off, the offices are filled below rather than by a change event.
      m_pCompany.SelectedIndex = (m_pCompany.Items.Count == 2) ? 1 : 0;
      m_pOffice.Items.Clear();
      m_pStorage.Items.Clear();

      System.Xml.XmlElement pDocument = null;
      // A document is loaded only when both keys are set.
      if (m_iComputer != null && m_iSequence != null)
      {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
        pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
        pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
        // With bExtendOffice set, the reply's Document may carry an Office child, which the
        // company fallback below reads.
        pRequest["Packet"]["GetDocuments"].SetAttribute("bExtendOffice", CXml.ObjToXml(true));
        CCommunicationDocument pReply = Send(pRequest);
        if (pReply != null)
          pDocument = pReply["Packet"]["Document"];
      }

      if (pDocument != null)
      {
        // The company comes from the document or, failing that, from its Office child. The order
        // company, offices, office, storages, storage is needed because each list must be filled
        // before a value can be set in it.
        object iCompany = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
        if (iCompany == null && pDocument["Office"] != null)
          iCompany = CXml.XmlToObj(typeof(int), pDocument["Office"].GetAttribute("iCompany"));
        m_pCompany.m_pValue = iCompany;
        InitializeOffices();
        m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
        InitializeStorages();
        m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
        // A document whose date cannot be parsed keeps today's date, set above.
        object pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
        if (pCreated != null)
          m_pCreated.Value = (DateTime)pCreated;
        m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
        // Only Item child elements become lines, and other children such as Office are skipped;
        // each line keeps its stored iDocumentItem, so Submit sends the same item numbers back.
        foreach (System.Xml.XmlNode pNode in pDocument.ChildNodes)
        {
          System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
          if (pItem == null || pItem.Name != "Item")
            continue;
          m_pDataGrid.Rows.Add(m_iComputer, m_iSequence,
            CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
            CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOutputTaxPercent")),
            CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iIInputTotalNett")),
            CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iIOriginalTotalNett")),
            CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iInputTotal")));
        }
      }
      else
      {
        // For a new entry the lists are still filled, so the offices of a company chosen
        // automatically appear, and an office's only storage is chosen.
        InitializeOffices();
        InitializeStorages();
      }
      // Rates and enabled states come last, once the office, the date and the lines are all in
      // place.
      InitializeTaxes();
      InitializeScreen();
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
    finally
    {
      m_pCompany.m_bEventsDisabled = false;
      m_pOffice.m_bEventsDisabled = false;
      m_pStorage.m_bEventsDisabled = false;
      m_pCreated.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// Every request from this window travels on the shared CManager session with its configured
  /// timeouts; a null result means no usable reply, and every caller here then stops without
  /// further changes.
  /// </summary>
  private CCommunicationDocument Send(CCommunicationDocument pRequest)
  {
    return CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
  }

  /// <summary>
  /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given; none
  /// when the request failed (Send has reported it).
  /// </summary>
  private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
  {
    System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
    CCommunicationDocument pRequest = new CCommunicationDocument();
    pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
    // Without a filter attribute the command is sent bare, as OnLoad does when it asks for all
    // companies.
    if (sAttribute != null)
      pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
    CCommunicationDocument pReply = Send(pRequest);
    if (pReply == null)
      return aRows;
    // Only direct children of Packet with the requested element name are collected; nested
    // elements are not searched.
    foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
      if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
        aRows.Add((System.Xml.XmlElement)pNode);
    return aRows;
  }

  /// <summary>
  /// The offices of the chosen company; the office chosen before stays when the company has it
  /// (choosing an office is what loads its storages and VAT rates).
  /// </summary>
  public void InitializeOffices()
  {
    // The caller's event flag is saved and restored, so a call from OnLoad keeps events off, and a
    // call from OnValueChanged leaves them on afterwards.
    bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
    try
    {
      object pPrevious = m_pOffice.m_pValue;
      m_pOffice.m_bEventsDisabled = true;
      m_pOffice.Items.Clear();
      m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddBookTDr" + "_" + "CHOOSEOFFICE", "Izberite poslovalnico")));
      if (m_pCompany.m_pValue != null)
        foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
          m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
      m_pOffice.SelectedIndex = 0;
      if (pPrevious != null)
        m_pOffice.m_pValue = pPrevious;
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
    finally
    {
      m_pOffice.m_bEventsDisabled = bEventsDisabled;
    }
  }

  /// <summary>
  /// The storages of the chosen office; the storage chosen before stays when the office has it, and
  /// an office's only storage is chosen at once.
  /// </summary>
  public void InitializeStorages()
  {
    bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
    try
    {
      object pPrevious = m_pStorage.m_pValue;
      m_pStorage.m_bEventsDisabled = true;
      m_pStorage.Items.Clear();
      m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddBookTDr" + "_" + "CHOOSESTORAGE", "Izberite skladišče")));
      if (m_pOffice.m_pValue != null)
        foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
          m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
      m_pStorage.SelectedIndex = 0;
      if (pPrevious != null)
        m_pStorage.m_pValue = pPrevious;
      // Two items mean the placeholder plus a single storage, so index 1 is chosen; with three or
      // more items the user must choose.
      if (m_pStorage.m_pValue == null && m_pStorage.Items.Count == 2)
        m_pStorage.SelectedIndex = 1;
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
    finally
    {
      m_pStorage.m_bEventsDisabled = bEventsDisabled;
    }
  }

  /// <summary>
  /// The VAT rates of the chosen office's region as they stand on the chosen date
  /// (CPageTaxes.GetPercent).
  /// </summary>
  public void InitializeTaxes()
  {
    try
    {
      object pPrevious = m_pOutputTaxPercent.m_pValue;
      m_pOutputTaxPercent.m_bEventsDisabled = true;
      m_pOutputTaxPercent.Items.Clear();
      m_pOutputTaxPercent.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddBookTDr" + "_" + "CHOOSETAX", "Izberite DDV")));
      if (m_pOffice.m_pValue != null)
      {
        // The office is fetched again by iOffice to read its iRegion; with no office chosen, no
        // office returned or no region, the list holds only the placeholder.
        System.Collections.Generic.List<System.Xml.XmlElement> aOffices = Get("GetOffices", "Office", "iOffice", m_pOffice.m_pValue);
        object iRegion = (aOffices.Count == 0) ? null : CXml.XmlToObj(typeof(int), aOffices[0].GetAttribute("iRegion"));
        if (iRegion != null)
        {
          // Several tax rows can give the same rate on one date, so duplicates are dropped and the
          // rest are sorted in ascending order: rates 22, 9.5 and 22 give two items, with 9.5
          // first and then 22.
          System.Collections.Generic.List<decimal> aPercents = new System.Collections.Generic.List<decimal>();
          foreach (System.Xml.XmlElement pTax in Get("GetTaxes", "Tax", "iRegion", iRegion))
          {
            // Tax rows for which GetPercent returns null at the chosen date add no item.
            object iPercent = CPageTaxes.GetPercent(pTax, m_pCreated.Value);
            if (iPercent != null && !aPercents.Contains((decimal)iPercent))
              aPercents.Add((decimal)iPercent);
          }
          aPercents.Sort();
          foreach (decimal iPercent in aPercents)
            m_pOutputTaxPercent.Items.Add(new CComboBoxItem(iPercent, iPercent.ToString("N2") + " %"));
        }
      }
      m_pOutputTaxPercent.SelectedIndex = 0;
      // A rate chosen earlier is put back after the list is refilled for a new date or office.
      if (pPrevious != null)
        m_pOutputTaxPercent.m_pValue = pPrevious;
    }
    catch (Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
      CDebug.Debug (sMessage);
      CDebug.Write (sMessage);
      CDebug.SendMail ("Debug report", sMessage);
      CDebug.Show (sMessage, CDebug.Error);
    }
    finally
    {
      m_pOutputTaxPercent.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// F2 takes the current line back into the fields to correct it, F3 ends the entry in the fields
  /// as a line, F4 deletes the current line, F12 stores the entry and Escape leaves it.
  /// </summary>
  public void OnKeyDown (object pSender, KeyEventArgs pArgs)
  {
    try
    {
      // Handled is set for each of the listed keys, and other keys pass through untouched.
      switch (pArgs.KeyCode)
      {
        case Keys.F2:
          pArgs.Handled = true;
          EditRow();
          break;
        case Keys.F3:
          pArgs.Handled = true;
          FinishRow();
          break;
        case Keys.F4:
          pArgs.Handled = true;
          // F4 removes the current line without a prompt; InitializeScreen then unlocks the
          // choices if no line is left.
          if (m_pDataGrid.CurrentRow != null)
          {
            m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
            InitializeScreen();
          }
          break;
        case Keys.F12:
          pArgs.Handled = true;
          Submit();
          break;
        case Keys.Escape:
          pArgs.Handled = true;
          // Setting DialogResult closes a modal form, here with Abort rather than the OK that
          // Submit sets.
          DialogResult = DialogResult.Abort;
          break;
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
  /// A double-click on a line corrects it, as F2 does.
  /// </summary>
  public void OnDoubleClick (object pSender, EventArgs pArgs)
  {
    try
    {
      EditRow();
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
  /// Moves the current line into the VAT and value fields; m_iDocumentItem keeps its stored item,
  /// so F3 puts the corrected line back as the same item.
  /// </summary>
  public void EditRow()
  {
    try
    {
      DataGridViewRow pRow = m_pDataGrid.CurrentRow;
      // Nothing changes when there is no current row.
      if (pRow == null)
        return;
      // The cast leaves m_iDocumentItem null for a line that was never stored, so F3 adds it again
      // as a new line.
      m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as ValueType;
      m_pOutputTaxPercent.m_pValue = pRow.Cells["iOutputTaxPercent"].Value;
      m_pIInputTotalNett.m_pValue = pRow.Cells["iIInputTotalNett"].Value;
      m_pIOriginalTotalNett.m_pValue = pRow.Cells["iIOriginalTotalNett"].Value;
      m_pInputTotal.m_pValue = pRow.Cells["iInputTotal"].Value;
      // Removing the row can leave the grid empty, which InitializeScreen turns into unlocked
      // choices.
      m_pDataGrid.Rows.Remove(pRow);
      InitializeScreen();
      m_pIInputTotalNett.Focus();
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
  /// Adds the VAT rate and the values in the fields as a line and empties the fields; a value left
  /// empty counts as 0, but at least one of them must be entered.
  /// </summary>
  public void FinishRow()
  {
    try
    {
      // Both checks run before anything changes, so on an error the fields keep their input and
      // focus goes to the field that needs fixing.
      if (m_pOutputTaxPercent.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "TAXNOTSELECTED", "DDV ni izbran."), CDebug.Error);
        m_pOutputTaxPercent.Focus();
        return;
      }
      if (m_pIInputTotalNett.m_pValue == null && m_pIOriginalTotalNett.m_pValue == null && m_pInputTotal.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "TOTALEMPTY", "Vrednosti niso vnesene."), CDebug.Error);
        m_pIInputTotalNett.Focus();
        return;
      }
      // Example: rate 22, a first value of 100 and the other two fields empty give the row 22,
      // 100, 0, 0; m_iDocumentItem carries over from EditRow, or is null for a new line.
      m_pDataGrid.Rows.Add(m_iComputer, m_iSequence, m_iDocumentItem, m_pOutputTaxPercent.m_pValue,
        m_pIInputTotalNett.m_pValue ?? 0m, m_pIOriginalTotalNett.m_pValue ?? 0m, m_pInputTotal.m_pValue ?? 0m);
      // Clearing m_iDocumentItem keeps the next new line from reusing the corrected line's item
      // number; the chosen rate stays selected for the next line.
      m_iDocumentItem = null;
      m_pIInputTotalNett.m_pValue = null;
      m_pIOriginalTotalNett.m_pValue = null;
      m_pInputTotal.m_pValue = null;
      InitializeScreen();
      m_pIInputTotalNett.Focus();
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
  /// Stores the entry as a finished manual TDr document (iType 17, CCommon.DOCUMENT_BOOKTDR) of the
  /// storage on the chosen date, one item per line with its VAT rate and values, and their sums on
  /// the document; a new entry is added, a loaded one updated. On success m_iComputer and
  /// m_iSequence hold the stored document and the window closes with OK.
  /// </summary>
  public void Submit()
  {
    try
    {
      // Each failed check shows its message and returns, leaving the window open with the entry
      // unchanged.
      if (m_pCompany.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
        return;
      }
      if (m_pOffice.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
        return;
      }
      if (m_pStorage.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
        return;
      }
      if (m_pDataGrid.Rows.Count == 0)
      {
        CDebug.Show(CTranslator.Translate("WndAddBookTDr" + "_" + "NOROWS", "Ni vnosov."), CDebug.Error);
        return;
      }

      // Add or update depends on whether both keys of a stored document are set.
      bool bAdd = m_iComputer == null || m_iSequence == null;
      CCommunicationDocument pRequest = new CCommunicationDocument();
      System.Xml.XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
      pRequest["Packet"].AppendChild(pDocument);
      if (!bAdd)
      {
        pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
        pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
      }
      pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
      pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
      pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_BOOKTDR));
      pDocument.SetAttribute("iStatus", CXml.ObjToXml(CManager.Document.Status.Closed));
      // iYear follows the chosen document date, not the current year.
      pDocument.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
      pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
      pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));

      // New lines are numbered above the highest stored item: with stored items 1 and 4 and two
      // new lines, the new lines get 5 and 6 in grid order. Cells that do not hold a boxed int are
      // ignored in this scan.
      int iNextItem = 1;
      foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
        if (pRow.Cells["iDocumentItem"].Value is int && (int)pRow.Cells["iDocumentItem"].Value >= iNextItem)
          iNextItem = (int)pRow.Cells["iDocumentItem"].Value + 1;

      // The header sums are recomputed from the grid. Each cast expects a decimal in every value
      // cell, as FinishRow ensures by storing 0m for an empty field.
      decimal iIInputTotalNett = 0, iIOriginalTotalNett = 0, iInputTotal = 0;
      foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
      {
        object iDocumentItem = pRow.Cells["iDocumentItem"].Value;
        if (iDocumentItem == null)
          iDocumentItem = iNextItem++;
        System.Xml.XmlElement pItem = pRequest.CreateElement("Item");
        pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(iDocumentItem));
        foreach (string sColumn in new string[] { "iOutputTaxPercent", "iIInputTotalNett", "iIOriginalTotalNett", "iInputTotal" })
          pItem.SetAttribute(sColumn, CXml.ObjToXml(pRow.Cells[sColumn].Value));
        pDocument.AppendChild(pItem);
        iIInputTotalNett += (decimal)pRow.Cells["iIInputTotalNett"].Value;
        iIOriginalTotalNett += (decimal)pRow.Cells["iIOriginalTotalNett"].Value;
        iInputTotal += (decimal)pRow.Cells["iInputTotal"].Value;
      }
      pDocument.SetAttribute("iIInputTotalNett", CXml.ObjToXml(iIInputTotalNett));
      pDocument.SetAttribute("iIOriginalTotalNett", CXml.ObjToXml(iIOriginalTotalNett));
      pDocument.SetAttribute("iInputTotal", CXml.ObjToXml(iInputTotal));

      CCommunicationDocument pReply = Send(pRequest);
      // Send has already reported a refused request; the window stays open with the entry.
      if (pReply == null)
        return;
      // When the reply has no Document, both keys keep their previous values, which are null for
      // an add.
      if (pReply["Packet"]["Document"] != null)
      {
        m_iComputer = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
        m_iSequence = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
      }
      // OK closes the modal window and is set only after a non-null reply.
      DialogResult = DialogResult.OK;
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
  /// Managed disposal runs ReleaseResources first, and the finally block still disposes the base if
  /// that call throws.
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
