/*
 * Lists documents of type CCommon.DOCUMENT_ALTERNATE in a grid, filtered by company, office,
 * storage and a date range, and lets the user add, change, book and print them. One page is kept
 * in m_pInstance and reached through Instance. The filters form a chain: the company picks the
 * offices, the office picks the storages, and every filter change reloads the grid through
 * OnValueChanged. Add and Update open the CWndAddAlternate dialog, Book sends BookDocument, and
 * afterwards each of them reloads the grid. Toolbar buttons, F1, F2 and F12 only act while this
 * page is the selected one.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Drawing;




//
///CPageAlternates
//
partial class CPageAlternates : CPage
{
	/// <summary>
	/// Prefix of every translation key of this page, e.g. "PageAlternates_DATE". Several methods
	/// below write the same prefix as a literal, so the two must stay equal.
	/// </summary>
	private const string LogicalName = "PageAlternates";

	/// <summary>
	/// The constructor sets this on the first construction. Any later construction returns before
	/// building controls, so Instance is the way to reach the built page.
	/// </summary>
	public static CPageAlternates m_pInstance;

	/// <summary>
	/// Holds the filter cells and the grid cell. Controls are placed through its cell ids, e.g.
	/// m_pLayout["pCompany"].
	/// </summary>
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	/// <summary>
	/// The three combo boxes keep an Int32 id in m_pValue, or null for their first entry, which
	/// stands for all. The value is sent unchanged as a filter of GetDocuments.
	/// </summary>
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	/// <summary>
	/// The two pickers start at the first second and the last second of the current month.
	/// </summary>
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;

	//
	// Constructors
	//
//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public CPageAlternates()
	{
		// A failure anywhere in the constructor is reported and not rethrown, which can leave the
		// page only partly built.
		try
		{
			if (m_pInstance != null)
				return;

			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4DFF1B56", "Zamenjava");

			// This handler is registered on the window manager, not on the page. OnKeyDown
			// therefore has to check that this page is the selected one.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout=new CPanel();
			// Left column of 240px with five labelled filter rows, each 22px high; the grid cell
			// takes the remaining width. Label texts are escaped because they go into XML.
			m_pLayout.Initialize(
				"<table>" + 
					"<tr height=\"*\">" +
						"<td width=\"240px\">" +
							"<table cellpadding=\"0\" cellspacing=\"0\">" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAlternates.LogicalName + "_" + "COMPANY", "Podjetje")) + "</td>" +//Podjetje
									"<td width=\"140px\" id=\"pCompany\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAlternates.LogicalName + "_" + "OFFICE", "Poslovalnica")) + "</td>" +//Poslovalnica
									"<td width=\"140px\" id=\"pOffice\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAlternates.LogicalName + "_" + "STORAGE",  "Skladišče")) + "</td>" +
									"<td width=\"140px\" id=\"pStorage\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAlternates.LogicalName + "_" + "DATEFROM",  "Datum od")) + "</td>" +
									"<td width=\"140px\" id=\"pFromDate\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate(CPageAlternates.LogicalName + "_" + "DATETO",  "Datum do")) + "</td>" +
									"<td width=\"140px\" id=\"pToDate\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
						"<td width=\"*\" id=\"pDataGrid\" valign=\"top\">" +
						"</td>" +
					"</tr>" +
				"</table>");

			Controls.Add(m_pLayout);

			// The grid is read-only. Multiple rows can be selected, but every action below works
			// on CurrentRow only.
			m_pDataGrid=new CDataGridView();
			m_pDataGrid.AllowUserToAddRows=false;
			m_pDataGrid.AllowUserToDeleteRows=false;
			m_pDataGrid.AllowUserToResizeRows=false;
			m_pDataGrid.DoubleClick+=new EventHandler(OnDoubleClick);
			m_pDataGrid.ReadOnly=true;
			m_pDataGrid.MultiSelect = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The hidden iComputer and iSequence columns together identify a document. Restoring,
			// selecting, booking and printing all use this pair. The column order must match the
			// positional Rows.Add in InitializeDataGrid.
			CDataGridViewTextBoxColumn colidComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			colidComputer.Visible=false;
			m_pDataGrid.Columns.Add(colidComputer);

			CDataGridViewTextBoxColumn colidSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			colidSequence.Visible=false;
			m_pDataGrid.Columns.Add(colidSequence);

			CDataGridViewTextBoxColumn colDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4BBF253B", "Nalog"), typeof(string), null);
			colDocument.m_bMarked=true;
			colDocument.Width=100;
			m_pDataGrid.Columns.Add(colDocument);

			CDataGridViewTextBoxColumn colpCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			colpCreated.Width=75;
			m_pDataGrid.Columns.Add(colpCreated);

			CDataGridViewTextBoxColumn coliCompany=new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4E0497BE", "Podjetje"), typeof(string), null);
			coliCompany.Width=120;
			m_pDataGrid.Columns.Add(coliCompany);

			CDataGridViewTextBoxColumn coliOffice=new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4E0497C1", "Poslovalnica"), typeof(string), null);
			coliOffice.Width=120;
			m_pDataGrid.Columns.Add(coliOffice);

			CDataGridViewTextBoxColumn coliTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4BBF2540", "Znesek"), typeof(decimal), "N2");
			coliTotal.Width=90;
			m_pDataGrid.Columns.Add(coliTotal);

			// Update and Book refuse any row whose box here holds true.
			CDataGridViewCheckBoxColumn colbBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate(CPageAlternates.LogicalName + "_" + "4BBF27CC", "Knjiž."));
			colbBooked.Width=70;
			m_pDataGrid.Columns.Add(colbBooked);

			// All five filters report changes to OnValueChanged. The combos are filled only later,
			// in InitializePage, which mutes them while filling.
			m_pCompany=new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged+=new EventHandler(OnValueChanged);

			m_pOffice=new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged+=new EventHandler(OnValueChanged);

			m_pStorage=new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged+=new EventHandler(OnValueChanged);

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// The value is set before the handler is attached, so it causes no reload. The end
			// date uses DaysInMonth: for a month of 30 days the range ends on the 30th at
			// 23:59:59.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged+=new EventHandler(OnValueChanged);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged+=new EventHandler(OnValueChanged);

			// Grey strip of shortcut buttons, handed over through m_pShortcutsContainer.
			CPanel pShortcuts=new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" + 
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcuts\">" +
						"</td>" +
					"</tr>" +
				"</table>");
			m_pShortcutsContainer=pShortcuts;
			
			FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
			pShortcutsLeft.Dock=DockStyle.Fill;
			pShortcuts["pShortcuts"].Controls.Add(pShortcutsLeft);
			// The keys shown here are the ones OnKeyDown handles: F1 Add, F2 Update, F12 Book.
			CWndManager.Instance.AddShortcutButton(pShortcutsLeft, Keys.F1, CTranslator.Translate(CPageAlternates.LogicalName + "_" + "ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate(CPageAlternates.LogicalName + "_" + "UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(pShortcutsLeft, Keys.F12, CTranslator.Translate(CPageAlternates.LogicalName + "_" + "BOOKLOWER", "knjiži"));


		}
		catch (Exception e)
		{
			// The report holds the message, the exception's stack and the current stack. It is
			// logged, written, mailed and shown, and every catch in both files uses the same
			// pattern.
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

//
// Accessors / Properties
//
//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public static CPageAlternates Instance
	{
		get
		{
			try
			{
				// The constructor stores itself in m_pInstance before building anything, so this
				// getter returns that object even when building fails halfway.
				if (m_pInstance == null)
					m_pInstance = new CPageAlternates();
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
	public override void InitializePage()
	{
		try
		{
			// Events are muted while the three combos are refilled. The grid is then loaded once
			// at the end instead of once per combo.
			m_pCompany.m_bEventsDisabled=true;
			m_pOffice.m_bEventsDisabled=true;
			m_pStorage.m_bEventsDisabled=true;			
			m_pFromDate.m_bEventsDisabled=true;
			m_pToDate.m_bEventsDisabled=true;

			// The order matters: InitializeOffices reads m_pCompany.m_pValue, and
			// InitializeStorages reads m_pOffice.m_pValue.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();

			m_pCompany.m_bEventsDisabled=false;
			m_pOffice.m_bEventsDisabled=false;
			m_pStorage.m_bEventsDisabled=false;
			m_pFromDate.m_bEventsDisabled=false;
			m_pToDate.m_bEventsDisabled=false;

			InitializeDataGrid();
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
	public override void InitializeButtons()
	{
		try
		{
			// The base method runs first; then this page shows its Add, Print and Update buttons,
			// which OnSubmit dispatches.
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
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

//
// Methods
//
	/// <summary>
	/// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
	/// chosen before stays chosen.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// The chosen id is saved before Clear and put back after SelectedIndex 0 has reset the
			// combo to the all entry.
			Object pPrevious = this.m_pCompany.m_pValue;
			this.m_pCompany.Items.Clear();
			this.m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageAlternates" + "_" + "ALLCOMPANIES", "Vsa podjetja")));
			foreach (System.Xml.XmlElement pCompany in this.Get("GetCompanies", "Company", null, null))
			{
				// iCompany is parsed as Int32. That boxed type is what m_pValue holds and what the
				// GetOffices filter sends.
				this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(System.String), pCompany.GetAttribute("sTitle")) as String));
			}
			this.m_pCompany.SelectedIndex = 0;
			if (pPrevious != null) { this.m_pCompany.m_pValue = pPrevious; }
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
	/// <summary>
	/// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with
	/// no company chosen only the empty entry (every office) is there.
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			Object pPrevious = this.m_pOffice.m_pValue;
			// The caller's flag is saved and put back at the end. A call from OnValueChanged (flag
			// false) then refills the combo without raising its own change, and a call from
			// InitializePage leaves the flag true.
			Boolean bEventsDisabled = this.m_pOffice.m_bEventsDisabled;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.Items.Clear();
			this.m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageAlternates" + "_" + "ALLOFFICES", "Vse poslovalnice")));
			// With all companies chosen, no request is sent and only the all entry remains. As a
			// result, InitializeStorages also finds no office chosen.
			if (this.m_pCompany.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue))
				{
					this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sTitle")) as String));
				}
			}
			this.m_pOffice.SelectedIndex = 0;
			if (pPrevious != null) { this.m_pOffice.m_pValue = pPrevious; }
			this.m_pOffice.m_bEventsDisabled = bEventsDisabled;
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
	/// <summary>
	/// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
	/// </summary>
	public void InitializeStorages()
	{
		try
		{
			Object pPrevious = this.m_pStorage.m_pValue;
			// Same save-and-restore of the event flag as in InitializeOffices.
			Boolean bEventsDisabled = this.m_pStorage.m_bEventsDisabled;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.Items.Clear();
			this.m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageAlternates" + "_" + "ALLSTORAGES", "Vsa skladišča")));
			// A storage list is requested only for one chosen office; otherwise only the all entry
			// is there.
			if (this.m_pOffice.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pStorage in this.Get("GetStorages", "Storage", "iOffice", this.m_pOffice.m_pValue))
				{
					this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(System.String), pStorage.GetAttribute("sTitle")) as String));
				}
			}
			this.m_pStorage.SelectedIndex = 0;
			if (pPrevious != null) { this.m_pStorage.m_pValue = pPrevious; }
			this.m_pStorage.m_bEventsDisabled = bEventsDisabled;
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
	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	/// </summary>
	private System.Collections.ArrayList Get(String sCommand, String sElement, String sAttribute, Object pValue)
	{
		// No try block here: exceptions reach the calling method's catch. Example:
		// Get("GetOffices", "Office", "iCompany", 5) sends a GetOffices element with sLanguage and
		// iCompany set from CXml.ObjToXml(5), and returns the Office children of the reply.
		System.Collections.ArrayList aRows = new System.Collections.ArrayList();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if (sAttribute != null) { pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue)); }
		CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// A failed or non-document reply gives an empty list, and the combo keeps just its all
		// entry.
		if (pResponse == null) { return aRows; }
		foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			if (pNode is System.Xml.XmlElement && pNode.Name == sElement) { aRows.Add(pNode); }
		}
		return aRows;
	}
	/// <summary>
	/// Lists the exchanges of goods (documents of type 29) of the chosen company, office and storage
	/// created between the two dates (GetDocuments, extended by their office and company for the
	/// titles). The row that was current stays current.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// The key pair of the current row is read before Rows.Clear, which empties the grid.
			Object iCurrentComputer = null, iCurrentSequence = null;
			if (this.m_pDataGrid.CurrentRow != null)
			{
				iCurrentComputer = this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
				iCurrentSequence = this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			}
			this.m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
			pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_ALTERNATE));
			// A null combo value for the all entry goes through CXml.ObjToXml like any id.
			pGet.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
			pGet.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
			pGet.SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
			pGet.SetAttribute("pFromDate", CXml.ObjToXml(this.m_pFromDate.Value));
			pGet.SetAttribute("pToDate", CXml.ObjToXml(this.m_pToDate.Value));
			// Asks for nested Company and Office elements, whose sTitle values fill the two title
			// columns.
			pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Without a reply the grid stays empty, because it was already cleared.
			if (pResponse == null) { return; }
			foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
				// Only Document children become rows; any other child of Packet is skipped.
				if (pDocument == null || pDocument.Name != "Document") { continue; }
				// Values are passed by position in column order. A missing Company or Office
				// element gives an empty cell. A missing bBooked becomes false, so the box shows
				// unticked.
				Int32 iIndex = this.m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(System.Int32), pDocument.GetAttribute("iComputer")),
					CXml.XmlToObj(typeof(System.Int32), pDocument.GetAttribute("iSequence")),
					CXml.XmlToObj(typeof(System.String), pDocument.GetAttribute("sDocument")),
					CXml.XmlToObj(typeof(System.DateTime), pDocument.GetAttribute("pCreated")),
					pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(System.String), pDocument["Company"].GetAttribute("sTitle")),
					pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(System.String), pDocument["Office"].GetAttribute("sTitle")),
					CXml.XmlToObj(typeof(System.Decimal), pDocument.GetAttribute("iTotal")),
					CXml.XmlToObj(typeof(System.Boolean), pDocument.GetAttribute("bBooked")) ?? false);
				// Equals on boxed Int32 compares values: a previous pair (3, 120) matches a new
				// row with iComputer 3 and iSequence 120. CurrentCell is set on the visible
				// sDocument cell because a DataGridView cannot make a hidden cell current.
				if (iCurrentComputer != null && iCurrentComputer.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(this.m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
				{
					this.m_pDataGrid.CurrentCell = this.m_pDataGrid.Rows[iIndex].Cells["sDocument"];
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
	/// <summary>
	/// Selects the row of the document iComputer/iSequence, when the list shows it.
	/// </summary>
	private void SelectDocument(ValueType iComputer, ValueType iSequence)
	{
		// Nothing is selected when either id is null or no row matches. Matching needs the same
		// boxed type as the cells, Int32.
		foreach (DataGridViewRow pRow in this.m_pDataGrid.Rows)
		{
			if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
			{
				this.m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				return;
			}
		}
	}
	/// <summary>
	/// A new exchange in CWndAddAlternate; the stored one is the current row of the list.
	/// </summary>
	public void Add()
	{
		try
		{
			CWndAddAlternate pWnd = CWndAddAlternate.Instance;
			// The key is cleared before showing, so the window starts a new document and does not
			// carry a key set by an earlier Update.
			pWnd.m_iComputer = null;
			pWnd.m_iSequence = null;
			if (pWnd.ShowDialog() != DialogResult.OK) { return; }
			// After OK, the grid is reloaded and the row of the key the window left in its fields
			// becomes current.
			this.InitializeDataGrid();
			this.SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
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
	/// <summary>
	/// The current exchange in CWndAddAlternate. A booked one has moved the stock already and is not
	/// changed any more.
	/// </summary>
	public new void Update()
	{
		// The new keyword hides Control.Update. A call through a Control reference repaints
		// instead of opening the editor.
		try
		{
			if (this.m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageAlternates" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// true.Equals is false for null or non-bool cells, so such rows count as not booked.
			if (true.Equals(this.m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageAlternates" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CWndAddAlternate pWnd = CWndAddAlternate.Instance;
			// The as cast gives null for an empty cell.
			pWnd.m_iComputer = this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
			pWnd.m_iSequence = this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
			if (pWnd.ShowDialog() != DialogResult.OK) { return; }
			this.InitializeDataGrid();
			this.SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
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
	/// <summary>
	/// Books the current exchange (BookDocument): its removed items leave its storage and the items
	/// added in their place come in. A booked one is not booked again.
	/// </summary>
	public void Book()
	{
		try
		{
			// Same two checks as Update: a row must be current and not booked.
			if (this.m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageAlternates" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			if (true.Equals(this.m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageAlternates" + "_" + "BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
			// The document is named to the server only by its key pair.
			pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
			pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
			// Send has reported a refused booking already.
			if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null) { return; }
			// The reload keeps the booked row current through the key pair saved in
			// InitializeDataGrid.
			this.InitializeDataGrid();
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
	/// <summary>
	/// Shows the current exchange in the print preview (CDocument.PrintDocument).
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			if (this.m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageAlternates" + "_" + "NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// The casts to Int32 throw on an empty cell; the catch below then reports the error.
			CDocument.PrintDocument((Int32)this.m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (Int32)this.m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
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
	public void Delete()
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
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{			
			// pData is expected as an object array whose first element is the
			// CCommunicationDocument to render.
			object[] pArgs = pData as object[];
			
			CCommunicationDocument pCommunicationDocument = pArgs[0] as CCommunicationDocument;

			StringBuilder sbBarcodes = new StringBuilder();
			// Renders for the printer chosen in CWndPrintPreview; the StringBuilder comes back
			// filled. A failure is reported and returns null.
			CDocument.GetDocumentString(pCommunicationDocument, null, CWndPrintPreview.Instance.GetPrinter(), sbBarcodes);

			return sbBarcodes;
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

//  --------------------------------------------------------------------------------
///	<summary>
///	</summary>
//  --------------------------------------------------------------------------------
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{			
			// The toolbar is shared by all pages, so buttons are acted on only while this page is
			// attached and selected.
			if (m_pParent == null)
				return;

			if (m_pParent.SelectedPage != this)
				return;

			// The tests are separate ifs compared by reference; base.OnSubmit runs after them in
			// every case.
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				Add();

			if (pSender==CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				Delete();
			
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
				PrintDocument();
			
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				Update();

			base.OnSubmit(pSender,pArgs);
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
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			// A company change refills the offices, an office change refills the storages, and the
			// grid is reloaded once per change. A change of storage or of either date only reloads
			// the grid.
			if (pSender == m_pCompany)
			{
				InitializeOffices();
				InitializeDataGrid();
			}

			if (pSender == m_pOffice)
			{
				InitializeStorages();
				InitializeDataGrid();
			}

			if (pSender == m_pStorage)
			{
				InitializeDataGrid();
			}
			
			if (pSender == m_pFromDate)
			{
				InitializeDataGrid();
			}
			
			if (pSender == m_pToDate)
			{
				InitializeDataGrid();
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
	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		try
		{
			// A key already handled by an earlier handler is ignored. Keys also arrive while other
			// pages are shown, hence the selected-page check.
			if (pArgs.Handled || m_pParent == null)
				return;

			if (m_pParent.SelectedPage != this)
				return;

			switch(pArgs.KeyCode)
			{
				case Keys.F1:
				{
					Add();
					pArgs.Handled=true;

					break;
				}
				case Keys.F2:
				{
					Update();
					pArgs.Handled=true;

					break;
				}
				case Keys.F12:
				{
					// F12 books; this page offers no toolbar button for booking.
					Book();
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
	public void OnDoubleClick(object pSender, EventArgs pArgs)
	{
		try
		{
			// Double clicking anywhere in the grid prints the current row's document.
			if (pSender == m_pDataGrid)
			{
				PrintDocument();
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
	protected override void Dispose(bool bDisposing)
	{
		// During finalization only the base class is called; Cleanup runs only on an explicit
		// Dispose.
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
			// The finally block lets the base dispose run even if Cleanup throws.
			base.Dispose(bDisposing);
		}
	}
}
