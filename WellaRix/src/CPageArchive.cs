/*
 * Shows a date-and-table filter beside a read-only grid of archived events, through a single page
 * instance reached by Instance. The constructor builds the controls once. It wires both date
 * pickers and the table list to OnValueChanged, and the refresh button to OnSubmit. Each path ends
 * in Print(type, bSamePage), which sends a GetArchive request with the three filter values and
 * passes the reply to Print(type, response); that method turns the Archive elements into a
 * DataTable bound to the grid. Apart from Dispose, each method catches its own exceptions and
 * reports them through CDebug instead of passing them to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;


/*
 *    CPageArchive
 */

partial class CPageArchive : CPage
{
	public enum PrintType : int
	{
		DataGrid                   =  1,
	};

	/// <summary>
	/// The one page instance, stored by the first constructor call; Instance creates it on first
	/// use.
	/// </summary>
	public static CPageArchive m_pInstance;

	public CPanel m_pLayout;
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	public CButton m_pRefresh;
	public CDataGridView m_pDataGrid;
	public bool m_bErrors;
	public CComboBox m_pTable;

	public CPageArchive()
	{
		string sMsg;

		try {
			// Only the first instance builds its controls; any later construction returns here
			// with no controls, while m_pInstance keeps pointing to the first one.
			if (m_pInstance != null) {
				return;
			}
			m_pInstance = this;

			{
				{
					Color xColor = Color.White;
					this.BackColor = xColor;
				}
						((Panel)this).Text = CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "555DA798", /*sDefault:*/"Arhiv dogodkov");

				PageRemoved += new EventHandler(OnPageRemoved);

				// Layout markup: a 240px left column holds the labels and the pFromDate, pToDate,
				// pTable and pRefresh cells, and the pDataGrid cell takes the remaining width;
				// each control is placed into its cell through m_pLayout[id].
				m_pLayout = new CPanel();
				m_pLayout.Initialize(
					"<table>"
					+ "<tr height=\"*\">"
						+ "<td width=\"240px\">"
							+ "<table>"
								+ "<tr height=\"*\">"
									+ "<td width=\"*\">"
										+ "<table>"
											+ "<tr height=\"22px\">"
											+ "<td width=\"*\">" + CXml.Escape(/*sString:*/CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "DATEFROM", /*sDefault:*/"Datum od")) + "</td>"
												+ "<td width=\"140px\" id=\"pFromDate\"></td>"
											+ "</tr>"
											+ "<tr height=\"22px\">"
											+ "<td width=\"*\">" + CXml.Escape(/*sString:*/CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "DATETO", /*sDefault:*/"Datum do")) + "</td>"
												+ "<td width=\"140px\" id=\"pToDate\"></td>"
											+ "</tr>"
											+ "<tr height=\"22px\">"
											+ "<td width=\"*\">" + CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "555DBAD1", /*sDefault:*/"Tabela") + "</td>"
												+ "<td width=\"140px\" id=\"pTable\"></td>"
											+ "</tr>"
											+ "<tr height=\"20px\">"
												+ "<td width=\"75px\" id=\"pRefresh\"></td>"
											+ "</tr>"
										+ "</table>"
									+ "</td>"
								+ "</tr>"
							+ "</table>"
						+ "</td>"
						+ "<td width=\"*\" id=\"pDataGrid\"></td>"
					+ "</tr>"
				+ "</table>"
				);
				this.Controls.Add(m_pLayout);
				m_pFromDate = new CDateTimePicker();
				m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
				{
						// The range starts on the first day of the current month at 00:00:00.
						DateTime iDateTime = (new DateTime((DateTime.Now).Year, (DateTime.Now).Month, 1, 0, 0, 0));
						m_pFromDate.Value = iDateTime;
				}
				// The handler is attached only after the start value is set, so setting the
				// default does not trigger a reload; the table list and the end date keep the same
				// order.
				m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);
				m_pRefresh = new CButton();
				{
					m_pRefresh.Text = CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "REFRESH", /*sDefault:*/"Osveži");
				}
				m_pRefresh.Submit += new EventHandler(OnSubmit);
				m_pLayout["pRefresh"].Controls.Add(m_pRefresh);
				{
					m_pTable = new CComboBox();
					m_pLayout["pTable"].Controls.Add(m_pTable);
					for (int i = 0; i < CCommon.m_aTables.Length; i++) {
						string sTable = CCommon.m_aTables[i];
						m_pTable.Items.Add(new CComboBoxItem(sTable, /*sString:*/sTable));
					}
					// Turning sorting on orders the table names, and turning it off again keeps
					// that order while letting the next Insert put the all-tables entry at index 0
					// rather than into sorted position.
					m_pTable.Sorted = true;
					m_pTable.Sorted = false;
					// This entry has a null key, meaning no table is chosen; it is selected before
					// the handler is attached, so the first request goes out with no table.
					m_pTable.Items.Insert(0, /*iValue:*/new CComboBoxItem(/*sKey:*/null, /*sString:*/CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "555DBB94", /*sDefault:*/"Vse tabele")));
							((ComboBox)m_pTable).SelectedIndex = (int)(0);
					m_pTable.ValueChanged += new EventHandler(OnValueChanged);
				}
				m_pToDate = new CDateTimePicker();
				m_pLayout["pToDate"].Controls.Add(m_pToDate);
				{
						// The range ends on the last day of the current month at 23:59:59;
						// DaysInMonth gives 28 to 31, so in a 30-day month the end is day 30.
						DateTime iDateTime = (new DateTime((DateTime.Now).Year, (DateTime.Now).Month, DateTime.DaysInMonth((DateTime.Now).Year, (DateTime.Now).Month), 23, 59, 59));
						m_pToDate.Value = iDateTime;
				}
				m_pToDate.ValueChanged += new EventHandler(OnValueChanged);
				{
						m_pDataGrid = new CDataGridView();
						m_pDataGrid.AllowUserToAddRows = false;
						m_pDataGrid.AllowUserToDeleteRows = false;
						m_pDataGrid.AllowUserToResizeRows = false;
						m_pDataGrid.MultiSelect = true;
						m_pDataGrid.m_bSummary = true;
						m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
						m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
						// Rows cannot be added, deleted or edited by the user; the grid only shows
						// what Print binds to it.
						m_pDataGrid.ReadOnly = true;
				}
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	protected override void Dispose(
		bool iDisposing
	) {
		base.Dispose(iDisposing);
	}

	public static CPageArchive Instance
	{
		get
		{
			CPageArchive pResult;
			string sMsg;

			try {
				// Created lazily on first access; the constructor stores m_pInstance itself, so a
				// constructor that failed partway still leaves that partly built page here.
				if (m_pInstance == null) {
					m_pInstance = new CPageArchive();
				}

			} catch (Exception e) {
				sMsg = e.Message
					+(  "("
					  +e.StackTrace
					  +")\n"
					  +"\n"
					  +"STACK TRACE: \n"
					  +Environment.StackTrace)
				;
				CDebug.Debug(sMsg);
				CDebug.Write(sMsg);
				CDebug.SendMail("Debug report", sMsg);
				CDebug.Show(sMsg, CDebug.Error);
			}

			pResult = m_pInstance;
			return pResult;
		}
	}

	public override void InitializePage()
	{
		string sMsg;

		try {
			// The first fill uses the default filters and does not keep a scroll position.
			this.Print(CPageArchive.PrintType.DataGrid, /*bSamePage:*/false);

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public override void InitializeButtons()
	{
		string sMsg;

		try {
			base.InitializeButtons();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public override void OnSubmit(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			// Nothing happens, base.OnSubmit included, unless this page is the one its parent has
			// selected.
			if (m_pParent == null || m_pParent.SelectedPage != this) {
				return;
			}
			// The refresh button reloads with the current filters and keeps the grid's scroll
			// position.
			if (oSender == m_pRefresh) {
				this.Print(CPageArchive.PrintType.DataGrid, /*bSamePage:*/true);
			}
			base.OnSubmit(oSender, pEventArgs);

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnValueChanged(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			// A change of table or of either date reloads without keeping the scroll position;
			// other senders are ignored.
			if (oSender == m_pTable) {
				this.Print(CPageArchive.PrintType.DataGrid, /*bSamePage:*/false);
			}

			if (oSender == m_pFromDate) {
				this.Print(CPageArchive.PrintType.DataGrid, /*bSamePage:*/false);
			}

			if (oSender == m_pToDate) {
				this.Print(CPageArchive.PrintType.DataGrid, /*bSamePage:*/false);
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnPageRemoved(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			{
				DataTable pDataTable;
				{
					pDataTable = m_pDataGrid.DataSource as DataTable;
				}
				// Only the rows are removed; the columns and the binding stay until the next Print
				// replaces the DataSource. Before the first successful Print the grid may hold no
				// DataTable, hence the null check.
				if (pDataTable != null) {
					pDataTable.Rows.Clear();
				}
			}
		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnDoubleClick(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}
}

partial class CPageArchive
{
	/// <summary>
	/// Asks the server for the archived events of the chosen period (and table, when one is
	/// chosen) and shows them. bSamePage keeps the grid where it was scrolled to.
	/// </summary>
	public void Print(
		CPageArchive.PrintType pPrintType,
		bool bSamePage
	) {
		string sMsg;

		try {
			CCommunicationDocument pRequest = new CCommunicationDocument();
			XmlElement pGetArchive = pRequest.CreateElement("GetArchive");
			pRequest["Packet"].AppendChild(pGetArchive);
			// The table list's key goes out as sTable (null for the all-tables entry), with both
			// picker values as the range.
			pGetArchive.SetAttribute("sTable", CXml.ObjToXml(m_pTable.m_pValue));
			pGetArchive.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
			pGetArchive.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));

			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// When no reply arrives, the grid stays as it was.
			if (pResponse == null) {
				return;
			}

			// The scroll position is saved before the DataSource is replaced and restored
			// afterwards, so a refresh with bSamePage keeps the view where it was.
			if (bSamePage) {
				m_pDataGrid.SaveScrollBarPosition();
			}
			this.Print(pPrintType, pResponse);
			if (bSamePage) {
				m_pDataGrid.LoadScrollBarPosition();
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the Archive rows of pResponse into the grid, one column per attribute the rows carry
	/// (dates as dates), newest first.
	/// </summary>
	public void Print(
		CPageArchive.PrintType pPrintType,
		CCommunicationDocument pResponse
	) {
		string sMsg;

		try {
			DataTable pDataTable = new DataTable();
			List<XmlElement> aRows = new List<XmlElement>();
			// The first pass keeps the Archive children and collects the union of their attribute
			// names as columns, typed by the first letter: names starting with "p" become DateTime
			// columns and all others become strings. Example: one row with sTable and pCreated and
			// another with sUser give the columns sTable, pCreated and sUser.
			for (XmlElement pElement = pResponse["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement) {
				if (pElement.Name != "Archive") {
					continue;
				}
				aRows.Add(pElement);
				foreach (XmlAttribute pAttribute in pElement.Attributes) {
					if (!pDataTable.Columns.Contains(pAttribute.Name)) {
						pDataTable.Columns.Add(pAttribute.Name, pAttribute.Name.StartsWith("p") ? typeof(DateTime) : typeof(string));
					}
				}
			}
			// The second pass converts each attribute to its column's type. A value that converts
			// to null stays DBNull, and so does any attribute a row lacks; in the example above,
			// the sUser row has DBNull in sTable and pCreated.
			foreach (XmlElement pElement in aRows) {
				DataRow pRow = pDataTable.NewRow();
				foreach (XmlAttribute pAttribute in pElement.Attributes) {
					object pValue = CXml.XmlToObj(pDataTable.Columns[pAttribute.Name].DataType, pAttribute.Value);
					pRow[pAttribute.Name] = pValue == null ? DBNull.Value : pValue;
				}
				pDataTable.Rows.Add(pRow);
			}
			// Sorting the DefaultView puts the newest pCreated first in the bound grid; without
			// that column, the rows keep the reply's order.
			if (pDataTable.Columns.Contains("pCreated")) {
				pDataTable.DefaultView.Sort = "pCreated DESC";
			}

			// Only the DataGrid print type binds the table to the grid.
			if (pPrintType == CPageArchive.PrintType.DataGrid) {
				m_pDataGrid.DataSource = pDataTable;
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}
}
