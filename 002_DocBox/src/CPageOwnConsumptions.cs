using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.JScript;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Management;
internal partial class CPageOwnConsumptions: CPage {
	public static CPageOwnConsumptions					m_pInstance;
	public CPanel										m_pLayout;
	public CDataGridView								m_pDataGrid;
	public CComboBox									m_pCompany;
	public CComboBox									m_pOffice;
	public CComboBox									m_pStorage;
	public CDateTimePicker								m_pFromDate;
	public CDateTimePicker								m_pToDate;
	//------------------------------------------------------------------------------
	/** @brief Tales care about this whole user interface.
	 * Constructor.
	 */
	public CPageOwnConsumptions() {
		try {
			// Only the first page built sets itself up; any later construction returns at once and
			// leaves its own fields null, so go through Instance rather than new.
			if (m_pInstance != null) {
				return;
			}

			// The singleton is registered before the UI is built, so if a later step throws,
			// Instance still returns this partly built page.
			m_pInstance											= this;
		
			this.BackColor										= Color.White;
			this.Text											= CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF1D72", "Lastna poraba");
			// The key event belongs to the window manager and fires for every page, which is why
			// OnKeyDown checks the selected page first.
			CWndManager.Instance.KeyDown						+= new KeyEventHandler(OnKeyDown);

			m_pLayout											= new CPanel();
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
			m_pDataGrid.AllowUserToAddRows						= false;
			m_pDataGrid.AllowUserToDeleteRows					= false;
			m_pDataGrid.AllowUserToResizeRows					= false;
			m_pDataGrid.DoubleClick								+= new EventHandler(OnDoubleClick);
			m_pDataGrid.ReadOnly								= true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			
			var oColumn											= default(CDataGridViewTextBoxColumn);
			{
				var oColumn1									= default(CDataGridViewTextBoxColumn);
				// This column and the next are hidden. They keep their values in each row without
				// showing them.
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
			oColumn												= new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageOwnConsumptions"+"_"+"DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			oColumn.Width										= 75;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageOwnConsumptions"+"_"+"4E0497BE", "Podjetje"), typeof(string), null);
			oColumn.Width										= 120;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageOwnConsumptions"+"_"+"4E0497C1", "Poslovalnica"), typeof(string), null);
			oColumn.Width										= 120;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF2531", "Znesek nab."), typeof(decimal), "N4");
			oColumn.Width										= 100;
			m_pDataGrid.Columns.Add(oColumn);
			oColumn												= new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF2534", "Znesek"), typeof(decimal), "N2");
			oColumn.Width										= 90;
			m_pDataGrid.Columns.Add(oColumn);
			{
				var oColumn1									= default(CDataGridViewCheckBoxColumn);
				oColumn1										= new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageOwnConsumptions"+"_"+"4BBF27CA", "Knjiž."));
				oColumn1.Width									= 70;
				m_pDataGrid.Columns.Add(oColumn1);
			}
			
			m_pCompany											= new CComboBox();
		   	m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pOffice											= new CComboBox();
		   	m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged 								+= new EventHandler(OnValueChanged);
			m_pStorage											= new CComboBox();
		   	m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pFromDate											= new CDateTimePicker();
		   	m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// The default range starts at the first day of the current month, 00:00:00. The value
			// is set before ValueChanged is hooked, so it does not reload the grid during
			// construction.
			m_pFromDate.Value									= new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged 							+= new EventHandler(OnValueChanged);
			m_pToDate											= new CDateTimePicker();
		   	m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// The range ends at the last second of the month: the 30th at 23:59:59 for a 30-day
			// month, or the 29th for February in a leap year.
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
				// The shortcut panel is handed over as the page's shortcut container and is not
				// added to this page's Controls.
				m_pShortcutsContainer							= pShortcuts;
	 			
				oLayout											= new FlowLayoutPanel();
				oLayout.Dock									= DockStyle.Fill;
				pShortcuts["pShortcuts"].Controls.Add(oLayout);
				// F1, F2 and F12 here must match the cases handled in OnKeyDown, or a button will
				// show a key that does nothing.
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F1, CTranslator.Translate("PageOwnConsumptions"+"_"+"ADDLOWER", "dodaj"));
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F2, CTranslator.Translate("PageOwnConsumptions"+"_"+"UPDATELOWER", "popravi"));
				CWndManager.Instance.AddShortcutButton(oLayout, Keys.F12, CTranslator.Translate("PageOwnConsumptions"+"_"+"BOOKLOWER", "knjiži"));
			}
		}
		catch (Exception oException) {
			// Each catch in this class joins the message, the exception's stack and the current
			// stack, then logs, mails and shows it. Exceptions never leave these methods.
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
				// The object is created on first use. Because the constructor swallows its own
				// exceptions, the value returned may not be fully built.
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
			// Events are muted so that filling the lists does not fire OnValueChanged and reload
			// the offices, storages and grid several times over.
			m_pCompany.m_bEventsDisabled								= true;
			m_pOffice.m_bEventsDisabled									= true;
			m_pStorage.m_bEventsDisabled								= true;
			m_pFromDate.m_bEventsDisabled								= true;
			m_pToDate.m_bEventsDisabled									= true;

			// Order matters here: offices follow the company and storages follow the office, as
			// OnValueChanged also shows.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();

			m_pCompany.m_bEventsDisabled								= false;
			m_pOffice.m_bEventsDisabled									= false;
			m_pStorage.m_bEventsDisabled								= false;
			m_pFromDate.m_bEventsDisabled								= false;
			m_pToDate.m_bEventsDisabled									= false;

			// The grid is loaded once, after events are back on, from the final filter values.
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
			// The base call runs first and decides the shared toolbar state; this page then shows
			// only Add, Print and Update on top of it.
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
	/** @brief Print.
	 * 
	 */
	public static StringBuilder PrintCallBack(object pData) {
		// pData is expected to be an object[] whose first element is a CCommunicationDocument. Any
		// other input fails inside the try, and null is returned.
		try {
			var pDocument							= pData as object[];
			var pDoc								= pDocument[0] as CCommunicationDocument;
	
			var sbDocument							= new StringBuilder();
			// The text is built for whichever printer the print preview window currently has
			// selected.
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

		return null;
	}
	/** @brief On submit.
	 * A generic interface which can be called on various occassions
	 * @param[in] sender The control raising the event.
	 * @param[in] e The event data.
	 */
	public override void OnSubmit(Object sender, EventArgs e) {
		try {
			// The toolbar is shared by all pages, so clicks are ignored unless this page is the
			// one selected in its parent.
			if ((m_pParent == null) || (m_pParent.SelectedPage != this)) {
				return;
			}

			// These checks are separate ifs rather than else-ifs. Each one compares against the
			// same sender, and the base handler is always called after them.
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
			// A change of company reloads the office list before the grid. A change of office
			// reloads the storage list.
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
			// The key is skipped if another handler has already consumed it. This also keeps one
			// press from triggering two pages.
			if (e.Handled || (m_pParent == null) || (m_pParent.SelectedPage != this)) {
				return;
			}

			switch (e.KeyCode) {
				case Keys.F1:
					Add();
					// Marking the key handled stops later subscribers to the shared key event from
					// acting on it as well.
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
			// Only a double click on the grid prints; other senders are ignored.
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
		if (disposing) {
			// ReleaseResources runs in a try so that base.Dispose(true) still runs if it throws.
			try {
				ReleaseResources();
			}
			finally {
				base.Dispose(true);
			}
		}
		else {
			// On the finalizer path only the base is released, because managed members may already
			// be gone.
			base.Dispose(false);
		}
	}
}
