/*
 * Settings page for ticket printing at this workstation. An on/off switch and a printer name are
 * kept in the local options XML, and the ticket templates and places come from the service.
 * InitializePage fills every control with m_bEventsDisabled raised, so the change handlers ignore
 * those programmatic edits. After that, the handlers save the switch and printer to the options,
 * write a place's template to the service (GetPlaces, then UpdatePlace), import a template from a
 * file or print a test page. Each template grid row carries its XML element in Tag, which the
 * preview and the test print both read. The places grid shows template titles through a
 * number-to-title table that is rebuilt on each load.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using System.Management;
using System.Web.Services.Protocols;
using System.Web;

internal partial class CPageTickets:CPage
{
    // Singleton
    public static CPageTickets m_pInstance;

    /// <summary>
    /// Panel built from the table markup in the constructor; its cells are reached by their id,
    /// such as "bEnabled", "sTemplate" or "pSettingsContainer".
    /// </summary>
    public CPanel m_pLayout;

    /// <summary>
    /// Stored as bEnabled in the workstation options; its state also shows or hides every control
    /// inside pSettingsContainer.
    /// </summary>
    public CCheckBox m_pEnabled;
    /// <summary>
    /// Item values are printer names, with a blank item of null value first; the value is saved as
    /// sPrinterTitle and becomes the PrinterName of the test prints.
    /// </summary>
    public CComboBox m_pPrinterTitle;

    public CButton m_pImport;

    public CButton m_pTest;
    public CButton m_pTestBorders;

    /// <summary>
    /// Read-only list of templates; each row's Tag holds the Template element from the reply, and
    /// its sTemplate attribute is the text previewed and printed.
    /// </summary>
    public CDataGridView m_pTemplates;
    /// <summary>
    /// Places grid; every column except iTemplate is read-only, so a typed template number is the
    /// only edit, and OnCellValueChanged writes it to the service.
    /// </summary>
    public CDataGridView m_pPlaces;

    /// <summary>
    /// Raised while code fills or rewrites controls, so OnValueChanged, OnSelectionChanged and
    /// OnCellValueChanged return at once; InitializePage clears it in finally, so a failed load
    /// does not leave the handlers silenced.
    /// </summary>
    public bool m_bEventsDisabled;

    /// <summary>
    /// Builds the controls once. A second construction returns early, so that object gets no layout
    /// and m_pInstance keeps pointing to the first page; callers are expected to go through
    /// Instance.
    /// </summary>
    public CPageTickets()
    {
        // Set true on both paths that leave the try, so the finally disposes the page only when
        // the catch block itself throws.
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
            BackColor = Color.White;
            Text = CTranslator.Translate(("PageTickets" + "_" + "4FFFFBB2"), "Vstopnice");

            // Layout
            m_pLayout = new CPanel();
            // The first row holds the switch. The tall pSettingsContainer row holds everything
            // that is hidden when tickets are off: the template list on the left; the printer,
            // template title, template text and three buttons on the right; and the places grid
            // below.
            m_pLayout.Initialize(

                "<table>" +

                    "<tr height=\"22px\">" +
                        "<td width=\"140px\">" + CTranslator.Translate(("PageTickets" + "_" + "4FFEE574"), "Vklopljen") + "</td>" +
                        "<td width=\"200px\" id=\"bEnabled\"></td>" +
                    "</tr>" +

                    // Fake property
                    "<tr height=\"15px\"></tr>" +

                    "<tr height=\"*\" id=\"pSettingsContainer\">" +
                        "<td width=\"*\">" +
                            "<table>" +

                                "<tr height=\"250px\">" +
                                    "<td width=\"130px\" id=\"pTemplates\"></td>" +
                                    "<td width=\"*\">" +
                                        "<table>" +

                                            "<tr height=\"22px\">" +
                                                "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate(("PageTickets" + "_" + "4FFFFBC5"), "Tiskalnik")) + "</td>" +
                                                "<td width=\"200px\" id=\"sPrinterTitle\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"20px\">" +
                                                "<td width=\"140px\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate(("PageTickets" + "_" + "4FFFFC01"), "Predloga")) + "</td>" +
                                                "<td width=\"*\" id=\"pTemplateName\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"*\">" +
                                                "<td width=\"*\" style=\"border: 1px solid gray\" id=\"sTemplate\"></td>" +
                                            "</tr>" +

                                            "<tr height=\"29px\">" +
                                                "<td width=\"70px\" id=\"pImport\" style=\"padding-top: 1px;\"></td>" +
                                                "<td width=\"80px\" id=\"pTest\" style=\"padding-left: 1px; padding-top: 1px;\"></td>" +
                                                "<td width=\"80px\" id=\"pTestBorders\" style=\"padding-left: 1px; padding-top: 1px;\"></td>" +
                                            "</tr>" +

                                        "</table>" +
                                    "</td>" +
                                "</tr>" +

                                "<tr height=\"20px\">" +
                                "</tr>" +

                                "<tr height=\"*\">" +
                                    "<td width=\"*\" id=\"pPlaces\"></td>" +
                                "</tr>" +

                            "</table>" +
                        "</td>" +
                    "</tr>" +


                "</table>"

                );
            Controls.Add(m_pLayout);

            // Enabled
            m_pEnabled = new CCheckBox();
            m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
            m_pEnabled.ValueChanged += OnValueChanged;

            // PrinterTitle
            m_pPrinterTitle = new CComboBox();
            m_pPrinterTitle.ValueChanged += OnValueChanged;
            m_pLayout["sPrinterTitle"].Controls.Add(m_pPrinterTitle);

            // Template
            m_pLayout["sTemplate"].Label.Text = null;
            // The template text is shown in the cell's own label, undocked and auto-sized in a
            // fixed-width font with scrolling on the cell, so columns in the text keep their
            // shape; the test print reuses this font, so changing it changes the printout too.
            m_pLayout["sTemplate"].Label.Dock = DockStyle.None;
            m_pLayout["sTemplate"].Label.Font = new Font("Courier New", 10);
            m_pLayout["sTemplate"].Label.AutoSize = true;
            m_pLayout["sTemplate"].m_bAutoScroll = true;

            // Import
            m_pImport = new CButton();
            m_pImport.Text = CTranslator.Translate(("PageTickets" + "_" + "50000608"), "Uvoz predloge");
            // All three buttons share OnSubmit, which tells them apart by sender.
            m_pImport.Submit += OnSubmit;
            m_pLayout["pImport"].Controls.Add(m_pImport);

            // Test
            m_pTest = new CButton();
            m_pTest.Text = CTranslator.Translate(("PageTickets" + "_" + "51A613F4"), "Izvedi test tiska vstopnice");
            m_pTest.Submit += OnSubmit;
            m_pLayout["pTest"].Controls.Add(m_pTest);

            // TestBorders
            m_pTestBorders = new CButton();
            m_pTestBorders.Text = CTranslator.Translate(("PageTickets" + "_" + "51A61411"), "Izvedi test tiska z obrobo");
            m_pTestBorders.Submit += OnSubmit;
            m_pLayout["pTestBorders"].Controls.Add(m_pTestBorders);

            // Templates
            m_pTemplates = new CDataGridView();
            m_pTemplates.AllowUserToAddRows = false;
            m_pTemplates.AllowUserToDeleteRows = false;
            m_pTemplates.AllowUserToResizeRows = false;
            m_pTemplates.ReadOnly = true;
            // Selecting another template refreshes the preview through ShowTemplate.
            m_pTemplates.SelectionChanged += OnSelectionChanged;
            m_pLayout["pTemplates"].Controls.Add(m_pTemplates);
            // Hidden key column; rows are added with values in column order (iTemplate, sTitle),
            // and SelectRow matches on this value.
            CDataGridViewTextBoxColumn vITemplateColumn = new CDataGridViewTextBoxColumn("iTemplate", "iTemplate", typeof(int), null);
            vITemplateColumn.Visible = false;
            m_pTemplates.Columns.Add(vITemplateColumn);
            CDataGridViewTextBoxColumn vSTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(("PageTickets" + "_" + "53353EE2"), "Predloga"), typeof(string), null);
            vSTitleColumn.Width = 100;
            m_pTemplates.Columns.Add(vSTitleColumn);

            // Places
            m_pPlaces = new CDataGridView();
            m_pPlaces.AllowUserToAddRows = false;
            m_pPlaces.AllowUserToDeleteRows = false;
            m_pPlaces.AllowUserToResizeRows = false;
            m_pPlaces.ReadOnly = false;
            // A selected place moves the template grid to the template that place prints.
            m_pPlaces.SelectionChanged += OnSelectionChanged;
            m_pPlaces.CellValueChanged += OnCellValueChanged;
            m_pLayout["pPlaces"].Controls.Add(m_pPlaces);
            // Place rows are added in column order: iPlace, sTitle, sCipher, iTemplate.
            CDataGridViewTextBoxColumn vIPlaceColumn = new CDataGridViewTextBoxColumn("iPlace", "iPlace", typeof(int), null);
            vIPlaceColumn.Visible = false;
            m_pPlaces.Columns.Add(vIPlaceColumn);
            CDataGridViewTextBoxColumn vSTitlePlaceColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate(("PageTickets" + "_" + "533559EB"), "Prostor"), typeof(string), null);
            vSTitlePlaceColumn.Width = 240;
            vSTitlePlaceColumn.ReadOnly = true;
            m_pPlaces.Columns.Add(vSTitlePlaceColumn);
            CDataGridViewTextBoxColumn vSCipherPlaceColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate(("PageTickets" + "_" + "506BF68C"), "Šifra"), typeof(string), null);
            vSCipherPlaceColumn.Width = 80;
            vSCipherPlaceColumn.ReadOnly = true;
            m_pPlaces.Columns.Add(vSCipherPlaceColumn);
            // Holds the template number as an int; InitializePage gives the column a
            // number-to-title table, so the cell shows the title while its value stays the number.
            CDataGridViewTextBoxColumn vITemplateColumPlace = new CDataGridViewTextBoxColumn("iTemplate", CTranslator.Translate(("PageTickets" + "_" + "533559F8"), "Predloga"), typeof(int), null);
            vITemplateColumPlace.Width = 160;
            vITemplateColumPlace.ReadOnly = false;
            m_pPlaces.Columns.Add(vITemplateColumPlace);

            // Return
            vDispose = true;
            return;
        }
        catch (Exception vException)
        {
            // The exception message and its stack, plus the current stack, go to the debug output,
            // the log, a mailed report and an error box; the same block closes every handler in
            // this file.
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

    /// <summary>
    /// Options/Tickets of this workstation (bEnabled, sPrinterTitle); created when the options
    /// file has none yet.
    /// </summary>
    private System.Xml.XmlElement TicketsOptions()
    {
        // Expects the options document to already have an Options element. A newly created Tickets
        // element is only added in memory; it reaches disk at the next SaveOptions call in
        // OnValueChanged.
        System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Tickets"];
        if (pOptions == null)
        {
            pOptions = COptions.m_pOptions.CreateElement("Tickets");
            COptions.m_pOptions["Options"].AppendChild(pOptions);
        }
        return pOptions;
    }

    /// <summary>
    /// Loads the switch and printer of this workstation, the ticket templates and the places with
    /// the template each one prints. Events stay off while the controls are filled.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // Raised before any control is touched, so filling the check box, combo and grids
            // fires no saves and no service writes.
            m_bEventsDisabled = true;

            // Enabled and printer are kept in the options of this workstation.
            System.Xml.XmlElement pOptions = TicketsOptions();
            // A missing attribute comes back from GetAttribute as an empty string; a null result
            // from XmlToObj counts as off.
            object pEnabled = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled"));
            m_pEnabled.Checked = pEnabled != null && (bool)pEnabled;
            m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;

            string sPrinterTitle = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sPrinterTitle")) as string;
            m_pPrinterTitle.Items.Clear();
            // The blank item with a null value lets the printer be left unset.
            m_pPrinterTitle.Items.Add(new CComboBoxItem(null, ""));
            try
            {
                // Each installed printer name becomes both the value and the shown text of an
                // item.
                foreach (string sPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    m_pPrinterTitle.Items.Add(new CComboBoxItem(sPrinter, sPrinter));
            }
            catch (Exception vException)
            {
                // Without a print system the list offers only the stored printer.
                CDebug.Debug(vException.Message);
            }
            // If the stored name is not among the items, the combo does not take it; it is then
            // appended as an item and set again, so a printer missing here still shows and is not
            // replaced by the blank item.
            m_pPrinterTitle.m_pValue = sPrinterTitle;
            if (sPrinterTitle != null && (m_pPrinterTitle.m_pValue as string) != sPrinterTitle)
            {
                m_pPrinterTitle.Items.Add(new CComboBoxItem(sPrinterTitle, sPrinterTitle));
                m_pPrinterTitle.m_pValue = sPrinterTitle;
            }

            // Templates and places in one packet.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTemplates"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPlaces"));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // When the service gives no reply, the grids keep their old rows; the finally still
            // clears the flag, and the method returns without refreshing the preview.
            if (pReply == null)
                return;

            // The current keys are read before Rows.Clear removes the current rows, so the same
            // template and place can be chosen again after the reload.
            ValueType iCurrentTemplate = m_pTemplates.CurrentRow == null ? null : m_pTemplates.CurrentRow.Cells["iTemplate"].Value as ValueType;
            ValueType iCurrentPlace = m_pPlaces.CurrentRow == null ? null : m_pPlaces.CurrentRow.Cells["iPlace"].Value as ValueType;

            m_pTemplates.Rows.Clear();
            m_pPlaces.Rows.Clear();
            // The places show the title of their template in place of its number.
            System.Collections.Hashtable pTranslates = new System.Collections.Hashtable();
            (m_pPlaces.Columns["iTemplate"] as CDataGridViewTextBoxColumn).m_pTranslates = pTranslates;

            // Walks the Packet children as elements; the walk stops at the first child that is not
            // an element.
            for (System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
            {
                if (pElement.Name == "Template")
                {
                    object iTemplate = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iTemplate"));
                    string sTitle = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
                    // Rows.Add returns the new row's index, which is used to set its Tag.
                    int iRow = m_pTemplates.Rows.Add(iTemplate, sTitle);
                    // The row keeps its template for the preview.
                    m_pTemplates.Rows[iRow].Tag = pElement;
                    // A Hashtable does not accept a null key, so a template without a readable
                    // number gets a row but no entry in the title table.
                    if (iTemplate != null)
                        pTranslates[iTemplate] = sTitle;
                }
                else if (pElement.Name == "Place")
                {
                    // The values follow the column order iPlace, sTitle, sCipher, iTemplate.
                    m_pPlaces.Rows.Add(
                        CXml.XmlToObj(typeof(int), pElement.GetAttribute("iPlace")),
                        CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
                        CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCipher")) as string,
                        CXml.XmlToObj(typeof(int), pElement.GetAttribute("iTemplate")));
                }
            }
            // Both grids are sorted by title, so row order differs from reply order, and the
            // selection is restored by key rather than by index.
            m_pTemplates.Sort(m_pTemplates.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
            m_pPlaces.Sort(m_pPlaces.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);

            // The selection stays on the template and place chosen before the reload.
            SelectRow(m_pTemplates, "iTemplate", iCurrentTemplate);
            // A null key, as on the first load, leaves the grid's own default selection in place.
            SelectRow(m_pPlaces, "iPlace", iCurrentPlace);
        }
        catch (Exception vException)
        {
            String vStack = vException.Message + "(" + vException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(vStack);
            CDebug.Write(vStack);
            CDebug.SendMail("Debug report", vStack);
            CDebug.Show(vStack, CDebug.Error);
        }
        finally
        {
            m_bEventsDisabled = false;
        }
        // The selection events were ignored during the load, so the preview is refreshed here
        // explicitly; this line is not reached when the reply was null.
        ShowTemplate();
    }

    /// <summary>
    /// Makes the row of pGrid whose sColumn holds iValue the current one; nothing when there is none.
    /// </summary>
    private void SelectRow(CDataGridView pGrid, string sColumn, ValueType iValue)
    {
        // Nothing to match, such as a place without a template or a first load; the current row
        // stays as it was.
        if (iValue == null)
            return;
        // Linear scan using Equals on boxed values, so types must agree: a boxed int 7 matches a
        // cell holding int 7 but not one holding a long 7.
        for (int i = 0; i < pGrid.Rows.Count; i++)
            if (iValue.Equals(pGrid.Rows[i].Cells[sColumn].Value))
            {
                // The visible sTitle cell is made current, because the grid refuses an invisible
                // cell such as the hidden key column; both grids have an sTitle column. This
                // change raises SelectionChanged unless events are disabled.
                pGrid.CurrentCell = pGrid["sTitle", i];
                return;
            }
    }

    /// <summary>
    /// Shows the title and text of the current template.
    /// </summary>
    private void ShowTemplate()
    {
        try
        {
            // With no current row or no element in Tag, both labels are cleared to null.
            System.Xml.XmlElement pTemplate = m_pTemplates.CurrentRow == null ? null : m_pTemplates.CurrentRow.Tag as System.Xml.XmlElement;
            m_pLayout["pTemplateName"].Label.Text = pTemplate == null ? null : CXml.XmlToObj(typeof(string), pTemplate.GetAttribute("sTitle")) as string;
            m_pLayout["sTemplate"].Label.Text = pTemplate == null ? null : CXml.XmlToObj(typeof(string), pTemplate.GetAttribute("sTemplate")) as string;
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
    /// A chosen template is previewed; a chosen place brings up the template it prints.
    /// </summary>
    public void OnSelectionChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (m_bEventsDisabled)
                return;

            // Fires for user clicks and for the CurrentCell changes made by SelectRow, so moving
            // the template grid from a place also refreshes the preview.
            if (pSender == m_pTemplates)
                ShowTemplate();

            // A place whose template number matches no row leaves the template selection
            // unchanged.
            if (pSender == m_pPlaces && m_pPlaces.CurrentRow != null)
                SelectRow(m_pTemplates, "iTemplate", m_pPlaces.CurrentRow.Cells["iTemplate"].Value as ValueType);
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
    /// A template number entered at a place is stored with the place (UpdatePlace with the place's
    /// other values as the service has them). An unknown number is refused and the grid reloaded.
    /// </summary>
    public void OnCellValueChanged(object pSender, DataGridViewCellEventArgs pEventArgs)
    {
        try
        {
            // RowIndex is -1 for header cells; edits in any other column, and the write-back made
            // under the flag below, are ignored.
            if (m_bEventsDisabled || pEventArgs.RowIndex < 0 || pEventArgs.ColumnIndex != m_pPlaces.Columns["iTemplate"].Index)
                return;

            DataGridViewRow pRow = m_pPlaces.Rows[pEventArgs.RowIndex];
            ValueType iPlace = pRow.Cells["iPlace"].Value as ValueType;
            // Under Mono the typed text arrives as a string: it is read as the template number.
            object pValue = pRow.Cells["iTemplate"].Value;
            // A value that is already a number is used as is; when the typed text is "3", it is
            // read as the template number 3.
            ValueType iTemplate = pValue is string ? CXml.XmlToObj(typeof(int), (string)pValue) as ValueType : pValue as ValueType;

            // Looks the number up among the keys of the title table, which hold every template
            // loaded, so 3 passes only if a template with number 3 exists; a null template skips
            // this check.
            if (iTemplate != null && !(m_pPlaces.Columns["iTemplate"] as CDataGridViewTextBoxColumn).m_pTranslates.ContainsKey(iTemplate))
            {
                CDebug.Show(CTranslator.Translate(("PageTickets" + "_" + "NOTEMPLATE"), "Predloga s to številko ne obstaja."), CDebug.Error);
                // The grid is built again once it has ended the edit (and its key): not inside it.
                BeginInvoke(new MethodInvoker(InitializePage));
                return;
            }

            // The place is fetched fresh by iPlace, so the update carries the service's current
            // values for its other attributes.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPlaces"));
            pRequest["Packet"]["GetPlaces"].SetAttribute("iPlace", CXml.ObjToXml(iPlace));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pReply == null)
            {
                BeginInvoke(new MethodInvoker(InitializePage));
                return;
            }
            // Takes the first Place element of the reply.
            System.Xml.XmlElement pPlace = pReply["Packet"]["Place"];
            if (pPlace == null)
            {
                CDebug.Show(CTranslator.Translate(("PageTickets" + "_" + "NOPLACE"), "Prostor ne obstaja več."), CDebug.Error);
                BeginInvoke(new MethodInvoker(InitializePage));
                return;
            }

            CCommunicationDocument pUpdate = new CCommunicationDocument();
            System.Xml.XmlElement pCommand = pUpdate.CreateElement("UpdatePlace");
            // Every attribute of the stored place is copied by name and value, so attributes this
            // page does not show pass through unchanged.
            foreach (System.Xml.XmlAttribute pAttribute in pPlace.Attributes)
                pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
            // Replaces the copied iTemplate with the number just entered.
            pCommand.SetAttribute("iTemplate", CXml.ObjToXml(iTemplate));
            pUpdate["Packet"].AppendChild(pCommand);
            // A refused write has been reported by Send; the grid goes back to what is stored.
            if (CManager.Send(CManager.m_pSession, pUpdate, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
            {
                BeginInvoke(new MethodInvoker(InitializePage));
                return;
            }

            // The cell holds the number again, so it shows the template's title.
            m_bEventsDisabled = true;
            pRow.Cells["iTemplate"].Value = iTemplate;
            m_bEventsDisabled = false;
            // The template grid follows the place, which also previews the template it now prints.
            SelectRow(m_pTemplates, "iTemplate", iTemplate);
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
    /// "Uvoz predloge" adds the text of a chosen file as a template named after the file; the two
    /// tests print the current template on the ticket printer, the second with a frame around it.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pImport)
            {
                OpenFileDialog pDialog = new OpenFileDialog();
                if (pDialog.ShowDialog() != DialogResult.OK)
                    return;
                CCommunicationDocument pRequest = new CCommunicationDocument();
                System.Xml.XmlElement pCommand = pRequest.CreateElement("AddTemplate");
                // The title is the file name without folder or extension: a file Concert.txt gives
                // the title Concert.
                pCommand.SetAttribute("sTitle", CXml.ObjToXml(System.IO.Path.GetFileNameWithoutExtension(pDialog.FileName)));
                // The whole file is read as text; File.ReadAllText detects the encoding from a
                // byte order mark and otherwise reads UTF-8.
                pCommand.SetAttribute("sTemplate", CXml.ObjToXml(System.IO.File.ReadAllText(pDialog.FileName)));
                pRequest["Packet"].AppendChild(pCommand);
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // The reply must carry the new Template element to supply its key; without it the
                // page is not reloaded.
                if (pReply == null || pReply["Packet"]["Template"] == null)
                    return;
                // The reload adds the new template, and SelectRow then makes it current, which
                // previews it through the selection event.
                InitializePage();
                SelectRow(m_pTemplates, "iTemplate", CXml.XmlToObj(typeof(int), pReply["Packet"]["Template"].GetAttribute("iTemplate")) as ValueType);
            }

            if (pSender == m_pTest || pSender == m_pTestBorders)
            {
                // Prints the template text as loaded into the row's Tag, which matches what the
                // preview shows.
                System.Xml.XmlElement pTemplate = m_pTemplates.CurrentRow == null ? null : m_pTemplates.CurrentRow.Tag as System.Xml.XmlElement;
                if (pTemplate == null)
                {
                    CDebug.Show(CTranslator.Translate(("PageTickets" + "_" + "NOTEMPLATESELECTED"), "Predloga ni izbrana."), CDebug.Error);
                    return;
                }
                string sTemplate = CXml.XmlToObj(typeof(string), pTemplate.GetAttribute("sTemplate")) as string;
                // Captured by the page handler below, together with the template text.
                bool bBorders = pSender == m_pTestBorders;
                System.Drawing.Printing.PrintDocument pDocument = new System.Drawing.Printing.PrintDocument();
                // The printer chosen in the combo, whether or not the option has been saved yet.
                pDocument.PrinterSettings.PrinterName = m_pPrinterTitle.m_pValue as string;
                pDocument.DocumentName = Text;
                // StandardPrintController prints without the progress dialog that PrintDocument
                // shows by default.
                pDocument.PrintController = new System.Drawing.Printing.StandardPrintController();
                // HasMorePages is never set, so there is one page: the text starts at the margin
                // corner, and anything beyond the page is cut off.
                pDocument.PrintPage += delegate(object pPrintSender, System.Drawing.Printing.PrintPageEventArgs pArgs)
                {
                    // The font of the template's preview on the page.
                    pArgs.Graphics.DrawString(sTemplate ?? "", m_pLayout["sTemplate"].Label.Font, Brushes.Black, CHtmlPrinter.MarginBounds(pArgs).Location);
                    // The frame traces the page margins, showing where the text falls on the
                    // ticket stock.
                    if (bBorders)
                        pArgs.Graphics.DrawRectangle(Pens.Black, pArgs.MarginBounds);
                };
                try
                {
                    // An invalid printer name raises InvalidPrinterException and is shown as a
                    // message; any other exception reaches the outer catch.
                    pDocument.Print();
                }
                catch (System.Drawing.Printing.InvalidPrinterException vException)
                {
                    CDebug.Show(CTranslator.Translate("HtmlPrinter_NOTINSTALLED", "Tiskalnik ni nameščen") + ": " + vException.Message, CDebug.Error);
                }
                finally
                {
                    pDocument.Dispose();
                }
            }

            // The base handler runs for every button after this method's own work.
            base.OnSubmit(pSender, pEventArgs);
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
    /// The switch shows or hides the ticket settings; switch and printer are saved in the options
    /// of this workstation.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (m_bEventsDisabled)
                return;

            // Obtained before the sender is checked, so the Tickets element exists for either
            // change.
            System.Xml.XmlElement pOptions = TicketsOptions();

            if (pSender == m_pEnabled)
            {
                // The new state is written, the settings are shown or hidden, the panel is laid
                // out again for the changed visibility, and the options are saved at once.
                pOptions.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
                m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
                m_pLayout.PerformLayout();
                COptions.SaveOptions();
            }

            if (pSender == m_pPrinterTitle)
            {
                // Choosing the blank item stores a null printer.
                pOptions.SetAttribute("sPrinterTitle", CXml.ObjToXml(m_pPrinterTitle.m_pValue as string));
                COptions.SaveOptions();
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

    /// <summary>
    /// Runs from Dispose(true) before the base class is disposed.
    /// </summary>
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

    /// <summary>
    /// Creates the page on first use; the constructor sets m_pInstance itself, so this assignment
    /// stores the same object. Later calls return that same page.
    /// </summary>
    new public static CPageTickets Instance
    {
        get
        {
            try { if (m_pInstance == null) m_pInstance = new CPageTickets(); }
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
