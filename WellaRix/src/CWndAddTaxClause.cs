/*
 * Provides a reusable dialog for entering or editing one tax clause: a title, the clause text, a
 * tax percent, how the retail price is computed, and an optional informative tax recapitulation
 * with its note. The constructor builds a table layout whose cell ids host the input controls, and
 * the static Instance property creates the window once and keeps it in m_pInstance for reuse. On
 * each Load the fields are reset and, when m_iTaxClause holds a key, filled from a GetTaxClauses
 * reply. F12 runs Submit, which checks the input and sends AddTaxClause or UpdateTaxClause, while
 * Escape cancels. Ticking or clearing the informative checkbox shows or hides the note row through
 * InitializeScreen, and every method except Dispose catches its own exceptions and reports them
 * through CDebug.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class CWndAddTaxClause : CWindow
{
    #region CONSTANTS

    #endregion
    #region VARIABLES

    /// <summary>
    /// Shared window that Instance hands out, so the same controls and values are reused across
    /// openings.
    /// </summary>
    public static CWndAddTaxClause m_pInstance;
    /// <summary>
    /// Boxed key of the clause being edited; null selects the add path in both OnLoad and Submit.
    /// After a successful Submit it holds the stored key.
    /// </summary>
    public ValueType m_iTaxClause;
    public CPanel m_pLayout;
    public CTextBox m_pTitle;
    public CTextBox m_pTaxClause;
    public CTextBox m_pTaxPercent;
    public CCheckBox m_pInfoTaxes;
    public CTextBox m_pInfoTaxesDescription;
    /// <summary>
    /// Holds Boolean items (true for the first choice, false for the second), and that value is
    /// what Submit sends as bTaxClauseFromNett.
    /// </summary>
    public CComboBox m_pTaxClauseFromNett;
    #endregion

    #region CONSTRUCTORS

    public CWndAddTaxClause()
    {
        try
        {
            // Only the first constructed window registers itself and builds controls; a later
            // construction leaves m_pInstance pointing at the first one.
            if (m_pInstance != null) return;
            m_pInstance = this;
            #region INITIALIZELAYOUT

            Size = new Size(600, 400);
            Text = CTranslator.Translate("WndAddTaxClause" + "_" + "4D4745B9", "Urejanje podatkov o davčni klavzuli");

            // Load resets and fills the fields, Shown moves focus, and KeyDown maps F12 and
            // Escape; all three are wired once here because the window is reused.
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);

            KeyDown += new KeyEventHandler(OnKeyDown);

            // TABLE:

            m_pLayout = new CPanel();
            // Cell ids in this markup are the keys used below with m_pLayout["id"] to place
            // controls, and pInfoTaxesDescriptionContainer is the row InitializeScreen hides.
            // Pixel widths and heights are fixed, and "*" takes the remaining space.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\">" +
                            "<table>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddTaxClause" + "_" + "4D4745C9", "Naziv")) + "</td>" +
                                    "<td width=\"220px\" id=\"sTitle\"></td>" +
                                "</tr>" +
                                "<tr height=\"100px\">" +
                                    "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddTaxClause" + "_" + "4D4745D8", "Klavzula")) + "</td>" +
                                    "<td width=\"400px\" id=\"sTaxClause\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\"></tr>" +

                                "<tr height=\"22px\">" +
                                    "<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddTaxClause" + "_" + "4D475360", "DDV %")) + "</td>" +
                                    "<td width=\"70px\" id=\"iTaxPercent\"></td>" +
                                "</tr>" +

                                "<tr height=\"22px\">" +
                                    "<td width=\"150px\" valign=\"absmiddle\">" + CXml.Escape(CTranslator.Translate("WndAddTaxClause" + "_" + "55892561", "Način izračuna MP cene")) + "</td>" +
                                    "<td width=\"200px\" id=\"pTaxClauseFromNett\"></td>" +
                                "</tr>" +

                                "<tr height=\"22px\"><td></td></tr>" +

                                "<tr height=\"22px\">" +
                                    "<td width=\"20px\" id=\"pInfoTaxes\"></td>" +
                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndAddTaxClause" + "_" + "5093A884", "Informativni prikaz DDV rekapitulacije z originalno davčno stopnjo")) + "</td>" +
                                "</tr>" +

                                "<tr height=\"100px\" id=\"pInfoTaxesDescriptionContainer\">" +
                                    "<td width=\"150px\">" + CTranslator.Translate("WndAddTaxClause" + "_" + "5093B0C5", "Opombe informativnega prikaza na dokumentu") + "</td>" +
                                    "<td width=\"400px\" id=\"sInfoTaxesDescription\"></td>" +
                                "</tr>" +
                                "<tr height=\"1px\"></tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +

                    "<tr height=\"30px\" id=\"pStatus\">" +
                        "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                            "<table bgcolor=\"#808080\">" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            // Status bar split into a left part that fills the width and a 200px right part, which
            // holds the submit shortcut.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);
            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // RightToLeft packs buttons against the right edge, so the F12 button sits in the
            // bar's right corner.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddTaxClause" + "_" + "SUBMITLOWER", "potrdi"));


            // CONTROLS:

            m_pTitle = new CTextBox(typeof(String));
            m_pTitle.m_bSelectAll = false;
            m_pLayout["sTitle"].Controls.Add(m_pTitle);

            m_pTaxClause = new CTextBox(typeof(String));
            m_pTaxClause.m_bCapsLock = false;
            m_pTaxClause.Multiline = true;
            m_pTaxClause.m_bSelectAll = false;
            m_pLayout["sTaxClause"].Controls.Add(m_pTaxClause);

            // Decimal-typed box; the standard N2 format shows two decimals, so a value of 22
            // displays as 22.00 (separators follow the current culture).
            m_pTaxPercent = new CTextBox(typeof(Decimal));
            m_pTaxPercent.m_sFormat = "N2";
            m_pLayout["iTaxPercent"].Controls.Add(m_pTaxPercent);

            m_pInfoTaxes = new CCheckBox();
            m_pLayout["pInfoTaxes"].Controls.Add(m_pInfoTaxes);
            // Only the checkbox raises ValueChanged here, and OnValueChanged uses it to keep the
            // note row's visibility in step with the tick.
            m_pInfoTaxes.ValueChanged += new EventHandler(OnValueChanged);

            m_pInfoTaxesDescription = new CTextBox(typeof(String));
            m_pInfoTaxesDescription.m_bCapsLock = false;
            m_pInfoTaxesDescription.Multiline = true;
            m_pInfoTaxesDescription.m_bSelectAll = false;
            m_pLayout["sInfoTaxesDescription"].Controls.Add(m_pInfoTaxesDescription);

            m_pTaxClauseFromNett = new CComboBox();
            // The first item carries true and is the default OnLoad selects; the second carries
            // false.
            m_pTaxClauseFromNett.Items.Add(new CComboBoxItem(true, CTranslator.Translate("WndAddTaxClause" + "_" + "558926EE", "Znižaj MP ceno za vrednost DDV")));
            m_pTaxClauseFromNett.Items.Add(new CComboBoxItem(false, CTranslator.Translate("WndAddTaxClause" + "_" + "558926F1", "Obrži MP ceno")));
            m_pLayout["pTaxClauseFromNett"].Controls.Add(m_pTaxClauseFromNett);


            #endregion
        }
        catch (Exception exc)
        {
            // The report joins the exception's own trace with the current Environment.StackTrace,
            // then logs, mails and shows it; the exception is not rethrown, so the caller
            // continues.
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    #endregion
    #region PROPERTIES

    public static CWndAddTaxClause Instance
    {
        get
        {
            try
            {
                // Creates the window lazily on first access. If construction fails, the handler
                // below reports it and the current m_pInstance value is returned.
                if (m_pInstance == null) m_pInstance = new CWndAddTaxClause();
            }
            catch (Exception exc)
            {
                String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(msg);
                CDebug.Write(msg);
                CDebug.SendMail("Debug report", msg);
                CDebug.Show(msg, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    #endregion
    #region METHODS

    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Shows the note row only while the informative checkbox is ticked; a hidden note keeps its
    /// text in the box, but Submit drops it.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            if (m_pInfoTaxes.Checked)
                m_pLayout["pInfoTaxesDescriptionContainer"].m_bVisible = true;
            else
                m_pLayout["pInfoTaxesDescriptionContainer"].m_bVisible = false;

        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Resets the reused window and, when m_iTaxClause is set, loads that clause
    /// (GetTaxClauses{iTaxClause}).
    /// </summary>
    public void OnLoad(Object sender, EventArgs e)
    {
        try
        {
            // Clears every field first, so a reused window never shows values from its previous
            // opening when it is adding a new clause.
            m_pTitle.m_pValue = null;
            m_pTaxClause.m_pValue = null;
            m_pTaxPercent.m_pValue = null;
            // true selects the first combo item, the same default used when a loaded clause lacks
            // the attribute.
            m_pTaxClauseFromNett.m_pValue = true;
            m_pInfoTaxes.m_pValue = false;
            m_pInfoTaxesDescription.m_pValue = null;

            if (m_iTaxClause != null)
            {
                CCommunicationDocument rCall = new CCommunicationDocument();
                rCall["Packet"].AppendChild(rCall.CreateElement("GetTaxClauses"));
                // The request carries only the key, and the reply's Packet/TaxClause element
                // supplies every field read below.
                rCall["Packet"]["GetTaxClauses"].SetAttribute("iTaxClause", CXml.ObjToXml(m_iTaxClause));
                CCommunicationDocument rResult = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                System.Xml.XmlElement pClause = rResult["Packet"]["TaxClause"];

                m_pTitle.m_pValue = CXml.XmlToObj(typeof(String), pClause.GetAttribute("sTitle")) as String;
                m_pTaxClause.m_pValue = CXml.XmlToObj(typeof(String), pClause.GetAttribute("sTaxClause")) as String;
                m_pTaxPercent.m_pValue = CXml.XmlToObj(typeof(Decimal), pClause.GetAttribute("iTaxPercent"));
                // A clause stored without the choice keeps the first item, lowering the price.
                if (pClause.GetAttribute("bTaxClauseFromNett") != "")
                    m_pTaxClauseFromNett.m_pValue = CXml.XmlToObj(typeof(Boolean), pClause.GetAttribute("bTaxClauseFromNett"));
                // Setting the checkbox value here may or may not raise ValueChanged, so the
                // InitializeScreen call after this block is what keeps the note row's visibility
                // in step with the loaded value.
                m_pInfoTaxes.m_pValue = CXml.XmlToObj(typeof(Boolean), pClause.GetAttribute("bInfoTaxes"));
                m_pInfoTaxesDescription.m_pValue = CXml.XmlToObj(typeof(String), pClause.GetAttribute("sInfoTaxesDescription")) as String;
            }

            InitializeScreen();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public void OnKeyDown(Object sender, KeyEventArgs e)
    {
        try
        {
            // The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit.
            switch (e.KeyCode)
            {
                case Keys.F12: Submit(); e.Handled = true; break;
                // Setting DialogResult on a modally shown form closes it, leaving m_iTaxClause and
                // the fields unchanged.
                case Keys.Escape: DialogResult = DialogResult.Cancel; e.Handled = true; break;
            }
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// Saves the clause: AddTaxClause without m_iTaxClause, UpdateTaxClause with it. On success
    /// m_iTaxClause holds the stored key and the window closes with OK; on failure it stays open.
    /// </summary>
    public void Submit()
    {
        try
        {
            // Checks run in field order (title, clause, percent). The first failure shows its
            // message, focuses that field and stops, so only one error is shown per attempt.
            String sTitle = m_pTitle.m_pValue as String;
            // The title is sent trimmed, so "  Export  " is stored as "Export".
            if (sTitle != null) sTitle = sTitle.Trim();
            if (sTitle == null || sTitle.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddTaxClause" + "_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            String sTaxClause = m_pTaxClause.m_pValue as String;
            // The clause is only trimmed for the emptiness check and is sent with its original
            // spacing and line breaks.
            if (sTaxClause == null || sTaxClause.Trim().Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddTaxClause" + "_" + "CLAUSEEMPTY", "Klavzula ni vnešena."), CDebug.Error);
                m_pTaxClause.Focus();
                return;
            }
            // Only a missing percent is rejected, so 0 is accepted and sent.
            if (m_pTaxPercent.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddTaxClause" + "_" + "PERCENTEMPTY", "DDV % ni vnešen."), CDebug.Error);
                m_pTaxPercent.Focus();
                return;
            }

            String sCommand = (m_iTaxClause == null) ? "AddTaxClause" : "UpdateTaxClause";
            CCommunicationDocument rCall = new CCommunicationDocument();
            System.Xml.XmlElement pClause = rCall.CreateElement(sCommand);
            rCall["Packet"].AppendChild(pClause);
            // The key is sent only on the update path; AddTaxClause goes without it and the reply
            // supplies it.
            if (m_iTaxClause != null) pClause.SetAttribute("iTaxClause", CXml.ObjToXml(m_iTaxClause));
            pClause.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            pClause.SetAttribute("sTaxClause", CXml.ObjToXml(sTaxClause));
            pClause.SetAttribute("iTaxPercent", CXml.ObjToXml(m_pTaxPercent.m_pValue));
            pClause.SetAttribute("bTaxClauseFromNett", CXml.ObjToXml(m_pTaxClauseFromNett.m_pValue));
            pClause.SetAttribute("bInfoTaxes", CXml.ObjToXml(m_pInfoTaxes.m_pValue));
            // The note belongs to the informative recapitulation and is kept only with it.
            pClause.SetAttribute("sInfoTaxesDescription", CXml.ObjToXml(m_pInfoTaxes.Checked ? m_pInfoTaxesDescription.m_pValue : null));
            CCommunicationDocument rResult = CManager.Send(CManager.m_pSession, rCall, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure; the entered values stay for another try.
            if (rResult == null) return;

            // When the reply has no TaxClause element, m_iTaxClause keeps its prior value, which
            // on an update is already the right key.
            if (rResult["Packet"]["TaxClause"] != null)
                m_iTaxClause = CXml.XmlToObj(typeof(Int32), rResult["Packet"]["TaxClause"].GetAttribute("iTaxClause")) as ValueType;
            // OK is set only after a reply arrived, so the caller can read m_iTaxClause once the
            // dialog closes with OK.
            DialogResult = DialogResult.OK;
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    public void OnShown(Object sender, EventArgs e)
    {
        try
        {
            // Focus runs here rather than in OnLoad because a control accepts focus only once the
            // form is visible.
            m_pTitle.Focus();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }


    public void OnValueChanged(Object sender, EventArgs e)
    {
        try
        {
            // The handler checks the sender, so other controls wired to it later do not trigger a
            // layout change.
            if (sender == m_pInfoTaxes)
                InitializeScreen();
        }
        catch (Exception exc)
        {
            String msg = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(msg);
            CDebug.Write(msg);
            CDebug.SendMail("Debug report", msg);
            CDebug.Show(msg, CDebug.Error);
        }
    }

    /// <summary>
    /// On explicit disposal ReleaseResources runs first, and finally makes sure the base disposal
    /// still happens if it throws. The finalizer path goes straight to the base.
    /// </summary>
    protected override void Dispose(bool disposing)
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

    #endregion
}
