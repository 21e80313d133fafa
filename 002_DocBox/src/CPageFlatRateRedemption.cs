using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;

partial class CPageFlatRateRedemption : CPage
{
	/// <summary>
	/// Single shared page. The constructor registers itself here, and Instance creates it on first
	/// use.
	/// </summary>
	public static CPageFlatRateRedemption m_pInstance;
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	public CTextBox m_pPartnerSearch;
	public ValueType m_iPartner;

	public CPageFlatRateRedemption()
	{
		bool bFinalize = false;

		try
		{
			// A second construction returns before any controls are built, so only the first
			// object has a layout, filters and a grid.
			if(m_pInstance != null)
			{
				bFinalize = true;
				return;
			}

			m_pInstance = this;



			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PageFlatRateRedemption_51935A10", "Odkupni blok");

			// Key presses come from the window manager and not from this control, so the shortcut
			// keys reach this page while other controls have focus.
			CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);



			m_pLayout = new CPanel();
			m_pLayout.Initialize
				(
					"<table>" +
					"<tr height=\"*\">" +
					"<td width=\"240px\">" +
					"<table>" +
					// ---- iCompany
					"<tr height=\"22px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_COMPANY", "Podjetje")) + "</td>" +
					"<td width=\"140px\" id=\"pCompany\"></td>" +
					"</tr>" +
					// ---- iOffice
					"<tr height=\"22px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_OFFICE", "Poslovalnica")) + "</td>" +
					"<td width=\"140px\" id=\"pOffice\"></td>" +
					"</tr>" +
					// ---- iStorage
					"<tr height=\"22px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_STORAGE", "Skladišče")) + "</td>" +
					"<td width=\"140px\" id=\"pStorage\"></td>" +
					"</tr>" +
					// ---- iPartner
					"<tr height=\"21px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_SUPPLIER", "Dobavitelj")) + "</td>" +
					"<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
					"</tr>" +
					// ----
					"<tr height=\"22px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_DATEFROM", "Datum od")) + "</td>" +
					"<td width=\"140px\" id=\"pFromDate\"></td>" +
					"</tr>" +
					"<tr height=\"22px\">" +
					"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageFlatRateRedemption_DATETO", "Datum do")) + "</td>" +
					"<td width=\"140px\" id=\"pToDate\"></td>" +
					"</tr>" +
					"<tr height=\"10px\">" +
					"<td width=\"*\"></td>" +
					"</tr>" +
					"</table>" +
					"</td>" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
					"</tr>" +
					"</table>"
				);
			this.Controls.Add(m_pLayout);



			// ---- iCompany
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- iOffice
			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- iStorage
			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pPartnerSearch = new CTextBox(typeof(string));
			m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
			m_pPartnerSearch.m_bSelectAll = true;
			m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- dDateFrom
			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// The default filter covers the whole current month. It runs from the 1st at 00:00:00
			// to the last day at 23:59:59. DaysInMonth handles month length, so a 30-day month
			// ends on the 30th at 23:59:59.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- dDateTo
			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += new EventHandler(this.OnValueChanged);

			// ----
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.MultiSelect = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// ---- iComputer
			CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			pComputer.Visible = false;
			m_pDataGrid.Columns.Add(pComputer);

			CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			pSequence.Visible = false;
			m_pDataGrid.Columns.Add(pSequence);

			// ---- sDocument
			CDataGridViewTextBoxColumn pDocument = new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageFlatRateRedemption_4BBF233B", "Prevzem"), typeof(string), null);
			pDocument.m_bMarked = true;
			pDocument.Width = 90;
			m_pDataGrid.Columns.Add(pDocument);

			// ---- pCreated
			CDataGridViewTextBoxColumn pCreated = new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageFlatRateRedemption_DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
			pCreated.Width = 75;
			m_pDataGrid.Columns.Add(pCreated);

			// ---- iCompany
			CDataGridViewTextBoxColumn pOffice = new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageFlatRateRedemption_4E0497BE", "Podjetje"), typeof(string), null);
			pOffice.Width = 120;
			m_pDataGrid.Columns.Add(pOffice);

			// ---- iOffice
			CDataGridViewTextBoxColumn pStorage = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageFlatRateRedemption_4E0497C1", "Poslovalnica"), typeof(string), null);
			pStorage.Width = 120;
			m_pDataGrid.Columns.Add(pStorage);

			// ----
			CDataGridViewTextBoxColumn pPartner = new CDataGridViewTextBoxColumn("sPartner", CTranslator.Translate("PageFlatRateRedemption_PARTNER", "Partner"), typeof(string), null);
			pPartner.Width = 120;
			m_pDataGrid.Columns.Add(pPartner);

			// ---- iTotal
			CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageFlatRateRedemption_4BBF2347", "Znesek"), typeof(decimal), "N2");
			pTotal.Width = 70;
			// Only iTotal takes part in the summary row enabled on the grid.
			pTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(pTotal);

			// ---- bBooked
			CDataGridViewCheckBoxColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageFlatRateRedemption_4BBF27AC", "Knjiž."));
			pBooked.Width = 40;
			m_pDataGrid.Columns.Add(pBooked);



			// ---- ShortcutsPanel
			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize
				(
					"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
					"</tr>" +
					"</table>"
				);
			// The panel is handed to the base page as its shortcut area. The F1, F2 and F12
			// buttons below only label keys; the key handler acts on them.
			m_pShortcutsContainer = pShortcutsContainer;

			// ---- pShortcutPanel
			FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
			pShortcutsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pShortcutsPanel);

			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageFlatRateRedemption_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageFlatRateRedemption_UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F12, CTranslator.Translate("PageFlatRateRedemption_BOOKLOWER", "knjiži"));



			bFinalize = true;
		}
		catch(Exception ex)
		{
			// Errors are logged, mailed and shown, then swallowed, so the caller carries on as if
			// the call returned normally.
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bFinalize = true;
		}
		finally
		{
			// This disposes only if neither the try nor the catch reached its end. A handled
			// exception still leaves the object alive.
			if(bFinalize == false)
			{
				Dispose(true);
			}
		}
	}

	public static CPageFlatRateRedemption Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CPageFlatRateRedemption();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public override void InitializePage()
	{
		try
		{
			// ---- m_bEventsDisabled
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;




			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();



			// ---- m_bEventsDisabled
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;




			// The grid is loaded once, after every filter holds its final value.
			InitializeDataGrid();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// Toolbar buttons are found by name. A missing name gives null and throws, and the
			// catch below reports it.
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void InitializePartner()
	{
		try
		{
			// The text is cleared with events muted so that writing it does not re-enter
			// OnValueChanged.
			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			// A null m_iPartner means no supplier filter, and the search box stays empty.
			if(m_iPartner != null)
			{
				CCommunicationDocument pDocument = new CCommunicationDocument();
				pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
				pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				// This is a blocking round trip. The response must contain Packet/Partner with an
				// sTitle attribute; otherwise the lookup throws, and the grid is not reloaded.
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				XmlElement pPartner = pResponse["Packet"]["Partner"];
				string sTitle = CXml.XmlToObj(typeof(string), pPartner.Attributes["sTitle"].Value) as string;

				m_pPartnerSearch.m_bEventsDisabled = true;
				m_pPartnerSearch.m_pValue = sTitle;
				m_pPartnerSearch.m_bEventsDisabled = false;
			}

			// The grid is reloaded whether or not a partner is set.
			InitializeDataGrid();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// The toolbar is shared by all pages, so clicks are ignored unless this page is the
			// selected one.
			if(m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}



			// ---- Add
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}

			// ---- Delete
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}

			// ---- Print
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				PrintDocument();
			}

			// ---- Update
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}



			base.OnSubmit(sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// Double-clicking anywhere on the grid prints; it does not open the edit window.
			if(sender == m_pDataGrid)
			{
				PrintDocument();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing == true)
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
		{
			base.Dispose(false);
		}
	}
}
