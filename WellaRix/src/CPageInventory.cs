/*
 * Lists stock-taking documents in a grid, filtered by company, office, storage and a date range,
 * and starts adding, changing, booking and print preview of them. The page is built once and kept
 * in m_pInstance. The filter combos cascade through OnValueChanged: a new company refills the
 * offices, a new office refills the storages, and every filter change reloads the grid with a
 * GetDocuments request. Toolbar buttons reach OnSubmit and F1, F2 and F12 reach OnKeyDown, and
 * both act only while this page is the parent's selected page. Add and Update open the shared
 * CWndAddInventory window; after it closes with OK the grid is reloaded and the stored document is
 * selected again by its iComputer/iSequence pair.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

partial class CPageInventory : CPage
{
	/// <summary>
	/// Set by the constructor itself, so a second construction sees it and returns without building
	/// a second set of controls; Instance reads it and creates the page only while it is null.
	/// </summary>
	public static CPageInventory m_pInstance;

	/// <summary>
	/// Panel built from table markup; its cells are found by id through the indexer, e.g.
	/// m_pLayout["pDataGrid"], and the controls are added to them.
	/// </summary>
	public CPanel m_pLayout;
	/// <summary>
	/// Read-only list of documents. Its hidden iComputer and iSequence cells hold the key that
	/// Update, Book and PrintDocument send, and that InitializeDataGrid uses to keep the current
	/// row across a reload.
	/// </summary>
	public CDataGridView m_pDataGrid;
	/// <summary>
	/// Filter combos: a null value, the first item of each list, means no filter at that level.
	/// ValueChanged of each one goes to OnValueChanged.
	/// </summary>
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	/// <summary>
	/// Date range sent as pFromDate and pToDate; the constructor starts it at the whole current
	/// month.
	/// </summary>
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;

	public CPageInventory()
	{
		// The finally disposes the page only while this is still false; the early return, the
		// normal end of the build and the catch all set it to true.
		bool bDispose = false;

		try
		{
			// A second construction returns at once and leaves that object without controls, so
			// pages should come from Instance.
			if (m_pInstance != null)
			{
				bDispose = true;
				return;
			}

			m_pInstance = this;

			FlowLayoutPanel pStatusbarButtons;

			this.BackColor = Color.White;

			this.Text = CTranslator.Translate("PageInventory_4BBF1D50","Inventura");

			// The handler goes on the shared window manager, so it receives keys meant for every
			// page; OnKeyDown filters by the selected page.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
			// Two columns: a 240px filter block with five 22px label/control rows and a 10px
			// spacer, and the grid cell that takes the rest. Labels pass through CXml.Escape
			// because they are placed in markup, and the id of each empty cell is the key the
			// controls are added under below.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"240px\">" +
							"<table>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageInventory_COMPANY","Podjetje")) + "</td>" +
									"<td width=\"140px\" id=\"pCompany\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageInventory_OFFICE","Poslovalnica")) + "</td>" +
									"<td width=\"140px\" id=\"pOffice\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageInventory_STORAGE","Skladišče")) + "</td>" +
									"<td width=\"140px\" id=\"pStorage\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageInventory_DATEFROM","Datum od")) + "</td>" +
									"<td width=\"140px\" id=\"pFromDate\"></td>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageInventory_DATETO","Datum do")) + "</td>" +
									"<td width=\"140px\" id=\"pToDate\"></td>" +
								"</tr>" +
								"<tr height=\"10px\">" +
									"<td width=\"*\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
						"<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>" +
					"</tr>" +
				"</table>"
			);
			this.Controls.Add(m_pLayout);

			// Rows can't be added, deleted or resized by the user; a double click opens the print
			// preview of the current document.
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pDataGrid.ReadOnly = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// Column order is part of the contract: InitializeDataGrid adds rows by position as
			// iComputer, iSequence, sDocument, pCreated, iCompany, iOffice, bBooked. A new column
			// must be added in the same place there too.
			CDataGridViewTextBoxColumn colComputer = new CDataGridViewTextBoxColumn(
				"iComputer",
				"iComputer",
				typeof(int),
				null
			);
			colComputer.Visible = false;
			m_pDataGrid.Columns.Add(colComputer);

			CDataGridViewTextBoxColumn colSequence = new CDataGridViewTextBoxColumn(
				"iSequence",
				"iSequence",
				typeof(int),
				null
			);
			colSequence.Visible = false;
			m_pDataGrid.Columns.Add(colSequence);

			// The visible key column; InitializeDataGrid and SelectDocument put the current cell
			// here when they select a row.
			CDataGridViewTextBoxColumn colDocument = new CDataGridViewTextBoxColumn(
				"sDocument",
				CTranslator.Translate("PageInventory_4BBF2473", "Inventura"),
				typeof(string),
				null
			);
			colDocument.m_bMarked = true;
			colDocument.Width = 100;
			m_pDataGrid.Columns.Add(colDocument);

			CDataGridViewTextBoxColumn colCreated = new CDataGridViewTextBoxColumn(
				"pCreated",
				CTranslator.Translate("PageInventory_DATE","Datum"),
				typeof(DateTime),
				"dd.MM.yyyy"
			);
			m_pDataGrid.Columns.Add(colCreated);

			// Named iCompany but typed string: it shows the title from the Company child of each
			// document, not a number. The same holds for iOffice.
			CDataGridViewTextBoxColumn colCompany = new CDataGridViewTextBoxColumn(
				"iCompany",
				CTranslator.Translate("PageInventory_4E0497BE", "Podjetje"),
				typeof(string),
				null
			);
			colCompany.Width = 120;
			m_pDataGrid.Columns.Add(colCompany);

			CDataGridViewTextBoxColumn colOffice = new CDataGridViewTextBoxColumn(
				"iOffice",
				CTranslator.Translate("PageInventory_4E0497C1","Poslovalnica"),
				typeof(string),
				null
			);
			colOffice.Width = 120;
			m_pDataGrid.Columns.Add(colOffice);

			// Update and Book read this cell and refuse a document whose value equals true.
			CDataGridViewCheckBoxColumn colBooked = new CDataGridViewCheckBoxColumn(
				"bBooked",
				CTranslator.Translate("PageInventory_4BBF27BD","Knjiž.")
			);
			colBooked.Width = 70;
			m_pDataGrid.Columns.Add(colBooked);

			// The filters are created after the grid, because their ValueChanged handlers call
			// InitializeDataGrid, which uses m_pDataGrid.
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// First day of the current month at 00:00:00.
			m_pFromDate.Value = new DateTime(
				DateTime.Now.Year,
				DateTime.Now.Month,
				1,
				0,
				0,
				0
			);
			// Hooked only after the default date is set, so setting it doesn't reload the grid
			// before InitializePage.
			m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// Last day of the current month at 23:59:59. DaysInMonth gives 28 to 31, so a 30-day
			// month ends on day 30 and the range covers the whole month.
			m_pToDate.Value = new DateTime(
				DateTime.Now.Year,
				DateTime.Now.Month,
				DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month),
				23,
				59,
				59
			);
			m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

			// Create shortcuts

			CPanel pStatusbar = new CPanel();
			pStatusbar.Initialize(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcuts\"></td>" +
					"</tr>" +
				"</table>"
			);

			// The status bar isn't added to this page's Controls; it is only stored in
			// m_pShortcutsContainer, inherited from CPage.
			m_pShortcutsContainer = pStatusbar;

			pStatusbarButtons = new FlowLayoutPanel();
			pStatusbarButtons.Dock = DockStyle.Fill;
			pStatusbar["pShortcuts"].Controls.Add(pStatusbarButtons);

			// F1, F2 and F12 here match the cases in OnKeyDown: add, change and book.
			CWndManager.Instance.AddShortcutButton(
				pStatusbarButtons,
				Keys.F1,
				CTranslator.Translate("PageInventory_ADDLOWER", "dodaj")
			);
			CWndManager.Instance.AddShortcutButton(
				pStatusbarButtons,
				Keys.F2,
				CTranslator.Translate("PageInventory_UPDATELOWER","popravi")
			);
			CWndManager.Instance.AddShortcutButton(
				pStatusbarButtons,
				Keys.F12,
				CTranslator.Translate("PageInventory_BOOKLOWER","knjiži")
			);

			bDispose = true;
		}
		catch (Exception e)
		{
			// The report text is the exception's message and stack trace followed by the current
			// stack from Environment.StackTrace. It is passed to CDebug.Debug, CDebug.Write,
			// CDebug.SendMail and CDebug.Show; the same block closes every catch in this class.
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bDispose = true;
		}
		finally
		{
			if (!bDispose)
			{
				base.Dispose(true);
			}
		}
	}

	// Release resources
	
	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Instance

	public static CPageInventory Instance
	{
		get
		{
			try
			{
				// Creates the page on first use. If the constructor fails after storing itself,
				// its own catch reports the failure, and the partly built page is returned.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageInventory();
				}
			}
			catch (Exception e)
			{
				string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	// Initialize page

	public override void InitializePage()
	{
		// The three lists are filled with every filter's events off, so no refill reloads the
		// grid. They are filled in the order companies, offices, storages because each list is
		// read for the value chosen in the one before. The grid is then loaded once with the final
		// filter values.
		try
		{
			// Disable events

			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;

			// Initialize companies

			InitializeCompanies();

			// Initialize offices

			InitializeOffices();

			// Initialize storages

			InitializeStorages();

			// Enable events

			m_pCompany.m_bEventsDisabled = false;
			// Events are on again before the grid load, so later changes by the user reload it.
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;

			// Initialize data grid

			InitializeDataGrid(); 
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize buttons

	public override void InitializeButtons()
	{
		try
		{
			// Shows Add, Print and Update on the shared toolbar after the base setup; OnSubmit
			// tells the buttons apart by these control names.
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Delete inventory

	public void Delete()
	{
		try
		{
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On submit

	public override void OnSubmit(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// The toolbar is shared by all pages, so a click is acted on only while this page is
			// selected in its parent.
			if (m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}

			// Toolbar

			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			// Separate ifs on the same sender, so at most one matches; the base handler runs
			// afterwards in every case.
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				PrintDocument();
			}
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				// Calls this class's Update, declared with new, not Control.Update.
				Update();
			}

			base.OnSubmit(pSender,pEventArgs);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On value changed

	public void OnValueChanged(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// Company

			if (pSender == m_pCompany)
			{
				// A new company refills the offices with their events off inside
				// InitializeOffices, so the office list doesn't start a second reload; the grid is
				// reloaded once here.
				InitializeOffices();
				InitializeDataGrid();
			}

			// Offices

			if (pSender == m_pOffice)
			{
				// A new office refills the storages the same way, then reloads the grid once.
				InitializeStorages();
				InitializeDataGrid();
			}

			// Storages

			if (pSender == m_pStorage)
			{
				InitializeDataGrid();
			}

			// From date

			if (pSender == m_pFromDate)
			{
				InitializeDataGrid();
			}

			// To date

			if (pSender == m_pToDate)
			{
				InitializeDataGrid();
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On key down

	public void OnKeyDown(object pSender,KeyEventArgs pKeyEventArgs)
	{
		try
		{
			// A key another handler has already handled is ignored. A null m_pParent, or another
			// selected page, means this page isn't the one being shown.
			if (pKeyEventArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}

			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.F1:
				{
					Add();
					// Marking the key handled makes handlers that check Handled, such as this one
					// on other pages, skip it.
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F2:
				{
					Update();
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F12:
				{
					this.Book();
					pKeyEventArgs.Handled = true;
					break;
				}
				default:
				{
					break;
				}
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On double click 

	public void OnDoubleClick(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// Only the document grid reacts here; a double click on it opens the print preview of
			// its current row.
			if (pSender == m_pDataGrid)
			{
				PrintDocument();
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize companies

	/// <summary>
	/// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
	/// chosen before stays chosen.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// The chosen company is kept across the refill. For example, with company 3 chosen,
			// SelectedIndex 0 first resets the value to null, then m_pValue = 3 chooses it again;
			// a null previous value stays on the 'all' item.
			object pPrevious = m_pCompany.m_pValue;
			m_pCompany.Items.Clear();
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageInventory_ALLCOMPANIES", "Vsa podjetja")));
			// Get returns an empty list when Send gives no response, which leaves only the 'all'
			// item.
			foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				// Item values are the ints read from iCompany; the title is converted to string
				// and taken with as.
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
			}
			m_pCompany.SelectedIndex = 0;
			if (pPrevious != null)
			{
				m_pCompany.m_pValue = pPrevious;
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize offices

	/// <summary>
	/// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}).
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			object pPrevious = m_pOffice.m_pValue;
			// The event state is saved and restored, not simply switched on. When InitializePage
			// has events off, they stay off after this call; during the fill they are always off.
			bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageInventory_ALLOFFICES", "Vse poslovalnice")));
			// Without a chosen company only the 'all offices' item is listed; no offices are read
			// across companies.
			if (m_pCompany.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
				{
					m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
				}
			}
			m_pOffice.SelectedIndex = 0;
			if (pPrevious != null)
			{
				m_pOffice.m_pValue = pPrevious;
			}
			m_pOffice.m_bEventsDisabled = bEventsDisabled;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Initialize storages

	/// <summary>
	/// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
	/// </summary>
	public void InitializeStorages()
	{
		try
		{
			object pPrevious = m_pStorage.m_pValue;
			bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.Items.Clear();
			m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageInventory_ALLSTORAGES", "Vsa skladišča")));
			// Without a chosen office only the 'all storages' item is listed.
			if (m_pOffice.m_pValue != null)
			{
				foreach (System.Xml.XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
				{
					m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
				}
			}
			m_pStorage.SelectedIndex = 0;
			if (pPrevious != null)
			{
				m_pStorage.m_pValue = pPrevious;
			}
			m_pStorage.m_bEventsDisabled = bEventsDisabled;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Get

	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	/// </summary>
	private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// Builds Packet/sCommand carrying the registry language and, when sAttribute is given, one
		// filter attribute. For example, Get("GetOffices", "Office", "iCompany", 5) sends
		// GetOffices with iCompany from 5 and keeps only the Office children of the response's
		// Packet.
		System.Collections.ArrayList aRows = new System.Collections.ArrayList();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if (sAttribute != null)
		{
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// No response gives an empty list, so callers fill only their fixed first item.
		if (pResponse == null)
		{
			return aRows;
		}
		foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			// Text nodes and elements of other names in the response are skipped.
			if (pNode is System.Xml.XmlElement && pNode.Name == sElement)
			{
				aRows.Add(pNode);
			}
		}
		return aRows;
	}

	// Initialize data grid

	/// <summary>
	/// Lists the stock takings (documents of type 14) of the chosen company, office and storage
	/// created between the two dates (GetDocuments, extended by their office and company for the
	/// titles). The row that was current stays current.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// The current document's key is read before Rows.Clear, which drops the current row;
			// it is matched again while the rows come back.
			object iCurrentComputer = null, iCurrentSequence = null;
			if (m_pDataGrid.CurrentRow != null)
			{
				iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
				iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			}
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
			// Each filter goes through ObjToXml as it stands, null included for the 'all' items.
			pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_INVENTORY));
			pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
			// The loop below reads the Company and Office children of each Document for the two
			// title columns; these flags ask for them.
			pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pResponse == null)
			{
				// No response leaves the grid empty, since it was cleared above.
				return;
			}
			foreach (System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
				if (pDocument == null || pDocument.Name != "Document")
				{
					continue;
				}
				// Values go in by column position. bBooked falls back to false when the attribute
				// doesn't convert, so the checkbox cell never gets null.
				int iIndex = m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
					CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
					CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
					pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Company"].GetAttribute("sTitle")),
					pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Office"].GetAttribute("sTitle")),
					CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")) ?? false);
				// Equals compares the boxed ints by value: a row with iComputer 2 and iSequence 40
				// matches a remembered 2/40 and becomes current. A document no longer in the
				// filtered list leaves no row selected by this step.
				if (iCurrentComputer != null && iCurrentComputer.Equals(m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
				{
					m_pDataGrid.CurrentCell = m_pDataGrid.Rows[iIndex].Cells["sDocument"];
				}
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Select document

	/// <summary>
	/// Selects the row of the document iComputer/iSequence, when the list shows it.
	/// </summary>
	private void SelectDocument(ValueType iComputer, ValueType iSequence)
	{
		// Linear search; null keys select nothing, and the first matching row is taken.
		foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
		{
			if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
			{
				m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				return;
			}
		}
	}

	// Add inventory

	/// <summary>
	/// A new stock taking in CWndAddInventory; the stored one is the current row of the list.
	/// </summary>
	public void Add()
	{
		try
		{
			// The window is shared, so both keys are cleared first; otherwise it would open the
			// last document shown instead of a new one.
			CWndAddInventory pWnd = CWndAddInventory.Instance;
			pWnd.m_iComputer = null;
			pWnd.m_iSequence = null;
			// CWndAddInventory sets m_iSequence only after a successful store. An OK without it,
			// as after Escape, ends here without a reload.
			if (pWnd.ShowDialog() != DialogResult.OK || pWnd.m_iSequence == null)
			{
				return;
			}
			// The reload comes before the selection because the new document exists in the grid
			// only after it. A document outside the current filters stays unselected.
			InitializeDataGrid();
			SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Update inventory

	/// <summary>
	/// The current stock taking in CWndAddInventory. A booked one has set the stock already and is
	/// not changed any more.
	/// </summary>
	public new void Update()
	{
		try
		{
			// Update, Book and PrintDocument share this check: without a current row an error is
			// shown and nothing is sent.
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageInventory_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// true.Equals treats null and false alike, so only a cell holding true blocks the
			// change.
			if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageInventory_BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CWndAddInventory pWnd = CWndAddInventory.Instance;
			// The keys are passed as boxed values; the window's load reads that document through
			// InitializeCompanies and InitializeDocument.
			pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
			pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
			if (pWnd.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// Any OK, including the one Escape gives in that window, reloads the list and selects
			// the same document again.
			InitializeDataGrid();
			SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Book inventory

	/// <summary>
	/// Books the current stock taking (BookDocument): the counted amounts become the stock of its
	/// storage. A booked one is not booked again.
	/// </summary>
	public void Book()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageInventory_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			if (true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageInventory_BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
			// The document is named by its key pair only.
			pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
			pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
			// Send has reported a refused booking already.
			if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
			{
				return;
			}
			// The reload refreshes the booked checkbox, and InitializeDataGrid keeps this row
			// current.
			InitializeDataGrid();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Print document

	/// <summary>
	/// Shows the current stock taking in the print preview (CDocument.PrintDocument).
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageInventory_NOTSELECTED", "Dokument ni izbran."), CDebug.Error);
				return;
			}
			// The cells hold boxed ints put there by InitializeDataGrid and are unboxed here; the
			// third argument is passed as null.
			CDocument.PrintDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value, null);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Dispose object

	protected override void Dispose(bool bDispose)
	{
		// ReleaseResources runs first, and base.Dispose(true) runs in the finally, so the base is
		// disposed even if releasing throws. A finalizer call with false goes to the base only.
		if (bDispose)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				base.Dispose(true);
			
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
