using System;
using System.Collections;
using System.Windows.Forms;

internal partial class CWndAddShift : CWindow
{
	/// <summary>
	/// Header of a transfer document. The ValueType fields hold boxed numbers or dates, so null
	/// stands for a value not yet set.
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
	/// One line of a transfer document. m_iAmount is boxed like the header fields, so null means no
	/// quantity entered.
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
	/// m_iComputer and m_iSequence together name a document; DeleteDocument needs both. Both start
	/// as null, meaning no document yet.
	/// </summary>
	public     ValueType			m_iSequence;
	public     CPanel				m_pLayout;
	public     ValueType			m_iDocumentItem;
	public     ValueType			m_iItem;
	public     CComboBox			m_pCompany;
	public     CComboBox			m_pOffice;
	public	   CComboBox			m_pStorage;
	public     CComboBox			m_pTargetCompany;
	public     CComboBox			m_pTargetOffice;
	public     CComboBox			m_pTargetStorage;
	public     CTextBox				m_pExternalStorage;
	public     CTextBox				m_pItemSearch;
	public     CTextBox				m_pValue;
	public     CTextBox				m_pAmount;
	/// <summary>
	/// The grid keeps the same key per row in its hidden iComputer, iSequence and iDocumentItem
	/// columns.
	/// </summary>
	public CDataGridView	m_pDataGrid;
	public FlowLayoutPanel m_pTargetType;
	public CRadioButton		m_pInternal;
	public CRadioButton		m_pExternal;
	public CButton				m_pInitializeItemsFromStock;
	public CCheckBox			m_pAllItems;
	public CDateTimePicker	m_pCreated;
	public ContextMenuStrip	m_pMenu;

	public Hashtable		m_pRegistryItems;

    public CWndAddShift ( )
        : base( ) 

    {
		// Decides whether the finally block releases the window. It is false only if an exception
		// escapes the catch block itself.
		bool	bOk = false;
		string	sException;

		try
		{
			// CATCH UNEXPECTED EXCEPTIONS
	
			// INITIALIZE
			
			// DEFAULT SERVICE
			if(m_pInstance != null)
			{
				// A second construction returns here with bOk set, so it is not disposed. It gets
				// no layout, no handlers and no controls. Only the first object is built in full,
				// and Instance always hands back that one.
				bOk = true;

				return;
			}

			// SET INSTANCE
			m_pInstance = this;

			// SET PROPERTIES
			this.Size   = new System.Drawing.Size(770, 590);
			this.Text   = CTranslator.Translate("WndAddShift_4BBF1E41", "Premik med skladišči");
			// Handlers are attached only on the first instance, because later constructions return
			// before this point.
			this.Load  += new EventHandler(OnLoad);
			this.Shown += new EventHandler(OnShown);
			this.KeyDown += new KeyEventHandler(OnKeyDown);

			// INITIALIZE MEMBER VARIABLES
			m_iComputer					= null;
			m_iSequence					= null;
			m_iDocumentItem				= null;

			// INITIALIZE LAYOUT
            m_pLayout                   = new CPanel();
            // Each id in this markup is looked up by name below (m_pLayout["..."]) and in
            // OnCheckedChanged, so renaming one means renaming its lookups. Fixed heights are 110
            // + 90 + 36 + 30 = 266 px. Of the 590 px window, the rest (less borders and padding)
            // goes to the grid. The item row cells add up to 55+180+55+80+55+50+55+50+55+70 = 705
            // px of the 770 px width.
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
            // The layout must be in Controls before its cells are filled; every later step reads
            // cells from it.
            this.Controls.Add(m_pLayout);

			// INITIALIZE SHORTCUTS
			CPanel pShortcutsPanel = new CPanel();
			// The right cell is a fixed 200 px for the close button. The left cell takes the
			// remaining width.
			pShortcutsPanel.Initialize("<table bgcolor='#808080'><tr height='*'><td width='*' id='pShortcutsLeft'></td><td width='200px' id='pShortcutsRight'></td></tr></table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsPanel);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsPanel["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
			// Right to left keeps the F12 button against the right edge.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsPanel["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// INITIALIZE LAYOUT
			AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddShift_4BBF211E", "popravi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddShift_4BBF2120", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddShift_4BBF2123", "briši art."));
			// F12 goes to the right panel. The left panel therefore reads F2, F3, F4, F5, even
			// though F5 is added after F12.
			CButton pCloseDocument = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddShift_4BBF2125", "zapri premik"));
			// Only the close button is marked selectable here.
			pCloseDocument.m_bSelectable = true;
			AddShortcutButton(pShortcutsLeft, Keys.F5, CTranslator.Translate("WndAddShift_4BBF213E", "išči art."));

			// INITIALIZE CONTEXT MENU
			m_pMenu					= new ContextMenuStrip();
            CToolStripMenuItem    pImportCsv     = new CToolStripMenuItem();
            pImportCsv.Name         = "ImportCsv";
            pImportCsv.Text         = CTranslator.Translate("WndAddShift_4CC9560D", "Uvoz iz CSV");
            pImportCsv.Submit      += new MenuEventHandler(OnSubmit);
            // ImportCsv, DisplayBarcodes and the load button all share OnSubmit, so the handler
            // sees all three senders.
            m_pMenu.Items.Add(pImportCsv);
            
            CToolStripMenuItem    pDisplay     = new CToolStripMenuItem();
            pDisplay.Name         = "Display";
            pDisplay.Text         = CTranslator.Translate("WndAddShift_4E4CEBE8", "Prikazuj");
            // Display has no Submit handler; it only holds the DisplayBarcodes submenu.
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
			// This button shares OnSubmit with the context menu items.
			m_pInitializeItemsFromStock.Submit += OnSubmit;
			m_pLayout["pInitializeItemsFromStock"].Controls.Add(m_pInitializeItemsFromStock);

            m_pCreated					= new CDateTimePicker();
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			m_pCompany				= new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// All three source combos, the target combos, the external text and the item search
			// share OnValueChanged, so the handler has to tell its senders apart.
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
			// Together with its hidden row in the markup, this leaves only target office and
			// storage for the user to pick. The target company can change only through code.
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
			// Multiline with a vertical scroll bar, since the external target is free text, not a
			// lookup.
			m_pExternalStorage.Multiline = true;
			m_pExternalStorage.ValueChanged += OnValueChanged;
			m_pLayout["pExternalStorage"].Controls.Add(m_pExternalStorage);

			m_pTargetType = new FlowLayoutPanel();
			m_pTargetType.Dock = DockStyle.Fill;
			m_pLayout["pTargetType"].Controls.Add(m_pTargetType);
			
			// The two radio buttons share m_pTargetType as their container, so checking one clears
			// the other. Neither is checked here, so both target sections stay hidden until the
			// user picks one.
			m_pInternal						= new CRadioButton();
			m_pInternal.AutoSize			= true;
			m_pInternal.Text				= CTranslator.Translate("WndAddShift_4F7B75AF", "Interni premik"); 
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

			m_pValue							= new CTextBox(typeof(decimal));
			// The retail price is shown only; N2 gives two decimals, while the quantity below uses
			// four.
			m_pValue.Enabled					= false;
			m_pValue.m_sFormat                  = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);

			m_pAmount							= new CTextBox(typeof(decimal));
			// Four decimals, matching the iAmount grid column, so a value typed here and one shown
			// in the grid have the same precision.
			m_pAmount.m_sFormat                  = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount);

			m_pDataGrid						= new CDataGridView();
			m_pDataGrid.Dock				= DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid as a whole must be editable so iAmount can be edited. Every other visible
			// column turns editing off on its own.
			m_pDataGrid.ReadOnly = false;
			m_pDataGrid.DoubleClick				   += new EventHandler(OnDoubleClick);
			m_pDataGrid.CellValueChanged		   += OnCellValueChanged;
			m_pDataGrid.CurrentCellChanged		   += OnCurrentCellChanged;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn	pDataGridViewColumn;

            // The four key columns are hidden Int32 values. Their names are the column keys used
            // for lookups such as Columns["iStock"].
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

			// Despite the i prefix, iStock and iAmount hold decimals shown to four places.
			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iStock", CTranslator.Translate("WndAddShift_4EB9689A", "Zaloga"), typeof(decimal), "N4");
		    pDataGridViewColumn.Width	        = 80;
			pDataGridViewColumn.ReadOnly = true;
			pDataGridViewColumn.m_bSortable		= true;
			m_pDataGrid.Columns.Add(pDataGridViewColumn);

			pDataGridViewColumn					= new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddShift_4BBF268A", "Količina"), typeof(decimal), "N4");
		    pDataGridViewColumn.Width	        = 80;
			// iAmount is the only column the user can edit in the grid.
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
            // Errors are written to debug output and the log, mailed and shown, then swallowed.
            // Every handler in this class follows the same pattern.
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
				// Runs only when an exception escapes the catch block above. Any other failure
				// leaves a partly built window in place, and m_pInstance may already point to it.
				base.Dispose(true);
			}
		}
    }

	/// <summary>
	/// Creates the window on first use and returns the same object after that.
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
					// The window is built here only when m_pInstance is null.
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

			// Can be null if the base constructor throws before m_pInstance is assigned. Callers
			// get null and no exception.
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
	/// Static, so a document can be deleted without a window open. It sends one DeleteDocument
	/// element carrying both keys.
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
            // The element must be appended before its attributes are set, because the next two
            // lines reach it through the indexer by name.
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

    public void OnCheckedChanged(Object pSender, EventArgs pEventArgs)
    {
		string							sException;

        // CATCH UNEXPECTED EXCEPTIONS
		try
		{
			// INTERNAL OR EXTERNAL TRANSFER SELECTED (INITIALIZE HEADER (STORAGE COMBOS, ...) .. TRANSFER INTERNAL OR EXTERNAL)
			if(pSender == m_pInternal || pSender == m_pExternal)
			{
                // If neither button is checked, both containers keep their current visibility, but
                // InitializeScreen still runs.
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
        	// CurrentRow is null while the grid has no current cell, for example when it is empty.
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

    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try 
            {
                // base.Dispose sits in finally, so the window is released even if this call
                // throws.
                kz();
            }
            finally 
            {
                base.Dispose(true);
            }
        }
        else
        {
            // On the finalizer path only base.Dispose(false) runs; kz is skipped.
            base.Dispose(false);
        }
    }   
}
