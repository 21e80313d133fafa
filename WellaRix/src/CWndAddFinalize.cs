/*
 * Closes the cash registers: the dialog lists one row per day, office and cash register that has
 * receipts of type CCommon.DOCUMENT_RECEIPT not yet marked bFinalized, with each row's receipts
 * kept in its Tag. OnLoad empties the grid and OnShown fills it with every row ticked; the
 * status-bar buttons change the ticks or run FinalizeCashiers. For each ticked row, closing sends
 * AddDocument, built by AppendFinalize from the receipts, and then UpdateDocument marking them
 * finalized. The information variant only previews the combined closing through PrintCallBack.
 * Escape ends the dialog with Abort and a complete closing ends it with OK; one window is kept in
 * m_pInstance.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management;


//
///CWndAddFinalize
//
partial class CWndAddFinalize : CWindow
{
	/// <summary>
	/// Prefix of every translation key of this window, e.g. "WndAddFinalize_DATE".
	/// </summary>
	private const string LogicalName = "WndAddFinalize";

	/// <summary>
	/// Set by the first construction; any later construction returns before building controls.
	/// </summary>
	public static CWndAddFinalize	m_pInstance;

	public CDataGridView			m_pDataGrid;

	public CPanel					m_pLayout;
	public CButton					m_pInfoFinalize;
	public CButton					m_pFinalize;
	/// <summary>
	/// Collects the five status-bar buttons in the order they were created.
	/// </summary>
	public ArrayList						m_aShortcuts;
	public CButton					m_pSelectAll;
	public CButton					m_pUnselectAll;
	public CButton					m_pSelectPreviousDays;


//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------		
	public CWndAddFinalize()
	{
		try
		{
			if (m_pInstance != null)
				return;

			m_pInstance = this;
			
			Size = new Size(770, 570);

			Text = CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF1DD9", "Zaključek blagajne");
	
			// WinForms raises Load before Shown: the grid is emptied first and then filled once
			// the window is visible.
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);
		
			m_pLayout=new CPanel();
			// The grid fills the window above a 30px grey status row that holds the shortcut
			// panel.
			m_pLayout.Initialize(
				"<table>" + 
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pDataGrid\">" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");

			Controls.Add(m_pLayout);
		
			
			// The left cell takes the selection buttons. The right cell, 200px wide, flows right
			// to left, so the first button added, m_pFinalize, ends up rightmost.
			CPanel pShortcuts=new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" + 
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\">" +
						"</td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\">" +
						"</td>" +
					"</tr>" +
				"</table>");
			
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			m_aShortcuts = new ArrayList();   
			
			FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
			pShortcutsLeft.Dock=DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
			// These buttons have no key (null). OnSubmit tells them apart by reference.
			m_pSelectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BFE", "označi vse"));
			m_pSelectAll.Width = 100;
			m_pSelectAll.m_bSelectable = true;
			m_aShortcuts.Add(m_pSelectAll);
			m_pUnselectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BFC", "odznači vse"));
			m_pUnselectAll.Width = 100;
			m_pUnselectAll.m_bSelectable = true;
			m_aShortcuts.Add(m_pUnselectAll);
			m_pSelectPreviousDays = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4E8C0BF7", "označi samo pretekle dneve"));
			m_pSelectPreviousDays.Width = 100;
			m_pSelectPreviousDays.m_bSelectable = true;
			m_aShortcuts.Add(m_pSelectPreviousDays);

			FlowLayoutPanel pShortcutsRight=new FlowLayoutPanel();
			pShortcutsRight.Dock=DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
			m_pFinalize = AddShortcutButton(pShortcutsRight, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF212F", "zaključek"));
			m_pFinalize.m_bSelectable = true;
			m_aShortcuts.Add(m_pFinalize);
			m_pInfoFinalize = AddShortcutButton(pShortcutsRight, null, CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF2132", "info zaključek"));
			m_pInfoFinalize.Width = 100;
			m_pInfoFinalize.m_bSelectable = true;
			m_aShortcuts.Add(m_pInfoFinalize);

			m_pDataGrid=new CDataGridView();
			m_pDataGrid.Dock=DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows=false;
			m_pDataGrid.AllowUserToDeleteRows=false;
			m_pDataGrid.AllowUserToResizeRows=false;
			// The grid is editable, but every column except the bFinalize tick is read-only below.
			m_pDataGrid.ReadOnly=false;
			
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The hidden iOffice and iCashier columns come first. InitializeDataGrid adds rows by
			// position in this column order: iOffice, iCashier, bFinalize, company, office, cash
			// register, date.
			CDataGridViewTextBoxColumn colzaposlovalnico = new CDataGridViewTextBoxColumn("iOffice", "iOffice", typeof(int), null);
			colzaposlovalnico.Visible = false;
			m_pDataGrid.Columns.Add(colzaposlovalnico);

			CDataGridViewTextBoxColumn colzablagajno = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(int), null);
			colzablagajno.Visible = false;
			m_pDataGrid.Columns.Add(colzablagajno);
			
			// The only editable column; FinalizeCashiers acts on rows whose tick holds true.
			CDataGridViewCheckBoxColumn colchzaposlovalnico = new CDataGridViewCheckBoxColumn("bFinalize", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "4BBF27F8", "Zaključi"));
			colchzaposlovalnico.Width = 70;
			colchzaposlovalnico.ReadOnly = false;
			m_pDataGrid.Columns.Add(colchzaposlovalnico);

			CDataGridViewTextBoxColumn coliCompany = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "COMPANY", "Podjetje"), typeof(string), null);
			coliCompany.Width = 160;
			coliCompany.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliCompany);

			CDataGridViewTextBoxColumn coliOffice = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "OFFICE", "Poslovalnica"), typeof(string), null);
			coliOffice.Width = 160;
			coliOffice.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliOffice);

			CDataGridViewTextBoxColumn coliCashier = new CDataGridViewTextBoxColumn("sCashierTitle", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "CASHIER", "Blagajna"), typeof(string), null);
			coliCashier.m_bFill = true;
			coliCashier.ReadOnly = true;
			m_pDataGrid.Columns.Add(coliCashier);

			// The date of the row's day with no time. Select previous days and the information
			// date range read it as DateTime.
			CDataGridViewTextBoxColumn colID2 = new CDataGridViewTextBoxColumn("pDate", CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			colID2.Width = 100;
			colID2.ReadOnly = true;
			m_pDataGrid.Columns.Add(colID2);

		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}


//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------		
	public static CWndAddFinalize Instance
	{
		get
		{
			try
			{
				// The constructor stores itself first, so a half-built window is still returned
				// when building fails.
				if (m_pInstance == null)
					m_pInstance = new CWndAddFinalize();
			}
			catch (Exception e)
			{
				string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
								
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	protected override void Dispose(bool bDisposing)
	{
		// During finalization only the base class is called.
		if(!bDisposing)
		{
			base.Dispose(false);
			return;
		}

		try
		{
			Cleanup();			
		}
		finally
		{
			// The base dispose runs even if Cleanup throws.
			base.Dispose(bDisposing);
		}
	}
	
	//  --------------------------------------------------------------------------------
	///	<summary>
	///	</summary>
	//  --------------------------------------------------------------------------------
	private void Cleanup()
	{
		try
		{			
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		try
		{			
			switch(pArgs.KeyCode)
			{
				case Keys.Escape:
				{
					// Setting DialogResult on a form shown modally closes it; the caller sees
					// Abort.
					DialogResult = System.Windows.Forms.DialogResult.Abort;
					pArgs.Handled=true;
					
					break;
				}
			}
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public void OnShown(object pSender, EventArgs pArgs)
	{
		try
		{			
			// DoEvents lets the window paint before the blocking request. The grid is then filled
			// with every row ticked.
			Application.DoEvents();			
			InitializeDataGrid(true, true);
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	Each showing starts with an empty grid: OnShown fills it once the window is on the screen.
///	</summary>
//  --------------------------------------------------------------------------------
	public void OnLoad(object pSender, EventArgs pArgs)
	{
		try
		{
			m_pDataGrid.Rows.Clear();
			ActiveControl = m_pDataGrid;
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	With bFetchData the grid is filled anew: one row for each cash register and day that has
///	issued receipts (documents of type 1) not yet closed (bFinalized), the day's receipts kept in
///	the row's Tag. Every row's Zaključi tick is then set to bFinalize.
///	</summary>
//  --------------------------------------------------------------------------------
	public void InitializeDataGrid(bool bFetchData, bool bFinalize)
	{
		try
		{
			if (bFetchData)
			{
				m_pDataGrid.Rows.Clear();

				// A single request carries four commands, so the reply's Packet mixes Company,
				// Office, Cashier and Document children.
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_RECEIPT));
				// The same iStatus value 3 that AppendFinalize writes on the closing.
				pRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
				CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// Returning here also skips the tick loop, leaving the grid empty from the Clear
				// above.
				if (pReply == null)
					return;

				// Titles by "Company.1", "Office.1", "Cashier.1"; the company of each office.
				Hashtable pTitles = new Hashtable();
				Hashtable pOfficesCompanies = new Hashtable();
				// The rows by day, office and cash register, in that order.
				SortedList pRows = new SortedList(StringComparer.Ordinal);
				foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
				{
					System.Xml.XmlElement pElement = pNode as System.Xml.XmlElement;
					if (pElement == null)
						continue;
					if (pElement.Name == "Company" || pElement.Name == "Office" || pElement.Name == "Cashier")
					{
						// GetAttribute("i" + Name) reads e.g. iOffice, so an Office with iOffice 4
						// is stored under "Office.4".
						pTitles[pElement.Name + "." + pElement.GetAttribute("i" + pElement.Name)] = pElement.GetAttribute("sTitle");
						if (pElement.Name == "Office")
							pOfficesCompanies[pElement.GetAttribute("iOffice")] = pElement.GetAttribute("iCompany");
						continue;
					}
					// A receipt counts as open unless bFinalized reads as true; a missing
					// attribute leaves it open.
					if (pElement.Name != "Document" || true.Equals(CXml.XmlToObj(typeof(bool), pElement.GetAttribute("bFinalized"))))
						continue;
					object pCreated = CXml.XmlToObj(typeof(DateTime), pElement.GetAttribute("pCreated"));
					// A receipt without a readable pCreated has no day and is left out.
					if (pCreated == null)
						continue;
					object iOffice = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice"));
					object iCashier = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCashier"));
					// Office 4 gives "000000004" and cash register 12 gives "000000012", after the
					// yyyyMMdd day. The padding to nine digits makes ordinal order follow numeric
					// order, so office 10 sorts after office 9. A missing id becomes an empty
					// part, which sorts first.
					string sKey = ((DateTime)pCreated).ToString("yyyyMMdd") + "." + (iOffice == null ? "" : ((int)iOffice).ToString("D9")) + "." + (iCashier == null ? "" : ((int)iCashier).ToString("D9"));
					// Receipts with the same key share one row, and its receipt list grows.
					object[] aRow = pRows[sKey] as object[];
					if (aRow == null)
					{
						string sCompany = pElement.GetAttribute("iCompany");
						// The company comes from the receipt itself, else from its office's
						// company. When neither is known, the title lookup "Company." gives null.
						if (sCompany == "" && pOfficesCompanies[pElement.GetAttribute("iOffice")] != null)
							sCompany = pOfficesCompanies[pElement.GetAttribute("iOffice")] as string;
						// Slots 0 to 5 fill the columns after the tick, the date is cut to
						// midnight, and slot 6 is the list of receipts for the Tag.
						aRow = new object[] { iOffice, iCashier, pTitles["Company." + sCompany], pTitles["Office." + pElement.GetAttribute("iOffice")], pTitles["Cashier." + pElement.GetAttribute("iCashier")], ((DateTime)pCreated).Date, new ArrayList() };
						pRows[sKey] = aRow;
					}
					((ArrayList)aRow[6]).Add(pElement);
				}

				foreach (object[] aRow in pRows.Values)
				{
					// Rows are added in key order: by day, then office, then cash register.
					int iRow = m_pDataGrid.Rows.Add(aRow[0], aRow[1], bFinalize, aRow[2], aRow[3], aRow[4], aRow[5]);
					m_pDataGrid.Rows[iRow].Tag = aRow[6];
				}
			}

			// This loop also runs without fetching; select all and unselect all use it to reset
			// every tick.
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
				pRow.Cells["bFinalize"].Value = bFinalize;
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	The buttons of the status bar: tick all rows, none, or only the days before today; close the
///	ticked ones, or show their closing as information only.
///	</summary>
//  --------------------------------------------------------------------------------
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pSelectAll)
				InitializeDataGrid(false, true);
			else if (pSender == m_pUnselectAll)
				InitializeDataGrid(false, false);
			else if (pSender == m_pSelectPreviousDays)
			{
				// Only days before today are ticked; today's rows and rows without a DateTime date
				// are unticked.
				foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
					pRow.Cells["bFinalize"].Value = pRow.Cells["pDate"].Value is DateTime && (DateTime)pRow.Cells["pDate"].Value < DateTime.Today;
			}
			else if (pSender == m_pFinalize)
				FinalizeCashiers(false);
			else if (pSender == m_pInfoFinalize)
				FinalizeCashiers(true);

			// The base handler runs after every button, matched or not.
			base.OnSubmit(pSender, pArgs);
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	Closes each ticked row: its receipts are summed up in a closing (AddDocument of type 7) and
///	then marked closed (UpdateDocument with bFinalized), after which the window ends with OK.
///	With bInfo the ticked rows are only summed up together and shown in the print preview as
///	"Info zaključek" over their days; nothing is stored.
///	</summary>
//  --------------------------------------------------------------------------------
	public void FinalizeCashiers(bool bInfo)
	{
		try
		{
			// EndEdit commits a checkbox still being edited, so a tick clicked just before
			// pressing the button is seen in Value.
			m_pDataGrid.EndEdit();

			if (m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "NORECEIPTS", "Ni nezaključenih računov."), CDebug.Error);
				return;
			}
			ArrayList aRows = new ArrayList();
			// true.Equals skips empty or non-bool ticks.
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
				if (true.Equals(pRow.Cells["bFinalize"].Value))
					aRows.Add(pRow);
			if (aRows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "NOTHINGSELECTED", "Nobena blagajna ni označena za zaključek."), CDebug.Error);
				return;
			}

			if (bInfo)
			{
				// Receipts of all ticked rows are merged into one document. The dates span from
				// the earliest to the latest row date: rows of the 3rd and the 5th give the 3rd to
				// the 5th.
				ArrayList aReceipts = new ArrayList();
				CDocument.TFinalizeSettings pSettings = new CDocument.TFinalizeSettings();
				pSettings.m_sForceTitle = CTranslator.Translate(CWndAddFinalize.LogicalName + "_" + "INFOTITLE", "Info zaključek");
				foreach (DataGridViewRow pRow in aRows)
				{
					aReceipts.AddRange((ArrayList)pRow.Tag);
					DateTime pDate = (DateTime)pRow.Cells["pDate"].Value;
					if (pSettings.m_pForceFromDate == null || pDate < (DateTime)pSettings.m_pForceFromDate)
						pSettings.m_pForceFromDate = pDate;
					if (pSettings.m_pForceToDate == null || pDate > (DateTime)pSettings.m_pForceToDate)
						pSettings.m_pForceToDate = pDate;
				}
				CCommunicationDocument pInfo = new CCommunicationDocument();
				// The element is named Document rather than AddDocument, so the packet holds a
				// document and no command.
				AppendFinalize(pInfo, "Document", aReceipts);
				CCommon.SetPrintPreviewDefaults(null, 1, null, pSettings.m_sForceTitle);
				// The object array reaches PrintCallBack as pData: index 0 is the document, index
				// 1 the settings.
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pInfo, pSettings });
				CWndPrintPreview.Instance.ShowDialog();
				// Returns without a DialogResult, so the window stays open after the preview.
				return;
			}

			// Rows are handled one at a time, each with two sends. If either send fails, the grid
			// is fetched again unticked and the window stays open; receipts already marked
			// finalized no longer appear.
			foreach (DataGridViewRow pRow in aRows)
			{
				ArrayList aReceipts = (ArrayList)pRow.Tag;

				CCommunicationDocument pRequest = new CCommunicationDocument();
				// AddDocument is sent before the receipts are marked, so the receipts are marked
				// only after their closing is stored.
				AppendFinalize(pRequest, "AddDocument", aReceipts);
				// Send has already reported a refusal; the rows not closed stay in the window.
				if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
				{
					InitializeDataGrid(true, false);
					return;
				}

				CCommunicationDocument pUpdate = new CCommunicationDocument();
				// Each receipt is sent back with every attribute and child as received, plus
				// bFinalized true. All receipts of the row go in one packet.
				foreach (System.Xml.XmlElement pReceipt in aReceipts)
				{
					System.Xml.XmlElement pCommand = pUpdate.CreateElement("UpdateDocument");
					foreach (System.Xml.XmlAttribute pAttribute in pReceipt.Attributes)
						pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
					foreach (System.Xml.XmlNode pChild in pReceipt.ChildNodes)
						pCommand.AppendChild(pUpdate.ImportNode(pChild, true));
					pCommand.SetAttribute("bFinalized", CXml.ObjToXml(true));
					pUpdate["Packet"].AppendChild(pCommand);
				}
				if (CManager.Send(CManager.m_pSession, pUpdate, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
				{
					InitializeDataGrid(true, false);
					return;
				}
			}

			// Reached only when every ticked row was closed; this closes the modal dialog with OK.
			DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	Appends to pPacket's Packet a closing sName (type 7) of aReceipts: the company, office and
///	cash register they share, one line for each item, price and tax rate with the amounts and
///	values summed, and the receipts' total.
///	</summary>
//  --------------------------------------------------------------------------------
	private static System.Xml.XmlElement AppendFinalize(CCommunicationDocument pPacket, string sName, ArrayList aReceipts)
	{
		System.Xml.XmlElement pDocument = pPacket.CreateElement(sName);
		pPacket["Packet"].AppendChild(pDocument);
		// One timestamp serves both pCreated and iYear, so the two always agree.
		DateTime pCreated = DateTime.Now;
		pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_FINALIZE));
		pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
		// An attribute is kept only if all receipts agree on it and it is not empty. iOffice
		// values 4, 4, 4 give 4; values 4 and 5 leave it out. An empty list leaves sValue null, so
		// nothing is set.
		foreach (string sAttribute in new string[] { "iCompany", "iOffice", "iCashier" })
		{
			string sValue = null;
			foreach (System.Xml.XmlElement pReceipt in aReceipts)
			{
				if (sValue == null)
					sValue = pReceipt.GetAttribute(sAttribute);
				else if (sValue != pReceipt.GetAttribute(sAttribute))
					sValue = "";
			}
			if (sValue != null && sValue != "")
				pDocument.SetAttribute(sAttribute, sValue);
		}
		pDocument.SetAttribute("pCreated", CXml.ObjToXml(pCreated));
		pDocument.SetAttribute("iYear", CXml.ObjToXml(pCreated.Year));

		decimal iTotal = 0;
		decimal iTotalNett = 0;
		decimal iOutputTaxTotal = 0;
		SortedList pLines = new SortedList(StringComparer.Ordinal);
		foreach (System.Xml.XmlElement pReceipt in aReceipts)
		{
			decimal iReceiptTotal = 0;
			foreach (System.Xml.XmlNode pNode in pReceipt.ChildNodes)
			{
				System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
				if (pItem == null || pItem.Name != "Item")
					continue;
				// Item-specific sItemCipher and sItemTitle take precedence; the plain attributes
				// are used when those are empty.
				string sCipher = pItem.GetAttribute("sItemCipher") != "" ? pItem.GetAttribute("sItemCipher") : pItem.GetAttribute("sCipher");
				string sTitle = pItem.GetAttribute("sItemTitle") != "" ? pItem.GetAttribute("sItemTitle") : pItem.GetAttribute("sTitle");
				// Key of item, cipher, value and tax percent: the same item sold at two values
				// gives two lines, e.g. "17|A1|2.50|22" and "17|A1|3.00|22".
				string sKey = pItem.GetAttribute("iItem") + "|" + sCipher + "|" + pItem.GetAttribute("iValue") + "|" + pItem.GetAttribute("iOutputTaxPercent");
				System.Xml.XmlElement pLine = pLines[sKey] as System.Xml.XmlElement;
				if (pLine == null)
				{
					// A new line takes its title and unit from the first item with that key.
					pLine = pPacket.CreateElement("Item");
					pLine.SetAttribute("iItem", pItem.GetAttribute("iItem"));
					pLine.SetAttribute("sCipher", sCipher);
					pLine.SetAttribute("sTitle", sTitle);
					pLine.SetAttribute("sUnit", pItem.GetAttribute("sUnit"));
					pLine.SetAttribute("iValue", pItem.GetAttribute("iValue"));
					pLine.SetAttribute("iOutputTaxPercent", pItem.GetAttribute("iOutputTaxPercent"));
					pLines[sKey] = pLine;
				}
				decimal iItemTotal = Number(pItem, "iTotal");
				decimal iItemTax = Number(pItem, "iOutputTaxTotal");
				// Without iTotalNett, nett is total minus tax: a total of 12.20 with tax 2.20
				// gives 10.00.
				decimal iItemNett = pItem.GetAttribute("iTotalNett") != "" ? Number(pItem, "iTotalNett") : iItemTotal - iItemTax;
				foreach (string sAttribute in new string[] { "iAmount", "iDiscountTotal" })
					pLine.SetAttribute(sAttribute, CXml.ObjToXml(Number(pLine, sAttribute) + Number(pItem, sAttribute)));
				pLine.SetAttribute("iTotal", CXml.ObjToXml(Number(pLine, "iTotal") + iItemTotal));
				pLine.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(Number(pLine, "iOutputTaxTotal") + iItemTax));
				pLine.SetAttribute("iTotalNett", CXml.ObjToXml(Number(pLine, "iTotalNett") + iItemNett));
				iReceiptTotal += iItemTotal;
				iTotalNett += iItemNett;
				iOutputTaxTotal += iItemTax;
			}
			// The receipt's own total counts where it has one, its lines' otherwise.
			iTotal += pReceipt.GetAttribute("iTotal") != "" ? Number(pReceipt, "iTotal") : iReceiptTotal;
		}
		// Lines are appended in ordinal order of their keys.
		foreach (System.Xml.XmlElement pLine in pLines.Values)
			pDocument.AppendChild(pLine);
		// The total comes from the receipts, while nett and tax come from the items' sums.
		pDocument.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
		pDocument.SetAttribute("iTotalNett", CXml.ObjToXml(iTotalNett));
		pDocument.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(iOutputTaxTotal));
		return pDocument;
	}

	private static decimal Number(System.Xml.XmlElement pElement, string sAttribute)
	{
		// Missing or unparsable text gives 0, so absent amounts add nothing.
		object pValue = CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute));
		return (pValue is decimal) ? (decimal)pValue : 0;
	}

//  --------------------------------------------------------------------------------
///	<summary>
///	The print preview's content for the information closing: pData is { document, settings },
///	built for the printer chosen in the preview.
///	</summary>
//  --------------------------------------------------------------------------------
	public static System.Text.StringBuilder PrintCallBack(object pData)
	{
		try
		{
			object[] aData = pData as object[];
			System.Text.StringBuilder pOutput = new System.Text.StringBuilder();
			string sErrorLevel = null;
			// The type CCommon.DOCUMENT_FINALIZE selects the layout. The as cast gives null for
			// anything that is not a CDocument.TSettings; the settings built in FinalizeCashiers
			// carry the forced title and dates.
			CDocument.GetDocumentString(aData[0] as CCommunicationDocument, CCommon.DOCUMENT_FINALIZE, CWndPrintPreview.Instance.GetPrinter(), pOutput, ref sErrorLevel, aData[1] as CDocument.TSettings);
			return pOutput;
		}
		catch (Exception e)
		{
			string sError=e.Message + "(" + e.StackTrace + ")\n" + "\nSTACK TRACE: \n" + Environment.StackTrace;
							
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			
			CDebug.Show(sError, CDebug.Error);
		}
		return null;
	}
}
