/*
 * Lets the user enter up to ten payments against an amount and shows what is still left to pay.
 * m_iTotal, and optionally m_aPayments, are set from outside before the window loads. OnLoad
 * resets the ten amount boxes and date pickers, copies the given payments into the first rows, and
 * then works out the remainder and which rows are visible. Each change of an amount runs
 * CalculatePaymentLeft and then InitializeScreen, which shows the rows used so far plus one empty
 * row. F12 runs Submit, which checks the amounts and on success replaces m_aPayments and closes
 * with OK; Escape closes with Cancel.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

partial class CWndDeferredPayments : CWindow
{
  /// <summary>
  /// The one window that is built; a second construction returns with no controls and leaves this
  /// on the first window.
  /// </summary>
  public static CWndDeferredPayments m_pInstance;

  /// <summary>
  /// The amount the payments are set against, read by CalculatePaymentLeft. Nothing in this class
  /// sets it.
  /// </summary>
  public decimal m_iTotal;

  /// <summary>
  /// OnLoad puts these payments into the rows in list order, and Submit replaces them with the rows
  /// that hold an amount. There is one row per entry, so the list can have at most ten entries.
  /// </summary>
  public System.Collections.Generic.List<TPayment> m_aPayments;

  public CPanel m_pLayout;

  /// <summary>
  /// Map row index 0 to 9 to that row's amount box and date picker; each loop casts the entries
  /// back.
  /// </summary>
  public Hashtable m_pPaidTotal;
  public Hashtable m_pPaidDate;
  /// <summary>
  /// m_iTotal less the sum of the amount boxes, as kept by CalculatePaymentLeft; it is negative
  /// when overpaid.
  /// </summary>
  public decimal m_iPaymentLeft;

  public CButton m_pSubmit;
  
  public CWndDeferredPayments()
  {
    bool bDispose = false;

    try
    {
      if (m_pInstance != null) { bDispose = true; return; }
      else m_pInstance = this;

      CPanel pPanel;
      System.Text.StringBuilder sbHTML;
      FlowLayoutPanel pFlowLayout;
      FlowLayoutPanel pFlowLayout2;

      Size = new Size(470, 330);

      m_pPaidTotal = new Hashtable();
      m_pPaidDate = new Hashtable();

      Text = CTranslator.Translate("WndDeferredPayments_526FBC2F", "Vnesite plačila");

      Load += new EventHandler(OnLoad);
      Shown += new EventHandler(OnShown);

      KeyDown += new KeyEventHandler(OnKeyDown);

      m_pLayout = new CPanel();
      sbHTML = new System.Text.StringBuilder();
      sbHTML.Append("<table><tr height=\"*\"><td valign=\"top\" width=\"*\" style=\"padding: 1px\"><table cellpadding=\"0\" cellspacing=\"1px\"><tr height=\"*\"><td width=\"*\"><table cellpadding=\"0\" cellspacing=\"1px\">");
      // Ten payment rows are written up front, all hidden with display: none, and InitializeScreen
      // shows them through their pPayment, pPaidDateTitle and pPaidDate ids. The visible numbers
      // start at 1 while the ids start at 0.
      for (int i = 0; i < 10; i++)
      {
        sbHTML.Append("" +
          "<tr height=\"22px\" id=\"pPayment[" + i.ToString() + "]\" style=\"display: none\"><td width=\"70px\" style=\"font-weight: bold\">" + (i + 1).ToString() + ". " + CTranslator.Translate("WndDeferredPayments_526FBFB4", "plačilo") + ":</td><td width=\"55px\">" + CXml.Escape(CTranslator.Translate("WndDeferredPayments_526FBFDA", "Znesek")) + "</td><td width=\"60px\" id=\"pPaidTotal[" + i.ToString() + "]\"></td><td width=\"120px\" id=\"pPaidDateTitle[" + i.ToString() + "]\" style=\"padding-left: 20px; display: none\">" + CXml.Escape(CTranslator.Translate("WndDeferredPayments_526FC039", "Datum plačila")) + "</td><td width=\"140px\" id=\"pPaidDate[" + i.ToString() + "]\" style=\"display: none\"></td></tr>");
      }
      sbHTML.Append("</table></td></tr><tr height=\"22px\" style=\"border-top: 1px solid black;\" bgcolor=\"#E0E0E0\"><td width=\"125px\" style=\"font-weight: bold\">" + CTranslator.Translate("WndDeferredPayments_526FCC4D", "Ostane za plačilo") + ":</td><td width=\"60px\" id=\"pPaymentLeft\"></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
      m_pLayout.Initialize(sbHTML.ToString());
      Controls.Add(m_pLayout);
      // Each amount box starts at 0 with two decimals, and both losing focus and a value change
      // recompute the remainder. The date pickers get no handlers, since dates do not affect the
      // remainder.
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = new CTextBox(typeof(decimal));
        pTextBox.m_pValue = (decimal)0;
        pTextBox.m_sFormat = "N2";
        pTextBox.m_bSelectAll = true;
        m_pLayout["pPaidTotal[" + i.ToString() + "]"].Controls.Add(pTextBox);
        m_pPaidTotal[i] = pTextBox;
        pTextBox.LostFocus += new EventHandler(OnLostFocus);
        pTextBox.ValueChanged += new EventHandler(OnValueChanged);
        CDateTimePicker pDateTimePicker = new CDateTimePicker();
        m_pLayout["pPaidDate[" + i.ToString() + "]"].Controls.Add(pDateTimePicker);
        m_pPaidDate[i] = pDateTimePicker;
      }

      pPanel = new CPanel();
      pPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
      m_pLayout["pShortcuts"].Controls.Add(pPanel);
      pFlowLayout = new FlowLayoutPanel();
      pFlowLayout.Dock = DockStyle.Fill;
      pPanel["pShortcutsLeft"].Controls.Add(pFlowLayout);
      pFlowLayout2 = new FlowLayoutPanel();
      pFlowLayout2.Dock = DockStyle.Fill;
      pFlowLayout2.FlowDirection = FlowDirection.RightToLeft;
      pPanel["pShortcutsRight"].Controls.Add(pFlowLayout2);

      // Escape sits in the left flow and F12 in the right-to-left flow at the right edge;
      // OnKeyDown handles both keys.
      AddShortcutButton(pFlowLayout, Keys.Escape, CTranslator.Translate("WndDeferredPayments_CANCELLOWER", "prekliči"));
      m_pSubmit = AddShortcutButton(pFlowLayout2, Keys.F12, CTranslator.Translate("WndDeferredPayments_SUBMITLOWER", "potrdi"));
      m_pSubmit.m_bSelectable = true;

      bDispose = true;

      return;
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);

      bDispose = true;
    }

    finally
    {
      if (!bDispose) base.Dispose(true);
    }
  }

  /// <summary>
  /// Dispose created objects
  /// </summary>
  private void OnHide()
  {
    try
    {
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public static CWndDeferredPayments Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null) m_pInstance = new CWndDeferredPayments();
      }

      catch (Exception e)
      {
        string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  public void OnLoad(object pSender, EventArgs pArgs)
  {
    try
    {
      // All ten rows are reset first, so no amounts remain from an earlier showing of this single
      // window. Values are set with events off so that ValueChanged does not recompute for every
      // row.
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        pTextBox.m_bEventsDisabled = true;
        pTextBox.m_pValue = (decimal)0;
        pTextBox.m_bEventsDisabled = false;

        CDateTimePicker pDateTimePicker = m_pPaidDate[i] as CDateTimePicker;
        pDateTimePicker.Value = CDate.Date(DateTime.Now);
      }

      // The given payments fill rows 0, 1 and so on, in list order.
      if (m_aPayments != null)
        for (int i = 0; i < m_aPayments.Count; i++)
        {
          TPayment pItem = m_aPayments[i];

          CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
          pTextBox.m_bEventsDisabled = true;
          pTextBox.m_pValue = pItem.m_iPaidTotal;
          pTextBox.m_bEventsDisabled = false;
          CDateTimePicker pDateTimePicker = m_pPaidDate[i] as CDateTimePicker;
          pDateTimePicker.Value = CDate.Date(pItem.m_pPaidDate);
        }
      
      // The remainder is worked out before InitializeScreen, which needs it to decide whether an
      // empty row follows.
      CalculatePaymentLeft();

      InitializeScreen();
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnShown(object pSender, EventArgs pArgs)
  {
    try
    {
      // Searching from row 9 down finds the last visible row, which is the empty row for the next
      // payment when that row is shown. With two payments and something left, rows 0 to 2 are
      // visible and row 2 gets the focus.
      for (int i = 9; i >= 0; i--)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        if (pTextBox.Visible)
        {
          pTextBox.Focus();
          pTextBox.SelectAll();
          break;
        }
      }
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnLostFocus(object pSender, EventArgs pArgs)
  {
    try
    {
      // Boxes from row 0 up to the one that lost focus get 0 in place of an empty value. The loop
      // stops at that box after recomputing, so later rows are not touched.
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;

        if (pTextBox.m_pValue == null) pTextBox.m_pValue = (decimal)0;

        if (pSender == pTextBox)
        {
          CalculatePaymentLeft();

          InitializeScreen();
          break;
        }
      }
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    try
    {
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;

        // Only changes in the amount boxes recompute; any other sender does nothing.
        if (pSender == pTextBox)
        {
          CalculatePaymentLeft();

          InitializeScreen();
          break;
        }
      }
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// What is left to pay: the document's total less every amount entered in the ten rows.
  /// </summary>
  public void CalculatePaymentLeft()
  {
    try
    {
      decimal iPaid = 0;

      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        // Empty boxes are skipped. Example: a total of 100.00 with 30.00 and 50.00 entered leaves
        // 20.00, and 130.00 entered leaves -30.00, which Submit refuses.
        if (pTextBox.m_pValue != null) iPaid += (decimal)pTextBox.m_pValue;
      }

      m_iPaymentLeft = m_iTotal - iPaid;
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the rows that hold a payment and one empty row after them (while something is left to
  /// pay), the payment date beside every row with an amount, and the remainder.
  /// </summary>
  public void InitializeScreen()
  {
    try
    {
      // The last row with an amount; the row after it is where the next payment is entered.
      int iLast = -1;
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        if (pTextBox.m_pValue != null && (decimal)pTextBox.m_pValue != 0) iLast = i;
      }

      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        bool bPaid = pTextBox.m_pValue != null && (decimal)pTextBox.m_pValue != 0;
        // A row is shown up to the last amount, and the row after it is shown while something is
        // left to pay or nothing has been entered yet. Amounts in rows 0 and 1 with 20.00 left
        // show rows 0 to 2; with 0.00 left they show rows 0 and 1; with no amounts only row 0
        // shows. A zero row before the last amount stays shown, without a date.
        bool bVisible = i <= iLast || (i == iLast + 1 && (m_iPaymentLeft > 0 || iLast < 0));

        m_pLayout["pPayment[" + i.ToString() + "]"].m_bVisible = bVisible;
        // The date and its title appear only beside a non-zero amount.
        m_pLayout["pPaidDateTitle[" + i.ToString() + "]"].m_bVisible = bVisible && bPaid;
        m_pLayout["pPaidDate[" + i.ToString() + "]"].m_bVisible = bVisible && bPaid;
      }

      m_pLayout["pPaymentLeft"].Label.Text = m_iPaymentLeft.ToString("N2");
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnKeyDown(object pSender, KeyEventArgs pArgs)
  {
    try
    {
      // The shortcut buttons reach this handler as their keys.
      switch (pArgs.KeyCode)
      {
        case Keys.F12:
          Submit();
          pArgs.Handled = true;
          break;
        // Setting DialogResult on a window shown with ShowDialog closes it; m_aPayments stays as
        // it was.
        case Keys.Escape:
          DialogResult = DialogResult.Cancel;
          pArgs.Handled = true;
          break;
      }
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// F12: the rows with an amount become m_aPayments (in row order, with their dates) and the
  /// window closes with OK; the caller stores them. Payments can't exceed the total, nor be
  /// negative.
  /// </summary>
  public void Submit()
  {
    try
    {
      // Recomputed here so the overpayment check does not depend on an earlier event having run.
      CalculatePaymentLeft();

      if (m_iPaymentLeft < 0)
      {
        CDebug.Show(CTranslator.Translate("WndDeferredPayments_OVERPAID", "Vsota plačil presega znesek dokumenta."), CDebug.Error);
        return;
      }

      System.Collections.Generic.List<TPayment> aPayments = new System.Collections.Generic.List<TPayment>();
      for (int i = 0; i < 10; i++)
      {
        CTextBox pTextBox = m_pPaidTotal[i] as CTextBox;
        // Zero and empty rows are skipped, so gaps close up: amounts in rows 0 and 2 give a list
        // of two payments.
        if (pTextBox.m_pValue == null || (decimal)pTextBox.m_pValue == 0) continue;

        // A negative amount stops the whole submit; m_aPayments is replaced only after every row
        // has passed.
        if ((decimal)pTextBox.m_pValue < 0)
        {
          CDebug.Show(CTranslator.Translate("WndDeferredPayments_NEGATIVE", "Znesek plačila ne sme biti negativen."), CDebug.Error);
          return;
        }

        TPayment pItem = new TPayment();
        pItem.m_iPaidTotal = (decimal)pTextBox.m_pValue;
        pItem.m_pPaidDate = CDate.Date((m_pPaidDate[i] as CDateTimePicker).Value);
        aPayments.Add(pItem);
      }

      m_aPayments = aPayments;
      // OK closes the window shown with ShowDialog.
      DialogResult = DialogResult.OK;
    }

    catch (Exception e)
    {
      string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  protected override void Dispose(bool Disposing)
  {
    // OnHide runs first, and the finally block makes the base disposal run even if OnHide throws.
    if (Disposing)
    {
      try
      {
        OnHide();
      }

      finally
      {
        base.Dispose(true);
      }
    }
    else base.Dispose(false);
  }

  /// <summary>
  /// One entered payment: its amount and its row's picker date passed through CDate.Date, as Submit
  /// builds it.
  /// </summary>
  public class TPayment
  {
    public decimal m_iPaidTotal;
    public DateTime m_pPaidDate;

    public TPayment()
    {
    }
  }
}
