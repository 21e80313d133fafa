/*
 * Dialog for adding or editing one tax rate. It holds a title, a starting percent, an optional
 * register group number shown only when a module check passes, and a grid of percentages each
 * valid from a date. The caller sets m_iTax (null for a new tax); OnLoad clears the reused single
 * instance and, for an existing tax, fills it from GetTaxes. The grid's first row carries the
 * sentinel m_pStartDate, mirrors the starting percent box through OnValueChanged and is never sent
 * as a dated entry; AddDateTax and DeleteDateTax edit the other rows. Submit validates, sends
 * AddTax or UpdateTax with the dated entries, stores the returned key and closes with OK.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Timers;
using System.Management;
using System.Web.Services.Protocols;
using System.Web;
using System.Windows.Forms;

internal partial class CWndAddTax:CWindow
{
    // Singleton
    public static CWndAddTax m_pInstance;
    /// <summary>
    /// Key of the tax being edited, or null for a new tax; OnLoad and Submit read it, and after a
    /// successful Submit it holds the key the service returned.
    /// </summary>
    public ValueType m_iTax;
    /// <summary>
    /// Set by OnLoad only when the loaded tax carries a non-empty iRegion; otherwise it keeps its
    /// earlier value, and Submit sends it as it is.
    /// </summary>
    public ValueType m_iRegion;

    public CPanel m_pLayout;
    public CTextBox m_pTitle;
    public CTextBox m_pPercent;
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Items are a blank one with a null value and the ints 1 to 8; the chosen value is sent as
    /// iQuorionId.
    /// </summary>
    public CComboBox m_pQuorionId;

    /// <summary>
    /// Passed to CCommon.HaveModule in InitializeScreen to decide whether the group number row is
    /// shown.
    /// </summary>
    public CCommunicationDocument m_pRCashiers;

    /// <summary>
    /// One row of controls below the grid that reads as a sentence: label, date picker, label,
    /// percent box, "%" label and the add button.
    /// </summary>
    public FlowLayoutPanel m_pAddDateTax;
    public CLabel m_pAddDateTaxTitle1;
    public CDateTimePicker m_pAddDateTaxFromDate;
    public CLabel m_pAddDateTaxTitle2;
    public CTextBox m_pAddDateTaxPercent;
    public CLabel m_pAddDateTaxTitle3;
    public CButton m_pAddDateTaxAdd;

    public CButton m_pDeleteDateTax;

    /// <summary>
    /// Builds the controls once; a second construction returns early without a layout, so callers
    /// use Instance.
    /// </summary>
    public CWndAddTax()
    {
        bool vDispose = false;
        try
        {
            // Singleton
            if (m_pInstance!=null)
            {
                vDispose = true;
                return;
            }
            m_pInstance = this;

            // Attributes
            Size = new Size(575, 400);
            Text = CTranslator.Translate(("WndAddTax" + "_" + "4BBF1E45"), "Urejanje davčne stopnje");
            Load += OnLoad;
            Shown += OnShown;
            KeyDown += OnKeyDown;

            // Initialization
            m_iTax = null;

            // Layout
            m_pLayout = new CPanel();
            // The group number row starts hidden through its style until InitializeScreen decides.
            // The grey pStatus row at the bottom holds the shortcut hints.
            m_pLayout.Initialize(

                "<table cellpadding=\"0\" cellspacing=\"0\">" +

                    "<tr height=\"*\">" +
                        "<td width=\"*\" style=\"padding: 1px\">" +

                            "<table cellpadding=\"0\" cellspacing=\"1px\">" +

                                "<tr height=\"20px\">" +
                                    "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate(("WndAddTax" + "_" + "4BD0CDF3"), "Opis")) + "</td>" +
                                    "<td id=\"sTitle\" width=\"250px\"></td>" +
                                "</tr>" +

                                "<tr height=\"20px\">" +
                                    "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate(("WndAddTax" + "_" + "4BD0CDF8"), "Začetni procent")) + "</td>" +
                                    "<td width=\"60px\" id=\"iPercent\"></td>" +
                                    "<td width=\"60px\">%</td>" +
                                "</tr>" +

                                "<tr height=\"21px\" id=\"iQuorionIdContainer\" style=\"display: none\">" +
                                    "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate(("WndAddTax" + "_" + "530F320F"), "Id na Quorion blagajni")) + "</td>" +
                                    "<td width=\"100px\" id=\"iQuorionId\"></td>" +
                                "</tr>" +

                                "<tr height=\"40px\">" +
                                    "<td></td>" +
                                "</tr>" +

                                "<tr height=\"23px\">" +
                                    "<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate(("WndAddTax" + "_" + "51B7439C"), "Datumsko obdobje davčnih stopenj")) + "</td>" +
                                "</tr>" +

                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"*\">" +
                                                "<td width=\"*\" id=\"pDataGrid\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "<td width=\"70px\" id=\"pDeleteDateTax\"></td>" +
                                "</tr>" +

                                "<tr height=\"23px\">" +
                                    "<td width=\"*\" id=\"pAddDateTax\"></td>" +
                                "</tr>" +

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

            // Shortcuts
            CPanel vBottom = new CPanel();
            vBottom.Initialize(
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>");
            m_pLayout["pShortcuts"].Controls.Add(vBottom);
            FlowLayoutPanel vShortcutsLeft = new FlowLayoutPanel();
            vShortcutsLeft.Dock = DockStyle.Fill;
            vBottom["pShortcutsLeft"].Controls.Add(vShortcutsLeft);
            FlowLayoutPanel vShortcutsRight = new FlowLayoutPanel();
            vShortcutsRight.Dock = DockStyle.Fill;
            vShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            vBottom["pShortcutsRight"].Controls.Add(vShortcutsRight);
            // Escape hint on the left and F12 hint right-aligned; OnKeyDown handles the keys
            // themselves.
            AddShortcutButton(vShortcutsLeft, Keys.Escape, CTranslator.Translate(("WndAddTax" + "_" + "CANCELLOWER"), "prekliči"));
            AddShortcutButton(vShortcutsRight, Keys.F12, CTranslator.Translate(("WndAddTax" + "_" + "SUBMITLOWER"), "potrdi"));

            // DeleteDateTax
            m_pDeleteDateTax = new CButton();
            m_pLayout["pDeleteDateTax"].Controls.Add(m_pDeleteDateTax);
            m_pDeleteDateTax.Dock = DockStyle.None;
            m_pDeleteDateTax.Size = new Size(60, 20);
            m_pDeleteDateTax.Text = CTranslator.Translate(("WndAddTax" + "_" + "51B74FC3"), "Briši");
            // Both grid buttons share OnSubmit, which tells them apart by sender.
            m_pDeleteDateTax.Submit += OnSubmit;

            // AddDateTax
            m_pAddDateTax = new FlowLayoutPanel();
            m_pAddDateTax.Dock = DockStyle.Fill;
            m_pLayout["pAddDateTax"].Controls.Add(m_pAddDateTax);
            m_pAddDateTaxTitle1 = new CLabel();
            m_pAddDateTaxTitle1.TextAlign = ContentAlignment.MiddleLeft;
            m_pAddDateTaxTitle1.Text = CTranslator.Translate(("WndAddTax" + "_" + "51B74473"), "Dodaj davčno stopnjo, veljavno od");
            m_pAddDateTaxTitle1.Dock = DockStyle.None;
            m_pAddDateTaxTitle1.AutoSize = true;
            m_pAddDateTaxTitle1.MinimumSize = new Size(0, 23);
            m_pAddDateTax.Controls.Add(m_pAddDateTaxTitle1);
            m_pAddDateTaxFromDate = new CDateTimePicker();
            m_pAddDateTaxFromDate.Dock = DockStyle.None;
            m_pAddDateTaxFromDate.Size = new Size(140, 23);
            m_pAddDateTax.Controls.Add(m_pAddDateTaxFromDate);
            m_pAddDateTaxTitle2 = new CLabel();
            m_pAddDateTaxTitle2.Dock = DockStyle.None;
            m_pAddDateTaxTitle2.Text = CTranslator.Translate(("WndAddTax" + "_" + "51B744C6"), "s procentom");
            m_pAddDateTaxTitle2.AutoSize = true;
            m_pAddDateTaxTitle2.MinimumSize = new Size(0, 23);
            m_pAddDateTaxTitle2.TextAlign = ContentAlignment.MiddleLeft;
            m_pAddDateTax.Controls.Add(m_pAddDateTaxTitle2);
            m_pAddDateTaxPercent = new CTextBox(typeof(decimal));
            m_pAddDateTaxPercent.Size = new Size(60, 23);
            m_pAddDateTax.Controls.Add(m_pAddDateTaxPercent);
            m_pAddDateTaxTitle3 = new CLabel();
            m_pAddDateTaxTitle3.Dock = DockStyle.None;
            m_pAddDateTaxTitle3.Text = ("%");
            m_pAddDateTaxTitle3.AutoSize = true;
            m_pAddDateTaxTitle3.MinimumSize = new Size(0, 23);
            m_pAddDateTaxTitle3.TextAlign = ContentAlignment.MiddleLeft;
            m_pAddDateTax.Controls.Add(m_pAddDateTaxTitle3);
            m_pAddDateTaxAdd = new CButton();
            m_pAddDateTaxAdd.Text = CTranslator.Translate(("WndAddTax" + "_" + "51B74895"), "Dodaj");
            m_pAddDateTaxAdd.Dock = DockStyle.None;
            m_pAddDateTaxAdd.Size = new Size(60, 20);
            // Only the hint drawn on the button; the F3 key is handled in OnKeyDown.
            m_pAddDateTaxAdd.m_sShortcut = "F3";
            m_pAddDateTax.Controls.Add(m_pAddDateTaxAdd);
            m_pAddDateTaxAdd.Submit += OnSubmit;

            // Title
            m_pTitle = new CTextBox(typeof(string));
            m_pTitle.m_bNecessary = true;
            m_pLayout["sTitle"].Controls.Add(m_pTitle);

            // Percent
            m_pPercent = new CTextBox(typeof(decimal));
            // Shown with two decimal places, so 22 appears as 22.00 in the current culture's
            // format.
            m_pPercent.m_sFormat = "N2";
            m_pPercent.m_bNecessary = true;
            m_pLayout["iPercent"].Controls.Add(m_pPercent);
            // Lets OnValueChanged copy each change of the starting percent into the grid's
            // starting row.
            m_pPercent.ValueChanged += OnValueChanged;

            // QuorionId
            m_pQuorionId = new CComboBox();
            m_pLayout["iQuorionId"].Controls.Add(m_pQuorionId);

            // DataGrid
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The grid is read-only; rows change only through AddDateTax, DeleteDateTax and the
            // starting percent box.
            m_pDataGrid.ReadOnly = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            // Dates are shown as day.month.year; the column fills the width left over by the
            // percent column.
            CDataGridViewTextBoxColumn vDateTimeColumn = new CDataGridViewTextBoxColumn("pFromDate", CTranslator.Translate(("WndAddTax" + "_" + "51B711E4"), "Veljaven od"), typeof(DateTime), "dd.MM.yyyy");
            vDateTimeColumn.m_bFill = true;
            m_pDataGrid.Columns.Add(vDateTimeColumn);
            // Maps the sentinel start date to a label, so the starting row shows a word instead of
            // that date; the key must stay equal to m_pStartDate.
            vDateTimeColumn.m_pTranslates = new Hashtable();
            vDateTimeColumn.m_pTranslates[new DateTime(1970, 1, 1)] = CTranslator.Translate(("WndAddTax" + "_" + "51B7125F"), "Začetek");
            CDataGridViewTextBoxColumn vPercentColumn = new CDataGridViewTextBoxColumn("iPercent", CTranslator.Translate(("WndAddTax" + "_" + "51B71208"), "Procent"), typeof(decimal), "N2");
            vPercentColumn.Width = 100;
            m_pDataGrid.Columns.Add(vPercentColumn);

            // Return
            vDispose = true;
            return;
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
            vDispose = true;
            return;
        }
        finally
        {
            if (!vDispose) base.Dispose(true);
        }
    }

    private void ReleaseResources()
    {
        try
        {
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    new public static CWndAddTax Instance
    {
        get
        {
            try { if (m_pInstance == null) m_pInstance = new CWndAddTax(); }
            catch (Exception vException)
            {
                String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(vStack);
                CDebug.Write(vStack);
                CDebug.SendMail("Debug report", vStack);
                CDebug.Show(vStack, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Called from OnLoad each time, so the row follows the current module check.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            bool vQuorion = false;

            if (CCommon.HaveModule("TS_ExportCashiers_Quorion", m_pRCashiers)) vQuorion = true;

            m_pLayout["iQuorionIdContainer"].m_bVisible = vQuorion;
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    /// <summary>
    /// The from-date of the grid row that holds the starting percent (shown as "Začetek").
    /// </summary>
    public static readonly DateTime m_pStartDate = new DateTime(1970, 1, 1);

    /// <summary>
    /// Resets the reused window and, when m_iTax is set, loads that tax (GetTaxes{iTax}) with its
    /// dated percentages (DateTax children).
    /// </summary>
    public void OnLoad(object a, EventArgs b)
    {
        try
        {
            // The single instance is reused, so every input and the grid are reset before anything
            // is loaded.
            m_pTitle.m_pValue = null;
            m_pPercent.m_pValue = null;
            m_pAddDateTaxFromDate.Value = DateTime.Today;
            m_pAddDateTaxPercent.m_pValue = null;
            m_pDataGrid.Rows.Clear();

            // Quorion registers number their tax groups from 1; the empty item means none.
            m_pQuorionId.Items.Clear();
            m_pQuorionId.Items.Add(new CComboBoxItem(null, ""));
            // The values are ints, matching the int that XmlToObj gives for iQuorionId, so a
            // stored group number can be selected.
            for (int i = 1; i <= 8; i++)
                m_pQuorionId.Items.Add(new CComboBoxItem(i, i.ToString()));
            m_pQuorionId.m_pValue = null;

            // Called after the combo is refilled and before the tax is loaded.
            InitializeScreen();

            // The starting percent is the first grid row; OnValueChanged keeps it in step with
            // the percent box.
            DataGridViewRow vStart = new DataGridViewRow();
            // Cell values go in column order (pFromDate, iPercent); the percent stays null until a
            // tax is loaded or typed.
            vStart.CreateCells(m_pDataGrid, m_pStartDate, null);
            m_pDataGrid.Rows.Add(vStart);

            // A new tax keeps only the empty starting row.
            if (m_iTax != null)
            {
                CCommunicationDocument vRequest = new CCommunicationDocument();
                vRequest["Packet"].AppendChild(vRequest.CreateElement("GetTaxes"));
                vRequest["Packet"]["GetTaxes"].SetAttribute("iTax", CXml.ObjToXml(m_iTax));
                CCommunicationDocument vResponse = CManager.Send(CManager.m_pSession, vRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // Reads the first Tax element of the reply.
                System.Xml.XmlElement vTax = vResponse["Packet"]["Tax"];

                m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), vTax.GetAttribute("sTitle")) as string;
                m_pPercent.m_pValue = CXml.XmlToObj(typeof(decimal), vTax.GetAttribute("iPercent"));
                m_pQuorionId.m_pValue = CXml.XmlToObj(typeof(int), vTax.GetAttribute("iQuorionId"));
                // GetAttribute returns an empty string for a missing attribute, so the region is
                // read only when the tax has one.
                if (vTax.GetAttribute("iRegion") != "")
                    m_iRegion = CXml.XmlToObj(typeof(int), vTax.GetAttribute("iRegion")) as ValueType;
                // The starting row gets the loaded percent directly rather than waiting on the
                // box's change event.
                m_pDataGrid.Rows[0].Cells["iPercent"].Value = m_pPercent.m_pValue;

                // Only DateTax children become rows; other child nodes are skipped.
                foreach (System.Xml.XmlNode vNode in vTax.ChildNodes)
                {
                    System.Xml.XmlElement vDateTax = vNode as System.Xml.XmlElement;
                    if (vDateTax == null || vDateTax.Name != "DateTax") continue;

                    DataGridViewRow vRow = new DataGridViewRow();
                    vRow.CreateCells(m_pDataGrid,
                        CXml.XmlToObj(typeof(DateTime), vDateTax.GetAttribute("pFromDate")),
                        CXml.XmlToObj(typeof(decimal), vDateTax.GetAttribute("iPercent")));
                    m_pDataGrid.Rows.Add(vRow);
                }
                // Sorted by date, so when dated entries lie after the sentinel the starting row
                // comes first.
                m_pDataGrid.Sort(m_pDataGrid.Columns["pFromDate"], ListSortDirection.Ascending);
            }
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    public void OnKeyDown(object a, KeyEventArgs b)
    {
        try
        {
            // F3 is the shortcut drawn on the add button of the dated percentages.
            switch (b.KeyCode)
            {
                case Keys.F3: AddDateTax(); b.Handled = true; break;
                case Keys.F12: Submit(); b.Handled = true; break;
                // Setting DialogResult on a window shown as a dialog closes it.
                case Keys.Escape: DialogResult = DialogResult.Cancel; b.Handled = true; break;
            }
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    public void OnValueChanged(object a, EventArgs b)
    {
        try
        {
            // The starting row of the grid shows the starting percent as it is typed.
            if (a == m_pPercent)
                foreach (DataGridViewRow vRow in m_pDataGrid.Rows)
                    if (m_pStartDate.Equals(vRow.Cells["pFromDate"].Value))
                        vRow.Cells["iPercent"].Value = m_pPercent.m_pValue;
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Adds the percent valid from the chosen date. A date that already has a percent gets the new
    /// one instead.
    /// </summary>
    public void AddDateTax()
    {
        try
        {
            // Drops the time of day, so a picker value of 14:30 compares equal to a stored
            // midnight date on the same day.
            DateTime vFromDate = m_pAddDateTaxFromDate.Value.Date;
            object vPercent = m_pAddDateTaxPercent.m_pValue;

            if (vPercent == null)
            {
                CDebug.Show(CTranslator.Translate(("WndAddTax" + "_" + "PERCENTEMPTY"), "Procent ni vnešen."), CDebug.Error);
                m_pAddDateTaxPercent.Focus();
                return;
            }
            // The sentinel date and anything earlier are refused, because the starting row alone
            // represents the starting percent and earlier dates would sort ahead of it.
            if (vFromDate <= m_pStartDate)
            {
                CDebug.Show(CTranslator.Translate(("WndAddTax" + "_" + "DATEWRONG"), "Datum ni pravilen."), CDebug.Error);
                m_pAddDateTaxFromDate.Focus();
                return;
            }

            // Looks for an existing row with the same date; this method never adds a second row
            // for one date.
            DataGridViewRow vRow = null;
            foreach (DataGridViewRow vOther in m_pDataGrid.Rows)
                if (vFromDate.Equals(vOther.Cells["pFromDate"].Value))
                    vRow = vOther;
            if (vRow == null)
            {
                vRow = new DataGridViewRow();
                // A new row is added in column order: date, then percent.
                vRow.CreateCells(m_pDataGrid, vFromDate, vPercent);
                m_pDataGrid.Rows.Add(vRow);
            }
            else
                vRow.Cells["iPercent"].Value = vPercent;

            // Sorting again keeps the dates in order after an addition.
            m_pDataGrid.Sort(m_pDataGrid.Columns["pFromDate"], ListSortDirection.Ascending);
            // Clears the percent so the same entry is not added twice by accident; the date stays.
            m_pAddDateTaxPercent.m_pValue = null;
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Removes the selected dated percent; the starting percent stays.
    /// </summary>
    public void DeleteDateTax()
    {
        try
        {
            // Nothing is selected, so nothing is removed.
            if (m_pDataGrid.CurrentRow == null) return;
            if (m_pStartDate.Equals(m_pDataGrid.CurrentRow.Cells["pFromDate"].Value))
            {
                CDebug.Show(CTranslator.Translate(("WndAddTax" + "_" + "STARTDELETE"), "Začetnega procenta ni mogoče izbrisati."), CDebug.Error);
                return;
            }
            // Removes the row from the grid only; Submit later sends the whole remaining set of
            // dated entries.
            m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Saves the tax: AddTax without m_iTax, UpdateTax with it; sTitle, the starting iPercent,
    /// iQuorionId and iRegion, with one DateTax{pFromDate, iPercent} child per dated percent. On
    /// success m_iTax holds the stored key and the window closes with OK.
    /// </summary>
    public void Submit()
    {
        try
        {
            // The title is trimmed: one made only of spaces is refused, and the trimmed text is
            // what gets sent.
            string vTitle = m_pTitle.m_pValue as string;
            if (vTitle != null) vTitle = vTitle.Trim();
            if (vTitle == null || vTitle == "")
            {
                CDebug.Show(CTranslator.Translate(("WndAddTax" + "_" + "TITLEEMPTY"), "Opis ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            if (m_pPercent.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate(("WndAddTax" + "_" + "PERCENTEMPTY"), "Procent ni vnešen."), CDebug.Error);
                m_pPercent.Focus();
                return;
            }

            // With no key the service creates the tax; with a key it updates that tax.
            string vCommand = (m_iTax == null) ? "AddTax" : "UpdateTax";
            CCommunicationDocument vRequest = new CCommunicationDocument();
            System.Xml.XmlElement vTax = vRequest.CreateElement(vCommand);
            vRequest["Packet"].AppendChild(vTax);
            if (m_iTax != null) vTax.SetAttribute("iTax", CXml.ObjToXml(m_iTax));
            vTax.SetAttribute("sTitle", CXml.ObjToXml(vTitle));
            // The starting percent goes on the element itself, not as a DateTax child.
            vTax.SetAttribute("iPercent", CXml.ObjToXml(m_pPercent.m_pValue));
            // A null value comes from the blank item and means no group number.
            vTax.SetAttribute("iQuorionId", CXml.ObjToXml(m_pQuorionId.m_pValue));
            vTax.SetAttribute("iRegion", CXml.ObjToXml(m_iRegion));
            foreach (DataGridViewRow vRow in m_pDataGrid.Rows)
            {
                // The starting row is skipped; its percent is already sent as iPercent on the tax.
                if (m_pStartDate.Equals(vRow.Cells["pFromDate"].Value)) continue;
                System.Xml.XmlElement vDateTax = vRequest.CreateElement("DateTax");
                vDateTax.SetAttribute("pFromDate", CXml.ObjToXml(vRow.Cells["pFromDate"].Value));
                vDateTax.SetAttribute("iPercent", CXml.ObjToXml(vRow.Cells["iPercent"].Value));
                vTax.AppendChild(vDateTax);
            }

            CCommunicationDocument vResponse = CManager.Send(CManager.m_pSession, vRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure; the entered values stay for another try.
            if (vResponse == null) return;

            // When the reply carries a Tax element, its key is stored; otherwise m_iTax keeps its
            // previous value, as it does for an update.
            if (vResponse["Packet"]["Tax"] != null)
                m_iTax = CXml.XmlToObj(typeof(int), vResponse["Packet"]["Tax"].GetAttribute("iTax")) as ValueType;
            // Setting DialogResult closes the dialog with OK, so the caller can read m_iTax.
            DialogResult = DialogResult.OK;
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    // Event handlers

    public void OnShown(object a, EventArgs b)
    {
        try
        {
            // The title box gets focus each time the window appears.
            m_pTitle.Focus();
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    public override void OnSubmit(object a, EventArgs b)
    {
        try
        {
            // The base handler runs after either button's own action.
            if (a == m_pDeleteDateTax) DeleteDateTax();
            if (a == m_pAddDateTaxAdd) AddDateTax();
            base.OnSubmit(a, b);
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
    }

    /// <summary>
    /// The finally disposes the base even when ReleaseResources throws.
    /// </summary>
    protected override void Dispose(bool vDispose)
    {
        if (vDispose)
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
