/*
 * Builds a singleton WinForms dialog with two string text boxes for a source and a target currency
 * and an F12 submit shortcut, laid out from table markup by CPanel. The constructor builds the
 * layout and hooks Load, Shown and KeyDown. Instance creates the window on first use and returns
 * the same object afterwards. If a caller sets m_iExchangeRate before the form loads, OnLoad
 * fetches that rate through CManager.Send and splits its stored pair into the two boxes. Each
 * handler catches its own exceptions and reports them through CDebug.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

internal partial class CWndAddExchangeRate : CWindow
{
  // CODE
  /////////////////////////////////////////
  public static CWndAddExchangeRate m_pInstance;
  /// <summary>
  /// Boxed key of the rate to edit. When it is null, OnLoad makes no server request and both boxes
  /// stay empty, so it must be set before the Load event fires.
  /// </summary>
  public System.ValueType m_iExchangeRate;
  public CPanel m_pLayout;
  public CTextBox m_pSource;
  public CTextBox m_pTarget;

  /////////////////////////////////////////
  public CWndAddExchangeRate()
  {
    // While an instance exists, a new object returns here without a size, title, layout or
    // handlers, so Instance is the way to reach the configured window.
    try
    {
      // La single istancia
      if (m_pInstance != null)
        return;

      m_pInstance = this;

      // Definisco la dimensione
      Size = new Size(600, 400);
      // Il titolo
      Text = CTranslator.Translate("WndAddExchangeRate" + "_" + "4EB31F9E", "Urejanje tečajnice");

      // Aggancio gli eventi
      Load += new System.EventHandler(this.OnLoad);
      Shown += new System.EventHandler(this.OnShown);

      /* KEYBOARD MANAGEMENT {{{ */
      this.KeyDown += new KeyEventHandler(this.OnKeyDown);
      /* }}} */

      // Il layout
      m_pLayout = new CPanel();
      // The cell ids sSource, sTarget and pShortcuts in this markup are the keys the m_pLayout
      // indexer looks up below, so renaming one means renaming the other. Label text passes
      // through CXml.Escape so that translated text cannot break the markup.
      m_pLayout.Initialize("<table>" +
        "<tr height=\"*\"><td width=\"*\">" +
          "<table>" +
            "<tr height=\"22px\">" +
              "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddExchangeRate" + "_" + "4EB31FAA", "Izvorna valuta")) + "</td>" +
              "<td width=\"100px\" id=\"sSource\"></td>" +
            "</tr>" +
            "<tr height=\"22px\">" +
              "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddExchangeRate" + "_" + "4EB31FB0", "Ciljna valuta")) + "</td>" +
              "<td width=\"100px\" id=\"sTarget\"></td>" +
            "</tr>" +
          "</table>" +
        "</td></tr>" +
        /* SHORTCUTS {{{ */
        "<tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
          "<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table>" +
        "</td></tr>" +
        /* }}} */
        "</table>");
      this.Controls.Add(m_pLayout);

      /* SHORTCUTS {{{ */
      CPanel pShortcutsSplitter = new CPanel();
      pShortcutsSplitter.Initialize(
        "<table bgcolor=\"#808080\">" +
          "<tr height=\"*\">" +
            "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
            "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
          "</tr>" +
        "</table>");
      m_pLayout["pShortcuts"].Controls.Add(pShortcutsSplitter);
        System.Windows.Forms.FlowLayoutPanel pShortcutsPanelLeft = new System.Windows.Forms.FlowLayoutPanel();
        pShortcutsPanelLeft.Dock = System.Windows.Forms.DockStyle.Fill;
        pShortcutsSplitter["pShortcutsLeft"].Controls.Add(pShortcutsPanelLeft);
        System.Windows.Forms.FlowLayoutPanel pShortcutsPanelRight = new System.Windows.Forms.FlowLayoutPanel();
        pShortcutsPanelRight.Dock = System.Windows.Forms.DockStyle.Fill;
        // Right-to-left flow pins the buttons to the right edge of the fixed 200px cell, so the
        // F12 submit button sits bottom-right; no buttons are added to the left panel here.
        pShortcutsPanelRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        pShortcutsSplitter["pShortcutsRight"].Controls.Add(pShortcutsPanelRight);
        AddShortcutButton(pShortcutsPanelRight, Keys.F12, CTranslator.Translate("WndAddExchangeRate" + "_" + "SUBMITLOWER", "potrdi"));
      /* }}} */

      // Source
      m_pSource = new CTextBox(typeof(string));
      m_pLayout["sSource"].Controls.Add(m_pSource);

      // Target
      m_pTarget = new CTextBox(typeof(string));
      m_pLayout["sTarget"].Controls.Add(m_pTarget);
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }

  /////////////////////////////////////////
  private void Dispose()
  {
    try
    {
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }

  /////////////////////////////////////////
  // Singleton pattern
  public static CWndAddExchangeRate Instance
  {
    get
    {
      // The constructor already stores itself in m_pInstance, so this assignment keeps the same
      // object, and later calls return it without building a new window.
      try
      {
        // Creo la singola istanza soltanto la prima volta
        if (m_pInstance == null)
          m_pInstance = new CWndAddExchangeRate();
      }
      catch (Exception exception)
      {
        // Devo uscire!
        string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
        CDebug.Debug(sException);
        CDebug.Write(sException);
        CDebug.SendMail("Debug report", sException);
        CDebug.Show(sException, CDebug.Error);
      }

      // L'istanza
      return m_pInstance;
    }
  }

  /////////////////////////////////////////
  public void OnLoad(object a_pSource, System.EventArgs a_pEventArgs)
  {
    try
    {
      // First time flag
      m_pSource.m_pValue = null;
      // Both boxes are cleared first so that the shared window does not show a previous pair when
      // m_iExchangeRate is null.
      m_pTarget.m_pValue = null;

      // If specified
      if (m_iExchangeRate != null)
      {
        // Chiedo la info
        CCommunicationDocument pRequestSend = new CCommunicationDocument();
        // The request puts a GetExchangeRates element under Packet and carries the key, serialised
        // by CXml.ObjToXml, as its iExchangeRate attribute.
        pRequestSend["Packet"].AppendChild(pRequestSend.CreateElement("GetExchangeRates"));
        pRequestSend["Packet"]["GetExchangeRates"].SetAttribute("iExchangeRate", CXml.ObjToXml(m_iExchangeRate));

        // E la ricevo
        CCommunicationDocument pResponseReceive = CManager.Send(CManager.m_pSession, pRequestSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

        // Aggiorno la lista
        XmlElement pExchangeRateNode = pResponseReceive["Packet"]["ExchangeRate"];

        // Se non esiste mostro un errore
        if (pExchangeRateNode == null)
        {
          // A reply with no ExchangeRate element shows an error. Setting DialogResult to Abort
          // closes the form when it is shown modally, and the return leaves both boxes empty.
          CDebug.Show(CTranslator.Translate("WndAddExchangeRate" + "_" + "4EB3A091", "Tečajnica ne obstaja."), CDebug.Error);
          DialogResult = DialogResult.Abort;
          return;
        }

        // Prendo i valori
        string sExchangeRate = CXml.XmlToObj(typeof(string), pExchangeRateNode.GetAttribute("sRate")) as string;
        // sRate holds both currencies joined by ':'. For example, "EUR:USD" splits into "EUR" for
        // the source box and "USD" for the target box. A value with no ':' makes index 1 throw,
        // which the catch below reports.
        string[] sExchangePair = sExchangeRate.Split(new char[] {':'});

        // Update link data
        m_pSource.m_pValue = sExchangePair[0];
        m_pTarget.m_pValue = sExchangePair[1];
      }
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }

  /////////////////////////////////////////
  public void OnShown(object a_pSource, System.EventArgs a_pEventArgs)
  {
    try
    {
      // Il primo campo
      m_pSource.Focus();
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }

  /////////////////////////////////////////
  protected override void Dispose(bool a_bDisposing)
  {
    // Check
    if (a_bDisposing == true)
    {
      // The private Dispose runs only on the disposing path, before the base class releases its
      // own resources.
      Dispose();

      // Le classi base...
      base.Dispose(true);
    }

    else
      // Le classi base...
      base.Dispose(false);
  }
}
