/*
 * Lists the stored tax clauses in a read-only grid on a single page object that the whole program
 * shares, and lets the user add, edit or delete them. InitializePage asks the server for
 * GetTaxClauses and rebuilds the grid from the reply. Add and Update pass a key to the shared
 * CWndAddTaxClause dialog through its m_iTaxClause field. After an OK they reload through
 * SelectTaxClause, which finds the affected row again by key. Delete asks for confirmation, sends
 * DeleteTaxClause, reloads and keeps the cursor near its old position. Commands come from F1 and
 * F2 on the main window, from the shared toolbar buttons through OnSubmit, and from a double click
 * on the grid.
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

partial class CPageTaxClauses : CPage
{
	/// <summary>
	/// The one shared page. It is set at the start of the constructor, so Instance returns it even
	/// if the build fails partway.
	/// </summary>
	static public CPageTaxClauses m_pInstance = null;

	public CPanel m_pLayout = null;
	/// <summary>
	/// The grid is the only place the listed clauses are kept, and the hidden iTaxClause column
	/// carries each row's key for Update, Delete and SelectTaxClause.
	/// </summary>
	public CDataGridView m_pDataGrid = null;

	public CPageTaxClauses() :
		base()
	{
		try
		{
			// A second construction returns at once and leaves that object empty, with no layout
			// and no key handler. Always go through Instance.
			if( m_pInstance != null )
				return;
			m_pInstance = this;

			this.BackColor = Color.White;
			this.Text = CTranslator.Translate( "PageTaxClauses" + "_" + "4D474B77", "Davčne klav." );
			// Subscribes to the main window's KeyDown, which every page receives. That is why
			// OnKeyDown filters by the selected page.
			CWndManager.Instance.KeyDown += new KeyEventHandler( OnKeyDown );

			{
				m_pLayout = new CPanel();
				// The cell id "pDataGrid" in this markup is the name the indexer looks up below
				// when the grid is placed, so the two must stay equal.
				m_pLayout.Initialize(
					"<table>" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pDataGrid\"></td>" +
						"</tr>" +
					"</table>"
				);
				this.Controls.Add( m_pLayout );

				m_pDataGrid = new CDataGridView();
				m_pDataGrid.AllowUserToAddRows = false;
				m_pDataGrid.AllowUserToDeleteRows = false;
				m_pDataGrid.AllowUserToResizeRows = false;
				// Together with the multiline clause column, rows grow tall enough to show the
				// whole clause text.
				m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
				m_pDataGrid.ReadOnly = true;
				m_pLayout[ "pDataGrid" ].Controls.Add( m_pDataGrid );

				m_pDataGrid.DoubleClick += new EventHandler( OnDoubleClick );
				{
					// The column names are the keys used by Cells[...] and Columns[...] throughout
					// this class, and CreateCells in InitializePage fills cells by position in
					// this same order, so adding or reordering columns must be matched there.
					CDataGridViewTextBoxColumn col = new CDataGridViewTextBoxColumn( "iTaxClause", "iTaxClause", typeof( int ), null );
					col.Visible = false;
					m_pDataGrid.Columns.Add( col );
	
					col = new CDataGridViewTextBoxColumn( "sTitle", CTranslator.Translate( "PageTaxClauses" + "_" + "4D474697", "Naziv" ), typeof( string ), null );
					col.Width = 160;
					m_pDataGrid.Columns.Add( col );

					col = new CDataGridViewTextBoxColumn( "sTaxClause", CTranslator.Translate( "PageTaxClauses" + "_" + "4D47442C", "Klavzula" ), typeof( string ), null );
					col.m_bFill = true;
					col.m_bMultiLine = true;
					m_pDataGrid.Columns.Add( col );

					// InitializePage converts the iTaxPercent attribute to decimal, which matches
					// this column's value type.
					col = new CDataGridViewTextBoxColumn( "iTaxPercent", CTranslator.Translate( "PageTaxClauses" + "_" + "4D475307", "DDV %" ), typeof( decimal ), "N2" );
					col.Width = 70;
					m_pDataGrid.Columns.Add( col );
				}

				CPanel pShortcuts = new CPanel();
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcuts\"></td>" +
						"</tr>" +
					"</table>"
				);
				// The shortcut bar is not added to this page's own controls. It is handed over
				// through m_pShortcutsContainer.
				m_pShortcutsContainer = pShortcuts;

				FlowLayoutPanel pPanel = new FlowLayoutPanel();
				pPanel.Dock = DockStyle.Fill;
				pShortcuts[ "pShortcuts" ].Controls.Add( pPanel );

				// F1 and F2 match the cases handled in OnKeyDown. Delete has a toolbar button but
				// no key.
				CWndManager.Instance.AddShortcutButton( pPanel, Keys.F1, CTranslator.Translate( "PageTaxClauses" + "_" + "ADDLOWER", "dodaj" ) );
				CWndManager.Instance.AddShortcutButton( pPanel, Keys.F2, CTranslator.Translate( "PageTaxClauses" + "_" + "UPDATELOWER", "popravi" ) );
			}
		}
		catch( Exception oException )
		{
			// Builds the report from the exception's message and stack plus the current stack,
			// then logs, writes, mails and shows it without rethrowing, so a failed build leaves a
			// page with some fields possibly null.
			String sError = oException.Message + "(" + oException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			CDebug.Show( sError, CDebug.Error );

		}

	}

	/// <summary>
	/// Runs only from Dispose when disposing, and its body is empty, so disposal does nothing
	/// beyond the base.
	/// </summary>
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
	/// Hides the base Instance with new. Because the constructor catches its own exceptions, the
	/// getter normally returns an object even when the build failed partway.
	/// </summary>
	public static new CPageTaxClauses Instance
	{
		get
		{
			try
			{
				if( m_pInstance == null )
					m_pInstance = new CPageTaxClauses();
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
	/// Lists every stored clause (GetTaxClauses), sorted by title.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// The rows are cleared before the request, so a null response leaves an empty grid
			// rather than the old rows.
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument oRequest = new CCommunicationDocument();
			oRequest[ "Packet" ].AppendChild( oRequest.CreateElement( "GetTaxClauses" ) );
			CCommunicationDocument oResponse = CManager.Send( CManager.m_pSession, oRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
			if( oResponse == null )
				return;

			// Rows are gathered first and added in one AddRange, then sorted once, instead of
			// being added and sorted one by one.
			System.Collections.Generic.List<DataGridViewRow> oRows = new System.Collections.Generic.List<DataGridViewRow>();
			foreach( System.Xml.XmlNode oNode in oResponse[ "Packet" ].ChildNodes )
			{
				System.Xml.XmlElement oClause = oNode as System.Xml.XmlElement;
				// Only element children named TaxClause become rows, and any other node in the
				// reply is skipped.
				if( oClause == null || oClause.Name != "TaxClause" )
					continue;

				DataGridViewRow oRow = new DataGridViewRow();
				oRow.CreateCells( m_pDataGrid,
					CXml.XmlToObj( typeof( int ), oClause.GetAttribute( "iTaxClause" ) ),
					CXml.XmlToObj( typeof( string ), oClause.GetAttribute( "sTitle" ) ) as String,
					CXml.XmlToObj( typeof( string ), oClause.GetAttribute( "sTaxClause" ) ) as String,
					CXml.XmlToObj( typeof( decimal ), oClause.GetAttribute( "iTaxPercent" ) ) );
				oRows.Add( oRow );
			}
			m_pDataGrid.Rows.AddRange( oRows.ToArray() );
			// After sorting, row order no longer follows the reply, which is why SelectTaxClause
			// searches by key and not by position.
			m_pDataGrid.Sort( m_pDataGrid.Columns[ "sTitle" ], System.ComponentModel.ListSortDirection.Ascending );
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
	/// Reloads the list and puts the current cell on the clause iTaxClause.
	/// </summary>
	public void SelectTaxClause( Object iTaxClause )
	{
		try
		{
			this.InitializePage();
			// The match uses Equals on boxed values, so the key must have the same boxed type as
			// the cell, which holds an int from XmlToObj. A boxed long 7 would not match an int 7.
			// With a null key nothing matches and the current cell stays where the reload left it.
			for( int i = 0; i < m_pDataGrid.Rows.Count; i++ )
				if( iTaxClause != null && iTaxClause.Equals( m_pDataGrid.Rows[ i ].Cells[ "iTaxClause" ].Value ) )
				{
					// The current cell goes on the visible sTitle column, because WinForms refuses
					// a hidden cell such as iTaxClause as the current cell.
					m_pDataGrid.CurrentCell = m_pDataGrid[ "sTitle", i ];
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

	public void Add()
	{
		try
		{
			// A null key opens the dialog for a new clause.
			CWndAddTaxClause.Instance.m_iTaxClause = null;
			// After OK the key is read back from the dialog's m_iTaxClause, so whatever the dialog
			// left there decides which row ends up selected.
			if( CWndAddTaxClause.Instance.ShowDialog() == DialogResult.OK )
				this.SelectTaxClause( CWndAddTaxClause.Instance.m_iTaxClause );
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
	/// This hides Control.Update with new, so the method runs only through a CPageTaxClauses
	/// reference. Called through a Control or base reference, Update repaints instead.
	/// </summary>
	public new void Update()
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "PageTaxClauses" + "_" + "NOTSELECTED", "Davčna klavzula ni izbrana." ), CDebug.Error );
				return;
			}
			Object iTaxClause = m_pDataGrid.CurrentRow.Cells[ "iTaxClause" ].Value;

			// A boxed int passes through the ValueType cast unchanged, while an empty key cell
			// gives null, which the dialog receives the same way Add passes it.
			CWndAddTaxClause.Instance.m_iTaxClause = iTaxClause as ValueType;
			// The key read before the dialog is reused for reselection, since editing does not
			// change a clause's key.
			if( CWndAddTaxClause.Instance.ShowDialog() == DialogResult.OK )
				this.SelectTaxClause( iTaxClause );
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

	public void Delete()
	{
		try
		{
			if( m_pDataGrid.CurrentRow == null )
			{
				CDebug.Show( CTranslator.Translate( "PageTaxClauses" + "_" + "NOTSELECTED", "Davčna klavzula ni izbrana." ), CDebug.Error );
				return;
			}
			Object iTaxClause = m_pDataGrid.CurrentRow.Cells[ "iTaxClause" ].Value;

			if( CDebug.Question( CTranslator.Translate( "PageTaxClauses" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati davčno klavzulo?" ), CDebug.Warning, false ) == false )
				return;

			CCommunicationDocument oRequest = new CCommunicationDocument();
			oRequest[ "Packet" ].AppendChild( oRequest.CreateElement( "DeleteTaxClause" ) );
			oRequest[ "Packet" ][ "DeleteTaxClause" ].SetAttribute( "iTaxClause", CXml.ObjToXml( iTaxClause ) );
			CCommunicationDocument oResponse = CManager.Send( CManager.m_pSession, oRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false ) as CCommunicationDocument;
			// Send has already reported a failure; the list stays as it was.
			if( oResponse == null )
				return;

			// The index is taken before the reload and clamped afterwards. Deleting index 4 of 5
			// rows leaves 4 rows, and Math.Min(4, 3) selects the new last row. Because the list is
			// re-sorted, the row at that index is simply whatever now sits there.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			this.InitializePage();
			// When the last clause is deleted, the grid is empty and no cell is selected, which
			// avoids indexing row -1.
			if( m_pDataGrid.Rows.Count > 0 )
				m_pDataGrid.CurrentCell = m_pDataGrid[ "sTitle", Math.Min( iIndex, m_pDataGrid.Rows.Count - 1 ) ];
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

	public override void InitializeButtons()
	{
		try
		{
			// The base runs first, so these three buttons end up shown whatever the base set.
			base.InitializeButtons();
			// Buttons are found by control Name. A missing name returns null, and the call then
			// throws into the catch below.
			CWndManager.Instance.m_pToolbarButtons.Controls[ "Add" ].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls[ "Delete" ].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls[ "Update" ].Show();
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
			// Skips keys already consumed by another handler, and keys pressed while another page
			// is selected. Setting Handled below stops later handlers acting on the same key.
			if( oArg.Handled )
				return;

			if( m_pParent == null || m_pParent.SelectedPage != this )
				return;

			// Only F1 and F2 are claimed here. Any other key stays unhandled for the other pages
			// and handlers listening on the same event.
			switch( oArg.KeyCode )
			{
				case Keys.F1:
				{
					this.Add();
					oArg.Handled = true;
					break;
				}
				case Keys.F2:
				{
					this.Update();
					oArg.Handled = true;
					break;
				}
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

	public override void OnSubmit( Object oSource, EventArgs oArg )
	{
		try
		{
			if( m_pParent == null || m_pParent.SelectedPage != this )
				return;

			// The toolbar buttons are shared by all pages, so the action is chosen by comparing
			// the sender with each button. The base handler still runs afterwards.
			if( oSource == CWndManager.Instance.m_pToolbarButtons.Controls[ "Add" ] )
				this.Add();
			// These are separate ifs rather than else-if, but a sender can equal at most one of
			// the three buttons, so at most one action runs.
			if( oSource == CWndManager.Instance.m_pToolbarButtons.Controls[ "Delete" ] )
				this.Delete();
			if( oSource == CWndManager.Instance.m_pToolbarButtons.Controls[ "Update" ] )
				this.Update();

			// The base handler runs for every sender once this page is selected, including senders
			// already handled above.
			base.OnSubmit( oSource, oArg );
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

	public void OnDoubleClick( Object oSource, EventArgs oArg )
	{
		try
		{
			// Double-clicking the grid does the same as F2.
			if( oSource == m_pDataGrid )
				this.Update();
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
	/// Cleanup runs inside try/finally, so base disposal still happens if it throws. The finalizer
	/// path goes straight to the base.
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
