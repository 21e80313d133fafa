/*
 * Shows the registered countries in a read-only grid filled from the server's GetCountries reply.
 * It opens the shared CWndAddCountry dialog to add a country or edit one, and sends DeleteCountry
 * to remove the selected one. One page object is kept in m_pInstance and reached through Instance.
 * Actions come from F1 and F2 on the window manager's key events, from the toolbar buttons through
 * OnSubmit, or from a grid double-click. Each action that succeeds calls InitializePage to reload
 * the whole list and then reselects a row, using the dialog's m_sCountry both to choose add or
 * edit mode and to find the saved row.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Management;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Xml.Schema;

partial class CPageCountries : CPage
{
	/// <summary>
	/// Set at the start of the constructor, before any control is built, so a page whose
	/// construction throws midway is still the object Instance returns.
	/// </summary>
	public static CPageCountries m_pInstance;

	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;

	public CPageCountries()
	{
		// Both the normal path and the catch set this, so the finally disposes the page only when
		// an exception escapes the catch block itself.
		bool bCreated=false;

		try
		{
			// A later construction returns here without building anything, so it yields a page
			// with no controls while m_pInstance keeps the first; callers go through Instance.
			if(m_pInstance!=null)
			{
				bCreated=true;
				return;
			}
			m_pInstance=this;

			BackColor=Color.White;
			Text=CTranslator.Translate("PageCountries_4D248DF5","Države");

			//mesages

			CWndManager.Instance.KeyDown+=OnKeyDown;

			// The layout has a single cell, pDataGrid, that fills the page; the grid is added into
			// that cell by its id.
			m_pLayout=new CPanel();
			m_pLayout.Initialize(
				"<table>"+
					"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>"+
				"</table>");
			Controls.Add(m_pLayout);

			m_pDataGrid=new CDataGridView();
			m_pDataGrid.AllowUserToAddRows=false;
			m_pDataGrid.AllowUserToDeleteRows=false;
			m_pDataGrid.AllowUserToResizeRows=false;
			// The grid takes no user edits, adds or deletes, so every change goes through the
			// dialog or DeleteCountry and the grid only mirrors the server's list.
			m_pDataGrid.ReadOnly=true;
			m_pDataGrid.DoubleClick+=OnDoubleClick;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			//columns

			CDataGridViewTextBoxColumn pColumn10=new CDataGridViewTextBoxColumn("sCountry","ISO",typeof(string),null);
			pColumn10.Width=70;
			pColumn10.m_bMarked=true;
			pColumn10.m_bSortable=true;
			m_pDataGrid.Columns.Add(pColumn10);

			// The column names sCountry and sTitle match the attribute names of each Country
			// element, and Add, Update and Delete look cells up by these names.
			CDataGridViewTextBoxColumn pColumn11=new CDataGridViewTextBoxColumn("sTitle",CTranslator.Translate("PageCountries_4D248E30","Država"),typeof(string),null);
			pColumn11.Width=220;
			pColumn11.m_bSortable=true;
			m_pDataGrid.Columns.Add(pColumn11);

			//shortcuts

			CPanel pShortcutsLayout=new CPanel();
			pShortcutsLayout.Initialize(
				"<table bgcolor=\"#808080\">"+
					"<tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr>"+
				"</table>");
			// The shortcut strip is handed to the base page through m_pShortcutsContainer; this
			// constructor does not add it to its own controls.
			m_pShortcutsContainer=pShortcutsLayout;

			FlowLayoutPanel pShortcutsContainer2=new FlowLayoutPanel();
			pShortcutsContainer2.Dock=DockStyle.Fill;
			pShortcutsLayout["pShortcuts"].Controls.Add(pShortcutsContainer2);

			// These buttons match the keys that OnKeyDown maps to Add and Update.
			CWndManager.Instance.AddShortcutButton(pShortcutsContainer2,Keys.F1,CTranslator.Translate("PageCountries_ADDLOWER","dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcutsContainer2,Keys.F2,CTranslator.Translate("PageCountries_UPDATELOWER","popravi"));

			bCreated=true;
		}
		catch(Exception e)
		{
			string sMessage=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report",sMessage);
			CDebug.Show(sMessage,CDebug.Error);
			bCreated=true;
		}
		finally
		{
			if(!bCreated)
				Dispose(true);
		}
	}

	//--------------------

	public static CPageCountries Instance
	{
		// Creates the page on first use and afterwards returns the same object; errors from
		// construction are reported here and the getter still returns m_pInstance.
		get
		{
			String sError = "";

			//instance

			try
			{
				if(m_pInstance==null)
					m_pInstance=new CPageCountries();
			}
			catch(Exception e)
			{
				sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report",sError);
				CDebug.Show(sError,CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public override void InitializePage()
	{
		String sError = "";
		try
		{
			System.Xml.XmlElement pElement;

			//rows

			m_pDataGrid.Rows.Clear();
			// The rows are cleared before the request, so if the request fails the grid stays
			// empty and the catch reports the error.
			CCommunicationDocument pDocument2=new CCommunicationDocument();
			// Sent without an sCountry attribute; the reply is read here as the full list of
			// Country elements.
			pDocument2["Packet"].AppendChild(pDocument2.CreateElement("GetCountries"));
			CCommunicationDocument pDocument3=CManager.Send(CManager.m_pSession,pDocument2,
				CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,
				true,false,true,false) as CCommunicationDocument;
			// Rows are gathered first and added with one AddRange call rather than one at a time.
			List<DataGridViewRow> pRows=new List<DataGridViewRow>();
			// Each step casts with as XmlElement, so the walk ends at the first child that is not
			// an element, such as a text or comment node; other elements than Country are skipped.
			pElement=pDocument3["Packet"].FirstChild as System.Xml.XmlElement;
			while(pElement!=null)
			{
				if(pElement.Name!="Country")
				{
					pElement=pElement.NextSibling as System.Xml.XmlElement;
					continue;
				}

				System.Xml.XmlElement pCountry=pElement;

				DataGridViewRow pRow=new DataGridViewRow();
				// Cell values follow column order, code then title; a Country element without
				// either attribute throws before any row is added, leaving the grid empty.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(string),pCountry.Attributes["sCountry"].Value) as string,
					CXml.XmlToObj(typeof(string),pCountry.Attributes["sTitle"].Value) as string
					);
				pRows.Add(pRow);
				pElement=pElement.NextSibling as System.Xml.XmlElement;
			}

			m_pDataGrid.Rows.AddRange(pRows.ToArray());
			// The list is shown sorted by title ascending after every reload, so a row's index
			// afterwards is its place in title order.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"],ListSortDirection.Ascending);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public override void InitializeButtons()
	{
		String sError = "";
		try
		{
			// The base call runs first, so these three buttons are shown on top of the state it
			// sets; their names are the ones OnSubmit compares against.
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void Add()
	{
		String sError = "";
		try
		{
			// Null puts the dialog in add mode; on OK the dialog's Submit has replaced it with the
			// saved code, which the loop below searches for.
			CWndAddCountry.Instance.m_sCountry=null;
			if(CWndAddCountry.Instance.ShowDialog()==DialogResult.OK)
			{
				// After the reload the new row's title cell is made current; if the code is not
				// found, the selection stays where the reload left it.
				InitializePage();
				for(int i=0;i<m_pDataGrid.Rows.Count;i++)
					if(m_pDataGrid.Rows[i].Cells["sCountry"].Value as string==CWndAddCountry.Instance.m_sCountry)
					{
						m_pDataGrid.CurrentCell=m_pDataGrid["sTitle",i];
						break;
					}
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void Update()
	{
		String sError = "";
		try
		{
			// An empty grid has no current row; the message is shown and no dialog opens.
			if(m_pDataGrid.CurrentRow==null)
			{
				CDebug.Show(CTranslator.Translate("PageCountries_4D248E98","Država ni izbrana."),CDebug.Error);
				return;
			}
			// The code is captured before the dialog opens, because InitializePage rebuilds every
			// row and the search afterwards needs it.
			String sCountry=m_pDataGrid.CurrentRow.Cells["sCountry"].Value as string;

			// A non-null code opens the dialog in edit mode, with the combo locked to this
			// country.
			CWndAddCountry.Instance.m_sCountry=sCountry;
			if(CWndAddCountry.Instance.ShowDialog()==DialogResult.OK)
			{
				InitializePage();
				for(int i=0;i<m_pDataGrid.Rows.Count;i++)
					if(m_pDataGrid.Rows[i].Cells["sCountry"].Value as string==sCountry)
					{
						m_pDataGrid.CurrentCell=m_pDataGrid["sTitle",i];
						break;
					}
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void Delete()
	{
		String sError = "";
		try
		{
			if(m_pDataGrid.CurrentRow==null)
			{
				CDebug.Show(CTranslator.Translate("PageCountries_4D248E98","Država ni izbrana."),CDebug.Error);
				return;
			}
			String sCountry=m_pDataGrid.CurrentRow.Cells["sCountry"].Value as string;

			// Answering no, or closing the question, leaves the registry untouched.
			if(CDebug.Question(CTranslator.Translate("PageCountries_DELETEQUESTION","Ali ste prepričani, da želite izbrisati državo?"),CDebug.Warning,false)==false)
				return;

			CCommunicationDocument pDocument2=new CCommunicationDocument();
			pDocument2["Packet"].AppendChild(pDocument2.CreateElement("DeleteCountry"));
			pDocument2["Packet"]["DeleteCountry"].SetAttribute("sCountry",CXml.ObjToXml(sCountry));
			CCommunicationDocument pDocument3=CManager.Send(CManager.m_pSession,pDocument2,
				CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,
				true,false,true,false) as CCommunicationDocument;
			// Send has already reported a failed request, and the list stays as it was.
			if(pDocument3==null)
				return;

			// The grid is reloaded, and the current cell goes to the row that now stands where the
			// deleted one was.
			int iIndex=m_pDataGrid.CurrentRow.Index;
			// The index is read before the reload because InitializePage clears all rows. Example:
			// with five rows, deleting the last at index 4 leaves four, and Math.Min(4,3) picks
			// index 3; deleting index 1 picks the row that moved up into index 1.
			InitializePage();
			// An empty list after the delete leaves no cell to select.
			if(m_pDataGrid.Rows.Count>0)
				m_pDataGrid.CurrentCell=m_pDataGrid["sTitle",Math.Min(iIndex,m_pDataGrid.Rows.Count-1)];
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void OnKeyDown(Object pSender,KeyEventArgs pArguments)
	{
		String sError = "";
		try
		{
			// The handler is attached to the window manager's KeyDown, so it acts only while this
			// page is its parent's selected page and no earlier handler took the key.
			if(pArguments.Handled || m_pParent==null || m_pParent.SelectedPage!=this)
				return;

			switch(pArguments.KeyCode)
			{
			// F1 and F2 mirror the shortcut buttons; Delete has no key here and is reached through
			// OnSubmit.
			case Keys.F1: Add(); pArguments.Handled=true; break;
			case Keys.F2: Update(); pArguments.Handled=true; break;
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public override void OnSubmit(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			if(m_pParent==null || m_pParent.SelectedPage!=this)
				return;

			// The sender is compared by reference with the three named toolbar buttons;
			// base.OnSubmit runs afterwards whether or not one of them matched.
			if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				Add();
			if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				Delete();
			if(pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				Update();

			base.OnSubmit(pSender,pArguments);
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void OnDoubleClick(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			// Only double-clicks on the grid open the editor; with no current row Update shows its
			// message instead.
			if(pSender==m_pDataGrid)
				Update();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}
}
