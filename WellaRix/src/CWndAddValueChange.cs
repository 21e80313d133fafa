/*
 * Keeps a retail price change record or a closeout record for one company and office. Items are
 * picked one at a time or loaded in bulk into a grid, where each row holds old price, new price,
 * percent difference and stock values, and F12 sends the whole record to the server. Instance
 * hands out one shared window: OnLoad clears it on each load, and OnShown then reads the stored
 * record when m_iComputer and m_iSequence are both set. Single items pass through the edit fields:
 * AddItem or UpdateItem fills them via InitializeItem, FinishItem turns them into a row through
 * ItemRow and SetRowValue, and Summary recomputes the totals. InitializeScreen runs after most
 * state changes and derives enabled and visible states from the fields. Server reads go through
 * Get, which builds a Packet request, sends it with CManager.Send and returns the matching child
 * elements.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CWndAddValueChange : CWindow
{
    /// <summary>
    /// Single shared window. Instance creates it on first use and later calls return the same
    /// object, so values from the previous use stay until OnLoad resets them.
    /// </summary>
    public static CWndAddValueChange m_pInstance;

    //DATA MEMBERS
    public ValueType m_iComputer;
    /// <summary>
    /// Together with m_iComputer this identifies a saved record. When both are null the record is
    /// new, and only then does InitializeScreen let company and office be changed.
    /// </summary>
    public ValueType m_iSequence;
    /// <summary>
    /// Markup panel whose cells are addressed by id string. Every control of the window is placed
    /// into one of its cells through m_pLayout[id].Controls.Add, and visibility of whole rows is
    /// switched through m_bVisible on the same lookup.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Boxed ids of the item loaded into the edit fields and of its document row. While m_iItem is
    /// null, InitializeScreen keeps the new price box disabled.
    /// </summary>
    public ValueType m_iItem, m_iDocumentItem;
    /// <summary>
    /// Its m_pValue is the chosen company id as FillComboBox read it from the iCompany attribute.
    /// Null means no company, which keeps item search disabled and stops UpdateDocument.
    /// </summary>
    public CComboBox m_pCompany;
    /// <summary>
    /// The entries depend on m_pCompany. InitializeOffices refills them whenever the company
    /// changes and when OnShown loads a stored record.
    /// </summary>
    public CComboBox m_pOffice;
    /// <summary>
    /// Besides the typed text, its Tag carries the server's Item element for the item now in the
    /// edit fields. FinishItem refuses to add a row without that Tag, and ClearItem resets it to
    /// null.
    /// </summary>
    public CTextBox m_pItemSearch;
    /// <summary>
    /// Stock of the edited item in the chosen office, summed by OfficeStock. FinishItem copies it
    /// into the row's iStock cell.
    /// </summary>
    public CTextBox m_pStock;
    public CTextBox m_pNotice;
    /// <summary>
    /// Old price of the edited item. InitializeItem takes it from the item's iValue, and UpdateItem
    /// then replaces it with the value stored in the row.
    /// </summary>
    public CTextBox m_pOriginalValue;
    /// <summary>
    /// New price being entered. FinishItem accepts only a decimal of 0 or more, and the + and -
    /// buttons rewrite it from the percent.
    /// </summary>
    public CTextBox m_pValue;
    /// <summary>
    /// One percent value with two uses: the + and - buttons step it for the edited item, and the
    /// set-percent button applies it to every selected grid row.
    /// </summary>
    public CTextBox m_pPercent;
    public CButton m_pPercentUp;
    public CButton m_pPercentDown;
    /// <summary>
    /// Holds the two record type options. Their Checked states drive InitializeScreen and decide
    /// bCloseout when saving.
    /// </summary>
    public FlowLayoutPanel m_pType;
    /// <summary>
    /// Checked means a plain price change: one date row, and bCloseout false on save.
    /// </summary>
    public CRadioButton m_pValueChange;
    /// <summary>
    /// Checked means a closeout: start and finish date rows, bCloseout true, and pFinish is sent on
    /// save.
    /// </summary>
    public CRadioButton m_pCloseout;
    /// <summary>
    /// Runs LoadItems, which adds registry items in bulk.
    /// </summary>
    public CButton m_pAllItems;
    /// <summary>
    /// Reveals the stock columns and the stock value summary. The values are already computed when
    /// each row is added.
    /// </summary>
    public CButton m_pDisplayStock;
    /// <summary>
    /// Removes every row whose stock is missing, zero or negative.
    /// </summary>
    public CButton m_pDeleteItemsWithoutStock;
    /// <summary>
    /// The four summary boxes are written only by Summary and are cleared to null by OnLoad.
    /// </summary>
    public CTextBox m_pOriginalStockTotal;
    public CTextBox m_pStockTotalDifference;
    public CTextBox m_pStockTotalPercentDifference;
    public CTextBox m_pStockTotal;
    /// <summary>
    /// Sent as pCreated, and its Year also goes out as iYear.
    /// </summary>
    public CDateTimePicker m_pCreated;
    /// <summary>
    /// Used only for a closeout. InitializeScreen hides its row for a price change, and
    /// UpdateDocument sends pFinish only when Closeout is checked.
    /// </summary>
    public CDateTimePicker m_pFinish;
    /// <summary>
    /// Applies m_pPercent to every selected row or selected cell's row.
    /// </summary>
    public CButton m_pAllItemsPercentDifference;
    /// <summary>
    /// Text matched against group titles by LoadItems when the Filter option is checked.
    /// </summary>
    public CTextBox m_pAllItemsGroup;
    /// <summary>
    /// Holds the two load scope options. Each of them calls InitializeScreen through
    /// OnValueChanged, which shows or hides the group row.
    /// </summary>
    public FlowLayoutPanel m_pAllItemsTypes;
    public CRadioButton m_pAllItemsAll;
    public CRadioButton m_pAllItemsFilter;
    /// <summary>
    /// Grid of the record's rows. Its cells are the only place row data lives; Summary and
    /// UpdateDocument read everything back from them by column name.
    /// </summary>
    public CDataGridView m_pDataGrid;

    //CONSTRUCTOR
    public CWndAddValueChange()
    {
        // Builds the layout, the shortcut strip, the controls and the grid columns in that order.
        // Later steps look up cells by the ids in the markup and columns by the names given here.
        try
        {
            //INITIALIZE
            Size = new Size(770, 590);
            // Translation keys are the window name and an id joined by an underscore, e.g.
            // WndAddValueChange_4BBF1E58.
            Text = CTranslator.Translate("WndAddValueChange" + "_" + "4BBF1E58", "Zapisnik o spremembi MP cen");
            // Load runs OnLoad, which resets every field. Shown runs after Load, so OnShown fills
            // a stored record into a form that has just been reset.
            Load += new EventHandler(this.OnLoad);
            Shown += new EventHandler(this.OnShown);
            // Return, the F keys and Escape are acted on at window level in OnKeyDown.
            KeyDown += new KeyEventHandler(this.OnKeyDown);

            //DATA MEMBERS
            m_iComputer = null;
            // Start as a new record; company and office stay editable until both ids are set.
            m_iSequence = null;

            //CREATE THE LAYOUT
            m_pLayout = new CPanel();
            // Element ids in this markup are the keys used with m_pLayout[...] below and in
            // InitializeScreen, so renaming one here breaks those lookups. Translated labels go
            // through CXml.Escape so that a character such as & or < in a translation cannot break
            // the markup. pCreatedContainer and pFinishContainer start hidden, and
            // InitializeScreen shows them by record type. The four summary labels near the end are
            // literal text and are not translated.
            m_pLayout.Initialize("" +
            "<table>" +
            "<tr height=\"*\">" +
                "<td width=\"*\" style=\"padding: 2px\">" +
                    "<table cellpadding=\"2px\" cellspacing=\"2px\">" +
                        "<tr height=\"30px\">" +
                            "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                "<table cellpadding=\"0\" cellspacing=\"0px\">" +
                                    "<tr height=\"18px\">" +
                                        "<td width=\"120px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4E12E92C", "Vrsta zapisnika")) + "</td>" +
                                        "<td width=\"*\" id=\"pValueChangeType\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"90px\">" +
                            "<td width=\"50%\" valign=\"top\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                "<table cellpadding=\"0\" cellspacing=\"0\">" +
                                    "<tr height=\"22px\">" +
                                        "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "COMPANY", "Podjetje")) + "</td>" +
                                        "<td width=\"200px\" id=\"pCompany\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"22px\">" +
                                        "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
                                        "<td width=\"200px\" id=\"pOffice\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                            "<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                "<table>" +
                                    "<tr height=\"22px\" id=\"pCreatedContainer\" style=\"display: none\">" +
                                        "<td width=\"110px\" style=\"font-weight: bold;\" id=\"pCreatedTitle\"></td>" +
                                        "<td width=\"120px\" id=\"pCreated\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"22px\" id=\"pFinishContainer\" style=\"display: none\">" +
                                        "<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4E14F2C2", "Datum konca")) + "</td>" +
                                        "<td width=\"120px\" id=\"pFinish\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4BD0D087", "Opombe")) + "</td>" +
                                        "<td width=\"200px\" id=\"pNotice\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"30px\">" +
                            "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                "<table cellpadding=\"0\" cellspacing=\"0px\">" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "ITEM", "Artikel")) + "</td>" +
                                        "<td width=\"180px\" id=\"pItem[Search]\"></td>" +
                                        "<td width=\"40px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "CIPHER", "Šifra")) + "</td>" +
                                        "<td width=\"80px\" id=\"pItem[Cipher]\"></td>" +
                                        "<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "UNIT", "Enota")) + "</td>" +
                                        "<td width=\"40px\" id=\"pItem[Unit]\"></td>" +
                                        "<td width=\"80px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4BD0CD7D", "Izstop. DDV")) + "</td>" +
                                        "<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
                                        "<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4BD0CD81", "Zaloga")) + "</td>" +
                                        "<td width=\"70px\" id=\"pStock\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"100px\">" +
                            "<td width=\"220px\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                "<table cellpadding=\"0px\" cellspacing=\"0px\">" +
                                    "<tr height=\"22px\">" +
                                        "<td width=\"90px\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4BD0CD88", "Stara MP cena")) + "</td>" +
                                        "<td width=\"40px\" id=\"pOriginalValue\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"35px\">" +
                                        "<td width=\"90px\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4BD0CD8D", "Nova MP cena")) + "</td>" +
                                        "<td width=\"*\">" +
                                            "<table cellpadding=\"0px\" cellspacing=\"0px\">" +
                                                "<tr height=\"*\">" +
                                                    "<td width=\"42px\" id=\"pValue\" style=\"padding-right: 2px\"></td>" +
                                                    "<td width=\"*\">" +
                                                        "<table cellpadding=\"0\" cellspacing=\"1px\">" +
                                                            "<tr height=\"100px\">" +
                                                                "<td width=\"14px\">" +
                                                                    "<table cellspacing=\"1px\">" +
                                                                        "<tr height=\"14px\">" +
                                                                            "<td width=\"*\" id=\"pPercentUp\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"14px\">" +
                                                                            "<td width=\"*\" id=\"pPercentDown\"></td>" +
                                                                        "</tr>" +
                                                                "</table>" +
                                                            "</td>" +
                                                            "<td width=\"32px\" id=\"pPercent\" style=\"padding-left: 2px\"></td>" +
                                                                "<td width=\"20px\">%</td>" +
                                                            "</tr>" +
                                                        "</table>" +
                                                    "</td>" +
                                                "</tr>" +
                                            "</table>" +
                                        "</td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                            "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                "<table cellpadding=\"0px\" cellspacing=\"1px\">" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"130px\">" +
                                            "<table cellpadding=\"0px\" cellspacing=\"1px\">" +
                                                "<tr height=\"30px\">" +
                                                    "<td width=\"120px\" id=\"pAllItems\"></td>" +
                                                "</tr>" +
                                            "</table>" +
                                        "</td>" +
                                        "<td width=\"*\">" +
                                            "<table cellpadding=\"0px\" cellspacing=\"1px\">" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\" id=\"pAllItemsTypes\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"*\" id=\"pAllItemsFilterContainer\">" +
                                                    "<td width=\"*\">" +
                                                        "<table cellpadding=\"0px\" cellspacing=\"1px\">" +
                                                            "<tr height=\"20px\" id=\"pAllItemsFilterContainer\">" +
                                                                "<td width=\"60px\">" + CXml.Escape(CTranslator.Translate("WndAddValueChange" + "_" + "4E1732A4", "Grupa")) + "</td>" +
                                                                "<td width=\"120px\" id=\"pAllItemsGroup\"></td>" +
                                                            "</tr>" +
                                                        "</table>" +
                                                    "</td>" +
                                                "</tr>" +
                                            "</table>" +
                                        "</td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                            "<td width=\"130px\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                "<table cellpadding=\"0px\" cellspacing=\"1px\">" +
                                    "<tr height=\"30px\">" +
                                        "<td width=\"120px\" id=\"pDisplayStock\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"30px\">" +
                                        "<td width=\"120px\" id=\"pDeleteItemsWithoutStock\"></td>" +
                                    "</tr>" +
                                    "<tr height=\"30px\">" +
                                        "<td width=\"120px\" id=\"pAllItemsPercentDifference\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
                        "</tr>" +
                        "<tr height=\"*\">" +
                            "<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td>" +
                        "</tr>" +
                        "<tr height=\"40px\" id=\"pSummaryContainer\">" +
                            "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                "<table cellpadding=\"0\" cellspacing=\"0\">" +
                                    "<tr height=\"*\">" +
                                        "<td width=\"90px\">Trenutna MP vred. zal.</td>" +
                                        "<td width=\"80px\" id=\"pOriginalStockTotal\"></td>" +
                                        "<td width=\"90px\">Razlika MP vred. zal.</td>" +
                                        "<td width=\"80px\" id=\"pStockTotalDifference\"></td>" +
                                        "<td width=\"90px\">Razlika MP vred. zal. v %</td>" +
                                        "<td width=\"80px\" id=\"pStockTotalPercentDifference\"></td>" +
                                        "<td width=\"90px\">Nova MP vred. zal.</td>" +
                                        "<td width=\"80px\" id=\"pStockTotal\"></td>" +
                                    "</tr>" +
                                "</table>" +
                            "</td>" +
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
            "</table>");
            Controls.Add(m_pLayout);

            //CREATE A NESTED SHORTCUTS LAYOUT
            CPanel pShortcutLayout;
            // A second markup panel splits the status row into a flowing left part for item
            // shortcuts and a fixed 200px right part for the close shortcut.
            pShortcutLayout = new CPanel();
            pShortcutLayout.Initialize("" +
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>");
            // The shortcut strip is nested inside the pShortcuts cell of the grey status row.
            m_pLayout["pShortcuts"].Controls.Add(pShortcutLayout);

            // Flow panels line the shortcut buttons up without fixed positions, so buttons of any
            // translated width fit next to each other.
            FlowLayoutPanel pPanelLeft, pPanelRight;
            pPanelLeft = new FlowLayoutPanel();
            pPanelLeft.Dock = DockStyle.Fill;
            pShortcutLayout["pShortcutsLeft"].Controls.Add(pPanelLeft);
            pPanelRight = new FlowLayoutPanel();
            pPanelRight.Dock = DockStyle.Fill;
            // Right to left, so the close shortcut sits against the right edge of the window.
            pPanelRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutLayout["pShortcutsRight"].Controls.Add(pPanelRight);

            CButton pButton;
            // Each shortcut key here has a matching case in OnKeyDown: F2 UpdateItem, F3
            // FinishItem, F4 DeleteItem, F5 AddItem and F12 UpdateDocument. Adding a key needs
            // both a button and a case.
            AddShortcutButton(pPanelLeft, Keys.F2, CTranslator.Translate("WndAddValueChange" + "_" + "4BBF218D", "popravi art."));
            AddShortcutButton(pPanelLeft, Keys.F3, CTranslator.Translate("WndAddValueChange" + "_" + "4BBF2190", "zaključi art."));
            AddShortcutButton(pPanelLeft, Keys.F4, CTranslator.Translate("WndAddValueChange" + "_" + "4BBF2192", "briši art."));
            AddShortcutButton(pPanelLeft, Keys.F5, CTranslator.Translate("WndAddValueChange" + "_" + "4E13165E", "išči art."));
            pButton = AddShortcutButton(pPanelRight, Keys.F12, CTranslator.Translate("WndAddValueChange" + "_" + "4BBF2194", "zapri zap."));
            // Only the F12 close button is marked selectable; the other shortcut buttons keep the
            // default.
            pButton.m_bSelectable = true;

            //CREATE THE CONTROLS
            m_pCreated = new CDateTimePicker();
            m_pLayout["pCreated"].Controls.Add(m_pCreated);
            // Both date pickers, like the other inputs, report changes through the shared
            // OnValueChanged handler.
            m_pCreated.ValueChanged += new EventHandler(this.OnValueChanged);

            // Unlike the creation date, this picker's row is visible only for a closeout.
            m_pFinish = new CDateTimePicker();
            m_pLayout["pFinish"].Controls.Add(m_pFinish);
            m_pFinish.ValueChanged += new EventHandler(this.OnValueChanged);

            // The bulk load button depends on the same header checks as item search, which
            // LoadItems tests through m_pItemSearch.Enabled.
            m_pAllItems = new CButton();
            m_pAllItems.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E148398", "Naloži artikle iz šifranta");
            // Every button in this window raises the same OnSubmit. That handler has only sender
            // to tell them apart, so a new button needs its own branch there.
            m_pAllItems.Submit += new EventHandler(this.OnSubmit);
            m_pLayout["pAllItems"].Controls.Add(m_pAllItems);

            // Fills its cell and has no padding, so the two radio buttons fit in the 22px row.
            m_pAllItemsTypes = new FlowLayoutPanel();
            m_pAllItemsTypes.Dock = DockStyle.Fill;
            m_pAllItemsTypes.Padding = new System.Windows.Forms.Padding(0);
            m_pLayout["pAllItemsTypes"].Controls.Add(m_pAllItemsTypes);

            // OnLoad checks this option each time. With it, LoadItems takes every item GetItems
            // returns.
            m_pAllItemsAll = new CRadioButton();
            m_pAllItemsAll.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E173686", "Vsi artikli");
            m_pAllItemsAll.ValueChanged += new EventHandler(OnValueChanged);
            m_pAllItemsAll.Margin = new System.Windows.Forms.Padding(0);
            m_pAllItemsAll.AutoSize = true;
            m_pAllItemsTypes.Controls.Add(m_pAllItemsAll);

            // With this option checked, LoadItems keeps only items whose iGroup belongs to a group
            // whose title contains the group text.
            m_pAllItemsFilter = new CRadioButton();
            m_pAllItemsFilter.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E173683", "Filtriraj");
            m_pAllItemsFilter.ValueChanged += new EventHandler(OnValueChanged);
            m_pAllItemsFilter.Margin = new System.Windows.Forms.Padding(0);
            m_pAllItemsFilter.AutoSize = true;
            m_pAllItemsTypes.Controls.Add(m_pAllItemsFilter);

            // Group text for a filtered load. Its row is shown only while the Filter option is
            // checked.
            m_pAllItemsGroup = new CTextBox(typeof(string));
            m_pLayout["pAllItemsGroup"].Controls.Add(m_pAllItemsGroup);

            // The four summary totals are disabled display fields in N2 format, e.g. 1234.5 shows
            // as 1,234.50 under a culture that groups with commas.
            m_pOriginalStockTotal = new CTextBox(typeof(decimal));
            m_pOriginalStockTotal.m_sFormat = "N2";
            m_pLayout["pOriginalStockTotal"].Controls.Add(m_pOriginalStockTotal);
            m_pOriginalStockTotal.Enabled = false;
            m_pOriginalStockTotal.Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

            m_pStockTotalDifference = new CTextBox(typeof(decimal));
            m_pStockTotalDifference.m_sFormat = "N2";
            m_pLayout["pStockTotalDifference"].Controls.Add(m_pStockTotalDifference);
            m_pStockTotalDifference.Enabled = false;
            m_pStockTotalDifference.Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

            m_pStockTotalPercentDifference = new CTextBox(typeof(decimal));
            m_pStockTotalPercentDifference.m_sFormat = "N2";
            m_pLayout["pStockTotalPercentDifference"].Controls.Add(m_pStockTotalPercentDifference);
            m_pStockTotalPercentDifference.Enabled = false;
            m_pStockTotalPercentDifference.Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

            m_pStockTotal = new CTextBox(typeof(decimal));
            m_pStockTotal.m_sFormat = "N2";
            m_pLayout["pStockTotal"].Controls.Add(m_pStockTotal);
            m_pStockTotal.Enabled = false;
            m_pStockTotal.Font = new Font("Arial", 12, FontStyle.Bold, GraphicsUnit.Pixel);

            // Stock is computed for each row as it is added, so this button only changes
            // visibility and refreshes the totals.
            m_pDisplayStock = new CButton();
            m_pDisplayStock.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E1483A5", "Prikaži trenutno zalogo");
            m_pDisplayStock.Submit += new EventHandler(this.OnSubmit);
            m_pLayout["pDisplayStock"].Controls.Add(m_pDisplayStock);

            // Rows whose iStock is null count as having no stock and are removed too.
            m_pDeleteItemsWithoutStock = new CButton();
            m_pDeleteItemsWithoutStock.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E14CD15", "Izbriši artikle brez zaloge");
            m_pDeleteItemsWithoutStock.Submit += new EventHandler(this.OnSubmit);
            m_pLayout["pDeleteItemsWithoutStock"].Controls.Add(m_pDeleteItemsWithoutStock);

            // Needs a decimal in m_pPercent, and otherwise reports an error and focuses that box.
            m_pAllItemsPercentDifference = new CButton();
            m_pAllItemsPercentDifference.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E172D8A", "Nastavi % vsem označenim artiklom");
            m_pAllItemsPercentDifference.Submit += new EventHandler(this.OnSubmit);
            m_pLayout["pAllItemsPercentDifference"].Controls.Add(m_pAllItemsPercentDifference);

            // A change here refills the offices and re-evaluates the screen through
            // OnValueChanged.
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

            // A change here re-evaluates whether item search may be enabled.
            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

            // Multiline note sent as sNotice. OnLoad sets it to null, and OnShown fills it from
            // the stored record.
            m_pNotice = new CTextBox(typeof(string));
            m_pNotice.Height = 60;
            m_pNotice.Multiline = true;
            m_pLayout["pNotice"].Controls.Add(m_pNotice);
            m_pNotice.ValueChanged += new EventHandler(this.OnValueChanged);

            // Fills the header cell so the two type options sit side by side.
            m_pType = new FlowLayoutPanel();
            m_pType.Dock = DockStyle.Fill;
            m_pLayout["pValueChangeType"].Controls.Add(m_pType);

            // Checking it makes InitializeScreen show a single date row titled Datum.
            m_pValueChange = new CRadioButton();
            m_pValueChange.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E12E999", "Zapisnik o spremembi MP cen");
            m_pValueChange.Width = 200;
            m_pValueChange.Margin = new System.Windows.Forms.Padding(0);
            m_pValueChange.ValueChanged += new EventHandler(this.OnValueChanged);
            m_pType.Controls.Add(m_pValueChange);

            // Checking it makes InitializeScreen show both the start and the finish date rows.
            m_pCloseout = new CRadioButton();
            m_pCloseout.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E12E9CA", "Zapisnik o razprodaji");
            m_pCloseout.Width = 200;
            m_pCloseout.Margin = new System.Windows.Forms.Padding(0);
            m_pCloseout.ValueChanged += new EventHandler(this.OnValueChanged);
            m_pType.Controls.Add(m_pCloseout);

            // Selects its whole text on entry, so a new search replaces the old title. Any edit
            // sets m_iItem to null through OnValueChanged, and Return or F5 then opens CWndItems
            // with the typed text.
            m_pItemSearch = new CTextBox(typeof(string));
            m_pItemSearch.m_bSelectAll = true;
            m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
            m_pItemSearch.ValueChanged += new EventHandler(this.OnValueChanged);

            // Read-only, because the old price is shown for reference and only the new price is
            // entered.
            m_pOriginalValue = new CTextBox(typeof(decimal));
            m_pOriginalValue.m_sFormat = "N2";
            m_pOriginalValue.ReadOnly = true;
            m_pLayout["pOriginalValue"].Controls.Add(m_pOriginalValue);

            // Stock uses N4 while prices use N2, e.g. 2.5 shows as 2.5000, so fractional
            // quantities stay visible.
            m_pStock = new CTextBox(typeof(decimal));
            m_pStock.ReadOnly = true;
            m_pStock.m_sFormat = "N4";
            m_pLayout["pStock"].Controls.Add(m_pStock);

            // Enabled only while m_iItem is set (see InitializeScreen). AddItem presets it to the
            // old price.
            m_pValue = new CTextBox(typeof(decimal));
            m_pValue.m_sFormat = "N2";
            m_pLayout["pValue"].Controls.Add(m_pValue);

            // No m_sFormat is set here, unlike the price and stock boxes.
            m_pPercent = new CTextBox(typeof(decimal));
            m_pLayout["pPercent"].Controls.Add(m_pPercent);

            // The + and - buttons both go to OnSubmit, like every other button.
            m_pPercentUp = new CButton();
            m_pPercentUp.Text = "+";
            m_pPercentUp.Submit += new EventHandler(OnSubmit);
            m_pLayout["pPercentUp"].Controls.Add(m_pPercentUp);

            m_pPercentDown = new CButton();
            m_pPercentDown.Text = "-";
            m_pPercentDown.Submit += new EventHandler(OnSubmit);
            m_pLayout["pPercentDown"].Controls.Add(m_pPercentDown);

            // Cell edits reach OnCellValueChanged and double clicks reach UpdateItem.
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            // Rows are added and removed only from code. Users can edit the unlocked cells but
            // cannot add or delete rows.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // Multiple selection lets the set-percent button change many rows at once, chosen as
            // whole rows or as single cells.
            m_pDataGrid.MultiSelect = true;
            m_pDataGrid.ReadOnly = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Recomputes a row when its % or new price is edited in place.
            m_pDataGrid.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            CDataGridViewTextBoxColumn pcolumn;
            // Hidden key columns. Columns are looked up by name (e.g. Columns["iStock"] in
            // OnLoad), so these names must stay as they are.
            pcolumn = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(Int32), null);
            pcolumn.Visible = false;
            m_pDataGrid.Columns.Add(pcolumn);

            // Line number of the row inside the stored document. It stays null for rows not yet
            // saved until UpdateDocument numbers them, and ItemRow uses it to find the row being
            // corrected with F2.
            pcolumn = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(Int32), null);
            pcolumn.Visible = false;
            m_pDataGrid.Columns.Add(pcolumn);

            // FinishItem makes this cell current, so the row just added or updated is selected.
            pcolumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddValueChange" + "_" + "CIPHER", "Šifra"), typeof(string), null);
            pcolumn.m_bMarked = true;
            pcolumn.Width = 100;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            pcolumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddValueChange" + "_" + "ITEM", "Artikel"), typeof(string), null);
            pcolumn.m_bFill = true;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Filled from the item's iOutputTaxPercent through DecimalOf, so it is null when the
            // attribute is absent.
            pcolumn = new CDataGridViewTextBoxColumn("iOutputTaxPercent", CTranslator.Translate("WndAddValueChange" + "_" + "51CA0333", "DDV %"), typeof(Decimal), "N2");
            pcolumn.Visible = true;
            pcolumn.Width = 50;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Stock the new price applies to. It is saved as iAmount and comes back from OnShown
            // as the row's stock; OnLoad hides it until Prikaži trenutno zalogo is pressed.
            pcolumn = new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate("WndAddValueChange" + "_" + "4E14842C", "Trenutna zaloga"), typeof(Decimal), "N4");
            pcolumn.Width = 70;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Stock times old price, rounded to two places by SetRowValue. Summary adds these up
            // for the current total.
            pcolumn = new CDataGridViewTextBoxColumn("iOriginalStockTotal", CTranslator.Translate("WndAddValueChange" + "_" + "4E14D57A", "Trenutna MP vred. zal."), typeof(Decimal), "N2");
            pcolumn.Width = 100;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);


            // This header is a literal and is not passed through the translator.
            pcolumn = new CDataGridViewTextBoxColumn("iStockTotal", "Nova MP vred. zal.", typeof(Decimal), "N2");
            // Stock times new price, rounded to two places by SetRowValue. Summary adds these up
            // for the new total, and UpdateDocument adds them up for the document's iTotal.
            pcolumn.Width = 100;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Read-only because PercentValue and PercentDifference both count from it. Editing it
            // would change the meaning of the % column.
            pcolumn = new CDataGridViewTextBoxColumn("iOriginalValue", CTranslator.Translate("WndAddValueChange" + "_" + "4BBF2738", "Stara MP cena"), typeof(Decimal), "N2");
            pcolumn.Width = 80;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Only this column and iValue are editable. Edits to either raise OnCellValueChanged.
            pcolumn = new CDataGridViewTextBoxColumn("iPercentDifference", CTranslator.Translate("WndAddValueChange" + "_" + "4E14DA8F", "Razlika v %"), typeof(Decimal), "N2");
            pcolumn.Width = 50;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = false;
            pcolumn.m_bMarked = true;
            m_pDataGrid.Columns.Add(pcolumn);

            // Editing this cell runs SetRowValue with the typed value, which recomputes the % from
            // the old price.
            pcolumn = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddValueChange" + "_" + "4BBF273C", "Nova MP cena"), typeof(Decimal), "N2");
            pcolumn.Width = 80;
            pcolumn.m_bSortable = true;
            pcolumn.ReadOnly = false;
            pcolumn.m_bMarked = true;
            m_pDataGrid.Columns.Add(pcolumn);
        }
        catch (Exception ex)
        {
            String sStack;
            // Message, exception stack and the current call stack are joined, then logged, mailed
            // and shown. Construction stops at the failing step, so the window keeps only the
            // controls built before it.
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            // The same text is logged, written, mailed and shown. Every handler of this window
            // reports exceptions with this same four-step sequence and then returns normally.
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    //BEHAVIOURS

    public static CWndAddValueChange Instance
    {
        get
        {
            String sStack;
            try
            {
                // The window is created on the first call only. The constructor handles its own
                // exceptions, so this catch sees only what escapes it.
                if (m_pInstance == null)
                    m_pInstance = new CWndAddValueChange();
            }
            catch (Exception ex)
            {
                sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
                CDebug.Debug(sStack);
                CDebug.Write(sStack);
                CDebug.SendMail("Debug report", sStack);
                CDebug.Show(sStack, CDebug.Error);
            }

            // Null if the constructor threw out of its own handler.
            return CWndAddValueChange.m_pInstance;
        }
    }

    /// <summary>
    /// Sets enabled and visible state from the current fields and selections. Company and office
    /// are editable only for a new record. Item search needs a company, an office and a record
    /// type. The group filter row shows only with Filter checked.
    /// </summary>
    public void InitializeScreen()
    {
        String sStack;
        try
        {
            //COMPANY, OFFICE
            if (m_iComputer == null && m_iSequence == null)
            {
                m_pCompany.Enabled = true;
                m_pOffice.Enabled = true;
            }
            else
            {
                m_pCompany.Enabled = false;
                m_pOffice.Enabled = false;
            }

            //TYPE, CREATED, FINISH
            if (m_pValueChange.Checked == true)
            {
                // A value change has one date titled "Datum"; a closeout has a start and an end
                // date. If neither type is checked, both containers keep their current visibility.
                m_pLayout["pCreatedTitle"].Label.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E14F295", "Datum");
                // For a price change the finish date has no meaning, so its row is hidden while
                // the created date row shows under the title Datum.
                m_pLayout["pFinishContainer"].m_bVisible = false;
                m_pLayout["pCreatedContainer"].m_bVisible = true;
            }
            else if (m_pCloseout.Checked == true)
            {
                // For a closeout the first date is the start, labelled Datum začetka, and the
                // finish row is shown below it.
                m_pLayout["pCreatedTitle"].Label.Text = CTranslator.Translate("WndAddValueChange" + "_" + "4E14F2B4", "Datum začetka");
                m_pLayout["pFinishContainer"].m_bVisible = true;
                m_pLayout["pCreatedContainer"].m_bVisible = true;
            }

            //ITEM SEARCH
            if (m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || (m_pValueChange.Checked == false && m_pCloseout.Checked == false))
                m_pItemSearch.Enabled = false;
            else
                m_pItemSearch.Enabled = true;

            //INITIALIZE THE VALUE TEXTBOX
            if (m_iItem == null)
                m_pValue.Enabled = false;
            else
                m_pValue.Enabled = true;

            //ALL ITEMS
            if (m_pAllItemsFilter.Checked == true)
                m_pLayout["pAllItemsFilterContainer"].m_bVisible = true;
            else
                m_pLayout["pAllItemsFilterContainer"].m_bVisible = false;
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Resets the form on every load, because the single instance is reused between openings.
    /// </summary>
    new public void OnLoad(object sender, EventArgs e)
    {
        String sStack;
        try
        {
            //DEFAULTS
            m_pCompany.m_pValue = null;
            m_pOffice.m_pValue = null;
            // m_iComputer and m_iSequence are not touched here. Values set before the window loads
            // therefore survive into OnShown, which reads a record only when both are set.
            m_iItem = null;
            // Stock columns and the stock value summary start hidden on each load.
            m_pLayout["pSummaryContainer"].m_bVisible = false;
            m_pDataGrid.Columns["iStock"].Visible = false;
            m_pDataGrid.Columns["iOriginalStockTotal"].Visible = false;
            m_pDataGrid.Columns["iStockTotal"].Visible = false;
            // The date rows stay hidden until a type is checked, because InitializeScreen changes
            // them only when one of the two types is checked.
            m_pLayout["pCreatedContainer"].m_bVisible = false;

            // Both dates default to now, so a closeout starts and ends on the same day unless the
            // user changes them.
            DateTime dCreated = DateTime.Now, dFinish = DateTime.Now;
            m_pCreated.Value = dCreated;
            m_pFinish.Value = dFinish;

            // Rows from the previous use are dropped. Summary is not called here, so the four
            // totals are cleared one by one below.
            m_pDataGrid.Rows.Clear();
            m_pPercent.m_pValue = null;
            m_pNotice.m_pValue = null;

            // No type is selected, so InitializeScreen keeps item search disabled until the user
            // picks one.
            m_pValueChange.Checked = false;
            m_pCloseout.Checked = false;

            m_pOriginalStockTotal.m_pValue = null;
            m_pStockTotalDifference.m_pValue = null;
            m_pStockTotalPercentDifference.m_pValue = null;
            m_pStockTotal.m_pValue = null;

            // Loading all items is the default, which keeps the group filter row hidden.
            m_pAllItemsAll.Checked = true;

            //INITIALIZE
            InitializeCompanies();
            // Offices are filled after companies. With the company just set to null, FillComboBox
            // leaves the office list empty, because a filter with a null value returns before any
            // request.
            InitializeOffices();
            // With m_iItem null this clears the item fields and calls InitializeScreen, which then
            // applies the defaults set above to enabled and visible states.
            InitializeItem();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// Set while code writes the cells of a row, so OnCellValueChanged only follows the user's edits.
    /// </summary>
    private bool m_bCellsChanging = false;

    /// <summary>
    /// Fills a combo box with the rows sRow of the command sCommand, narrowed by sFilter = pFilter
    /// when sFilter is given; the value of an entry is its sKey, its text sTitle.
    /// </summary>
    private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter)
    {
        String sStack;
        try
        {
            // The list is cleared before the filter check, so a missing company leaves the offices
            // empty instead of keeping the previous company's offices.
            pComboBox.Items.Clear();
            if (sFilter != null && pFilter == null)
                return;
            // Each entry's value is the sKey attribute converted by CXml.XmlToObj as int, and its
            // text is the sTitle attribute. Rows appear in the order the server returned them.
            foreach (System.Xml.XmlElement pRow in Get(sCommand, sRow, sFilter, pFilter))
                pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// The sRow rows of one sCommand request, filtered by sFilter = pFilter when given.
    /// </summary>
    private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sRow, string sFilter, object pFilter)
    {
        System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        // The command is a child element of Packet named after it, for example GetStock. All
        // attributes set below go on that element.
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        // GetItems also carries the region and registry language from CManager and two flags set
        // to true.
        if (sCommand == "GetItems")
        {
            pRequest["Packet"][sCommand].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
            pRequest["Packet"][sCommand].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
            pRequest["Packet"][sCommand].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
            pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        }
        // One optional filter attribute, such as iOffice or iItem, narrows the request.
        if (sFilter != null)
            pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
        // The result is cast to CCommunicationDocument, so a null reply and a reply of any other
        // type both count as no answer.
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // No answer gives an empty list. OfficeStock, InitializeItem and LoadItems therefore treat
        // a failed request the same as one that found no rows.
        if (pResponse == null)
            return aRows;
        // Only direct child elements of Packet with the name sRow are kept; other nodes and
        // element names are skipped.
        foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
            if (pNode is System.Xml.XmlElement && pNode.Name == sRow)
                aRows.Add((System.Xml.XmlElement)pNode);
        return aRows;
    }

    public void InitializeCompanies()
    {
        // Companies are not filtered, so both sFilter and pFilter are null.
        FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null);
    }

    /// <summary>
    /// The offices of the chosen company.
    /// </summary>
    public void InitializeOffices()
    {
        // The previous events-disabled state is saved and restored instead of being reset to
        // false. OnShown calls this method while it has already disabled events on the office box
        // and expects them to stay disabled.
        bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
        m_pOffice.m_bEventsDisabled = true;
        // The company's current value is the filter, so a null company yields an empty list.
        FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue);
        m_pOffice.m_bEventsDisabled = bEventsDisabled;
    }

    private static decimal? DecimalOf(System.Xml.XmlElement pElement, string sAttribute)
    {
        // XmlElement.GetAttribute returns an empty string for a missing attribute, so a missing or
        // empty value gives null rather than 0. A missing price therefore stays empty in the grid
        // instead of becoming 0.00.
        return pElement.GetAttribute(sAttribute) == "" ? null : CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute)) as decimal?;
    }

    /// <summary>
    /// The stock of the item in the storages of the chosen office (GetStorages{iOffice}, GetStock{iItem}):
    /// the amount the new price applies to.
    /// </summary>
    private decimal OfficeStock(object iItem)
    {
        decimal iStock = 0;
        // Without an item or an office the stock is 0, not null, so the rows still get stock
        // totals of 0.00.
        if (iItem == null || m_pOffice.m_pValue == null)
            return iStock;
        // Storage ids are compared as raw attribute strings, with no conversion to numbers.
        System.Collections.Generic.List<string> aStorages = new System.Collections.Generic.List<string>();
        foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
            aStorages.Add(pStorage.GetAttribute("iStorage"));
        // Only amounts in the office's storages count. For example, stock rows in storages 1, 2
        // and 9 with amounts 3, 5 and 4, and office storages 1 and 2, give 8. Each call sends both
        // requests, so LoadItems sends two requests for every item it adds.
        foreach (System.Xml.XmlElement pStock in Get("GetStock", "Stock", "iItem", iItem))
            if (aStorages.Contains(pStock.GetAttribute("iStorage")) && DecimalOf(pStock, "iAmount") != null)
                iStock += (decimal)DecimalOf(pStock, "iAmount");
        return iStock;
    }

    /// <summary>
    /// Empties the item fields: no item, no line being edited.
    /// </summary>
    private void ClearItem()
    {
        // Clearing m_iDocumentItem too means the next FinishItem adds a new row instead of
        // replacing the one taken with F2.
        m_iItem = null;
        m_iDocumentItem = null;
        // Events are switched off around the write. If the write raised ValueChanged,
        // OnValueChanged would set m_iItem to null again; here that is harmless, but the same
        // guard is needed in InitializeItem.
        m_pItemSearch.m_bEventsDisabled = true;
        m_pItemSearch.m_pValue = null;
        m_pItemSearch.m_bEventsDisabled = false;
        // A null Tag makes FinishItem refuse until an item is chosen again.
        m_pItemSearch.Tag = null;
        // The cipher, unit and VAT labels are plain text in layout cells and are cleared to empty
        // strings.
        m_pLayout["pItem[Cipher]"].Label.Text = "";
        m_pLayout["pItem[Unit]"].Label.Text = "";
        m_pLayout["pItem[OutputTax]"].Label.Text = "";
        m_pStock.m_pValue = null;
        m_pOriginalValue.m_pValue = null;
        m_pValue.m_pValue = null;
        m_pPercent.m_pValue = null;
    }

    /// <summary>
    /// Shows the item m_iItem (GetItems): its title in the search box, cipher, unit, VAT, its current
    /// retail price as the old price and its stock in the office. Without an item the fields are
    /// empty; an item that does not exist is reported and dropped.
    /// </summary>
    public void InitializeItem()
    {
        String sStack;
        try
        {
            if (m_iItem == null)
            {
                ClearItem();
                InitializeScreen();
                return;
            }
            // The item is fetched by its id, and only the first returned element is used.
            System.Collections.Generic.List<System.Xml.XmlElement> aItems = Get("GetItems", "Item", "iItem", m_iItem);
            if (aItems.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
                ClearItem();
                InitializeScreen();
                return;
            }
            System.Xml.XmlElement pItem = aItems[0];
            // The item as the server gave it stays with the search box until F3 puts it in a row.
            m_pItemSearch.Tag = pItem;
            // Events are off while the title is written. Otherwise OnValueChanged could set
            // m_iItem to null right after it was loaded.
            m_pItemSearch.m_bEventsDisabled = true;
            m_pItemSearch.m_pValue = CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle"));
            m_pItemSearch.m_bEventsDisabled = false;
            m_pLayout["pItem[Cipher]"].Label.Text = pItem.GetAttribute("sCipher");
            m_pLayout["pItem[Unit]"].Label.Text = pItem.GetAttribute("sUnit");
            // VAT is shown with two decimals, for example 22 as 22.00, and is blank when the
            // attribute is missing.
            m_pLayout["pItem[OutputTax]"].Label.Text = DecimalOf(pItem, "iOutputTaxPercent") == null ? "" : ((decimal)DecimalOf(pItem, "iOutputTaxPercent")).ToString("N2");
            // Stock is always recomputed from the server for the chosen office, even when
            // UpdateItem later takes the prices from a row.
            m_pStock.m_pValue = OfficeStock(m_iItem);
            // The old price is the item's current iValue. UpdateItem then overwrites it with the
            // value stored in the row.
            m_pOriginalValue.m_pValue = DecimalOf(pItem, "iValue");
            InitializeScreen();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// F5 or Return in the search box: chooses the item in CWndItems, searched by the typed text;
    /// the new price starts as the old one.
    /// </summary>
    public void AddItem()
    {
        String sStack;
        try
        {
            // A disabled search box means company, office or type is missing, so F5 and Return do
            // nothing.
            if (m_pItemSearch.Enabled == false)
                return;
            // CWndItems is also a shared instance. Its office and search text are set before each
            // ShowDialog so it searches for what was typed here.
            CWndItems pItems = CWndItems.Instance;
            pItems.m_iOffice = m_pOffice.m_pValue as ValueType;
            // Events are off while the text is copied into the input box of CWndItems, so that
            // write is not treated as typing there.
            pItems.m_pInput.m_bEventsDisabled = true;
            pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
            pItems.m_pInput.m_bEventsDisabled = false;
            // Cancel, or OK without a current row, drops the item being edited and restores the
            // screen states.
            if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
            {
                ClearItem();
                InitializeScreen();
                return;
            }
            // The item id comes from the iItem cell of the chosen row. m_iDocumentItem null means
            // FinishItem will add a new row.
            m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
            m_iDocumentItem = null;
            // InitializeItem sets m_iItem to null when the item is not found, so the defaults
            // below apply only to an item that exists.
            InitializeItem();
            if (m_iItem != null)
            {
                // The new price starts equal to the old one with 0 %. For example, old 10.00 gives
                // new 10.00, and + then makes it 10.10.
                m_pValue.m_pValue = m_pOriginalValue.m_pValue;
                m_pPercent.m_pValue = 0m;
                m_pValue.Focus();
            }
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// F2: the current row goes back to the item fields (its old and new price) to be corrected and
    /// finished again with F3.
    /// </summary>
    public void UpdateItem()
    {
        String sStack;
        try
        {
            // Both F2 and a double click arrive here, and both need a current row.
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                return;
            }
            DataGridViewRow pRow = m_pDataGrid.CurrentRow;
            m_iItem = pRow.Cells["iItem"].Value as ValueType;
            // Reloads title, unit, VAT and current office stock from the server. If the item no
            // longer exists, it reports that and clears the fields.
            InitializeItem();
            if (m_iItem == null)
                return;
            // Set only after InitializeItem has succeeded, so FinishItem will replace this row,
            // found by its line number, instead of adding one.
            m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as ValueType;
            // The row's stored old price, new price and % replace what InitializeItem read.
            // Correcting a row keeps the record's prices rather than the server's current price.
            m_pOriginalValue.m_pValue = pRow.Cells["iOriginalValue"].Value;
            m_pValue.m_pValue = pRow.Cells["iValue"].Value;
            m_pPercent.m_pValue = pRow.Cells["iPercentDifference"].Value;
            InitializeScreen();
            // Focus goes to the new price, which InitializeScreen has just enabled because m_iItem
            // is set.
            m_pValue.Focus();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// The new price that is iPercent % above (below, when negative) the old one.
    /// </summary>
    private static object PercentValue(object iOriginalValue, object iPercent)
    {
        // Inputs that are not decimals, such as null or an empty cell, give null.
        if (!(iOriginalValue is decimal) || !(iPercent is decimal))
            return null;
        // Rounded to two places. For example, old 12.50 with 8 % gives 12.50 × 108 / 100 = 13.50,
        // and with -10 % gives 11.25. decimal.Round uses banker's rounding, so a midpoint such as
        // 2.345 becomes 2.34.
        return decimal.Round((decimal)iOriginalValue * (100m + (decimal)iPercent) / 100m, 2);
    }

    /// <summary>
    /// How many % the new price differs from the old one.
    /// </summary>
    private static object PercentDifference(object iOriginalValue, object iValue)
    {
        // A zero old price returns null instead of dividing by zero.
        if (!(iOriginalValue is decimal) || !(iValue is decimal) || (decimal)iOriginalValue == 0)
            return null;
        // For example, old 10.00 and new 11.50 give 1.50 × 100 / 10 = 15.00, and new 9.00 gives
        // -10.00.
        return decimal.Round(((decimal)iValue - (decimal)iOriginalValue) * 100m / (decimal)iOriginalValue, 2);
    }

    /// <summary>
    /// Writes the new price of a row with what follows from it: the difference in % and the new
    /// retail value of the stock.
    /// </summary>
    private void SetRowValue(DataGridViewRow pRow, object iValue)
    {
        // The flag is set first so the cell writes below do not re-enter OnCellValueChanged, and
        // finally clears it even if a write throws.
        m_bCellsChanging = true;
        try
        {
            object iStock = pRow.Cells["iStock"].Value;
            pRow.Cells["iValue"].Value = iValue;
            // The % is always derived from the price, not the other way round, so a price typed
            // into the grid keeps its exact value.
            pRow.Cells["iPercentDifference"].Value = PercentDifference(pRow.Cells["iOriginalValue"].Value, iValue);
            // Old stock value. For example, stock 8 × old 12.50 gives 100.00; it is null when
            // stock or old price is missing.
            pRow.Cells["iOriginalStockTotal"].Value = iStock is decimal && pRow.Cells["iOriginalValue"].Value is decimal ? (object)decimal.Round((decimal)iStock * (decimal)pRow.Cells["iOriginalValue"].Value, 2) : null;
            // New stock value. For example, stock 8 × new 13.50 gives 108.00; it is null when
            // stock or new price is missing.
            pRow.Cells["iStockTotal"].Value = iStock is decimal && iValue is decimal ? (object)decimal.Round((decimal)iStock * (decimal)iValue, 2) : null;
        }
        finally
        {
            m_bCellsChanging = false;
        }
    }

    /// <summary>
    /// A row for the item pItem (or the row with m_iDocumentItem) with its stock and old price.
    /// </summary>
    private DataGridViewRow ItemRow(System.Xml.XmlElement pItem, object iDocumentItem, object iStock, object iOriginalValue)
    {
        DataGridViewRow pRow = null;
        // Only a row with an equal line number is reused. A null iDocumentItem always leads to a
        // new row.
        if (iDocumentItem != null)
            foreach (DataGridViewRow pOther in m_pDataGrid.Rows)
                if (iDocumentItem.Equals(pOther.Cells["iDocumentItem"].Value))
                    pRow = pOther;
        m_bCellsChanging = true;
        try
        {
            if (pRow == null)
                pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
            pRow.Cells["iItem"].Value = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
            pRow.Cells["iDocumentItem"].Value = iDocumentItem;
            pRow.Cells["sCipher"].Value = pItem.GetAttribute("sCipher");
            pRow.Cells["sTitle"].Value = pItem.GetAttribute("sTitle");
            pRow.Cells["iOutputTaxPercent"].Value = DecimalOf(pItem, "iOutputTaxPercent");
            // ItemRow leaves iValue and the derived cells untouched. Each caller follows it with
            // SetRowValue.
            pRow.Cells["iStock"].Value = iStock;
            pRow.Cells["iOriginalValue"].Value = iOriginalValue;
            // The server element is kept on the row. UpdateDocument reads sUnit from it, the one
            // saved field that has no column.
            pRow.Tag = pItem;
        }
        finally
        {
            m_bCellsChanging = false;
        }
        return pRow;
    }

    /// <summary>
    /// F3: the item with its new price becomes a row (the row it was taken from with F2, if any).
    /// </summary>
    public void FinishItem()
    {
        String sStack;
        try
        {
            // InitializeItem sets the Tag only when the item was found, so this check also catches
            // an item that failed to load.
            System.Xml.XmlElement pItem = m_pItemSearch.Tag as System.Xml.XmlElement;
            if (m_iItem == null || pItem == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                m_pItemSearch.Focus();
                return;
            }
            // Null, non-decimal and negative prices are rejected; 0 is accepted.
            if (!(m_pValue.m_pValue is decimal) || (decimal)m_pValue.m_pValue < 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "VALUEEMPTY", "Nova MP cena ni vnesena."), CDebug.Error);
                m_pValue.Focus();
                return;
            }
            // Stock is the office stock that InitializeItem just computed, and the old price is
            // what the edit field holds. With F2 that is the row's stored old price.
            DataGridViewRow pRow = ItemRow(pItem, m_iDocumentItem, m_pStock.m_pValue, m_pOriginalValue.m_pValue);
            SetRowValue(pRow, m_pValue.m_pValue);
            m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
            // Totals are refreshed even while the summary row is hidden, so showing it later
            // displays current values.
            Summary();

            // The fields are cleared only after the row is written, because ItemRow and
            // SetRowValue read them.
            ClearItem();
            InitializeScreen();
            m_pItemSearch.Focus();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// F4: the current row leaves the record.
    /// </summary>
    public void DeleteItem()
    {
        String sStack;
        try
        {
            if (m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                return;
            }
            // Removing a row that has a line number leaves that number unused. UpdateDocument
            // numbers new rows above the highest number present.
            m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
            // ClearItem also drops any item being corrected with F2, since its row may be the one
            // just removed.
            ClearItem();
            Summary();
            InitializeScreen();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// The retail value of the stock of all rows before and after the change, their difference and
    /// the difference in %.
    /// </summary>
    private void Summary()
    {
        // Missing totals count as 0. For example, rows 100.00→108.00 and 50.00→45.00 give 150.00
        // and 153.00, a difference of 3.00 and 2.00 %.
        decimal iOriginal = 0, iTotal = 0;
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
        {
            if (pRow.Cells["iOriginalStockTotal"].Value is decimal)
                iOriginal += (decimal)pRow.Cells["iOriginalStockTotal"].Value;
            if (pRow.Cells["iStockTotal"].Value is decimal)
                iTotal += (decimal)pRow.Cells["iStockTotal"].Value;
        }
        m_pOriginalStockTotal.m_pValue = iOriginal;
        m_pStockTotal.m_pValue = iTotal;
        m_pStockTotalDifference.m_pValue = iTotal - iOriginal;
        // An original total of 0, for example with no rows, gives a null %.
        m_pStockTotalPercentDifference.m_pValue = PercentDifference(iOriginal, iTotal);
    }

    /// <summary>
    /// "Naloži artikle iz šifranta": every item of the registry (with Filtriraj only those of the
    /// groups whose title holds the typed text) that is not in the record yet becomes a row with its
    /// current price as the old and the new price.
    /// </summary>
    private void LoadItems()
    {
        // The header check reuses the search box's enabled state, which InitializeScreen derives
        // from company, office and type.
        if (m_pItemSearch.Enabled == false)
        {
            CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "HEADEREMPTY", "Izberite vrsto zapisnika, podjetje in poslovalnico."), CDebug.Error);
            return;
        }
        System.Collections.Generic.List<string> aGroups = null;
        if (m_pAllItemsFilter.Checked)
        {
            // Matching is a case-insensitive substring test. An empty group text matches every
            // group title, but items whose iGroup is not among the listed groups are still left
            // out.
            string sGroup = (m_pAllItemsGroup.m_pValue as string ?? "").Trim().ToLower();
            aGroups = new System.Collections.Generic.List<string>();
            foreach (System.Xml.XmlElement pGroup in Get("GetGroups", "Group", null, null))
                if (pGroup.GetAttribute("sTitle").ToLower().Contains(sGroup))
                    aGroups.Add(pGroup.GetAttribute("iGroup"));
        }
        // Ids of rows already present, so a second load adds only new items. List.Contains
        // compares the boxed ints with Equals, so equal ids match.
        System.Collections.Generic.List<object> aPresent = new System.Collections.Generic.List<object>();
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            aPresent.Add(pRow.Cells["iItem"].Value);
        // All items come from a single unfiltered GetItems request, and OfficeStock then sends two
        // more requests for each item added.
        foreach (System.Xml.XmlElement pItem in Get("GetItems", "Item", null, null))
        {
            object iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
            // Items without a readable id are skipped.
            if (iItem == null || aPresent.Contains(iItem) || (aGroups != null && !aGroups.Contains(pItem.GetAttribute("iGroup"))))
                continue;
            // Bulk rows have no line number and use the item's current iValue as old price.
            DataGridViewRow pRow = ItemRow(pItem, null, OfficeStock(iItem), DecimalOf(pItem, "iValue"));
            // The new price starts equal to the old one, giving 0 % and equal old and new stock
            // totals until the user edits the row.
            SetRowValue(pRow, pRow.Cells["iOriginalValue"].Value);
        }
        Summary();
    }

    /// <summary>
    /// F12: stores the record as a finished document of type 8 (AddDocument for a new one,
    /// UpdateDocument with its key otherwise): the kind (closeout or not), dates, note and its rows
    /// as Item children with the old and the new price and the stock (iAmount) they apply to. On
    /// success m_iComputer and m_iSequence hold the stored record and the window closes with OK.
    /// </summary>
    public void UpdateDocument()
    {
        String sStack;
        try
        {
            // Checks run in this order and stop at the first failure; most of them focus the field
            // to fix.
            if (m_pValueChange.Checked == false && m_pCloseout.Checked == false)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "TYPENOTSELECTED", "Vrsta zapisnika ni izbrana."), CDebug.Error);
                return;
            }
            if (m_pCompany.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
                m_pCompany.Focus();
                return;
            }
            if (m_pOffice.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
                m_pOffice.Focus();
                return;
            }
            if (m_pDataGrid.Rows.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "NOITEMS", "Ni vnesenih artiklov."), CDebug.Error);
                m_pItemSearch.Focus();
                return;
            }
            // A record is added when either key is null, and updated only when both are set.
            bool bAdd = m_iComputer == null || m_iSequence == null;
            CCommunicationDocument pRequest = new CCommunicationDocument();
            System.Xml.XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
            pRequest["Packet"].AppendChild(pDocument);
            // Only an update names the stored record.
            if (!bAdd)
            {
                pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
                pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
            }
            pDocument.SetAttribute("iType", CXml.ObjToXml(8));
            pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
            pDocument.SetAttribute("bCloseout", CXml.ObjToXml(m_pCloseout.Checked));
            pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            // iYear is taken from the created date rather than from the current date.
            pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
            pDocument.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
            // The finish date goes out only for a closeout; a price change sends no pFinish.
            if (m_pCloseout.Checked)
                pDocument.SetAttribute("pFinish", CXml.ObjToXml(m_pFinish.Value));
            pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
            pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));

            // The next line number is one above the highest already stored. For example, rows
            // numbered 1, 2 and 5 plus two unnumbered rows give the new rows 6 and 7.
            int iNextItem = 1;
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
                if (pRow.Cells["iDocumentItem"].Value is int && (int)pRow.Cells["iDocumentItem"].Value >= iNextItem)
                    iNextItem = (int)pRow.Cells["iDocumentItem"].Value + 1;
            // Sum of the rows' new stock values, sent as the document's iTotal.
            decimal iDocumentTotal = 0;
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                // A row without a new price stops the save and becomes the current cell. Rows
                // numbered earlier in this pass keep their new numbers.
                if (!(pRow.Cells["iValue"].Value is decimal))
                {
                    m_pDataGrid.CurrentCell = pRow.Cells["iValue"];
                    CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "VALUEEMPTY", "Nova MP cena ni vnesena."), CDebug.Error);
                    return;
                }
                if (!(pRow.Cells["iDocumentItem"].Value is int))
                {
                    // The flag keeps the line number write out of OnCellValueChanged.
                    m_bCellsChanging = true;
                    pRow.Cells["iDocumentItem"].Value = iNextItem++;
                    m_bCellsChanging = false;
                }
                // For rows read in OnShown the Tag is the stored Item element, and for other rows
                // it is the GetItems element.
                System.Xml.XmlElement pSource = pRow.Tag as System.Xml.XmlElement;
                System.Xml.XmlElement pItem = pRequest.CreateElement("Item");
                pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
                pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
                pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
                pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
                // sUnit comes only from the Tag element, so a row without a Tag sends an empty
                // unit.
                pItem.SetAttribute("sUnit", pSource == null ? "" : pSource.GetAttribute("sUnit"));
                pItem.SetAttribute("iOutputTaxPercent", CXml.ObjToXml(pRow.Cells["iOutputTaxPercent"].Value));
                // Stock goes out as iAmount, and OnShown reads it back into the row's iStock.
                pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iStock"].Value));
                pItem.SetAttribute("iOriginalValue", CXml.ObjToXml(pRow.Cells["iOriginalValue"].Value));
                pItem.SetAttribute("iValue", CXml.ObjToXml(pRow.Cells["iValue"].Value));
                pItem.SetAttribute("iPercentDifference", CXml.ObjToXml(pRow.Cells["iPercentDifference"].Value));
                pItem.SetAttribute("iOriginalStockTotal", CXml.ObjToXml(pRow.Cells["iOriginalStockTotal"].Value));
                pItem.SetAttribute("iStockTotal", CXml.ObjToXml(pRow.Cells["iStockTotal"].Value));
                // An item's iTotal carries the same new stock value as its iStockTotal.
                pItem.SetAttribute("iTotal", CXml.ObjToXml(pRow.Cells["iStockTotal"].Value));
                pDocument.AppendChild(pItem);
                if (pRow.Cells["iStockTotal"].Value is decimal)
                    iDocumentTotal += (decimal)pRow.Cells["iStockTotal"].Value;
            }
            pDocument.SetAttribute("iTotal", CXml.ObjToXml(iDocumentTotal));

            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a refused request; the window stays open with the entries.
            if (pResponse == null)
                return;
            // When the reply carries a Document element, its keys are stored, so the next save of
            // this record is an update.
            if (pResponse["Packet"]["Document"] != null)
            {
                m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
                m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
            }
            // OK is set even without a Document element in the reply. For a window shown as a
            // dialog, setting DialogResult closes it.
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// A stored record (m_iComputer, m_iSequence) is read (GetDocuments) into the header and the
    /// rows; then the first empty header field gets the focus.
    /// </summary>
    public void OnShown(object sender, EventArgs e)
    {
        String sStack;
        try
        {
            // Runs after OnLoad has reset the fields, and reads a record only when both keys are
            // set.
            if (m_iComputer != null && m_iSequence != null)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
                pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // A null reply and a reply without a Document element are treated the same.
                System.Xml.XmlElement pDocument = pResponse == null ? null : pResponse["Packet"]["Document"];
                if (pDocument != null)
                {
                    // Events are off while company and office are set. Otherwise OnValueChanged
                    // would refill offices and run InitializeScreen partway through;
                    // InitializeOffices is called explicitly instead.
                    m_pCompany.m_bEventsDisabled = true;
                    m_pOffice.m_bEventsDisabled = true;
                    m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
                    // Offices for the stored company must be in the list before the stored office
                    // can be selected.
                    InitializeOffices();
                    m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
                    m_pCompany.m_bEventsDisabled = false;
                    m_pOffice.m_bEventsDisabled = false;
                    // A bCloseout of true checks Closeout. False, empty or unreadable values check
                    // ValueChange.
                    if (true.Equals(CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bCloseout"))))
                        m_pCloseout.Checked = true;
                    else
                        m_pValueChange.Checked = true;
                    // An empty date attribute leaves the picker at the current time set by OnLoad.
                    if (pDocument.GetAttribute("pCreated") != "")
                        m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
                    if (pDocument.GetAttribute("pFinish") != "")
                        m_pFinish.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pFinish"));
                    m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
                    // Each Item child becomes a row with its stored line number, stock and old
                    // price. SetRowValue then recomputes the % and totals from the stored new
                    // price instead of reading the stored ones.
                    foreach (System.Xml.XmlNode pNode in pDocument.ChildNodes)
                    {
                        System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
                        if (pItem == null || pItem.Name != "Item")
                            continue;
                        DataGridViewRow pRow = ItemRow(pItem, CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")), DecimalOf(pItem, "iAmount"), DecimalOf(pItem, "iOriginalValue"));
                        SetRowValue(pRow, DecimalOf(pItem, "iValue"));
                    }
                    // Totals are computed even though the summary row stays hidden until
                    // requested.
                    Summary();
                }
                else
                {
                    // A record that cannot be read is treated as new, so company and office become
                    // editable and F12 would add it.
                    m_iComputer = null;
                    m_iSequence = null;
                }
            }
            // Screen states are applied after the record is loaded, so company and office end up
            // disabled for a stored record.
            InitializeScreen();
            // The type is left to the user: a focused radio button would check itself.
            if (m_pCompany.m_pValue == null)
                m_pCompany.Focus();
            else if (m_pOffice.m_pValue == null)
                m_pOffice.Focus();
            else
                m_pItemSearch.Focus();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    public void OnKeyDown(object sender, KeyEventArgs e)
    {
        String sStack;
        try
        {
            // Return acts only in the search box, so elsewhere it passes on. The F keys and Escape
            // act regardless of focus.
            switch (e.KeyCode)
            {
                case Keys.Return:
                    if (ActiveControl == m_pItemSearch)
                    {
                        AddItem();
                        e.Handled = true;
                    }
                    break;
                case Keys.F2:
                    UpdateItem();
                    e.Handled = true;
                    break;
                case Keys.F3:
                    FinishItem();
                    e.Handled = true;
                    break;
                case Keys.F4:
                    DeleteItem();
                    e.Handled = true;
                    break;
                case Keys.F5:
                    AddItem();
                    e.Handled = true;
                    break;
                case Keys.F12:
                    UpdateDocument();
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    // Closes without saving. The entries stay in the shared instance until the
                    // next OnLoad clears them.
                    DialogResult = DialogResult.Cancel;
                    e.Handled = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    public void OnSubmit(object sender, EventArgs e)
    {
        String sStack;
        try
        {
            // The button's identity picks the action; a sender not listed here does nothing.
            if (sender == m_pAllItems)
                LoadItems();
            // The stock columns and the summary of the stock value are shown on request.
            if (sender == m_pDisplayStock)
            {
                m_pDataGrid.Columns["iStock"].Visible = true;
                m_pDataGrid.Columns["iOriginalStockTotal"].Visible = true;
                m_pDataGrid.Columns["iStockTotal"].Visible = true;
                m_pLayout["pSummaryContainer"].m_bVisible = true;
                Summary();
            }
            if (sender == m_pDeleteItemsWithoutStock)
            {
                // The loop runs backwards so removing a row does not shift the rows still to be
                // checked.
                for (int i = m_pDataGrid.Rows.Count - 1; i >= 0; i--)
                    if (!(m_pDataGrid.Rows[i].Cells["iStock"].Value is decimal) || (decimal)m_pDataGrid.Rows[i].Cells["iStock"].Value <= 0)
                        m_pDataGrid.Rows.RemoveAt(i);
                Summary();
            }
            // The % of the item fields goes to every selected row: its new price is that much
            // above its old one.
            if (sender == m_pAllItemsPercentDifference)
            {
                if (!(m_pPercent.m_pValue is decimal))
                {
                    CDebug.Show(CTranslator.Translate("WndAddValueChange" + "_" + "PERCENTEMPTY", "Odstotek ni vnesen."), CDebug.Error);
                    m_pPercent.Focus();
                    return;
                }
                // Whole selected rows come first, then rows that only have selected cells. A row
                // that is itself selected is skipped in the second loop, so it is not recomputed
                // twice.
                foreach (DataGridViewRow pRow in m_pDataGrid.SelectedRows)
                    SetRowValue(pRow, PercentValue(pRow.Cells["iOriginalValue"].Value, m_pPercent.m_pValue));
                foreach (DataGridViewCell pCell in m_pDataGrid.SelectedCells)
                    if (pCell.OwningRow.Selected == false)
                        SetRowValue(pCell.OwningRow, PercentValue(pCell.OwningRow.Cells["iOriginalValue"].Value, m_pPercent.m_pValue));
                Summary();
            }
            // + and - move the % by one and the new price of the item with it.
            if ((sender == m_pPercentUp || sender == m_pPercentDown) && m_iItem != null)
            {
                // An empty % counts as 0, so the first + gives 1 %. For example, old 20.00 then
                // becomes 20.20.
                decimal iPercent = m_pPercent.m_pValue is decimal ? (decimal)m_pPercent.m_pValue : 0m;
                m_pPercent.m_pValue = iPercent + (sender == m_pPercentUp ? 1m : -1m);
                // A null old price gives a null new price. The edited item is not put into a row
                // until F3.
                m_pValue.m_pValue = PercentValue(m_pOriginalValue.m_pValue, m_pPercent.m_pValue);
            }
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    public void OnValueChanged(object sender, EventArgs e)
    {
        String sStack;
        try
        {
            // A new company offers its offices; the office chosen before goes.
            if (sender == m_pCompany)
                InitializeOffices();
            // Any change to the header or the load scope can change enabled and visible states, so
            // all of them re-run InitializeScreen.
            if (sender == m_pCompany || sender == m_pOffice || sender == m_pValueChange || sender == m_pCloseout || sender == m_pAllItemsAll || sender == m_pAllItemsFilter)
                InitializeScreen();
            // A changed text in the item search box no longer names the chosen item (Return looks it up).
            if (sender == m_pItemSearch)
                m_iItem = null;
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// An edited % gives the row its new price; an edited new price its %.
    /// </summary>
    public void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        String sStack;
        try
        {
            // Writes made by code carry the flag and are ignored. Negative indexes are header
            // positions.
            if (m_bCellsChanging || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            DataGridViewRow pRow = m_pDataGrid.Rows[e.RowIndex];
            string sColumn = m_pDataGrid.Columns[e.ColumnIndex].Name;
            // For example, an edited % of 5 on old price 10.00 sets the new price to 10.50, and
            // SetRowValue then rewrites the % from it as 5.00.
            if (sColumn == "iPercentDifference")
                SetRowValue(pRow, PercentValue(pRow.Cells["iOriginalValue"].Value, pRow.Cells["iPercentDifference"].Value));
            else if (sColumn == "iValue")
                SetRowValue(pRow, pRow.Cells["iValue"].Value);
            else
                return;
            // Totals follow every accepted edit; edits to other columns return before this.
            Summary();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }

    /// <summary>
    /// A double click on a row corrects it, as F2 does.
    /// </summary>
    public void OnDoubleClick(object sender, EventArgs e)
    {
        String sStack;
        try
        {
            // Only the grid is wired to this handler; UpdateItem acts on the grid's current row.
            if (sender == m_pDataGrid)
                UpdateItem();
        }
        catch (Exception ex)
        {
            sStack = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sStack);
            CDebug.Write(sStack);
            CDebug.SendMail("Debug report", sStack);
            CDebug.Show(sStack, CDebug.Error);
        }
    }
}
