/*
 * Builds and runs a list page of goods-receipt documents: a filter block (company, office,
 * storage, supplier, date range) beside a read-only grid, with a context menu and F1/F2/F12
 * shortcuts. Every filter change ends in InitializeDataGrid, which sends one GetDocuments request
 * through Send and rebuilds all rows, keeping the current receipt selected by its iComputer and
 * iSequence pair. The selectors cascade: a company refills the offices and an office refills the
 * storages. m_bEventsDisabled is raised around each refill so that a cascade reloads the grid only
 * once. Add, Update and Book change receipts and reload the grid, while PrintDocument only
 * previews; column visibility comes from stored options read through Display. One page object is
 * kept in m_pInstance and reached through Instance.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Xml;

internal partial class CPageAcceptance : CPage
{
	/// <summary>
	/// Set by the first constructor run and returned by Instance; while it is non-null, further
	/// constructor calls build nothing.
	/// </summary>
	public static CPageAcceptance m_pInstance;

	/// <summary>
	/// Panel built from table markup; its cells are reached by the id attributes given in the
	/// constructor, such as m_pLayout["pCompany"].
	/// </summary>
	public CPanel m_pLayout;
	public ContextMenuStrip m_pMenu;
	public CDataGridView m_pDataGrid;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	public CTextBox m_pPartnerSearch;
	/// <summary>
	/// Supplier filter, sent as iPartner in GetDocuments; null means receipts of every supplier. It
	/// is set only from the partner dialog in OnValueChanged and shown back as a title by
	/// InitializePartner.
	/// </summary>
	public ValueType m_iPartner;
	
	public CPageAcceptance()
	{
		// Every path below sets this flag, so the finally block disposes the page only when an
		// exception escapes the catch block itself.
		bool bNoException = false;
		
		try
		{
			// An existing instance means the page is already built; returning here leaves this
			// object's control fields unset.
			if (m_pInstance != null)
			{
				bNoException = true;
				
				return;
			}
			
			// Stored before any control is built, so a later constructor call returns early.
			m_pInstance = this;
			
			BackColor = System.Drawing.Color.White;
			
			// Set the title of the page.
			//	
			Text = CTranslator.Translate("PageAcceptance" + "_" + "4BBF1BFF", "Prevzem");
			
			// Install some event handlers.
			//	
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
			
			// Create controls.
			//	
			m_pLayout = new CPanel();
			
			// Two columns: a fixed 240px filter block whose 140px cells carry ids for the
			// selectors, and a grid cell that takes the remaining width. Labels go through
			// CXml.Escape so that a translated text containing markup characters keeps the table
			// well formed.
			m_pLayout.Initialize("<table>" + 
				"<tr height=\"*\">" +
					"<td width=\"240px\">" +
						"<table>" +
							"<tr height=\"22px\">" +
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "COMPANY", "Podjetje")) + "</td>" +
								"<td width=\"140px\" id=\"pCompany\"></td>" +
							"</tr>" +
							"<tr height=\"22px\">" + 
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "OFFICE", "Poslovalnica")) + "</td>" + 
								"<td width=\"140px\" id=\"pOffice\"></td>" +
							"</tr>" +
							"<tr height=\"22px\">" + 
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "STORAGE", "Skladišče")) + "</td>" + 
								"<td width=\"140px\" id=\"pStorage\"></td>" +
							"</tr>" +
							"<tr height=\"21px\">" + 
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "SUPPLIER", "Dobavitelj")) + "</td>" + 
								"<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
							"</tr>" +
							"<tr height=\"22px\">" +
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "DATEFROM", "Datum od")) + "</td>" +
								"<td width=\"140px\" id=\"pFromDate\"></td>" +
							"</tr>" +
							"<tr height=\"22px\">" +
								"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAcceptance" + "_" + "DATETO", "Datum do")) + "</td>" +
								"<td width=\"140px\" id=\"pToDate\"></td>" +
							"</tr>" +
							"<tr height=\"10px\">" +
								"<td width=\"*\"></td>" +
							"</tr>" +
						"</table>" +
					"</td>" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
				"</tr>" +
			"</table>");
			
			Controls.Add(m_pLayout);

			// Menu.
			//
			m_pMenu = new ContextMenuStrip();
			// OnOpening refreshes the check marks of the Display items each time the menu opens.
			m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);
			
			CToolStripMenuItem pmDisplay = new CToolStripMenuItem();
			// Items are looked up by Name here, in OnOpening and in OnSubmit (Items["Display"],
			// DropDownItems["DisplayStorage"]), so the names must stay as they are.
			pmDisplay.Name = "Display";
			pmDisplay.Text = CTranslator.Translate("PageAcceptance" + "_" + "539834F8", "Prikazuj");
			m_pMenu.Items.Add(pmDisplay);

			CToolStripMenuItem pmDisplayStorage = new CToolStripMenuItem();
			pmDisplayStorage.Name = "DisplayStorage";
			pmDisplayStorage.Text = CTranslator.Translate("PageAcceptance" + "_" + "539835BA", "Skladišče");
			// OnSubmit takes the part of the name after "Display" (here "Storage") as the option
			// key, so each item name must be "Display" plus the key that Display() reads.
			pmDisplayStorage.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Display"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDisplayStorage);

			CToolStripMenuItem pmDisplayInputTotalNett = new CToolStripMenuItem();
			pmDisplayInputTotalNett.Name = "DisplayInputTotalNett";
			pmDisplayInputTotalNett.Text = CTranslator.Translate("PageAcceptance" + "_" + "539835BB", "Nab. vred.");
			pmDisplayInputTotalNett.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Display"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDisplayInputTotalNett);

			CToolStripMenuItem pmDisplayReceiptNumber = new CToolStripMenuItem();
			pmDisplayReceiptNumber.Name = "DisplayReceiptNumber";
			pmDisplayReceiptNumber.Text = CTranslator.Translate("PageAcceptance" + "_" + "53A8650C", "Št. računa");
			pmDisplayReceiptNumber.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Display"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDisplayReceiptNumber);

			CToolStripMenuItem pmDisplayOrderNumber = new CToolStripMenuItem();
			pmDisplayOrderNumber.Name = "DisplayOrderNumber";
			pmDisplayOrderNumber.Text = CTranslator.Translate("PageAcceptance" + "_" + "53A87655", "Št. naročila");
			pmDisplayOrderNumber.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Display"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDisplayOrderNumber);

			CToolStripMenuItem pmDisplayNotice = new CToolStripMenuItem();
			pmDisplayNotice.Name = "DisplayNotice";
			pmDisplayNotice.Text = CTranslator.Translate("PageAcceptance" + "_" + "53A87732", "Opombe");
			pmDisplayNotice.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Display"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDisplayNotice);

			CToolStripMenuItem pmImport = new CToolStripMenuItem();
			pmImport.Name = "Import";
			pmImport.Text = CTranslator.Translate("PageAcceptance" + "_" + "IMPORT", "Uvoz");
			m_pMenu.Items.Add(pmImport);

			CToolStripMenuItem pmDocForward = new CToolStripMenuItem();
			pmDocForward.Name = "DocForward";
			// Handled by name in OnSubmit: it opens the DocForward dialog and reloads the grid
			// only when ImportDocuments returns more than zero.
			pmDocForward.Text = "DocForward";
			pmDocForward.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Import"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmDocForward);
			
			CToolStripMenuItem pmImportCarpeDiem = new CToolStripMenuItem();
			pmImportCarpeDiem.Name = "ImportCarpeDiem";
			pmImportCarpeDiem.Text = CTranslator.Translate("PageAcceptance" + "_" + "4BBF1C99", "Carpe Diem");
			pmImportCarpeDiem.Submit += new MenuEventHandler(OnSubmit);
			((m_pMenu.Items["Import"] as CToolStripMenuItem) as CToolStripMenuItem).DropDownItems.Add(pmImportCarpeDiem);
			
			ContextMenuStrip = m_pMenu;


			// Data grid.
			//	
			m_pDataGrid = new CDataGridView();
			// The grid is read-only; receipts are created and changed only through
			// CWndAddAcceptance, and InitializeDataGrid rebuilds the rows wholesale.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// A double click previews the current receipt through PrintDocument.
			m_pDataGrid.DoubleClick += new System.EventHandler(OnDoubleClick);
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.MultiSelect = true;
			
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			
			// Column names double as cell keys in InitializeDataGrid, InitializeScreen and the
			// action methods; renaming a column needs the same change in all of them.
			CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);

			// Hidden key pair: iComputer together with iSequence identifies one document for
			// BookDocument, PrintDocument, CWndAddAcceptance and the reselect after a reload.
			pComputer.Visible = false;
			m_pDataGrid.Columns.Add(pComputer);

			CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);

			pSequence.Visible = false;
			m_pDataGrid.Columns.Add(pSequence);

			CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageAcceptance" + "_" + "4BBF233B", "Prevzem"), typeof(string), null);
			
			pDocument.m_bMarked = true;
			pDocument.Width = 90;
			m_pDataGrid.Columns.Add(pDocument);
			
			// Dates show as day.month.year, with a two-digit day and month.
			CDataGridViewTextBoxColumn pDate = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageAcceptance" + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");

			pDate.Width = 75;
			m_pDataGrid.Columns.Add(pDate);

			// Typed as string despite the id-style name: the cell gets the company title when the
			// reply carries a Company child, and otherwise the raw iCompany attribute text.
			CDataGridViewTextBoxColumn pCompany = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageAcceptance" + "_" + "4E0497BE", "Podjetje"), typeof(string), null);

			pCompany.Width = 120;
			m_pDataGrid.Columns.Add(pCompany);

			CDataGridViewTextBoxColumn pOffice = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageAcceptance" + "_" + "4E0497C1", "Poslovalnica"), typeof(string), null);

			pOffice.Width = 140;
			m_pDataGrid.Columns.Add(pOffice);
			
			// Filled with the storage title looked up by iStorage in the GetStorages part of the
			// same reply.
			CDataGridViewTextBoxColumn pStorage = new CDataGridViewTextBoxColumn("iStorage", CTranslator.Translate("PageAcceptance" + "_" + "5396FEAD", "Skladišče"), typeof(string), null);

			pStorage.Width = 120;
			m_pDataGrid.Columns.Add(pStorage);
			
			CDataGridViewTextBoxColumn pPartner = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PageAcceptance" + "_" + "PARTNER", "Partner"), typeof(string), null);

			pPartner.Width = 140;
			m_pDataGrid.Columns.Add(pPartner);
			
			CDataGridViewTextBoxColumn pSourceDocument = new CDataGridViewTextBoxColumn("sSourceDocument", CTranslator.Translate("PageAcceptance" + "_" + "4BBF2344", "Dobavnica"), typeof(string), null);
			
			pSourceDocument.Width = 85;
			m_pDataGrid.Columns.Add(pSourceDocument);
			
			CDataGridViewTextBoxColumn pReceiptNumber = new CDataGridViewTextBoxColumn("sReceiptNumber", CTranslator.Translate("PageAcceptance" + "_" + "53A875FA", "Št. računa"), typeof(string), null);
			
			pReceiptNumber.Width = 85;
			m_pDataGrid.Columns.Add(pReceiptNumber);
			
			CDataGridViewTextBoxColumn pOrderNumber = new CDataGridViewTextBoxColumn("sOrderNumber", CTranslator.Translate("PageAcceptance" + "_" + "53A87668", "Št. naročila"), typeof(string), null);
			
			pOrderNumber.Width = 85;
			m_pDataGrid.Columns.Add(pOrderNumber);
			
			// The money columns use N2, which means two decimals with group separators, and set
			// m_bSummary together with the grid's own flag.
			CDataGridViewTextBoxColumn pInputTotalNett = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageAcceptance" + "_" + "5396FDF4", "Nab. vred."), typeof(decimal), "N2");
			
			pInputTotalNett.Width = 80;
			pInputTotalNett.m_bSummary = true;
			m_pDataGrid.Columns.Add(pInputTotalNett);
			
			CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageAcceptance" + "_" + "5396FDFC", "Prod. vred."), typeof(decimal), "N2");
			
			pTotal.Width = 80;
			pTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(pTotal);
			
			// Update and Book read this cell; a booked receipt can't be edited or booked again.
			CDataGridViewCheckBoxColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageAcceptance" + "_" + "4BBF27AC", "Knjiž."));

			pBooked.Width = 40;			
			m_pDataGrid.Columns.Add(pBooked);
			
			CDataGridViewTextBoxColumn pNotice = new CDataGridViewTextBoxColumn("sNotice", CTranslator.Translate("PageAcceptance" + "_" + "53A87748", "Opombe"), typeof(string), null);

			pNotice.Width = 180;
			m_pDataGrid.Columns.Add(pNotice);
			
			
			// Company selector.
			//	
			m_pCompany = new CComboBox();
			
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			
			// All filter controls share OnValueChanged, which tells them apart by sender.
			m_pCompany.ValueChanged += new System.EventHandler(OnValueChanged);


			// Office selector.
			//	
			m_pOffice = new CComboBox();
			
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			
			m_pOffice.ValueChanged += new System.EventHandler(OnValueChanged);
			
			
			// Storage selector.
			//	
			m_pStorage = new CComboBox();
			
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			
			m_pStorage.ValueChanged += new System.EventHandler(OnValueChanged);


			// Partner selector.
			//	
			m_pPartnerSearch = new CTextBox(typeof(string));
			
			m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);

			m_pPartnerSearch.m_bSelectAll = true;
			// Any change of the supplier text goes to OnValueChanged, which may open the partner
			// dialog.
			m_pPartnerSearch.ValueChanged += new System.EventHandler(OnValueChanged);


			// From date.
			//	
			m_pFromDate = new CDateTimePicker();
			
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			
			// The default range starts on day 1 of the current month at 00:00:00.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += new System.EventHandler(OnValueChanged);
			
			m_pToDate = new CDateTimePicker();
			
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			
			// DaysInMonth gives the last day, so in a 30-day month the range ends on day 30 at
			// 23:59:59 and includes documents created late on that day.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += new System.EventHandler(OnValueChanged);


			// Container for shortcuts.
			//
			{
				CPanel pContainer = new CPanel();

				pContainer.Initialize(
						"<table bgcolor=\"#808080\">" +
							"<tr height=\"*\">" +
								"<td width=\"*\" id=\"pShortcuts\"></td>" +
							"</tr>" +
						"</table>"
				);

				// Handed to m_pShortcutsContainer; the buttons inside name the same keys that
				// OnKeyDown handles.
				m_pShortcutsContainer = pContainer;

				FlowLayoutPanel pShortcuts = new FlowLayoutPanel();

				pShortcuts.Dock = DockStyle.Fill;
				pContainer["pShortcuts"].Controls.Add(pShortcuts);
				
				// Labels for F1 add, F2 update and F12 book, matching the switch in OnKeyDown.
				CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageAcceptance" + "_" + "ADDLOWER", "dodaj"));
				CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageAcceptance" + "_" + "UPDATELOWER", "popravi"));
				CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageAcceptance" + "_" + "BOOKLOWER", "knjiži"));
			}
			
			bNoException = true;
		}catch(Exception pException){
			// The error text combines the exception message and its own stack trace with the
			// current call stack; the page may stay only partly built.
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
			
			bNoException = true;
		}finally{
			if (!bNoException)
			{
				// Reached only when the catch block itself throws, because every other path sets
				// bNoException.
				base.Dispose(true);
			}
		}
	}


	private void Finalizer()
	{
		try
		{
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	/// <summary>
	/// Creates the page on first use. Any failure is reported, and the current m_pInstance, which
	/// may be null, is returned.
	/// </summary>
	public static CPageAcceptance Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageAcceptance();
				}
			}
			catch (Exception pException)
			{
				string sException = "" + 
					pException.Message + "(" + pException.StackTrace + ")" +
					"\n\n" + "STACK TRACE: " + "\n" +
					System.Environment.StackTrace;
					
				CDebug.Debug(sException);
				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}
			
			return m_pInstance;
		}
	}

	
	/// <summary>
	/// Order matters: offices are fetched for the chosen company and storages for the chosen
	/// office, so companies are filled first. Events stay disabled while the selectors fill, so
	/// their ValueChanged handler doesn't reload the grid after each step. The grid then loads
	/// once, and column visibility is applied last.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;
			
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();
			
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;

			InitializeDataGrid();

			InitializeScreen();
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	
	
	public override void InitializeButtons()
	{
		try
		{
			// The base setup runs first; this page then shows Add, Print and Update, which
			// OnSubmit routes to Add, PrintDocument and Update.
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	public void Delete()
	{
		try
		{
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	/// <summary>
	/// Shared error report: it joins the exception message, its stack trace and the current call
	/// stack into one text, and hands that text to CDebug.Debug, Write, SendMail and Show, the last
	/// with CDebug.Error.
	/// </summary>
	private static void Report(Exception pException)
	{
		string sException = "" + 
			pException.Message + "(" + pException.StackTrace + ")" +
			"\n\n" + "STACK TRACE: " + "\n" +
			System.Environment.StackTrace;
			
		CDebug.Debug(sException);
		CDebug.Write(sException);
		CDebug.SendMail("Debug report", sException);
		CDebug.Show(sException, CDebug.Error);
	}


	/// <summary>
	/// Sends one request packet over CManager's session with its configured timeouts. The as-cast
	/// turns any other reply type into null, which FillSelector and InitializeDataGrid test before
	/// reading.
	/// </summary>
	private static CCommunicationDocument Send(CCommunicationDocument pSend)
	{
		return CManager.Send((CManager.m_pSession), pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
	}


	// Fills a filter selector with a first "all" item (null) and the rows sRow of the reply to
	// sCommand (with the attribute sFilter set to pFilter when it is given).
	private static void FillSelector(CComboBox pComboBox, string sAll, string sCommand, string sFilter, object pFilter, string sRow)
	{
		// Kept so that the user's choice is put back after the list is rebuilt.
		object pPrevious = pComboBox.m_pValue;
		
		pComboBox.Items.Clear();
		// Item 0 holds null, the value the other methods treat as no choice, as in the null check
		// of InitializeStorages.
		pComboBox.Items.Add(new CComboBoxItem(null, sAll));
		
		CCommunicationDocument pSend = new CCommunicationDocument();
		
		pSend["Packet"].AppendChild(pSend.CreateElement(sCommand));
		
		// The attribute is left out when there is no filter value, for example GetOffices sent
		// with no company chosen.
		if (sFilter != null && pFilter != null)
		{
			pSend["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
		}
		
		CCommunicationDocument pReceive = Send(pSend);
		
		if (pReceive != null)
		{
			// Each row's id is read from the attribute named "i" plus sRow, so sRow "Office" reads
			// iOffice, and its label comes from sTitle. GetElementsByTagName matches rows at any
			// depth under Packet.
			foreach (XmlElement pNode in pReceive["Packet"].GetElementsByTagName(sRow))
			{
				pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pNode.GetAttribute("i" + sRow)), CXml.XmlToObj(typeof(string), pNode.GetAttribute("sTitle")) as string));
			}
		}
		
		// Item 0 is selected first, so the selector has a defined state when there was no earlier
		// choice.
		pComboBox.SelectedIndex = 0;
		
		// The earlier choice stays when it is still in the list.
		if (pPrevious != null)
		{
			pComboBox.m_pValue = pPrevious;
		}
	}


	public void InitializeCompanies()
	{
		try
		{
			FillSelector(m_pCompany, CTranslator.Translate("PageAcceptance" + "_" + "ALLCOMPANIES", "Vsa podjetja"), "GetCompanies", null, null, "Company");
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void InitializeOffices()
	{
		try
		{
			// The offices of the chosen company, all offices without one.
			FillSelector(m_pOffice, CTranslator.Translate("PageAcceptance" + "_" + "ALLOFFICES", "Vse poslovalnice"), "GetOffices", "iCompany", m_pCompany.m_pValue, "Office");
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void InitializeStorages()
	{
		try
		{
			// The storages of the chosen office; without an office there is no storage to choose.
			if (m_pOffice.m_pValue == null)
			{
				// The storage list is reset to the single all item without a server call.
				m_pStorage.Items.Clear();
				m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageAcceptance" + "_" + "ALLSTORAGES", "Vsa skladišča")));
				m_pStorage.SelectedIndex = 0;
				
				return;
			}
			
			FillSelector(m_pStorage, CTranslator.Translate("PageAcceptance" + "_" + "ALLSTORAGES", "Vsa skladišča"), "GetStorages", "iOffice", m_pOffice.m_pValue, "Storage");
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// Lists the goods receipts (GetDocuments{iType=2}) of the chosen company, office, storage and
	// supplier in the date range; the current row stays on the same receipt.
	public void InitializeDataGrid()
	{
		try
		{
			object iComputer = null;
			object iSequence = null;
			
			// With no current row both keys stay null, and no row is reselected after the reload.
			if (m_pDataGrid.CurrentRow != null)
			{
				iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
				iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			}
			
			InitializeDataGrid(iComputer, iSequence);
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void InitializeDataGrid(object iComputer, object iSequence)
	{
		try
		{
			CCommunicationDocument pSend = new CCommunicationDocument();
			
			// GetStorages travels in the same packet, so the reply also carries the storage titles
			// for the Storage column.
			pSend["Packet"].AppendChild(pSend.CreateElement("GetStorages"));
			pSend["Packet"].AppendChild(pSend.CreateElement("GetDocuments"));
			
			XmlElement pGet = pSend["Packet"]["GetDocuments"];
			
			// iType 2 selects the document kind this page lists; PrintDocument passes the same 2.
			pGet.SetAttribute("iType", CXml.ObjToXml(2));
			pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
			pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
			pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
			
			CCommunicationDocument pReceive = Send(pSend);
			
			// Rows are cleared even when the reply is null, so a failed request leaves the grid
			// empty instead of showing old rows.
			m_pDataGrid.Rows.Clear();
			
			if (pReceive == null)
			{
				return;
			}
			
			// Storage titles by id.
			System.Collections.Hashtable pStorages = new System.Collections.Hashtable();
			
			foreach (XmlElement pStorage in pReceive["Packet"].GetElementsByTagName("Storage"))
			{
				// Keyed by the raw attribute strings, so the lookup below must match a document's
				// iStorage text exactly; an unknown id yields null and a blank cell.
				pStorages[pStorage.GetAttribute("iStorage")] = pStorage.GetAttribute("sTitle");
			}
			
			// Only the direct Document children of Packet become rows; Storage elements and other
			// nodes are skipped.
			foreach (XmlNode pNode in pReceive["Packet"].ChildNodes)
			{
				XmlElement pDocument = pNode as XmlElement;
				
				if (pDocument == null || pDocument.Name != "Document")
				{
					continue;
				}
				
				int iRow = m_pDataGrid.Rows.Add();
				DataGridViewRow pRow = m_pDataGrid.Rows[iRow];
				
				pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
				pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
				pRow.Cells["sDocument"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument"));
				pRow.Cells["pCreated"].Value = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
				// The title comes from the Company child when present, otherwise the bare iCompany
				// attribute is used; the Office cell works the same way.
				pRow.Cells["iCompany"].Value = pDocument["Company"] != null ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany");
				pRow.Cells["iOffice"].Value = pDocument["Office"] != null ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice");
				pRow.Cells["iStorage"].Value = pStorages[pDocument.GetAttribute("iStorage")] as string;
				// A document without a Partner child leaves the cell null.
				pRow.Cells["sPartner"].Value = pDocument["Partner"] != null ? pDocument["Partner"].GetAttribute("sTitle") : null;
				pRow.Cells["sSourceDocument"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sSourceDocument"));
				pRow.Cells["sReceiptNumber"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sReceiptNumber"));
				pRow.Cells["sOrderNumber"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sOrderNumber"));
				pRow.Cells["iInputTotalNett"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iInputTotalNett"));
				pRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal"));
				// A missing attribute counts as not booked; otherwise the parsed bool is stored,
				// and the true.Equals checks in Update and Book read it.
				pRow.Cells["bBooked"].Value = pDocument.GetAttribute("bBooked") != "" && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked"));
				pRow.Cells["sNotice"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
				
				// Equals compares the boxed ints: earlier keys 3 and 17 match only the row whose
				// iComputer is 3 and whose iSequence is 17. That row's sDocument cell becomes
				// current, which keeps the selection across reloads.
				if (iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
				{
					m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				}
			}
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// The option bDisplay<sName> of the page (PageAcceptance); a column is shown unless it was
	// switched off.
	private static bool Display(string sName)
	{
		// The options element for this page, or null when none is stored.
		XmlElement pOptions = COptions.m_pOptions["Options"]["PageAcceptance"];
		
		// A missing node or an empty attribute counts as shown; only a stored value that parses to
		// false hides the column.
		return pOptions == null || pOptions.GetAttribute("bDisplay" + sName) == "" || (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bDisplay" + sName));
	}


	// Shows the columns the Display menu switched on.
	public void InitializeScreen()
	{
		try
		{
			// Each column follows the option with the same key as its Display menu item; for
			// example, iStorage follows bDisplayStorage.
			m_pDataGrid.Columns["iStorage"].Visible = Display("Storage");
			m_pDataGrid.Columns["iInputTotalNett"].Visible = Display("InputTotalNett");
			m_pDataGrid.Columns["sReceiptNumber"].Visible = Display("ReceiptNumber");
			m_pDataGrid.Columns["sOrderNumber"].Visible = Display("OrderNumber");
			m_pDataGrid.Columns["sNotice"].Visible = Display("Notice");
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// The selected receipt, or null after telling that none is selected.
	private DataGridViewRow SelectedRow()
	{
		// The current row, not the multi-row selection, decides which receipt is acted on.
		if (m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageAcceptance" + "_" + "NOTSELECTED", "Prevzem ni izbran."), CDebug.Error);
			
			return null;
		}
		
		return m_pDataGrid.CurrentRow;
	}


	// F1: a new receipt in CWndAddAcceptance; it is selected in the list when saved.
	public void Add()
	{
		try
		{
			CWndAddAcceptance pWindow = CWndAddAcceptance.Instance;
			
			// CWndAddAcceptance.Instance is reused, so all four keys are reset here and carry
			// nothing over from an earlier use.
			pWindow.m_iComputer = null;
			pWindow.m_iSequence = null;
			pWindow.m_iSourceComputer = null;
			pWindow.m_iSourceSequence = null;
			
			if (pWindow.ShowDialog() == DialogResult.OK)
			{
				// After OK, the window's m_iComputer and m_iSequence are read back and passed as
				// the row to reselect.
				InitializeDataGrid(pWindow.m_iComputer, pWindow.m_iSequence);
			}
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// F2: the selected receipt in CWndAddAcceptance; a booked one can't be changed.
	public new void Update()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();
			
			if (pRow == null)
			{
				return;
			}
			
			// true.Equals treats a null or false cell as unbooked, so only a cell holding true
			// blocks editing.
			if (true.Equals(pRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageAcceptance" + "_" + "BOOKEDUPDATE", "Prevzem je že knjižen in ga ni mogoče popraviti."), CDebug.Error);
				
				return;
			}
			
			CWndAddAcceptance pWindow = CWndAddAcceptance.Instance;
			
			// The keys are the boxed int cell values, passed on as ValueType.
			pWindow.m_iComputer = pRow.Cells["iComputer"].Value as ValueType;
			pWindow.m_iSequence = pRow.Cells["iSequence"].Value as ValueType;
			pWindow.m_iSourceComputer = null;
			pWindow.m_iSourceSequence = null;
			
			if (pWindow.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid(pWindow.m_iComputer, pWindow.m_iSequence);
			}
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// F12: books the selected receipt (BookDocument), which brings its items into the storage's
	// stock; a booked receipt is booked once only.
	public void Book()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();
			
			if (pRow == null)
			{
				return;
			}
			
			// The same true.Equals check as in Update; a null cell lets booking go ahead.
			if (true.Equals(pRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageAcceptance" + "_" + "BOOKED", "Prevzem je že knjižen."), CDebug.Error);
				
				return;
			}
			
			CCommunicationDocument pSend = new CCommunicationDocument();
			
			pSend["Packet"].AppendChild(pSend.CreateElement("BookDocument"));
			pSend["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
			pSend["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));
			
			// The reply isn't read; the reload shows the booked flag as the server now reports it.
			Send(pSend);
			
			// The overload without arguments keeps the current row on this receipt.
			InitializeDataGrid();
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// Print / double click: the selected receipt in the print preview.
	public void PrintDocument()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();
			
			if (pRow == null)
			{
				return;
			}
			
			// The unboxing casts rely on these cells having been filled through CXml.XmlToObj with
			// typeof(int).
			CDocument.PrintDocument((int)pRow.Cells["iComputer"].Value, (int)pRow.Cells["iSequence"].Value, 2);
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void OnKeyDown(object pSender, KeyEventArgs pKeyEventArgs)
	{
		try
		{
			// The handler hangs on the main window, so it acts only for the selected page.
			if (pKeyEventArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}
			
			// Setting Handled stops other listeners on the main window from acting on the same
			// key; keys not listed here pass through untouched.
			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.F1:
					Add();
					pKeyEventArgs.Handled = true;
					break;
				case Keys.F2:
					// This calls the class's own Update, which hides Control.Update, not the
					// repaint method.
					Update();
					pKeyEventArgs.Handled = true;
					break;
				case Keys.F12:
					Book();
					pKeyEventArgs.Handled = true;
					break;
			}
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	// The Display items show which columns are on.
	public void OnOpening(object pSender, System.ComponentModel.CancelEventArgs pCancelEventArgs)
	{
		try
		{
			// The check marks are recomputed from the stored options on each opening, so they
			// match what InitializeScreen applied.
			CToolStripMenuItem pmDisplay = m_pMenu.Items["Display"] as CToolStripMenuItem;
			
			(pmDisplay.DropDownItems["DisplayStorage"] as CToolStripMenuItem).Checked = Display("Storage");
			(pmDisplay.DropDownItems["DisplayInputTotalNett"] as CToolStripMenuItem).Checked = Display("InputTotalNett");
			(pmDisplay.DropDownItems["DisplayReceiptNumber"] as CToolStripMenuItem).Checked = Display("ReceiptNumber");
			(pmDisplay.DropDownItems["DisplayOrderNumber"] as CToolStripMenuItem).Checked = Display("OrderNumber");
			(pmDisplay.DropDownItems["DisplayNotice"] as CToolStripMenuItem).Checked = Display("Notice");
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Company change: offices and storages are refilled with their events off, then
			// control falls through to a single grid reload below.
			if (pSender == m_pCompany)
			{
				m_pOffice.m_bEventsDisabled = true;
				m_pStorage.m_bEventsDisabled = true;
				
				InitializeOffices();
				InitializeStorages();
				
				m_pOffice.m_bEventsDisabled = false;
				m_pStorage.m_bEventsDisabled = false;
			}
			
			// Office change: only the storages are refilled, again with events off.
			if (pSender == m_pOffice)
			{
				m_pStorage.m_bEventsDisabled = true;
				
				InitializeStorages();
				
				m_pStorage.m_bEventsDisabled = false;
			}
			
			// Typing a supplier opens the partner selector with the text typed so far; an emptied
			// box lists the receipts of all suppliers.
			if (pSender == m_pPartnerSearch)
			{
				string sSearch = m_pPartnerSearch.m_pValue as string;
				
				// A blank or whitespace-only text clears the supplier filter instead of opening
				// the dialog.
				if (sSearch != null && sSearch.Trim() != "")
				{
					CWndPartners pPartners = CWndPartners.Instance;
					
					// The dialog's search box is prefilled with its events disabled around the
					// assignment.
					pPartners.m_pInput.m_bEventsDisabled = true;
					pPartners.m_pInput.m_pValue = sSearch;
					pPartners.m_pInput.m_bEventsDisabled = false;
					
					// Cancelling the dialog keeps the earlier m_iPartner.
					if (pPartners.ShowDialog() == DialogResult.OK)
					{
						m_iPartner = pPartners.m_iPartner;
					}
				}
				else
				{
					m_iPartner = null;
				}
				
				// InitializePartner reloads the grid itself, so the return skips the reload below.
				InitializePartner();
				
				return;
			}
			
			InitializeDataGrid();
		}
		catch(Exception pException)
		{
			Report(pException);
		}
	}


	public void InitializePartner()
	{
		try
		{
			// The box is cleared with events off so this doesn't re-enter OnValueChanged and
			// reopen the partner dialog.
			m_pPartnerSearch.m_bEventsDisabled = true;
			
			m_pPartnerSearch.m_pValue = null;
			
			m_pPartnerSearch.m_bEventsDisabled = false;
			
			if (m_iPartner != null)
			{
				CCommunicationDocument pSend = new CCommunicationDocument();
				
				pSend["Packet"].AppendChild(pSend.CreateElement("GetPartners"));
				// Looks up the chosen partner so its title can be shown in the search box.
				pSend["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				
				CCommunicationDocument pReceive = (CManager.Send((CManager.m_pSession), pSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument) as CCommunicationDocument;
				// Reads the first Partner child of Packet and then its sTitle attribute.
				XmlElement pNode = (pReceive["Packet"]["Partner"] as XmlElement) as XmlElement;
				
				string sTitle = (CXml.XmlToObj(typeof(System.String), pNode.Attributes["sTitle"].Value) as string) as string;
				
				m_pPartnerSearch.m_bEventsDisabled = true;
				
				m_pPartnerSearch.m_pValue = sTitle;
				
				m_pPartnerSearch.m_bEventsDisabled = false;
			}
			
			// Runs whether or not a partner is set, so clearing the supplier also reloads the
			// list.
			InitializeDataGrid();
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
	

	public override void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Toolbar and menu submits reach this handler whatever page is shown; only the page
			// selected in its parent acts on them.
			if (m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}

			// Toolbar buttons are matched by name within the shared toolbar of CWndManager.
			if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}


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
				Update();
			}


			// The Display items switch their column on or off (the order number everywhere,
			// through CManager.SetDisplay).
			CToolStripMenuItem pItem = pSender as CToolStripMenuItem;
			
			if (pItem != null && pItem.Name.StartsWith("Display"))
			{
				// Strips the prefix, so "DisplayNotice" gives "Notice", the key that Display() and
				// InitializeScreen use.
				string sName = pItem.Name.Substring("Display".Length);
				
				// The order number setting goes to CManager.SetDisplay; the others flip this
				// page's bDisplay attribute and save the options at once.
				if (sName == "OrderNumber")
				{
					CManager.SetDisplay(sName, !Display(sName));
				}
				else
				{
					// Writes the inverse of the current state, so each click toggles; for example,
					// a shown column with an empty attribute is stored as false.
					COptions.m_pOptions["Options"]["PageAcceptance"].SetAttribute("bDisplay" + sName, CXml.ObjToXml(!Display(sName)));
					COptions.SaveOptions();
				}
				
				// Applies the new visibility straight away.
				InitializeScreen();
			}


			if (pItem != null && pItem.Name == "DocForward")
			{
				if (CWndDocForward.Instance.ShowDialog() == DialogResult.OK && CWndDocForward.Instance.ImportDocuments() > 0)
				{
					InitializeDataGrid();
				}
			}


			// The base class also receives every submit, after this page's own handling.
			base.OnSubmit(pSender, pEventArgs);
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}


	public void OnDoubleClick(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// The sender test limits the preview to the grid.
			if (pSender == m_pDataGrid)
			{
				PrintDocument();
			}
		}
		catch(Exception pException)
		{
			string sException = "" + 
				pException.Message + "(" + pException.StackTrace + ")" +
				"\n\n" + "STACK TRACE: " + "\n" +
				System.Environment.StackTrace;
				
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The disposing path runs Finalizer first, and the finally block makes sure base.Dispose(true)
	/// still runs if Finalizer throws; the path with false goes straight to the base class.
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				Finalizer();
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
