using System;
using System.Collections ;
using System.ComponentModel  ;
using System.Drawing  ;
using System.Drawing.Drawing2D ;
using System.Drawing.Imaging ;
using System.Drawing.Printing ;
using System.Runtime.InteropServices ;
using System.Net.Sockets  ;
using System.Resources ;
using System.Threading ;
using System.Windows.Forms;
using System.Xml ;

partial class CPageServices : CPage
{
	/// <summary>
	/// Runs UpdateAsync on a pool thread through BeginInvoke, and the reply is handed to
	/// UpdateServicesDelegate on the UI thread.
	/// </summary>
	public delegate CCommunicationDocument UpdateAsyncDelegate();
	public delegate void UpdateServicesDelegate(CCommunicationDocument pRServices);

	public static CPageServices m_pInstance = null;

	public CPanel m_pLayout = null;
	public CDataGridView m_pDataGrid = null;
	public ContextMenuStrip m_pMenu = null; 
	public Hashtable m_pMenuItems = null;
	public CButton m_pAdd = null;
	public CButton m_pUpdate = null;
	public System.Windows.Forms.Timer m_pTimer = null;
	public CCheckBox m_pAutoRefresh = null;

	public UpdateAsyncDelegate m_pUpdateAsyncDelegate = null;

	public CPageServices() : base()
	{
		try
		{
			// As with other pages, only the first construction builds the page; later ones return
			// with nothing built.
			if(m_pInstance != null)	return;
			m_pInstance = this;
			BackColor =
				Color.White;
            Text =
                CTranslator.Translate("PageServices" + "_" + "4BBF1D95"  , "Servisi");

			m_pMenuItems = new Hashtable();

			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			// A Windows Forms timer raises Tick on the UI thread. The interval is 2000 ms. It is
			// not started here; UpdateServices starts it again after each reply.
			m_pTimer = new System.Windows.Forms.Timer();
			m_pTimer.Interval = 2000;
			m_pTimer.Tick += new EventHandler(OnTick);

			// The delegate is kept in a field because EndInvoke in UpdateAsyncCompleted has to be
			// called on the same delegate that BeginInvoke used.
			m_pUpdateAsyncDelegate = new UpdateAsyncDelegate(UpdateAsync);

			// Stops polling once the page is removed; otherwise ticks would keep coming.
			PageRemoved += new EventHandler(OnPageRemoved);

			// Create layout
			m_pLayout = new CPanel();
			m_pLayout.Initialize(	"<table>"
										+ "<tr height=\"*\">"
										+ "<td width=\"*\" id=\"pDataGrid\">"
										+ "</td>"
										+ "</tr>"
									+ "</table>");
			Controls.Add(m_pLayout);
				// Create data grid view
				m_pDataGrid = new CDataGridView();
				m_pDataGrid.AllowUserToAddRows = false;
				m_pDataGrid.AllowUserToDeleteRows = false;
				m_pDataGrid.AllowUserToResizeRows = false;
				// The grid is read-only, so the upgrade check box cannot be edited here. It only
				// shows the bUpgrade value from the server.
				m_pDataGrid.ReadOnly = true;
				m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
				m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
					// Create columns
                    CDataGridViewTextBoxColumn colService = new CDataGridViewTextBoxColumn(
                                    "iService",
                                    "iService",
                                    typeof(int),
                                    null
                            );
					// The column order must match the order of values in the AddRow array in
					// UpdateServices: iService, iSortTag, sTitle, sUsername, pLastLogin,
					// pLastAddress, the two queues, sServiceVersion, iDatabaseVersion and
					// bUpgrade.
					colService.Visible = false;
					m_pDataGrid.Columns.Add(colService);
					CDataGridViewTextBoxColumn colSortTag = new CDataGridViewTextBoxColumn(
					                "iSortTag",
						            "iSortTag", 
							        typeof(int),
							        null
						    );
					colSortTag.Visible = false;
					m_pDataGrid.Columns.Add(colSortTag);
					CDataGridViewTextBoxColumn colTitle = new CDataGridViewTextBoxColumn(
                                    "sTitle",
                                    CTranslator.Translate("PageServices" + "_" + "4BBF25AB"  , "Servis"),
                                    typeof(string),
                                    null
                            );
					colTitle.Width = 240;
					colTitle.m_bSortable = true;
					m_pDataGrid.Columns.Add(colTitle);
					CDataGridViewTextBoxColumn colUsername = new CDataGridViewTextBoxColumn(
                                        "sUsername",
                                        CTranslator.Translate("PageServices" + "_" + "4BBF25AE"  , "Up. ime"),
                                        typeof(string),
                                        null
                                );
					colUsername.Width = 120;
					colUsername.m_bSortable = true;
					m_pDataGrid.Columns.Add(colUsername);
					// A service whose last login is missing or cannot be read shows the default
					// DateTime, 01.01.0001 00:00:00, in this format.
					CDataGridViewTextBoxColumn colLastLogin = new CDataGridViewTextBoxColumn(
											"pLastLogin",
                                            CTranslator.Translate("PageServices" + "_" + "4BF53DA7"  , "Zadnja prijava"),
											typeof(DateTime),
											"dd.MM.yyyy HH:mm:ss"
									);
					colLastLogin.Width = 110;
					colLastLogin.m_bSortable = true;
					m_pDataGrid.Columns.Add(colLastLogin);
					CDataGridViewTextBoxColumn colLastAddress = new CDataGridViewTextBoxColumn(
											"pLastAddress",
                                            CTranslator.Translate("PageServices" + "_" + "4BFBD4EE"  , "Zadnji naslov"),
											typeof(string),
											null
									);
					colLastAddress.Width = 90;
					colLastAddress.m_bSortable = true;
					m_pDataGrid.Columns.Add(colLastAddress);
					CDataGridViewTextBoxColumn colTopPrioritySyncQueue = new CDataGridViewTextBoxColumn(
                                                    "sTopPrioritySyncQueue",
                                                    CTranslator.Translate("PageServices" + "_" + "4BF545E9"  , "Čakalna vrsta prioritetnih podatkov"),
                                                    typeof(string),
                                                    null
                                            );
					colTopPrioritySyncQueue.Width = 120;
					colTopPrioritySyncQueue.m_bSortable = true;
					m_pDataGrid.Columns.Add(colTopPrioritySyncQueue);
					CDataGridViewTextBoxColumn colLowPrioritySyncQueue = new CDataGridViewTextBoxColumn(
                                                    "sLowPrioritySyncQueue",
                                                    CTranslator.Translate("PageServices" + "_" + "4BF545E8"  , "Čakalna vrsta dokumentov"),
                                                    typeof(string),
                                                    null
                                            );
					colLowPrioritySyncQueue.Width = 100;
					colLowPrioritySyncQueue.m_bSortable = true;
					m_pDataGrid.Columns.Add(colLowPrioritySyncQueue);
					CDataGridViewTextBoxColumn colServiceVersion = new CDataGridViewTextBoxColumn(
                                            "sServiceVersion",
                                            CTranslator.Translate("PageServices" + "_" + "4E0B25F7"  , "Verzija servisa"),
                                            typeof(string),
                                            null
                                    );
					colServiceVersion.Width = 60;
					colServiceVersion.m_bSortable = true;
					m_pDataGrid.Columns.Add(colServiceVersion);
					CDataGridViewTextBoxColumn colDatabaseVersion = new CDataGridViewTextBoxColumn(
                                                "iDatabaseVersion",
                                                 CTranslator.Translate("PageServices" + "_" + "4E0B261C"  , "Verzija baze"),
                                                typeof(int),
                                                null
                                        );
					colDatabaseVersion.Width = 60;
					colDatabaseVersion.m_bSortable = true;
					m_pDataGrid.Columns.Add(colDatabaseVersion);
					CDataGridViewCheckBoxColumn colUpgrade = new CDataGridViewCheckBoxColumn(
							    "bUpgrade",
						        CTranslator.Translate("PageServices" + "_" + "4E15CC7F"  , "Nadgradnja verzije")
						);
					colUpgrade.Width = 60;
					colUpgrade.SortMode = DataGridViewColumnSortMode.Automatic;
					m_pDataGrid.Columns.Add(colUpgrade);

					// Create context menu
					m_pMenu = new ContextMenuStrip();
					m_pMenu.Opening += new CancelEventHandler(OnOpening);
					m_pDataGrid.ContextMenuStrip = m_pMenu;
						CToolStripMenuItem pFead = new CToolStripMenuItem();
						pFead.Name = "Sync"; 
						pFead.Text = CTranslator.Translate("PageServices" + "_" + "4BBF1D97"  , "Sinhroniziraj podatke");
						pFead.Submit += new MenuEventHandler(OnSubmit);
						m_pMenu.Items.Add(pFead);
						CToolStripMenuItem pUpgrade = new CToolStripMenuItem();
						// The name "Upgrade" is the key used to find this item when its two
						// submenu entries are added. This item has no Submit handler of its own.
						pUpgrade.Name = "Upgrade";
						pUpgrade.Text = CTranslator.Translate("PageServices" + "_" + "4E15D180"  , "Nadgradnja verzije");
						m_pMenu.Items.Add(pUpgrade);
							CToolStripMenuItem pAllowUpgrade = new CToolStripMenuItem();
							pAllowUpgrade.Name = "AllowUpgrade";
							pAllowUpgrade.Text = CTranslator.Translate("PageServices" + "_" + "4E15D1BB"  , "Omogoči enkratno nadgradnjo");
							pAllowUpgrade.Submit += new MenuEventHandler(OnSubmit);
							(m_pMenu.Items["Upgrade"] as CToolStripMenuItem).DropDownItems.Add(pAllowUpgrade);
							CToolStripMenuItem pDisallowUpgrade = new CToolStripMenuItem();
							pDisallowUpgrade.Name = "DisallowUpgrade";
							pDisallowUpgrade.Text = CTranslator.Translate("PageServices" + "_" + "4E15D1B0"  , "Onemogoči nadgradnjo");
							pDisallowUpgrade.Submit += new MenuEventHandler(OnSubmit);
							(m_pMenu.Items["Upgrade"] as CToolStripMenuItem).DropDownItems.Add(pDisallowUpgrade);
						CToolStripMenuItem pDeleteSync = new CToolStripMenuItem();
						pDeleteSync.Name = "DeleteSync";
                        pDeleteSync.Text =
                            CTranslator.Translate("PageServices" + "_" + "56791647"  , "Izbriši čakalno vrsto");
                        pDeleteSync.Submit += new MenuEventHandler(OnSubmit);
						m_pMenu.Items.Add(pDeleteSync);

				m_pAutoRefresh = new CCheckBox();
                m_pAutoRefresh.Text =
                    CTranslator.Translate(
                        "PageServices" + "_" + "52974FBD", "Samodejno osvežuj");
                m_pAutoRefresh.Width = 200;
				// Auto refresh starts on; OnTick checks this box on every tick.
				m_pAutoRefresh.Checked = true;
				m_pAutoRefresh.ForeColor = Color.White;

				// Create shortcuts
				CPanel pPanel = new CPanel();
				pPanel.Initialize(	"<table bgcolor=\"#808080\">"
										+ "<tr height=\"*\">"
										+ "<td width=\"*\" id=\"pShortcuts\">"
										+ "</td>"
										+ "</tr>"
									+ "</table>");
				m_pShortcutsContainer = pPanel;
					FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
					pShortcuts.Dock = DockStyle.Fill;
					pPanel["pShortcuts"].Controls.Add(pShortcuts);
					// F1, F2 and F5 are the same keys that OnKeyDown handles for this page.
					m_pAdd = CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageServices" + "_" + "ADDLOWER"  , "dodaj"));
					m_pUpdate = CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageServices" + "_" + "UPDATELOWER"  , "popravi"));
					CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F5, CTranslator.Translate("PageServices" + "_" + "REFRESHLOWER"  , "osveži"));
					CWndManager.Instance.AddShortcutCustomControl(pShortcuts, m_pAutoRefresh);
		}
		catch(Exception pE)
		{
			string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			// Log the error
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			// Show error message
			CDebug.Show(sError, CDebug.Error);
		}
	}


		public static CPageServices Instance {
			get
			{
				try
				{

					// Create a new page if it does not exist
					if(m_pInstance == null)	m_pInstance = new CPageServices();

				}
				catch(Exception pE)
				{
					string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

					// Log the error
					CDebug.Debug(sError);
					CDebug.Write(sError);
					CDebug.SendMail("Debug report", sError);

					// Show error message
					CDebug.Show(sError, CDebug.Error);
				}

				return m_pInstance;
			}
		}

		
		/// <summary>
		/// Initialize toolbars.
		/// </summary>
		public override void InitializeButtons()
		{
			try
			{
				base.InitializeButtons();

				// These toolbar buttons are looked up by name, and OnSubmit compares the sender
				// with the same names.
				CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
				CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
				CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();


			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Key was pressed.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
		{
			try
			{
				// Continue only if the tab is active
				if(pEventArgs.Handled == true || m_pParent == null || m_pParent.SelectedPage != this)	return;

				// F5 does not set Handled, so after the refresh the key still goes on to other
				// handlers. Keys not listed here are passed through as they are.
				switch(pEventArgs.KeyCode)
				{
					// Add
					case Keys.F1:
					{
						Add();

						// Set event as handled
						pEventArgs.Handled = true;

						break;
					}
					// Update
					case Keys.F2:
					{
						Update();

						// Set event as handled
						pEventArgs.Handled = true;

						break;
					}
					// Refresh
					case Keys.F5:
					{
						InitializePage();

						break;
					}
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Something was submitted.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public override void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// Continue only if the tab is active
				if(m_pParent == null || m_pParent.SelectedPage != this)	return;

				// Each check compares against a named toolbar control, so a sender that matches
				// none of them only reaches the base handler.
				if(pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])		Add();
				if(pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])		Delete();
				if(pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])		Update();

				// Context menu entries are told apart by their names
				CToolStripMenuItem pItem = (pEventArgs is MenuEventArgs) ? (pEventArgs as MenuEventArgs).m_pItem : null;
				if(pItem != null)
				{
					switch(pItem.Name)
					{
						case "Sync":				Sync();				break;
						case "AllowUpgrade":		SetUpgrade(true);	break;
						case "DisallowUpgrade":		SetUpgrade(false);	break;
						case "DeleteSync":			DeleteSync();		break;
					}
				}

				base.OnSubmit(pSender, pEventArgs);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Double click event occured.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnDoubleClick(object pSender, EventArgs pEventArgs)
		{
			try
			{
				if(pSender == m_pDataGrid)	Update();
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Timer tick event occured.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnTick(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// Ticks are ignored while another page is selected. The timer keeps running, so
				// refreshing starts again when the page is selected.
				if(m_pParent == null || m_pParent.SelectedPage != this)	return;

				if(m_pAutoRefresh.Checked == true)
				{
					// The timer is stopped before the request so that ticks cannot start
					// overlapping requests. UpdateServices starts it again once the reply is
					// handled.
					m_pTimer.Stop();

					// The request runs on a thread-pool thread, and the callback runs on a pool
					// thread as well, not on the UI thread.
					m_pUpdateAsyncDelegate.BeginInvoke(new AsyncCallback(UpdateAsyncCompleted), null);
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Page was removed event occured.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnPageRemoved(object pSender, EventArgs pEventArgs)
		{
			try
			{
				m_pTimer.Stop();
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}



		/// <summary>
		/// Update datagrid with async command. 
		/// </summary>
		/// <returns>Received communication document</returns>
		public CCommunicationDocument UpdateAsync()
		{
			try
			{
				// Send packet
				CCommunicationDocument pDocSend = new CCommunicationDocument();
				// All six extend flags are sent as true. UpdateServices reads its fields from the
				// reply to this request.
				pDocSend["Packet"].AppendChild(pDocSend.CreateElement("GetServices"));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendSyncQueue", CXml.ObjToXml(true));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendLocalService", CXml.ObjToXml(true));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendParentService", CXml.ObjToXml(true));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendParentSyncQueue", CXml.ObjToXml(true));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendLastInfo", CXml.ObjToXml(true));
				pDocSend["Packet"]["GetServices"].SetAttribute("bExtendUpgrade", CXml.ObjToXml(true));
				CCommunicationDocument pDocRecv = CManager.Send(	CManager.m_pSession,
																		pDocSend,
																		CManager.m_iTimeoutConnection,
																		CManager.m_iTimeoutSendHeaderAndContent,
																		CManager.m_iTimeoutReceiveOneBuffer,
																		false,
																		false,
																		false,
																		false	
															) as CCommunicationDocument;

				// The call returns null after an error has been caught. UpdateServices then keeps
				// the current rows and restarts the timer.
				return pDocRecv;
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}

			return null;
		}
		/// <summary>
		/// Async update has completed.
		/// </summary>
		/// <param name="pAsyncResult">Result of the async call.</param>
		public void UpdateAsyncCompleted(IAsyncResult pAsyncResult)
		{
			try
			{
				// The callback only runs after the call has finished, so this check is always true
				// here.
				if(pAsyncResult.IsCompleted)
				{
					// EndInvoke gives UpdateAsync's return value. Invoke then runs UpdateServices
					// on the UI thread, because the grid may only be touched there, and this pool
					// thread waits until it is done.
					CCommunicationDocument pRServices = m_pUpdateAsyncDelegate.EndInvoke(pAsyncResult);

					// Update services on the UI thread
					Invoke(new UpdateServicesDelegate(UpdateServices), new object[] { pRServices });
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Update services in datagrid.
		/// </summary>
		/// <param name="pRServices">Received communication document</param>
		public void UpdateServices(CCommunicationDocument pRServices)
		{
			// This runs on the UI thread, through Invoke.
			Cursor = Cursors.WaitCursor;
			try
			{

			// Throw error if it happened
			if(pRServices != null && pRServices.SelectSingleNode("Packet/Error") != null)
			{
				// A reply with an error keeps the rows already shown.
				CManager.ThrowError(pRServices);
			}
			// Update services
			else if(pRServices != null)
			{
				// Remove old items
				m_pDataGrid.Rows.Clear();

				// Populate all rows in datagrid
				foreach(XmlNode cService in pRServices.SelectNodes("Packet/Services/Service"))
				{
					// With "MIN" as the default for a missing attribute, parsing fails, and
					// pLastLogin keeps the DateTime default.
					string sLastLogin = CXml.GetAttribute(cService, "pLastLogin", "MIN");
					DateTime pLastLogin = new DateTime();
					try
					{
						// The invariant culture keeps the parse independent of the machine's
						// regional settings.
						pLastLogin = DateTime.Parse(sLastLogin, System.Globalization.CultureInfo.InvariantCulture);
					}
					catch
					{
						// Do nothing
					}
					// On each reply the rows are cleared and built again, so the current selection
					// is lost. Missing attributes become -1, an empty string or false.
					m_pDataGrid.AddRow(	new object[]	{	CXml.GetAttribute(cService, "iService", -1),
															CXml.GetAttribute(cService, "iSortTag", -1),
															CXml.GetAttribute(cService, "sTitle", ""),
															CXml.GetAttribute(cService, "sUsername", ""),
															pLastLogin,
															CXml.GetAttribute(cService, "pLastAddress", ""),
															CXml.GetAttribute(cService, "sTopPrioritySyncQueue", ""),
															CXml.GetAttribute(cService, "sLowPrioritySyncQueue", ""),
															CXml.GetAttribute(cService, "sServiceVersion", ""),
															CXml.GetAttribute(cService, "iDatabaseVersion", -1),
															CXml.GetAttribute(cService, "bUpgrade", false)
										 });
				}

			}

			// Restart time
			m_pTimer.Start();
			}
			finally
			{
			// The cursor goes back to normal also after an error reply, which leaves the timer
			// stopped.
			Cursor = Cursors.Default;
			}
		}



		/// <summary>
		/// Reloads the services now (F5, selecting the page, after a change) with the same request
		/// the timer sends; UpdateServices restarts the timer.
		/// </summary>
		public override void InitializePage()
		{
			try
			{
				m_pTimer.Stop();
				UpdateServices(UpdateAsync());
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Puts the current cell on the row of the service iService, if it is listed.
		/// </summary>
		/// <param name="iService">Key of the service.</param>
		public void SelectService(ValueType iService)
		{
			try
			{
				if(iService == null)	return;

				for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
				{
					if(m_pDataGrid.Rows[i].Cells["iService"].Value is int && (int)m_pDataGrid.Rows[i].Cells["iService"].Value == (int)iService)
					{
						m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
						break;
					}
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Adds a service through CWndAddService (a null m_iService is add mode), then reloads and
		/// selects the new service.
		/// </summary>
		public void Add()
		{
			try
			{
				CWndAddService.Instance.m_iService = null;
				if(CWndAddService.Instance.ShowDialog() == DialogResult.OK)
				{
					InitializePage();
					SelectService(CWndAddService.Instance.m_iService);
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Edits the selected service in CWndAddService, then reloads and selects it again.
		/// </summary>
		public void Update()
		{
			try
			{
				if(m_pDataGrid.CurrentRow == null || !(m_pDataGrid.CurrentRow.Cells["iService"].Value is int))
				{
					CDebug.Show(CTranslator.Translate("PageServices" + "_" + "NOTSELECTED", "Servis ni izbran."), CDebug.Error);
					return;
				}
				ValueType iService = (int)m_pDataGrid.CurrentRow.Cells["iService"].Value;

				CWndAddService.Instance.m_iService = iService;
				if(CWndAddService.Instance.ShowDialog() == DialogResult.OK)
				{
					InitializePage();
					SelectService(iService);
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Deletes the selected service (DeleteService iService) after a question, then reloads.
		/// </summary>
		public void Delete()
		{
			try
			{
				if(m_pDataGrid.CurrentRow == null || !(m_pDataGrid.CurrentRow.Cells["iService"].Value is int))
				{
					CDebug.Show(CTranslator.Translate("PageServices" + "_" + "NOTSELECTED", "Servis ni izbran."), CDebug.Error);
					return;
				}
				int iService = (int)m_pDataGrid.CurrentRow.Cells["iService"].Value;

				// Answering no leaves the service as it is
				if(CDebug.Question(CTranslator.Translate("PageServices" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati servis?"), CDebug.Warning, false) == false)	return;

				// Send packet
				CCommunicationDocument pDocSend = new CCommunicationDocument();
				pDocSend["Packet"].AppendChild(pDocSend.CreateElement("DeleteService"));
				pDocSend["Packet"]["DeleteService"].SetAttribute("iService", CXml.ObjToXml(iService));
				CCommunicationDocument pDocRecv = CManager.Send(	CManager.m_pSession,
																		pDocSend,
																		CManager.m_iTimeoutConnection,
																		CManager.m_iTimeoutSendHeaderAndContent,
																		CManager.m_iTimeoutReceiveOneBuffer,
																		true,
																		false,
																		true,
																		false
															) as CCommunicationDocument;

				// Send has already reported a failed request
				if(pDocRecv == null)	return;

				// The row that now stands where the deleted one was becomes current
				int iIndex = m_pDataGrid.CurrentRow.Index;
				InitializePage();
				if(m_pDataGrid.Rows.Count > 0)
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// The key of the selected service; null (with an error shown) when no service is selected.
		/// </summary>
		public ValueType SelectedService()
		{
			try
			{
				if(m_pDataGrid.CurrentRow == null || !(m_pDataGrid.CurrentRow.Cells["iService"].Value is int))
				{
					CDebug.Show(CTranslator.Translate("PageServices" + "_" + "NOTSELECTED", "Servis ni izbran."), CDebug.Error);
					return null;
				}
				return (int)m_pDataGrid.CurrentRow.Cells["iService"].Value;
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}

			return null;
		}
		/// <summary>
		/// Sends one command about the service iService (iService is set on it); false when the
		/// request failed, which Send has already reported.
		/// </summary>
		public bool SendServiceCommand(XmlElement pCommand, ValueType iService)
		{
			try
			{
				pCommand.SetAttribute("iService", CXml.ObjToXml(iService));
				pCommand.OwnerDocument["Packet"].AppendChild(pCommand);
				CCommunicationDocument pDocRecv = CManager.Send(	CManager.m_pSession,
																		pCommand.OwnerDocument as CCommunicationDocument,
																		CManager.m_iTimeoutConnection,
																		CManager.m_iTimeoutSendHeaderAndContent,
																		CManager.m_iTimeoutReceiveOneBuffer,
																		true,
																		false,
																		true,
																		false
															) as CCommunicationDocument;
				return pDocRecv != null;
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}

			return false;
		}
		/// <summary>
		/// "Sinhroniziraj podatke": CWndSync sends the chosen tables for the selected service; the
		/// queues are shown again afterwards.
		/// </summary>
		public void Sync()
		{
			try
			{
				ValueType iService = SelectedService();
				if(iService == null)	return;

				CWndSync.Instance.m_iService = iService;
				if(CWndSync.Instance.ShowDialog() == DialogResult.OK)
				{
					InitializePage();
					SelectService(iService);
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// "Omogoči enkratno nadgradnjo" / "Onemogoči nadgradnjo": sets the service's bUpgrade
		/// (SetServiceUpgrade iService bUpgrade), which the grid shows in "Nadgradnja verzije".
		/// </summary>
		public void SetUpgrade(bool bUpgrade)
		{
			try
			{
				ValueType iService = SelectedService();
				if(iService == null)	return;

				CCommunicationDocument pDocSend = new CCommunicationDocument();
				XmlElement pCommand = pDocSend.CreateElement("SetServiceUpgrade");
				pCommand.SetAttribute("bUpgrade", CXml.ObjToXml(bUpgrade));
				if(!SendServiceCommand(pCommand, iService))	return;

				InitializePage();
				SelectService(iService);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// "Izbriši čakalno vrsto": drops what is waiting to be synchronised to the selected service
		/// (DeleteSyncQueue iService).
		/// </summary>
		public void DeleteSync()
		{
			try
			{
				ValueType iService = SelectedService();
				if(iService == null)	return;

				CCommunicationDocument pDocSend = new CCommunicationDocument();
				if(!SendServiceCommand(pDocSend.CreateElement("DeleteSyncQueue"), iService))	return;

				InitializePage();
				SelectService(iService);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Context menu is opening: its entries act on the selected service, so without one the
		/// menu stays closed; the upgrade entries follow the service's bUpgrade.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnOpening(object pSender, CancelEventArgs pEventArgs)
		{
			try
			{
				if(pSender != m_pMenu)	return;

				if(m_pDataGrid.CurrentRow == null)
				{
					pEventArgs.Cancel = true;
					return;
				}

				bool bUpgrade = m_pDataGrid.CurrentRow.Cells["bUpgrade"].Value is bool && (bool)m_pDataGrid.CurrentRow.Cells["bUpgrade"].Value;
				CToolStripMenuItem pUpgrade = m_pMenu.Items["Upgrade"] as CToolStripMenuItem;
				pUpgrade.DropDownItems["AllowUpgrade"].Enabled = !bUpgrade;
				pUpgrade.DropDownItems["DisallowUpgrade"].Enabled = bUpgrade;
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
		{
			try
			{

				
					

			}
			finally
			{
			base.Dispose(true);
			}
		}
		else
		base.Dispose(false);
	}
	
}
