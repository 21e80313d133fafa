/*
 * Builds a page that lists exchange-rate lists with their daily values, and refreshes those values
 * from external rate sources. The constructor builds the filter combo box, the period check box,
 * three date pickers, a read-only grid and one shortcut button per source. All of these route to
 * the page's OnValueChanged, OnSubmit, OnKeyDown and OnDoubleClick handlers. Print asks the server
 * for lists and values in one packet and fills the grid; Add, UpdateValues and Delete change data
 * through dialogs or delete packets and then reload. StaticRefresh runs without any UI: it reads
 * the options through GetSettings and GetSourceSettings, maps source rates to list ids, and writes
 * each rate through StoreValue. SendPacket reports every failure in the shared static
 * m_sLastError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Exchange-rate lists (server elements ExchangeRate{iExchangeRate, sRate "AAA:BBB"}) and their
/// values (ExchangeRateValue{iExchangeRateValue, iExchangeRate, pDate, iBid, iValue, iAsk}, one per
/// list and day, pDate at midnight).
/// </summary>
partial class CPageExchangeRates
{
	/// <summary>
	/// Builds the controls of the single page instance. Any exception is reported and swallowed, so
	/// a failure leaves a partly built page rather than throwing to the caller.
	/// </summary>
	public CPageExchangeRates()
	{
		try
		{
			// Only the first page ever built gets its controls; go through Instance.
			if (m_pInstance != null)
			{
				return;
			}
			// Set before any control is built, so an exception later in the constructor still
			// makes later constructions return early.
			m_pInstance = this;

			BackColor = Color.White;
			// Captions are looked up by a key made of a prefix and an id, with a default text as
			// the second argument; every caption below follows the same pattern.
			Text = CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DB7", "Tečajnica");

			// The key handler is attached to the shared window manager and filters on the selected
			// page itself.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			// Layout. In single-day mode only pDateContainer is shown; in period mode the from and
			// to dates and the show button are shown instead (InitializeScreen).
			m_pLayout = new CPanel();
			// The ids in this markup are the keys used with m_pLayout[...] here and in
			// InitializeScreen, so renaming one breaks those lookups. The width "*" takes the
			// space left over in the row.
			m_pLayout.Initialize("<table>" +
				"<tr height=\"22px\">" +
					"<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DC0", "Tečajnica")) + "</td>" +
					"<td width=\"200px\" id=\"pExchangeRate\"></td>" +
					"<td width=\"100px\" id=\"pPeriodDate\" style=\"padding-left: 10px\"></td>" +
					"<td width=\"110px\" id=\"pDateContainer\"></td>" +
					"<td width=\"110px\" id=\"pFromDateContainer\"></td>" +
					"<td width=\"115px\" id=\"pToDateContainer\" style=\"padding-left: 5px\"></td>" +
					"<td width=\"85px\" id=\"pRefreshValuesContainer\" style=\"padding-left: 5px\"></td>" +
					"<td width=\"*\"></td>" +
				"</tr>" +
				"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\" style=\"padding-top: 10px\"></td></tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			// Exchange rate filter; filled by InitializePage.
			m_pExchangeRate = new CComboBox();
			m_pLayout["pExchangeRate"].Controls.Add(m_pExchangeRate);
			// The combo box, the check box and the three date pickers all report to the same
			// OnValueChanged handler, so each of them triggers the same reaction.
			m_pExchangeRate.ValueChanged += new EventHandler(OnValueChanged);

			m_pPeriodDate = new CCheckBox();
			m_pPeriodDate.Text = CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DC8", "Obdobje");
			m_pLayout["pPeriodDate"].Controls.Add(m_pPeriodDate);
			m_pPeriodDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pDate = new CDateTimePicker();
			m_pDate.Value = DateTime.Now;
			m_pLayout["pDateContainer"].Controls.Add(m_pDate);
			m_pDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pFromDate = new CDateTimePicker();
			// The period defaults to the last month. AddMonths clamps to the end of a shorter
			// month, so on 31 March the from date becomes the last day of February.
			m_pFromDate.Value = DateTime.Now.AddMonths(-1);
			m_pLayout["pFromDateContainer"].Controls.Add(m_pFromDate);
			m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

			m_pToDate = new CDateTimePicker();
			m_pToDate.Value = DateTime.Now;
			m_pLayout["pToDateContainer"].Controls.Add(m_pToDate);
			m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

			// In period mode a changed filter only clears the grid; this button prints it.
			m_pRefreshValues = new CButton();
			m_pRefreshValues.Text = CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DD1", "Prikaži");
			m_pLayout["pRefreshValuesContainer"].Controls.Add(m_pRefreshValues);
			// OnSubmit recognises this button by comparing the sender with m_pRefreshValues.
			m_pRefreshValues.Submit += new EventHandler(OnSubmit);

			// DataGrid
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid is never edited in place; values change only through the dialog opened by
			// UpdateValues, and lists change through Add and Delete.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			{
				// The column order must match the argument order of CreateCells in Print:
				// iExchangeRate, iExchangeRateValue, sRate, pDate, iBid, iValue, iAsk.
				// UpdateValues and Delete read the hidden id columns by these names.
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iExchangeRate", "iExchangeRate", typeof(System.Int32), null);
				cColumn.Visible = false;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iExchangeRateValue", "iExchangeRateValue", typeof(System.Int32), null);
				cColumn.Visible = false;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("sRate", CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DC0", "Tečajnica"), typeof(string), null);
				cColumn.Width = 160;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("pDate", CTranslator.Translate("PageExchangeRates" + "_" + "4EB29DD9", "Datum"), typeof(DateTime), "dd.MM.yyyy");
				cColumn.Width = 100;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				// With the format "0.0000####" a value shows at least four and at most eight
				// decimals, so 1.5 shows as 1.5000 and 1.23456 as 1.23456.
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iBid", CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC282", "Nakupni tečaj"), typeof(decimal), "0.0000####");
				cColumn.Width = 110;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC27D", "Vrednost tečaja"), typeof(decimal), "0.0000####");
				cColumn.Width = 110;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("iAsk", CTranslator.Translate("WndAddExchangeRateValue" + "_" + "4ECFC278", "Prodajni tečaj"), typeof(decimal), "0.0000####");
				cColumn.Width = 110;
				cColumn.m_bFill = true;
				m_pDataGrid.Columns.Add(cColumn);
			}

			// Sources that can be refreshed from this page, each with its own shortcut button.
			m_aTypes = new ArrayList();
			m_aTypes.Add(new object[] { CExchangeRates.Type.CentralBankSlovenia, CTranslator.Translate("PageExchangeRates" + "_" + "REFRESHBSI", "osveži\r\nBanka Slovenije") });
			m_aTypes.Add(new object[] { CExchangeRates.Type.CentralBankBosnia, CTranslator.Translate("PageExchangeRates" + "_" + "REFRESHCBBH", "osveži\r\nCBBH") });
			m_aTypes.Add(new object[] { CExchangeRates.Type.XigniteMetals, CTranslator.Translate("PageExchangeRates" + "_" + "REFRESHXIGNITE", "osveži\r\nXigniteMetals") });
			m_aTypes.Add(new object[] { CExchangeRates.Type.CentralBankEurope, CTranslator.Translate("PageExchangeRates" + "_" + "REFRESHECB", "osveži\r\nECB") });

			// shortcuts
			{
				CPanel pContainer = new CPanel();
				pContainer.Initialize("<table bgcolor=\"#808080\">" +
									  "<tr height=\"*\">" +
									  "<td width=\"*\" id=\"pShortcuts\"></td>" +
									  "</tr>" +
									  "</table>");
				// The container is only kept in m_pShortcutsContainer here and is not added to
				// this page's Controls.
				m_pShortcutsContainer = pContainer;
				FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
				pShortcutsPanel.Dock = DockStyle.Fill;
				pContainer["pShortcuts"].Controls.Add(pShortcutsPanel);
				// These three buttons are bound to F1, F2 and F5. The source buttons below get no
				// key and are told apart only through m_pRefresh.
				CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageExchangeRates" + "_" + "ADDLOWER", "dodaj"));
				CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageExchangeRates" + "_" + "UPDATELOWER", "popravi"));
				CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F5, CTranslator.Translate("PageExchangeRates" + "_" + "REFRESHLOWER", "osveži"));
				for (int i = 0; i < m_aTypes.Count; i++)
				{
					object[] aType = m_aTypes[i] as object[];
					CButton pButton = CWndManager.Instance.AddShortcutButton(pShortcutsPanel, null, aType[1] as string);
					// When no button comes back, the source gets no m_pRefresh entry and cannot be
					// refreshed from this page.
					if (pButton != null)
					{
						pButton.Size = new Size(120, 26);
						// Maps each button to its source type; OnSubmit looks the sender up here
						// to pick the source to refresh.
						m_pRefresh[pButton] = aType[0];
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The message combines the exception's own trace with the current call stack. It then
			// goes to the debug output, the log, a mail and a message box; every UI method here
			// handles errors this way.
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the single date in day mode, or the from/to dates and the show button in period mode.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			bool bPeriod = m_pPeriodDate.Checked;
			// In period mode the single date is hidden and the from and to dates plus the show
			// button are shown; otherwise the reverse.
			m_pLayout["pDateContainer"].m_bVisible = !bPeriod;
			m_pLayout["pFromDateContainer"].m_bVisible = bPeriod;
			m_pLayout["pToDateContainer"].m_bVisible = bPeriod;
			m_pLayout["pRefreshValuesContainer"].m_bVisible = bPeriod;
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid. Day mode: one row per list (all lists or the chosen one) with its value on
	/// the chosen date, empty when none is stored. Period mode: one row per stored value of the
	/// lists between the from and to dates (inclusive), ordered by list and date.
	/// </summary>
	public void Print()
	{
		try
		{
			// Rows are cleared first, so an early return on a missing reply leaves an empty grid
			// rather than stale rows.
			m_pDataGrid.Rows.Clear();

			// A null value means no list is chosen, so GetExchangeRates goes without sRate and
			// every list is returned.
			string sRateFilter = m_pExchangeRate.m_pValue as string;
			bool bPeriod = m_pPeriodDate.Checked;

			// Both requests go in one packet, and the reply carries the ExchangeRate and
			// ExchangeRateValue elements side by side in its Packet.
			CCommunicationDocument pOutDocument = new CCommunicationDocument();
			XmlElement pGetRates = pOutDocument.CreateElement("GetExchangeRates");
			pOutDocument["Packet"].AppendChild(pGetRates);
			if (sRateFilter != null)
				pGetRates.SetAttribute("sRate", CXml.ObjToXml(sRateFilter));
			XmlElement pGetValues = pOutDocument.CreateElement("GetExchangeRateValues");
			pOutDocument["Packet"].AppendChild(pGetValues);
			// Only day mode limits the values to one date. In period mode every value of the
			// requested lists comes back, and the from/to range is applied below.
			if (!bPeriod)
				pGetValues.SetAttribute("pDate", CXml.ObjToXml(m_pDate.Value.Date));

			CCommunicationDocument pInDocument = CManager.Send(CManager.m_pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A null reply ends Print with the grid left empty.
			if (pInDocument == null)
				return;

			// Lists by id, in the order the server gives them.
			List<object[]> aRates = new List<object[]>();
			Dictionary<int, string> pRates = new Dictionary<int, string>();
			// Values by list id.
			Dictionary<int, List<XmlElement>> pValues = new Dictionary<int, List<XmlElement>>();

			for (XmlElement pElement = pInDocument["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
			{
				if (pElement.Name == "ExchangeRate")
				{
					int iExchangeRate = (int)CXml.XmlToObj(typeof(int), pElement.GetAttribute("iExchangeRate"));
					string sRate = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sRate")) as string;
					// Splitting on ':' turns "AAA:BBB" into the title "AAA => BBB"; a string
					// without a colon is shown as it is.
					string[] asSplited = sRate.Split(new char[] { ':' });
					string sTitle = asSplited.Length > 1 ? String.Format("{0} => {1}", asSplited[0], asSplited[1]) : sRate;
					aRates.Add(new object[] { iExchangeRate, sTitle });
					pRates[iExchangeRate] = sTitle;
				}
				else if (pElement.Name == "ExchangeRateValue")
				{
					object pExchangeRate = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iExchangeRate"));
					// Values without a readable list id are skipped, since they cannot be attached
					// to any list row.
					if (pExchangeRate == null)
						continue;
					int iExchangeRate = (int)pExchangeRate;
					if (!pValues.ContainsKey(iExchangeRate))
						pValues[iExchangeRate] = new List<XmlElement>();
					pValues[iExchangeRate].Add(pElement);
				}
			}

			List<DataGridViewRow> pRows = new List<DataGridViewRow>();
			for (int i = 0; i < aRates.Count; i++)
			{
				int iExchangeRate = (int)aRates[i][0];
				string sTitle = aRates[i][1] as string;

				// A list without values gets an empty list, so day mode still shows its row with
				// empty value cells.
				List<XmlElement> aValues = pValues.ContainsKey(iExchangeRate) ? pValues[iExchangeRate] : new List<XmlElement>();

				if (!bPeriod)
				{
					// In day mode the request was limited to the chosen date, so the first value
					// is the one for that day. The date cell always holds the chosen date, so
					// UpdateValues can open the dialog on that day even when no value exists yet.
					XmlElement pValue = aValues.Count > 0 ? aValues[0] : null;
					DataGridViewRow pRow = new DataGridViewRow();
					pRow.CreateCells(m_pDataGrid,
						iExchangeRate,
						pValue == null ? null : CXml.XmlToObj(typeof(int), pValue.GetAttribute("iExchangeRateValue")),
						sTitle,
						m_pDate.Value.Date,
						pValue == null ? null : CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iBid")),
						pValue == null ? null : CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iValue")),
						pValue == null ? null : CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iAsk")));
					pRows.Add(pRow);
				}
				else
				{
					DateTime pFrom = m_pFromDate.Value.Date;
					DateTime pTo = m_pToDate.Value.Date;
					List<XmlElement> aSorted = new List<XmlElement>(aValues);
					// Dates are parsed again on every comparison. Since one value exists per list
					// and day, the instability of List.Sort does not affect the order.
					aSorted.Sort(delegate(XmlElement a, XmlElement b)
					{
						return ((DateTime)CXml.XmlToObj(typeof(DateTime), a.GetAttribute("pDate"))).CompareTo((DateTime)CXml.XmlToObj(typeof(DateTime), b.GetAttribute("pDate")));
					});
					foreach (XmlElement pValue in aSorted)
					{
						DateTime pDate = ((DateTime)CXml.XmlToObj(typeof(DateTime), pValue.GetAttribute("pDate"))).Date;
						// Comparing by .Date makes both ends inclusive; with 1 to 31 March, a
						// value dated 31 March is shown whatever its time part.
						if (pDate < pFrom || pDate > pTo)
							continue;
						DataGridViewRow pRow = new DataGridViewRow();
						pRow.CreateCells(m_pDataGrid,
							iExchangeRate,
							CXml.XmlToObj(typeof(int), pValue.GetAttribute("iExchangeRateValue")),
							sTitle,
							pDate,
							CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iBid")),
							CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iValue")),
							CXml.XmlToObj(typeof(decimal), pValue.GetAttribute("iAsk")));
						pRows.Add(pRow);
					}
				}
			}

			// All rows are added in one call after every list has been processed.
			m_pDataGrid.Rows.AddRange(pRows.ToArray());
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Adds a new exchange-rate list and reloads the page.
	/// </summary>
	public void Add()
	{
		try
		{
			// The id is cleared so the shared dialog instance does not carry the id left by an
			// earlier use.
			CWndAddExchangeRate.Instance.m_iExchangeRate = null;
			if (CWndAddExchangeRate.Instance.ShowDialog() == DialogResult.OK)
			{
				// Only an OK result reloads the page, so a new list appears in the filter and in
				// the grid.
				InitializePage();
			}
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Edits the value of the selected row's list on the row's date.
	/// </summary>
	public void UpdateValues()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageExchangeRates" + "_" + "4EB3A0A2", "Tečajnica ni izbrana."), CDebug.Error);
				return;
			}

			// The id, date and index are read before the dialog, because Print afterwards clears
			// and rebuilds every row.
			object pExchangeRate = m_pDataGrid.CurrentRow.Cells["iExchangeRate"].Value;
			object pDate = m_pDataGrid.CurrentRow.Cells["pDate"].Value;
			int iRow = m_pDataGrid.CurrentRow.Index;

			CWndAddExchangeRateValue.Instance.m_iExchangeRate = pExchangeRate as System.ValueType;
			// Rows in both modes always hold a date, so this cast holds even for a day-mode row
			// without a stored value.
			CWndAddExchangeRateValue.Instance.m_pDate = ((DateTime)pDate).Date;
			if (CWndAddExchangeRateValue.Instance.ShowDialog() == DialogResult.OK)
			{
				Print();
				// Rows are rebuilt, so the selection is restored by index. The bound check covers
				// a grid that came back shorter, for example empty after a failed reply.
				if (iRow < m_pDataGrid.Rows.Count)
					m_pDataGrid.CurrentCell = m_pDataGrid["sRate", iRow];
			}
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Deletes the selected row's list together with all its values, after confirmation.
	/// </summary>
	public void Delete()
	{
		try
		{
			if (m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageExchangeRates" + "_" + "4EB3A0A2", "Tečajnica ni izbrana."), CDebug.Error);
				return;
			}
			// Only an explicit yes continues; any other answer returns without sending anything.
			if (CDebug.Question(CTranslator.Translate("PageExchangeRates" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati tečajnico z vsemi tečaji?"), CDebug.Warning, false) == false)
				return;

			object pExchangeRate = m_pDataGrid.CurrentRow.Cells["iExchangeRate"].Value;

			// The first request has no pDate, so every value of the list comes back and each one
			// can be deleted by its id.
			CCommunicationDocument pOutDocument = new CCommunicationDocument();
			XmlElement pGetValues = pOutDocument.CreateElement("GetExchangeRateValues");
			pOutDocument["Packet"].AppendChild(pGetValues);
			pGetValues.SetAttribute("iExchangeRate", CXml.ObjToXml(pExchangeRate));
			CCommunicationDocument pInDocument = CManager.Send(CManager.m_pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pInDocument == null)
				return;

			// The values first, then the list, in one packet.
			pOutDocument = new CCommunicationDocument();
			for (XmlElement pElement = pInDocument["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
			{
				if (pElement.Name != "ExchangeRateValue") continue;
				XmlElement pDeleteValue = pOutDocument.CreateElement("DeleteExchangeRateValue");
				pOutDocument["Packet"].AppendChild(pDeleteValue);
				// The id is copied as the raw attribute string from the reply, without converting
				// it.
				pDeleteValue.SetAttribute("iExchangeRateValue", pElement.GetAttribute("iExchangeRateValue"));
			}
			XmlElement pDelete = pOutDocument.CreateElement("DeleteExchangeRate");
			pOutDocument["Packet"].AppendChild(pDelete);
			pDelete.SetAttribute("iExchangeRate", CXml.ObjToXml(pExchangeRate));
			pInDocument = CManager.Send(CManager.m_pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pInDocument == null)
				return;

			// After a successful delete the page is reloaded, so the removed list leaves the
			// filter and the grid.
			InitializePage();
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Toolbar Add/Update/Delete, the period show button and the refresh buttons of the sources.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// Toolbar buttons are shared by all pages, so only the page that is selected reacts.
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

			// Each check stands on its own; a sender matches at most one of them.
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				Add();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
				UpdateValues();
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				Delete();
			if (sender == m_pRefreshValues)
				Print();

			// Source buttons are found through m_pRefresh; the null check guards the dictionary
			// lookup.
			if (sender != null && m_pRefresh.ContainsKey(sender))
			{
				CExchangeRates.Type pType = (CExchangeRates.Type)m_pRefresh[sender];
				// The refresh is for the chosen date and, when one is chosen, only for that list.
				if (StaticRefresh(pType, CManager.m_pSession, m_pDate.Value, m_pExchangeRate.m_pValue as string))
				{
					CDebug.Show(CTranslator.Translate("Manager_4EDD5942", "Tečajnica je uspešno osvežena."), CDebug.Notice);
				}
				else
				{
					// StaticRefresh leaves the reason for failure in m_sLastError.
					CDebug.Show(m_sLastError, CDebug.Error);
				}
				// The grid is printed again whether or not the refresh succeeded, so any values
				// that were stored show up.
				Print();
			}

			// The base handler runs after this page's own handling, for every sender.
			base.OnSubmit(sender, e);
		}
		catch (Exception ex)
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage);

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Downloads the rates of one source and stores them on the server as values of the
	/// matching lists. Settings come from Options/ExchangeRates (see CPageExchangeRatesSettings):
	/// the source addresses and the Xignite user name, Source[@iType]@bEnabled (an explicitly
	/// disabled source fails) and Source/Rate{sSourceRate, iExchangeRate} (the target list of a
	/// source rate). A source rate without a target goes to every server list whose sRate equals
	/// it. sOnlyRate ("AAA:BBB") limits the refresh to that source rate. Each value is written with
	/// AddExchangeRateValue, or UpdateExchangeRateValue when the list already has a value on that
	/// day. Returns false and sets m_sLastError when nothing can be stored.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	static public bool StaticRefresh(CExchangeRates.Type pType, TSession pSession, DateTime pDate, string sOnlyRate)
	{
		try
		{
			// Cleared first, so a message from an earlier call cannot be mistaken for this call's
			// failure.
			m_sLastError = null;

			if (pSession == null)
			{
				m_sLastError = CTranslator.Translate("PageExchangeRates" + "_" + "NOSESSION", "Uporabnik ni prijavljen.");
				return false;
			}
			// Only these four source types are accepted; any other value fails before the settings
			// are read.
			if (pType != CExchangeRates.Type.CentralBankSlovenia && pType != CExchangeRates.Type.CentralBankBosnia && pType != CExchangeRates.Type.XigniteMetals && pType != CExchangeRates.Type.CentralBankEurope)
			{
				m_sLastError = CTranslator.Translate("PageExchangeRates" + "_" + "UNKNOWNTYPE", "Neznana izvorna tečajnica.");
				return false;
			}

			// Settings
			XmlElement pSettings = GetSettings(false);
			XmlElement pSource = null;
			if (pSettings != null)
			{
				string sAddress;
				// A blank address leaves the current CExchangeRates address unchanged. The user
				// name below is taken as it comes, without that check.
				sAddress = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sCentralBankSloveniaAddress")) as string;
				if (sAddress != null && sAddress.Length > 0) CExchangeRates.m_sCentralBankSloveniaAddress = sAddress;
				sAddress = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sCentralBankBosniaAddress")) as string;
				if (sAddress != null && sAddress.Length > 0) CExchangeRates.m_sCentralBankBosniaAddress = sAddress;
				sAddress = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sCentralBankEuropeAddress")) as string;
				if (sAddress != null && sAddress.Length > 0) CExchangeRates.m_sCentralBankEuropeAddress = sAddress;
				sAddress = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sXigniteMetalsAddress")) as string;
				if (sAddress != null && sAddress.Length > 0) CExchangeRates.m_sXigniteMetalsAddress = sAddress;
				CExchangeRates.m_sXigniteMetalsUsername = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sXigniteMetalsUsername")) as string;

				// With bCreate false the options document is never changed by a refresh.
				pSource = GetSourceSettings(pSettings, pType, false);
			}

			// A source is refused only when bEnabled is present and does not read as true. A
			// missing attribute, or no Source element at all, counts as enabled.
			if (pSource != null && pSource.HasAttribute("bEnabled") && !true.Equals(CXml.XmlToObj(typeof(bool), pSource.GetAttribute("bEnabled"))))
			{
				m_sLastError = CTranslator.Translate("PageExchangeRates" + "_" + "DISABLED", "Črpanje podatkov iz te baze ni vklopljeno.");
				return false;
			}

			// Target lists of every source rate.
			Dictionary<string, List<int>> pTargets = new Dictionary<string, List<int>>();
			if (pSource != null)
			{
				// Rate elements without a source rate or target are skipped. Several Rate elements
				// with the same sSourceRate add up: two entries for "AAA:BBB" with targets 3 and 7
				// store the rate in both lists.
				for (XmlElement pRate = pSource.FirstChild as XmlElement; pRate != null; pRate = pRate.NextSibling as XmlElement)
				{
					if (pRate.Name != "Rate") continue;
					string sSourceRate = CXml.XmlToObj(typeof(string), pRate.GetAttribute("sSourceRate")) as string;
					object pTarget = CXml.XmlToObj(typeof(int), pRate.GetAttribute("iExchangeRate"));
					if (sSourceRate == null || pTarget == null) continue;
					if (!pTargets.ContainsKey(sSourceRate)) pTargets[sSourceRate] = new List<int>();
					pTargets[sSourceRate].Add((int)pTarget);
				}
			}

			CCommunicationDocument pOutDocument = new CCommunicationDocument();
			pOutDocument["Packet"].AppendChild(pOutDocument.CreateElement("GetExchangeRates"));
			// GetExchangeRates without sRate returns every list on the server.
			CCommunicationDocument pInDocument = SendPacket(pSession, pOutDocument);
			if (pInDocument == null)
				return false;

			Dictionary<string, List<int>> pByRate = new Dictionary<string, List<int>>();
			for (XmlElement pElement = pInDocument["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
			{
				if (pElement.Name != "ExchangeRate") continue;
				string sRate = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sRate")) as string;
				object pExchangeRate = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iExchangeRate"));
				if (sRate == null || pExchangeRate == null) continue;
				if (!pByRate.ContainsKey(sRate)) pByRate[sRate] = new List<int>();
				pByRate[sRate].Add((int)pExchangeRate);
			}
			// A rate mapped in the settings keeps only its mapped lists.
			foreach (KeyValuePair<string, List<int>> pPair in pByRate)
			{
				// Example: the settings map "AAA:BBB" to list 7, and the server has lists 2 and 7
				// with that sRate; only list 7 is written. A server list with "CCC:DDD" and no
				// mapping receives the "CCC:DDD" rate.
				if (!pTargets.ContainsKey(pPair.Key))
					pTargets[pPair.Key] = pPair.Value;
			}

			// sOnlyRate is matched against the source rate names, not the list ids, and narrows
			// pTargets to that one key.
			if (sOnlyRate != null && sOnlyRate.Length > 0)
			{
				if (!pTargets.ContainsKey(sOnlyRate))
				{
					m_sLastError = String.Format(CTranslator.Translate("PageExchangeRates" + "_" + "NORATE", "Tečajnica {0} ne obstaja."), sOnlyRate);
					return false;
				}
				List<int> aOnly = pTargets[sOnlyRate];
				pTargets = new Dictionary<string, List<int>>();
				pTargets[sOnlyRate] = aOnly;
			}

			if (pTargets.Count == 0)
			{
				m_sLastError = CTranslator.Translate("PageExchangeRates" + "_" + "NORATES", "Ni tečajnic za osvežitev.");
				return false;
			}

			// The names of the wanted rates are handed to the source as a set.
			Dictionary<string, bool> pRates = new Dictionary<string, bool>();
			foreach (string sRate in pTargets.Keys)
				pRates[sRate] = true;

			List<CExchangeRates.TExchangeRate> aExchangeRates = CExchangeRates.Refresh(pType, pRates, pDate);
			// A null result means the source download failed; its own message is passed on.
			if (aExchangeRates == null)
			{
				m_sLastError = CExchangeRates.m_sLastError;
				return false;
			}

			int iStored = 0;
			foreach (CExchangeRates.TExchangeRate pExchangeRate in aExchangeRates)
			{
				// Rates marked as errors and rates that were not asked for are skipped.
				if (pExchangeRate.m_bError) continue;
				if (!pTargets.ContainsKey(pExchangeRate.m_sRate)) continue;

				// The source's own date is used when it gives one, otherwise the requested date;
				// both are taken at midnight.
				DateTime pValueDate = pExchangeRate.m_pDate != null ? ((DateTime)pExchangeRate.m_pDate).Date : pDate.Date;
				foreach (int iExchangeRate in pTargets[pExchangeRate.m_sRate])
				{
					// The first failed store ends the refresh, and the values stored so far stay
					// on the server. StoreValue has already set m_sLastError.
					if (!StoreValue(pSession, iExchangeRate, pValueDate, pExchangeRate.m_iBid, pExchangeRate.m_iValue, pExchangeRate.m_iAsk))
						return false;
					iStored++;
				}
			}

			// A run that stores nothing is reported as a failure, even when no step failed.
			if (iStored == 0)
			{
				m_sLastError = CTranslator.Translate("AOExchangeRates" + "_" + "4EB41533", "Napaka pri pridobivanju podatkov.");
				return false;
			}

			return true;
		}
		catch (Exception ex)
		{
			// Exceptions become a false result with their message, so unattended callers need no
			// try block of their own.
			m_sLastError = ex.Message;
			CDebug.Debug(ex.Message + "(" + ex.StackTrace + ")");
			return false;
		}
	}

	/// <summary>
	/// Stores the value of one list on one day (pDate is taken at midnight): updates the value the
	/// list already has on that day, or adds a new one. Returns false and sets m_sLastError on
	/// failure.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	static public bool StoreValue(TSession pSession, int iExchangeRate, DateTime pDate, System.ValueType iBid, System.ValueType iValue, System.ValueType iAsk)
	{
		try
		{
			// Two round trips are made: one to find the day's existing value, one to write it.
			CCommunicationDocument pOutDocument = new CCommunicationDocument();
			XmlElement pGet = pOutDocument.CreateElement("GetExchangeRateValues");
			pOutDocument["Packet"].AppendChild(pGet);
			pGet.SetAttribute("iExchangeRate", CXml.ObjToXml(iExchangeRate));
			pGet.SetAttribute("pDate", CXml.ObjToXml(pDate.Date));
			CCommunicationDocument pInDocument = SendPacket(pSession, pOutDocument);
			if (pInDocument == null)
				return false;

			// Only the first ExchangeRateValue in the reply is used. Whether it exists decides
			// between an add and an update, and its id is copied as the raw attribute string.
			XmlElement pExisting = pInDocument["Packet"]["ExchangeRateValue"];

			pOutDocument = new CCommunicationDocument();
			XmlElement pWrite = pOutDocument.CreateElement(pExisting == null ? "AddExchangeRateValue" : "UpdateExchangeRateValue");
			pOutDocument["Packet"].AppendChild(pWrite);
			if (pExisting != null)
				pWrite.SetAttribute("iExchangeRateValue", pExisting.GetAttribute("iExchangeRateValue"));
			pWrite.SetAttribute("iExchangeRate", CXml.ObjToXml(iExchangeRate));
			pWrite.SetAttribute("pDate", CXml.ObjToXml(pDate.Date));
			// The three values are passed to ObjToXml as they come, including null.
			pWrite.SetAttribute("iBid", CXml.ObjToXml(iBid));
			pWrite.SetAttribute("iValue", CXml.ObjToXml(iValue));
			pWrite.SetAttribute("iAsk", CXml.ObjToXml(iAsk));
			pInDocument = SendPacket(pSession, pOutDocument);
			if (pInDocument == null)
				return false;

			return true;
		}
		catch (Exception ex)
		{
			m_sLastError = ex.Message;
			CDebug.Debug(ex.Message + "(" + ex.StackTrace + ")");
			return false;
		}
	}

	/// <summary>
	/// Sends without alerts, so it also works unattended. A missing reply or a Packet/Error reply
	/// sets m_sLastError and gives null.
	/// </summary>
	static private CCommunicationDocument SendPacket(TSession pSession, CCommunicationDocument pOutDocument)
	{
		// Unlike the UI calls in this class, all four flags are false here.
		CCommunicationDocument pInDocument = CManager.Send(pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, false, false, false, false) as CCommunicationDocument;
		if (pInDocument == null)
		{
			m_sLastError = CManager.m_sLastError;
			return null;
		}
		// A reply carrying an Error element counts as a failure even though a document came back,
		// and its sMessage becomes m_sLastError.
		XmlElement pError = pInDocument["Packet"]["Error"];
		if (pError != null)
		{
			m_sLastError = pError.GetAttribute("sMessage");
			return null;
		}
		return pInDocument;
	}

	/// <summary>
	/// The settings element Options/ExchangeRates, created when bCreate is set and it is missing
	/// (null otherwise, also when no options are loaded).
	/// </summary>
	static public XmlElement GetSettings(bool bCreate)
	{
		// Returns null when no options document or no Options root is loaded, whatever bCreate
		// says.
		if (COptions.m_pOptions == null || COptions.m_pOptions["Options"] == null)
			return null;
		XmlElement pSettings = COptions.m_pOptions["Options"]["ExchangeRates"];
		if (pSettings == null && bCreate)
		{
			// The new element is added to the in-memory options document only; nothing is saved
			// here.
			pSettings = COptions.m_pOptions.CreateElement("ExchangeRates");
			COptions.m_pOptions["Options"].AppendChild(pSettings);
		}
		return pSettings;
	}

	/// <summary>
	/// The Source child of the settings for one source type, created when bCreate is set.
	/// </summary>
	static public XmlElement GetSourceSettings(XmlElement pSettings, CExchangeRates.Type pType, bool bCreate)
	{
		// Source elements are matched on the string ObjToXml gives for the type's int value, so a
		// stored iType must use the same format.
		string sType = CXml.ObjToXml((int)pType);
		// The first matching Source wins; a later duplicate is never returned.
		for (XmlElement pSource = pSettings.FirstChild as XmlElement; pSource != null; pSource = pSource.NextSibling as XmlElement)
		{
			if (pSource.Name == "Source" && pSource.GetAttribute("iType") == sType)
				return pSource;
		}
		if (!bCreate)
			return null;
		// The new element is created through the settings' own document so it can be appended
		// there; pSettings must not be null.
		XmlElement pNew = pSettings.OwnerDocument.CreateElement("Source");
		pNew.SetAttribute("iType", sType);
		pSettings.AppendChild(pNew);
		return pNew;
	}
}
