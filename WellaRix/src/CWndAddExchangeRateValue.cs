/*
 * Builds a singleton WinForms dialog for entering an exchange-rate value, with bid, value and ask
 * decimal text boxes in a CPanel table layout and an F12 submit shortcut. The constructor builds
 * the layout and hooks Load, Shown and KeyDown. Instance creates the window on first use and hands
 * back the same object afterwards. m_iExchangeRate and m_pDate are public fields that callers set
 * on the shared instance. Each handler catches its own exceptions and reports them through CDebug.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal partial class CWndAddExchangeRateValue : CWindow
{
  // CODE
  /////////////////////////////////////////
  public static CWndAddExchangeRateValue m_pInstance;
  public System.ValueType m_iExchangeRate;
  public System.ValueType m_pDate;
  public CPanel m_pLayout;
  public CTextBox m_pBid;
  public CTextBox m_pValue;
  public CTextBox m_pAsk;

  /////////////////////////////////////////
  public CWndAddExchangeRateValue()
  {
    // While an instance exists, a new object returns here without a size, title, layout or
    // handlers, so use Instance to reach the configured window.
    try
    {
      // La single istancia
      if (m_pInstance != null)
        return;

      m_pInstance = this;

      // Definisco la dimensione
      Size = new Size(600, 400);
      // Il titolo
      Text = CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC249", "Urejanje tečajev");

      // Aggancio gli eventi
      Load += new System.EventHandler(this.OnLoad);
      Shown += new System.EventHandler(this.OnShown);

      /* KEYBOARD MANAGEMENT {{{ */
      this.KeyDown += new KeyEventHandler(this.OnKeyDown);
      /* }}} */

      // Il layout
      m_pLayout = new CPanel();
      // Only the value row is visible because the bid and ask rows carry display: none, yet their
      // boxes are still built and added below. The ids iBid, iValue, iAsk and pShortcuts must
      // match the indexer keys used later.
      m_pLayout.Initialize("<table>" +
        "<tr height=\"*\"><td width=\"*\">" +
          "<table>" +
            "<tr height=\"22px\" style=\"display: none\">" +
              "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC282", "Nakupni tečaj")) + "</td>" +
              "<td width=\"100px\" id=\"iBid\"></td>" +
            "</tr>" +
            "<tr height=\"22px\">" +
              "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC27D", "Vrednost tečaja")) + "</td>" +
              "<td width=\"100px\" id=\"iValue\"></td>" +
            "</tr>" +
            "<tr height=\"22px\" style=\"display: none\">" +
              "<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC278", "Prodajni tečaj")) + "</td>" +
              "<td width=\"100px\" id=\"iAsk\"></td>" +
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
        // Right-to-left flow keeps the F12 submit button against the right edge of the fixed 200px
        // cell.
        pShortcutsPanelRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        pShortcutsSplitter["pShortcutsRight"].Controls.Add(pShortcutsPanelRight);
        AddShortcutButton(pShortcutsPanelRight, Keys.F12, CTranslator.Translate("WndAddExchangeRateValue" + "_" + "SUBMITLOWER", "potrdi"));
      /* }}} */

      // Bid
      m_pBid = new CTextBox(typeof(decimal));
      // Read as a .NET custom numeric format, "0.0000####" shows at least four and at most eight
      // decimals, so 1.5 shows as 1.5000 and 1.123456789 as 1.12345679. All three boxes use the
      // same format.
      m_pBid.m_sFormat = "0.0000####";
      m_pLayout["iBid"].Controls.Add(m_pBid);

      // Value
      m_pValue = new CTextBox(typeof(decimal));
      m_pValue.m_sFormat = "0.0000####";
      m_pLayout["iValue"].Controls.Add(m_pValue);

      // Ask
      m_pAsk = new CTextBox(typeof(decimal));
      m_pAsk.m_sFormat = "0.0000####";
      m_pLayout["iAsk"].Controls.Add(m_pAsk);
    }
    catch (Exception exception)
    {
      // Devo uscire!
      string sException = exception.Message + "(" + exception.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      // The report joins the exception message, its stack trace and the current call stack, then
      // sends it to four CDebug outputs, ending with an error box.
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
  public static CWndAddExchangeRateValue Instance
  {
    get
    {
      // The constructor stores itself in m_pInstance, so this assignment keeps the same object,
      // and later calls return it without building a new window.
      try
      {
        // Creo la singola istanza soltanto la prima volta
        if (m_pInstance == null)
          m_pInstance = new CWndAddExchangeRateValue();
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
  public void OnShown(object a_pSource, System.EventArgs a_pEventArgs)
  {
    // This runs after the form first appears and puts keyboard focus on the bid box.
    try
    {
      // Il primo campo
      m_pBid.Focus();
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
      // resources.
      Dispose();

      // Le classi base...
      base.Dispose(true);
    }

    else
      // Le classi base...
      base.Dispose(false);
  }
}
