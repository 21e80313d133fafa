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
	/// Holds the one shared window that Instance creates on first access and then reuses.
	/// </summary>
	static public CWndAddTaxChange m_pInstance = null;

	/// <summary>
	/// While this and m_iSequence are both null, InitializeScreen lets the user pick the company
	/// and office. Once either is set, both choices are locked.
	/// </summary>
	public ValueType m_iComputer = null;
	public ValueType m_iSequence = null;

	public CPanel m_pLayout = null;
	/// <summary>
	/// InitializeScreen keeps the new tax percent box disabled while this is null.
	/// </summary>
	public ValueType m_iItem = null;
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
	/// Builds the whole window. Any exception is logged, mailed and shown, then swallowed, so the
	/// window can still open with some fields left null.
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
				// Each id in this markup ("pCompany", "pItem[Search]" and the rest) is looked up
				// by name below. Renaming an id here means changing the matching lookup as well.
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
				// Second layout nested in the status bar's "pShortcuts" cell, with a flexible left
				// part and a fixed 200px right part.
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
							"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
						"</tr>" +
					"</table>"
				);
				m_pLayout[ "pShortcuts" ].Controls.Add( pShortcuts );

				FlowLayoutPanel pLeft = new FlowLayoutPanel();
				pLeft.Dock = DockStyle.Fill;
				pShortcuts[ "pShortcutsLeft" ].Controls.Add( pLeft );

				FlowLayoutPanel pRight = new FlowLayoutPanel();
				pRight.Dock = DockStyle.Fill;
				// Runs right to left, so the F12 button sits at the far right edge of the bar.
				pRight.FlowDirection = FlowDirection.RightToLeft;
				pShortcuts[ "pShortcutsRight" ].Controls.Add( pRight );

				this.AddShortcutButton( pLeft, Keys.F2, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF218D", "popravi art." ) );
				this.AddShortcutButton( pLeft, Keys.F3, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2190", "zaključi art." ) );
				this.AddShortcutButton( pLeft, Keys.F4, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2192", "briši art." ) );
				this.AddShortcutButton( pLeft, Keys.F5, CTranslator.Translate( "WndAddTaxChange" + "_" + "4E13165E", "išči art." ) );

				// Of the shortcut buttons, only this one has m_bSelectable set.
				CButton pSave = this.AddShortcutButton( pRight, Keys.F12, CTranslator.Translate( "WndAddTaxChange" + "_" + "4BBF2194", "zapri zap." ) );
				pSave.m_bSelectable = true;

				m_pCreated = new CDateTimePicker();
				m_pLayout[ "pCreated" ].Controls.Add( m_pCreated );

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

				m_pNotice.ValueChanged += new EventHandler( OnValueChanged );

				m_pItemSearch = new CTextBox( typeof( string ) );
				m_pItemSearch.m_bSelectAll = true;
				m_pLayout[ "pItem[Search]" ].Controls.Add( m_pItemSearch );

				m_pItemSearch.ValueChanged += new EventHandler( OnValueChanged );

				// Typed as decimal and shown with "N2", so 22 appears with two decimals (22.00, or
				// 22,00 under a comma-decimal culture).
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
				// Several rows can be selected at once, but cells are never edited in place.
				m_pDataGrid.MultiSelect = true;
				m_pDataGrid.ReadOnly = true;
				m_pLayout[ "pDataGrid" ].Controls.Add( m_pDataGrid );

				m_pDataGrid.DoubleClick += new EventHandler( OnDoubleClick );

				{
					// The hidden iItem and iDocumentItem columns keep each row's keys with the row
					// without showing them.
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

					// Holds a decimal shown with two decimals, the same format as the new tax
					// percent box.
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
			// Shared error path used in every method: the exception's message and stack plus the
			// current stack are logged, written, mailed and shown, and the exception is not
			// rethrown.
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
	/// Returns the shared window and creates it on first use. If anything in the getter throws, it
	/// returns whatever is already stored, which can be null.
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

			return m_pInstance;
		}
	}

	/// <summary>
	/// Derives which controls are enabled from the current state. Company and office are editable
	/// only while m_iComputer and m_iSequence are both null. Item search needs both a company and
	/// an office. The tax percent box needs a chosen item. Call this again after any of these
	/// values change.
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
	/// The form is a reused instance, so every load clears the previous record's company, office,
	/// item, grid, notes and tax percent. m_iComputer, m_iSequence and m_iDocumentItem are not
	/// touched here. The lists are refilled only after the values are cleared.
	/// </summary>
	public void OnLoad( Object oSource, EventArgs oArg )
	{
		try
		{
			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_iItem = null;
			// A new record defaults to the current date and time.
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
	/// Cleanup runs inside try/finally so base disposal still happens if it throws. On the
	/// finalizer path only the base is called.
	/// </summary>
	protected override void Dispose( [MarshalAs(UnmanagedType.U1)] bool bDisposing )
	{
		if( bDisposing )
		{
			try
			{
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

}
