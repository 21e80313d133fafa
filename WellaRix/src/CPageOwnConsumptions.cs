/*
 * Shows a filterable list of documents of one fixed type with their booking state, and lets the
 * user add, change, book and print them. A single shared instance builds the layout, grid columns,
 * filter controls and shortcut buttons in its constructor. InitializePage then fills the company,
 * office and storage lists in dependency order and loads the grid. Every grid load sends a
 * GetDocuments request built from the current filter values through CManager.Send and rebuilds all
 * rows from the reply. Toolbar presses arrive in OnSubmit and F1, F2 and F12 arrive in OnKeyDown,
 * and both act only while this page is selected. After a dialog or a booking the grid is reloaded
 * and the affected document is selected again by its iComputer/iSequence pair.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.JScript;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Management;
internal partial class CPageOwnConsumptions: CPage {
	/// <summary>
	/// Shared instance, set by the first constructor call and returned by Instance. Any later
	/// construction returns before building its controls.
	/// </summary>
	public static CPageOwnConsumptions					m_pInstance;
	/// <summary>
	/// Panel built from table markup. Its cells are reached by id, such as pCompany or pDataGrid,
	/// to host the controls created below.
	/// </summary>
	public CPanel										m_pLayout;
	/// <summary>
	/// Read-only grid whose hidden iComputer and iSequence columns carry the key of each shown
	/// document.
	/// </summary>
	public CDataGridView								m_pDataGrid;
	/// <summary>
	/// Company filter. Its value narrows the office list and is sent as iCompany with every grid
	/// load.
	/// </summary>
	public CComboBox									m_pCompany;
	/// <summary>
	/// Office filter. Its value narrows the storage list and is sent as iOffice with every grid
	/// load.
	/// </summary>
	public CComboBox									m_pOffice;
	/// <summary>
	/// Storage filter, used only as iStorage in the grid request.
	/// </summary>
	public CComboBox									m_pStorage;
	/// <summary>
	/// Start of the period sent as pFromDate.
	/// </summary>
	public CDateTimePicker								m_pFromDate;
	/// <summary>
	/// End of the period sent as pToDate.
	/// </summary>
	public CDateTimePicker								m_pToDate;
	//------------------------------------------------------------------------------
	/** @brief Tales care about this whole user interface.
	 * Constructor.
	 */
	public CPageOwnConsumptions() {
		try {
			// The first instance becomes the shared one. A second construction returns here with
			// no layout, grid or filters.
			if (m_pInstance != null) {
				return;
			}

			m_pInstance											= this;
		
			this.BackColor										= Color.White;
			this.Text											= CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF1D72", "Lastna poraba");
			// The handler is attached to the window manager's KeyDown, which is not tied to this
			// page, so OnKeyDown checks that this page is selected before acting.
			CWndManager.Instance.KeyDown						+= new KeyEventHandler(OnKeyDown);

			m_pLayout											= new CPanel();
			// The left column is 240px wide and holds five label/filter rows of 22px each; the
			// right column holds the grid. Labels pass through CXml.Escape before they go into the
			// markup.
			m_pLayout.Initialize(
				"<table>"
				+"<tr height=\"*\">"
				+"<td width=\"240px\">"
				+"<table>"
				+"<tr height=\"22px\"><td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageOwnConsumptions"+"_"+"COMPANY", "Podjetje"))+"</td><td width=\"140px\" id=\"pCompany\"></td></tr>"
				+"<tr height=\"22px\"><td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageOwnConsumptions"+"_"+"OFFICE", "Poslovalnica"))+"</td><td width=\"140px\" id=\"pOffice\"></td></tr>"
				+"<tr height=\"22px\"><td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageOwnConsumptions"+"_"+"STORAGE", "Skladišče"))+"</td><td width=\"140px\" id=\"pStorage\"></td></tr>"
				+"<tr height=\"22px\"><td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageOwnConsumptions"+"_"+"DATEFROM", "Datum od"))+"</td><td width=\"140px\" id=\"pFromDate\"></td></tr>"
				+"<tr height=\"22px\"><td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageOwnConsumptions"+"_"+"DATETO", "Datum do"))+"</td><td width=\"140px\" id=\"pToDate\"></td></tr>"
				+"</table>"
				+"</td>"
				+"<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>"
				+"</tr>"
				+"</table>"
			);
			this.Controls.Add(m_pLayout);
			
			m_pDataGrid											= new CDataGridView();
			// Users cannot add, delete or edit rows in place; documents change only through the
			// dialog and the booking request.
			m_pDataGrid.AllowUserToAddRows						= false;
			m_pDataGrid.AllowUserToDeleteRows					= false;
			m_pDataGrid.AllowUserToResizeRows					= false;
			// A double-click on the grid opens the print preview of the selected document.
			m_pDataGrid.DoubleClick								+= new EventHandler(OnDoubleClick);
			m_pDataGrid.ReadOnly								= true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			
			// One variable is reused for each visible text column. The hidden and checkbox columns
			// use their own block-scoped variables.
			var oColumn											= default(CDataGridViewTextBoxColumn);
			{
				// The two key columns are hidden but must stay first, because InitializeDataGrid
				// adds row values by position. SelectDocument, Update, Book and PrintDocument read
				// these columns by name.
				var oColumn1									= default(CDataGridViewTextBoxColumn);
				oColumn1										= new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
				oColumn1.Visible								= false;
				m_pDataGrid.Columns.Add(oColumn1);
			}
			{
				var oColumn1									= default(CDataGridViewTextBoxColumn);
				oColumn1										= new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
				oColumn1.Visible								= false;
				m_pDataGrid.Columns.Add(oColumn1);
			}
			oColumn												= new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageOwnConsumptions"+"_"+"DOCUMENT", "Dokument"), typeof(string), null);
			oColumn.m_bMarked									= true;
			oColumn.Width										= 100;
			m_pDataGrid.Columns.Add(oColumn);
			// The created date is shown as day.month.year without a time.
			oColumn												= new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageOwnConsumptions"+"_"+"DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			oColumn.Width										= 75;
			m_pDataGrid.Columns.Add(oColumn);
			// The company and office columns are typed string because they show the title from the
			// extended reply, or the raw id when no title came back.
			oColumn												= new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageOwnConsumptions"+"_"+"4E0497BE", "Podjetje"), typeof(string), null);
			oColumn.Width										= 120;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageOwnConsumptions"+"_"+"4E0497C1", "Poslovalnica"), typeof(string), null);
			oColumn.Width										= 120;
			m_pDataGrid.Columns.Add(oColumn);
			// The input amount is shown with four decimals and the total with two.
			oColumn												= new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF2531", "Znesek nab."), typeof(decimal), "N4");
			oColumn.Width										= 100;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF2534", "Znesek"), typeof(decimal), "N2");
			oColumn.Width										= 90;
			m_pDataGrid.Columns.Add(oColumn);
			{
				var oColumn1									= default(CDataGridViewCheckBoxColumn);
				// Update and Book refuse any row whose bBooked cell is true.
				oColumn1										= new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF27CA", "Knjiž."));
				oColumn1.Width									= 70;
				m_pDataGrid.Columns.Add(oColumn1);
			}
			
			m_pCompany											= new CComboBox();
		   	m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// All five filters report to OnValueChanged, which decides by sender what to reload.
			m_pCompany.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pOffice											= new CComboBox();
		   	m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged 								+= new EventHandler(OnValueChanged);
			m_pStorage											= new CComboBox();
		   	m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pFromDate											= new CDateTimePicker();
		   	m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// The default period is the current month, starting on day 1 at 00:00:00. The handler
			// is attached only after this assignment, so setting the default does not trigger a
			// reload.
			m_pFromDate.Value									= new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pToDate											= new CDateTimePicker();
		   	m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// DaysInMonth gives the last day (28 to 31), so for a 30-day month the period ends on
			// day 30 at 23:59:59.
			m_pToDate.Value										= new DateTime(DateTime.Now.Year, DateTime.Now.Month, System.DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged 								+= new EventHandler(OnValueChanged);

			{
				var pShortcuts									= default(CPanel);
				var oLayout										= default(FlowLayoutPanel);
				pShortcuts										= new CPanel();
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">"
					+"<tr height=\"*\">"
					+"<td width=\"*\" id=\"pShortcuts\"></td>"
					+"</tr>"
					+"</table>");
				// The shortcut strip is stored in m_pShortcutsContainer rather than added to this
				// page's controls here.
				m_pShortcutsContainer							= pShortcuts;
	 			
				oLayout											= new FlowLayoutPanel();
				oLayout.Dock									= DockStyle.Fill;
				pShortcuts["pShortcuts"].Controls.Add(oLayout);
				// These three keys match the cases handled in OnKeyDown.
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F1, CTranslator.Translate("PageOwnConsumptions"+"_"+"ADDLOWER", "dodaj"));
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F2, CTranslator.Translate("PageOwnConsumptions"+"_"+"UPDATELOWER", "popravi"));
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F12, CTranslator.Translate("PageOwnConsumptions"+"_"+"BOOKLOWER", "knjiži"));
			}
		}
		catch (Exception oException) {
			// Errors are logged, mailed and shown but not rethrown, so a failure here leaves later
			// fields null. Every method below handles errors the same way.
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Release resources.
	 * Frees resources held by the page.
	 */
	private void ReleaseResources() {
		try {
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Instance.
	 * Returns singleton.
	 * @returns An instance.
	 */
	public static CPageOwnConsumptions Instance {
		get {
			try {
				// Created on first access. The constructor also stores itself, so this assignment
				// sets the same reference again.
				if (m_pInstance == null) {
					m_pInstance									= new CPageOwnConsumptions();
				}
			}
			catch (Exception oException) {
				string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
				CDebug.Debug(sException);
				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}

			return															m_pInstance;
		}
	}
	/** @brief Initialize page.
	 * Initializes form's data.
	 */
	public override void InitializePage() {
		try {
			// Events stay off while the lists are refilled. FillComboBox restores the flag it
			// found, so they stay off until the block below clears them.
			m_pCompany.m_bEventsDisabled								= true;
			m_pOffice.m_bEventsDisabled									= true;
			m_pStorage.m_bEventsDisabled								= true;
			m_pFromDate.m_bEventsDisabled								= true;
			m_pToDate.m_bEventsDisabled									= true;

			// Order matters. InitializeOffices reads the chosen company and InitializeStorages
			// reads the chosen office, so each list is filled after the one it depends on.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();

			m_pCompany.m_bEventsDisabled								= false;
			m_pOffice.m_bEventsDisabled									= false;
			m_pStorage.m_bEventsDisabled								= false;
			m_pFromDate.m_bEventsDisabled								= false;
			m_pToDate.m_bEventsDisabled									= false;

			// The grid is loaded once, after every filter holds its value and events are back on.
			InitializeDataGrid();
		}
		catch (Exception oException) {
			string sException											= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Initialize buttons.
	 * Initializes buttons.
	 */
	public override void InitializeButtons() {
		try {
			// The base setup runs first. The three buttons are then found by name in the shared
			// toolbar; their names are among those OnSubmit compares against.
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception oException) {
			string sException														= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Delete.
	 * Deletes selected items.
	 */
	public void Delete() {
		try {
		}
		catch (Exception oException) {
			string sException						= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Initialize companies.
	 * Fills the company filter; the empty entry stands for every company.
	 */
	public void InitializeCompanies() {
		try {
			// No filter attribute is given, so the request is always sent and lists every company
			// that GetCompanies returns.
			FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null, CTranslator.Translate("PageOwnConsumptions"+"_"+"ALLCOMPANIES", "Vsa podjetja"));
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Initialize offices.
	 * Fills the office filter with the offices of the chosen company.
	 */
	public void InitializeOffices() {
		try {
			// When no company is chosen its m_pValue is null, so FillComboBox sends no request and
			// the list holds only the all-offices entry.
			FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue, CTranslator.Translate("PageOwnConsumptions"+"_"+"ALLOFFICES", "Vse poslovalnice"));
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Initialize storages.
	 * Fills the storage filter with the storages of the chosen office.
	 */
	public void InitializeStorages() {
		try {
			// Likewise, with no office chosen the storage list holds only the all-storages entry.
			FillComboBox(m_pStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pOffice.m_pValue, CTranslator.Translate("PageOwnConsumptions"+"_"+"ALLSTORAGES", "Vsa skladišča"));
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Fill combo box.
	 * Fills a filter with an empty entry sAll and the rows sRow of sCommand (narrowed by sFilter =
	 * pFilter when sFilter is given, none when that value is not chosen); the choice is kept when
	 * the new list has it.
	 */
	private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter, string sAll) {
		try {
			// The current value is kept before Items.Clear drops the selection.
			object pPrevious								= pComboBox.m_pValue;
			// The caller's flag is saved so that a caller that had already turned events off, such
			// as InitializePage, gets it back unchanged.
			bool bEventsDisabled							= pComboBox.m_bEventsDisabled;
			pComboBox.m_bEventsDisabled						= true;
			pComboBox.Items.Clear();
			// The entry with a null value comes first. Its null is what dependent lists test to
			// skip their request and what the grid request carries for that filter.
			pComboBox.Items.Add(new CComboBoxItem(null, sAll));
			// Example: for offices with company 5 chosen, GetOffices is sent with iCompany=5. With
			// no company chosen the condition fails and no request is made. Lists without sFilter
			// always ask.
			if ((sFilter == null) || (pFilter != null)) {
				var pRequest								= new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
				if (sFilter != null) {
					pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
				}
				var pResponse								= CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if (pResponse != null) {
					// Only child elements named sRow become entries, each taking an int key from
					// the sKey attribute and its caption from sTitle.
					foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes) {
						var pRow							= pNode as System.Xml.XmlElement;
						if ((pRow != null) && (pRow.Name == sRow)) {
							pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
						}
					}
				}
			}
			// The all entry is selected first, so a null previous value, or one that cannot be
			// restored, falls back to it.
			pComboBox.SelectedIndex							= 0;
			if (pPrevious != null) {
				pComboBox.m_pValue							= pPrevious;
			}
			// The caller's event flag is put back only after the selection has settled.
			pComboBox.m_bEventsDisabled						= bEventsDisabled;
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Initialize data grid.
	 * Shows the finished documents of type 20 (GetDocuments) of the chosen company, office and
	 * storage made in the chosen period, with the titles of their company and office.
	 */
	public void InitializeDataGrid() {
		try {
			// The grid is cleared first, so a missing reply leaves an empty grid rather than stale
			// rows.
			m_pDataGrid.Rows.Clear();

			var pRequest									= new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			var pGetDocuments								= pRequest["Packet"]["GetDocuments"];
			// iType and iStatus are fixed values. The filter values follow, with null coming from
			// any all entry.
			pGetDocuments.SetAttribute("iType", CXml.ObjToXml(20));
			pGetDocuments.SetAttribute("iStatus", CXml.ObjToXml(3));
			pGetDocuments.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pGetDocuments.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pGetDocuments.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pGetDocuments.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGetDocuments.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
			// The extend flags ask for Company and Office child elements, whose sTitle the loop
			// below prefers over the bare ids.
			pGetDocuments.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
			pGetDocuments.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			var pResponse									= CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pResponse == null) {
				return;
			}

			// Only elements named Document become rows; text nodes and other elements are skipped.
			foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes) {
				var pDocument								= pNode as System.Xml.XmlElement;
				if ((pDocument == null) || (pDocument.Name != "Document")) {
					continue;
				}
				// Values are positional and must follow the constructor's column order. Empty date
				// and amount attributes become null cells. An empty bBooked short-circuits to
				// false, so the bool cast applies only to a value that is present.
				m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
					pDocument.GetAttribute("sDocument"),
					(pDocument.GetAttribute("pCreated") == "") ? null : CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
					(pDocument["Company"] != null) ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany"),
					(pDocument["Office"] != null) ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice"),
					(pDocument.GetAttribute("iInputTotalNett") == "") ? null : CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iInputTotalNett")),
					(pDocument.GetAttribute("iTotal") == "") ? null : CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal")),
					(pDocument.GetAttribute("bBooked") != "") && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")));
			}
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Select document.
	 * Puts the current cell on the row of the document iComputer/iSequence, if the grid shows it.
	 */
	public void SelectDocument(object iComputer, object iSequence) {
		try {
			// Without both keys nothing is selected and the current cell stays where it is.
			if ((iComputer == null) || (iSequence == null)) {
				return;
			}
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows) {
				// Equals compares boxed values, so the keys must have the same type as the cells,
				// which InitializeDataGrid fills with int. A boxed long 5 would not match an int
				// 5.
				if (iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence.Equals(pRow.Cells["iSequence"].Value)) {
					// The current cell goes on the visible sDocument column, because a
					// DataGridView does not accept a hidden cell as its current cell.
					m_pDataGrid.CurrentCell							= pRow.Cells["sDocument"];
					break;
				}
			}
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Add.
	 * A new document in CWndAddOwnConsumption, stored as type 20.
	 */
	public void Add() {
		try {
			var pDialog										= CWndAddOwnConsumption.Instance;
			// Null keys open the dialog for a new document. After OK, the keys are read back from
			// the dialog to select the saved row.
			pDialog.m_iComputer								= null;
			pDialog.m_iSequence								= null;
			pDialog.m_iType									= 20;
			pDialog.Text									= this.Text;
			if (pDialog.ShowDialog() == DialogResult.OK) {
				InitializeDataGrid();
				SelectDocument(pDialog.m_iComputer, pDialog.m_iSequence);
			}
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Update.
	 * The selected document in CWndAddOwnConsumption; a booked one can't be changed.
	 */
	public new void Update() {
		try {
			if (m_pDataGrid.CurrentRow == null) {
				CDebug.Show(CTranslator.Translate("PageOwnConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// true.Equals is false for a null or non-bool cell, so only a row actually marked as
			// booked is refused.
			if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value)) {
				CDebug.Show(CTranslator.Translate("PageOwnConsumptions"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			var pDialog										= CWndAddOwnConsumption.Instance;
			// The keys are passed as ValueType; an empty cell gives null.
			pDialog.m_iComputer								= m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
			pDialog.m_iSequence								= m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
			pDialog.m_iType									= 20;
			pDialog.Text									= this.Text;
			if (pDialog.ShowDialog() == DialogResult.OK) {
				InitializeDataGrid();
				SelectDocument(pDialog.m_iComputer, pDialog.m_iSequence);
			}
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Book.
	 * Books the selected document (BookDocument): its items leave the stock of its storage.
	 */
	public void Book() {
		try {
			if (m_pDataGrid.CurrentRow == null) {
				CDebug.Show(CTranslator.Translate("PageOwnConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value)) {
				CDebug.Show(CTranslator.Translate("PageOwnConsumptions"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			// The keys are copied before the reload, because InitializeDataGrid clears the rows
			// and CurrentRow no longer points to this document afterward.
			object iComputer								= m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
			object iSequence								= m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			var pRequest									= new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
			pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
			pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
			// Send has already reported a refusal; the list is read again either way.
			CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
			InitializeDataGrid();
			// The booked document is selected again so the user sees its updated booking mark.
			SelectDocument(iComputer, iSequence);
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Print document.
	 * Shows the selected document in the print preview, built by PrintCallBack.
	 */
	public void PrintDocument() {
		try {
			if (m_pDataGrid.CurrentRow == null) {
				CDebug.Show(CTranslator.Translate("PageOwnConsumptions"+"_"+"NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// The full document is fetched again by its keys; the grid row holds only the listed
			// columns.
			var pDocument									= CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
			// A missing reply and a reply without Packet/Document are both treated as not found.
			if ((pDocument == null) || (pDocument["Packet"]["Document"] == null)) {
				CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				return;
			}
			// The title is the page text plus the document number. Trim removes the trailing space
			// when sDocument is empty.
			CCommon.SetPrintPreviewDefaults(null, 1, null, (this.Text+" "+pDocument["Packet"]["Document"].GetAttribute("sDocument")).Trim());
			// The document is wrapped in an object array, which PrintCallBack unwraps at index 0.
			CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
			CWndPrintPreview.Instance.ShowDialog();
		}
		catch (Exception oException) {
			string sException								= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Print.
	 * 
	 */
	public static StringBuilder PrintCallBack(object pData) {
		try {
			// pData is the array passed to SetCallBack in PrintDocument, and its first item is the
			// fetched document.
			var pDocument							= pData as object[];
			var pDoc								= pDocument[0] as CCommunicationDocument;
	
			var sbDocument							= new StringBuilder();
			// The text is produced for the printer currently chosen in the preview window.
			CDocument.GetDocumentString(pDoc, null, CWndPrintPreview.Instance.GetPrinter(), sbDocument);
			
			return sbDocument;
		}
		catch (Exception oException) {
			string sException						= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		// Reached only after an error, in which case the preview receives null.
		return null;
	}
	/** @brief On submit.
	 * A generic interface which can be called on various occassions
	 * @param[in] sender The control raising the event.
	 * @param[in] e The event data.
	 */
	public override void OnSubmit(Object sender, EventArgs e) {
		try {
			// Returns unless this page is the selected page of its parent, so a toolbar press
			// reaches only the page on screen.
			if ((m_pParent == null) || (m_pParent.SelectedPage != this)) {
				return;
			}

			// The sender is compared by reference with named toolbar buttons. The checks are
			// independent, and the base handler runs afterward for every press. Booking has no
			// toolbar branch and is reached through F12.
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) {
				Add();
			}

			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) {
				Delete();
			}

			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) {
				PrintDocument();
			}

			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) {
				Update();
			}

			base.OnSubmit(sender, e);
		}
		catch (Exception oException) {
			string sException										= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief On value changed.
	 * Reloads dependent lists and the data grid when a filter changes.
	 * @param[in] sender The control raising the event.
	 * @param[in] e The event data.
	 */
	public void OnValueChanged(Object sender, EventArgs e) {
		try {
			// A company change refills the offices and an office change refills the storages
			// before the grid reloads. Storage and date changes only reload the grid.
			if (sender == m_pCompany) {
				InitializeOffices();
				InitializeDataGrid();
			}
			if (sender == m_pOffice) {
				InitializeStorages();
				InitializeDataGrid();
			}
			if (sender == m_pStorage) {
				InitializeDataGrid();
			}
			if (sender == m_pFromDate) {
				InitializeDataGrid();
			}
			if (sender == m_pToDate) {
				InitializeDataGrid();
			}
		}
		catch (Exception oException) {
			string sException									= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief On key down.
	 * A generic interface which results in various key sorcuts
	 * based on a key pressed.
	 * @param[in] sender The control raising the event.
	 * @param[in] e The event data.
	 */
	public void OnKeyDown(Object sender, KeyEventArgs e) {
		try {
			// Skips keys another handler has already taken and keys pressed while another page is
			// shown.
			if (e.Handled || (m_pParent == null) || (m_pParent.SelectedPage != this)) {
				return;
			}

			switch (e.KeyCode) {
				case Keys.F1:
					Add();
					// Marked as handled so that later KeyDown handlers that check Handled, as this
					// one does, ignore the key.
					e.Handled									= true;
					break;
				case Keys.F2:
					Update();
					e.Handled									= true;
					break;
				case Keys.F12:
					Book();
					e.Handled									= true;
					break;
				default:
					break;
			}
		}
		catch (Exception oException) {
			string sException									= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief On double click.
	 * Prints the selected document.
	 * @param[in] sender The control raising the event.
	 * @param[in] e The event data.
	 */
	public void OnDoubleClick(Object sender, EventArgs e) {
		try {
			// Only a double-click on the grid prints; a double-click from any other sender is
			// ignored.
			if (sender == m_pDataGrid) {
				PrintDocument();
			}
		}
		catch (Exception oException) {
			string sException									= oException.Message+"("+oException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	/** @brief Destructor.
	 * Frees all resources.
	 */
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
		// With disposing true, ReleaseResources runs first and base.Dispose(true) follows in
		// finally, so the base cleanup runs even if releasing throws.
		if (disposing) {
			try {
				ReleaseResources();
			}
			finally {
				base.Dispose(true);
			}
		}
		else {
			// On the finalizer path only the base is called, and managed members are left
			// untouched.
			base.Dispose(false);
		}
	}
}
