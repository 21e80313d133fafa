/*
 * Builds an on-screen keyboard control from an XML definition and types into whatever control has
 * the focus. The constructor reads each row and key through CreateKey, which also creates a button
 * for the key, then sets the labels and lays the buttons out; Resize lays them out again. A
 * button's Submit goes to OnSubmit, which toggles Shift, passes a named key to SendKey, or passes
 * characters to SendText. SendKey and SendText both find their target through GetTarget. m_bShift
 * is shared by the labels and the typed values and is cleared after one typed key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// On-screen keyboard built from an XML definition (CManager.m_pTouchKeyboard["TouchKeyboard"] or
/// CManager.m_pTouchKeypad["TouchKeypad"]). Every child element of the root is a row and every
/// child of a row is a key:
///   &lt;TouchKeyboard&gt;&lt;Row&gt;&lt;Key sText="Q" /&gt;&lt;Key sText="⌫" sKey="Back" iWidth="2" /&gt;&lt;/Row&gt;...&lt;/TouchKeyboard&gt;
/// Key attributes: sText is the label, sValue the characters sent (sText when missing), sShiftText
/// and sShiftValue are used while Shift is on (letters switch case when missing), sKey names a
/// System.Windows.Forms.Keys member for keys that do not type (Back, Delete, Enter, Tab, Escape,
/// Left, Right, Home, End, ShiftKey), iWidth is the width in key units (1 when missing).
/// The keys never take the focus; they type into the control that has it.
/// </summary>
class CTouchKeyboard : Control
{
    /// <summary>
    /// One key of the definition and the button that shows it.
    /// </summary>
    class CKeyDefinition
    {
        /// <summary>
        /// Never null after CreateKey: it falls back to the key name, then to m_sValue, then to "".
        /// </summary>
        public string m_sText;
        /// <summary>
        /// Null when the key has neither sValue nor sText; OnSubmit then sends "".
        /// </summary>
        public string m_sValue;
        public string m_sShiftText;
        /// <summary>
        /// Falls back to the shift label, not to m_sValue; when null, OnSubmit upper-cases m_sValue
        /// instead.
        /// </summary>
        public string m_sShiftValue;
        /// <summary>
        /// Keys.None marks a key that types characters; any other value is handled by SendKey,
        /// except ShiftKey, which toggles m_bShift.
        /// </summary>
        public Keys m_iKey;
        /// <summary>
        /// Always greater than 0 (1 by default), so each row's unit total in PositionKeys is
        /// positive.
        /// </summary>
        public decimal m_iWidth;
        public CButton m_pButton;
    }

    /// <summary>
    /// Only rows with at least one key are kept, in document order.
    /// </summary>
    List<List<CKeyDefinition>> m_aRows;
    bool m_bShift;

    public CTouchKeyboard(XmlElement pDefinition)
    {
        bool bDone = false;
        try
        {
            m_aRows = new List<List<CKeyDefinition>>();
            m_bShift = false;

            Dock = DockStyle.Fill;
            BackColor = Color.FromArgb(128, 128, 128);
            // The keyboard itself must not take the focus away from the edited control.
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;

            Resize += new EventHandler(OnResize);

            if (pDefinition != null)
            {
                // Non-element nodes such as whitespace or comments are skipped; the names of row
                // and key elements are not checked.
                foreach (XmlNode pRowNode in pDefinition.ChildNodes)
                {
                    XmlElement pRow = pRowNode as XmlElement;
                    if (pRow == null) continue;

                    List<CKeyDefinition> aKeys = new List<CKeyDefinition>();
                    foreach (XmlNode pKeyNode in pRow.ChildNodes)
                    {
                        XmlElement pKey = pKeyNode as XmlElement;
                        if (pKey == null) continue;
                        CKeyDefinition pKeyDefinition = CreateKey(pKey);
                        if (pKeyDefinition != null) aKeys.Add(pKeyDefinition);
                    }
                    // Empty rows are dropped so PositionKeys never divides a row's width by zero
                    // units.
                    if (aKeys.Count > 0) m_aRows.Add(aKeys);
                }
            }

            UpdateLabels();
            PositionKeys();
            bDone = true;
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            bDone = true;
        }
        finally
        {
            if (!bDone) Dispose(true);
        }
    }

    /// <summary>
    /// Reads one key with its fallbacks, then creates its button and adds it to this control. An
    /// sKey name that Enum.Parse does not know throws, which abandons the rest of the definition in
    /// the constructor's catch. Example: Key sKey="Back" gives m_iKey Keys.Back, label "Back" and a
    /// null value.
    /// </summary>
    CKeyDefinition CreateKey(XmlElement pKey)
    {
        CKeyDefinition pResult = new CKeyDefinition();

        pResult.m_sText = pKey.HasAttribute("sText") ? pKey.GetAttribute("sText") : null;
        // The fallback reads m_sText before its own default is filled in, so a key with no sText
        // keeps a null value here.
        pResult.m_sValue = pKey.HasAttribute("sValue") ? pKey.GetAttribute("sValue") : pResult.m_sText;
        pResult.m_sShiftText = pKey.HasAttribute("sShiftText") ? pKey.GetAttribute("sShiftText") : null;
        pResult.m_sShiftValue = pKey.HasAttribute("sShiftValue") ? pKey.GetAttribute("sShiftValue") : pResult.m_sShiftText;
        pResult.m_iKey = Keys.None;
        if (pKey.HasAttribute("sKey"))
        {
            string sKey = pKey.GetAttribute("sKey");
            // "Shift" is accepted as another name for ShiftKey, the member OnSubmit treats as the
            // Shift toggle.
            if (sKey.Equals("Shift", StringComparison.OrdinalIgnoreCase)) sKey = "ShiftKey";
            // Space types a character, so it is an ordinary key with " " as its value.
            if (sKey.Equals("Space", StringComparison.OrdinalIgnoreCase)) { if (pResult.m_sValue == null) pResult.m_sValue = " "; }
            else pResult.m_iKey = (Keys)Enum.Parse(typeof(Keys), sKey, true);
        }
        // Example: Key sKey="Space" has no sText, so m_iKey stays None, m_sValue becomes " " and
        // the label becomes " ".
        if (pResult.m_sText == null)
            pResult.m_sText = pResult.m_iKey != Keys.None ? pResult.m_iKey.ToString() : (pResult.m_sValue ?? "");

        pResult.m_iWidth = 1;
        decimal iWidth;
        // Invariant culture, so "1.5" reads the same on every system; unparsable, zero or negative
        // widths keep 1.
        if (pKey.HasAttribute("iWidth") && decimal.TryParse(pKey.GetAttribute("iWidth"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out iWidth) && iWidth > 0)
            pResult.m_iWidth = iWidth;

        CButton pButton = new CButton();
        pButton.Dock = DockStyle.None;
        pButton.m_bSelectable = false;
        pButton.TabStop = false;
        pButton.BackColor = ColorTranslator.FromHtml("#F0F0F0");
        pButton.m_pBorderColor = ColorTranslator.FromHtml("#565656");
        pButton.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
        pButton.m_pHorizontalAlignment = StringAlignment.Center;
        pButton.m_pVerticalAlignment = StringAlignment.Center;
        // Lets OnSubmit get from the sending button back to its key definition.
        pButton.m_pData = pResult;
        pButton.Submit += new EventHandler(OnSubmit);
        pResult.m_pButton = pButton;
        Controls.Add(pButton);

        return pResult;
    }

    /// <summary>
    /// Sets the labels for the current Shift state. Letters without an explicit shift label switch
    /// case.
    /// </summary>
    void UpdateLabels()
    {
        foreach (List<CKeyDefinition> aKeys in m_aRows)
            foreach (CKeyDefinition pKey in aKeys)
            {
                string sText = pKey.m_sText;
                // Only character keys change with Shift; named keys always show m_sText. Example:
                // sText "Q" shows "q", and "Q" under Shift; with sShiftText "!", key "1" shows
                // "1", and "!" under Shift.
                if (m_bShift && pKey.m_iKey == Keys.None)
                    sText = pKey.m_sShiftText ?? sText.ToUpper();
                else if (pKey.m_iKey == Keys.None && pKey.m_sShiftText == null)
                    sText = sText.ToLower();
                pKey.m_pButton.Text = sText;
                // The Shift key is marked while Shift is on.
                pKey.m_pButton.m_bForceShade = pKey.m_iKey == Keys.ShiftKey && m_bShift;
                pKey.m_pButton.Invalidate();
            }
    }

    /// <summary>
    /// Rows share the height equally; in a row each key gets its share of the width by iWidth.
    /// </summary>
    void PositionKeys()
    {
        if (m_aRows.Count == 0) return;

        const int iSpacing = 2;
        // Example: a client height of 202 with 4 rows gives (202 - 2) / 4 = 50 per row; Math.Max
        // keeps the height at least 1 when the control is tiny.
        int iRowHeight = Math.Max(1, (ClientSize.Height - iSpacing) / m_aRows.Count);

        for (int iRow = 0; iRow < m_aRows.Count; iRow++)
        {
            List<CKeyDefinition> aKeys = m_aRows[iRow];
            decimal iUnits = 0;
            foreach (CKeyDefinition pKey in aKeys) iUnits += pKey.m_iWidth;

            // Kept in decimal so fractional unit widths do not add up to a drift across the row.
            // Example: a width of 302 and 10 units gives 30 per unit.
            decimal iUnitWidth = (ClientSize.Width - iSpacing) / iUnits;
            decimal iLeft = iSpacing;
            int iTop = iSpacing + iRow * iRowHeight;
            foreach (CKeyDefinition pKey in aKeys)
            {
                int iX = (int)iLeft;
                // Each right edge comes from the running decimal left, so the gaps stay iSpacing
                // wide. Example: with iLeft 2 and a unit width of 30, a 1-unit key gets x 2 and
                // width 32 - 2 - 2 = 28, and the next key starts at 32.
                int iWidth = Math.Max(1, (int)(iLeft + pKey.m_iWidth * iUnitWidth) - iX - iSpacing);
                pKey.m_pButton.SetBounds(iX, iTop, iWidth, Math.Max(1, iRowHeight - iSpacing));
                iLeft += pKey.m_iWidth * iUnitWidth;
            }
        }
    }

    void OnResize(object pSender, EventArgs pArgs)
    {
        try
        {
            PositionKeys();
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            CButton pButton = pSender as CButton;
            if (pButton == null) return;
            CKeyDefinition pKey = pButton.m_pData as CKeyDefinition;
            if (pKey == null) return;

            // The Shift key only flips the state and relabels the keys; it types nothing.
            if (pKey.m_iKey == Keys.ShiftKey)
            {
                m_bShift = !m_bShift;
                UpdateLabels();
                return;
            }

            // Named keys such as Back leave Shift as it is.
            if (pKey.m_iKey != Keys.None)
            {
                SendKey(pKey.m_iKey);
                return;
            }

            string sValue = pKey.m_sValue ?? "";
            // The same case rule as UpdateLabels, so the typed characters match the label on the
            // key.
            if (m_bShift)
                sValue = pKey.m_sShiftValue ?? sValue.ToUpper();
            else if (pKey.m_sShiftValue == null)
                sValue = sValue.ToLower();
            SendText(sValue);

            // Shift holds for one key only.
            if (m_bShift)
            {
                m_bShift = false;
                UpdateLabels();
            }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The control that has the focus in this keyboard's form, following nested containers and the
    /// editing control of a data grid.
    /// </summary>
    Control GetTarget()
    {
        // Returns null when there is no form, or rather than the keyboard itself, so nothing is
        // typed into the keyboard.
        Form pForm = FindForm();
        if (pForm == null) return null;

        Control pControl = pForm.ActiveControl;
        while (pControl is ContainerControl && (pControl as ContainerControl).ActiveControl != null)
            pControl = (pControl as ContainerControl).ActiveControl;

        // While a grid cell is being edited, its editor is a separate control, and the text goes
        // there.
        DataGridView pDataGrid = pControl as DataGridView;
        if (pDataGrid != null && pDataGrid.EditingControl != null)
            pControl = pDataGrid.EditingControl;

        if (pControl == this) return null;
        return pControl;
    }

    /// <summary>
    /// Text boxes and editable combo boxes get the text inserted at the caret, replacing any
    /// selection; other controls get it as SendKeys keystrokes.
    /// </summary>
    void SendText(string sValue)
    {
        if (sValue == null || sValue.Equals("")) return;
        Control pTarget = GetTarget();
        if (pTarget == null) return;

        TextBoxBase pTextBox = pTarget as TextBoxBase;
        if (pTextBox != null)
        {
            if (pTextBox.ReadOnly) return;
            // The whole value is dropped rather than cut short. Example: with MaxLength 10, 9
            // characters and no selection, "a" fits (10) but "ab" (11) is refused.
            if (pTextBox.MaxLength > 0 && pTextBox.TextLength - pTextBox.SelectionLength + sValue.Length > pTextBox.MaxLength) return;
            pTextBox.SelectedText = sValue;
            return;
        }

        ComboBox pComboBox = pTarget as ComboBox;
        if (pComboBox != null)
        {
            // A DropDownList combo box has no editable text.
            if (pComboBox.DropDownStyle == ComboBoxStyle.DropDownList) return;
            pComboBox.SelectedText = sValue;
            return;
        }

        SendKeys.Send(EscapeSendKeys(sValue));
    }

    /// <summary>
    /// Editing keys are applied to a writable text box directly, Tab moves the focus, and the other
    /// keys go to the CWindow's key handling, or else through SendKeys.
    /// </summary>
    void SendKey(Keys iKey)
    {
        Control pTarget = GetTarget();
        TextBoxBase pTextBox = pTarget as TextBoxBase;
        Form pForm = FindForm();

        if (pTextBox != null && !pTextBox.ReadOnly)
        {
            int iStart = pTextBox.SelectionStart;
            switch (iKey)
            {
                case Keys.Back:
                    // Example: with the caret at 5 and no selection, the character from 4 to 5 is
                    // selected and removed; an existing selection is removed as a whole.
                    if (pTextBox.SelectionLength == 0)
                    {
                        if (iStart == 0) return;
                        pTextBox.Select(iStart - 1, 1);
                    }
                    pTextBox.SelectedText = "";
                    return;
                case Keys.Delete:
                    if (pTextBox.SelectionLength == 0)
                    {
                        if (iStart >= pTextBox.TextLength) return;
                        pTextBox.Select(iStart, 1);
                    }
                    pTextBox.SelectedText = "";
                    return;
                case Keys.Left:
                    pTextBox.Select(Math.Max(0, iStart - 1), 0);
                    return;
                case Keys.Right:
                    // Moves from the end of any selection. Example: a selection starting at 3 and
                    // 2 long puts the caret at 6, capped at the text length.
                    pTextBox.Select(Math.Min(pTextBox.TextLength, iStart + pTextBox.SelectionLength + 1), 0);
                    return;
                case Keys.Home:
                    pTextBox.Select(0, 0);
                    return;
                case Keys.End:
                    pTextBox.Select(pTextBox.TextLength, 0);
                    return;
                case Keys.Enter:
                    if (pTextBox.Multiline)
                    {
                        pTextBox.SelectedText = "\r\n";
                        return;
                    }
                    // In a single-line box Enter falls through to the window's key handling below.
                    break;
            }
        }

        if (iKey == Keys.Tab && pForm != null)
        {
            // Moves forward to the next tab stop, looking into nested containers and wrapping
            // around; with no target it starts from the form.
            pForm.SelectNextControl(pTarget ?? pForm, true, true, true, true);
            return;
        }

        // Keys the text box does not take (Enter in a single-line box, Escape, ...) go to the
        // window's own key handling, as a pressed and released key.
        CWindow pWindow = pForm as CWindow;
        if (pWindow != null)
        {
            KeyEventArgs pKeyDown = new KeyEventArgs(iKey);
            pWindow.ForceOnKeyDown(pKeyDown);
            // The key-down handling may have closed or hidden the window, and then no key-up is
            // sent.
            if (pWindow.IsDisposed || !pWindow.Visible) return;
            pWindow.ForceOnKeyUp(new KeyEventArgs(iKey));
            return;
        }

        if (pTarget != null)
            SendKeys.Send("{" + iKey.ToString().ToUpper() + "}");
    }

    /// <summary>
    /// Puts braces around each SendKeys special character so it is typed literally; for example,
    /// "a+b" becomes "a{+}b".
    /// </summary>
    static string EscapeSendKeys(string sValue)
    {
        System.Text.StringBuilder pResult = new System.Text.StringBuilder();
        foreach (char c in sValue)
        {
            if ("+^%~(){}[]".IndexOf(c) >= 0) pResult.Append('{').Append(c).Append('}');
            else pResult.Append(c);
        }
        return pResult.ToString();
    }
}
