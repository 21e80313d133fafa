/*
 * Lets the cashier choose how much of each of a customer's credit items to use. The grid lists the
 * credit items from m_pRelaxPrestigeAnswer, optionally filtered by m_iItem, and only iAmount takes
 * typed input. Callers set the answer, item, cashier page, credit cell and earlier choices on the
 * single window from Instance, and OnLoad fills the grid from them. CalculateAmountUsed totals
 * what other credit cells on the cashier grid already take. OnCellMouseClick fills in the free
 * remainder. Submit checks each amount against that remainder, then writes the choice back to
 * m_pCreditItems and the credit cell.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.Win32;


/// <summary>
/// Povzetek za CWndRelaxPrestigeCustomersCredit.
/// </summary>
partial class CWndRelaxPrestigeCustomersCredit : CWindow
{
    /// <summary>
    /// The one set-up window: the first constructor run stores itself here, and Instance returns
    /// it.
    /// </summary>
    public static CWndRelaxPrestigeCustomersCredit m_pInstance;

	/// <summary>
	/// Source of the rows, through its m_aCreditItems list; a null answer or a null list leaves the
	/// grid empty.
	/// </summary>
	public CRelaxPrestige.Answer m_pRelaxPrestigeAnswer;
    /// <summary>
    /// Boxed item id. Only when it holds an int does InitializeDataGrid drop credit items that
    /// neither belong to that item nor allow it.
    /// </summary>
    public ValueType m_iItem;
    /// <summary>
    /// Cashier page whose grid CalculateAmountUsed scans for credit cells; when it is null, nothing
    /// counts as already used.
    /// </summary>
    public CPageCashier m_pPageCashier;
	/// <summary>
	/// Credit cell this window edits: it is left out of the already-used totals and receives the
	/// submitted dictionary; it may be null.
	/// </summary>
	public CPageCashier.CRelaxPrestigeCreditItemCell m_pCreditItemCell;
    /// <summary>
    /// Chosen amount per credit item. It prefills iAmount on load, and a successful Submit replaces
    /// it with a new dictionary holding only nonzero amounts.
    /// </summary>
    public Dictionary<CRelaxPrestige.CreditItem, decimal> m_pCreditItems;

	public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CButton m_pAbort;

    public CWndRelaxPrestigeCustomersCredit()
    {
		try
		{
			// Only the first construction sets the window up; any later one returns here without
			// layout, grid or handlers, so the working window is the one Instance returns.
			if (m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;

			///
			/// me
			///
			Size = new System.Drawing.Size(780, 480);
			Text = CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4F3E4D32", "Izberite dobroimetje za koriščenje");
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.Sizable;
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += OnKeyDown;
			// KeyPreview lets the form's KeyDown see keys before the focused grid, so Escape and
			// Enter reach OnKeyDown while a cell is selected.
			KeyPreview = true;

			///
			/// layout
			///
			m_pLayout = new CPanel();
			// CPanel lays out its children from this table markup. Each td id names a slot that
			// the indexer (m_pLayout["pDataGrid"] and so on) returns for adding controls, and the
			// * row takes the height left after the 30px status row.
			m_pLayout.Initialize(""
				+ "<table>"
				+ "	<tr height=\"*\">"
				+ "		<td id=\"pDataGrid\" width=\"*\"></td>"
				+ "	</tr>"
				+ "	<tr height=\"30px\" id=\"pStatus\">"
				+ "		<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
				+ "			<table bgcolor=\"#808080\">"
				+ "				<tr height=\"*\">"
				+ "					<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"
				+ "				</tr>"
				+ "			</table>"
				+ "		</td>"
				+ "	</tr>"
				+ "</table>");
			Controls.Add(m_pLayout);

			///
			/// shortcuts
			///
			CPanel pButtons = new CPanel();
			pButtons.Initialize(""
				+ "<table bgcolor=\"#808080\">"
				+ "	<tr height=\"*\">"
				+ "		<td width=\"*\" id=\"pShortcutsLeft\"></td>"
				+ "		<td width=\"200px\" id=\"pShortcutsRight\"></td>"
				+ "	</tr>"
				+ "</table>");
			m_pLayout["pShortcuts"].Controls.Add(pButtons);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pButtons["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pButtons["pShortcutsRight"].Controls.Add(pShortcutsRight);

			/// pShortcutsLeft
			m_pAbort = AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "CANCELLOWER", "prekliči"));

			/// pShortcutsRight
			AddShortcutButton(pShortcutsRight, Keys.Return, CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "SUBMITLOWER", "potrdi"));

			///
			/// grids
			///
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			m_pDataGrid.ReadOnly = false;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pDataGrid.CellValueChanged += OnCellValueChanged;
			m_pDataGrid.CellMouseClick += OnCellMouseClick;
			// The grid's own key hooks feed the same handler, so a key can reach OnKeyDown both
			// through the form and through the grid.
			m_pDataGrid.OnProcessDialogKey += OnKeyDown;
			m_pDataGrid.OnProcessCmdKey += OnKeyDown;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// This hidden column holds the CreditItem object itself, so every row maps back to its
			// credit item. CalculateAmountUsed, OnCellMouseClick and Submit read it back with as.
			CDataGridViewTextBoxColumn ppCreditItem = new CDataGridViewTextBoxColumn("pCreditItem", "pCreditItem", typeof(Object), null);
			ppCreditItem.Visible = false;
			m_pDataGrid.Columns.Add(ppCreditItem);

			CDataGridViewTextBoxColumn psTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4BBF2767", "Opis"), typeof(String), null);
			psTitle.ReadOnly = true;
			psTitle.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 18, FontStyle.Regular, GraphicsUnit.Pixel);
			psTitle.m_bFill = true;
			psTitle.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			m_pDataGrid.Columns.Add(psTitle);

			CDataGridViewTextBoxColumn psExpirity = new CDataGridViewTextBoxColumn("pExpirity", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4E54D308", "Veljavnost"), typeof(DateTime), "dd.MM.yyyy");
			psExpirity.ReadOnly = true;
			psExpirity.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 14, FontStyle.Regular, GraphicsUnit.Pixel);
			psExpirity.Width = 75;
			psExpirity.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			m_pDataGrid.Columns.Add(psExpirity);

			CDataGridViewTextBoxColumn psPayed = new CDataGridViewTextBoxColumn("bPayed", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4F4558B4", "Fakt."), typeof(String), null);
			psPayed.ReadOnly = true;
			psPayed.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 14, FontStyle.Regular, GraphicsUnit.Pixel);
			psPayed.Width = 40;
			psPayed.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			psPayed.DefaultCellStyle.Alignment = DataGridViewContentAlignment.TopCenter;
			m_pDataGrid.Columns.Add(psPayed);

			// Taken as a .NET format, 0.#### shows at most four decimals and drops trailing zeros,
			// so 2.5000 displays as 2.5 and 3 as 3.
			CDataGridViewTextBoxColumn piAmountAvailable = new CDataGridViewTextBoxColumn("iAmountAvailable", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4F3E524C", "Na voljo"), typeof(decimal), "0.####");
			piAmountAvailable.ReadOnly = true;
			piAmountAvailable.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 18, FontStyle.Regular, GraphicsUnit.Pixel);
			piAmountAvailable.Width = 75;
			piAmountAvailable.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			m_pDataGrid.Columns.Add(piAmountAvailable);

			CDataGridViewTextBoxColumn piAmountUsed = new CDataGridViewTextBoxColumn("iAmountUsed", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4F44C4DF", "Že koriščeno"), typeof(decimal), "0.####");
			piAmountUsed.ReadOnly = true;
			piAmountUsed.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 18, FontStyle.Regular, GraphicsUnit.Pixel);
			piAmountUsed.Width = 75;
			piAmountUsed.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			m_pDataGrid.Columns.Add(piAmountUsed);

			CDataGridViewTextBoxColumn piAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "4F43742A", "Količina"), typeof(decimal), "0.####");
			// iAmount is the one text column left editable, and its changes drive
			// OnCellValueChanged.
			piAmount.ReadOnly = false;
			piAmount.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 18, FontStyle.Regular, GraphicsUnit.Pixel);
			piAmount.m_bMarked = true;
			piAmount.Width = 75;
			piAmount.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
			m_pDataGrid.Columns.Add(piAmount);

			// The button text is set per row in InitializeDataGrid, and OnCellMouseClick
			// recognises clicks here by this column's index.
			DataGridViewButtonColumn pbMove = new DataGridViewButtonColumn();
			pbMove.Name = "pMoveValue";
			pbMove.HeaderText = "";
			pbMove.Visible = true;
			pbMove.ReadOnly = false;
			pbMove.DefaultCellStyle.Font = new System.Drawing.Font("Arial", 13, FontStyle.Bold, GraphicsUnit.Pixel);
			pbMove.Width = 100;
			m_pDataGrid.Columns.Add(pbMove);
		}
		catch (Exception e)
		{
			// The report joins the exception message, its stack trace and the current
			// Environment.StackTrace, then goes to all four CDebug outputs. Every method in this
			// class except Dispose catches and reports in this same way.
			string sMessage = e.Message
				+ "(" + e.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Safe getter/setter for Instance
    /// </summary>
    public static CWndRelaxPrestigeCustomersCredit Instance
    {
        get
        {
			try
			{
				// Creates the window on first use. The constructor stores itself in m_pInstance
				// before any step that could fail, so even a failed setup returns that object.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndRelaxPrestigeCustomersCredit();
				}
			}
			catch (Exception e)
			{
				string sMessage = e.Message
					+ "(" + e.StackTrace
					+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
					;

				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

            return m_pInstance;
        }
    }

    public void OnLoad(Object sender, EventArgs e)
    {
		try
		{
			// The grid is rebuilt on each Load from the fields the caller set, and only then is
			// the form recentred.
			InitializeDataGrid();
			CenterToScreen();
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    public void OnShown(Object sender, EventArgs e)
    {
		try
		{
			// Commits any pending edit and puts the cursor on the first row's iAmount.
			// BeginEdit(true) selects the cell's text, so typing replaces the amount.
			m_pDataGrid.EndEdit();
			if (m_pDataGrid.Rows.Count > 0)
			{
				m_pDataGrid.CurrentCell = m_pDataGrid.Rows[0].Cells["iAmount"];
			}
			m_pDataGrid.BeginEdit(true);
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    public void OnValueChanged(Object sender, EventArgs e)
    {
		try
		{
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

	public void OnKeyDown(Object oSender, KeyEventArgs e)
	{
        try
		{
			switch (e.KeyCode)
			{
			case Keys.Escape:
				{
					// Setting DialogResult closes a modally shown form. Abort leaves
					// m_pCreditItems and the credit cell unchanged.
					DialogResult = DialogResult.Abort;
					e.Handled = true;
				}
				break;

			case Keys.Enter:
				{
					// Submit closes with OK only when every amount passes its check; otherwise it
					// shows an error and the window stays open.
					Submit();
					e.Handled = true;
				}
				break;

			case Keys.Up:
			case Keys.Down:
			case Keys.PageUp:
			case Keys.PageDown:
				{
					// Paging keys are passed on to the grid through ForceOnKeyDown and marked
					// handled, so the grid moves its current row.
					m_pDataGrid.ForceOnKeyDown(e);
					e.Handled = true;
				}
				break;

			case Keys.Home:
				{
					// Home and End jump to the title cell of the first or last row; with no rows
					// the key is only swallowed.
					if (m_pDataGrid.Rows.Count > 0)
					{
						m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", 0];
					}
					e.Handled = true;
				}
				break;

			case Keys.End:
				{
					if (m_pDataGrid.Rows.Count > 0)
					{
						m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", m_pDataGrid.Rows.Count - 1];
					}
					e.Handled = true;
				}
				break;

			default:
				break;
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    public void OnDoubleClick(Object oSender, EventArgs e)
    {
		try
		{
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    public void OnCellValueChanged(Object oSender, DataGridViewCellEventArgs e)
	{
		try
		{
			// Only a change in iAmount triggers a recount. CalculateAmountUsed writes iAmountUsed,
			// whose own change event fails this test, so the two do not call each other in a loop.
			if (e.ColumnIndex == m_pDataGrid.Columns["iAmount"].Index)
			{
				CalculateAmountUsed();
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    /// <summary>
    /// One row for each credit item of the customer (m_pRelaxPrestigeAnswer) that may be used for
    /// the item m_iItem (every credit item when no item is given): its title, expiry, whether it
    /// is invoiced, the amount available and the amount chosen so far (m_pCreditItems).
    /// </summary>
    public void InitializeDataGrid()
    {
		try
		{
			m_pDataGrid.Rows.Clear();
			if (m_pRelaxPrestigeAnswer == null || m_pRelaxPrestigeAnswer.m_aCreditItems == null)
			{
				return;
			}
			foreach (CRelaxPrestige.CreditItem pCreditItem in m_pRelaxPrestigeAnswer.m_aCreditItems)
			{
				// With m_iItem = 7, a credit item whose m_iItem is 5 stays only if its
				// m_pAllowedItems has key 7. When m_iItem is null or not an int, every credit item
				// is listed.
				if (m_iItem is int && pCreditItem.m_iItem != (int)m_iItem && !pCreditItem.m_pAllowedItems.ContainsKey((int)m_iItem))
				{
					continue;
				}
				decimal iAmount = 0;
				// Amounts chosen in an earlier showing return as the starting iAmount; items
				// without one start at 0.
				if (m_pCreditItems != null && m_pCreditItems.ContainsKey(pCreditItem))
				{
					iAmount = m_pCreditItems[pCreditItem];
				}
				int i = m_pDataGrid.Rows.Add();
				DataGridViewRow pRow = m_pDataGrid.Rows[i];
				pRow.Cells["pCreditItem"].Value = pCreditItem;
				pRow.Cells["sTitle"].Value = pCreditItem.m_sTitle;
				pRow.Cells["pExpirity"].Value = pCreditItem.m_pExpirity;
				pRow.Cells["bPayed"].Value = pCreditItem.m_bPayed ? "X" : "";
				pRow.Cells["iAmountAvailable"].Value = pCreditItem.m_iAmount;
				// This zero placeholder keeps a decimal in the cell until CalculateAmountUsed
				// below sets the real figure.
				pRow.Cells["iAmountUsed"].Value = (decimal)0;
				pRow.Cells["iAmount"].Value = iAmount;
				pRow.Cells["pMoveValue"].Value = CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "MOVEVALUE", "koristi vse");
			}
			CalculateAmountUsed();
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Že koriščeno: what the other rows of the document (their credit item cells on the cash
    /// register) already take of each credit item.
    /// </summary>
    public void CalculateAmountUsed()
    {
		try
		{
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				CRelaxPrestige.CreditItem pCreditItem = pRow.Cells["pCreditItem"].Value as CRelaxPrestige.CreditItem;
				decimal iUsed = 0;
				// Without a cashier page or a credit item, the used amount stays 0.
				if (m_pPageCashier != null && pCreditItem != null)
				{
					foreach (DataGridViewRow pCashierRow in m_pPageCashier.m_pDataGrid.Rows)
					{
						foreach (DataGridViewCell pCell in pCashierRow.Cells)
						{
							CPageCashier.CRelaxPrestigeCreditItemCell pCreditCell = pCell as CPageCashier.CRelaxPrestigeCreditItemCell;
							// Every credit cell in every cashier row counts except
							// m_pCreditItemCell, so this window's own earlier choice is not
							// subtracted from what is free. For example, two other cells holding 2
							// and 1.5 of this credit item give iUsed 3.5.
							if (pCreditCell != null && pCreditCell != m_pCreditItemCell && pCreditCell.m_pCreditItems != null && pCreditCell.m_pCreditItems.ContainsKey(pCreditItem))
							{
								iUsed += pCreditCell.m_pCreditItems[pCreditItem];
							}
						}
					}
				}
				// Writes only on a real change, so a recount does not raise CellValueChanged for
				// every row.
				if (!(pRow.Cells["iAmountUsed"].Value is decimal) || (decimal)pRow.Cells["iAmountUsed"].Value != iUsed)
				{
					pRow.Cells["iAmountUsed"].Value = iUsed;
				}
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// The row's button puts all that is still free of its credit item into the amount (whole
    /// units unless the credit item is decimal).
    /// </summary>
    public void OnCellMouseClick(Object oSender, DataGridViewCellMouseEventArgs e)
    {
		try
		{
			// A RowIndex of -1 is the header row, so header clicks are ignored, and clicks in
			// other columns fall through.
			if (e.RowIndex >= 0 && e.ColumnIndex == m_pDataGrid.Columns["pMoveValue"].Index)
			{
				DataGridViewRow pRow = m_pDataGrid.Rows[e.RowIndex];
				CRelaxPrestige.CreditItem pCreditItem = pRow.Cells["pCreditItem"].Value as CRelaxPrestige.CreditItem;
				// Free part = available minus used elsewhere. With 10 available and 3.5 used, a
				// whole-unit item gets floor(6.5) = 6 and a decimal one gets 6.5; with 12 used,
				// the result -2 is clamped to 0. Writing iAmount raises OnCellValueChanged and a
				// recount.
				decimal iFree = pCreditItem.m_iAmount - (decimal)pRow.Cells["iAmountUsed"].Value;
				if (!pCreditItem.m_bDecimal)
				{
					iFree = Math.Floor(iFree);
				}
				pRow.Cells["iAmount"].Value = Math.Max(0, iFree);
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// The chosen amounts become the credit items used (m_pCreditItems, and the cash register row's
    /// credit cell when the window was opened from one). An amount over what is still free of its
    /// credit item, or a part of a whole-unit credit item, is refused with the reason.
    /// </summary>
    public void Submit()
    {
		try
		{
			// EndEdit first commits a value still being typed, so the loop reads what the user
			// sees.
			m_pDataGrid.EndEdit();
			Dictionary<CRelaxPrestige.CreditItem, decimal> pCreditItems = new Dictionary<CRelaxPrestige.CreditItem, decimal>();
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				CRelaxPrestige.CreditItem pCreditItem = pRow.Cells["pCreditItem"].Value as CRelaxPrestige.CreditItem;
				// A cell that does not hold a decimal, such as an empty one, counts as 0, and zero
				// rows are left out of the result.
				decimal iAmount = pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0;
				if (pCreditItem == null || iAmount == 0)
				{
					continue;
				}
				// Rejects a negative amount, an amount above available minus used (7 against 10 -
				// 3.5 = 6.5), or a fraction on a whole-unit item. Focus moves to the offending
				// cell and the method returns before m_pCreditItems or the credit cell is touched,
				// so a refusal discards every row.
				if (iAmount < 0 || iAmount > pCreditItem.m_iAmount - (decimal)pRow.Cells["iAmountUsed"].Value || (!pCreditItem.m_bDecimal && iAmount != Math.Floor(iAmount)))
				{
					m_pDataGrid.CurrentCell = pRow.Cells["iAmount"];
					CWindow.ErrorBox(CTranslator.Translate("WndRelaxPrestigeCustomersCredit" + "_" + "AMOUNTERROR", "Količina presega dobroimetje.") + " " + pCreditItem.m_sTitle);
					return;
				}
				pCreditItems[pCreditItem] = iAmount;
			}
			// The window and the credit cell get the same new dictionary object, so a later change
			// made through one is seen by the other.
			m_pCreditItems = pCreditItems;
			if (m_pCreditItemCell != null)
			{
				m_pCreditItemCell.m_pCreditItems = pCreditItems;
			}
			// OK closes the modally shown window; the result is then in m_pCreditItems.
			DialogResult = DialogResult.OK;
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Izvede se ko upravitelj zahteva izpraznitev
    /// predmeta
    /// </summary>
    /// <param name="bDispose"></param>
    protected override void Dispose(bool bDispose)
    {
        // Both branches pass the flag on to the base Dispose; with true it runs in a finally, so
        // it happens whatever the try block does.
        if (bDispose)
        {
			try
			{
			}
			finally
			{
				// calls System.Windows.Forms.Form
				base.Dispose(true);
			}
        }
        else
        {
			// calls System.Windows.Forms.Form
			base.Dispose(false);
        }
    }
}
