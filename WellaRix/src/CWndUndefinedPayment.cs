/*
 * Splits a closing value (m_iTotal) over concrete payment types when its payment type was left
 * undefined. OnLoad asks the server for the office's region and then for that region's payments.
 * It fills a grid whose hidden columns carry the payment id, XML and type, and whose visible
 * columns show title, per-piece value and an editable amount. Each committed cell change runs
 * RefreshCalc, which shows the total less the sum of value times amount. F12 closes with OK only
 * when that difference is exactly zero, Escape closes with Abort, and OnClosing keeps the window
 * open while an edit cannot be committed. One window is shared through m_pInstance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

internal partial class CWndUndefinedPayment: CWindow
{
    /// <summary>
    /// Set by the first constructor that runs; later constructions see it and stop early.
    /// </summary>
    public static CWndUndefinedPayment m_pInstance = null;

    /*** STRUCTURE ***/
    public ValueType m_iTotal;
    /// <summary>
    /// Not read by any code in this class.
    /// </summary>
    public ValueType m_iComputer;
    /// <summary>
    /// Not read by any code in this class.
    /// </summary>
    public ValueType m_iSequence;
    /// <summary>
    /// When null, no GetOffices request is sent and payments are asked for without a region.
    /// </summary>
    public ValueType m_iOffice;

    /*** CONTROLLS ***/
    public CPanel m_pLayout;
    public CDataGridView m_pPayments;
    /// <summary>
    /// Disabled box that shows m_iTotal as a decimal, or empty when the total is null.
    /// </summary>
    public CTextBox m_pTotal;
    /// <summary>
    /// Holds the RefreshCalc result. F12 accepts the split only when this value is the decimal 0.
    /// </summary>
    public CTextBox m_pDifference;
    /// <summary>
    /// Keeps what AddShortcutButton returns for Escape and for F12.
    /// </summary>
    public ArrayList m_aShortcuts;
    /// <summary>
    /// Stays null when the manager has no touch keypad. OnLoad then keeps the keypad column hidden
    /// and the window narrow.
    /// </summary>
    public CTouchKeyboard m_pTouchKeypad;

    /*** BUILDER AND DESTRUCTOR ***/
    public CWndUndefinedPayment()
    {
        bool r = false;
        try
        {
            // A second construction returns at once with r true, so it is not disposed but gets no
            // layout or grid. Only the first object is fully built, and Instance returns that one.
            if (m_pInstance != null)
            {
                r = true;
                return;
            }
            // Registering before building is what makes the guard above see this object.
            m_pInstance = this;

            // 570 is the width without the keypad. OnLoad widens the window to 770 to fit the
            // 200px keypad column.
            this.Size = new Size(570, 400);
            this.Text = CTranslator.Translate("WndUndefinedPayment" + "_" + "4D149C5E", "Razporedite nedoločene tipe plačil");
            this.Load += new EventHandler(this.OnLoad);
            this.Shown += new EventHandler(this.OnShown);
            this.Closing += new CancelEventHandler(this.OnClosing);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);

            m_pLayout = new CPanel();
            // The keypad column starts hidden by its style until OnLoad sets its visibility. The
            // labels for the closing value and the difference are translated into the markup
            // itself.
            m_pLayout.Initialize(@"<table>
									<tr height=""*"">
										<td width=""*"">
											<table>
												<tr height=""*"" id=""pPaymentsContainer"">
													<td width=""*"">
														<table>
															<tr height=""*"">
																<td width=""*"" id=""pPayments""></td>
															</tr>
															<tr height=""20px""></tr>
															<tr height=""20px"">
																<td width=""140px"">" + CTranslator.Translate("WndUndefinedPayment" + "_" + "4D18B1D3", "Vrednost zaključka") + @": </td>
																<td width=""60px"" id=""pValue""></td>
																<td width=""60px"">" + CTranslator.Translate("WndUndefinedPayment" + "_" + "4D18B28F", "Razlika") + @": </td>
																<td width=""60px"" id=""pDifference""></td>
															</tr>
														</table>
													</td>
												</tr>
												
											</table>
										</td>
										<td width=""200px"" id=""pTouchKeypadContainer"" style=""display: none"">
											<table>
												<tr height=""220px"">
													<td width=""*"" id=""pTouchKeypad"" >
													</td>
												</tr>
											</table>
										</td>
									</tr>
									<tr  height=""30px"" id=""pStatus"">
										<td width=""*"" bgcolor=""#808080"" style=""padding: 2px"">
											<table bgcolor=""#808080"">
												<tr height=""*"">
													<td width=""*"" style=""padding-left: 5px; padding-right: 5px; font-size: 15px;"" id=""pShortcuts""></td>
												</tr>
											</table>
										</td>
									</tr>
								  </table>");
            this.Controls.Add(m_pLayout);

            // The left cell flows left to right and carries Escape. The 200px right cell flows
            // right to left, so F12 sits at the right edge.
            CPanel pStatusContainer = new CPanel();
            pStatusContainer.Initialize(@"<table bgcolor=""#808080"">
											  <tr height=""*"">
												<td width=""*"" id=""pShortcutsLeft""></td>
												<td width=""200px"" id=""pShortcutsRight""></td>
											  </tr>
										  </table>");
            m_pLayout["pShortcuts"].Controls.Add(pStatusContainer);

            m_aShortcuts = new ArrayList();

            FlowLayoutPanel pStatusLeft = new FlowLayoutPanel();
            pStatusLeft.Dock = DockStyle.Fill;
            pStatusContainer["pShortcutsLeft"].Controls.Add(pStatusLeft);

            FlowLayoutPanel pStatusRight = new FlowLayoutPanel();
            pStatusRight.Dock = DockStyle.Fill;
            pStatusRight.FlowDirection = FlowDirection.RightToLeft;
            pStatusContainer["pShortcutsRight"].Controls.Add(pStatusRight);

            m_aShortcuts.Add(AddShortcutButton(pStatusLeft, Keys.Escape, CTranslator.Translate("WndUndefinedPayment" + "_" + "CANCELLOWER", "prekliči")));
            m_aShortcuts.Add(AddShortcutButton(pStatusRight, Keys.F12, CTranslator.Translate("WndUndefinedPayment" + "_" + "SUBMITLOWER", "potrdi")));

            if (CManager.Instance.m_pTouchKeypad != null)
            {
                // The keypad is built from the manager's "TouchKeypad" element.
                this.m_pTouchKeypad = new CTouchKeyboard(CManager.Instance.m_pTouchKeypad["TouchKeypad"]);
                m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
            }

            this.m_pTotal = new CTextBox(typeof(decimal));
            this.m_pLayout["pValue"].Controls.Add(this.m_pTotal);
            // Both value boxes are disabled and are changed only by code: OnLoad sets the total,
            // RefreshCalc sets the difference.
            this.m_pTotal.Enabled = false;
            this.m_pTotal.Width = 80;

            this.m_pDifference = new CTextBox(typeof(decimal));
            this.m_pLayout["pDifference"].Controls.Add(this.m_pDifference);
            this.m_pDifference.Enabled = false;
            this.m_pDifference.Width = 80;

            // Users cannot add, delete, resize or reorder rows. The grid itself is editable, and
            // each column sets its own ReadOnly.
            this.m_pPayments = new CDataGridView();
            this.m_pPayments.AllowUserToAddRows = false;
            this.m_pPayments.AllowUserToDeleteRows = false;
            this.m_pPayments.AllowUserToResizeRows = false;
            this.m_pPayments.AllowUserToOrderColumns = false;
            this.m_pPayments.ReadOnly = false;
            // A cell change recomputes the difference as soon as the value is committed.
            this.m_pPayments.CellValueChanged += new DataGridViewCellEventHandler(this.OnCellValueChanged);
            // The same key handler hangs on three grid events as well as the form, so Escape and
            // F12 reach it while the grid has focus or a cell is being edited.
            this.m_pPayments.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.m_pPayments.OnProcessDialogKey += new KeyEventHandler(this.OnKeyDown);
            this.m_pPayments.OnProcessCmdKey += new KeyEventHandler(this.OnKeyDown);
            this.m_pLayout["pPayments"].Controls.Add(this.m_pPayments);

            // The column order is a contract. OnLoad's AddRow passes values by position as
            // iPayment, pXmlPayment, iType, sPayment, iValue, iAmount, so adding or moving a
            // column means changing that call.
            CDataGridViewTextBoxColumn pColumnPayment = new CDataGridViewTextBoxColumn("iPayment", "iPayment", typeof(int), null);
            pColumnPayment.Visible = false;
            this.m_pPayments.Columns.Add(pColumnPayment);

            // Holds the payment's own XML element, which the caller can read back from the row.
            CDataGridViewTextBoxColumn pColumnXmlPayment = new CDataGridViewTextBoxColumn("pXmlPayment", "pXmlPayment", typeof(object), null);
            pColumnXmlPayment.Visible = false;
            this.m_pPayments.Columns.Add(pColumnXmlPayment);

            CDataGridViewTextBoxColumn pColumnType = new CDataGridViewTextBoxColumn("iType", "iType", typeof(int), null);
            pColumnType.Visible = false;
            this.m_pPayments.Columns.Add(pColumnType);

            CDataGridViewTextBoxColumn pColumnSPayment = new CDataGridViewTextBoxColumn("sPayment", CTranslator.Translate("WndUndefinedPayment" + "_" + "4BBF2784", "Opis"), typeof(string), null);
            pColumnSPayment.m_bFill = true;
            pColumnSPayment.ReadOnly = true;
            pColumnSPayment.DefaultCellStyle.Font = new Font("Arial", 18f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_pPayments.Columns.Add(pColumnSPayment);

            // Value per piece, shown with four decimals and not editable.
            CDataGridViewTextBoxColumn pColumnIValue = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndUndefinedPayment" + "_" + "4BBF2787", "Vrednost"), typeof(decimal), "N4");
            pColumnIValue.Width = 100;
            pColumnIValue.ReadOnly = true;
            pColumnIValue.DefaultCellStyle.Font = new Font("Arial", 18f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.m_pPayments.Columns.Add(pColumnIValue);

            // The only editable column, shown with two decimals. Empty cells count as zero in
            // RefreshCalc.
            CDataGridViewTextBoxColumn pColumnIAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndUndefinedPayment" + "_" + "4BBF278C", "Količina"), typeof(decimal), "N2");
            pColumnIAmount.ReadOnly = false;
            pColumnIAmount.Width = 80;
            pColumnIAmount.DefaultCellStyle.Font = new Font("Arial", 18f, FontStyle.Regular, GraphicsUnit.Pixel);
            pColumnIAmount.m_bMarked = true;
            this.m_pPayments.Columns.Add(pColumnIAmount);
            r = true;
        }
        catch (Exception pException)
        {
            // Every handler in this file reports errors the same way: it joins the exception
            // message and stack with the current stack, then logs, mails and shows the text.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            r = true;
        }
        finally
        {
            if (r == false)
            {
                this.Dispose();
            }
        }
    }
    /// <summary>
    /// Called from Dispose(true) before the base class releases the window.
    /// </summary>
    private void Destroy()
    {
        string sMessage;
        try
        {
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /*** METHODS ***/
    public static CWndUndefinedPayment Instance
    {
        get
        {
            string sMessage;
            try
            {
                // Constructs the window only if no constructor has registered one yet.
                if (m_pInstance == null)
                {
                    m_pInstance = new CWndUndefinedPayment();
                }
            }
            catch (Exception pException)
            {
                sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    /// <summary>
    /// Lists the payments the value can be given to: those of the office's region (GetOffices
    /// iOffice, then GetPayments iRegion; all payments when the office has no region), in till order
    /// (iSort), without the undefined type itself. A payment with a fixed value (iValue, a voucher)
    /// counts that value per piece, any other counts 1, so its amount is money. Amounts start empty.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            bool bTouchKeypad = (m_pTouchKeypad != null);
            // The keypad column and the wider window are used only when a keypad was built in the
            // constructor.
            m_pLayout["pTouchKeypadContainer"].m_bVisible = bTouchKeypad;
            this.Size = new Size(bTouchKeypad ? 770 : 570, 400);

            // Rows are rebuilt from the server on every load, so amounts from an earlier showing
            // do not carry over.
            m_pPayments.Rows.Clear();
            // m_iTotal is boxed, so Convert.ToDecimal accepts whatever numeric type the caller
            // stored.
            m_pTotal.m_pValue = (m_iTotal == null) ? null : (object)Convert.ToDecimal(m_iTotal);

            ValueType iRegion = null;
            if (m_iOffice != null)
            {
                CCommunicationDocument pOfficeRequest = new CCommunicationDocument();
                pOfficeRequest["Packet"].AppendChild(pOfficeRequest.CreateElement("GetOffices"));
                pOfficeRequest["Packet"]["GetOffices"].SetAttribute("iOffice", CXml.ObjToXml(m_iOffice));
                // A null reply stops the load. The grid is then left empty and RefreshCalc is not
                // run.
                CCommunicationDocument pOfficeReply = CManager.Send(CManager.m_pSession, pOfficeRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (pOfficeReply == null)
                {
                    return;
                }
                // With no Office element, iRegion stays null and all payments are requested.
                if (pOfficeReply["Packet"]["Office"] != null)
                {
                    // as ValueType gives null when the attribute does not convert to an int. That
                    // also leads to an unfiltered request.
                    iRegion = CXml.XmlToObj(typeof(int), pOfficeReply["Packet"]["Office"].GetAttribute("iRegion")) as ValueType;
                }
            }

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
            // The iRegion attribute is left out entirely rather than sent empty.
            if (iRegion != null)
            {
                pRequest["Packet"]["GetPayments"].SetAttribute("iRegion", CXml.ObjToXml(iRegion));
            }
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pReply == null)
            {
                return;
            }

            System.Collections.Generic.List<System.Xml.XmlElement> aPayments = new System.Collections.Generic.List<System.Xml.XmlElement>();
            // Payment elements are read directly under the Packet root of the reply.
            foreach (System.Xml.XmlNode pNode in pReply.SelectNodes("Packet/Payment"))
            {
                // A missing iType counts as PAYMENT_NORMAL. Undefined payments are skipped, so the
                // value cannot be given back to the undefined type.
                if (CXml.GetAttribute(pNode, "iType", CCommon.PAYMENT_NORMAL) == CCommon.PAYMENT_UNDEFINED)
                {
                    continue;
                }
                aPayments.Add(pNode as System.Xml.XmlElement);
            }
            // A missing iSort counts as 0; for example, iSort 3, none and 1 order as none, 1, 3.
            // List.Sort is not stable, so payments with equal iSort may come in any order.
            aPayments.Sort(delegate(System.Xml.XmlElement pA, System.Xml.XmlElement pB) { return CXml.GetAttribute(pA, "iSort", 0).CompareTo(CXml.GetAttribute(pB, "iSort", 0)); });

            foreach (System.Xml.XmlElement pPayment in aPayments)
            {
                // A missing or empty iValue makes the payment count 1 per unit, so its amount is
                // money. A voucher worth 10 counts 10 per piece.
                string sValue = CXml.GetAttribute(pPayment, "iValue");
                // If XmlToObj does not yield a decimal, the unboxing throws. The catch reports it,
                // later payments are not added and RefreshCalc is skipped.
                m_pPayments.AddRow(new object[]
                {
                    CXml.GetAttribute(pPayment, "iPayment", -1),
                    pPayment,
                    CXml.GetAttribute(pPayment, "iType", CCommon.PAYMENT_NORMAL),
                    CXml.GetAttribute(pPayment, "sTitle", ""),
                    (sValue == null || sValue.Equals("")) ? 1m : (decimal)CXml.XmlToObj(typeof(decimal), sValue),
                    null
                });
            }
            // Focus goes to the first amount cell so that typing edits an amount straight away.
            if (m_pPayments.Rows.Count > 0)
            {
                m_pPayments.CurrentCell = m_pPayments["iAmount", 0];
            }

            // No amounts are set yet, so the difference starts equal to the total.
            RefreshCalc();
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    /// <summary>
    /// Escape cancels (Abort). F12 commits the edited amount and closes with OK only when the
    /// amounts give exactly the closing value; the caller then reads the rows (iPayment,
    /// pXmlPayment, iType, iValue, iAmount).
    /// </summary>
    public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            switch (pEventArgs.KeyCode)
            {
                case Keys.Escape:
                    // Escape closes without checking the amounts, but OnClosing still blocks it
                    // while an edit cannot be committed.
                    DialogResult = DialogResult.Abort;
                    pEventArgs.Handled = true;
                    break;
                case Keys.F12:
                    pEventArgs.Handled = true;
                    // If the edited cell cannot be committed, the window stays open and shows no
                    // message.
                    if (m_pPayments.EndEdit() == false)
                    {
                        return;
                    }
                    // Recomputed here because the value just committed may not have been counted
                    // yet.
                    RefreshCalc();
                    // Only an exact zero is accepted, and a difference that is not a decimal
                    // counts as a mismatch. For a total of 50, vouchers worth 10 x 3 plus cash 1 x
                    // 19.99 leave 0.01, which is rejected; cash 1 x 20 leaves 0, which is
                    // accepted.
                    if (!(m_pDifference.m_pValue is decimal) || (decimal)m_pDifference.m_pValue != 0m)
                    {
                        CDebug.Show(CTranslator.Translate("WndUndefinedPayment" + "_" + "DIFFERENCE", "Razporejena plačila se ne ujemajo z vrednostjo zaključka."), CDebug.Error);
                        return;
                    }
                    DialogResult = DialogResult.OK;
                    break;
            }
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    /// <summary>
    /// The difference is the closing value less what the rows give (value times amount; rows
    /// without an amount give nothing).
    /// </summary>
    public void RefreshCalc()
    {
        string sMessage;
        try
        {
            // Adds value times amount for each row where both cells hold decimals. A row with an
            // empty amount adds nothing.
            decimal iSum = 0m;
            foreach (DataGridViewRow pRow in m_pPayments.Rows)
            {
                if (pRow.Cells["iValue"].Value is decimal && pRow.Cells["iAmount"].Value is decimal)
                {
                    iSum += (decimal)pRow.Cells["iValue"].Value * (decimal)pRow.Cells["iAmount"].Value;
                }
            }
            // A null total counts as 0, so the difference becomes the negative of the sum. For
            // example, a total of 50 and rows 10 x 3 and 1 x 15 give 50 - 45 = 5.
            m_pDifference.m_pValue = ((m_iTotal == null) ? 0m : Convert.ToDecimal(m_iTotal)) - iSum;
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnShown(object pSender, EventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnCellValueChanged(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            // Commits any pending edit before summing. If the commit fails, the previous
            // difference stays.
            if (m_pPayments.EndEdit() == false)
            {
                return;
            }

			RefreshCalc();
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        string sMessage;
        try
        {
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnClosing(object pSender, CancelEventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            // Closing fires for every close, including Escape. While an edit cannot be committed,
            // even cancelling is refused.
            if (m_pPayments.EndEdit() == false)
            {
                pEventArgs.Cancel = true;
            }
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    /// <summary>
    /// Destroy runs first, and the finally block still lets the base class dispose if Destroy
    /// throws.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                Destroy();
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
