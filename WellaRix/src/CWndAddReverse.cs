/*
 * A single reused form for entering or editing one reverse: company and office, date and notes,
 * one of four kinds, a partner, and a grid of item lines with amounts. Every lookup and the final
 * write go through CManager.Send as XML packets. OnLoad resets the controls, fills the lists and,
 * when m_iComputer and m_iSequence are both set, loads that stored reverse. InitializeScreen then
 * decides which inputs may be used from what is already chosen. Items go through a detail area
 * into grid lines with F3, back with F2 or a double-click, out with F4, and F12 writes the whole
 * reverse, closing the window only on success.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

partial class CWndAddReverse : CWindow
{
    /* OBJECTS */
    public static CWndAddReverse
        m_pInstance;
    /// <summary>
    /// m_iComputer and m_iSequence together name a stored reverse. When both are set as the window
    /// loads, OnLoad reads that document and F12 sends UpdateDocument; otherwise F12 sends
    /// AddDocument and a success fills both from the reply.
    /// </summary>
    public ValueType
        m_iComputer;
    public ValueType
        m_iSequence;
    /// <summary>
    /// Root layout built from a table markup string; its indexer returns the cell with a given id,
    /// and every control of the window is placed into one of those cells.
    /// </summary>
    public CPanel
        m_pLayout;
    /// <summary>
    /// Number of the grid line taken into the detail with F2 or a double-click; null while the
    /// detail holds a new line, so F3 then appends a line instead of replacing one.
    /// </summary>
    public ValueType
        m_iDocumentItem;
    /// <summary>
    /// Item currently in the detail area; null means none, which disables the amount box and makes
    /// F3 refuse.
    /// </summary>
    public ValueType
        m_iItem;
    public CComboBox
        m_pCompany;
    public CComboBox
        m_pOffice;
    public CTextBox
        m_pItemSearch;
    public CTextBox
        m_pAmount;
    public CTextBox
        m_pNotice;
    public CDateTimePicker
        m_pCreated;
    public CDataGridView
        m_pDataGrid;
    /// <summary>
    /// Chosen partner, set from CWndPartners or from a loaded document; it gates the item search
    /// and F12 refuses to store without it.
    /// </summary>
    public ValueType
        m_iPartner;
    public CTextBox
        m_pPartnerSearch;
    /// <summary>
    /// Holds the four kind buttons; GetReverseType reads them and UpdateDocument refuses to store
    /// while none is checked.
    /// </summary>
    public FlowLayoutPanel
        m_pReverseType;
    public CRadioButton
        m_pReverseAcceptance;
    public CRadioButton
        m_pReverseGiveBack;
    public CRadioButton
        m_pReverseGive;
    public CRadioButton
        m_pReverseGetBack;
    public System.Collections.Hashtable
        m_pCompanies;
    /* CONSTRUCTORS & DESTRUCTORS */
    public CWndAddReverse()
    {
        // Any exception while building the window ends in the catch below, and the constructor
        // then finishes with whatever was built so far.
        try
        {
            // CHECK INSTANCE
            if (m_pInstance != null)
            {
                // When an instance already exists the constructor stops here, so that object gets
                // none of the layout or controls below; the built window is reached through
                // Instance.
                return;
            }
            // Set before any control is built, so the static field already points at this window
            // while the rest of the constructor runs.
            m_pInstance = this;

            base.Width = 770;
            base.Height = 590;
            base.Text = CTranslator.Translate("WndAddReverse" + "_" + "4D2E5AD3", "Reverz");
            // Load resets and fills the window on every opening, Shown picks the first focus, and
            // KeyDown handles Return and the F-key shortcuts.
            base.Load += new EventHandler(OnLoad);
            base.Shown += new EventHandler(OnShown);
            base.KeyDown += new KeyEventHandler(OnKeyDown);
            // Both null marks a new reverse until something sets them before the window loads.
            m_iComputer = null;
            m_iSequence = null;

            // CREATE LAYOUT
            m_pLayout = new CPanel();
            // The ids written here are the keys the rest of the class passes to the indexer,
            // brackets included, so renaming one means renaming every use. Cells such as pCompany,
            // pAmount and pDataGrid receive controls below, while pPartner[Id], pPartner[Address],
            // pItem[Cipher], pItem[Unit] and pItem[OutputTax] get none and are written through
            // their Label property.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" style=\"padding: 2px\">" +
                            "<table cellpadding=\"2px\" cellspacing=\"2px\">" +
                                "<tr height=\"95px\">" +
                                    "<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "COMPANY", "Podjetje")) + "</td>" +
                                                "<td id=\"pCompany\" style=\"width: 200px\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
                                                "<td id=\"pOffice\" style=\"width: 200px\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "DATE", "Datum")) + "</td>" +
                                                "<td id=\"pCreated\" style=\"width: 200px\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"*\">" +
                                                "<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4BD0D087", "Opombe")) + "</td>" +
                                                "<td width=\"200px\" id=\"pNotice\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"80px\">" +
                                    "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table cellpadding=\"0\" cellspacing=\"0px\">" +
                                            "<tr height=\"18px\">" +
                                                "<td width=\"120px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4D2E5D6B", "Vrsta reverza")) + "</td>" +
                                                "<td width=\"160px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4D2E6024", "Tuje blago")) + "</td>" +
                                                "<td width=\"160px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4D2E6021", "Lastno blago")) + "</td>" +
                                            "</tr>" +
                                            "<tr height=\"*\">" +
                                                "<td width=\"120px\"></td>" +
                                                "<td width=\"*\" id=\"pReverseType\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"28px\">" +
                                    "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table cellpadding=\"0\" cellspacing=\"0px\">" +
                                            "<tr height=\"*\">" +
                                                "<td width=\"70px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "PARTNER", "Partner")) + "</td>" +
                                                "<td width=\"180px\" id=\"pPartner[Search]\"></td>" +
                                                "<td width=\"35px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4BD0D062", "D.Š.")) + "</td>" +
                                                "<td width=\"80px\" id=\"pPartner[Id]\"></td>" +
                                                "<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4BD0D065", "Naslov")) + "</td>" +
                                                "<td width=\"*\" id=\"pPartner[Address]\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"90px\">" +
                                    "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                                        "<table cellspacing=\"3px\">" +
                                            "<tr height=\"*\">" +
                                                "<td width=\"*\">" +
                                                    "<table>" +
                                                        "<tr height=\"20px\">" +
                                                            "<td width=\"55px\" style=\"padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "ITEM", "Artikel")) + "</td>" +
                                                            "<td width=\"180px\" id=\"pItem[Search]\"></td>" +
                                                            "<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "CIPHER", "Šifra")) + "</td>" +
                                                            "<td width=\"90px\" id=\"pItem[Cipher]\"></td>" +
                                                            "<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "UNIT", "Enota")) + "</td>" +
                                                            "<td width=\"50px\" id=\"pItem[Unit]\"></td>" +
                                                            "<td width=\"90px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4BD0D0A0", "Izstop. DDV")) + "</td>" +
                                                            "<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
                                                        "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                            "</tr>" +
                                            "<tr height=\"50px\">" +
                                                "<td width=\"*\">" +
                                                    "<table cellspacing=\"1px\">" +
                                                        "<tr height=\"20px\">" +
                                                            "<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddReverse" + "_" + "4BD0D0AD", "Količina")) + "</td>" +
                                                            "<td width=\"85px\" id=\"pAmount\"></td>" +
                                                        "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td>" +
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
            // The layout is added to the form once its markup is set; every other control goes
            // into one of its cells.
            this.Controls.Add(m_pLayout);

            // SET SHORTCUT PANELS
            CPanel Shortcuts = new CPanel();
            // The status row gets a nested two-cell panel: the wide left cell for the line
            // shortcuts, the 200px right cell for the closing one.
            Shortcuts.Initialize(
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(Shortcuts);

            // SET SHORTCUT LEFT
            FlowLayoutPanel ShortcutsLeft = new FlowLayoutPanel();
            ShortcutsLeft.Dock = DockStyle.Fill;
            Shortcuts["pShortcutsLeft"].Controls.Add(ShortcutsLeft);

            // SET SHORTCUT RIGHT
            FlowLayoutPanel ShortcutsRight = new FlowLayoutPanel();
            ShortcutsRight.Dock = DockStyle.Fill;
            // Right-to-left flow keeps the F12 button against the right edge of its cell.
            ShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            Shortcuts["pShortcutsRight"].Controls.Add(ShortcutsRight);

            // SET SHORTCUTS
            AddShortcutButton(ShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddReverse" + "_" + "4BBF2134", "popravi art."));
            AddShortcutButton(ShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddReverse" + "_" + "4BBF2136", "zaključi art."));
            AddShortcutButton(ShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddReverse" + "_" + "4BBF2138", "briši art."));
            CButton pbShortcut = AddShortcutButton(ShortcutsRight, Keys.F12, CTranslator.Translate("WndAddReverse" + "_" + "4BBF213B", "zapri vra."));
            pbShortcut.m_bSelectable = true;

            // SET COMPANY
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            // Company, office, item search, notice and partner search all share OnValueChanged,
            // which tells them apart by sender.
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
            
            // SET OFFICE
            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice);
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
            
            // SET ITEM SEARCH
            m_pItemSearch = new CTextBox(typeof(String));
            m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
            m_pItemSearch.m_bSelectAll = true;
            m_pItemSearch.ValueChanged += new EventHandler(OnValueChanged);
            
            // SET AMOUNT
            m_pAmount = new CTextBox(typeof(decimal));
            // Same N4 format string as the grid's amount column, so amounts in the detail and in
            // the lines show alike.
            m_pAmount.m_sFormat = "N4";
            m_pLayout["pAmount"].Controls.Add(m_pAmount);

            // SET CREATED
            m_pCreated = new CDateTimePicker();
            // Defaults to now; OnLoad sets it again on every opening and a loaded document may
            // replace it.
            DateTime iCurrent = DateTime.Now;
            m_pCreated.Value = iCurrent;
            m_pLayout["pCreated"].Controls.Add(m_pCreated);
            
            // SET NOTICE
            m_pNotice = new CTextBox(typeof(String));
            // The notice box is multi-line and 60 high so it fills the tall notes cell beside the
            // date.
            m_pNotice.Height = 60;
            m_pNotice.Multiline = true;
            m_pLayout["pNotice"].Controls.Add(m_pNotice);
            m_pNotice.ValueChanged += new EventHandler(OnValueChanged);

            // SET PARTNER SEARCH
            m_pPartnerSearch = new CTextBox(typeof(String));
            m_pLayout["pPartner[Search]"].Controls.Add(m_pPartnerSearch);
            m_pPartnerSearch.ValueChanged += new EventHandler(OnValueChanged);

            // SET REVERSE TYPE LAYOUT
            m_pReverseType = new FlowLayoutPanel();
            m_pReverseType.Dock = DockStyle.Fill;
            m_pLayout["pReverseType"].Controls.Add(m_pReverseType);

            // SET REVERSE TYPE RADIO BUTTON - ACCEPTANCE
            m_pReverseAcceptance = new CRadioButton();
            // Each kind button is 160 wide with no margin so it lines up under the 160px headings
            // of the table above.
            m_pReverseAcceptance.Text = CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E7B", "Prevzem tujega blaga");
            m_pReverseAcceptance.Width = 160;
            m_pReverseAcceptance.Margin = new Padding(0);
            m_pReverseType.Controls.Add(m_pReverseAcceptance);

            // SET REVERSE TYPE RADIO BUTTON - GIVE
            m_pReverseGive = new CRadioButton();
            m_pReverseGive.Text = CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E75", "Izdaja lastnega blaga");
            m_pReverseGive.Width = 160;
            m_pReverseGive.Margin = new Padding(0);
            m_pReverseType.Controls.Add(m_pReverseGive);
            // The flow break after this button starts a second row, so the first column holds
            // acceptance and give back, the second give and get back.
            m_pReverseType.SetFlowBreak(m_pReverseGive, true);

            // SET REVERSE TYPE RADIO BUTTON - GIVE BACK
            m_pReverseGiveBack = new CRadioButton();
            m_pReverseGiveBack.Text = CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E78", "Vračilo tujega blaga");
            m_pReverseGiveBack.Width = 160;
            m_pReverseGiveBack.Margin = new Padding(0);
            m_pReverseType.Controls.Add(m_pReverseGiveBack);

            // SET REVERSE TYPE RADIO BUTTON - GET BACK
            m_pReverseGetBack = new CRadioButton();
            m_pReverseGetBack.Text = CTranslator.Translate("WndAddReverse" + "_" + "4D2E5E71", "Prejem lastnega blaga");
            m_pReverseGetBack.Width = 160;
            m_pReverseGetBack.Margin = new Padding(0);
            m_pReverseType.Controls.Add(m_pReverseGetBack);

            // SET DATA GRID
            m_pDataGrid = new CDataGridView();
            // Lines change only through F2, F3 and F4: the grid is read-only and users can neither
            // add, delete nor resize its rows directly.
            m_pDataGrid.Dock = DockStyle.Fill;
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // SET DATA GRID COLUMNS
            CDataGridViewTextBoxColumn pAmountColumn;
            CDataGridViewTextBoxColumn pTitleColumn;
            CDataGridViewTextBoxColumn pCipherColumn;
            CDataGridViewTextBoxColumn pDocumentItemColumn;
            CDataGridViewTextBoxColumn pSequenceColumn;
            CDataGridViewTextBoxColumn pComputerColumn;
            CDataGridViewTextBoxColumn pItemColumn;

            // Column order matters: InitializeDocument adds rows positionally as iItem, iComputer,
            // iSequence, iDocumentItem, sCipher, sTitle, iAmount, so a column inserted or moved
            // here must be mirrored there. The four key columns are hidden and only carry values
            // between lines and the stored document.
            pItemColumn = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(System.Int32), null);
            pItemColumn.Visible = false;
            m_pDataGrid.Columns.Add(pItemColumn);

            pComputerColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(System.Int32), null);
            pComputerColumn.Visible = false;
            m_pDataGrid.Columns.Add(pComputerColumn);

            pSequenceColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(System.Int32), null);
            pSequenceColumn.Visible = false;
            m_pDataGrid.Columns.Add(pSequenceColumn);

            pDocumentItemColumn = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(System.Int32), null);
            pDocumentItemColumn.Visible = false;
            m_pDataGrid.Columns.Add(pDocumentItemColumn);

            // sCipher, sTitle and iAmount are the visible columns; the title column takes the
            // remaining width.
            pCipherColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddReverse" + "_" + "CIPHER", "Šifra"), typeof(System.String), null);
            pCipherColumn.m_bMarked = true;
            pCipherColumn.Width = 100;
            m_pDataGrid.Columns.Add(pCipherColumn);

            pTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddReverse" + "_" + "ITEM", "Artikel"), typeof(System.String), null);
            pTitleColumn.m_bFill = true;
            m_pDataGrid.Columns.Add(pTitleColumn);

            pAmountColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddReverse" + "_" + "4BBF26A6", "Količina"), typeof(System.Decimal), "N4");
            pAmountColumn.Width = 80;
            m_pDataGrid.Columns.Add(pAmountColumn);
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            // After CDebug.Debug, the same report text, the exception message and its stack trace
            // followed by the current environment stack, goes to Write, SendMail and Show in turn.
            // The exception is not rethrown, so this method, like every other here, returns
            // normally after a failure.
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /* DESTRUCTOR */
    protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool bDisposing)
    {
        // Managed cleanup runs only when disposing explicitly: ku is called first and the finally
        // makes base.Dispose(true) run even if it throws, while the finalizer path goes straight
        // to base.Dispose(false).
        if (bDisposing)
        {
            try
            {
                // DISPOSE MANAGED RESOURCES
                ku();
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
    /* METHODS */

    // KU
    void ku()
    {
        try
        {
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    // OBJECT METHODS
    public static CWndAddReverse Instance
    {
        get
        {
            // Created lazily on first use; every later call returns the same window, so state from
            // one opening is still present at the next until OnLoad resets it.
            try
            {
                // SET NEW INSTANCE
                if (m_pInstance == null)
                {
                    m_pInstance = new CWndAddReverse();
                }
            }
            catch (Exception Exc)
            {
                // var
                String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

                // debug
                CDebug.Debug(Debug);
                CDebug.Write(Debug);
                CDebug.SendMail("Debug report", Debug);
                CDebug.Show(Debug, CDebug.Error);
            }
            
            // RETURN
            return m_pInstance;
        }
    }
    /// <summary>
    /// Recomputes which inputs are enabled from the current state, changing no values. Every method
    /// that changes a choice ends by calling it, directly or through InitializeItem or
    /// InitializePartner.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // PARTNER

            // INITIALIZE PARTNER SEARCH
            if (m_pOffice.m_pValue == null || m_pDataGrid.Rows.Count > 0)
            {
                // The partner can be searched only once an office is chosen and while the grid has
                // no lines; with an office chosen and two lines added, the box is disabled so the
                // partner cannot change under existing lines.
                m_pPartnerSearch.Enabled = false;
            }
            else
            {
                m_pPartnerSearch.Enabled = true;
            }

            // COMPANY, OFFICE

            // CHECK IF ITEMS EXIST
            if (m_pDataGrid.Rows.Count == 0)
            {
                // With no lines, header and kind stay editable only for a new reverse; when
                // m_iComputer or m_iSequence is set they stay locked even after every line is
                // deleted.
                if (m_iComputer == null && m_iSequence == null)
                {
                    m_pCompany.Enabled = true;
                    m_pOffice.Enabled = true;
                    m_pReverseAcceptance.Enabled = true;
                    m_pReverseGiveBack.Enabled = true;
                    m_pReverseGive.Enabled = true;
                    m_pReverseGetBack.Enabled = true;
                }
                else
                {
                    m_pCompany.Enabled = false;
                    m_pOffice.Enabled = false;
                    m_pReverseAcceptance.Enabled = false;
                    m_pReverseGiveBack.Enabled = false;
                    m_pReverseGive.Enabled = false;
                    m_pReverseGetBack.Enabled = false;
                }
            }
            else
            {
                // Any line locks company, office and kind, so lines are never carried into a
                // different header.
                m_pCompany.Enabled = false;
                m_pOffice.Enabled = false;
                m_pReverseAcceptance.Enabled = false;
                m_pReverseGiveBack.Enabled = false;
                m_pReverseGive.Enabled = false;
                m_pReverseGetBack.Enabled = false;
            }

            // ITEM
            if (m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_iPartner == null)
            {
                // Items can be searched only after company, office and partner are all chosen.
                m_pItemSearch.Enabled = false;
            }
            else
            {
                m_pItemSearch.Enabled = true;
            }
            
            // AMOUNT
            if (m_iItem == null)
            {
                // The amount is editable only while an item is in the detail.
                m_pAmount.Enabled = false;
            }
            else
            {
                m_pAmount.Enabled = true;
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows m_iPartner in the partner area by asking the server (GetPartners) for its title, id
    /// and address, after first clearing the partner box, the item detail and both labels. It is
    /// also the last step of OnLoad, which is why the item detail is reset here.
    /// </summary>
    public void InitializePartner()
    {
        try
        {
            // INITIALIZE
            m_pPartnerSearch.m_bEventsDisabled = true;
            // Written with events off; otherwise OnValueChanged would take the clearing as a user
            // edit and drop m_iPartner before it is read below.
            m_pPartnerSearch.m_pValue = null;
            m_pPartnerSearch.m_bEventsDisabled = false;

            // Clearing the item and calling InitializeItem empties the cipher, unit and tax
            // labels; the item search text itself is not touched here.
            m_iItem = null;
            InitializeItem();
            ((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
            ((Label)m_pLayout["pPartner[Address]"].Label).Text = "";

            // CHECK
            if (m_iPartner != null)
            {
                // SET XML DOCUMENT
                CCommunicationDocument pDocument = new CCommunicationDocument();

                pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
                pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

                // The reply is read as a Packet/Partner element with sTitle, sAddress, sCity and
                // sId; a missing element or attribute throws into this method's catch, leaving the
                // box and labels empty.
                CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                // var
                string sTitle = CXml.XmlToObj(typeof(string), pResult["Packet"]["Partner"].Attributes["sTitle"].Value) as string;
                // Address and city are shown joined by a comma and a space, e.g. "Main 1" and
                // "Town" give "Main 1, Town".
                string sAddress = CXml.XmlToObj(typeof(string), pResult["Packet"]["Partner"].Attributes["sAddress"].Value) as string;
                string sCity = CXml.XmlToObj(typeof(string), pResult["Packet"]["Partner"].Attributes["sCity"].Value) as string;

                // SET WO EVENTS
                m_pPartnerSearch.m_bEventsDisabled = true;
                // Events are off again, so the title written into the box does not clear the
                // partner it belongs to.
                m_pPartnerSearch.m_pValue = sTitle;
                m_pPartnerSearch.m_bEventsDisabled = false;

                // SET PARTNER ID
                ((Label)m_pLayout["pPartner[Id]"].Label).Text = CXml.XmlToObj(typeof(string), pResult["Packet"]["Partner"].Attributes["sId"].Value) as string;

                // SET PARTNER ADDRESS
                ((Label)m_pLayout["pPartner[Address]"].Label).Text = sAddress + ", " + sCity;
            }

            // INITIALIZE SCREEN
            InitializeScreen();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the company list (GetCompanies); none is chosen.
    /// </summary>
    public void InitializeCompanies()
    {
        try
        {
            // Events are off while the list is rebuilt, so clearing and refilling does not run
            // OnValueChanged, which would reload the offices and recompute the screen.
            m_pCompany.m_bEventsDisabled = true;
            m_pCompany.Items.Clear();
            // Get returns an empty list when the reply is not a communication document, which
            // leaves the combo empty.
            foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
            {
                // Each entry pairs the iCompany value with its sTitle; the combo's m_pValue is
                // that iCompany, which InitializeOffices and UpdateDocument send on.
                m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
            }
            m_pCompany.m_bEventsDisabled = false;
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// Fills the office list with the offices of the chosen company (GetOffices{iCompany}); none is
    /// chosen.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.Items.Clear();
            // With no company chosen the list stays empty, so no office can be chosen before a
            // company.
            if (m_pCompany.m_pValue != null)
            {
                // Only offices of the chosen company are requested, through the iCompany filter
                // attribute.
                foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
                {
                    m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
                }
            }
            m_pOffice.m_bEventsDisabled = false;
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
    /// </summary>
    private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
    {
        // Get has no catch of its own: a failure in Send or in reading the reply propagates to the
        // calling method's handler.
        System.Collections.ArrayList aRows = new System.Collections.ArrayList();
        CCommunicationDocument pDocument = new CCommunicationDocument();
        pDocument["Packet"].AppendChild(pDocument.CreateElement(sCommand));
        // Every request carries the registry language; the filter attribute is added only when
        // sAttribute is given, e.g. Get("GetOffices", "Office", "iCompany", 5) sends a GetOffices
        // element with sLanguage and an iCompany attribute made from 5.
        pDocument["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        if (sAttribute != null)
        {
            pDocument["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
        }
        CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // A reply that is null or not a CCommunicationDocument gives an empty list rather than an
        // error, which callers read as nothing found.
        if (pResult == null)
        {
            return aRows;
        }
        // Only direct children of Packet are scanned; text nodes and elements of other names are
        // skipped.
        foreach (System.Xml.XmlNode pNode in pResult["Packet"].ChildNodes)
        {
            if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
            {
                aRows.Add(pNode);
            }
        }
        return aRows;
    }
    /// <summary>
    /// The kind of reverse the radio buttons choose (CCommon.DOCUMENT_REVERSE*), null when none is
    /// chosen.
    /// </summary>
    public ValueType GetReverseType()
    {
        // The buttons are tested in a fixed order and the first checked one wins; the returned
        // constant is sent as the stored document's iType.
        if (m_pReverseAcceptance.Checked) return CCommon.DOCUMENT_REVERSEACCEPTANCE;
        if (m_pReverseGiveBack.Checked) return CCommon.DOCUMENT_REVERSEGIVEBACK;
        if (m_pReverseGive.Checked) return CCommon.DOCUMENT_REVERSEGIVE;
        if (m_pReverseGetBack.Checked) return CCommon.DOCUMENT_REVERSEGETBACK;
        return null;
    }
    /// <summary>
    /// Shows the chosen item (m_iItem) beside the search box: its title, cipher, unit and output
    /// tax (GetItems). With m_iItem null the labels are cleared.
    /// </summary>
    public void InitializeItem()
    {
        try
        {
            // CLEAR ITEM
            ((Label)m_pLayout["pItem[Cipher]"].Label).Text = "";
            ((Label)m_pLayout["pItem[Unit]"].Label).Text = "";
            ((Label)m_pLayout["pItem[OutputTax]"].Label).Text = "";

            // CHECK
            if (m_iItem != null)
            {
                // SET XML DOCUMENT
                CCommunicationDocument pDocument = new CCommunicationDocument();

                pDocument["Packet"].AppendChild(pDocument.CreateElement("GetItems"));
                pDocument["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
                pDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
                pDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
                pDocument["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
                pDocument["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));

                CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                // Only the first Item element of the reply is used, and a null reply is treated
                // the same as one without an Item.
                System.Xml.XmlElement pItem = pResult == null ? null : pResult["Packet"]["Item"];
                if (pItem == null)
                {
                    // An item that is not in the registry is not chosen.
                    CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "ITEMNOTEXISTS", "Artikel v šifrantu ne obstaja."), CDebug.Error);
                    m_iItem = null;
                }
                else
                {
                    // SET WO EVENTS
                    m_pItemSearch.m_bEventsDisabled = true;
                    // The title is written with events off; otherwise OnValueChanged would see a
                    // text change while m_iItem is set and drop the item just shown.
                    m_pItemSearch.m_pValue = CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")) as string;
                    m_pItemSearch.m_bEventsDisabled = false;

                    ((Label)m_pLayout["pItem[Cipher]"].Label).Text = pItem.GetAttribute("sCipher");
                    ((Label)m_pLayout["pItem[Unit]"].Label).Text = pItem.GetAttribute("sUnit");
                    ((Label)m_pLayout["pItem[OutputTax]"].Label).Text = pItem.GetAttribute("iOutputTaxPercent");
                }
            }

            // INITIALIZE SCREEN
            InitializeScreen();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// Chooses the item in CWndItems, searched by the text of the item search box; the amount is
    /// entered next.
    /// </summary>
    public void SelectItem()
    {
        try
        {
            CWndItems pItems = CWndItems.Instance;
            pItems.m_pInput.m_bEventsDisabled = true;
            // The selector's input is preset with the current search text without raising its
            // events, so the selector opens on what the user typed.
            pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
            pItems.m_pInput.m_bEventsDisabled = false;
            // Cancelling, or confirming with no current row, leaves the detail exactly as it was.
            if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
            {
                return;
            }
            // A picked item always starts a new line: m_iDocumentItem is dropped so a line taken
            // with F2 is not replaced by this pick, and the old amount is cleared.
            m_iDocumentItem = null;
            // The as cast yields null for an empty or non-value cell, which InitializeItem then
            // treats as no item.
            m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
            m_pAmount.m_pValue = null;
            InitializeItem();
            // InitializeItem nulls m_iItem when the server does not know the item, so focus moves
            // to the amount only for an item that exists.
            if (m_iItem != null)
            {
                m_pAmount.Focus();
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// Chooses the partner in CWndPartners, searched by the text of the partner search box.
    /// </summary>
    public void SelectPartner()
    {
        try
        {
            CWndPartners pPartners = CWndPartners.Instance;
            pPartners.m_pInput.m_bEventsDisabled = true;
            // The partner box text is handed to the selector without events, as SelectItem does
            // for items.
            pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue;
            pPartners.m_pInput.m_bEventsDisabled = false;
            // Only an OK result changes the partner; any other result keeps the current one.
            if (pPartners.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Taking the new partner clears the item detail through InitializePartner, so an item
            // chosen under the previous partner is not kept.
            m_iPartner = pPartners.m_iPartner;
            InitializePartner();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// F2: the current line goes back into the item detail to be changed.
    /// </summary>
    public void UpdateItem()
    {
        try
        {
            // Without a current line there is nothing to edit and the detail is left alone.
            if (m_pDataGrid.CurrentRow == null)
            {
                return;
            }
            DataGridViewRow pRow = m_pDataGrid.CurrentRow;
            // Remembering the line number makes the next F3 replace this line instead of adding
            // one.
            m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as ValueType;
            m_iItem = pRow.Cells["iItem"].Value as ValueType;
            // The item is read again from the server, so title, cipher, unit and tax shown are the
            // current ones rather than what the line holds.
            InitializeItem();
            // The amount comes from the line itself and is set after InitializeItem, which leaves
            // the amount box alone; the box is enabled by then whenever the item still exists.
            m_pAmount.m_pValue = pRow.Cells["iAmount"].Value;
            m_pAmount.Focus();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// F3: the item in the detail with its amount becomes a line (or replaces the line it was taken
    /// from with F2); the detail is cleared for the next item.
    /// </summary>
    public void FinishItem()
    {
        try
        {
            // Both checks return before the grid is touched, so a refused F3 leaves lines and
            // detail unchanged.
            if (m_iItem == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                m_pItemSearch.Focus();
                return;
            }
            // The amount must be a decimal above zero: an empty box, 0 or -1 are all refused.
            if (!(m_pAmount.m_pValue is decimal) || (decimal)m_pAmount.m_pValue <= 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "AMOUNTEMPTY", "Količina ni vnešena."), CDebug.Error);
                m_pAmount.Focus();
                return;
            }
            DataGridViewRow pRow = null;
            // A line taken with F2 is found again by its number; if it was deleted meanwhile no
            // row matches and a new line is added instead.
            if (m_iDocumentItem != null)
            {
                foreach (DataGridViewRow pLine in m_pDataGrid.Rows)
                {
                    if (m_iDocumentItem.Equals(pLine.Cells["iDocumentItem"].Value))
                    {
                        pRow = pLine;
                    }
                }
            }
            if (pRow == null)
            {
                // A new line gets the next document item number.
                int iDocumentItem = 1;
                // Numbers run one past the highest present: lines numbered 1, 2 and 5 give 6, an
                // empty grid gives 1, and a number freed by F4 is reused only if it was the
                // highest.
                foreach (DataGridViewRow pLine in m_pDataGrid.Rows)
                {
                    if (pLine.Cells["iDocumentItem"].Value is int && (int)pLine.Cells["iDocumentItem"].Value >= iDocumentItem)
                    {
                        iDocumentItem = (int)pLine.Cells["iDocumentItem"].Value + 1;
                    }
                }
                // Rows.Add() returns the index of the new empty row, which is filled by the shared
                // assignments below.
                pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
                pRow.Cells["iDocumentItem"].Value = iDocumentItem;
            }
            // New and replaced lines are filled alike; the cipher comes from the item label and
            // the title from the search box text that InitializeItem wrote.
            pRow.Cells["iItem"].Value = m_iItem;
            pRow.Cells["iComputer"].Value = m_iComputer;
            pRow.Cells["iSequence"].Value = m_iSequence;
            pRow.Cells["sCipher"].Value = ((Label)m_pLayout["pItem[Cipher]"].Label).Text;
            pRow.Cells["sTitle"].Value = m_pItemSearch.m_pValue;
            pRow.Cells["iAmount"].Value = (decimal)m_pAmount.m_pValue;
            // Making the written line current lets F2 or F4 act on it straight away.
            m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];

            // CLEAR ITEM DETAIL
            m_iDocumentItem = null;
            m_iItem = null;
            m_pItemSearch.m_bEventsDisabled = true;
            m_pItemSearch.m_pValue = null;
            m_pItemSearch.m_bEventsDisabled = false;
            m_pAmount.m_pValue = null;
            InitializeItem();
            m_pItemSearch.Focus();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// F4: removes the current line.
    /// </summary>
    public void DeleteItem()
    {
        try
        {
            // Nothing happens without a current line; the removal asks no confirmation.
            if (m_pDataGrid.CurrentRow == null)
            {
                return;
            }
            // Other lines keep their numbers, and InitializeScreen reopens header and kind when
            // the last line of a new reverse goes.
            m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
            InitializeScreen();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// Reads the reverse m_iComputer/m_iSequence (GetDocuments) into the header, the kind, the
    /// partner and the lines.
    /// </summary>
    public void InitializeDocument()
    {
        try
        {
            // The request names the reverse by m_iComputer and m_iSequence; OnLoad calls this only
            // when both are set.
            CCommunicationDocument pDocument = new CCommunicationDocument();
            pDocument["Packet"].AppendChild(pDocument.CreateElement("GetDocuments"));
            pDocument["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
            pDocument["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            System.Xml.XmlElement pStored = pResult == null ? null : pResult["Packet"]["Document"];
            if (pStored == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
                // Abort marks a failed load; OnLoad still carries on afterwards with
                // InitializePartner.
                this.DialogResult = DialogResult.Abort;
                return;
            }

            // HEADER
            m_pCompany.m_bEventsDisabled = true;
            // The company is set without events, so InitializeOffices is called by hand to fill
            // the list before the stored office is selected in it.
            m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iCompany"));
            m_pCompany.m_bEventsDisabled = false;
            InitializeOffices();
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iOffice"));
            m_pOffice.m_bEventsDisabled = false;
            // The created date is taken only when it converts to a DateTime; otherwise the value
            // set by OnLoad stays.
            if (CXml.XmlToObj(typeof(DateTime), pStored.GetAttribute("pCreated")) is DateTime)
            {
                m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pStored.GetAttribute("pCreated"));
            }
            m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pStored.GetAttribute("sNotice"));
            object iType = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iType"));
            // Each button is checked only if its constant equals the stored iType, so an unknown
            // type leaves all four unchecked and F12 refuses until one is chosen.
            m_pReverseAcceptance.Checked = CCommon.DOCUMENT_REVERSEACCEPTANCE.Equals(iType);
            m_pReverseGiveBack.Checked = CCommon.DOCUMENT_REVERSEGIVEBACK.Equals(iType);
            m_pReverseGive.Checked = CCommon.DOCUMENT_REVERSEGIVE.Equals(iType);
            m_pReverseGetBack.Checked = CCommon.DOCUMENT_REVERSEGETBACK.Equals(iType);
            // A document without a Partner child leaves m_iPartner null; the title, id and address
            // shown are fetched again by InitializePartner rather than taken from this element.
            m_iPartner = pStored["Partner"] == null ? null : CXml.XmlToObj(typeof(int), pStored["Partner"].GetAttribute("iPartner")) as ValueType;

            // LINES
            foreach (System.Xml.XmlNode pNode in pStored.ChildNodes)
            {
                // Only Item children become lines; other child elements, such as Partner, are
                // skipped.
                System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
                if (pItem == null || pItem.Name != "Item")
                {
                    continue;
                }
                // Values are passed in the grid's column order, and each line gets the document's
                // own m_iComputer and m_iSequence.
                m_pDataGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")),
                    m_iComputer,
                    m_iSequence,
                    CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
                    CXml.XmlToObj(typeof(string), pItem.GetAttribute("sCipher")),
                    CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")),
                    CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")));
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
    /// <summary>
    /// F12: stores the reverse (AddDocument, or UpdateDocument of a loaded one) as a finished stock
    /// document of the chosen kind (23 to 26) with its partner and lines. The window has no storage
    /// choice: the goods are those of the office's storage (its first one, GetStorages{iOffice}).
    /// On success m_iComputer and m_iSequence name the stored document.
    /// </summary>
    public bool UpdateDocument()
    {
        try
        {
            // CHECKS
            if (m_pCompany.m_pValue == null)
            {
                // Checks run in a fixed order and stop at the first failure, which is shown and
                // focused; nothing is sent until all pass.
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
                m_pCompany.Focus();
                return false;
            }
            if (m_pOffice.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
                m_pOffice.Focus();
                return false;
            }
            ValueType iType = GetReverseType();
            if (iType == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "TYPENOTSELECTED", "Vrsta reverza ni izbrana."), CDebug.Error);
                m_pReverseAcceptance.Focus();
                return false;
            }
            if (m_iPartner == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "PARTNERNOTSELECTED", "Partner ni izbran."), CDebug.Error);
                m_pPartnerSearch.Focus();
                return false;
            }
            if (m_pDataGrid.Rows.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "NOITEMS", "Ni artiklov."), CDebug.Error);
                m_pItemSearch.Focus();
                return false;
            }
            // Storages are looked up only after the field checks; the first Storage returned for
            // the office is used, and an office without one stops the write.
            System.Collections.ArrayList aStorages = Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue);
            if (aStorages.Count == 0)
            {
                CDebug.Show(CTranslator.Translate("WndAddReverse" + "_" + "NOSTORAGE", "Poslovalnica nima skladišča."), CDebug.Error);
                m_pOffice.Focus();
                return false;
            }

            // SET XML DOCUMENT
            bool bAdd = m_iComputer == null || m_iSequence == null;
            // bAdd is true unless both m_iComputer and m_iSequence are set; a successful F12 fills
            // them from the reply, so a later F12 in the same opening sends UpdateDocument for
            // that document.
            CCommunicationDocument pDocument = new CCommunicationDocument();
            System.Xml.XmlElement pStored = pDocument.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
            pDocument["Packet"].AppendChild(pStored);
            if (!bAdd)
            {
                // Only an update carries iComputer and iSequence; an add gets them back in the
                // reply.
                pStored.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
                pStored.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
            }
            pStored.SetAttribute("iType", CXml.ObjToXml(iType));
            pStored.SetAttribute("iStatus", CXml.ObjToXml(3));
            pStored.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pStored.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
            // The storage attribute is copied as the raw string from the GetStorages reply, with
            // no conversion through XmlToObj and ObjToXml.
            pStored.SetAttribute("iStorage", ((System.Xml.XmlElement)aStorages[0]).GetAttribute("iStorage"));
            // iYear follows the chosen date, not the clock, so a date picked in a previous year
            // stores that year.
            pStored.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
            pStored.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
            pStored.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
            pStored.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            pStored.SetAttribute("bBooked", CXml.ObjToXml(false));

            // PARTNER
            System.Xml.XmlElement pPartner = pDocument.CreateElement("Partner");
            pPartner.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
            // The partner element repeats what the window shows: the box text as title and the two
            // label texts as id and address, the address already joined with its city.
            pPartner.SetAttribute("sTitle", CXml.ObjToXml(m_pPartnerSearch.m_pValue));
            pPartner.SetAttribute("sId", CXml.ObjToXml(((Label)m_pLayout["pPartner[Id]"].Label).Text));
            pPartner.SetAttribute("sAddress", CXml.ObjToXml(((Label)m_pLayout["pPartner[Address]"].Label).Text));
            pStored.AppendChild(pPartner);

            // LINES
            decimal iAmount = 0;
            // Lines are written in grid order and their amounts summed into the document's
            // iAmount; lines of 2.5 and 1.25 give 3.75, and a cell that is not a decimal adds 0.
            foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
            {
                System.Xml.XmlElement pItem = pDocument.CreateElement("Item");
                pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
                pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
                pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
                pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
                pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
                pStored.AppendChild(pItem);
                iAmount += pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0;
            }
            pStored.SetAttribute("iAmount", CXml.ObjToXml(iAmount));

            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has reported a refused write already; the window stays open.
            if (pResult == null || pResult["Packet"]["Document"] == null)
            {
                return false;
            }
            // True is returned only once the reply names the stored document; OnKeyDown closes the
            // window on true.
            m_iComputer = CXml.XmlToObj(typeof(int), pResult["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
            m_iSequence = CXml.XmlToObj(typeof(int), pResult["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
            return true;
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
        // Reached only after an exception, so a failed write never closes the window.
        return false;
    }

    /* EVENTS */

    // ON SHOWN
    public void OnShown(object sender, EventArgs e)
    {
        try
        {
            // A window without a partner starts in the partner search; with one, as after loading
            // a stored reverse, it starts in the item search.
            if(m_iPartner == null)
            {
                m_pPartnerSearch.Focus();
            }
            else
            {
                m_pItemSearch.Focus();
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    // ON LOAD
    public void OnLoad(object sender, EventArgs e)
    {
        try
        {
            // RESET - the one window serves every opening
            m_pDataGrid.Rows.Clear();
            // Each value is cleared with events off, so the reset does not run OnValueChanged for
            // the company, office or search boxes while the window is half reset.
            m_pCompany.m_bEventsDisabled = true;
            m_pCompany.m_pValue = null;
            m_pCompany.m_bEventsDisabled = false;
            m_pOffice.m_bEventsDisabled = true;
            m_pOffice.m_pValue = null;
            m_pOffice.m_bEventsDisabled = false;
            // All four kind buttons are unchecked so GetReverseType returns null until the user or
            // a loaded document picks one.
            m_pReverseAcceptance.Checked = false;
            m_pReverseGiveBack.Checked = false;
            m_pReverseGive.Checked = false;
            m_pReverseGetBack.Checked = false;
            m_iPartner = null;
            m_iItem = null;
            m_iDocumentItem = null;
            m_pItemSearch.m_bEventsDisabled = true;
            m_pItemSearch.m_pValue = null;
            m_pItemSearch.m_bEventsDisabled = false;
            // m_iComputer and m_iSequence are not reset: their value at load time decides below
            // whether a stored reverse is read.
            m_pAmount.m_pValue = null;
            m_pNotice.m_pValue = null;
            m_pCreated.Value = DateTime.Now;

            // FILL LISTS
            InitializeCompanies();
            // Offices are filled right after companies; with no company chosen yet the office list
            // stays empty.
            InitializeOffices();

            // LOAD DOCUMENT
            if (m_iComputer != null && m_iSequence != null)
            {
                // Loading comes after the reset and list fill, so the stored company and office
                // find their lists ready.
                InitializeDocument();
            }

            // PARTNER (clears the item and sets the screen)
            InitializePartner();
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    // ON KEY DOWN
    public void OnKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Keys not listed here pass through untouched; each handled key sets e.Handled.
            switch (e.KeyCode)
            {
                // SEARCH - Return in a search box opens its selector
                case Keys.Return:
                    // Return opens a selector only when focus is in one of the two search boxes;
                    // anywhere else it is left unhandled.
                    if (ActiveControl == m_pItemSearch)
                    {
                        SelectItem();
                        e.Handled = true;
                    }
                    else if (ActiveControl == m_pPartnerSearch)
                    {
                        SelectPartner();
                        e.Handled = true;
                    }
                    break;
                // EDIT ITEM
                case Keys.F2:
                    UpdateItem();
                    e.Handled = true;
                    break;
                // FINISH ITEM
                case Keys.F3:
                    FinishItem();
                    e.Handled = true;
                    break;
                // ERASE ITEM
                case Keys.F4:
                    DeleteItem();
                    e.Handled = true;
                    break;
                // CLOSE REVERSE
                case Keys.F12:
                    // The window gets OK only after a successful write; a refused F12 leaves it
                    // open with everything entered.
                    if (UpdateDocument())
                    {
                        DialogResult = DialogResult.OK;
                    }
                    e.Handled = true;
                    break;
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    // ON VALUE CHANGED
    public void OnValueChanged(object sender, EventArgs e)
    {
        try
        {
            // COMPANY - its offices
            if (sender == m_pCompany)
            {
                // A company change refills the offices before the screen is recomputed, so
                // InitializeScreen sees the new list.
                InitializeOffices();
                InitializeScreen();
            }
            // OFFICE - the partner may be chosen
            if (sender == m_pOffice)
            {
                // Choosing an office enables the partner search while the grid is still empty.
                InitializeScreen();
            }
            // ITEM SEARCH - a changed text no longer names the chosen item
            if (sender == m_pItemSearch && m_iItem != null)
            {
                // Dropping the item and the line number keeps F3 from storing a title that no
                // longer matches the item; the next Return picks anew and a line taken with F2
                // becomes a new line.
                m_iItem = null;
                m_iDocumentItem = null;
                InitializeItem();
            }
            // PARTNER SEARCH - a changed text no longer names the chosen partner
            if (sender == m_pPartnerSearch && m_iPartner != null)
            {
                // Dropping the partner clears its labels, and InitializeScreen then disables the
                // item search until a partner is chosen again.
                m_iPartner = null;
                ((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
                ((Label)m_pLayout["pPartner[Address]"].Label).Text = "";
                InitializeScreen();
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }

    // ON DOUBLE CLICK
    public void OnDoubleClick(object sender, EventArgs e)
    {
        try
        {
            // a double-click on a line edits it, as F2 does
            if (sender == m_pDataGrid)
            {
                UpdateItem();
            }
        }
        catch (Exception Exc)
        {
            // var
            String Debug = Exc.Message + "(" + Exc.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

            // debug
            CDebug.Debug(Debug);
            CDebug.Write(Debug);
            CDebug.SendMail("Debug report", Debug);
            CDebug.Show(Debug, CDebug.Error);
        }
    }
}
