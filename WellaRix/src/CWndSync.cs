/*
 * Asks the server to synchronize chosen tables with one service, either toward it or from it, over
 * a date range, only urgent data, or everything. The constructor builds the layout, two groups of
 * options and a grid with one row per name in CCommon.m_aTables, sorted by name. On each showing
 * OnLoad resets every choice, and OnShown closes with Abort when m_iService is null or -1. The
 * select buttons go through OnSubmit, and F12 runs Submit, which sends SyncService. OnClosing
 * clears m_iService, so the key has to be set again before each showing, and Destroy releases the
 * static instance when the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;

class CWndSync : CWindow
{
	/// <summary>
	/// The shared dialog; Destroy sets it back to null so Instance builds a new one after disposal.
	/// </summary>
	public static CWndSync m_pInstance;

	/// <summary>
	/// Boxed key of the target service; OnShown rejects null and -1, Submit sends it as iService,
	/// and every close clears it.
	/// </summary>
	public ValueType m_iService;

	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	/// <summary>
	/// These buttons have no shortcut key; OnSubmit tells them apart by comparing the sender.
	/// </summary>
	public CButton m_pSelectAll;
	public CButton m_pUnSelectAll;

	public CButton m_pSubmit;

	/// <summary>
	/// The direction buttons and the period buttons sit in separate panels, which is how WinForms
	/// groups radio buttons, so one choice in each panel can be checked at a time.
	/// </summary>
	public FlowLayoutPanel m_pSync;
	public CRadioButton m_pSyncTo;
	public CRadioButton m_pSyncFrom;

	public FlowLayoutPanel m_pSyncDate;
	public CRadioButton m_pSyncDateDate;
	public CRadioButton m_pSyncDateUrgent;
	public CDateTimePicker	m_pSyncDateDateFrom;
	public CDateTimePicker	m_pSyncDateDateTo;
	public CLabel m_pSyncDateDateToLabel;
	public CLabel m_pSyncDateDateInfo;
	public CRadioButton m_pSyncDateAll;

	public CWndSync() : base()
	{
		try
		{
			if(m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;

			Size = new Size(780, 570);

			Text = CTranslator.Translate("WndSync" + "_" + "519CCC67", "Sinhroniziranje podatkov");

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			
			KeyDown += new KeyEventHandler(OnKeyDown);

			// The Closing handler clears m_iService on every close, whether by OK, Cancel or
			// Abort.
			Closing += new System.ComponentModel.CancelEventHandler(OnClosing);

			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>"
				+ "<tr height=\"*\">"
					+ "<td width=\"*\">"
						+ "<table>"
							+ "<tr height=\"22px\">"
								+ "<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("WndSync" + "_" + "519CCC7A", "Smer sinhroniziranja") + "</td>"
							+ "</tr>"
							+ "<tr height=\"48px\">"
								+ "<td width=\"*\" id=\"pSync\"></td>"
							+ "</tr>"
							+ "<tr height=\"22px\">"
								+ "<td width=\"*\" style=\"font-weight: bold\">" + CTranslator.Translate("WndSync" + "_" + "519CCCD8", "Datumsko obdobje sinhroniziranja podatkov") + "</td>"
							+ "</tr>"
							+ "<tr height=\"102px\">"
								+ "<td width=\"*\" id=\"pSyncDate\"></td>"
							+ "</tr>"
							+ "<tr height=\"*\">"
								+ "<td width=\"*\" id=\"pDataGrid\"></td>"
							+ "</tr>"
						+ "</table>"
					+ "</td>"
				+ "</tr>"
				+ "<tr height=\"30px\" id=\"pStatus\">"
					+ "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
						+ "<table bgcolor=\"#808080\">"
							+ "<tr height=\"*\">"
								+ "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"
							+ "</tr>"
						+ "</table>"
					+ "</td>"
				+ "</tr>"
			+ "</table>");
			Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("<table bgcolor=\"#808080\">"
				+ "<tr height=\"*\">"
					+ "<td width=\"*\" id=\"pShortcutsLeft\"></td>"
					+ "<td width=\"200px\" id=\"pShortcutsRight\"></td>"
				+ "</tr>"
			+ "</table>");

			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;

			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;

			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// A null key means no keyboard shortcut; these two act only on click.
			m_pSelectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate("WndSync" + "_" + "519CCD6B", "označi vse"));
			m_pUnSelectAll = AddShortcutButton(pShortcutsLeft, null, CTranslator.Translate("WndSync" + "_" + "519CCD6C", "odznači vse"));
			
			m_pSubmit = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndSync" + "_" + "SUBMITLOWER", "potrdi"));
			m_pSubmit.m_bSelectable = true;


			m_pSync = new FlowLayoutPanel();
			m_pSync.Dock = DockStyle.Fill;
			m_pLayout["pSync"].Controls.Add(m_pSync);

			m_pSyncTo = new CRadioButton();
			m_pSyncTo.AutoSize = true;
			m_pSyncTo.Dock = DockStyle.None;
			m_pSyncTo.Text = CTranslator.Translate("WndSync" + "_" + "51A5B3B6", "Sinhroniziraj podatke izbranemu servisu");
			m_pSync.Controls.Add(m_pSyncTo);
			// The flow break puts the second direction option on its own line.
			m_pSync.SetFlowBreak(m_pSyncTo, true);
			
			m_pSyncFrom = new CRadioButton();
			m_pSyncFrom.AutoSize = true;
			m_pSyncFrom.Dock = DockStyle.None;
			m_pSyncFrom.Text = CTranslator.Translate("WndSync" + "_" + "51A5B3C3", "Zahtevaj sinhroniziranje podatkov iz izbranega servisa");
			m_pSync.Controls.Add(m_pSyncFrom);
			

			m_pSyncDate = new FlowLayoutPanel();
			m_pSyncDate.Dock = DockStyle.Fill;
			m_pLayout["pSyncDate"].Controls.Add(m_pSyncDate);
			
			m_pSyncDateDate = new CRadioButton();
			m_pSyncDateDate.AutoSize = true;
			m_pSyncDateDate.Dock = DockStyle.None;
			m_pSyncDateDate.Text = CTranslator.Translate("WndSync" + "_" + "51A5B5C9", "Sinhroniziraj podatke, spremenjene od");
			m_pSyncDate.Controls.Add(m_pSyncDateDate);
			
			m_pSyncDateDateFrom = new CDateTimePicker();
			m_pSyncDateDateFrom.Width = 140;
			m_pSyncDateDateFrom.Dock = DockStyle.None;
			m_pSyncDate.Controls.Add(m_pSyncDateDateFrom);
			
			m_pSyncDateDateToLabel = new CLabel();
			m_pSyncDateDateToLabel.Dock = DockStyle.None;
			m_pSyncDateDateToLabel.Height = 22;
			m_pSyncDateDateToLabel.Width = 20;
			m_pSyncDateDateToLabel.TextAlign = ContentAlignment.MiddleCenter;
			m_pSyncDateDateToLabel.Text = CTranslator.Translate("WndSync" + "_" + "51A5B68B", "do");
			m_pSyncDate.Controls.Add(m_pSyncDateDateToLabel);
			
			m_pSyncDateDateTo = new CDateTimePicker();
			m_pSyncDateDateTo.Width = 140;
			m_pSyncDateDateTo.Dock = DockStyle.None;
			m_pSyncDate.Controls.Add(m_pSyncDateDateTo);

			// The date option, the start picker, the "do" label and the end picker share one line;
			// the note, the urgent option and the all option each follow on a line of their own.
			m_pSyncDate.SetFlowBreak(m_pSyncDateDateTo, true);

			m_pSyncDateDateInfo = new CLabel();
			m_pSyncDateDateInfo.Text = "* " + CTranslator.Translate("WndSync" + "_" + "524D6FD7", "Za TDocuments in TDocumentsItems bodo sinhronizirani spremenjeni in tudi izdani dokumenti/postavke v izbranem obdobju.");
			m_pSyncDateDateInfo.Dock = DockStyle.None;
			// The 30px left padding lines the note up under the option text rather than under the
			// radio circle.
			m_pSyncDateDateInfo.Padding = new Padding(30, 0, 0, 0);
			m_pSyncDateDateInfo.AutoSize = true;
			m_pSyncDate.Controls.Add(m_pSyncDateDateInfo);

			m_pSyncDate.SetFlowBreak(m_pSyncDateDateInfo, true);

			m_pSyncDateUrgent = new CRadioButton();
			m_pSyncDateUrgent.AutoSize = true;
			m_pSyncDateUrgent.Dock = DockStyle.None;
			m_pSyncDateUrgent.Text = CTranslator.Translate("WndSync" + "_" + "51A5CF61", "Sinhroniziraj nujne podatke, potrebne za začetek dela");
			m_pSyncDate.Controls.Add(m_pSyncDateUrgent);

			m_pSyncDate.SetFlowBreak(m_pSyncDateUrgent, true);
			
			m_pSyncDateAll = new CRadioButton();
			m_pSyncDateAll.AutoSize = true;
			m_pSyncDateAll.Dock = DockStyle.None;
			m_pSyncDateAll.Text = CTranslator.Translate("WndSync" + "_" + "51A5B5DD", "Sinhroniziraj vse podatke");
			m_pSyncDate.Controls.Add(m_pSyncDateAll);

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = false;

			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
					
			CDataGridViewTextBoxColumn sTableColumn = new CDataGridViewTextBoxColumn("sTable", CTranslator.Translate("WndSync" + "_" + "519CCDA6", "Tabela"), typeof(string), null);
			sTableColumn.Width = 200;
			sTableColumn.ReadOnly = true;
			sTableColumn.m_bSortable = true;
			m_pDataGrid.Columns.Add(sTableColumn);

			CDataGridViewCheckBoxColumn bSyncColumn = new CDataGridViewCheckBoxColumn("bSync", CTranslator.Translate("WndSync" + "_" + "519CCDB6", "Sinhroniziraj"));
			bSyncColumn.Width = 70;
			bSyncColumn.ReadOnly = false;
			// Automatic sorting lets the user sort the tables by their tick state too.
			bSyncColumn.SortMode = DataGridViewColumnSortMode.Automatic;
			m_pDataGrid.Columns.Add(bSyncColumn);

			// Each row's values follow column order, table name then false for bSync, and adding
			// all rows in one AddRange call avoids adding them one at a time.
			List<DataGridViewRow> aRows = new List<DataGridViewRow>();
			for(int i = 0; i < CCommon.m_aTables.Length; i++)
			{
				string sTable = CCommon.m_aTables[i];

				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid, sTable, false);

				aRows.Add(pRow);
			}
			
			m_pDataGrid.Rows.AddRange(aRows.ToArray());

			// Rows are sorted by sTable with CComparer.Default, so the order of CCommon.m_aTables
			// does not decide the display order.
			CDataGridViewComparer pDataGridComparer = new CDataGridViewComparer();
			pDataGridComparer.m_aColumns.Add(new CComparer.Column("sTable", CComparer.Default));
			m_pDataGrid.Sort(pDataGridComparer);
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	private void Destroy()
	{
		try
		{
			// The field is cleared only when it points to this form, so disposing a second,
			// never-built object does not drop the live dialog.
			if(m_pInstance == this) m_pInstance = null;
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public static CWndSync Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CWndSync();
				}
			}
			catch(Exception pException)
			{
				string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void OnLoad(Object pSender, EventArgs pEvent)
	{
		try
		{
			// The form is reused, so each load restores the defaults: direction toward the
			// service, date period, both pickers at the same value taken from DateTime.Now, and no
			// table ticked.
			m_pSyncTo.Checked = true;

			m_pSyncDateDate.Checked = true;
			{
				DateTime pDateTime = CDate.Date(DateTime.Now);
				m_pSyncDateDateFrom.Value = pDateTime;

				pDateTime = CDate.Date(DateTime.Now);
				m_pSyncDateDateTo.Value = pDateTime;
			}
						
			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				m_pDataGrid.Rows[i].Cells["bSync"].Value = false;
			}
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnShown(Object pSender, EventArgs pEvent)
	{
		try
		{
			// Aborting here closes the dialog before the user can choose anything, when no target
			// service was given.
			if(m_iService == null)
			{
				CDebug.Show(CTranslator.Translate("WndSync" + "_" + "51A5BCD8", "Servis ni podan."), CDebug.Error);
				DialogResult = DialogResult.Abort;
				return;
			}

			// Equals(-1) is true only for a boxed int holding -1; a boxed long -1, for example,
			// would not match and would pass this check.
			if(m_iService.Equals(-1))
			{
				CDebug.Show(CTranslator.Translate("WndSync" + "_" + "4BF55807", "Sinhronizacija podatkov servisa samemu sebi je brezpomenska."), CDebug.Error);
				DialogResult = DialogResult.Abort;
				return;
			}
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void OnSubmit(Object pSender, EventArgs pEvent)
	{
		try
		{
			// A cell edit that cannot be committed stops the bulk change, so the pending value is
			// not overwritten halfway.
			if(pSender == m_pSelectAll)
			{
				if(!m_pDataGrid.EndEdit())
				{
					return;
				}

				for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
				{
					m_pDataGrid.Rows[i].Cells["bSync"].Value = true;
				}
			}

			if(pSender == m_pUnSelectAll)
			{
				if(!m_pDataGrid.EndEdit())
				{
					return;
				}

				for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
				{
					m_pDataGrid.Rows[i].Cells["bSync"].Value = false;
				}
			}

			// The base handler runs for every sender, including the two select buttons, after
			// their own work.
			base.OnSubmit(pSender, pEvent);
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// F12 ("potrdi") sends the request, Escape closes without it.
	/// </summary>
	public void OnKeyDown(Object pSender, KeyEventArgs pEvent)
	{
		try
		{
			switch(pEvent.KeyCode)
			{
				case Keys.F12:
					Submit();
					pEvent.Handled = true;
					break;
				case Keys.Escape:
					DialogResult = DialogResult.Cancel;
					pEvent.Handled = true;
					break;
			}
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Sends SyncService for m_iService: bSyncFrom for the direction (false = to the service), the
	/// period (pDateFrom/pDateTo, bUrgent or bAll) and one Table element per ticked table. Closes
	/// with OK when the service took it.
	/// </summary>
	public void Submit()
	{
		try
		{
			// A pending check-box edit is committed first, so the last tick counts.
			m_pDataGrid.EndEdit();

			// Only cells holding true count; a null or non-bool value is treated as unticked.
			List<string> aTables = new List<string>();
			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				if(m_pDataGrid.Rows[i].Cells["bSync"].Value is bool && (bool)m_pDataGrid.Rows[i].Cells["bSync"].Value)
				{
					aTables.Add(m_pDataGrid.Rows[i].Cells["sTable"].Value as string);
				}
			}
			// A request with no Table elements is never sent.
			if(aTables.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndSync" + "_" + "NOTABLES", "Nobena tabela ni izbrana."), CDebug.Error);
				return;
			}

			DateTime pDateFrom = CDate.Date(m_pSyncDateDateFrom.Value);
			DateTime pDateTo = CDate.Date(m_pSyncDateDateTo.Value);
			// Dates are compared only in date mode. For example, from the 10th to the 5th is
			// refused there, but the same pickers are ignored when urgent or all is chosen.
			if(m_pSyncDateDate.Checked && pDateFrom > pDateTo)
			{
				CDebug.Show(CTranslator.Translate("WndSync" + "_" + "DATES", "Začetni datum je kasnejši od končnega."), CDebug.Error);
				return;
			}

			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pCommand = pRequest.CreateElement("SyncService");
			pRequest["Packet"].AppendChild(pCommand);
			pCommand.SetAttribute("iService", CXml.ObjToXml(m_iService));
			// True when the "from the service" option is checked; false means data goes to the
			// service.
			pCommand.SetAttribute("bSyncFrom", CXml.ObjToXml(m_pSyncFrom.Checked));
			if(m_pSyncDateDate.Checked)
			{
				// The dates are sent only in date mode; bUrgent and bAll are always sent, and both
				// are false in that mode.
				pCommand.SetAttribute("pDateFrom", CXml.ObjToXml(pDateFrom));
				pCommand.SetAttribute("pDateTo", CXml.ObjToXml(pDateTo));
			}
			pCommand.SetAttribute("bUrgent", CXml.ObjToXml(m_pSyncDateUrgent.Checked));
			pCommand.SetAttribute("bAll", CXml.ObjToXml(m_pSyncDateAll.Checked));
			foreach(string sTable in aTables)
			{
				System.Xml.XmlElement pTable = pRequest.CreateElement("Table");
				pTable.SetAttribute("sTable", CXml.ObjToXml(sTable));
				pCommand.AppendChild(pTable);
			}

			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the choice stays for another try.
			if(pReply == null)
			{
				return;
			}

			// The reply's content is not examined; any non-null reply counts as accepted.
			DialogResult = DialogResult.OK;
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnClosing(Object pSender, System.ComponentModel.CancelEventArgs pEvent)
	{
		try
		{
			// Clearing the key means the next OnShown aborts unless m_iService is set again before
			// showing.
			m_iService = null;
		}
		catch(Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;
			
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Destroy runs inside try/finally so the base form is disposed even if it fails; the finalizer
	/// path calls only the base.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
		{
			try
			{
				Destroy();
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
