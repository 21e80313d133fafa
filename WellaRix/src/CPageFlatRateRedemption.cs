/*
 * Lists the documents of type CCommon.DOCUMENT_FLATRATEREDEMPTION in a read-only grid, with a left
 * column of filters for company, office, storage, seller and a date range. A changed filter goes
 * through OnValueChanged, which refills the combos below it from the top down and then calls
 * InitializeDataGrid. That method sends GetDocuments to the server and rebuilds every row. Each
 * document is keyed by its hidden iComputer and iSequence cells, which Add, Update, Book and
 * PrintDocument pass on and which a reload uses to keep the current row. One shared page lives in
 * m_pInstance, and keys and toolbar buttons act on it only while it is the selected page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;

partial class CPageFlatRateRedemption : CPage
{
	/// <summary>
	/// The one shared page. The constructor sets it and the Instance getter reads it.
	/// </summary>
	public static CPageFlatRateRedemption m_pInstance;
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	/// <summary>
	/// The text typed here is only a search for the seller dialog. After a choice it holds the
	/// chosen seller's title, and the filter itself is m_iPartner.
	/// </summary>
	public CTextBox m_pPartnerSearch;
	/// <summary>
	/// Seller filter as the id chosen in CWndPartners. Null means the slips of every seller, and
	/// the value is sent as iPartner in GetDocuments.
	/// </summary>
	public ValueType m_iPartner;

	public CPageFlatRateRedemption()
	{
		bool bFinalize = false;

		try
		{
			// When an instance already exists, the constructor returns before building any
			// control, and bFinalize = true keeps the finally block from disposing it.
			if(m_pInstance != null)
			{
				bFinalize = true;
				return;
			}

			m_pInstance = this;



			this.BackColor = Color.White;
			this.Text = CTranslator.Translate("PageFlatRateRedemption_51935A10", "Odkupni blok");

			// The handler is attached to the main window's KeyDown, not to this page, so OnKeyDown
			// must check that this page is the selected one.
			CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);



			m_pLayout = new CPanel();
			// The markup is a layout table: a 240px filter column with 140px input cells, and a
			// grid cell that takes the rest. Each id here must match a key read with
			// m_pLayout["..."] below, or the control cannot be placed.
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
			// Starts the range at midnight on the first day of the current month.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- dDateTo
			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// Ends the range at 23:59:59 on the last day of the current month, from DaysInMonth.
			// In a non-leap February the range runs from the 1st 00:00:00 to the 28th 23:59:59.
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
			// iComputer and iSequence together identify a document. They are hidden but still hold
			// the key that booking, printing and row restoring read.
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
			pTotal.m_bSummary = true;
			m_pDataGrid.Columns.Add(pTotal);

			// ---- bBooked
			CDataGridViewCheckBoxColumn pBooked = new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageFlatRateRedemption_4BBF27AC", "Knjiž."));
			pBooked.Width = 40;
			m_pDataGrid.Columns.Add(pBooked);



			// ---- ShortcutsPanel
			CPanel pShortcutsContainer = new CPanel();
			// A grey one-cell panel whose pShortcuts cell holds a flow panel of key buttons. The
			// panel is handed to the inherited m_pShortcutsContainer.
			pShortcutsContainer.Initialize
				(
					"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
					"</tr>" +
					"</table>"
				);
			m_pShortcutsContainer = pShortcutsContainer;

			// ---- pShortcutPanel
			FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
			pShortcutsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pShortcutsPanel);

			// The labelled keys F1, F2 and F12 are the same three that OnKeyDown handles.
			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageFlatRateRedemption_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageFlatRateRedemption_UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F12, CTranslator.Translate("PageFlatRateRedemption_BOOKLOWER", "knjiži"));



			bFinalize = true;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bFinalize = true;
		}
		finally
		{
			if(bFinalize == false)
			{
				Dispose(true);
			}
		}
	}

	/// <summary>
	/// Creates the page on first use. Any error is reported, and the getter still returns whatever
	/// m_pInstance holds at that point.
	/// </summary>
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




			// The order matters: offices read the chosen company and storages read the chosen
			// office, so each list must be filled after the one above it.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();



			// ---- m_bEventsDisabled
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;




			// A single reload runs after all filters are set and their events are back on.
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
			// Base setup runs first, then this page adds Add, Print and Update to the shared
			// toolbar.
			base.InitializeButtons();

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

	/// <summary>
	/// Fills the company filter (GetCompanies); the empty entry stands for every company.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// The old id is kept because Items.Clear and SelectedIndex = 0 reset the selection.
			// For example, a previous value of 5 is written back after the list is rebuilt.
			object pPrevious = m_pCompany.m_pValue;

			m_pCompany.Items.Clear();
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageFlatRateRedemption_ALLCOMPANIES", "Vsa podjetja")));

			// Each Company element gives an item whose value is iCompany as int and whose text is
			// sTitle. An empty reply leaves only the null entry.
			foreach(XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
			}

			m_pCompany.SelectedIndex = 0;

			// A company chosen before stays chosen.
			if(pPrevious != null)
			{
				m_pCompany.m_pValue = pPrevious;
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

	/// <summary>
	/// Fills the office filter with the offices of the chosen company (GetOffices{iCompany}); with
	/// no company chosen only the empty entry (every office) is there.
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			// The old office id is written back after the refill, as in InitializeCompanies.
			object pPrevious = m_pOffice.m_pValue;

			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageFlatRateRedemption_ALLOFFICES", "Vse poslovalnice")));

			// With the null company entry chosen, no request is sent, so the list holds just the
			// null entry.
			if(m_pCompany.m_pValue != null)
			{
				foreach(XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
				{
					m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
				}
			}

			m_pOffice.SelectedIndex = 0;

			if(pPrevious != null)
			{
				m_pOffice.m_pValue = pPrevious;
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

	/// <summary>
	/// Fills the storage filter with the storages of the chosen office (GetStorages{iOffice}).
	/// </summary>
	public void InitializeStorages()
	{
		try
		{
			object pPrevious = m_pStorage.m_pValue;

			m_pStorage.Items.Clear();
			m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageFlatRateRedemption_ALLSTORAGES", "Vsa skladišča")));

			// With no office chosen, no request is sent and the list holds only the null entry.
			if(m_pOffice.m_pValue != null)
			{
				foreach(XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
				{
					m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
				}
			}

			m_pStorage.SelectedIndex = 0;

			if(pPrevious != null)
			{
				// Restores the previous storage id after SelectedIndex = 0 has reset it.
				m_pStorage.m_pValue = pPrevious;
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

	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	/// </summary>
	private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// The request is a Packet holding one sCommand element, with a single filter attribute
		// when sAttribute is given. For example, Get("GetOffices", "Office", "iCompany", 3) sends
		// one GetOffices element with iCompany set from 3.
		System.Collections.ArrayList aRows = new System.Collections.ArrayList();

		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));

		if(sAttribute != null)
		{
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}

		CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

		// A null reply gives an empty list, so the calling loop adds nothing.
		if(pResponse == null)
		{
			return aRows;
		}

		// Only elements named sElement that sit directly under Packet are returned. Text nodes and
		// other element names are skipped.
		foreach(XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			if(pNode is XmlElement && pNode.Name == sElement)
			{
				aRows.Add(pNode);
			}
		}

		return aRows;
	}

	/// <summary>
	/// Lists the flat-rate purchase slips (documents of type 34) of the chosen company, office,
	/// storage and seller created between the two dates; the current row stays current.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Both keys stay null when no row is current, so the overload then picks no row.
			object iCurrentComputer = null;
			object iCurrentSequence = null;

			if(m_pDataGrid.CurrentRow != null)
			{
				iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
				iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			}

			InitializeDataGrid(iCurrentComputer, iCurrentSequence);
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

	/// <summary>
	/// Lists the slips (GetDocuments{iType=34}) and makes the slip iCurrentComputer/iCurrentSequence
	/// the current row when the list shows it.
	/// </summary>
	public void InitializeDataGrid(object iCurrentComputer, object iCurrentSequence)
	{
		try
		{
			// Every filter is sent as given, and a null combo value or a null m_iPartner goes
			// through ObjToXml unchanged. The two Extend flags ask for Company and Office child
			// elements, which the row loop reads for titles.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));

			XmlElement pGet = pRequest["Packet"]["GetDocuments"];
			pGet.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_FLATRATEREDEMPTION));
			pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
			pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
			pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));

			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// The rows are cleared after the send and before the null check, so a null reply
			// leaves the grid empty.
			m_pDataGrid.Rows.Clear();

			if(pResponse == null)
			{
				return;
			}

			foreach(XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				XmlElement pDocument = pNode as XmlElement;

				if(pDocument == null || pDocument.Name != "Document")
				{
					continue;
				}

				// Rows.Add() returns the new index, and the cells are then filled by column name.
				int iIndex = m_pDataGrid.Rows.Add();
				DataGridViewRow pRow = m_pDataGrid.Rows[iIndex];

				pRow.Cells["iComputer"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer"));
				pRow.Cells["iSequence"].Value = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence"));
				pRow.Cells["sDocument"].Value = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument"));
				pRow.Cells["pCreated"].Value = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
				// When the reply has no Company or Office child, the cell shows the raw id
				// attribute instead of a title.
				pRow.Cells["iCompany"].Value = pDocument["Company"] != null ? pDocument["Company"].GetAttribute("sTitle") : pDocument.GetAttribute("iCompany");
				pRow.Cells["iOffice"].Value = pDocument["Office"] != null ? pDocument["Office"].GetAttribute("sTitle") : pDocument.GetAttribute("iOffice");
				pRow.Cells["sPartner"].Value = pDocument["Partner"] != null ? pDocument["Partner"].GetAttribute("sTitle") : null;
				pRow.Cells["iTotal"].Value = CXml.XmlToObj(typeof(decimal), pDocument.GetAttribute("iTotal"));
				// An empty bBooked attribute counts as false. Any other value is parsed as bool.
				pRow.Cells["bBooked"].Value = pDocument.GetAttribute("bBooked") != "" && (bool)CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked"));

				// Equals on the boxed values compares by value, so a key of 3 passed in matches a
				// cell holding 3.
				if(iCurrentComputer != null && iCurrentComputer.Equals(pRow.Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(pRow.Cells["iSequence"].Value))
				{
					// The current cell is set to a visible column, because DataGridView does not
					// accept a hidden cell as CurrentCell.
					m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				}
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

	/// <summary>
	/// The selected slip, or null after telling that none is selected.
	/// </summary>
	private DataGridViewRow SelectedRow()
	{
		// Every caller returns at once on null, so this message is the only feedback when nothing
		// is selected.
		if(m_pDataGrid.CurrentRow == null)
		{
			CDebug.Show(CTranslator.Translate("PageFlatRateRedemption_NOTSELECTED", "Odkupni blok ni izbran."), CDebug.Error);

			return null;
		}

		return m_pDataGrid.CurrentRow;
	}

	/// <summary>
	/// F1: a new slip in CWndAddFlatRateRedemption; the stored one is the current row of the list.
	/// </summary>
	public void Add()
	{
		try
		{
			// The dialog is a shared instance, so all four keys are reset to null and it does not
			// open on the slip edited last time.
			CWndAddFlatRateRedemption pWnd = CWndAddFlatRateRedemption.Instance;

			pWnd.m_iComputer = null;
			pWnd.m_iSequence = null;
			pWnd.m_iSourceComputer = null;
			pWnd.m_iSourceSequence = null;

			if(pWnd.ShowDialog() == DialogResult.OK)
			{
				// The dialog's own m_iComputer and m_iSequence after OK select the new slip in the
				// reloaded list.
				InitializeDataGrid(pWnd.m_iComputer, pWnd.m_iSequence);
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

	/// <summary>
	/// F2: the selected slip in CWndAddFlatRateRedemption; a booked one has brought its goods in
	/// already and is not changed any more.
	/// </summary>
	public new void Update()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();

			if(pRow == null)
			{
				return;
			}

			// true.Equals matches only a boxed true. A null or false cell goes on to the dialog.
			if(true.Equals(pRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageFlatRateRedemption_BOOKEDUPDATE", "Odkupni blok je že knjižen in ga ni mogoče popraviti."), CDebug.Error);

				return;
			}

			CWndAddFlatRateRedemption pWnd = CWndAddFlatRateRedemption.Instance;

			// The keys are passed as ValueType through "as". A cell whose value is not a value
			// type gives null here.
			pWnd.m_iComputer = pRow.Cells["iComputer"].Value as ValueType;
			pWnd.m_iSequence = pRow.Cells["iSequence"].Value as ValueType;
			pWnd.m_iSourceComputer = null;
			pWnd.m_iSourceSequence = null;

			if(pWnd.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid(pWnd.m_iComputer, pWnd.m_iSequence);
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

	/// <summary>
	/// F12: books the selected slip (BookDocument): the goods bought come into its storage. A booked
	/// slip is booked once only.
	/// </summary>
	public void Book()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();

			if(pRow == null)
			{
				return;
			}

			if(true.Equals(pRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageFlatRateRedemption_BOOKED", "Odkupni blok je že knjižen."), CDebug.Error);

				return;
			}

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
			// The booking request carries only the two key values of the selected row.
			pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(pRow.Cells["iComputer"].Value));
			pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(pRow.Cells["iSequence"].Value));

			// Send has reported a refused booking already.
			if(CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
			{
				return;
			}

			// The parameterless reload reads the current row before clearing, so the booked slip
			// stays selected and now shows as booked.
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

	/// <summary>
	/// Print / double click: the selected slip in the print preview (CDocument.PrintDocument).
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			DataGridViewRow pRow = SelectedRow();

			if(pRow == null)
			{
				return;
			}

			// The casts need boxed int values in both key cells. A null cell throws, and the catch
			// below reports it.
			CDocument.PrintDocument((int)pRow.Cells["iComputer"].Value, (int)pRow.Cells["iSequence"].Value, CCommon.DOCUMENT_FLATRATEREDEMPTION);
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

	/// <summary>
	/// F1 adds, F2 changes and F12 books the selected slip (the shortcut buttons of the page).
	/// </summary>
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// The handler hangs on the main window, so it acts only for the selected page.
			if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}

			// Only F1, F2 and F12 are marked as handled. Every other key passes through untouched.
			switch(e.KeyCode)
			{
				case Keys.F1:
					Add();
					e.Handled = true;
					break;
				case Keys.F2:
					// Book is reached only through F12 here, since OnSubmit has no branch for it.
					Update();
					e.Handled = true;
					break;
				case Keys.F12:
					Book();
					e.Handled = true;
					break;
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

	/// <summary>
	/// A changed filter reloads the list; a changed company or office first refills the offices and
	/// storages below it.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			// A company change refills both offices and storages with their events off, so only
			// the reload at the end runs.
			if(sender == m_pCompany)
			{
				m_pOffice.m_bEventsDisabled = true;
				m_pStorage.m_bEventsDisabled = true;

				InitializeOffices();
				InitializeStorages();

				m_pOffice.m_bEventsDisabled = false;
				m_pStorage.m_bEventsDisabled = false;
			}

			// An office change refills only the storages.
			if(sender == m_pOffice)
			{
				m_pStorage.m_bEventsDisabled = true;

				InitializeStorages();

				m_pStorage.m_bEventsDisabled = false;
			}

			// Typing a seller opens the partner selector with the text typed so far; an emptied box
			// lists the slips of all sellers.
			if(sender == m_pPartnerSearch)
			{
				string sSearch = m_pPartnerSearch.m_pValue as string;

				// Text of only spaces counts as empty: "  " trims to "" and clears the seller
				// filter.
				if(sSearch != null && sSearch.Trim() != "")
				{
					CWndPartners pPartners = CWndPartners.Instance;

					pPartners.m_pInput.m_bEventsDisabled = true;
					pPartners.m_pInput.m_pValue = sSearch;
					pPartners.m_pInput.m_bEventsDisabled = false;

					// Cancelling the dialog keeps the previous m_iPartner.
					if(pPartners.ShowDialog() == DialogResult.OK)
					{
						m_iPartner = pPartners.m_iPartner;
					}
				}
				else
				{
					m_iPartner = null;
				}

				// InitializePartner rewrites the box and reloads the grid, and the return that
				// follows keeps the list from loading twice.
				InitializePartner();

				return;
			}

			// Storage and date changes, plus the company and office cases above, end here in one
			// reload.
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
			// Events are turned off for each write to the box, so the write does not come back
			// into OnValueChanged and open the seller dialog again.
			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			// With no seller chosen, the box stays empty and the reload lists every seller.
			if(m_iPartner != null)
			{
				CCommunicationDocument pDocument = new CCommunicationDocument();
				pDocument["Packet"].AppendChild(pDocument.CreateElement("GetPartners"));
				pDocument["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// The title is taken from the first Partner element in the reply.
				XmlElement pPartner = pResponse["Packet"]["Partner"];
				string sTitle = CXml.XmlToObj(typeof(string), pPartner.Attributes["sTitle"].Value) as string;

				m_pPartnerSearch.m_bEventsDisabled = true;
				m_pPartnerSearch.m_pValue = sTitle;
				m_pPartnerSearch.m_bEventsDisabled = false;
			}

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
			// Toolbar buttons are shared by all pages, so only the selected page reacts.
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
			// Only a double click on the grid prints the current slip.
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
		// Both branches pass the flag on to base.Dispose.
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
