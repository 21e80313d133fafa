/*
 * Builds the single production-order page, with filters for company, office, storage and a date
 * range beside a read-only grid of documents loaded from the server. It also adds a context menu,
 * toolbar buttons and F1/F2/F12 shortcuts. InitializePage fills the cascading filter boxes with
 * their events off, then loads the grid once and applies the column visibility options. After
 * that, each filter change refills the boxes that depend on it and reloads the grid. Requests are
 * CCommunicationDocument packets sent through CManager.Send, and each Document element in the
 * response becomes one grid row. Add, Update and Book reload the grid and then find the affected
 * document again by its iComputer/iSequence pair.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Proizvodnja
/// </summary>
partial class CPagePackets : CPage
{

	//
	// Instanca razreda
	//

	public static CPagePackets m_pInstance;

	//
	// Spremenljivke
	//

    public CPanel m_pLayout;

	/// <summary>
	/// The constructor creates the columns by position, and InitializeDataGrid adds each row as 20
	/// values in that same order, so adding, removing or moving a column means changing both places
	/// together.
	/// </summary>
	public CDataGridView m_pDataGrid;

    public CComboBox m_pCompany;
	/// <summary>
	/// Company titles from the last InitializeCompanies, keyed by the int id that FillComboBox
	/// parses, not by the attribute string; InitializeDataGrid builds its own string-keyed tables
	/// instead.
	/// </summary>
	public Hashtable m_pCompanies;

    public CComboBox m_pOffice;
	/// <summary>
	/// Office titles keyed the same way, refilled on every company change through
	/// InitializeOffices.
	/// </summary>
	public Hashtable m_pOffices;

    /// <summary>
    /// Its list depends on the chosen office, and the titles FillComboBox returns for it are not
    /// kept.
    /// </summary>
    public CComboBox m_pStorage;

    /// <summary>
    /// The pair bounds the pFromDate/pToDate of the document query; the constructor starts them at
    /// the whole current month.
    /// </summary>
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;

	//
	// Konstanta, ki predstavlja vrsto datuma, iskanega po DB
	//

		public const int DateTypeNow = 1;
		public const int DateTypeDocument = 2;

    /// <summary>
	/// Kontekstni meni
	/// </summary>
    public ContextMenuStrip m_pMenu;

	//
	// Konstruktor / Destruktor
	//

    public CPagePackets( ) : base( )
	{
		// Only the first construction builds the page; any later new CPagePackets returns at once
		// with its controls left null, so the page is to be reached through Instance.
		if( m_pInstance != null )
		{
			return;
		}

		// Registered before the try, so a page whose build fails part way still stays the object
		// that Instance returns.
		m_pInstance = this;

		try
		{
			//
			// Nastavi izgled strani
			//

			this.BackColor = Color.White;
			this.Text = CTranslator.Translate( "PagePackets_4BBF1D75", "Proizvodnja" );
			// The handler hangs on the window manager rather than on this control, so it also
			// receives keys while other pages are shown; OnKeyDown filters them by the selected
			// page.
			CWndManager.Instance.KeyDown += new KeyEventHandler( OnKeyDown );

			//
			// Ustvari glavno postavitev
			//

			m_pLayout = new CPanel( );
            // The markup places the filters (a 240px column, labels beside 140px cells) left of
            // the grid cell. Each id is the name used later with m_pLayout[...] to attach a
            // control, so renaming an id means renaming both places. Labels pass through
            // CXml.Escape because translated text is embedded in the markup.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"240px\">" +
                            "<table cellpadding=\"0\" cellspacing=\"0\">" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape( CTranslator.Translate( "PagePackets_COMPANY", "Podjetje" ) ) + "</td>" + 
                                    "<td width=\"140px\" id=\"pCompany\"></td>" + 
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape( CTranslator.Translate( "PagePackets_OFFICE", "Poslovalnica" ) ) + "</td>" + 
                                    "<td width=\"140px\" id=\"pOffice\"></td>" + 
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape( CTranslator.Translate( "PagePackets_STORAGE", "Skladišče" ) ) + "</td>" + 
                                    "<td width=\"140px\" id=\"pStorage\"></td>" + 
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape( CTranslator.Translate( "PagePackets_DATEFROM", "Datum od" ) ) + "</td>" +
                                    "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\">" + CXml.Escape( CTranslator.Translate( "PagePackets_DATETO", "Datum do" ) ) + "</td>" +
                                    "<td width=\"140px\" id=\"pToDate\"></td>" +
                                "</tr>" +
                                "<tr height=\"10px\">" +
                                    "<td width=\"*\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\" id=\"pDataGrid\" valign=\"top\">" +
                        "</td>" +
                    "</tr>" +
                "</table>"
            );
			Controls.Add( m_pLayout );
						

			//
			// Menu
			//

			m_pMenu = new ContextMenuStrip( );



				// Both create items route their Submit to OnSubmit, which acts only on toolbar
				// senders and passes any other sender on to base.OnSubmit.
				CToolStripMenuItem pMenuItem_CreatePackingList = new CToolStripMenuItem( );
				pMenuItem_CreatePackingList.Name = "CreatePackingList";
				pMenuItem_CreatePackingList.Text = CTranslator.Translate( "PagePackets_54C0F6AB", "Kreiraj dobavnico" );
				pMenuItem_CreatePackingList.Submit += new MenuEventHandler( OnSubmit );
				m_pMenu.Items.Add( pMenuItem_CreatePackingList );

				CToolStripMenuItem pMenuItem_CreatePacket = new CToolStripMenuItem( );
				pMenuItem_CreatePacket.Name = "CreatePacket";
				pMenuItem_CreatePacket.Text = CTranslator.Translate( "PagePackets_55DED7E2", "Kreiraj proizvodni nalog" );
				pMenuItem_CreatePacket.Submit += new MenuEventHandler( OnSubmit );
				m_pMenu.Items.Add( pMenuItem_CreatePacket );



				// The "-" text makes the strip create a separator; it gets a Name like the other
				// items so it can be found by key.
				ToolStripItem pMenuItem_Empty_1 = m_pMenu.Items.Add( "-" );
				pMenuItem_Empty_1.Name = "EmptySpace1";



				// This item has no Submit handler and only holds the column switches; they are
				// attached by looking it up by Name, so it must be in the strip before them.
				CToolStripMenuItem pMenuItem_Display = new CToolStripMenuItem( );
				pMenuItem_Display.Name = "Display";
				pMenuItem_Display.Text = CTranslator.Translate( "PagePackets_55D46018", "Prikazuj" );
				m_pMenu.Items.Add( pMenuItem_Display );

				CToolStripMenuItem pMenuItem_DisplayNotice = new CToolStripMenuItem( );
				pMenuItem_DisplayNotice.Name = "DisplayNotice";
				pMenuItem_DisplayNotice.Text = CTranslator.Translate( "PagePackets_55DEC9ED", "Opombe" );
				// Each sub item's Name with a leading "b" is the option attribute InitializeScreen
				// reads through Display, for example DisplayNotice and bDisplayNotice, so a
				// renamed item needs the matching change there.
				pMenuItem_DisplayNotice.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayNotice );

				CToolStripMenuItem pMenuItem_DisplayStorage = new CToolStripMenuItem( );
				pMenuItem_DisplayStorage.Name = "DisplayStorage";
				pMenuItem_DisplayStorage.Text = CTranslator.Translate( "PagePackets_55DECF46", "Skladišče" );
				pMenuItem_DisplayStorage.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayStorage );

				CToolStripMenuItem pMenuItem_DisplayTargetOffice = new CToolStripMenuItem( );
				pMenuItem_DisplayTargetOffice.Name = "DisplayTargetOffice";
				pMenuItem_DisplayTargetOffice.Text = CTranslator.Translate( "PagePackets_55DECB62", "Ciljna poslovalnica" );
				pMenuItem_DisplayTargetOffice.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayTargetOffice );

				CToolStripMenuItem pMenuItem_DisplayTargetStorage = new CToolStripMenuItem( );
				pMenuItem_DisplayTargetStorage.Name = "DisplayTargetStorage";
				pMenuItem_DisplayTargetStorage.Text = CTranslator.Translate( "PagePackets_55DECB72", "Ciljno skladišče" );
				pMenuItem_DisplayTargetStorage.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayTargetStorage );



				CToolStripMenuItem pMenuItem_DisplaySourceDocumentDocument = new CToolStripMenuItem( );
				pMenuItem_DisplaySourceDocumentDocument.Name = "DisplaySourceDocumentDocument";
				pMenuItem_DisplaySourceDocumentDocument.Text = CTranslator.Translate( "PagePackets_55D46C7D", "Številka izvornega dokumenta" );
				pMenuItem_DisplaySourceDocumentDocument.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplaySourceDocumentDocument );

				CToolStripMenuItem pMenuItem_DisplaySourceDocumentCompany = new CToolStripMenuItem( );
				pMenuItem_DisplaySourceDocumentCompany.Name = "DisplaySourceDocumentCompany";
				pMenuItem_DisplaySourceDocumentCompany.Text = CTranslator.Translate( "PagePackets_55D4601A", "Podjetje izvornega dokumenta" );
				pMenuItem_DisplaySourceDocumentCompany.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplaySourceDocumentCompany );

				CToolStripMenuItem pMenuItem_DisplaySourceDocumentOffice = new CToolStripMenuItem( );
				pMenuItem_DisplaySourceDocumentOffice.Name = "DisplaySourceDocumentOffice";
				pMenuItem_DisplaySourceDocumentOffice.Text = CTranslator.Translate( "PagePackets_55D46060", "Poslovalnica izvornega dokumenta" );
				pMenuItem_DisplaySourceDocumentOffice.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplaySourceDocumentOffice );

				CToolStripMenuItem pMenuItem_DisplayTargetPackingListDocument = new CToolStripMenuItem( );
				pMenuItem_DisplayTargetPackingListDocument.Name = "DisplayTargetPackingListDocument";
				pMenuItem_DisplayTargetPackingListDocument.Text = CTranslator.Translate( "PagePackets_55D5B8ED", "Dobavnica iz proizvodnega naloga" );
				pMenuItem_DisplayTargetPackingListDocument.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayTargetPackingListDocument );

				CToolStripMenuItem pMenuItem_DisplayTargetPacketDocument = new CToolStripMenuItem( );
				pMenuItem_DisplayTargetPacketDocument.Name = "DisplayTargetPacketDocument";
				pMenuItem_DisplayTargetPacketDocument.Text = CTranslator.Translate( "PagePackets_55E44543", "Proizvodni nalog iz proizvodnega naloga" );
				pMenuItem_DisplayTargetPacketDocument.Submit += new MenuEventHandler( OnSubmit );
				( m_pMenu.Items[ "Display" ] as CToolStripMenuItem ).DropDownItems.Add( pMenuItem_DisplayTargetPacketDocument );



			ContextMenuStrip = m_pMenu;


			//
			// Polaga s podatki
			//

			m_pDataGrid = new CDataGridView( );
			// Rows come only from InitializeDataGrid, which clears and refills them. MultiSelect
			// lets several rows be selected, yet Update, Book and PrintDocument act on CurrentRow
			// alone.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.DoubleClick += new EventHandler( OnDoubleClick );
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.MultiSelect = true;
			m_pLayout[ "pDataGrid" ].Controls.Add( m_pDataGrid );

			// The first three columns are hidden: iComputer and iSequence together identify a
			// document for SelectDocument, Update, Book and PrintDocument, and pXmlDocument keeps
			// the row's response element.
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iComputer", "iComputer", typeof( int ), null ) );
			m_pDataGrid.Columns[ 0 ].Visible = false;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iSequence", "iSequence", typeof( int ), null ) );
			m_pDataGrid.Columns[ 1 ].Visible = false;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "pXmlDocument", "pXmlDocument", typeof( object ), null ) );
			m_pDataGrid.Columns[ 2 ].Visible = false;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "sDocument", CTranslator.Translate( "PagePackets_4BBF253B", "Nalog" ), typeof( string ), null ) );
			( m_pDataGrid.Columns[ 3 ] as CDataGridViewTextBoxColumn ).m_bMarked = true;
			m_pDataGrid.Columns[ 3 ].Width = 100;
			// The date column takes the format dd.MM.yyyy, so the time part is not shown; iTotal
			// below takes N2.
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "pCreated", CTranslator.Translate( "PagePackets_DATE", "Datum" ), typeof( DateTime ), "dd.MM.yyyy" ) );
			m_pDataGrid.Columns[ 4 ].Width = 75;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iCompany", CTranslator.Translate( "PagePackets_4E0497BE", "Podjetje" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 5 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iOffice", CTranslator.Translate( "PagePackets_4E0497C1", "Poslovalnica" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 6 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iStorage", CTranslator.Translate( "PagePackets_55DECF5D", "Skladišče" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 7 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iTargetOffice", CTranslator.Translate( "PagePackets_55DECD98", "Ciljna poslovalnica" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 8 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iTargetStorage", CTranslator.Translate( "PagePackets_55DECDA8", "Ciljno skladišče" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 9 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iTotal", CTranslator.Translate( "PagePackets_4BBF2540", "Znesek" ), typeof( decimal ), "N2" ) );
			m_pDataGrid.Columns[ 10 ].Width = 90;
			// Checkbox columns receive booleans from InitializeDataGrid; bBooked is the cell
			// Update and Book test before acting.
			m_pDataGrid.Columns.Add( new CDataGridViewCheckBoxColumn( "bBooked", CTranslator.Translate( "PagePackets_4BBF27CC", "Knjiž." ) ) );
			m_pDataGrid.Columns[ 11 ].Width = 70;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "sSourceDocumentDocument", CTranslator.Translate( "PagePackets_55D46D47", "Izvorni dokument" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 12 ].Width = 100;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iSourceDocumentCompany", CTranslator.Translate( "PagePackets_55D461CD", "Podjetje izvornega dokumenta" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 13 ].Width = 120;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "iSourceDocumentOffice", CTranslator.Translate( "PagePackets_55D461CF", "Poslovalnica izvornega dokumenta" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 14 ].Width = 120;
			// bTargetPackingList and bTargetPacket are derived from whether the matching
			// document-number attribute is non-empty, and each shares one visibility option with
			// its number column.
			m_pDataGrid.Columns.Add( new CDataGridViewCheckBoxColumn( "bTargetPackingList", CTranslator.Translate( "PagePackets_55D5BF19", "Dobavnica iz proizvodnega naloga" ) ) );
			m_pDataGrid.Columns[ 15 ].Width = 100;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "sTargetPackingListDocument", CTranslator.Translate( "PagePackets_55D5B95B", "Št. dobavnice" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 16 ].Width = 100;
			m_pDataGrid.Columns.Add( new CDataGridViewCheckBoxColumn( "bTargetPacket", CTranslator.Translate( "PagePackets_55E44558", "Proizvodni nalog iz proizvodnega naloga" ) ) );
			m_pDataGrid.Columns[ 17 ].Width = 100;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "sTargetPacketDocument", CTranslator.Translate( "PagePackets_55E44565", "Št. proizvodnega naloga" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 18 ].Width = 100;
			m_pDataGrid.Columns.Add( new CDataGridViewTextBoxColumn( "sNotice", CTranslator.Translate( "PagePackets_55DEB7C8", "Opombe" ), typeof( string ), null ) );
			m_pDataGrid.Columns[ 19 ].Width = 160;

			//
			// Filtri
			//

			m_pCompany = new CComboBox( );
			// Each filter is placed in its layout cell, then wired to OnValueChanged.
			m_pLayout[ "pCompany" ].Controls.Add( m_pCompany );
			m_pCompany.ValueChanged += new EventHandler( OnValueChanged );

			m_pOffice = new CComboBox( );
			m_pLayout[ "pOffice" ].Controls.Add( m_pOffice );
			m_pOffice.ValueChanged += new EventHandler( OnValueChanged );

			m_pStorage = new CComboBox( );
			m_pLayout[ "pStorage" ].Controls.Add( m_pStorage );
			m_pStorage.ValueChanged += new EventHandler( OnValueChanged );

			m_pFromDate = new CDateTimePicker( );
			m_pLayout[ "pFromDate" ].Controls.Add( m_pFromDate );
			// Starts at midnight on day 1 of the current month.
			m_pFromDate.Value = new DateTime( DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0 );
			// Wired after Value is set, so the initial date does not reach OnValueChanged during
			// construction.
			m_pFromDate.ValueChanged += new EventHandler( OnValueChanged );

			m_pToDate = new CDateTimePicker( );
			m_pLayout[ "pToDate" ].Controls.Add( m_pToDate );
			// DaysInMonth gives the last day, so the range ends at 23:59:59 on it: day 30 in a
			// 30-day month, day 29 in a leap-year February.
			m_pToDate.Value = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth( DateTime.Now.Year, DateTime.Now.Month ), 23, 59, 59 );;
			m_pToDate.ValueChanged += new EventHandler( OnValueChanged );

			//
			// Nakazal?ke
			//

			CPanel pStatisticsContainer = new CPanel( );
			// A grey one-cell table whose pShortcuts cell holds a FlowLayoutPanel with the
			// shortcut buttons; the panel goes to m_pShortcutsContainer rather than into this
			// page's Controls.
			pStatisticsContainer.Initialize
			(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcuts\"></td>" +
					"</tr>" +
				"</table>"
			);
			m_pShortcutsContainer = pStatisticsContainer;

			FlowLayoutPanel pStatistics = new FlowLayoutPanel( );
			pStatistics.Dock = DockStyle.Fill;
			pStatisticsContainer[ "pShortcuts" ].Controls.Add( pStatistics );

			// The three buttons label the keys OnKeyDown handles: F1 Add, F2 Update, F12 Book.
			CWndManager.Instance.AddShortcutButton( pStatistics, Keys.F1, CTranslator.Translate( "PagePackets_ADDLOWER", "dodaj" ) );
			CWndManager.Instance.AddShortcutButton( pStatistics, Keys.F2, CTranslator.Translate( "PagePackets_UPDATELOWER", "popravi" ) );
			CWndManager.Instance.AddShortcutButton( pStatistics, Keys.F12, CTranslator.Translate( "PagePackets_BOOKLOWER", "knjiži" ) );
		}
		catch( Exception e )
		{
			// Reporting pattern used by most methods here: the exception's message and stack are
			// joined with the current call stack, then passed to CDebug to debug, write, mail and
			// show as an error. The exception is not rethrown, so a failure here leaves the rest
			// of the page unbuilt while construction still completes.
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}    
	}

	/// <summary>
	/// Run by Dispose(true) before the base class disposes.
	/// </summary>
	private void Destruct( ) 
	{
		try
		{
			
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}  
	}


	//
	// Metode
	//

    public static CPagePackets Instance
    {
		// Creates the page on first use; because the constructor registers itself, later reads
		// return that same object.
		get
		{
			try
			{
				if( m_pInstance == null )
				{
                    m_pInstance = new CPagePackets( );
				}
			}
			catch( Exception e )
			{
				string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug( sError );
				CDebug.Write( sError );
				CDebug.SendMail( "Debug report", sError );
				CDebug.Show( sError, CDebug.Error );
			}  

			// After a failure this returns whatever m_pInstance holds, which can be null.
			return m_pInstance;
        }
    }






	public override void InitializePage( )
    {
		// Events on all five filters stay off while the boxes are refilled, so the refills do not
		// each reload the grid; InitializeDataGrid then runs once, after they are back on.
		try
		{
			//
			// Onesposob? UpdateScreen(), da se ne izpise dvakrat
			//

			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;

			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;



			//
			// Osvezi
			//

			InitializeCompanies( );
			// Offices are fetched for the company value InitializeCompanies just left, and
			// storages for the office value, so this order must stay.
			InitializeOffices( );
			InitializeStorages( );



			//
			// Omogo?i nazaj UpdateScreen( )
			//

			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;

			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;



			//
			// Nastavi vrsico
			//

			InitializeDataGrid( );



			//
			// Nastavi gumbe
			//

			InitializeScreen( );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}   
	}
	
	/// <summary>
	/// Base setup runs first, then the three toolbar buttons this page handles in OnSubmit are
	/// shown, looked up by name in the shared toolbar.
	/// </summary>
	public override void InitializeButtons( )
	{
		try
		{
			base.InitializeButtons( );

			CWndManager.Instance.m_pToolbarButtons.Controls[ "Add" ].Show( );
			CWndManager.Instance.m_pToolbarButtons.Controls[ "Print" ].Show( );
			CWndManager.Instance.m_pToolbarButtons.Controls[ "Update" ].Show( );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error ); 
		}              
	}

	/// <summary>
	/// Reached from OnSubmit when the toolbar's Delete button is the sender.
	/// </summary>
	public void Delete( )
	{
		try
		{
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}            
	}

	public override void OnSubmit( object pSender, EventArgs pEventArgs )
	{
		try
		{
			// The toolbar belongs to the window manager and is shared, so submits while another
			// page is selected, or before the page has a parent, are ignored.
			if( m_pParent == null || m_pParent.SelectedPage != this )
			{
				return;
			}

			// Each test is separate and compares the sender with a named toolbar control; a menu
			// item matches none of them and goes straight on to base.OnSubmit.
			if( pSender == CWndManager.Instance.m_pToolbarButtons.Controls[ "Add" ] )
			{
				Add( );
			}
			if( pSender == CWndManager.Instance.m_pToolbarButtons.Controls[ "Delete" ] )
			{
				Delete( );
			}
			if( pSender == CWndManager.Instance.m_pToolbarButtons.Controls[ "Print" ] )
			{
				PrintDocument( );
			}
			if( pSender == CWndManager.Instance.m_pToolbarButtons.Controls[ "Update" ] )
			{
				Update( );
			}

			// Runs for each sender that passed the page check, after any action above.
			base.OnSubmit( pSender, pEventArgs );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

    /// <summary>
    /// Company refills offices and office refills storages before the grid reloads; FillComboBox
    /// holds the refilled box's events off while it works. A storage or date change only reloads
    /// the grid.
    /// </summary>
    public void OnValueChanged( object pSender, EventArgs pEventArgs )
    {
		try
		{
            if( pSender == m_pCompany )
            {
                InitializeOffices( );
                InitializeDataGrid( );
            }
            if( pSender == m_pOffice )
            {
                InitializeStorages( );
                InitializeDataGrid( );
            }
            if( pSender == m_pStorage )
            {
                InitializeDataGrid( );
            }

            if ( pSender == m_pFromDate )
            {
                InitializeDataGrid( );
            }

            if( pSender == m_pToDate )
            {
                InitializeDataGrid( );
            }
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
    }

    /// <summary>
    /// Tipkovnica
    /// </summary>
    public void OnKeyDown( object pSender, KeyEventArgs pEventArgs )
    {
		try
		{

			// Handled means an earlier subscriber already took the key; the page check matters
			// because this handler receives keys for all pages.
			if( pEventArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this )
			{
				return;
			}

			//
			// Funckijske tipke
			//

			switch( pEventArgs.KeyCode )
            {
				//
				// F1
				//

                case Keys.F1:
                    Add( );
					// Marking the key handled stops later subscribers from acting on the same F
					// key; other keys are left unhandled.
					pEventArgs.Handled = true;
                    break;

				//
				// F2
				//
            
                case Keys.F2:
					Update( );
					pEventArgs.Handled = true;
                    break;

				//
				// F12
				//

				case Keys.F12:
					Book( );
					pEventArgs.Handled = true;
					break;
            }
        }
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
    }

	/// <summary>
	/// Ob dvojnem kliku
	/// </summary>
	public void OnDoubleClick( object pSender, EventArgs pEventArgs )
	{
		try
		{
			//
			// Nalaganje
			//

            if( pSender == m_pDataGrid )
            {
				// Does the same as the Print toolbar button, on CurrentRow.
				PrintDocument( );
            } 
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}  
	}
	
    protected override void Dispose( bool bDispose )
    {
		// With bDispose true, Destruct runs and base.Dispose(true) follows in finally, so the base
		// still disposes if Destruct throws; the finaliser path skips Destruct.
		if( bDispose )
		{
			try
			{
				Destruct( );
			}
			finally
			{
				base.Dispose( true );
			}
		}
		else
		{
			base.Dispose( false );
		}
	}

	/// <summary>
	/// Podjetja: the company filter with an empty entry for every company; m_pCompanies keeps the
	/// titles by iCompany for the grid.
	/// </summary>
	public void InitializeCompanies( )
	{
		try
		{
			// sFilter is null here, so GetRows sends GetCompanies with no attribute and never
			// skips the request.
			m_pCompanies = FillComboBox( m_pCompany, "GetCompanies", "Company", "iCompany", null, null, CTranslator.Translate( "PagePackets_ALLCOMPANIES", "Vsa podjetja" ) );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Poslovalnice of the chosen company; m_pOffices keeps the titles by iOffice for the grid.
	/// </summary>
	public void InitializeOffices( )
	{
		try
		{
			// With "all companies" chosen, m_pCompany.m_pValue is null, GetRows sends nothing and
			// the office box holds only its "all offices" entry.
			m_pOffices = FillComboBox( m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue, CTranslator.Translate( "PagePackets_ALLOFFICES", "Vse poslovalnice" ) );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Skladišča of the chosen office.
	/// </summary>
	public void InitializeStorages( )
	{
		try
		{
			// Likewise, with no office chosen the storage box holds only its "all" entry; the
			// returned titles are discarded.
			FillComboBox( m_pStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pOffice.m_pValue, CTranslator.Translate( "PagePackets_ALLSTORAGES", "Vsa skladišča" ) );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Fills a filter with the empty entry sAll and the rows sRow of sCommand (narrowed by sFilter =
	/// pFilter, none while that value is not chosen), keeps the choice when the new list has it,
	/// and returns the titles by key.
	/// </summary>
	private Hashtable FillComboBox( CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter, string sAll )
	{
		// Created before the try so a table is returned even when a step fails, holding the titles
		// added up to that point.
		Hashtable pTitles = new Hashtable( );
		try
		{
			// The previous value and the caller's event flag are saved first; the flag is restored
			// at the end, so within InitializePage the box stays switched off.
			object pPrevious = pComboBox.m_pValue;
			bool bEventsDisabled = pComboBox.m_bEventsDisabled;
			pComboBox.m_bEventsDisabled = true;
			pComboBox.Items.Clear( );
			// The null-key entry goes first, so SelectedIndex 0 below means "all".
			pComboBox.Items.Add( new CComboBoxItem( null, sAll ) );
			foreach( System.Xml.XmlElement pRow in GetRows( sCommand, sRow, sFilter, pFilter ) )
			{
				// Keys are parsed to int, so the box items and pTitles share that key; if two rows
				// share a key, the box lists both and pTitles keeps the later title.
				object iKey = CXml.XmlToObj( typeof( int ), pRow.GetAttribute( sKey ) );
				pComboBox.Items.Add( new CComboBoxItem( iKey, pRow.GetAttribute( "sTitle" ) ) );
				pTitles[ iKey ] = pRow.GetAttribute( "sTitle" );
			}
			// Index 0 resets to "all", and the saved value is put back only if it was a real
			// choice. For example, with office 5 chosen and the company switched, the box starts
			// at "all" and is then set to 5.
			pComboBox.SelectedIndex = 0;
			if( pPrevious != null )
			{
				pComboBox.m_pValue = pPrevious;
			}
			pComboBox.m_bEventsDisabled = bEventsDisabled;
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
		return pTitles;
	}

	/// <summary>
	/// The rows sRow that sCommand returns (filtered by sFilter = pFilter when sFilter is given;
	/// none when that value is not chosen).
	/// </summary>
	private ArrayList GetRows( string sCommand, string sRow, string sFilter, object pFilter )
	{
		// The list stays empty when the filter is unset or the response is null; after a failure
		// it holds the rows gathered so far.
		ArrayList aRows = new ArrayList( );
		try
		{
			// A filter name with no value means the parent box is on "all", so no request is sent.
			if( sFilter != null && pFilter == null )
			{
				return aRows;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument( );
			// The request is a Packet element holding one element named sCommand, carrying the
			// filter as an attribute when one is given.
			pRequest[ "Packet" ].AppendChild( pRequest.CreateElement( sCommand ) );
			if( sFilter != null )
			{
				pRequest[ "Packet" ][ sCommand ].SetAttribute( sFilter, CXml.ObjToXml( pFilter ) );
			}
			CCommunicationDocument pResponse = CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
			if( pResponse != null )
			{
				// Only element children named sRow are kept; text, comments and other elements are
				// skipped.
				foreach( System.Xml.XmlNode pNode in pResponse[ "Packet" ].ChildNodes )
				{
					if( pNode is System.Xml.XmlElement && pNode.Name == sRow )
					{
						aRows.Add( pNode );
					}
				}
			}
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
		return aRows;
	}

	/// <summary>
	/// The production orders (finished documents of type 12) of the chosen company, office and
	/// storage made in the chosen period, with the titles of their company, office and storages.
	/// </summary>
	public void InitializeDataGrid( )
	{
		try
		{
			// Rows are cleared first, so on a null response or a failure the grid is left empty or
			// partly filled.
			m_pDataGrid.Rows.Clear( );

			// Storage and office titles are fetched unfiltered and keyed by the raw attribute
			// string, matching the string lookups below; an unknown id makes the Hashtable return
			// null and leaves the cell empty.
			Hashtable pStorages = new Hashtable( );
			foreach( System.Xml.XmlElement pStorage in GetRows( "GetStorages", "Storage", null, null ) )
			{
				pStorages[ pStorage.GetAttribute( "iStorage" ) ] = pStorage.GetAttribute( "sTitle" );
			}
			Hashtable pOffices = new Hashtable( );
			foreach( System.Xml.XmlElement pOffice in GetRows( "GetOffices", "Office", null, null ) )
			{
				pOffices[ pOffice.GetAttribute( "iOffice" ) ] = pOffice.GetAttribute( "sTitle" );
			}

			// The query fixes iType and iStatus to constants and passes the filter values as they
			// are, nulls included; the row code reads Company and Office child elements when
			// present.
			CCommunicationDocument pRequest = new CCommunicationDocument( );
			pRequest[ "Packet" ].AppendChild( pRequest.CreateElement( "GetDocuments" ) );
			System.Xml.XmlElement pGetDocuments = pRequest[ "Packet" ][ "GetDocuments" ];
			pGetDocuments.SetAttribute( "iType", CXml.ObjToXml( 12 ) );
			pGetDocuments.SetAttribute( "iStatus", CXml.ObjToXml( 3 ) );
			pGetDocuments.SetAttribute( "iCompany", CXml.ObjToXml( m_pCompany.m_pValue ) );
			pGetDocuments.SetAttribute( "iOffice", CXml.ObjToXml( m_pOffice.m_pValue ) );
			pGetDocuments.SetAttribute( "iStorage", CXml.ObjToXml( m_pStorage.m_pValue ) );
			pGetDocuments.SetAttribute( "pFromDate", CXml.ObjToXml( m_pFromDate.Value ) );
			pGetDocuments.SetAttribute( "pToDate", CXml.ObjToXml( m_pToDate.Value ) );
			pGetDocuments.SetAttribute( "bExtendCompany", CXml.ObjToXml( true ) );
			pGetDocuments.SetAttribute( "bExtendOffice", CXml.ObjToXml( true ) );
			CCommunicationDocument pResponse = CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
			if( pResponse == null )
			{
				return;
			}

			// Only Document elements become rows; the element itself is kept in the hidden
			// pXmlDocument cell.
			foreach( System.Xml.XmlNode pNode in pResponse[ "Packet" ].ChildNodes )
			{
				System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
				if( pDocument == null || pDocument.Name != "Document" )
				{
					continue;
				}
				// Values follow column order 0 to 19. An empty pCreated or iTotal becomes a null
				// cell and an empty bBooked becomes false. Company and office show the child's
				// sTitle, or the raw id when the child is missing. For example,
				// sTargetPackingListDocument "" gives an unticked box and an empty number cell.
				m_pDataGrid.Rows.Add(
					CXml.XmlToObj( typeof( int ), pDocument.GetAttribute( "iComputer" ) ),
					CXml.XmlToObj( typeof( int ), pDocument.GetAttribute( "iSequence" ) ),
					pDocument,
					pDocument.GetAttribute( "sDocument" ),
					pDocument.GetAttribute( "pCreated" ) == "" ? null : CXml.XmlToObj( typeof( DateTime ), pDocument.GetAttribute( "pCreated" ) ),
					pDocument[ "Company" ] != null ? pDocument[ "Company" ].GetAttribute( "sTitle" ) : pDocument.GetAttribute( "iCompany" ),
					pDocument[ "Office" ] != null ? pDocument[ "Office" ].GetAttribute( "sTitle" ) : pDocument.GetAttribute( "iOffice" ),
					pStorages[ pDocument.GetAttribute( "iStorage" ) ] as string,
					pOffices[ pDocument.GetAttribute( "iTargetOffice" ) ] as string,
					pStorages[ pDocument.GetAttribute( "iTargetStorage" ) ] as string,
					pDocument.GetAttribute( "iTotal" ) == "" ? null : CXml.XmlToObj( typeof( decimal ), pDocument.GetAttribute( "iTotal" ) ),
					pDocument.GetAttribute( "bBooked" ) != "" && (bool)CXml.XmlToObj( typeof( bool ), pDocument.GetAttribute( "bBooked" ) ),
					pDocument.GetAttribute( "sSourceDocumentDocument" ),
					pDocument.GetAttribute( "iSourceDocumentCompany" ),
					pDocument.GetAttribute( "iSourceDocumentOffice" ),
					pDocument.GetAttribute( "sTargetPackingListDocument" ) != "",
					pDocument.GetAttribute( "sTargetPackingListDocument" ),
					pDocument.GetAttribute( "sTargetPacketDocument" ) != "",
					pDocument.GetAttribute( "sTargetPacketDocument" ),
					pDocument.GetAttribute( "sNotice" ) );
			}
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Shows the columns that the Prikazuj menu switched on (Options/PagePackets bDisplay*, shown
	/// while not set).
	/// </summary>
	public void InitializeScreen( )
	{
		// If Display throws, the catch below skips the columns not yet set.
		try
		{
			m_pDataGrid.Columns[ "sNotice" ].Visible = Display( "Notice" );
			m_pDataGrid.Columns[ "iStorage" ].Visible = Display( "Storage" );
			m_pDataGrid.Columns[ "iTargetOffice" ].Visible = Display( "TargetOffice" );
			m_pDataGrid.Columns[ "iTargetStorage" ].Visible = Display( "TargetStorage" );
			m_pDataGrid.Columns[ "sSourceDocumentDocument" ].Visible = Display( "SourceDocumentDocument" );
			m_pDataGrid.Columns[ "iSourceDocumentCompany" ].Visible = Display( "SourceDocumentCompany" );
			m_pDataGrid.Columns[ "iSourceDocumentOffice" ].Visible = Display( "SourceDocumentOffice" );
			m_pDataGrid.Columns[ "bTargetPackingList" ].Visible = Display( "TargetPackingListDocument" );
			m_pDataGrid.Columns[ "sTargetPackingListDocument" ].Visible = Display( "TargetPackingListDocument" );
			m_pDataGrid.Columns[ "bTargetPacket" ].Visible = Display( "TargetPacketDocument" );
			m_pDataGrid.Columns[ "sTargetPacketDocument" ].Visible = Display( "TargetPacketDocument" );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	private static bool Display( string sName )
	{
		// A missing PagePackets element or an empty attribute means show; otherwise the attribute
		// is parsed as a bool, so a column stays visible until an option turns it off.
		System.Xml.XmlElement pOptions = COptions.m_pOptions[ "Options" ][ "PagePackets" ];
		return pOptions == null || pOptions.GetAttribute( "bDisplay" + sName ) == "" || (bool)CXml.XmlToObj( typeof( bool ), pOptions.GetAttribute( "bDisplay" + sName ) );
	}

	/// <summary>
	/// Puts the current cell on the row of the document iComputer/iSequence, if the grid shows it.
	/// </summary>
	private void SelectDocument( object iComputer, object iSequence )
	{
		try
		{
			// Null ids match no row.
			if( iComputer == null || iSequence == null )
			{
				return;
			}
			foreach( DataGridViewRow pRow in m_pDataGrid.Rows )
			{
				// Equals compares boxed values, so ids of another numeric type than the int cells
				// would not match; the first matching row wins.
				if( iComputer.Equals( pRow.Cells[ "iComputer" ].Value ) && iSequence.Equals( pRow.Cells[ "iSequence" ].Value ) )
				{
					// The visible sDocument cell is used because a DataGridView refuses a hidden
					// cell such as iComputer as CurrentCell.
					m_pDataGrid.CurrentCell = pRow.Cells[ "sDocument" ];
					break;
				}
			}
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// A new production order in CWndAddPacket.
	/// </summary>
	public void Add( )
	{
		try
		{
			// The dialog is a shared instance, so its ids are cleared to open it for a new
			// document; after OK they are read back to find the saved one.
			CWndAddPacket pDialog = CWndAddPacket.Instance;
			pDialog.m_iComputer = null;
			pDialog.m_iSequence = null;
			if( pDialog.ShowDialog( ) == DialogResult.OK )
			{
				// Reloading drops the old rows and selection, so the document is found again by
				// its ids.
				InitializeDataGrid( );
				SelectDocument( pDialog.m_iComputer, pDialog.m_iSequence );
			}
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// The selected production order in CWndAddPacket; a booked one can't be changed.
	/// </summary>
	public new void Update( )
	{
		// new hides Control.Update, which repaints; a call through a Control reference reaches
		// that base method, not this one.
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "PagePackets_NOTSELECTED", "Nalog ni izbran." ), CDebug.Error );
				return;
			}
			// true.Equals treats a null cell like false, as not booked.
			if( true.Equals( m_pDataGrid.CurrentRow.Cells[ "bBooked" ].Value ) )
			{
				CDebug.Show( CTranslator.Translate( "PagePackets_BOOKED", "Nalog je že knjižen." ), CDebug.Error );
				return;
			}
			CWndAddPacket pDialog = CWndAddPacket.Instance;
			// The ids come from the hidden cells of CurrentRow; with MultiSelect only the current
			// row counts.
			pDialog.m_iComputer = m_pDataGrid.CurrentRow.Cells[ "iComputer" ].Value as ValueType;
			pDialog.m_iSequence = m_pDataGrid.CurrentRow.Cells[ "iSequence" ].Value as ValueType;
			if( pDialog.ShowDialog( ) == DialogResult.OK )
			{
				InitializeDataGrid( );
				SelectDocument( pDialog.m_iComputer, pDialog.m_iSequence );
			}
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Books the selected production order (BookDocument): its products come into the storage and
	/// the materials it spends go out.
	/// </summary>
	public void Book( )
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "PagePackets_NOTSELECTED", "Nalog ni izbran." ), CDebug.Error );
				return;
			}
			if( true.Equals( m_pDataGrid.CurrentRow.Cells[ "bBooked" ].Value ) )
			{
				CDebug.Show( CTranslator.Translate( "PagePackets_BOOKED", "Nalog je že knjižen." ), CDebug.Error );
				return;
			}
			// The ids are read before sending, because InitializeDataGrid below clears the rows
			// and CurrentRow with them.
			object iComputer = m_pDataGrid.CurrentRow.Cells[ "iComputer" ].Value;
			object iSequence = m_pDataGrid.CurrentRow.Cells[ "iSequence" ].Value;
			// BookDocument names the order by the two ids alone.
			CCommunicationDocument pRequest = new CCommunicationDocument( );
			pRequest[ "Packet" ].AppendChild( pRequest.CreateElement( "BookDocument" ) );
			pRequest[ "Packet" ][ "BookDocument" ].SetAttribute( "iComputer", CXml.ObjToXml( iComputer ) );
			pRequest[ "Packet" ][ "BookDocument" ].SetAttribute( "iSequence", CXml.ObjToXml( iSequence ) );
			// Send has already reported a refusal; the list is read again either way.
			CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false );
			InitializeDataGrid( );
			SelectDocument( iComputer, iSequence );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// Shows the selected production order in the print preview (CDocument.PrintDocument).
	/// </summary>
	public void PrintDocument( )
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "PagePackets_NOTSELECTED", "Nalog ni izbran." ), CDebug.Error );
				return;
			}
			// The cells are unboxed as int, matching how InitializeDataGrid parses them; the third
			// argument is passed as null.
			CDocument.PrintDocument( (int)m_pDataGrid.CurrentRow.Cells[ "iComputer" ].Value, (int)m_pDataGrid.CurrentRow.Cells[ "iSequence" ].Value, null );
		}
		catch( Exception e )
		{
			string sError = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}
}
