/*
 * Builds and runs a page that lists the payment methods of one region in a read-only grid and lets
 * the user add, edit or delete them. The constructor builds the layout, the region box, the grid
 * columns with their code-to-label tables and the F1/F2 shortcut buttons, and the static Instance
 * getter creates the page when none exists yet. InitializePage fetches the cashiers, then the
 * regions, then the payments, and shows the Quorion id column only when the cashiers reply has
 * that module. Add and Update go through the CWndAddPayment dialog and then reload and reselect,
 * while Delete sends DeletePayment after a confirmation. The constructor, the Instance getter and
 * every public method catch all exceptions and pass the message with both stack traces to CDebug.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

internal partial class CPagePayments : CPage
{
	/// <summary>
	/// Set by the constructor before any control is built, so a second construction finds it
	/// non-null; the Instance getter only constructs when it is null.
	/// </summary>
	public static CPagePayments m_pInstance;
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public CComboBox m_pRegion;
	/// <summary>
	/// Reply to GetCashiers, stored by InitializePage and read by InitializeScreen; it is null
	/// until InitializePage has run, and also when the reply is not a CCommunicationDocument.
	/// </summary>
	public CCommunicationDocument m_pRCashiers;
	public CPagePayments()
	{
		// The finally block disposes this control only if flag is still false, which happens only
		// if the catch block itself throws.
		bool flag = false;
		try
		{
			// A second construction keeps the first page as the instance and returns a bare
			// control with no layout, grid or key handler.
			if (CPagePayments.m_pInstance != null)
			{
				flag = true;
			}
			else
			{
				// Because the instance is assigned before building, a failure later in the
				// constructor still leaves m_pInstance pointing at this partly built page.
				CPagePayments.m_pInstance = this;
				this.BackColor = Color.White;
				this.Text = CTranslator.Translate("PagePayments_4D3481B1", "Plačila");
				// The handler hangs on the window manager, not on this page, so it fires for keys
				// on every page; OnKeyDown filters on the selected page.
				CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);
				this.m_pLayout = new CPanel();
				// The 220px settings column with the region box starts hidden (display: none);
				// InitializeRegions later sets its m_bVisible, and the grid cell takes the
				// remaining width.
				this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"220px\" id=\"pSettingsContainer\" style=\"display: none\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"22px\"><td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PagePayments_4E26E4C6", "Regija")) + "</td><td width=\"140px\" id=\"pRegion\"></td></tr></table></td></tr></table></td><td width=\"*\" id=\"pDataGrid\"></td></tr></table>");
				base.Controls.Add(this.m_pLayout);
				this.m_pRegion = new CComboBox();
				// A region change reloads the grid through OnValueChanged; InitializeRegions sets
				// m_bEventsDisabled while refilling so that refill does not fire this.
				this.m_pRegion.ValueChanged += new EventHandler(this.OnValueChanged);
				this.m_pLayout["pRegion"].Controls.Add(this.m_pRegion);
				this.m_pDataGrid = new CDataGridView();
				this.m_pDataGrid.AllowUserToAddRows = false;
				this.m_pDataGrid.AllowUserToDeleteRows = false;
				this.m_pDataGrid.AllowUserToResizeRows = false;
				this.m_pDataGrid.ReadOnly = true;
				// Double-clicking the grid edits the current payment, the same as F2 or the Update
				// button.
				this.m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
				this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
				// Hidden key column that SelectPayment, Update and Delete read by name; the column
				// order from here on must match the order of the object array built in
				// InitializeDataGrid.
				CDataGridViewTextBoxColumn columnItem = new CDataGridViewTextBoxColumn("iPayment", "iPayment", typeof(int), null);
				columnItem.Visible = false;
				this.m_pDataGrid.Columns.Add(columnItem);
				CDataGridViewTextBoxColumn columnItem2 = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PagePayments_4BBF2574", "Naziv"), typeof(string), null);
				columnItem2.m_bMarked = true;
				columnItem2.Width = 160;
				this.m_pDataGrid.Columns.Add(columnItem2);
				CDataGridViewTextBoxColumn columnItem3 = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PagePayments_53CE64E8", "Šifra"), typeof(string), null);
				columnItem3.m_bMarked = false;
				columnItem3.Width = 70;
				this.m_pDataGrid.Columns.Add(columnItem3);
				CDataGridViewTextBoxColumn columnItem4 = new CDataGridViewTextBoxColumn("iSort", CTranslator.Translate("PagePayments_4BBF2582", "Zaporedje"), typeof(int), null);
				columnItem4.Width = 60;
				this.m_pDataGrid.Columns.Add(columnItem4);
				CDataGridViewTextBoxColumn columnItem5 = new CDataGridViewTextBoxColumn("iQuorionId", CTranslator.Translate("PagePayments_530F2CC1", "Id na Quorion blagajni"), typeof(int), null);
				columnItem5.Width = 100;
				this.m_pDataGrid.Columns.Add(columnItem5);
				// Decimal column shown with the "N4" format, four decimal places; empty values
				// arrive as null.
				CDataGridViewTextBoxColumn columnItem6 = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("PagePayments_4BBF2578", "Vrednost"), typeof(decimal), "N4");
				columnItem6.Width = 80;
				this.m_pDataGrid.Columns.Add(columnItem6);
				CDataGridViewTextBoxColumn columnItem7 = new CDataGridViewTextBoxColumn("iType", CTranslator.Translate("PagePayments_4BBF257B", "Tip"), typeof(int), null);
				columnItem7.Width = 100;
				this.m_pDataGrid.Columns.Add(columnItem7);
				// Labels shown for the stored iType codes; a code is shown by its label only when
				// it has an entry in this table.
				columnItem7.m_pTranslates = new Hashtable();
				columnItem7.m_pTranslates[0] = CTranslator.Translate("PagePayments_4EBBDDFD", "Gotovina");
				columnItem7.m_pTranslates[2] = CTranslator.Translate("PagePayments_4EBBDDF9", "Bon");
				columnItem7.m_pTranslates[7] = CTranslator.Translate("PagePayments_4EBBDDF6", "Bančna kartica");
				columnItem7.m_pTranslates[1] = CTranslator.Translate("PagePayments_4EBBDDF2", "Bančni terminal (EFT)");
				columnItem7.m_pTranslates[5] = CTranslator.Translate("PagePayments_4EBBDDEE", "Moneta");
				columnItem7.m_pTranslates[6] = CTranslator.Translate("PagePayments_4EBBDDEB", "Odloženo plačilo");
				columnItem7.m_pTranslates[8] = "KS Prestige";
				columnItem7.m_pTranslates[9] = "Loyalt.e system";
				columnItem7.m_pTranslates[11] = "Relax Prestige";
				columnItem7.m_pTranslates[10] = CTranslator.Translate("PagePayments_4EBBDDE3", "Nedoločen tip plačila");
				columnItem7.m_pTranslates[12] = CTranslator.Translate("PagePayments_4EBBDDDF", "Plačilo na recepcijo");
				columnItem7.m_pTranslates[14] = CTranslator.Translate("PagePayments_500958C5", "Dobavnica");
				CDataGridViewTextBoxColumn columnItem8 = new CDataGridViewTextBoxColumn("iNumCopies", CTranslator.Translate("PagePayments_4BBF257F", "Št. kopij računa"), typeof(int), null);
				columnItem8.Width = 60;
				this.m_pDataGrid.Columns.Add(columnItem8);
				CDataGridViewCheckBoxColumn columnItem9 = new CDataGridViewCheckBoxColumn("bShowCurrency", CTranslator.Translate("PagePayments_4BBF27D4", "Preračun"));
				columnItem9.Width = 70;
				this.m_pDataGrid.Columns.Add(columnItem9);
				CDataGridViewCheckBoxColumn columnItem10 = new CDataGridViewCheckBoxColumn("bCashDrawer", CTranslator.Translate("PagePayments_4BBF27D9", "Predal"));
				columnItem10.Width = 70;
				this.m_pDataGrid.Columns.Add(columnItem10);
				CDataGridViewTextBoxColumn columnItem11 = new CDataGridViewTextBoxColumn("iEftCompany", CTranslator.Translate("PagePayments_4BBF2584", "Vrsta"), typeof(int), null);
				columnItem11.Width = 120;
				this.m_pDataGrid.Columns.Add(columnItem11);
				// Labels for the iEftCompany codes, built the same way as the iType table.
				columnItem11.m_pTranslates = new Hashtable();
				columnItem11.m_pTranslates[1] = "Diners";
				columnItem11.m_pTranslates[2] = "Karanta";
				columnItem11.m_pTranslates[3] = "Activa";
				columnItem11.m_pTranslates[4] = "Visa";
				columnItem11.m_pTranslates[5] = "MasterCard";
				columnItem11.m_pTranslates[6] = "American Express";
				columnItem11.m_pTranslates[7] = "Maestro";
				columnItem11.m_pTranslates[8] = "BA ";
				columnItem11.m_pTranslates[9] = "Centurion";
				columnItem11.m_pTranslates[11] = "V PAY";
				CDataGridViewCheckBoxColumn columnItem12 = new CDataGridViewCheckBoxColumn("bDefault", CTranslator.Translate("PagePayments_4BBF27EF", "Osnovno gotovinsko plačilo"));
				columnItem12.Width = 100;
				this.m_pDataGrid.Columns.Add(columnItem12);
				// Grey strip kept in m_pShortcutsContainer with F1 and F2 buttons whose labels
				// match the keys OnKeyDown handles.
				CPanel cPanel = new CPanel();
				cPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
				this.m_pShortcutsContainer = cPanel;
				FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
				flowLayoutPanel.Dock = DockStyle.Fill;
				cPanel["pShortcuts"].Controls.Add(flowLayoutPanel);
				CWndManager.Instance.AddShortcutButton(flowLayoutPanel, Keys.F1, CTranslator.Translate("PagePayments_ADDLOWER", "dodaj"));
				CWndManager.Instance.AddShortcutButton(flowLayoutPanel, Keys.F2, CTranslator.Translate("PagePayments_UPDATELOWER", "popravi"));
				flag = true;
			}
		}
		catch (Exception ex)
		{
			// The report joins the exception message, the exception's own stack trace and the
			// current Environment.StackTrace of the catching code.
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}
	private void Destroy()
	{
	}
	/// <summary>
	/// Lazily creates the single page. Because the constructor catches its own exceptions, this
	/// catch only sees failures outside it, and the getter returns whatever m_pInstance holds.
	/// </summary>
	public static CPagePayments Instance
	{
		get
		{
			try
			{
				if (CPagePayments.m_pInstance == null)
				{
					CPagePayments.m_pInstance = new CPagePayments();
				}
			}
			catch (Exception ex)
			{
				string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(text);
				CDebug.Write(text);
				CDebug.SendMail("Debug report", text);
				CDebug.Show(text, CDebug.Error);
			}
			return CPagePayments.m_pInstance;
		}
	}
	/// <summary>
	/// The order matters: m_pRCashiers must be set before InitializeScreen reads it, and the
	/// regions must be loaded before InitializeDataGrid, whose request filters by the selected
	/// region.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
			this.m_pRCashiers = (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument);
			this.InitializeRegions();
			this.InitializeDataGrid();
			this.InitializeScreen();
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Shows Add, Delete and Update after the base class setup; OnSubmit recognises these same
	/// buttons by their control names.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	public void InitializeScreen()
	{
		try
		{
			bool visible = false;
			// The Quorion id column is visible only when HaveModule reports the module in the
			// cashiers reply; in every other case, including an exception here, it stays hidden
			// from construction.
			if (CCommon.HaveModule("TS_ExportCashiers_Quorion", this.m_pRCashiers))
			{
				visible = true;
			}
			this.m_pDataGrid.Columns["iQuorionId"].Visible = visible;
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	public void OnKeyDown(object pSender, KeyEventArgs e)
	{
		try
		{
			// Acts only on keys not yet handled, and only when this page is the selected page of
			// its parent, since the handler receives keys for all pages.
			if (!e.Handled && this.m_pParent != null && this.m_pParent.SelectedPage == this)
			{
				Keys keyCode = e.KeyCode;
				// F1 adds and F2 edits; any other key leaves e.Handled unchanged, so it passes on
				// to other handlers. There is no key for delete.
				switch (keyCode)
				{
				case Keys.F1:
					this.Add();
					e.Handled = true;
					break;
				default:
					if (keyCode == Keys.F2)
					{
						this.Update();
						e.Handled = true;
					}
					break;
				}
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	public override void OnSubmit(object pSender, EventArgs e)
	{
		try
		{
			if (this.m_pParent != null && this.m_pParent.SelectedPage == this)
			{
				// The sender is compared by reference with each toolbar button; the three checks
				// are independent, and base.OnSubmit runs for every sender while this page is
				// selected.
				if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				{
					this.Add();
				}
				if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				{
					this.Delete();
				}
				if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				{
					this.Update();
				}
				base.OnSubmit(pSender, e);
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	public void OnDoubleClick(object pSender, EventArgs e)
	{
		try
		{
			// Only double-clicks on the payments grid open the edit dialog.
			if (pSender == this.m_pDataGrid)
			{
				this.Update();
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	public void OnValueChanged(object pSender, EventArgs e)
	{
		try
		{
			if (pSender == this.m_pRegion)
			{
				this.InitializeDataGrid();
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Fills the region box from GetRegions. The settings column with the box is shown only when
	/// there is more than one region to choose from; the selected region stays selected on reload.
	/// </summary>
	public void InitializeRegions()
	{
		try
		{
			// The current region is saved before Items.Clear, so it can be restored after the list
			// is rebuilt.
			object pSelected = this.m_pRegion.m_pValue;
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetRegions"));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			this.m_pRegion.m_bEventsDisabled = true;
			this.m_pRegion.Items.Clear();
			if (pReply != null)
			{
				foreach (System.Xml.XmlNode pRegion in pReply.SelectNodes("Packet/Region"))
				{
					// A Region node without iRegion gets the id -1 and one without sTitle gets an
					// empty title.
					this.m_pRegion.Items.Add(new CComboBoxItem(CXml.GetAttribute(pRegion, "iRegion", -1), CXml.GetAttribute(pRegion, "sTitle", "")));
				}
			}
			if (this.m_pRegion.Items.Count > 0)
			{
				// The first region is selected and then the saved one is restored; for example,
				// with regions 3 and 5 and 5 selected before, index 0 picks 3 and the restore puts
				// back 5.
				this.m_pRegion.SelectedIndex = 0;
				if (pSelected != null)
				{
					this.m_pRegion.m_pValue = pSelected;
				}
			}
			this.m_pRegion.m_bEventsDisabled = false;
			// With exactly one region the column is hidden, but that region stays selected and
			// still filters GetPayments.
			this.m_pLayout["pSettingsContainer"].m_bVisible = this.m_pRegion.Items.Count > 1;
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Lists the payments of the selected region (GetPayments iRegion; all payments when there are
	/// no regions), in till order.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Rows are cleared before the request, so a null reply leaves the grid empty rather
			// than stale.
			this.m_pDataGrid.Rows.Clear();
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
			if (this.m_pRegion.m_pValue != null)
			{
				pRequest["Packet"]["GetPayments"].SetAttribute("iRegion", CXml.ObjToXml(this.m_pRegion.m_pValue));
			}
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pReply == null)
			{
				return;
			}
			foreach (System.Xml.XmlNode pPayment in pReply.SelectNodes("Packet/Payment"))
			{
				// These three are read as raw strings so a missing or empty attribute becomes a
				// null cell rather than 0; for example iValue="" gives null, and iValue="1.5" is
				// converted to a decimal by CXml.XmlToObj.
				string sValue = CXml.GetAttribute(pPayment, "iValue");
				string sQuorionId = CXml.GetAttribute(pPayment, "iQuorionId");
				string sEftCompany = CXml.GetAttribute(pPayment, "iEftCompany");
				// Values follow the column order from iPayment to bDefault; missing attributes
				// default to -1, "", 0, 1 copy and false.
				this.m_pDataGrid.AddRow(new object[]
				{
					CXml.GetAttribute(pPayment, "iPayment", -1),
					CXml.GetAttribute(pPayment, "sTitle", ""),
					CXml.GetAttribute(pPayment, "sCipher", ""),
					CXml.GetAttribute(pPayment, "iSort", 0),
					(sQuorionId == null || sQuorionId.Equals("")) ? null : CXml.XmlToObj(typeof(int), sQuorionId),
					(sValue == null || sValue.Equals("")) ? null : CXml.XmlToObj(typeof(decimal), sValue),
					CXml.GetAttribute(pPayment, "iType", 0),
					CXml.GetAttribute(pPayment, "iNumCopies", 1),
					CXml.GetAttribute(pPayment, "bShowCurrency", false),
					CXml.GetAttribute(pPayment, "bCashDrawer", false),
					(sEftCompany == null || sEftCompany.Equals("")) ? null : CXml.XmlToObj(typeof(int), sEftCompany),
					CXml.GetAttribute(pPayment, "bDefault", false)
				});
			}
			// Rows are sorted by iSort ascending only after all of them have been added, so server
			// order does not matter.
			this.m_pDataGrid.Sort(this.m_pDataGrid.Columns["iSort"], System.ComponentModel.ListSortDirection.Ascending);
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Puts the current cell on the row of the payment iPayment, if it is listed.
	/// </summary>
	public void SelectPayment(ValueType iPayment)
	{
		try
		{
			// A null id, such as when the add dialog returns no id, leaves the selection
			// unchanged.
			if (iPayment == null)
			{
				return;
			}
			for (int i = 0; i < this.m_pDataGrid.Rows.Count; i++)
			{
				// Rows whose key cell is not an int are skipped, and the first matching row wins;
				// the current cell is put on sTitle because a hidden column cannot hold the
				// current cell.
				if (this.m_pDataGrid.Rows[i].Cells["iPayment"].Value is int && (int)this.m_pDataGrid.Rows[i].Cells["iPayment"].Value == (int)iPayment)
				{
					this.m_pDataGrid.CurrentCell = this.m_pDataGrid["sTitle", i];
					break;
				}
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Adds a payment of the selected region through CWndAddPayment (null m_iPayment is add mode).
	/// </summary>
	public void Add()
	{
		try
		{
			// A null m_iPayment starts the dialog in add mode. After OK, SelectPayment uses
			// whatever the dialog left in m_iPayment, so a new row is selected only if the dialog
			// stored its id there.
			CWndAddPayment.Instance.m_iPayment = null;
			// The region is passed as a ValueType; it is null when no region is selected.
			CWndAddPayment.Instance.m_iRegion = this.m_pRegion.m_pValue as ValueType;
			if (CWndAddPayment.Instance.ShowDialog() == DialogResult.OK)
			{
				this.InitializeDataGrid();
				this.SelectPayment(CWndAddPayment.Instance.m_iPayment);
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Edits the selected payment in CWndAddPayment.
	/// </summary>
	public void Update()
	{
		try
		{
			// Editing needs a current row whose hidden key is an int; otherwise the user sees the
			// not-selected message and nothing opens.
			if (this.m_pDataGrid.CurrentRow == null || !(this.m_pDataGrid.CurrentRow.Cells["iPayment"].Value is int))
			{
				CDebug.Show(CTranslator.Translate("PagePayments_NOTSELECTED", "Plačilo ni izbrano."), CDebug.Error);
				return;
			}
			// The id is taken before the dialog because InitializeDataGrid rebuilds all rows, and
			// it is used afterwards to reselect the edited payment.
			ValueType iPayment = (int)this.m_pDataGrid.CurrentRow.Cells["iPayment"].Value;
			CWndAddPayment.Instance.m_iPayment = iPayment;
			CWndAddPayment.Instance.m_iRegion = this.m_pRegion.m_pValue as ValueType;
			if (CWndAddPayment.Instance.ShowDialog() == DialogResult.OK)
			{
				this.InitializeDataGrid();
				this.SelectPayment(iPayment);
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Deletes the selected payment (DeletePayment iPayment) after a question.
	/// </summary>
	public void Delete()
	{
		try
		{
			if (this.m_pDataGrid.CurrentRow == null || !(this.m_pDataGrid.CurrentRow.Cells["iPayment"].Value is int))
			{
				CDebug.Show(CTranslator.Translate("PagePayments_NOTSELECTED", "Plačilo ni izbrano."), CDebug.Error);
				return;
			}
			int iPayment = (int)this.m_pDataGrid.CurrentRow.Cells["iPayment"].Value;
			// If the user does not confirm, nothing is sent and the grid is unchanged.
			if (!CDebug.Question(CTranslator.Translate("PagePayments_DELETEQUESTION", "Ali ste prepričani, da želite izbrisati plačilo?"), CDebug.Warning, false))
			{
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("DeletePayment"));
			pRequest["Packet"]["DeletePayment"].SetAttribute("iPayment", CXml.ObjToXml(iPayment));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A null reply ends here without reloading, so the deleted row may still be listed.
			if (pReply == null)
			{
				return;
			}
			// The old row index is saved before reloading and then clamped to the new row count;
			// for example, deleting the last of 5 rows at index 4 leaves 4 rows, and Math.Min(4,
			// 3) selects the new last row. An empty grid selects nothing.
			int iIndex = this.m_pDataGrid.CurrentRow.Index;
			this.InitializeDataGrid();
			if (this.m_pDataGrid.Rows.Count > 0)
			{
				this.m_pDataGrid.CurrentCell = this.m_pDataGrid["sTitle", Math.Min(iIndex, this.m_pDataGrid.Rows.Count - 1)];
			}
		}
		catch (Exception ex)
		{
			string text = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(text);
			CDebug.Write(text);
			CDebug.SendMail("Debug report", text);
			CDebug.Show(text, CDebug.Error);
		}
	}
	/// <summary>
	/// Destroy runs before base disposal, and the finally block makes sure base.Dispose(true) still
	/// runs if Destroy throws.
	/// </summary>
	protected override void Dispose(bool bDispose)
	{
		if (bDispose)
		{
			try
			{
				this.Destroy();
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
