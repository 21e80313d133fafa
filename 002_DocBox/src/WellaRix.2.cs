using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


/*
 *    CWndAddAlternate
 */

partial class CWndAddAlternate : CWindow
{
	/// <summary>
	/// Single shared window, created lazily by Instance and never reset in this class.
	/// </summary>
	public static CWndAddAlternate m_pInstance;

	/// <summary>
	/// One Target per side of the swap. It holds that side's grid, item search box, amount box and
	/// selected item.
	/// </summary>
	public class Target
	{
		public CDataGridView m_pDataGrid;
		public ValueType m_iItem;
		public CTextBox m_pItemSearch;
		public CTextBox m_pAmount;
		public ValueType m_iLinkedDocumentItem;
	};

	public ValueType      m_iComputer;
	public ValueType      m_iSequence;
	
	/// <summary>
	/// Only Added and Removed are used as keys in m_pTargets. Unknown is never looked up here.
	/// </summary>
	public enum TargetType : int
	{
		Unknown                    =  -1,
		Added                      =   1,
		Removed                    =   2,
	};

	/// <summary>
	/// Code below indexes both Added and Removed without checking, so both keys must be present
	/// before any handler runs.
	/// </summary>
	public readonly Dictionary<TargetType, Target> m_pTargets;

	public class TNormative
	{
		private XmlElement m_pXmlItem;
		private decimal    m_iAmount;
	};

	public CPanel  m_pLayout;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pNotice;

	protected override void Dispose(
		bool iDisposing
	) {
		base.Dispose(iDisposing);
	}

	/// <summary>
	/// Creates the window on first access. If the constructor throws, the error is reported and
	/// null is returned, so callers can get null.
	/// </summary>
	public static CWndAddAlternate Instance
	{
		get
		{
			CWndAddAlternate pResult;
			string sMsg;

			try {
				if (m_pInstance == null) {
					m_pInstance = new CWndAddAlternate();
				}

			} catch (Exception e) {
				// The report joins the exception message and its own stack trace with the current
				// call stack. It then goes to the debug log, to a file write, to mail and to an
				// error dialog.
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

	/// <summary>
	/// Sets which inputs are editable from the current selections and grid contents. Call it again
	/// after any of them change.
	/// </summary>
	public void InitializeScreen()
	{
		string sMsg;

		try {
			// Company and office stay editable only while both m_iComputer and m_iSequence are
			// null. Once either is set, they are locked.
			if (m_iComputer == null && m_iSequence == null) {
				m_pCompany.Enabled = true;
				m_pOffice.Enabled = true;
			}
			else {
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
			}
			// Storage is locked as soon as the removed-items grid has a row, so existing rows
			// cannot end up under a different storage.
			if (m_pTargets[TargetType.Removed].m_pDataGrid.Rows.Count == 0) {
				m_pStorage.Enabled = true;
			}
			else {
				m_pStorage.Enabled = false;
			}
			// Item search and amount entry on both sides need both an office and a storage chosen.
			if (
				   m_pOffice.m_pValue == null
				|| m_pStorage.m_pValue == null
			) {
				m_pTargets[TargetType.Added].m_pAmount.Enabled = false;
				m_pTargets[TargetType.Added].m_pItemSearch.Enabled = false;
				m_pTargets[TargetType.Removed].m_pAmount.Enabled = false;
				m_pTargets[TargetType.Removed].m_pItemSearch.Enabled = false;
			}
			else {
				m_pTargets[TargetType.Added].m_pAmount.Enabled = true;
				m_pTargets[TargetType.Added].m_pItemSearch.Enabled = true;
				m_pTargets[TargetType.Removed].m_pAmount.Enabled = true;
				m_pTargets[TargetType.Removed].m_pItemSearch.Enabled = true;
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
	/// Resets every input and both grids before the Initialize steps run. The same window instance
	/// is reused across openings.
	/// </summary>
	public void OnLoad(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			InitializeRemovedItem(/*iItemSequence:*/null);
			m_pCompany.m_pValue = /*iValue:*/null;
			m_pOffice.m_pValue = /*iValue:*/null;
			m_pStorage.m_pValue = /*iValue:*/null;
			{
				DateTime iValue = DateTime.Now;
				m_pCreated.Value = iValue;
			}
			m_pNotice.m_pValue = /*sValue:*/null;
			{
				decimal nAmount;
				decimal nPrice;
				nAmount = 0.0M;
				{
					string sLabel = CCommon.PRICE_ROUNDSTR(nAmount, "N4");
					// The layout key is built from the enum name, so TargetType.Added gives
					// "pSumAmount[Added]". Renaming an enum member breaks the lookup.
					Label pLabel = (Label) m_pLayout["pSumAmount"+ "[" +TargetType.Added+ "]"].Label;
					pLabel.Text = sLabel;
				}
				nPrice = 0.0M;
				{
					string sLabel = CCommon.PRICE_ROUNDSTR(nPrice, "N4");
					Label pLabel = (Label) m_pLayout["pSumAmount"+ "[" +TargetType.Removed+ "]"].Label;
					pLabel.Text = sLabel;
				}
			}
			m_pTargets[TargetType.Added].m_pDataGrid.Rows.Clear();
			m_pTargets[TargetType.Added].m_iItem = /*iValue:*/null;
			m_pTargets[TargetType.Added].m_pItemSearch.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Added].m_pAmount.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Removed].m_pDataGrid.Rows.Clear();
			m_pTargets[TargetType.Removed].m_iItem = /*iValue:*/null;
			m_pTargets[TargetType.Removed].m_pItemSearch.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Removed].m_pAmount.m_pValue = /*sValue:*/null;

			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();
			InitializeDocument();
			// Runs last so the enabled states reflect the values and grid rows left by the steps
			// above.
			InitializeScreen();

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
	/// Moves focus to the first of company, office and storage that is still unset, in that order.
	/// </summary>
	public void OnShown(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			m_pTargets[TargetType.Added].m_pDataGrid.ClearSelection();
			m_pTargets[TargetType.Removed].m_pDataGrid.ClearSelection();

			if (m_pCompany.m_pValue == null) {
				m_pCompany.Focus();
			}
			else if (m_pOffice.m_pValue == null) {
				m_pOffice.Focus();
			}
			else if (m_pStorage.m_pValue == null) {
				m_pStorage.Focus();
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
	/// Clears a grid's selection when it loses focus, so no row stays highlighted in an inactive
	/// grid.
	/// </summary>
	public void OnLostFocus(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			if (oSender == m_pTargets[TargetType.Added].m_pDataGrid) {
				m_pTargets[TargetType.Added].m_pDataGrid.ClearSelection();
			}
			else if (oSender == m_pTargets[TargetType.Removed].m_pDataGrid) {
				m_pTargets[TargetType.Removed].m_pDataGrid.ClearSelection();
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

	public void OnSubmit(
		Object          oSender,
		MenuEventArgs   pMenuEventsArgs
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

	public override void OnSubmit(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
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

	public void OnOpening(
		Object oSender,
		System.ComponentModel.CancelEventArgs pCancelEventArgs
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


partial class CPageArchive : CPage
{
	public enum PrintType : int
	{
		DataGrid                   =  1,
	};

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
			// Only the first instance is built. Any later construction returns at once and leaves
			// that object without a layout or controls.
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

				// Table rows are dropped when the page is removed. See OnPageRemoved.
				PageRemoved += new EventHandler(OnPageRemoved);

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
						// Default start is the first day of the current month at 00:00:00.
						DateTime iDateTime = (new DateTime((DateTime.Now).Year, (DateTime.Now).Month, 1, 0, 0, 0));
						m_pFromDate.Value = iDateTime;
				}
				// The handler is attached after the initial value is set, so building the page
				// does not trigger a reload.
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
					// Turning Sorted on sorts the table names once. Turning it off again lets the
					// Insert at index 0 below stay first instead of being placed in sorted order.
					m_pTable.Sorted = true;
					m_pTable.Sorted = false;
					// The entry with a null key stands for all tables and is selected by default.
					m_pTable.Items.Insert(0, /*iValue:*/new CComboBoxItem(/*sKey:*/null, /*sString:*/CTranslator.Translate(/*sKey:*/"PageArchive" + "_" + "555DBB94", /*sDefault:*/"Vse tabele")));
							((ComboBox)m_pTable).SelectedIndex = (int)(0);
					// Attached after SelectedIndex is set, so the initial selection does not
					// trigger a reload.
					m_pTable.ValueChanged += new EventHandler(OnValueChanged);
				}
				m_pToDate = new CDateTimePicker();
				m_pLayout["pToDate"].Controls.Add(m_pToDate);
				{
						// Default end is the last second of the current month's final day. A
						// 30-day month gives day 30 at 23:59:59.
						DateTime iDateTime = (new DateTime((DateTime.Now).Year, (DateTime.Now).Month, DateTime.DaysInMonth((DateTime.Now).Year, (DateTime.Now).Month), 23, 59, 59));
						m_pToDate.Value = iDateTime;
				}
				// Attached after the initial value, for the same reason as the start date.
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

	/// <summary>
	/// Loads the grid each time the page is initialized, with bSamePage false.
	/// </summary>
	public override void InitializePage()
	{
		string sMsg;

		try {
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
			// Submit is acted on only while this page is the selected page of its parent.
			// Otherwise it returns before reaching the base handler.
			if (m_pParent == null || m_pParent.SelectedPage != this) {
				return;
			}
			if (oSender == m_pRefresh) {
				// Only the refresh button reloads with bSamePage true. Filter changes pass false.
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

	/// <summary>
	/// Any change to the table filter or either date reloads the grid at once.
	/// </summary>
	public void OnValueChanged(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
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

	/// <summary>
	/// Only a DataTable data source is emptied. Any other source, or none, is left as it is.
	/// </summary>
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
