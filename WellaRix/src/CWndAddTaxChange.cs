/*
 * Runs a modal window that builds a record of VAT changes for items: a header with company,
 * office, date and notice, an item entry strip, and a grid of items with their new VAT, all loaded
 * and stored through CManager.Send request packets. OnLoad empties the fields and fills the
 * company and office lists, and OnShown then reads a stored record when m_iComputer and
 * m_iSequence are both set. The keys F2 to F5 and F12 drive UpdateItem, FinishItem, DeleteItem,
 * AddItem and UpdateDocument. m_iItem, m_iDocumentItem and the search box's Tag hold the item
 * being edited, and each grid row's Tag holds the XML it came from, which UpdateDocument reads
 * again when storing. InitializeScreen is re-run after each change of these values so that the
 * enabled controls stay in step with them.
 */
using System;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Sockets;
using System.Web;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;
using System.Drawing;
using System.ServiceProcess;
using Microsoft.Win32;

partial class CWndAddTaxChange : CWindow
{
	/// <summary>
	/// The one window that Instance hands out; it is created on first use and reused after that.
	/// </summary>
	static public CWndAddTaxChange m_pInstance = null;

	/// <summary>
	/// Key of a stored record, kept as a pair with m_iSequence: when both are set before the window
	/// is shown, OnShown reads that record, and UpdateDocument fills both after a successful store.
	/// </summary>
	public ValueType m_iComputer = null;
	/// <summary>
	/// Second half of the record key; with m_iComputer, a null here makes UpdateDocument send
	/// AddDocument instead of UpdateDocument.
	/// </summary>
	public ValueType m_iSequence = null;

	public CPanel m_pLayout = null;
	/// <summary>
	/// Item now in the entry fields; while it is null, InitializeScreen disables the new VAT box
	/// and FinishItem refuses to add a row.
	/// </summary>
	public ValueType m_iItem = null;
	/// <summary>
	/// Line number, within the stored record, of the row being corrected through F2; when it is
	/// null, ItemRow appends a new row instead of overwriting one.
	/// </summary>
	public ValueType m_iDocumentItem = null;
	public CComboBox m_pCompany = null;
	public CComboBox m_pOffice = null;
	public CTextBox m_pItemSearch = null;
	public CTextBox m_pNotice = null;
	public CTextBox m_pOutputTaxPercent = null;
	public CButton m_pAllItems = null;
	public CDateTimePicker m_pCreated = null;
	public CTextBox m_pStock = null;
	public CButton m_pSelectedItemsOutputTaxPercent = null;
	public CDataGridView m_pDataGrid = null;

	/// <summary>
	/// Builds the layout from a table markup passed to CPanel.Initialize, then puts each control
	/// into the cell whose id matches, through the panel's indexer. The events wired here route all
	/// later work to the handlers below. An exception is reported through CDebug and not rethrown,
	/// so a failed build still leaves a window, possibly with some controls missing.
	/// </summary>
	public CWndAddTaxChange() :
		base()
	{
		try
		{
			this.Size = new System.Drawing.Size( 770, 590 );
			this.Text = CTranslator.Translate( "WndAddTaxChange" + "_" + "5211FC11", "Zapisnik o spremembi DDV" );
			this.Load += new EventHandler( OnLoad );
			this.Shown += new EventHandler( OnShown );
			this.KeyDown += new KeyEventHandler( OnKeyDown );

			{
				m_pLayout = new CPanel();
				// The cell ids in this markup, such as pItem[Cipher] and pStock, are looked up
				// again by the same strings in ClearItem and InitializeItem; renaming one means
				// changing those lookups as well.
				m_pLayout.Initialize(
					"<table>" +
						"<tr height=\"*\">" +
							"<td width=\"*\" style=\"padding: 2px\">" +
								"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
									"<tr height=\"90px\">" +
										"<td width=\"50%\" valign=\"top\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
											"<table cellpadding=\"0\" cellspacing=\"0\">" +
												"<tr height=\"22px\">" +
													"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "COMPANY", "Podjetje" ) ) + "</td>" +
													"<td width=\"200px\" id=\"pCompany\"></td>" +
												"</tr>" +
												"<tr height=\"22px\">" +
													"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "OFFICE", "Poslovalnica" ) ) + "</td>" +
													"<td width=\"200px\" id=\"pOffice\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
										"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
											"<table>" +
												"<tr height=\"22px\">" +
													"<td width=\"110px\" style=\"font-weight: bold;\">" + CTranslator.Translate( "WndAddTaxChange" + "_" + "4E14F295", "Datum" ) + "</td>" +
													"<td width=\"140px\" id=\"pCreated\"></td>" +
												"</tr>" +
												"<tr height=\"*\">" +
													"<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "4BD0D087", "Opombe" ) ) + "</td>" +
													"<td width=\"200px\" id=\"pNotice\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
									"</tr>" +
									"<tr height=\"30px\">" +
										"<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
											"<table cellpadding=\"0\" cellspacing=\"0px\">" +
												"<tr height=\"*\">" +
													"<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEM", "Artikel" ) ) + "</td>" +
													"<td width=\"180px\" id=\"pItem[Search]\"></td>" +
													"<td width=\"40px\" style=\"font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "CIPHER", "Šifra" ) ) + "</td>" +
													"<td width=\"80px\" id=\"pItem[Cipher]\"></td>" +
													"<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "UNIT", "Enota" ) ) + "</td>" +
													"<td width=\"40px\" id=\"pItem[Unit]\"></td>" +
													"<td width=\"80px\" style=\"font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "4BD0CD7D", "Izstop. DDV" ) ) + "</td>" +
													"<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
													"<td width=\"50px\" style=\"font-weight: bold;\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "4BD0CD81", "Zaloga" ) ) + "</td>" +
													"<td width=\"70px\" id=\"pStock\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
									"</tr>" +
									"<tr height=\"100px\">" +
										"<td width=\"220px\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
											"<table cellpadding=\"0px\" cellspacing=\"0px\">" +
												"<tr height=\"35px\">" +
													"<td width=\"90px\">" + CXml.Escape( CTranslator.Translate( "WndAddTaxChange" + "_" + "5211FEFF", "Novi DDV %" ) ) + "</td>" +
													"<td width=\"40px\" id=\"pOutputTaxPercent\"></td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
										"<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
											"<table cellpadding=\"0px\" cellspacing=\"1px\">" +
												"<tr height=\"*\">" +
													"<td width=\"130px\">" +
														"<table cellpadding=\"0px\" cellspacing=\"1px\">" +
															"<tr height=\"30px\"><td width=\"120px\" id=\"pAllItems\"></td></tr>" +
															"<tr height=\"30px\"><td width=\"120px\" id=\"pSelectedItemsOutputTaxPercent\"></td></tr>" +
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
				this.Controls.Add( m_pLayout );

				CPanel pShortcuts = new CPanel();
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
							"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
						"</tr>" +
					"</table>"
				);
				// The shortcut strip sits inside the pShortcuts cell: a left flow panel for the F2
				// to F5 hints and a right-to-left flow panel for F12.
				m_pLayout[ "pShortcuts" ].Controls.Add( pShortcuts );

				FlowLayoutPanel pLeft = new FlowLayoutPanel();
				pLeft.Dock = DockStyle.Fill;
				pShortcuts[ "pShortcutsLeft" ].Controls.Add( pLeft );

				FlowLayoutPanel pRight = new FlowLayoutPanel();
				pRight.Dock = DockStyle.Fill;
				pRight.FlowDirection = FlowDirection.RightToLeft;
				pShortcuts[ "pShortcutsRight" ].Controls.Add( pRight );

				// These buttons only label the keys; OnKeyDown maps the same keys to the actions,
				// so a key changed here must be changed there as well.
				this.AddShortcutButton( pLeft, Keys.F2, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF218D", "popravi art." ) );
				this.AddShortcutButton( pLeft, Keys.F3, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2190", "zaključi art." ) );
				this.AddShortcutButton( pLeft, Keys.F4, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2192", "briši art." ) );
				this.AddShortcutButton( pLeft, Keys.F5, CTranslator.Translate( "WndAddTaxChange" + "_" + "4E13165E", "išči art." ) );

				CButton pSave = this.AddShortcutButton( pRight, Keys.F12, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2194", "zapri zap." ) );
				pSave.m_bSelectable = true;

				m_pCreated = new CDateTimePicker();
				m_pLayout[ "pCreated" ].Controls.Add( m_pCreated );

				// OnValueChanged has no branch for the date picker, so a changed date has no
				// effect until UpdateDocument reads it.
				m_pCreated.ValueChanged += new EventHandler( OnValueChanged );

				m_pAllItems = new CButton();
				m_pAllItems.Text = CTranslator.Translate( "WndAddTaxChange" + "_" + "4E148398", "Naloži artikle iz šifranta" );
				m_pAllItems.Submit += new EventHandler( OnSubmit );
				m_pLayout[ "pAllItems" ].Controls.Add( m_pAllItems );

				//CComboBox
				m_pCompany = new CComboBox();
				m_pLayout[ "pCompany" ].Controls.Add( m_pCompany );
				m_pCompany.ValueChanged += new EventHandler( OnValueChanged );

				m_pOffice = new CComboBox();
				m_pLayout[ "pOffice" ].Controls.Add( m_pOffice );
				m_pOffice.ValueChanged += new EventHandler( OnValueChanged );

				//CTextBox
				m_pNotice = new CTextBox( typeof( string ) );
				m_pNotice.Height = 60;
				m_pNotice.Multiline = true;
				m_pLayout[ "pNotice" ].Controls.Add( m_pNotice );

				// As with the date, OnValueChanged takes no action for the notice; its text is
				// read only when storing.
				m_pNotice.ValueChanged += new EventHandler( OnValueChanged );

				m_pItemSearch = new CTextBox( typeof( string ) );
				m_pItemSearch.m_bSelectAll = true;
				m_pLayout[ "pItem[Search]" ].Controls.Add( m_pItemSearch );

				// Typing in this box reaches OnValueChanged, which drops m_iItem, so the box no
				// longer names the item that was chosen.
				m_pItemSearch.ValueChanged += new EventHandler( OnValueChanged );

				// The box holds a decimal, so FinishItem and OnSubmit can test its value with "is
				// decimal"; an empty box does not pass that test.
				m_pOutputTaxPercent = new CTextBox( typeof( decimal ) );
				m_pOutputTaxPercent.m_sFormat = "N2";
				m_pLayout[ "pOutputTaxPercent" ].Controls.Add( m_pOutputTaxPercent );

				m_pSelectedItemsOutputTaxPercent = new CButton();
				m_pSelectedItemsOutputTaxPercent.Text = CTranslator.Translate( "WndAddTaxChange" + "_" + "521206AA", "Nastavi novi DDV označenim artiklom" );
				m_pLayout[ "pSelectedItemsOutputTaxPercent" ].Controls.Add( m_pSelectedItemsOutputTaxPercent );

				m_pSelectedItemsOutputTaxPercent.Submit += new EventHandler( OnSubmit );

				//CDataGridView
				m_pDataGrid = new CDataGridView();
				m_pDataGrid.Dock = DockStyle.Fill;
				m_pDataGrid.AllowUserToAddRows = false;
				m_pDataGrid.AllowUserToDeleteRows = false;
				m_pDataGrid.AllowUserToResizeRows = false;
				// Several rows can be selected so that the "set new VAT for selected items" button
				// can change them together. The grid itself is read-only, so each edit goes
				// through the item fields and F2/F3.
				m_pDataGrid.MultiSelect = true;
				m_pDataGrid.ReadOnly = true;
				m_pLayout[ "pDataGrid" ].Controls.Add( m_pDataGrid );

				m_pDataGrid.DoubleClick += new EventHandler( OnDoubleClick );

				{
					// The two hidden key columns carry the registry item and the line number in
					// the stored record. The column names are used as cell keys everywhere below,
					// and iDocumentItem stays null for rows that are not yet stored until
					// UpdateDocument numbers them.
					CDataGridViewTextBoxColumn col = new CDataGridViewTextBoxColumn( "iItem", "iItem", typeof( int ), null );
					col.Visible = false;
					m_pDataGrid.Columns.Add( col );

					col = new CDataGridViewTextBoxColumn( "iDocumentItem", "iDocumentItem", typeof( int ), null );
					col.Visible = false;
					m_pDataGrid.Columns.Add( col );

					col = new CDataGridViewTextBoxColumn( "sCipher", CTranslator.Translate( "WndAddTaxChange" + "_" + "CIPHER", "Šifra" ), typeof( string ), null );
					col.m_bMarked = true;
					col.Width = 100;
					col.ReadOnly = true;
					col.m_bSortable = true;
					m_pDataGrid.Columns.Add( col );

					col = new CDataGridViewTextBoxColumn( "sTitle", CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEM", "Artikel" ), typeof( string ), null );
					col.m_bFill = true;
					col.ReadOnly = true;
					col.m_bSortable = true;
					m_pDataGrid.Columns.Add( col );

					col = new CDataGridViewTextBoxColumn( "iOutputTaxPercent", CTranslator.Translate( "WndAddTaxChange" + "_" + "5211FFAA", "Novi DDV" ), typeof( decimal ), "N2" );
					col.Width = 80;
					col.ReadOnly = true;
					col.m_bSortable = true;
					m_pDataGrid.Columns.Add( col );
				}
			}
		}
		catch( Exception oException )
		{
			// The same reporting pattern recurs in each handler: the message, the exception's
			// stack trace and the current stack are logged, mailed and shown, and the exception is
			// swallowed so that the window stays open.
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );

		}

	}

	private void Cleanup()
	{
		try
		{
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );

		}

	}

	/// <summary>
	/// Creates the window on first use. Because the constructor catches its own exceptions, even a
	/// failed build yields an instance here. The property hides a base member of the same name.
	/// </summary>
	public static new CWndAddTaxChange Instance
	{
		get
		{
			try
			{
				if( m_pInstance == null )
					m_pInstance = new CWndAddTaxChange();
				return m_pInstance;
			}
			catch( Exception oException )
			{
				String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug( sError );
				CDebug.Write( sError );
				CDebug.SendMail( "Debug report", sError );
				CDebug.Show( sError, CDebug.Error );

			}

			// Reached only after the catch, and returns whatever instance exists at that point,
			// possibly null.
			return m_pInstance;
		}
	}

	/// <summary>
	/// Sets which inputs are enabled from the current state. Company and office can be changed only
	/// while both record keys are null, item search needs both a company and an office, and the new
	/// VAT box needs a chosen item. Callers run this after each change to those values; the method
	/// does not watch for changes on its own.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			if( m_iComputer == null && m_iSequence == null )
			{
				m_pCompany.Enabled = true;
				m_pOffice.Enabled = true;
			}
			else
			{
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
			}

			if( m_pCompany.m_pValue == null || m_pOffice.m_pValue == null )
				m_pItemSearch.Enabled = false;
			else
				m_pItemSearch.Enabled = true;

			if( m_iItem == null )
				m_pOutputTaxPercent.Enabled = false;
			else
				m_pOutputTaxPercent.Enabled = true;
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );

		}

	}

	/// <summary>
	/// Empties the form before any data is loaded. The company value is cleared before
	/// InitializeOffices so that FillComboBox leaves the office list empty without sending a
	/// request. InitializeItem, with m_iItem null, clears the item fields and runs
	/// InitializeScreen. The record keys are not touched here, so keys set before the window is
	/// shown still reach OnShown.
	/// </summary>
	public void OnLoad( Object oSource, EventArgs oArg )
	{
		try
		{
			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_iItem = null;
			m_pCreated.Value = DateTime.Now;
			m_pDataGrid.Rows.Clear();
			m_pNotice.m_pValue = null;
			m_pOutputTaxPercent.m_pValue = null;

			this.InitializeCompanies();
			this.InitializeOffices();
			this.InitializeItem();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );

		}

	}

	/// <summary>
	/// With disposing true, Cleanup runs first, and the finally block makes sure the base disposal
	/// happens even if Cleanup throws.
	/// </summary>
	protected override void Dispose( [MarshalAs(UnmanagedType.U1)] bool bDisposing )
	{
		if( bDisposing )
		{
			try
			{
				// Cleanup has an empty body, so the base disposal that follows does all the work.
				this.Cleanup();
			}
			finally
			{
				base.Dispose( true );
			}
		}
		else
			base.Dispose(bDisposing);

	}

	/// <summary>
	/// The sRow rows of one sCommand request, filtered by sFilter = pFilter when given.
	/// </summary>
	private System.Collections.Generic.List<System.Xml.XmlElement> Get( string sCommand, string sRow, string sFilter, object pFilter )
	{
		// Sends one request whose element is named by sCommand and collects the response's child
		// elements named sRow. GetItems also carries the region and language settings. A null
		// response gives an empty list, so callers cannot tell a failed request from a request
		// that found nothing.
		System.Collections.Generic.List<System.Xml.XmlElement> aRows = new System.Collections.Generic.List<System.Xml.XmlElement>();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest[ "Packet" ].AppendChild( pRequest.CreateElement( sCommand ) );
		if( sCommand == "GetItems" )
		{
			pRequest[ "Packet" ][ sCommand ].SetAttribute( "iRegion", CXml.ObjToXml( CManager.Region ) );
			pRequest[ "Packet" ][ sCommand ].SetAttribute( "bEmptyRegions", CXml.ObjToXml( true ) );
			pRequest[ "Packet" ][ sCommand ].SetAttribute( "bEmptyLanguages", CXml.ObjToXml( true ) );
			pRequest[ "Packet" ][ sCommand ].SetAttribute( "sLanguage", CXml.ObjToXml( CManager.RegistryLanguage ) );
		}
		// The filter attribute is written whenever a name is given, even if its value is null. For
		// example, Get("GetStock", "Stock", "iItem", m_iItem) sends a GetStock element with an
		// iItem attribute set to that item's value.
		if( sFilter != null )
			pRequest[ "Packet" ][ sCommand ].SetAttribute( sFilter, CXml.ObjToXml( pFilter ) );
		CCommunicationDocument pResponse = CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
		if( pResponse == null )
			return aRows;
		// Only element nodes with the requested name are kept; any other children of Packet in the
		// response are skipped.
		foreach( System.Xml.XmlNode pNode in pResponse[ "Packet" ].ChildNodes )
			if( pNode is System.Xml.XmlElement && pNode.Name == sRow )
				aRows.Add( (System.Xml.XmlElement)pNode );
		return aRows;
	}

	/// <summary>
	/// Fills a combo box with the rows sRow of the command sCommand, narrowed by sFilter = pFilter
	/// when sFilter is given; the value of an entry is its sKey, its text sTitle.
	/// </summary>
	private void FillComboBox( CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter )
	{
		try
		{
			// The box is emptied first, so that old entries disappear even when the early return
			// below follows.
			pComboBox.Items.Clear();
			// A filter whose value is null, such as offices before a company is chosen, leaves the
			// box empty without sending a request.
			if( sFilter != null && pFilter == null )
				return;
			foreach( System.Xml.XmlElement pRow in Get( sCommand, sRow, sFilter, pFilter ) )
				pComboBox.Items.Add( new CComboBoxItem( CXml.XmlToObj( typeof( int ), pRow.GetAttribute( sKey ) ), CXml.XmlToObj( typeof( string ), pRow.GetAttribute( "sTitle" ) ) as string ) );
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	public void InitializeCompanies()
	{
		// Asks for every company with no filter; the value of each entry is its iCompany.
		FillComboBox( m_pCompany, "GetCompanies", "Company", "iCompany", null, null );
	}

	/// <summary>
	/// The offices of the chosen company.
	/// </summary>
	public void InitializeOffices()
	{
		// Events are turned off while the list is rebuilt so that OnValueChanged does not fire,
		// and the earlier flag is put back afterwards, so a caller that had already disabled them,
		// such as OnShown, keeps them off.
		bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
		m_pOffice.m_bEventsDisabled = true;
		FillComboBox( m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue );
		m_pOffice.m_bEventsDisabled = bEventsDisabled;
	}

	private static decimal? DecimalOf( System.Xml.XmlElement pElement, string sAttribute )
	{
		// A missing attribute also reads as "" from XmlElement.GetAttribute, so both a missing and
		// an empty attribute give null, and any other text is parsed as a decimal.
		return pElement.GetAttribute( sAttribute ) == "" ? null : CXml.XmlToObj( typeof( decimal ), pElement.GetAttribute( sAttribute ) ) as decimal?;
	}

	/// <summary>
	/// The stock of the item in the storages of the chosen office (GetStorages{iOffice}, GetStock{iItem}).
	/// </summary>
	private decimal OfficeStock( object iItem )
	{
		// Sums the stock of an item over the storages of the chosen office, returning 0 when there
		// is no item or no office. For example, with storages 1 and 2 in the office and stock rows
		// (1, 4.5), (2, 3) and (7, 10), the result is 7.5. Each call sends two requests.
		decimal iStock = 0;
		if( iItem == null || m_pOffice.m_pValue == null )
			return iStock;
		System.Collections.Generic.List<string> aStorages = new System.Collections.Generic.List<string>();
		foreach( System.Xml.XmlElement pStorage in Get( "GetStorages", "Storage", "iOffice", m_pOffice.m_pValue ) )
			aStorages.Add( pStorage.GetAttribute( "iStorage" ) );
		foreach( System.Xml.XmlElement pStock in Get( "GetStock", "Stock", "iItem", iItem ) )
			if( aStorages.Contains( pStock.GetAttribute( "iStorage" ) ) && DecimalOf( pStock, "iAmount" ) != null )
				iStock += (decimal)DecimalOf( pStock, "iAmount" );
		return iStock;
	}

	/// <summary>
	/// Empties the item fields: no item, no line being edited.
	/// </summary>
	private void ClearItem()
	{
		// Does not run InitializeScreen itself; each caller does so afterwards.
		m_iItem = null;
		m_iDocumentItem = null;
		// Writing the search box with events off keeps OnValueChanged from running while the box
		// is cleared. Events are then set back on, whatever the flag was before.
		m_pItemSearch.m_bEventsDisabled = true;
		m_pItemSearch.m_pValue = null;
		m_pItemSearch.m_bEventsDisabled = false;
		// With the Tag gone, FinishItem refuses to add a row until an item is chosen again.
		m_pItemSearch.Tag = null;
		m_pLayout[ "pItem[Cipher]" ].Label.Text = "";
		m_pLayout[ "pItem[Unit]" ].Label.Text = "";
		m_pLayout[ "pItem[OutputTax]" ].Label.Text = "";
		m_pLayout[ "pStock" ].Label.Text = "";
		m_pOutputTaxPercent.m_pValue = null;
	}

	/// <summary>
	/// Shows the item m_iItem (GetItems): its title in the search box, cipher, unit, current VAT and
	/// its stock in the office. Without an item the fields are empty; an item that does not exist is
	/// reported and dropped.
	/// </summary>
	public void InitializeItem()
	{
		try
		{
			// With no item, the fields are emptied and the screen updated, and no request is sent.
			if( m_iItem == null )
			{
				ClearItem();
				InitializeScreen();
				return;
			}
			// The item is read again from the server on each call, so the cipher, unit and VAT
			// shown are current.
			System.Collections.Generic.List<System.Xml.XmlElement> aItems = Get( "GetItems", "Item", "iItem", m_iItem );
			if( aItems.Count == 0 )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEMNOTEXISTS", "Artikel ne obstaja." ), CDebug.Error );
				ClearItem();
				InitializeScreen();
				return;
			}
			System.Xml.XmlElement pItem = aItems[ 0 ];
			// The item as the server gave it stays with the search box until F3 puts it in a row.
			m_pItemSearch.Tag = pItem;
			// Events are off while the title is written so that OnValueChanged does not null the
			// m_iItem that was just set.
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = CXml.XmlToObj( typeof( string ), pItem.GetAttribute( "sTitle" ) );
			m_pItemSearch.m_bEventsDisabled = false;
			m_pLayout[ "pItem[Cipher]" ].Label.Text = pItem.GetAttribute( "sCipher" );
			m_pLayout[ "pItem[Unit]" ].Label.Text = pItem.GetAttribute( "sUnit" );
			// The current VAT is shown with two decimals, or empty when the item has none.
			m_pLayout[ "pItem[OutputTax]" ].Label.Text = DecimalOf( pItem, "iOutputTaxPercent" ) == null ? "" : ( (decimal)DecimalOf( pItem, "iOutputTaxPercent" ) ).ToString( "N2" );
			// The office stock is shown with four decimals; OfficeStock returns 0 when there is no
			// office.
			m_pLayout[ "pStock" ].Label.Text = OfficeStock( m_iItem ).ToString( "N4" );
			InitializeScreen();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// F5 or Return in the search box: chooses the item in CWndItems, searched by the typed text.
	/// </summary>
	public void AddItem()
	{
		try
		{
			// Item search stays disabled until both a company and an office are chosen, so F5 does
			// nothing before then.
			if( m_pItemSearch.Enabled == false )
				return;
			CWndItems pItems = CWndItems.Instance;
			// CWndItems receives the chosen office and the typed text, with its own events off
			// while the text is written.
			pItems.m_iOffice = m_pOffice.m_pValue as ValueType;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// A cancelled dialog, or one closed with no current row, clears the item fields.
			if( pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null )
			{
				ClearItem();
				InitializeScreen();
				return;
			}
			m_iItem = pItems.m_pDataGrid.CurrentRow.Cells[ "iItem" ].Value as ValueType;
			// An item picked from the list always becomes a new line, never a correction of an
			// existing row.
			m_iDocumentItem = null;
			InitializeItem();
			// Focus moves to the new VAT only if InitializeItem kept the item; it drops items the
			// server does not return.
			if( m_iItem != null )
				m_pOutputTaxPercent.Focus();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// F2: the current row goes back to the item fields to be corrected and finished again with F3.
	/// </summary>
	public void UpdateItem()
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran." ), CDebug.Error );
				return;
			}
			DataGridViewRow pRow = m_pDataGrid.CurrentRow;
			// InitializeItem reloads the row's item from the server. If the item no longer exists,
			// m_iItem becomes null and the method stops before the line number and VAT are taken
			// over.
			m_iItem = pRow.Cells[ "iItem" ].Value as ValueType;
			InitializeItem();
			if( m_iItem == null )
				return;
			// The line number and the new VAT are taken from the row only after InitializeItem has
			// succeeded, so that a cleared item leaves no stale row number behind.
			m_iDocumentItem = pRow.Cells[ "iDocumentItem" ].Value as ValueType;
			m_pOutputTaxPercent.m_pValue = pRow.Cells[ "iOutputTaxPercent" ].Value;
			InitializeScreen();
			m_pOutputTaxPercent.Focus();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// A row for the item pItem (or the row with iDocumentItem) with its new VAT.
	/// </summary>
	private DataGridViewRow ItemRow( System.Xml.XmlElement pItem, object iDocumentItem, object iOutputTaxPercent )
	{
		// A row with the same line number is looked up and overwritten; if several match, the last
		// one wins. A null line number, or one not in the grid, appends a new row. For example, a
		// line number of 3 overwrites the row holding 3.
		DataGridViewRow pRow = null;
		if( iDocumentItem != null )
			foreach( DataGridViewRow pOther in m_pDataGrid.Rows )
				if( iDocumentItem.Equals( pOther.Cells[ "iDocumentItem" ].Value ) )
					pRow = pOther;
		if( pRow == null )
			pRow = m_pDataGrid.Rows[ m_pDataGrid.Rows.Add() ];
		// The item key is taken from the XML, not from m_iItem, so rows added by "load all items"
		// get their own keys.
		pRow.Cells[ "iItem" ].Value = CXml.XmlToObj( typeof( int ), pItem.GetAttribute( "iItem" ) );
		pRow.Cells[ "iDocumentItem" ].Value = iDocumentItem;
		pRow.Cells[ "sCipher" ].Value = pItem.GetAttribute( "sCipher" );
		pRow.Cells[ "sTitle" ].Value = pItem.GetAttribute( "sTitle" );
		pRow.Cells[ "iOutputTaxPercent" ].Value = iOutputTaxPercent;
		// The Tag keeps the source XML, from which UpdateDocument reads the unit, the earlier VAT
		// and the value.
		pRow.Tag = pItem;
		return pRow;
	}

	/// <summary>
	/// F3: the item with its new VAT becomes a row (the row it was taken from with F2, if any).
	/// </summary>
	public void FinishItem()
	{
		try
		{
			System.Xml.XmlElement pItem = m_pItemSearch.Tag as System.Xml.XmlElement;
			// Both the item key and the XML stored by InitializeItem are needed; typing in the
			// search box clears the key.
			if( m_iItem == null || pItem == null )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran." ), CDebug.Error );
				m_pItemSearch.Focus();
				return;
			}
			// The new VAT must be a decimal of zero or more: 0 is accepted, while -1 or an empty
			// box is refused.
			if( !( m_pOutputTaxPercent.m_pValue is decimal ) || (decimal)m_pOutputTaxPercent.m_pValue < 0 )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "TAXEMPTY", "Novi DDV ni vnesen." ), CDebug.Error );
				m_pOutputTaxPercent.Focus();
				return;
			}
			DataGridViewRow pRow = ItemRow( pItem, m_iDocumentItem, m_pOutputTaxPercent.m_pValue );
			// The finished row becomes the current one, so that it is selected and shown.
			m_pDataGrid.CurrentCell = pRow.Cells[ "sCipher" ];
			// The fields are emptied afterwards, ready for the next item.
			ClearItem();
			InitializeScreen();
			m_pItemSearch.Focus();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// F4: the current row leaves the record.
	/// </summary>
	public void DeleteItem()
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran." ), CDebug.Error );
				return;
			}
			// Only the grid changes here; the stored record is touched only by UpdateDocument,
			// which sends the rows still in the grid.
			m_pDataGrid.Rows.Remove( m_pDataGrid.CurrentRow );
			ClearItem();
			InitializeScreen();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// F12: stores the record as a finished document of type 36 (AddDocument for a new one,
	/// UpdateDocument with its key otherwise) with its rows as Item children: the item's VAT before
	/// (iOriginalOutputTaxPercent) and after (iOutputTaxPercent), its price and its stock in the office
	/// (iAmount). On success m_iComputer and m_iSequence hold the stored record and the window closes
	/// with OK.
	/// </summary>
	public void UpdateDocument()
	{
		try
		{
			// The checks run in order (company, office, then at least one row), and focus goes to
			// the first missing input.
			if( m_pCompany.m_pValue == null )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano." ), CDebug.Error );
				m_pCompany.Focus();
				return;
			}
			if( m_pOffice.m_pValue == null )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana." ), CDebug.Error );
				m_pOffice.Focus();
				return;
			}
			if( m_pDataGrid.Rows.Count == 0 )
			{
				CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "NOITEMS", "Ni vnesenih artiklov." ), CDebug.Error );
				m_pItemSearch.Focus();
				return;
			}
			// Either key being null counts as a new record and leads to AddDocument.
			bool bAdd = m_iComputer == null || m_iSequence == null;
			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pDocument = pRequest.CreateElement( bAdd ? "AddDocument" : "UpdateDocument" );
			pRequest[ "Packet" ].AppendChild( pDocument );
			if( !bAdd )
			{
				pDocument.SetAttribute( "iComputer", CXml.ObjToXml( m_iComputer ) );
				pDocument.SetAttribute( "iSequence", CXml.ObjToXml( m_iSequence ) );
			}
			// The type, status and bBooked values are fixed; the year comes from the chosen date.
			pDocument.SetAttribute( "iType", CXml.ObjToXml( 36 ) );
			pDocument.SetAttribute( "iStatus", CXml.ObjToXml( 3 ) );
			pDocument.SetAttribute( "iCompany", CXml.ObjToXml( m_pCompany.m_pValue ) );
			pDocument.SetAttribute( "iOffice", CXml.ObjToXml( m_pOffice.m_pValue ) );
			pDocument.SetAttribute( "pCreated", CXml.ObjToXml( m_pCreated.Value ) );
			pDocument.SetAttribute( "iYear", CXml.ObjToXml( m_pCreated.Value.Year ) );
			pDocument.SetAttribute( "sNotice", CXml.ObjToXml( m_pNotice.m_pValue ) );
			pDocument.SetAttribute( "bBooked", CXml.ObjToXml( false ) );

			// Rows without a line number are numbered after the highest number already present.
			// For example, rows holding 1, 4, null and null give a starting value of 5, so the
			// empty rows get 5 and 6. The numbers are written back into the grid, so a store that
			// fails keeps them for the next try.
			int iNextItem = 1;
			foreach( DataGridViewRow pRow in m_pDataGrid.Rows )
				if( pRow.Cells[ "iDocumentItem" ].Value is int && (int)pRow.Cells[ "iDocumentItem" ].Value >= iNextItem )
					iNextItem = (int)pRow.Cells[ "iDocumentItem" ].Value + 1;
			foreach( DataGridViewRow pRow in m_pDataGrid.Rows )
			{
				if( !( pRow.Cells[ "iDocumentItem" ].Value is int ) )
					pRow.Cells[ "iDocumentItem" ].Value = iNextItem++;
				// A row with no source XML sends empty unit, earlier VAT and value.
				System.Xml.XmlElement pSource = pRow.Tag as System.Xml.XmlElement;
				System.Xml.XmlElement pItem = pRequest.CreateElement( "Item" );
				pItem.SetAttribute( "iDocumentItem", CXml.ObjToXml( pRow.Cells[ "iDocumentItem" ].Value ) );
				pItem.SetAttribute( "iItem", CXml.ObjToXml( pRow.Cells[ "iItem" ].Value ) );
				pItem.SetAttribute( "sCipher", CXml.ObjToXml( pRow.Cells[ "sCipher" ].Value ) );
				pItem.SetAttribute( "sTitle", CXml.ObjToXml( pRow.Cells[ "sTitle" ].Value ) );
				pItem.SetAttribute( "sUnit", pSource == null ? "" : pSource.GetAttribute( "sUnit" ) );
				// A row read from the stored record keeps the VAT it had before the change.
				pItem.SetAttribute( "iOriginalOutputTaxPercent", pSource == null ? "" : ( pSource.HasAttribute( "iOriginalOutputTaxPercent" ) ? pSource.GetAttribute( "iOriginalOutputTaxPercent" ) : pSource.GetAttribute( "iOutputTaxPercent" ) ) );
				pItem.SetAttribute( "iOutputTaxPercent", CXml.ObjToXml( pRow.Cells[ "iOutputTaxPercent" ].Value ) );
				pItem.SetAttribute( "iValue", pSource == null ? "" : pSource.GetAttribute( "iValue" ) );
				// The stock is worked out again for each row when storing, costing two requests
				// per row.
				pItem.SetAttribute( "iAmount", CXml.ObjToXml( OfficeStock( pRow.Cells[ "iItem" ].Value ) ) );
				pDocument.AppendChild( pItem );
			}

			CCommunicationDocument pResponse = CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
			// Send has already reported a refused request; the window stays open with the entries.
			if( pResponse == null )
				return;
			// Without a Document element in the reply, the earlier keys are kept, while the window
			// still closes with OK.
			if( pResponse[ "Packet" ][ "Document" ] != null )
			{
				m_iComputer = CXml.XmlToObj( typeof( int ), pResponse[ "Packet" ][ "Document" ].GetAttribute( "iComputer" ) ) as ValueType;
				m_iSequence = CXml.XmlToObj( typeof( int ), pResponse[ "Packet" ][ "Document" ].GetAttribute( "iSequence" ) ) as ValueType;
			}
			// Setting DialogResult on a modal window closes it and returns that result to the
			// caller.
			this.DialogResult = DialogResult.OK;
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// A stored record (m_iComputer, m_iSequence) is read (GetDocuments) into the header and the
	/// rows; then the first empty header field gets the focus.
	/// </summary>
	public void OnShown( Object oSource, EventArgs oArg )
	{
		try
		{
			// A record is read only when both keys are set; otherwise the window stays empty for a
			// new record.
			if( m_iComputer != null && m_iSequence != null )
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest[ "Packet" ].AppendChild( pRequest.CreateElement( "GetDocuments" ) );
				pRequest[ "Packet" ][ "GetDocuments" ].SetAttribute( "iComputer", CXml.ObjToXml( m_iComputer ) );
				pRequest[ "Packet" ][ "GetDocuments" ].SetAttribute( "iSequence", CXml.ObjToXml( m_iSequence ) );
				CCommunicationDocument pResponse = CManager.Send( CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
				System.Xml.XmlElement pDocument = pResponse == null ? null : pResponse[ "Packet" ][ "Document" ];
				if( pDocument != null )
				{
					// Company and office events are off during loading. InitializeOffices is
					// called explicitly to fill the office list for the loaded company before the
					// office value is set.
					m_pCompany.m_bEventsDisabled = true;
					m_pOffice.m_bEventsDisabled = true;
					m_pCompany.m_pValue = CXml.XmlToObj( typeof( int ), pDocument.GetAttribute( "iCompany" ) );
					InitializeOffices();
					m_pOffice.m_pValue = CXml.XmlToObj( typeof( int ), pDocument.GetAttribute( "iOffice" ) );
					m_pCompany.m_bEventsDisabled = false;
					m_pOffice.m_bEventsDisabled = false;
					// An empty date keeps the current one, which OnLoad set to now.
					if( pDocument.GetAttribute( "pCreated" ) != "" )
						m_pCreated.Value = (DateTime)CXml.XmlToObj( typeof( DateTime ), pDocument.GetAttribute( "pCreated" ) );
					m_pNotice.m_pValue = CXml.XmlToObj( typeof( string ), pDocument.GetAttribute( "sNotice" ) );
					foreach( System.Xml.XmlNode pNode in pDocument.ChildNodes )
					{
						System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
						if( pItem != null && pItem.Name == "Item" )
							ItemRow( pItem, CXml.XmlToObj( typeof( int ), pItem.GetAttribute( "iDocumentItem" ) ), DecimalOf( pItem, "iOutputTaxPercent" ) );
					}
				}
				else
				{
					// A record that cannot be read drops its keys, and the window then works as a
					// new record.
					m_iComputer = null;
					m_iSequence = null;
				}
			}
			// Runs after the keys are settled, so that a loaded record locks company and office.
			InitializeScreen();
			if( m_pCompany.m_pValue == null )
				m_pCompany.Focus();
			else if( m_pOffice.m_pValue == null )
				m_pOffice.Focus();
			else
				m_pItemSearch.Focus();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	public void OnKeyDown( Object oSource, KeyEventArgs oArg )
	{
		try
		{
			switch( oArg.KeyCode )
			{
				case Keys.Return:
					// Return acts only in the item search box; anywhere else it is not handled
					// here.
					if( ActiveControl == m_pItemSearch )
					{
						AddItem();
						oArg.Handled = true;
					}
					break;
				case Keys.F2:
					UpdateItem();
					oArg.Handled = true;
					break;
				case Keys.F3:
					FinishItem();
					oArg.Handled = true;
					break;
				case Keys.F4:
					DeleteItem();
					oArg.Handled = true;
					break;
				case Keys.F5:
					AddItem();
					oArg.Handled = true;
					break;
				case Keys.F12:
					UpdateDocument();
					oArg.Handled = true;
					break;
				case Keys.Escape:
					// Escape closes the window with Cancel and stores nothing.
					this.DialogResult = DialogResult.Cancel;
					oArg.Handled = true;
					break;
			}
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	public void OnSubmit( Object oSource, EventArgs oArg )
	{
		try
		{
			// "Naloži artikle iz šifranta": every item of the registry that is not in the record yet
			// becomes a row; its new VAT starts as its current one.
			if( oSource == m_pAllItems )
			{
				// Loading all items needs a company and an office, which is what the search box
				// being enabled shows.
				if( m_pItemSearch.Enabled == false )
				{
					CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "HEADEREMPTY", "Izberite podjetje in poslovalnico." ), CDebug.Error );
					return;
				}
				System.Collections.Generic.List<object> aPresent = new System.Collections.Generic.List<object>();
				foreach( DataGridViewRow pRow in m_pDataGrid.Rows )
					aPresent.Add( pRow.Cells[ "iItem" ].Value );
				// Item keys are compared as boxed ints through List.Contains, so an item already
				// in the grid is not added again.
				foreach( System.Xml.XmlElement pItem in Get( "GetItems", "Item", null, null ) )
					if( !aPresent.Contains( CXml.XmlToObj( typeof( int ), pItem.GetAttribute( "iItem" ) ) ) )
						ItemRow( pItem, null, DecimalOf( pItem, "iOutputTaxPercent" ) );
			}
			// The new VAT of the item fields goes to every selected row.
			if( oSource == m_pSelectedItemsOutputTaxPercent )
			{
				if( !( m_pOutputTaxPercent.m_pValue is decimal ) )
				{
					CDebug.Show( CTranslator.Translate( "WndAddTaxChange" + "_" + "TAXEMPTY", "Novi DDV ni vnesen." ), CDebug.Error );
					return;
				}
				// The value is set through the selected cells and then the selected rows; a row
				// reached by both loops just gets the same value again.
				foreach( DataGridViewCell pCell in m_pDataGrid.SelectedCells )
					pCell.OwningRow.Cells[ "iOutputTaxPercent" ].Value = m_pOutputTaxPercent.m_pValue;
				foreach( DataGridViewRow pRow in m_pDataGrid.SelectedRows )
					pRow.Cells[ "iOutputTaxPercent" ].Value = m_pOutputTaxPercent.m_pValue;
			}
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	public void OnValueChanged( Object oSource, EventArgs oArg )
	{
		try
		{
			// A new company offers its offices; the office chosen before goes.
			if( oSource == m_pCompany )
				InitializeOffices();
			// A change of company or office can enable or disable item search, so the screen is
			// updated.
			if( oSource == m_pCompany || oSource == m_pOffice )
				InitializeScreen();
			// A changed text in the item search box no longer names the chosen item (Return looks it up).
			if( oSource == m_pItemSearch )
				m_iItem = null;
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

	/// <summary>
	/// A double click on a row corrects it, as F2 does.
	/// </summary>
	public void OnDoubleClick( Object oSource, EventArgs oArg )
	{
		try
		{
			if( oSource == m_pDataGrid )
				UpdateItem();
		}
		catch( Exception oException )
		{
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );
		}
	}

}
