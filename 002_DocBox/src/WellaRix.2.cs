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
