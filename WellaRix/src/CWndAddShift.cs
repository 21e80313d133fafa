/*
 * Runs the window for one stock transfer out of a source storage, either into another storage of
 * the same company or to a storage typed as text, and stores it through CManager.Send. One window
 * is kept in m_pInstance; the caller sets m_iComputer and m_iSequence and shows it, and OnLoad
 * resets it and, for an existing transfer, reads it in. Lines reach the grid through item search
 * (F5) and finish (F3), line editing (F2), loading the storage's stock or a CSV import, all ending
 * in AddLine. m_iItem and m_iDocumentItem carry the chosen item and the edited line between these
 * steps, InitializeScreen relocks fields after each change, and F12 stores everything in one
 * request.
 */
using System;
using System.Collections;
using System.Windows.Forms;

internal partial class CWndAddShift : CWindow
{
	/// <summary>
	/// Header values of a transfer; the numbers are held as ValueType references, which can be
	/// null.
	/// </summary>
	public class THeader
	{
		public  ValueType	m_iOffice;
		//
		public  ValueType	m_pCreated;
		//
		public  ValueType	m_iStorage;
		public  ValueType	m_iTargetStorage;
		public  string		m_sNotice;
	}

	/// <summary>
	/// One line of a transfer (item, cipher, quantity), its numbers held as ValueType references
	/// that can be null.
	/// </summary>
	public class TItem
	{
		public  ValueType	m_iItem;
		//
		public  string		m_sCipher;
		//
		public  ValueType	m_iAmount;
	}

	// DECLARE
	public     static CWndAddShift	m_pInstance;
	//
	public	   ValueType			m_iComputer;
	/// <summary>
	/// Together with m_iComputer, identifies the transfer shown; both null means a new one, which
	/// OnLoad, InitializeScreen and Save test, and Save fills both from the reply to an
	/// AddDocument.
	/// </summary>
	public     ValueType			m_iSequence;
	/// <summary>
	/// Built from the table markup in the constructor; every control is placed in, and later found
	/// by, the id of its cell, e.g. m_pLayout["pStorage"], so renaming an id in the markup breaks
	/// these lookups.
	/// </summary>
	public     CPanel				m_pLayout;
	/// <summary>
	/// Line number (grid column iDocumentItem) of the line taken for editing by EditItem;
	/// FinishItem then overwrites that line's quantity instead of adding one. Null means the next
	/// F3 adds a line or merges into one.
	/// </summary>
	public     ValueType			m_iDocumentItem;
	/// <summary>
	/// Item id chosen by FindItem or EditItem and shown by InitializeItem; null means no item,
	/// which keeps the quantity box disabled and makes FinishItem refuse.
	/// </summary>
	public     ValueType			m_iItem;
	/// <summary>
	/// Source company; a change reloads the source offices and, through InitializeTargetOffices,
	/// the target side as well.
	/// </summary>
	public     CComboBox			m_pCompany;
	public     CComboBox			m_pOffice;
	/// <summary>
	/// Source storage; it filters stock in GetStock and InitializeItemsFromStock and is locked once
	/// the grid holds a line.
	/// </summary>
	public	   CComboBox			m_pStorage;
	/// <summary>
	/// Always given the source company by InitializeTargetOffices; it is disabled in the
	/// constructor and its row is hidden in the markup.
	/// </summary>
	public     CComboBox			m_pTargetCompany;
	public     CComboBox			m_pTargetOffice;
	public     CComboBox			m_pTargetStorage;
	/// <summary>
	/// Free text naming an external target; used only when m_pExternal is checked, and Save refuses
	/// it when blank.
	/// </summary>
	public     CTextBox				m_pExternalStorage;
	/// <summary>
	/// Holds typed search text or, after a choice, the item title; typing in it drops the chosen
	/// item in OnValueChanged, so every write by the code turns its events off first.
	/// </summary>
	public     CTextBox				m_pItemSearch;
	/// <summary>
	/// Retail price of the chosen item (item attribute iValue), shown only.
	/// </summary>
	public     CTextBox				m_pValue;
	/// <summary>
	/// Quantity for the chosen item, read by FinishItem, which accepts only a decimal above zero.
	/// </summary>
	public     CTextBox				m_pAmount;
	/// <summary>
	/// Lines of the transfer; the column order fixed in the constructor is the order in which
	/// Rows.Add receives its values.
	/// </summary>
	public CDataGridView	m_pDataGrid;
	/// <summary>
	/// Holds the two radio buttons side by side in the pTargetType cell.
	/// </summary>
	public FlowLayoutPanel m_pTargetType;
	/// <summary>
	/// Internal target: shows the target office and storage lists and makes Save write
	/// iTargetCompany, iTargetOffice and iTargetStorage.
	/// </summary>
	public CRadioButton		m_pInternal;
	/// <summary>
	/// External target: shows the free-text box and makes Save write sExternalStorage instead.
	/// </summary>
	public CRadioButton		m_pExternal;
	/// <summary>
	/// Starts InitializeItemsFromStock through OnSubmit; enabled only when a full source is chosen.
	/// </summary>
	public CButton				m_pInitializeItemsFromStock;
	/// <summary>
	/// When checked, loading from stock also lists items with no positive stock, at quantity 0.
	/// </summary>
	public CCheckBox			m_pAllItems;
	/// <summary>
	/// Transfer date; OnLoad sets it to now, an existing transfer overwrites it, and Save sends
	/// both the date and its year.
	/// </summary>
	public CDateTimePicker	m_pCreated;
	/// <summary>
	/// Context menu with the CSV import and the barcode column toggle; OnSubmit finds its entries
	/// by Name.
	/// </summary>
	public ContextMenuStrip	m_pMenu;

	/// <summary>
	/// Cache from item id (boxed int) to the item's XML row, filled by GetItem and
	/// InitializeItemsFromStock and recreated by OnLoad, so each load of the window asks the server
	/// afresh.
	/// </summary>
	public Hashtable		m_pRegistryItems;

    /// <summary>
    /// Builds the layout, controls, shortcuts, menu and grid and registers the window in
    /// m_pInstance; errors are reported here rather than passed to the caller.
    /// </summary>
    public CWndAddShift ( )
        : base( ) 

    {
		// Read by the finally block: the base window is disposed only when bOk is still false on
		// the way out.
		bool	bOk = false;
		string	sException;

		try
		{
			// CATCH UNEXPECTED EXCEPTIONS
	
			// INITIALIZE
			
			// DEFAULT SERVICE
			if(m_pInstance != null)
			{
				// When a window already exists, this instance gets no layout or handlers; Instance
				// is the way to reach the built window.
				bOk = true;

				return;
			}

			// SET INSTANCE
			m_pInstance = this;

			// SET PROPERTIES
			this.Size   = new System.Drawing.Size(770, 590);
			this.Text   = CTranslator.Translate("WndAddShift_4BBF1E41", "Premik med skladišči");
			// Load resets the window (OnLoad), Shown sets the first focus, and KeyDown carries the
			// F-key shortcuts.
			this.Load  += new EventHandler(OnLoad);
			this.Shown += new EventHandler(OnShown);
			this.KeyDown += new KeyEventHandler(OnKeyDown);

			// INITIALIZE MEMBER VARIABLES
			m_iComputer					= null;
			// Both null mark a new transfer until a caller sets them before the window is shown.
			m_iSequence					= null;
			m_iDocumentItem				= null;

			// INITIALIZE LAYOUT
            m_pLayout                   = new CPanel();
            // Cell ids in this markup are the names used below to place controls; the two target
            // containers start hidden (display: none) until a radio button is checked, and the
            // target company row stays hidden.
            m_pLayout.Initialize (
				"<table>" +
                    "<tr height='*'>" +
                        "<td width='*' style='padding: 2px'>" +
                            // TABLE FOR DOCUMENT HEADER AND ITEM
                            "<table cellpadding='2px' cellspacing='2px'>" +
                                // TABLE FOR DOCUMENT HEADER AND ITEM
                                "<tr height='110px'>" +
                                    // TABLE FOR DOCUMENT HEADER
                                    "<td width='50%' style='border: 1px solid #808080' bgcolor='#FCD1C0'>" +
                                        // TABLE FOR DOCUMENT HEADER
                                        "<table>" +
                                            "<tr height='22px'>" +
                                                "<td width='*' style='font-weight: bold'>Izvorno skladišče</td>" +
                                            "</tr>" +
                                            "<tr height='22px'>" +
                                                "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_COMPANY", "Podjetje")) + "</td>" +
                                                "<td id='pCompany' style='width: 200px'></td>" +
                                            "</tr>" +
                                            "<tr height='22px'>" +
                                                "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_OFFICE", "Poslovalnica")) + "</td>" +
                                                "<td id='pOffice' style='width: 200px'></td>" +
                                            "</tr>" +
                                            "<tr height='22px'>" +
                                                "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_STORAGE", "Skladišče")) + "</td>" +
                                                "<td id='pStorage' style='width: 200px'></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                    // TABLE FOR DOCUMENT HEADER
                                    "<td width='50%' style='border: 1px solid #808080' bgcolor='#FCD1C0'>" +
                                        // TABLE FOR DOCUMENT HEADER
                                        "<table>" +
                                            "<tr height='30px' style='border-bottom: 1px solid #808080;'>" +
                                                "<td width='100px'>" + CXml.Escape(CTranslator.Translate("WndAddShift_DATE", "Datum")) + "</td>" +
                                                "<td width='140px' id='pCreated'></td>" +
                                            "</tr>" +
                                            "<tr height='22px'>" +
                                                // HEADER COLSPAN 2
                                                "<td width='100px' style='font-weight: bold'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4BD0CE30", "Ciljno skladišče")) + "</td>" +
                                                "<td width='*' id='pTargetType'></td>" +
                                            "</tr>" +
                                            // EXTERNAL DESTINATION
                                            "<tr height='*' style='display: none' id='pExternalStorageContainer'>" +
                                                "<td width='*' id='pExternalStorage'></td>" +
                                            "</tr>" +
                                            // INTERNAL DESTINATION
                                            "<tr height='*' style='display: none' id='pInternalStorageContainer'>" +
                                                "<td width='*'>" +
                                                    "<table>" +
                                                        "<tr height='22px' style='display: none'>" +
                                                            "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_COMPANY", "Podjetje")) + "</td>" +
                                                            "<td id='pTargetCompany' style='width: 200px'></td>" +
                                                        "</tr>" +
                                                        "<tr height='22px'>" +
                                                            "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_OFFICE", "Poslovalnica")) + "</td>" +
                                                            "<td id='pTargetOffice' style='width: 200px'></td>" +
                                                        "</tr>" +
                                                        "<tr height='22px'>" +
                                                            "<td width='100px' style='font-size: 11px; padding-right: 20px;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_STORAGE", "Skladišče")) + "</td>" +
                                                            "<td id='pTargetStorage' style='width: 200px'></td>" +
                                                        "</tr>" +
                                                    "</table>" +
                                                "</td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                // ROW
                                "<tr height='90px'>" +
                                    // TABLE FOR ITEM INSERTION
                                    "<td width='*' style='border: 1px solid #808080' bgcolor='#c4e2d4'>" +
                                        // TABLE FOR ITEM INSERTION
                                        "<table cellspacing='0px'>" +
                                            // FIRST ROW IN TABLE FOR ITEM INSERTION
                                            "<tr height='*'>" +
                                                // COLUMN OF FIRST ROW FOR ITEM INSERTION
                                                "<td width='*'>" +
                                                    // TABLE FOR ITEM INSERTION
                                                    "<table cellpadding='0' cellspacing='3px'>" +
                                                        // FIRST ROW IN TABLE FOR ITEM INSERTION
                                                        "<tr height='*'>" +
                                                            "<td width='55px' style='padding-right: 5px; font-weight: bold;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4F7B16BC", "Artikel")) + "</td>" +
                                                            "<td width='180px' id='pItem[Search]'></td>" +
                                                            "<td width='55px' style='padding-left: 5px; padding-right: 5px; font-weight: bold;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_CIPHER", "Šifra")) + "</td>" +
                                                            "<td width='80px' id='pItem[Cipher]'></td>" +
                                                            "<td width='55px' style='padding-left: 5px; padding-right: 5px; font-weight: bold;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_UNIT", "Enota")) + "</td>" +
                                                            "<td width='50px' id='pItem[Unit]'></td>" +
                                                            "<td width='55px' style='padding-left: 5px; padding-right: 5px; font-weight: bold;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4BD0CE45", "Izstop. DDV")) + "</td>" +
                                                            "<td width='50px' id='pItem[OutputTax]'></td>" +
                                                            "<td width='55px' style='padding-left: 5px; padding-right: 5px; font-weight: bold;'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4BD0CE48", "Zaloga")) + "</td>" +
                                                            "<td width='70px' id='pItem[Stock]'></td>" +
                                                        "</tr>" +
                                                    "</table>" +
                                                "</td>" +
				                            "</tr>" +
                                            // ROW IN TABLE FOR ITEM INSERTION
                                            "<tr height='50px'>" +
                                                // COLUMN IN ROW FOR ITEM INSERTION
                                                "<td width='*'>" +
                                                    // TABLE FOR ITEM INSERTION
                                                    "<table>" +
                                                        // ROW IN TABLE FOR ITEM INSERTION
                                                        "<tr height='20px'>" +
                                                            // COLUMN IN ROW FOR ITEM INSERTION
                                                            "<td width='70px'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4BD0CE52", "MP cena")) + "</td>" +
                                                            "<td width='85px' id='pValue'></td>" +
                                                        "</tr>" +
                                                        // ROW IN TABLE FOR ITEM INSERTION
                                                        "<tr height='20px'>" +
                                                            "<td width='70px'>" + CXml.Escape(CTranslator.Translate("WndAddShift_4BD0CE54", "Količina")) + "</td>" +
                                                            "<td width='85px' id='pAmount'></td>" +
                                                        "</tr>" +
                                                    "</table>" +
                                                "</td>" +
				                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height='36px'>" +
                                    "<td width='300px' style='border: 1px solid #808080' bgcolor='#c4e2d4'>" +
                                    // TABLE FOR RESET BUTTONS
                                    "<table cellpadding='0px' cellspacing='1px'>" +
                                        // FIRST ROW IN TABLE FOR RESET BUTTONS
                                        "<tr height='30px'>" +
                                            // FIRST COLUMN IN FIRST ROW IN TABLE FOR RESET BUTTONS
                                            "<td id='pInitializeItemsFromStock' style='width: 120px;'></td>" +
                                            // FIRST COLUMN IN FIRST ROW IN TABLE FOR RESET BUTTONS
                                            "<td id='pAllItems' width='*'></td>" +
											"</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height='*'>" +
                                    // COLUMN FOR DOCUMENT ITEM GRID
                                    "<td width='*' id='pDataGrid' style='border: 1px solid #808080'></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height='30px' id='pStatus'>" +
                        "<td width='*' bgcolor='#808080' style='padding: 2px'>" +
                            "<table bgcolor='#808080'>" +
                                "<tr height='*'>" +
                                    "<td width='*' style='padding-left: 5px; padding-right: 5px; font-size: 15px;' id='pShortcuts'></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>" 
            );
            this.Controls.Add(m_pLayout);

			// INITIALIZE SHORTCUTS
			CPanel pShortcutsPanel = new CPanel();
			// Status bar: the left cell holds the line shortcuts, the right cell holds the save
			// shortcut, flowing from the right edge.
			pShortcutsPanel.Initialize("<table bgcolor='#808080'><tr height='*'><td width='*' id='pShortcutsLeft'></td><td width='200px' id='pShortcutsRight'></td></tr></table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsPanel);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsPanel["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsPanel["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// INITIALIZE LAYOUT
			AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddShift_4BBF211E", "popravi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddShift_4BBF2120", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddShift_4BBF2123", "briši art."));
			// F12 saves the transfer (Save through OnKeyDown); its button is the only shortcut
			// marked selectable.
			CButton pCloseDocument = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddShift_4BBF2125", "zapri premik"));
			pCloseDocument.m_bSelectable = true;
			AddShortcutButton(pShortcutsLeft, Keys.F5, CTranslator.Translate("WndAddShift_4BBF213E", "išči art."));

			// INITIALIZE CONTEXT MENU
			m_pMenu					= new ContextMenuStrip();
            // OnSubmit looks the menu entries up by Name and compares them by reference, so the
            // names ImportCsv, Display and DisplayBarcodes must stay in step with OnSubmit.
            CToolStripMenuItem    pImportCsv     = new CToolStripMenuItem();
            pImportCsv.Name         = "ImportCsv";
            pImportCsv.Text         = CTranslator.Translate("WndAddShift_4CC9560D", "Uvoz iz CSV");
            pImportCsv.Submit      += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pImportCsv);
            
            // Display only groups its submenu and has no Submit handler.
            CToolStripMenuItem    pDisplay     = new CToolStripMenuItem();
            pDisplay.Name         = "Display";
            pDisplay.Text         = CTranslator.Translate("WndAddShift_4E4CEBE8", "Prikazuj");
            m_pMenu.Items.Add(pDisplay);

            CToolStripMenuItem    pDisplayBarcodes     = new CToolStripMenuItem();
            pDisplayBarcodes.Name         = "DisplayBarcodes";
            pDisplayBarcodes.Text         = CTranslator.Translate("WndAddShift_4E4CEBF1", "Barkode");
            pDisplayBarcodes.Submit      += new MenuEventHandler(OnSubmit);
            ((CToolStripMenuItem)m_pMenu.Items["Display"]).DropDownItems.Add(pDisplayBarcodes);

            this.ContextMenuStrip     = m_pMenu;

			// INITIALIZE MEMBER COMPONENTS
			m_pAllItems					= new CCheckBox();
            m_pAllItems.Text         	= CTranslator.Translate("WndAddShift_4EBA5CCB", "Prikazuj artikle brez zaloge");
			m_pLayout["pAllItems"].Controls.Add(m_pAllItems);

            m_pInitializeItemsFromStock = new CButton();
			m_pInitializeItemsFromStock.Text = CTranslator.Translate("WndAddShift_4BBF1DE9", "Naloži artikle");
			m_pInitializeItemsFromStock.Submit += OnSubmit;
			m_pLayout["pInitializeItemsFromStock"].Controls.Add(m_pInitializeItemsFromStock);

            m_pCreated					= new CDateTimePicker();
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			m_pCompany				= new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// Each combo reports to OnValueChanged, which refills the lists below it; code that
			// sets values in bulk turns m_bEventsDisabled on first.
			m_pCompany.ValueChanged += OnValueChanged;

			m_pOffice				= new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += OnValueChanged;

			m_pStorage				= new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += OnValueChanged;

			m_pTargetCompany		= new CComboBox();
			m_pLayout["pTargetCompany"].Controls.Add(m_pTargetCompany);
			m_pTargetCompany.ValueChanged += OnValueChanged;
			// The user never chooses the target company; InitializeTargetOffices copies the source
			// company into it.
			m_pTargetCompany.Enabled = false;

			m_pTargetOffice			= new CComboBox();
			m_pLayout["pTargetOffice"].Controls.Add(m_pTargetOffice);
			m_pTargetOffice.ValueChanged += OnValueChanged;

			m_pTargetStorage		= new CComboBox();
			m_pLayout["pTargetStorage"].Controls.Add(m_pTargetStorage);
			m_pTargetStorage.ValueChanged += OnValueChanged;

			// INITIALIZE MEMBER COMPONENTS
			m_pExternalStorage	= new CTextBox(typeof(string));
			m_pExternalStorage.ScrollBars = ScrollBars.Vertical;
			m_pExternalStorage.Multiline = true;
			// A text change only reruns InitializeScreen through OnValueChanged.
			m_pExternalStorage.ValueChanged += OnValueChanged;
			m_pLayout["pExternalStorage"].Controls.Add(m_pExternalStorage);

			m_pTargetType = new FlowLayoutPanel();
			m_pTargetType.Dock = DockStyle.Fill;
			m_pLayout["pTargetType"].Controls.Add(m_pTargetType);
			
			m_pInternal						= new CRadioButton();
			m_pInternal.AutoSize			= true;
			m_pInternal.Text				= CTranslator.Translate("WndAddShift_4F7B75AF", "Interni premik"); 
			// Both radio buttons report to OnCheckedChanged, which picks the visible target
			// container.
			m_pInternal.CheckedChanged	   += new EventHandler(OnCheckedChanged);
			m_pTargetType.Controls.Add(m_pInternal);

			m_pExternal						= new CRadioButton();
			m_pExternal.AutoSize			= true;
			m_pExternal.Text				= CTranslator.Translate("WndAddShift_4F7B75B8", "Poljubno zunanje skladišče");
			m_pExternal.CheckedChanged	   += new EventHandler(OnCheckedChanged);
			m_pTargetType.Controls.Add(m_pExternal);

			m_pItemSearch						= new CTextBox(typeof(String));
			m_pItemSearch.m_bSelectAll          = true;
			m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
			m_pItemSearch.ValueChanged		   += OnValueChanged;

			// Decimal box shown as N2; disabled because it only shows the item's retail price.
			m_pValue							= new CTextBox(typeof(decimal));
			m_pValue.Enabled					= false;
			m_pValue.m_sFormat                  = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);

			// Quantity box in N4 format, matching the grid's iStock and iAmount columns.
			m_pAmount							= new CTextBox(typeof(decimal));
			m_pAmount.m_sFormat                  = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount);

			m_pDataGrid						= new CDataGridView();
			m_pDataGrid.Dock				= DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid is editable, but every visible column except iAmount is set ReadOnly below,
			// so only quantities can be typed; OnCellValueChanged checks them.
			m_pDataGrid.ReadOnly = false;
			m_pDataGrid.DoubleClick				   += new EventHandler(OnDoubleClick);
			m_pDataGrid.CellValueChanged		   += OnCellValueChanged;
			m_pDataGrid.CurrentCellChanged		   += OnCurrentCellChanged;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// Column order is part of the contract: InitializeDocument and AddLine call Rows.Add
			// with values in the order iItem, iComputer, iSequence, iDocumentItem, sCipher,
			// sBarcodes, sTitle, iStock, iAmount, so adding or moving a column means changing both
			// calls.
			CDataGridViewTextBoxColumn	pDataGridViewColumn;

            // Hidden key columns; iDocumentItem numbers the lines, and AddLine gives a new line
            // the highest number plus one.
            pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(Int32), null);
			pDataGridViewColumn.Visible			= false;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(Int32), null);
			pDataGridViewColumn.Visible			= false;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(Int32), null);
			pDataGridViewColumn.Visible			= false;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(Int32), null);
			pDataGridViewColumn.Visible			= false;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddShift_CIPHER", "Šifra"), typeof(String), null);
        	pDataGridViewColumn.m_bMarked       = true;
		    pDataGridViewColumn.Width	        = 100;
			pDataGridViewColumn.ReadOnly = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("sBarcodes", CTranslator.Translate("WndAddShift_4EB96886", "Barkoda"), typeof(String), null);
		    pDataGridViewColumn.Width	        = 120;
			pDataGridViewColumn.ReadOnly = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddShift_ITEM", "Artikel"), typeof(String), null);
		    pDataGridViewColumn.m_bFill         = true;
			pDataGridViewColumn.ReadOnly = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			// Stock of the item in the source storage when its line was made; hidden by OnShown
			// and shown after loading from stock. Lines read from an existing transfer leave it
			// empty.
			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate("WndAddShift_4EB9689A", "Zaloga"), typeof(decimal), "N4");
		    pDataGridViewColumn.Width	        = 80;
			pDataGridViewColumn.ReadOnly = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			// The only editable column; Save rejects a negative or non-numeric quantity and leaves
			// out zero.
			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddShift_4BBF268A", "Količina"), typeof(decimal), "N4");
		    pDataGridViewColumn.Width	        = 80;
			pDataGridViewColumn.ReadOnly = false;
			pDataGridViewColumn.m_bMarked       = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);			

			// INITIALIZE SUCCESS
			bOk = true;
        }
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            // Every method here reports an unexpected exception the same way, through debug
            // output, log, mail and an error dialog, and then returns normally, so the caller goes
            // on after a failed step.
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);

			// FORCE BREAK POINT
			bOk = true;
		}
		finally
		{
			// RELEASE ALLOCATED RESOURCES
			if(!bOk)
			{
				base.Dispose(true);
			}
		}
    }

	/// <summary>
	/// Returns the single window, creating it on first use; if construction throws, the error is
	/// reported and m_pInstance is returned as it stands, possibly null.
	/// </summary>
	public static CWndAddShift Instance
	{
		get
		{
			string			sException;

			try
			{
				// CREATE INSTANCE
				if(m_pInstance == null)
				{
					m_pInstance = new CWndAddShift();
				}
			}
			catch(Exception pException)
			{
				// GET EXCEPTION INFORMATION
				sException = pException.Message + "(" + pException.StackTrace + ")";

				// DIALOG ERROR MESSAGE
                sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
			}

			return m_pInstance;
		}
	}

    private void kz()
    {
        string sException;

        // CATCH UNEXPECTED EXCEPTIONS
        try
        {
        }
        catch(Exception pException)
        {
            // GET EXCEPTION INFORMATION
            sException = pException.Message + "(" + pException.StackTrace + ")";

            // DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	/// <summary>
	/// Sends one DeleteDocument request for the transfer given by iComputer and iSequence; the
	/// reply is not read, and a failure is reported and swallowed. It is static and touches no
	/// window state.
	/// </summary>
	public static void DeleteDocument(int iComputer, int iSequence)
	{
        CCommunicationDocument	pCommunicationDocument;
		string				    sException;

        // CATCH UNEXPECTED EXCEPTIONS
        try
        {
    		// INITIALIZE INPUT HEADER
            pCommunicationDocument = new CCommunicationDocument();
            pCommunicationDocument["Packet"].AppendChild(pCommunicationDocument.CreateElement("DeleteDocument"));
			pCommunicationDocument["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
			pCommunicationDocument["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));

    		// SEND COMMUNICATION DOCUMENT
	    	CManager.Send(CManager.m_pSession, pCommunicationDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
       }
        catch(Exception pException)
        {
            // GET EXCEPTION INFORMATION
            sException = pException.Message + "(" + pException.StackTrace + ")";

            // DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	/// <summary>
	/// Hides the stock column each time the window is shown, then focuses the first source list
	/// still empty, company before office before storage; with all three set, the focus stays where
	/// it is.
	/// </summary>
	public void OnShown(Object pSender, EventArgs pEventArgs)
	{
        string sException;

        // CATCH UNEXPECTED EXCEPTIONS
        try
        {
			// HIDE CURRENT STOCK
			m_pDataGrid.Columns["iStock"].Visible = false;

			// SET FOCUS
            if(m_pCompany.m_pValue == null)
            {
                m_pCompany.Focus();
            }
            else if(m_pOffice.m_pValue == null)
            {
                m_pOffice.Focus();
            }
            else if(m_pStorage.m_pValue == null)
            {
                m_pStorage.Focus();
            }
        }
        catch(Exception pException)
        {
            // GET EXCEPTION INFORMATION
            sException = pException.Message + "(" + pException.StackTrace + ")";

            // DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
	}

    /// <summary>
    /// Runs for both radio buttons, and a switch fires it twice (one unchecks, one checks); each
    /// run reads the current Checked states, so the last run decides. With neither checked, as
    /// OnLoad leaves them, visibility is not changed here.
    /// </summary>
    public void OnCheckedChanged(Object pSender, EventArgs pEventArgs)
    {
		string							sException;

        // CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// INTERNAL OR EXTERNAL TRANSFER SELECTED (INITIALIZE HEADER (STORAGE COMBOS, ...) .. TRANSFER INTERNAL OR EXTERNAL)
			if(pSender == m_pInternal || pSender == m_pExternal)
			{
                if (m_pInternal.Checked)
                {
                    m_pLayout["pInternalStorageContainer"].m_bVisible = true;
                    m_pLayout["pExternalStorageContainer"].m_bVisible = false;
                }
                else if (m_pExternal.Checked)
                {
                    m_pLayout["pInternalStorageContainer"].m_bVisible = false;
                    m_pLayout["pExternalStorageContainer"].m_bVisible = true;
                }

				// INITIALIZE SCREEN REGISTRY
				InitializeScreen();
			}
		}
        catch(Exception pException)
        {
            // GET EXCEPTION INFORMATION
            sException = pException.Message + "(" + pException.StackTrace + ")";

            // DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnCurrentCellChanged(Object pSender, EventArgs pEventArgs)
	{
        string sException;

        // CATCH UNEXPECTED EXCEPTIONS
		try
		{
        	if(m_pDataGrid.CurrentRow == null)
				return;
		}
        catch(Exception pException)
        {
            // GET EXCEPTION INFORMATION
            sException = pException.Message + "(" + pException.StackTrace + ")";

            // DIALOG ERROR MESSAGE
            sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
	}

	/// <summary>
	/// Resets the window for the transfer m_iComputer/m_iSequence (both null for a new one) and, for
	/// an existing transfer, reads its header and items.
	/// </summary>
	public void OnLoad(Object pSender, EventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// A fresh cache and cleared item state, so nothing from the previous transfer carries
			// into this one.
			m_pRegistryItems				= new Hashtable();
			m_iItem							= null;
			m_iDocumentItem					= null;
			m_pDataGrid.Rows.Clear();

			// Events are off while the search box is cleared, so OnValueChanged does not run on a
			// half-reset window.
			m_pItemSearch.m_bEventsDisabled	= true;
			m_pItemSearch.m_pValue			= null;
			m_pItemSearch.m_bEventsDisabled	= false;
			m_pValue.m_pValue				= null;
			m_pAmount.m_pValue				= null;
			m_pCreated.Value				= DateTime.Now;

			m_pExternalStorage.m_bEventsDisabled = true;
			m_pExternalStorage.m_pValue		= null;
			m_pExternalStorage.m_bEventsDisabled = false;
			// Unchecking fires OnCheckedChanged, which leaves the containers as they are when
			// neither is checked; the next two lines hide both explicitly.
			m_pInternal.Checked				= false;
			m_pExternal.Checked				= false;
			m_pLayout["pInternalStorageContainer"].m_bVisible = false;
			m_pLayout["pExternalStorageContainer"].m_bVisible = false;

			// The lists are filled with events off; the cascade of OnValueChanged is done here once.
			m_pCompany.m_bEventsDisabled		= true;
			m_pOffice.m_bEventsDisabled			= true;
			m_pStorage.m_bEventsDisabled		= true;
			m_pTargetCompany.m_bEventsDisabled	= true;
			m_pTargetOffice.m_bEventsDisabled	= true;
			m_pTargetStorage.m_bEventsDisabled	= true;

			// Both company lists get the same rows from one GetCompanies request, because the
			// target company mirrors the source.
			m_pCompany.Items.Clear();
			m_pTargetCompany.Items.Clear();
			foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				// Ids are converted to int, as in FillCombo, so Equals comparisons between ids
				// compare boxed ints.
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), pCompany.GetAttribute("sTitle")));
				m_pTargetCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), pCompany.GetAttribute("sTitle")));
			}
			// No company is preselected; the lists below are filled from it, and with null they
			// stay empty.
			m_pCompany.m_pValue = null;
			m_pTargetCompany.m_pValue = null;

			// An existing transfer sets each list itself in top-down order; a new one gets empty
			// office and storage lists because no company is chosen yet.
			if (m_iComputer != null && m_iSequence != null)
			{
				InitializeDocument();
			}
			else
			{
				InitializeOffices();
				InitializeStorages();
				InitializeTargetOffices();
				InitializeTargetStorages();
			}

			// Events come back on only after all lists hold consistent values, so the user's next
			// choice starts the normal cascade.
			m_pCompany.m_bEventsDisabled		= false;
			m_pOffice.m_bEventsDisabled			= false;
			m_pStorage.m_bEventsDisabled		= false;
			m_pTargetCompany.m_bEventsDisabled	= false;
			m_pTargetOffice.m_bEventsDisabled	= false;
			m_pTargetStorage.m_bEventsDisabled	= false;

			// Locks or unlocks fields for the state just loaded; for an existing transfer, for
			// example, company and office stay disabled.
			InitializeScreen();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The rows (sElement) a one-command request (sCommand) answers, filtered by sAttribute = pValue
	/// when given; none when the request failed (Send has reported it).
	/// </summary>
	private System.Collections.Generic.List<System.Xml.XmlElement> Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// Example: Get("GetStorages", "Storage", "iOffice", office) sends a Packet with one
		// GetStorages element carrying iOffice and returns the Storage children of the reply;
		// elements of other names are skipped.
		System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		if (sAttribute != null)
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		// The boolean arguments are passed the same way by every request in this window.
		CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		if (pReply == null)
			return aRows;
		// Only direct children of Packet are read; nested elements are not searched.
		foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
			if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
				aRows.Add((System.Xml.XmlElement)pNode);
		return aRows;
	}

	/// <summary>
	/// Fills pCombo with the rows of sCommand belonging to pParent (none when pParent is null) and
	/// keeps its value when it is still listed.
	/// </summary>
	private void FillCombo(CComboBox pCombo, string sCommand, string sElement, string sParent, object pParent)
	{
		// The previous value and events flag are kept, so the refill neither fires OnValueChanged
		// nor changes an events state the caller set, such as OnLoad's all-off block.
		object pPrevious = pCombo.m_pValue;
		bool bEventsDisabled = pCombo.m_bEventsDisabled;
		pCombo.m_bEventsDisabled = true;
		pCombo.Items.Clear();
		// The id attribute is named after the element: for Office rows it reads iOffice, for
		// Storage rows iStorage. A null parent leaves the list empty.
		if (pParent != null)
			foreach (System.Xml.XmlElement pRow in Get(sCommand, sElement, sParent, pParent))
				pCombo.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), pRow.GetAttribute("sTitle")));
		pCombo.m_pValue = pPrevious;
		pCombo.m_bEventsDisabled = bEventsDisabled;
	}

	public void InitializeOffices()
	{
		// Reads the current source company, so a caller sets the company first and calls
		// InitializeStorages after this, since storages follow the office.
		FillCombo(m_pOffice, "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
	}

	public void InitializeStorages()
	{
		// Filled from the office value FillCombo just kept or was given; called after
		// InitializeOffices whenever the company changes.
		FillCombo(m_pStorage, "GetStorages", "Storage", "iOffice", m_pOffice.m_pValue);
	}

	/// <summary>
	/// The target company is always the source company (its row is hidden); the target offices are
	/// that company's offices.
	/// </summary>
	public void InitializeTargetOffices()
	{
		// The copy is made with events off, so the m_pTargetCompany branch of OnValueChanged does
		// not refill the target offices a second time; the previous flag is restored for callers
		// that already disabled events.
		bool bEventsDisabled = m_pTargetCompany.m_bEventsDisabled;
		m_pTargetCompany.m_bEventsDisabled = true;
		m_pTargetCompany.m_pValue = m_pCompany.m_pValue;
		m_pTargetCompany.m_bEventsDisabled = bEventsDisabled;
		FillCombo(m_pTargetOffice, "GetOffices", "Office", "iCompany", m_pTargetCompany.m_pValue);
	}

	public void InitializeTargetStorages()
	{
		// Follows the target office, so it is called after the target office list is filled or its
		// value set.
		FillCombo(m_pTargetStorage, "GetStorages", "Storage", "iOffice", m_pTargetOffice.m_pValue);
	}

	/// <summary>
	/// Reads the transfer m_iComputer/m_iSequence: its header into the fields and its items into
	/// the grid. A transfer with a target storage is internal, one with an external storage text
	/// external.
	/// </summary>
	public void InitializeDocument()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// One GetDocuments request keyed by both ids; the first Document element of the reply
			// is taken as the transfer.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A missing transfer is reported and leaves the window as OnLoad reset it, with empty
			// office and storage lists.
			if (pReply == null || pReply["Packet"]["Document"] == null)
			{
				CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				return;
			}
			System.Xml.XmlElement pDocument = pReply["Packet"]["Document"];

			// Each list is filled from the value above it before its own value is set: company,
			// offices, office, storages, storage.
			m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
			InitializeOffices();
			m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
			InitializeStorages();
			m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
			// pCreated is optional; without it, the date OnLoad set stays.
			if (pDocument.GetAttribute("pCreated") != "")
				m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));

			// The target side is filled after the source company is set, because the target
			// offices are the source company's.
			InitializeTargetOffices();
			m_pTargetOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetOffice"));
			InitializeTargetStorages();
			m_pTargetStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetStorage"));
			// Internal wins when the document names a target storage; otherwise a non-empty
			// external text makes it external, and with neither, no radio button is checked and
			// Save will ask for a target type. Setting Checked runs OnCheckedChanged, which shows
			// the matching container.
			if (pDocument.GetAttribute("iTargetStorage") != "")
			{
				m_pInternal.Checked = true;
			}
			else if (pDocument.GetAttribute("sExternalStorage") != "")
			{
				// Events are off so that storing the text does not run OnValueChanged and
				// InitializeScreen in mid-load.
				m_pExternalStorage.m_bEventsDisabled = true;
				m_pExternalStorage.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sExternalStorage"));
				m_pExternalStorage.m_bEventsDisabled = false;
				m_pExternal.Checked = true;
			}

			// Each Item child becomes a grid row; its iDocumentItem is kept, so lines added later
			// are numbered above it. The stock cell stays null because the document carries none.
			foreach (System.Xml.XmlNode pNode in pDocument.ChildNodes)
			{
				System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
				if (pItem == null || pItem.Name != "Item")
					continue;
				m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")),
					m_iComputer,
					m_iSequence,
					CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
					pItem.GetAttribute("sCipher"),
					pItem.GetAttribute("sBarcodes"),
					pItem.GetAttribute("sTitle"),
					null,
					CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")));
			}
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Once the grid holds a line, the source can't change any more, so every line of a transfer
	/// leaves the same storage. Items can be searched only once the source storage is chosen, and a
	/// quantity typed only for a chosen item.
	/// </summary>
	public void InitializeScreen()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Example: a new transfer with one line gives bEmpty false, so company, office and
			// storage are all locked; an existing transfer with all its lines deleted unlocks only
			// the storage, since company and office also need both ids null.
			bool bEmpty = m_pDataGrid.Rows.Count == 0;
			m_pCompany.Enabled = bEmpty && m_iComputer == null && m_iSequence == null;
			m_pOffice.Enabled = bEmpty && m_iComputer == null && m_iSequence == null;
			m_pStorage.Enabled = bEmpty;

			// Items can be searched or loaded only with all three source lists set.
			bool bSource = m_pCompany.m_pValue != null && m_pOffice.m_pValue != null && m_pStorage.m_pValue != null;
			m_pItemSearch.Enabled = bSource;
			m_pInitializeItemsFromStock.Enabled = bSource;
			// The quantity box follows the chosen item, so clearing m_iItem anywhere disables it
			// at the next call.
			m_pAmount.Enabled = m_iItem != null;
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The item (GetItems in the session's region and registry language) by iItem or sCipher, kept
	/// in m_pRegistryItems; null when there is none.
	/// </summary>
	private System.Xml.XmlElement GetItem(string sAttribute, object pValue)
	{
		// Only id lookups use the cache; a cipher lookup always asks the server and then caches
		// the row under its id.
		if (sAttribute == "iItem" && m_pRegistryItems[pValue] != null)
			return m_pRegistryItems[pValue] as System.Xml.XmlElement;

		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
		// The session's region and registry language select the item rows; the two bEmpty flags
		// are passed true on every item request here.
		pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
		pRequest["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
		pRequest["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
		pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		pRequest["Packet"]["GetItems"].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// Only the first Item of the reply is used, so a cipher that matches several items yields
		// the first.
		if (pReply == null || pReply["Packet"]["Item"] == null)
			return null;
		System.Xml.XmlElement pItem = pReply["Packet"]["Item"];
		// The key is the boxed int id, the same type AddLine and InitializeDocument put in the
		// grid's iItem cells, so later id lookups hit it.
		m_pRegistryItems[CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"))] = pItem;
		return pItem;
	}

	/// <summary>
	/// The stock of iItem in the source storage (GetStock), 0 when there is none.
	/// </summary>
	private decimal GetStock(object iItem)
	{
		// Example: rows (storage 1, 5), (storage 1, 2.5) and (storage 2, 4) with source storage 1
		// give 7.5. Rows of other storages, rows whose iAmount does not parse as a decimal, and a
		// missing source storage all add nothing.
		decimal iStock = 0;
		foreach (System.Xml.XmlElement pStock in Get("GetStock", "Stock", "iItem", iItem))
			if (m_pStorage.m_pValue != null && m_pStorage.m_pValue.Equals(CXml.XmlToObj(typeof(int), pStock.GetAttribute("iStorage"))) && CXml.XmlToObj(typeof(decimal), pStock.GetAttribute("iAmount")) is decimal)
				iStock += (decimal)CXml.XmlToObj(typeof(decimal), pStock.GetAttribute("iAmount"));
		return iStock;
	}

	/// <summary>
	/// Shows the item m_iItem in the item fields (title in the search box, retail price). An item
	/// that does not exist is reported and forgotten.
	/// </summary>
	public void InitializeItem()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// With no item, the fields are just cleared and no request is made.
			System.Xml.XmlElement pItem = m_iItem == null ? null : GetItem("iItem", m_iItem);
			// An id that no longer exists is dropped before the fields are filled, so they end up
			// empty.
			if (m_iItem != null && pItem == null)
			{
				m_iItem = null;
				CDebug.Show(CTranslator.Translate("WndAddShift_ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
			}
			// Writing the title with events off keeps OnValueChanged from treating it as typing,
			// which would drop the item just chosen.
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = pItem == null ? null : pItem.GetAttribute("sTitle");
			m_pItemSearch.m_bEventsDisabled = false;
			m_pValue.m_pValue = pItem == null ? null : CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue"));
			// Refreshes the locks, enabling the quantity box exactly when an item is held.
			InitializeScreen();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// F5: the item is chosen in CWndItems, searched by the text of the item search box, and its
	/// quantity is typed next.
	/// </summary>
	public void FindItem()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Searching is refused while the search box is locked, that is until a full source is
			// chosen.
			if (!m_pItemSearch.Enabled)
				return;
			CWndItems pItems = CWndItems.Instance;
			// The search text is handed to the item list with that box's change events off.
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// A cancelled dialog or no selected row leaves the current choice untouched.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
				return;
			// Read as ValueType, so a cell that holds no value type yields null and InitializeItem
			// clears the fields.
			m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			// A newly chosen item is never the edited line: F3 will add it as a line or add to its
			// existing line.
			m_iDocumentItem = null;
			InitializeItem();
			// Focus goes to the quantity only when the item was found.
			if (m_iItem != null)
				m_pAmount.Focus();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Adds iAmount of the item iItem as a line, or to its line when the item is already listed.
	/// Returns the line.
	/// </summary>
	private DataGridViewRow AddLine(System.Xml.XmlElement pItem, decimal iStock, decimal iAmount)
	{
		// Lines are keyed by item, so one item never appears twice: a match adds to its quantity,
		// e.g. a line of 3 plus 2 becomes 5, and its stock cell is left as it was.
		object iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
		foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
		{
			if (iItem.Equals(pRow.Cells["iItem"].Value))
			{
				// A quantity cell that holds no decimal counts as 0.
				pRow.Cells["iAmount"].Value = (pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0) + iAmount;
				return pRow;
			}
		}
		int iNext = 1;
		foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			if (pRow.Cells["iDocumentItem"].Value is int && (int)pRow.Cells["iDocumentItem"].Value >= iNext)
				iNext = (int)pRow.Cells["iDocumentItem"].Value + 1;
		// Values follow the column order set in the constructor.
		int iIndex = m_pDataGrid.Rows.Add(iItem, m_iComputer, m_iSequence, iNext, pItem.GetAttribute("sCipher"), Barcodes(pItem), pItem.GetAttribute("sTitle"), iStock, iAmount);
		return m_pDataGrid.Rows[iIndex];
	}

	/// <summary>
	/// The barcodes of an item (its Barcode children), separated by commas.
	/// </summary>
	private static string Barcodes(System.Xml.XmlElement pItem)
	{
		// Example: Barcode children with 111 and 222 give "111, 222"; an item with none gives an
		// empty string.
		ArrayList aBarcodes = new ArrayList();
		foreach (System.Xml.XmlNode pNode in pItem.ChildNodes)
			if (pNode is System.Xml.XmlElement && pNode.Name == "Barcode")
				aBarcodes.Add(((System.Xml.XmlElement)pNode).GetAttribute("sBarcode"));
		return string.Join(", ", (string[])aBarcodes.ToArray(typeof(string)));
	}

	/// <summary>
	/// F3: the chosen item with the typed quantity becomes a line (or changes the line taken for
	/// editing with F2), and the item fields are cleared for the next one.
	/// </summary>
	public void FinishItem()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Both checks report and stop before any line changes.
			if (m_iItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				return;
			}
			// Zero, negative and non-numeric quantities are refused here; a quantity of zero
			// arises only on lines made by loading from stock.
			if (!(m_pAmount.m_pValue is decimal) || (decimal)m_pAmount.m_pValue <= 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_AMOUNTMISSING", "Količina ni vnesena."), CDebug.Error);
				m_pAmount.Focus();
				return;
			}
			decimal iAmount = (decimal)m_pAmount.m_pValue;

			DataGridViewRow pLine = null;
			// A line taken with F2 is found by its line number; with no such line, the item goes
			// through AddLine.
			if (m_iDocumentItem != null)
				foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
					if (m_iDocumentItem.Equals(pRow.Cells["iDocumentItem"].Value))
						pLine = pRow;
			if (pLine != null)
			{
				// Editing replaces the quantity while adding merges: a line of 3 edited to 2
				// becomes 2, but the same item chosen anew with 2 makes it 5.
				pLine.Cells["iAmount"].Value = iAmount;
			}
			else
			{
				// Stock is read fresh for the source storage each time a new line is made.
				pLine = AddLine(GetItem("iItem", m_iItem), GetStock(m_iItem), iAmount);
			}
			// The finished line becomes the current one, which brings it into view.
			m_pDataGrid.CurrentCell = pLine.Cells["sCipher"];

			// Clearing the choice before InitializeItem empties the item fields and disables the
			// quantity box, ready for the next search.
			m_iItem = null;
			m_iDocumentItem = null;
			m_pAmount.m_pValue = null;
			InitializeItem();
			m_pItemSearch.Focus();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// F2 or a double click: the current line goes back into the item fields; F3 stores its new
	/// quantity.
	/// </summary>
	public void EditItem()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// With no current line there is nothing to edit.
			if (m_pDataGrid.CurrentRow == null)
				return;
			// Both the item and the line number are taken, so FinishItem replaces this line's
			// quantity instead of merging.
			m_iItem = m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			m_iDocumentItem = m_pDataGrid.CurrentRow.Cells["iDocumentItem"].Value as ValueType;
			// InitializeItem fills the fields and enables the quantity box; the line's quantity is
			// put in afterwards.
			InitializeItem();
			m_pAmount.m_pValue = m_pDataGrid.CurrentRow.Cells["iAmount"].Value;
			m_pAmount.Focus();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// "Naloži artikle": every item with stock in the source storage (with "Prikazuj artikle brez
	/// zaloge" also the others) becomes a line whose quantity is its whole stock.
	/// </summary>
	public void InitializeItemsFromStock()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Stock is read for the source storage, so loading needs it chosen.
			if (m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_STORAGEMISSING", "Skladišče ni izbrano."), CDebug.Error);
				return;
			}
			// Sums stock per item id over every GetStock row of the source storage; e.g. rows for
			// item 7 of 4 and 1 give 5. Rows whose iAmount is not a decimal are skipped.
			Hashtable pStock = new Hashtable();
			foreach (System.Xml.XmlElement pRow in Get("GetStock", "Stock", "iStorage", m_pStorage.m_pValue))
				if (CXml.XmlToObj(typeof(decimal), pRow.GetAttribute("iAmount")) is decimal)
					pStock[CXml.XmlToObj(typeof(int), pRow.GetAttribute("iItem"))] = (pStock[CXml.XmlToObj(typeof(int), pRow.GetAttribute("iItem"))] is decimal ? (decimal)pStock[CXml.XmlToObj(typeof(int), pRow.GetAttribute("iItem"))] : 0) + (decimal)CXml.XmlToObj(typeof(decimal), pRow.GetAttribute("iAmount"));

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
			pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
			pRequest["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
			pRequest["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
			pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
			pRequest["Packet"]["GetItems"].SetAttribute("bService", CXml.ObjToXml(false));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A refused request leaves the grid as it was.
			if (pReply == null)
				return;
			foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
				if (pItem == null || pItem.Name != "Item")
					continue;
				object iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
				// Every item seen is cached, so Save's GetItem calls for these lines need no
				// request.
				m_pRegistryItems[iItem] = pItem;
				decimal iStock = pStock[iItem] is decimal ? (decimal)pStock[iItem] : 0;
				// Without the checkbox only items with positive stock are listed; with it, an item
				// with no stock row is listed at quantity 0, and Save leaves it out again unless
				// its quantity is changed.
				if (iStock <= 0 && !m_pAllItems.Checked)
					continue;
				// Items already listed keep their line and quantity, so loading twice adds
				// nothing.
				bool bListed = false;
				foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
					if (iItem.Equals(pRow.Cells["iItem"].Value))
						bListed = true;
				// The quantity is the whole stock; a negative stock, which can be listed with the
				// checkbox, gets quantity 0 while the stock cell shows the negative figure.
				if (!bListed)
					AddLine(pItem, iStock, iStock > 0 ? iStock : 0);
			}
			// The stock column is shown now that the lines carry stock figures.
			m_pDataGrid.Columns["iStock"].Visible = true;
			InitializeScreen();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// "Uvoz iz CSV": lines of item cipher and quantity (CWndImport); a cipher with no item is
	/// listed among the import errors.
	/// </summary>
	public void ImportCsv()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// The source storage is needed for the stock figures of the imported lines.
			if (m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_STORAGEMISSING", "Skladišče ni izbrano."), CDebug.Error);
				return;
			}
			// CWndImport is shared, so its columns and errors are reset before each import.
			CWndImport.Instance.m_aColumns.Clear();
			CWndImport.Instance.m_aErrors.Clear();
			// The CSV columns are cipher and quantity, read back as sCipher and iAmount from each
			// result row.
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("sCipher", CTranslator.Translate("WndAddShift_CIPHER", "Šifra"), typeof(string)));
			CWndImport.Instance.m_aColumns.Add(new CWndImport.TColumn("iAmount", CTranslator.Translate("WndAddShift_4BBF268A", "Količina"), typeof(decimal)));
			if (CWndImport.Instance.ShowDialog() != DialogResult.OK)
				return;

			// Each valid row goes through AddLine, so repeated ciphers merge: two rows of one
			// cipher with 2 and 3 give one line of 5, added to any line of that item already
			// there.
			foreach (Hashtable pRow in CWndImport.Instance.m_aResult)
			{
				string sCipher = pRow["sCipher"] as string;
				// Ciphers are trimmed before the lookup; a blank cipher is treated as an unknown
				// item.
				System.Xml.XmlElement pItem = (sCipher == null || sCipher.Trim().Equals("")) ? null : GetItem("sCipher", sCipher.Trim());
				if (pItem == null)
				{
					CWndImport.Instance.Error(pRow, CTranslator.Translate("WndAddShift_ITEMNOTEXISTS", "Artikel ne obstaja."));
					continue;
				}
				// The quantity must be a decimal above zero; a failing row is reported and skipped
				// while the other rows still import.
				if (!(pRow["iAmount"] is decimal) || (decimal)pRow["iAmount"] <= 0)
				{
					CWndImport.Instance.Error(pRow, CTranslator.Translate("WndAddShift_AMOUNTMISSING", "Količina ni vnesena."));
					continue;
				}
				AddLine(pItem, GetStock(CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"))), (decimal)pRow["iAmount"]);
			}
			// All collected errors are shown together after the import, one per line; the good
			// rows stay in the grid.
			if (CWndImport.Instance.m_aErrors.Count > 0)
				CDebug.Show(string.Join("\n", CWndImport.Instance.m_aErrors.ToArray()), CDebug.Error);
			InitializeScreen();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// F12 "zapri premik": checks the source, the target and the lines and stores the transfer
	/// (AddDocument, or UpdateDocument for an existing one) as a finished document of type 10 with
	/// its lines as Item children; the window closes with OK.
	/// </summary>
	public void Save()
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Checks run in order and stop at the first failure with its message: source company,
			// office, storage, target type, then the target itself.
			if (m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_COMPANYMISSING", "Podjetje ni izbrano."), CDebug.Error);
				return;
			}
			if (m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_OFFICEMISSING", "Poslovalnica ni izbrana."), CDebug.Error);
				return;
			}
			if (m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_STORAGEMISSING", "Skladišče ni izbrano."), CDebug.Error);
				return;
			}
			if (!m_pInternal.Checked && !m_pExternal.Checked)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_TARGETTYPEMISSING", "Vrsta ciljnega skladišča ni izbrana."), CDebug.Error);
				return;
			}
			if (m_pInternal.Checked)
			{
				if (m_pTargetOffice.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddShift_TARGETOFFICEMISSING", "Ciljna poslovalnica ni izbrana."), CDebug.Error);
					return;
				}
				if (m_pTargetStorage.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddShift_TARGETSTORAGEMISSING", "Ciljno skladišče ni izbrano."), CDebug.Error);
					return;
				}
				// Ids are compared with Equals, so this check needs both storages as the same
				// boxed type; FillCombo makes both int.
				if (m_pTargetStorage.m_pValue.Equals(m_pStorage.m_pValue))
				{
					CDebug.Show(CTranslator.Translate("WndAddShift_SAMESTORAGE", "Izvorno in ciljno skladišče sta enaka."), CDebug.Error);
					return;
				}
			}
			else if (m_pExternalStorage.m_pValue == null || (m_pExternalStorage.m_pValue as string).Trim().Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_EXTERNALSTORAGEMISSING", "Zunanje skladišče ni vneseno."), CDebug.Error);
				return;
			}

			// A document counts as existing only when both ids are set; otherwise it is added
			// under this computer's number and no iSequence is sent.
			bool bAdd = m_iComputer == null || m_iSequence == null;
			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			pRequest["Packet"].AppendChild(pDocument);
			pDocument.SetAttribute("iComputer", CXml.ObjToXml(bAdd ? CManager.Computer : m_iComputer));
			if (!bAdd)
				pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			pDocument.SetAttribute("iType", CXml.ObjToXml(10));
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			// Only the chosen kind of target is written; the other target fields are not sent even
			// if filled.
			if (m_pInternal.Checked)
			{
				pDocument.SetAttribute("iTargetCompany", CXml.ObjToXml(m_pTargetCompany.m_pValue));
				pDocument.SetAttribute("iTargetOffice", CXml.ObjToXml(m_pTargetOffice.m_pValue));
				pDocument.SetAttribute("iTargetStorage", CXml.ObjToXml(m_pTargetStorage.m_pValue));
			}
			else
			{
				pDocument.SetAttribute("sExternalStorage", CXml.ObjToXml((m_pExternalStorage.m_pValue as string).Trim()));
			}
			// The year comes from the chosen date, not from the current one.
			pDocument.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
			pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));

			// Lines with no quantity (loaded from stock without any) move nothing and are left out.
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				// A bad quantity stops the save, makes that cell current and reports it, so the
				// user lands on the line to fix.
				if (!(pRow.Cells["iAmount"].Value is decimal) || (decimal)pRow.Cells["iAmount"].Value < 0)
				{
					m_pDataGrid.CurrentCell = pRow.Cells["iAmount"];
					CDebug.Show(CTranslator.Translate("WndAddShift_AMOUNTWRONG", "Količina ni pravilna."), CDebug.Error);
					return;
				}
				if ((decimal)pRow.Cells["iAmount"].Value == 0)
					continue;
				// Unit and retail price come from the item row, cached or fetched; an item that
				// cannot be read gets empty values.
				System.Xml.XmlElement pXmlItem = GetItem("iItem", pRow.Cells["iItem"].Value);
				System.Xml.XmlElement pItem = pRequest.CreateElement("Item");
				pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
				pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
				pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
				pItem.SetAttribute("sBarcodes", CXml.ObjToXml(pRow.Cells["sBarcodes"].Value));
				pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
				pItem.SetAttribute("sUnit", pXmlItem == null ? "" : pXmlItem.GetAttribute("sUnit"));
				pItem.SetAttribute("iValue", pXmlItem == null ? "" : pXmlItem.GetAttribute("iValue"));
				pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
				pDocument.AppendChild(pItem);
			}
			// No Item child means the grid was empty or every line had quantity 0.
			if (pDocument["Item"] == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddShift_NOITEMS", "Premik nima artiklov."), CDebug.Error);
				return;
			}

			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported a refused request; the window stays open with the entry.
			if (pReply == null)
				return;
			// The ids from the reply turn a new transfer into an existing one, so m_iComputer and
			// m_iSequence can be read after OK.
			if (pReply["Packet"]["Document"] != null)
			{
				m_iComputer = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
				m_iSequence = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
			}
			// Setting DialogResult closes the window when it is shown modally.
			DialogResult = DialogResult.OK;
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// F2 edit line, F3 finish line, F4 delete line, F5 find item, F12 save, Escape cancel.
	/// </summary>
	public void OnKeyDown(Object pSender, KeyEventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Keys other than these pass through unchanged.
			switch (pEventArgs.KeyCode)
			{
				case Keys.F2:
					EditItem();
					pEventArgs.Handled = true;
					break;
				case Keys.F3:
					FinishItem();
					pEventArgs.Handled = true;
					break;
				case Keys.F4:
					if (m_pDataGrid.CurrentRow != null)
					{
						// Removing the line also drops the chosen item and the edited line, so a
						// pending F3 cannot target it, and the InitializeScreen inside
						// InitializeItem unlocks the source once the grid is empty.
						m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
						m_iItem = null;
						m_iDocumentItem = null;
						InitializeItem();
					}
					pEventArgs.Handled = true;
					break;
				case Keys.F5:
					FindItem();
					pEventArgs.Handled = true;
					break;
				case Keys.F12:
					Save();
					pEventArgs.Handled = true;
					break;
				case Keys.Escape:
					// Cancel closes a modal window without saving.
					DialogResult = DialogResult.Cancel;
					pEventArgs.Handled = true;
					break;
			}
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The source company reloads the source offices and the target offices (same company), the
	/// source office the source storages, the target office the target storages. Typing in the item
	/// search drops the chosen item.
	/// </summary>
	public void OnValueChanged(Object pSender, EventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// The checks are separate ifs on one sender. For the source company: source offices,
			// then storages, then target offices (copied company) and target storages, in that
			// order because each list is filled from the value above it.
			if (pSender == m_pCompany)
			{
				InitializeOffices();
				InitializeStorages();
				InitializeTargetOffices();
				InitializeTargetStorages();
			}
			if (pSender == m_pOffice)
			{
				InitializeStorages();
			}
			if (pSender == m_pTargetCompany)
			{
				// A direct refill rather than InitializeTargetOffices, which would copy the source
				// company back.
				FillCombo(m_pTargetOffice, "GetOffices", "Office", "iCompany", m_pTargetCompany.m_pValue);
				InitializeTargetStorages();
			}
			if (pSender == m_pTargetOffice)
			{
				InitializeTargetStorages();
			}
			// A change of the search box while an item is held can only come from typing, since
			// the code's own writes turn its events off; the item, edited line and price are
			// dropped.
			if (pSender == m_pItemSearch && m_iItem != null)
			{
				m_iItem = null;
				m_iDocumentItem = null;
				m_pValue.m_pValue = null;
			}
			// Every sender, the external storage text included, ends with a refresh of the locks.
			InitializeScreen();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// A quantity edited in the grid must be a number of at least zero.
	/// </summary>
	public void OnCellValueChanged(Object pSender, DataGridViewCellEventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Header cells (row -1) and other columns are ignored.
			if (pEventArgs.RowIndex < 0 || pEventArgs.ColumnIndex != m_pDataGrid.Columns["iAmount"].Index)
				return;
			object iAmount = m_pDataGrid.Rows[pEventArgs.RowIndex].Cells["iAmount"].Value;
			// The value is only reported, not reverted; Save refuses the transfer until the cell
			// is fixed.
			if (!(iAmount is decimal) || (decimal)iAmount < 0)
				CDebug.Show(CTranslator.Translate("WndAddShift_AMOUNTWRONG", "Količina ni pravilna."), CDebug.Error);
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnDoubleClick(Object pSender, EventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Only a double click on the grid edits the current line.
			if (pSender == m_pDataGrid)
				EditItem();
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The load button, "Uvoz iz CSV" and "Prikazuj / Barkode" (shows or hides the barcode column);
	/// every sender then reaches base.OnSubmit.
	/// </summary>
	public override void OnSubmit(Object pSender, EventArgs pEventArgs)
	{
		string sException;

		// CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// Senders are told apart by reference; the menu entries are looked up by the names set
			// in the constructor.
			if (pSender == m_pInitializeItemsFromStock)
				InitializeItemsFromStock();
			if (pSender == m_pMenu.Items["ImportCsv"])
				ImportCsv();
			CToolStripMenuItem pDisplayBarcodes = (m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems["DisplayBarcodes"] as CToolStripMenuItem;
			if (pSender == pDisplayBarcodes)
			{
				// Toggles the barcode column and keeps the menu check mark equal to its
				// visibility.
				m_pDataGrid.Columns["sBarcodes"].Visible = !m_pDataGrid.Columns["sBarcodes"].Visible;
				pDisplayBarcodes.Checked = m_pDataGrid.Columns["sBarcodes"].Visible;
			}

			// Passed on for every sender, whether handled above or not.
			base.OnSubmit(pSender, pEventArgs);
		}
		catch(Exception pException)
		{
			// GET EXCEPTION INFORMATION
			sException = pException.Message + "(" + pException.StackTrace + ")";

			// DIALOG ERROR MESSAGE
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

    /// <summary>
    /// Managed disposal calls kz and then always disposes the base, even if kz throws; finalizer
    /// disposal only disposes the base.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try 
            {
                kz();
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
