/*
 * Shows a list of document type 8 records filtered by company, office and a date range, and lets
 * the user add, edit, book and print them. One shared page object is handed out by Instance.
 * InitializePage fills the company and office lists while their change events are held off, then
 * loads the grid once. Each filter change, and each confirmed add, edit or booking, reloads the
 * grid through CManager.Send and keeps the current row selected by its iComputer/iSequence pair.
 * F1, F2 and F12 from the window manager's key events, and the toolbar buttons through OnSubmit,
 * reach the same Add, Update and Book paths, and both act only while this page is the parent's
 * selected page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

partial class CPageValueChange : CPage
{
	/// <summary>
	/// Set by the first constructor run and returned by Instance; a later construction sees it set
	/// and returns before building anything, so the shared page stays the first one.
	/// </summary>
	public static CPageValueChange m_pInstance;
	
	// >>> CONTROLS
	public CPanel m_pLayout;
	/// <summary>
	/// Its hidden iComputer and iSequence columns together identify a record; InitializeDataGrid,
	/// SelectDocument, Update, Book and PrintDocument all read the cells by these column names.
	/// </summary>
	public CDataGridView m_pDataGrid;
	/// <summary>
	/// A null m_pValue is the first, all-companies entry; InitializeOffices asks for offices only
	/// when this holds a company id.
	/// </summary>
	public CComboBox m_pCompany;
	/// <summary>
	/// A null m_pValue is the first, all-offices entry, and it is sent as the office filter of
	/// GetDocuments.
	/// </summary>
	public CComboBox m_pOffice;
	/// <summary>
	/// Together with m_pToDate this bounds the pCreated range sent to GetDocuments.
	/// </summary>
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	// <<< CONTROLS

	public CPageValueChange()
	{
		// The constructor reports any exception itself, so Instance still returns whatever
		// m_pInstance holds afterwards.
		try
		{
			if(m_pInstance != null)
			{
				return;
			}
			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate("PageValueChange"+"_"+"4BBF1DAF", "Spr. MP cen");

			// Keys of the whole window reach OnKeyDown, not only keys pressed on this page, so
			// OnKeyDown filters by the selected page itself.
			CWndManager.Instance.KeyDown += OnKeyDown;

			// init controls
			m_pLayout = new CPanel();
			// Left cell: a 240px filter column with four 22px rows of label and control. Right
			// cell: the grid filling the rest. Each id attribute names a cell that is fetched
			// below with m_pLayout["..."] to receive its control.
			m_pLayout.Initialize(
				"<table>"+
				"<tr height=\"*\">"+
				"<td width=\"240px\">"+
					"<table>"+
					"<tr height=\"22px\">"+
						"<td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageValueChange"+"_"+"COMPANY", "Podjetje"))+"</td>"+
						"<td width=\"140px\" id=\"pCompany\"></td>"+
						"</tr>"+
					"<tr height=\"22px\">"+
						"<td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageValueChange"+"_"+"OFFICE", "Poslovalnica"))+"</td>"+
						"<td width=\"140px\" id=\"pOffice\"></td>"+
						"</tr>"+
					"<tr height=\"22px\">"+
						"<td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageValueChange"+"_"+"DATEFROM", "Datum od"))+"</td>"+
						"<td width=\"140px\" id=\"pFromDate\"></td>"+
						"</tr>"+                                          
					"<tr height=\"22px\">"+
						"<td width=\"*\">"+CXml.Escape(CTranslator.Translate("PageValueChange"+"_"+"4BD04787", "Datum do"))+"</td>"+
						"<td width=\"140px\" id=\"pToDate\"></td>"+
						"</tr>"+
						"</table>"+
				"</td>"+
				"<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>"+
				"</tr>"+
				"</table>");
			Controls.Add(m_pLayout);

			// init member controls
			m_pDataGrid = new CDataGridView();
			// Rows are never typed in; InitializeDataGrid is the only place that fills them, and a
			// double click prints the current record instead of editing.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pDataGrid.ReadOnly = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// The two key columns are hidden but must keep these exact names, because cells are
			// looked up by name and Rows.Add in InitializeDataGrid fills the columns in this
			// order.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null) { Visible = false});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null) { Visible = false});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sDocument", CTranslator.Translate("PageValueChange"+"_"+"4BBF2635", "Zapisnik"), typeof(string), null) { m_bMarked = true, Width = 120});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("pCreated", CTranslator.Translate("PageValueChange"+"_"+"DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy"));
			// Despite the iCompany and iOffice names, these columns hold the sTitle strings of the
			// nested Company and Office elements, not ids.
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iCompany", CTranslator.Translate("PageValueChange"+"_"+"4E0497BE", "Podjetje"), typeof(string), null) { Width = 120});
			m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageValueChange"+"_"+"4E0497C1", "Poslovalnica"), typeof(string), null) { Width = 120});
			// Update and Book refuse a row whose value here is true.
			m_pDataGrid.Columns.Add(new CDataGridViewCheckBoxColumn("bBooked", CTranslator.Translate("PageValueChange"+"_"+"4BBF27F5", "Zaključeno")) { Width = 100});

			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// All four filters share OnValueChanged, which tells them apart by the sender.
			m_pCompany.ValueChanged += OnValueChanged;

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += OnValueChanged;

			m_pFromDate = new CDateTimePicker();
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
			// Each Value is set before ValueChanged is hooked, so the defaults load nothing. The
			// range runs from day 1 of the current month at 00:00:00.
			m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
			m_pFromDate.ValueChanged += OnValueChanged;

			m_pToDate = new CDateTimePicker();
			m_pLayout["pToDate"].Controls.Add(m_pToDate);
			// DaysInMonth gives the last day of the current month, for example 29 in a February of
			// a leap year, so the range ends on that day at 23:59:59.
			m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
			m_pToDate.ValueChanged += OnValueChanged;

			// init shortcuts container
			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize(
				"<table bgcolor=\"#808080\">"+
				"<tr height=\"*\">"+
				"<td width=\"*\" id=\"pShortcuts\"></td>"+
				"</tr>"+
				"</table>");
			// init shortcuts container
			m_pShortcutsContainer = pShortcutsContainer;
			// A flow panel lines up the shortcut buttons inside the single grey cell of the
			// container.
			FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
			pShortcuts.Dock = DockStyle.Fill;
			pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

			// The three labelled keys are the ones OnKeyDown handles: F1 for Add, F2 for Update
			// and F12 for Book.
			CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageValueChange"+"_"+"ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PageValueChange"+"_"+"UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageValueChange"+"_"+"BOOKLOWER", "knjiži"));
		}
		catch(Exception e)
		{
			// The report holds the exception's message and its stack trace, followed by the
			// current stack from Environment.StackTrace. It goes through CDebug's Debug, Write,
			// SendMail and Show in turn, and the same pattern recurs in the other catch blocks.
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	~CPageValueChange()
	{
		try
		{
			;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	/// <summary>
	/// Builds the page on the first read and then returns the same object on every later read.
	/// </summary>
	public static CPageValueChange Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CPageValueChange();
				}
			}
			catch(Exception e)
			{
				string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			finally
			{
				;
			}
			return m_pInstance;
		}
	}

	public override void InitializePage()
	{
		try
		{
			// disable events
			m_pCompany.m_bEventsDisabled = true;
			// The flags stay raised while both lists are refilled and their selections set, so
			// those changes do not each reload the grid through OnValueChanged.
			m_pOffice.m_bEventsDisabled = true;
			m_pFromDate.m_bEventsDisabled = true;
			m_pToDate.m_bEventsDisabled = true;

			// Companies must come first, because InitializeOffices reads m_pCompany.m_pValue to
			// decide which offices to request.
			InitializeCompanies();
			InitializeOffices();

			// enable events
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pFromDate.m_bEventsDisabled = false;
			m_pToDate.m_bEventsDisabled = false;

			// The grid is loaded once here, after the flags are lowered, with the restored filter
			// values.
			InitializeDataGrid();
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();

			// These are the toolbar buttons this page shows; OnSubmit maps them to Add,
			// PrintDocument and Update.
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public void Delete()
	{
		try
		{
			;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	/// <summary>
	/// The print preview calls this with the object array given to SetCallBack in PrintDocument,
	/// and element 0 is the document fetched there. The text is built for the preview's current
	/// printer into a new StringBuilder. If anything throws, for example when pData is not an
	/// array, the error is reported and null is returned.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			object[] aArgument = pData as object[];
			CCommunicationDocument pDocument = aArgument[0] as CCommunicationDocument;

			StringBuilder pBuilder = new StringBuilder();
			CDocument.GetDocumentString(pDocument, null, CWndPrintPreview.Instance.GetPrinter(), pBuilder);
			return pBuilder;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
		return null;
	}

	public void OnKeyDown(Object a, KeyEventArgs b)
	{
		try
		{
			// Keys that another handler already took, and keys arriving while another page is
			// selected, are left alone; keys other than F1, F2 and F12 stay unhandled.
			if(b.Handled || m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}
			switch(b.KeyCode)
			{
				case Keys.F1:
					Add();
					b.Handled = true;
					break;
				case Keys.F2:
					Update();
					b.Handled = true;
					break;
				case Keys.F12:
					Book();
					b.Handled = true;
					break;
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void OnSubmit(Object a, EventArgs b)
	{
		try
		{
			if(m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}
			// The sender is compared by reference with each named toolbar button. base.OnSubmit
			// still runs afterwards for every sender, including those handled here.
			if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				PrintDocument();
			}
			if(a == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}
			// base
			base.OnSubmit(a, b);
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		finally
		{
			;
		}
	}

	public void OnValueChanged(Object a, EventArgs b)
	{
		try
		{
			// A company change refills the offices before reloading the grid, because the office
			// filter depends on the company.
			if(a == m_pCompany)
			{
				// InitializeOffices raises the office list's own flag while it refills, so
				// refilling does not trigger a second grid load through the office branch.
				InitializeOffices();
				InitializeDataGrid();
			}
			if(a == m_pOffice)
			{
				InitializeDataGrid();
			}
			if(a == m_pFromDate)
			{
				InitializeDataGrid();
			}
			if(a == m_pToDate)
			{
				InitializeDataGrid();
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDoubleClick(Object a, EventArgs b)
	{
		try
		{
			// A double click anywhere on the grid prints the current row, which PrintDocument
			// checks for first.
			if(a == m_pDataGrid)
			{
				PrintDocument();
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the company filter (GetCompanies); the empty entry stands for every company. A company
	/// chosen before stays chosen.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// The value is read before Clear, because clearing the items drops the selection.
			object pPrevious = m_pCompany.m_pValue;
			m_pCompany.Items.Clear();
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageValueChange"+"_"+"ALLCOMPANIES", "Vsa podjetja")));
			// No filter attribute is passed, so every Company row of the reply is listed.
			foreach(System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				// Each item pairs the iCompany id, converted to int, with its sTitle as the shown
				// text.
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
			}
			// Unlike InitializeOffices, this method does not raise the events flag itself;
			// InitializePage does that around the call. Index 0 is the null entry, and a saved
			// company is put back only when it was not null.
			m_pCompany.SelectedIndex = 0;
			if(pPrevious != null)
			{
				m_pCompany.m_pValue = pPrevious;
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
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
			object pPrevious = m_pOffice.m_pValue;
			// The caller's flag is restored at the end rather than set false, so a call from
			// InitializePage, where it is already raised, leaves it raised.
			bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageValueChange"+"_"+"ALLOFFICES", "Vse poslovalnice")));
			// With the all-companies entry chosen, no request is sent and only the null entry
			// remains.
			if(m_pCompany.m_pValue != null)
			{
				foreach(System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
				{
					m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
				}
			}
			// A saved office is put back over index 0; whether it fits the new company is left to
			// the combo box's m_pValue.
			m_pOffice.SelectedIndex = 0;
			if(pPrevious != null)
			{
				m_pOffice.m_pValue = pPrevious;
			}
			m_pOffice.m_bEventsDisabled = bEventsDisabled;
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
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
		// The method has no catch, so exceptions reach the caller's catch. For example,
		// Get("GetOffices", "Office", "iCompany", 5) sends a GetOffices element carrying sLanguage
		// and iCompany 5, both converted by CXml.ObjToXml.
		System.Collections.ArrayList aRows = new System.Collections.ArrayList();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if(sAttribute != null)
		{
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// A null reply, or one that is not a CCommunicationDocument, yields an empty list, so the
		// callers just add no items.
		if(pResponse == null)
		{
			return aRows;
		}
		// Only direct child elements of Packet with the requested name are returned; text nodes
		// and other elements are skipped.
		foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
		{
			if(pNode is System.Xml.XmlElement && pNode.Name == sElement)
			{
				aRows.Add(pNode);
			}
		}
		return aRows;
	}

	/// <summary>
	/// Lists the retail price change records (documents of type 8) of the chosen company and office
	/// created between the two dates (GetDocuments, extended by their office and company for the
	/// titles). The row that was current stays current.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// The key pair of the current row is kept before Rows.Clear so that the same record
			// can be made current again below.
			object iCurrentComputer = null, iCurrentSequence = null;
			if(m_pDataGrid.CurrentRow != null)
			{
				iCurrentComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value;
				iCurrentSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
			}
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			System.Xml.XmlElement pGet = pRequest["Packet"]["GetDocuments"];
			// The company, office and dates are sent as they stand, so a null filter goes out as
			// whatever CXml.ObjToXml makes of null.
			pGet.SetAttribute("iType", CXml.ObjToXml(8));
			pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
			// The two extend flags ask for nested Office and Company elements, whose sTitle fill
			// the title columns.
			pGet.SetAttribute("bExtendOffice", CXml.ObjToXml(true));
			pGet.SetAttribute("bExtendCompany", CXml.ObjToXml(true));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// The grid was already cleared, so a failed request leaves it empty.
			if(pResponse == null)
			{
				return;
			}
			foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
				// Only Document children of Packet become rows; anything else in the reply is
				// skipped.
				if(pDocument == null || pDocument.Name != "Document")
				{
					continue;
				}
				// Values are passed by position in column order. A missing Company or Office child
				// gives an empty cell, and a bBooked that converts to null is shown as false.
				int iIndex = m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iComputer")),
					CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSequence")),
					CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument")),
					CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")),
					pDocument["Company"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Company"].GetAttribute("sTitle")),
					pDocument["Office"] == null ? null : CXml.XmlToObj(typeof(string), pDocument["Office"].GetAttribute("sTitle")),
					CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bBooked")) ?? false);
				// The cells hold boxed ints, so Equals compares values: a saved pair of 3 and 17
				// matches only the row with iComputer 3 and iSequence 17. If no row matches, the
				// grid's own current cell stands.
				if(iCurrentComputer != null && iCurrentComputer.Equals(m_pDataGrid.Rows[iIndex].Cells["iComputer"].Value) && iCurrentSequence != null && iCurrentSequence.Equals(m_pDataGrid.Rows[iIndex].Cells["iSequence"].Value))
				{
					m_pDataGrid.CurrentCell = m_pDataGrid.Rows[iIndex].Cells["sDocument"];
				}
			}
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Selects the row of the record iComputer/iSequence, when the list shows it.
	/// </summary>
	private void SelectDocument(ValueType iComputer, ValueType iSequence)
	{
		// The first row matching both values becomes current, and the scan stops there. With
		// either value null, nothing is selected.
		foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
		{
			if(iComputer != null && iComputer.Equals(pRow.Cells["iComputer"].Value) && iSequence != null && iSequence.Equals(pRow.Cells["iSequence"].Value))
			{
				m_pDataGrid.CurrentCell = pRow.Cells["sDocument"];
				return;
			}
		}
	}

	/// <summary>
	/// A new record in CWndAddValueChange; the stored one becomes the current row of the list.
	/// </summary>
	public void Add()
	{
		try
		{
			// Clearing both ids opens the dialog for a new record; after OK, the ids are read back
			// to find that record in the reloaded grid.
			CWndAddValueChange pWnd = CWndAddValueChange.Instance;
			pWnd.m_iComputer = null;
			pWnd.m_iSequence = null;
			// On cancel, nothing is reloaded and the selection stays as it was.
			if(pWnd.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			InitializeDataGrid();
			SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The current record in CWndAddValueChange. A booked one has changed the prices already and
	/// is not changed any more.
	/// </summary>
	public new void Update()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageValueChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
				return;
			}
			// true.Equals also copes with a null or non-bool cell, treating it as not booked.
			if(true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageValueChange"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CWndAddValueChange pWnd = CWndAddValueChange.Instance;
			// The cells hold boxed ints, so the as ValueType casts hand them on unchanged to the
			// dialog.
			pWnd.m_iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value as ValueType;
			pWnd.m_iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value as ValueType;
			if(pWnd.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			InitializeDataGrid();
			SelectDocument(pWnd.m_iComputer, pWnd.m_iSequence);
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Books (closes) the current record (BookDocument): the service gives its items their new
	/// retail prices; the stock stays as it is. A booked record is not booked again.
	/// </summary>
	public void Book()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageValueChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
				return;
			}
			if(true.Equals(m_pDataGrid.CurrentRow.Cells["bBooked"].Value))
			{
				CDebug.Show(CTranslator.Translate("PageValueChange"+"_"+"BOOKED", "Dokument je že knjižen."), CDebug.Error);
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("BookDocument"));
			// The key pair comes from the current row, which was checked above as present and not
			// booked.
			pRequest["Packet"]["BookDocument"].SetAttribute("iComputer", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iComputer"].Value));
			pRequest["Packet"]["BookDocument"].SetAttribute("iSequence", CXml.ObjToXml(m_pDataGrid.CurrentRow.Cells["iSequence"].Value));
			// Send has reported a refused booking already.
			if(CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
			{
				return;
			}
			// The reload shows the booked state the service now reports, and InitializeDataGrid
			// keeps this row current.
			InitializeDataGrid();
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the current record in the print preview, built by PrintCallBack.
	/// </summary>
	public void PrintDocument()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageValueChange"+"_"+"NOTSELECTED", "Zapisnik ni izbran."), CDebug.Error);
				return;
			}
			// The casts rely on InitializeDataGrid having filled both key cells with int values.
			CCommunicationDocument pDocument = CDocument.GetDocument((int)m_pDataGrid.CurrentRow.Cells["iComputer"].Value, (int)m_pDataGrid.CurrentRow.Cells["iSequence"].Value);
			// A reply without a Packet/Document element counts as not found, just like no reply.
			if(pDocument == null || pDocument["Packet"]["Document"] == null)
			{
				CDebug.Show(CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				return;
			}
			// Trim removes the trailing space when the record has an empty sDocument.
			CCommon.SetPrintPreviewDefaults(null, 1, null, (Text+" "+pDocument["Packet"]["Document"].GetAttribute("sDocument")).Trim());
			// The fetched document travels in a one-element array, which PrintCallBack unpacks as
			// element 0.
			CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), new object[] { pDocument });
			CWndPrintPreview.Instance.ShowDialog();
		}
		catch(Exception e)
		{
			string sError = e.Message+"("+e.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
}
