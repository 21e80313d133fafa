using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.Reflection.Emit;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;

///////////////////////////////////////////////////////////////////////////

partial class CWndEntriesDates : CWindow
{
	//---------------------------------------------------------------------------

	public static new CWndEntriesDates		m_pInstance = null;

	//---------------------------------------------------------------------------

	public XmlElement						m_pXmlItem;
	public XmlElement						m_pXmlEntriesDates;

	public CPanel							m_pLayout;
	public CDataGridView					m_pDataGrid;
	public CButton							m_pAbort;

	public Hashtable						m_pRegistryPlaces;

	public CCheckBox						m_pValidity;

	//-------------------------------------------------------------------------------

	public CWndEntriesDates() : base()
	{
		try
		{
			// Builds the dialog only once. If an instance already exists the constructor returns
			// at once, so a second object gets no size, handlers or layout, and m_pInstance keeps
			// pointing to the first one.
			if (m_pInstance != null)
				return;

			// saves instance
			m_pInstance = this;

			// resets form
			Size				= new Size(400, 500);
			base.Text			= CTranslator.Translate("WndEntriesDates_4FEF06B5", "Datumi vstopov");
			StartPosition		= FormStartPosition.CenterScreen;
			FormBorderStyle		= FormBorderStyle.Sizable;

			// attaches handlers
			Load				+= new EventHandler(OnLoad);
			Shown				+= new EventHandler(OnShown);
			KeyDown				+= new KeyEventHandler(OnKeyDown);

			// Lets the form see key presses before the focused control, so Escape, Enter and the
			// navigation keys reach OnKeyDown while the grid has focus.
			KeyPreview			= true;

			// creates layout
			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
									"<tr height=\"*\">" +
										"<td id=\"pDataGrid\" width=\"*\"></td>" +
									"</tr>" +
									"<tr height=\"22px\">" +
										"<td id=\"pValidity\" width=\"*\" style=\"padding-left: 2px\"></td>" +
									"</tr>" +
									"<tr height=\"30px\" id=\"pStatus\">" +
										"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
											"<table bgcolor=\"#808080\">" +
												"<tr height=\"*\">" +
													"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
													"</td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
									"</tr>" +
								"</table>");
			Controls.Add(m_pLayout);

			// creates container for shortcuts
			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\">" +
												"<tr height=\"*\">" +
													"<td width=\"*\" id=\"pShortcutsLeft\">" +
													"</td>" +
													"<td width=\"200px\" id=\"pShortcutsRight\">" +
													"</td>" +
												"</tr>" +
											"</table>");

			m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

			// creates containers for left and right buttons
			FlowLayoutPanel	pLeftContainer	= new FlowLayoutPanel();
			pLeftContainer.Dock				= DockStyle.Fill;
			pShortcutsContainer["pShortcutsLeft"].Controls.Add(pLeftContainer);

			FlowLayoutPanel	pRightContainer	= new FlowLayoutPanel();
			pRightContainer.Dock			= DockStyle.Fill;
			pRightContainer.FlowDirection	= FlowDirection.RightToLeft;
			pShortcutsContainer["pShortcutsRight"].Controls.Add(pRightContainer);

			// creates buttons for navigation
			m_pAbort					= AddShortcutButton(pLeftContainer,		Keys.Escape,	CTranslator.Translate("WndEntriesDates_CANCELLOWER", "prekliči"));
			CButton pSubmit				= AddShortcutButton(pRightContainer,	Keys.Enter,		CTranslator.Translate("WndEntriesDates_SUBMITLOWER", "potrdi"));

			pSubmit.m_bSelectable = true;

			// creates checkbox for validity
			m_pValidity						= new CCheckBox();
			m_pValidity.Text				= CTranslator.Translate("WndEntriesDates_509A8210", "Vstopnico je mogoče koristiti kadarkoli v določenem obdobju");
			m_pLayout["pValidity"].Controls.Add(m_pValidity);

			// InitializeScreen shows and hides grid columns by name, so this handler relies on the
			// grid and the columns created below.
			m_pValidity.ValueChanged += new EventHandler(OnValueChanged);

			// creates data grid
			m_pDataGrid						= new CDataGridView();
			m_pDataGrid.Dock				= DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows	= false;
			m_pDataGrid.AllowUserToDeleteRows	= false;
			m_pDataGrid.AllowUserToResizeRows	= false;
			m_pDataGrid.ReadOnly				= false;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
				
			// The hidden columns carry each row's ticket, place, entry, copy count and per-entry
			// flag, so a row can be matched back to its entry when values are read. Their names
			// are the lookup keys.
			CDataGridViewTextBoxColumn pTitle	= new CDataGridViewTextBoxColumn("iTicket",			"iTicket",			typeof(int),	null);	pTitle.Visible = false;	m_pDataGrid.Columns.Add(pTitle);
			CDataGridViewTextBoxColumn pPlace	= new CDataGridViewTextBoxColumn("iPlace",			"iPlace",			typeof(int),	null);	pPlace.Visible = false;	m_pDataGrid.Columns.Add(pPlace);
			CDataGridViewTextBoxColumn pEntry	= new CDataGridViewTextBoxColumn("iEntry",			"iEntry",			typeof(int),	null);	pEntry.Visible = false;	m_pDataGrid.Columns.Add(pEntry);
			CDataGridViewTextBoxColumn pCopies	= new CDataGridViewTextBoxColumn("iCopies",			"iCopies",			typeof(int),	null);	pCopies.Visible = false;m_pDataGrid.Columns.Add(pCopies);
			CDataGridViewTextBoxColumn pPerEntry= new CDataGridViewTextBoxColumn("bDatePerEntry",	"bDatePerEntry",	typeof(bool),	null);	pPerEntry.Visible = false;m_pDataGrid.Columns.Add(pPerEntry);

			// The place title is the only column visible in both modes, which is why Home and End
			// move the current cell here.
			CDataGridViewTextBoxColumn pTitle2			= new CDataGridViewTextBoxColumn("sPlaceTitle",	CTranslator.Translate("WndEntriesDates_4FEF079E", "Prostor"),		typeof(string),	null);	pTitle2.Visible = true; pTitle2.ReadOnly = true;	m_pDataGrid.Columns.Add(pTitle2);	pTitle2.m_bFill = true;
			// InitializeScreen looks up pDate, pDateFrom, pDateTo, iHour and iMinute by name, so
			// renaming any of them breaks that lookup. The column held in pDateFromTo is named
			// pDateTo.
			CDataGridViewDateTimeColumn pDate			= new CDataGridViewDateTimeColumn("pDate",		CTranslator.Translate("WndEntriesDates_4FEF07C7", "Datum"));										pDate.Width = 80;	pDate.ReadOnly = false;				m_pDataGrid.Columns.Add(pDate);
			CDataGridViewDateTimeColumn pDateFrom		= new CDataGridViewDateTimeColumn("pDateFrom",	CTranslator.Translate("WndEntriesDates_509A7FD6", "Velja od"));									pDateFrom.Width = 80;	pDateFrom.ReadOnly = false;			m_pDataGrid.Columns.Add(pDateFrom);
			CDataGridViewDateTimeColumn pDateFromTo		= new CDataGridViewDateTimeColumn("pDateTo",	CTranslator.Translate("WndEntriesDates_509A7DBF", "Velja do"));									pDateFromTo.Width = 80;	pDateFromTo.ReadOnly = false;		m_pDataGrid.Columns.Add(pDateFromTo);
			CDataGridViewTextBoxColumn pHour			= new CDataGridViewTextBoxColumn("iHour",		CTranslator.Translate("WndEntriesDates_4FEF07E4", "Ure"),			typeof(int),	null);		pHour.Width = 50;		pHour.ReadOnly = false;				m_pDataGrid.Columns.Add(pHour);
			CDataGridViewTextBoxColumn pMinute			= new CDataGridViewTextBoxColumn("iMinute",		CTranslator.Translate("WndEntriesDates_4FEF07FB", "Minute"),		typeof(int),	null);		pMinute.Width = 50;		pMinute.ReadOnly = false;			m_pDataGrid.Columns.Add(pMinute);

		} catch (System.Exception eErr)
		{
			// Failures are logged, mailed and shown, and then the constructor returns. The form
			// can stay partly built while m_pInstance already refers to it.
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
			return;
		}
	}

	//---------------------------------------------------------------------------

	public static new CWndEntriesDates Instance
	{
		get
		{
			try
			{
				// Created on first access. The constructor reports its own errors, so the returned
				// form may be one whose setup stopped part way.
				if (m_pInstance == null)
					m_pInstance = new CWndEntriesDates();

			} catch (System.Exception eErr)
			{
				string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
				CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	//---------------------------------------------------------------------------

	public void InitializeScreen()
	{
		// Switches between the two modes. Unchecked shows a fixed date with hour and minute;
		// checked shows a from/to validity period. The two sets are never visible together.
		try
		{
			bool bVisibleDate		= false;
			bool bVisibleDateFrom	= false;
			bool bVisibleDateTo		= false;
			bool bVisibleHour		= false;
			bool bVisibleMinute		= false;

			// specific date
			if (m_pValidity.Checked == false)
			{
				bVisibleDate			= true;
				bVisibleDateFrom		= false;
				bVisibleDateTo			= false;
				bVisibleHour			= true;
				bVisibleMinute			= true;

			// validity period
			} else { 
				bVisibleDate			= false;
				bVisibleDateFrom		= true;
				bVisibleDateTo			= true;
				bVisibleHour			= false;
				bVisibleMinute			= false;
			}

			m_pDataGrid.Columns["pDate"].Visible		= bVisibleDate;
			m_pDataGrid.Columns["pDateTo"].Visible		= bVisibleDateTo;
			m_pDataGrid.Columns["pDateFrom"].Visible	= bVisibleDateFrom;
			m_pDataGrid.Columns["iHour"].Visible		= bVisibleHour;
			m_pDataGrid.Columns["iMinute"].Visible		= bVisibleMinute;

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnShown(object sender, EventArgs tEvent)
	{
		try
		{
			
		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			if (sender == m_pValidity)
			{
				InitializeScreen();
			}

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			Keys tKey									= e.KeyCode;
			switch (tKey)
			{
				case Keys.Escape:
					// Setting DialogResult closes a dialog shown with ShowDialog and hands Abort
					// back to the caller.
					DialogResult						= System.Windows.Forms.DialogResult.Abort;
					e.Handled							= true;
					break;
				
				case Keys.Enter:
					Submit();
					e.Handled							= true;
					break;
				
				// Paging and row keys are forwarded to the grid, whichever control in the form
				// received them.
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Up:
				case Keys.Down:
					m_pDataGrid.ForceOnKeyDown(e);
					e.Handled							= true;
					break;

				case Keys.Home:
					// The row count check keeps Home and End from indexing an empty grid. The
					// target is sPlaceTitle because a hidden cell cannot become the current cell.
					if (m_pDataGrid.Rows.Count > 0)
						m_pDataGrid.CurrentCell			= m_pDataGrid["sPlaceTitle", 0];
					e.Handled							= true;
					break;

				case Keys.End:
					if (m_pDataGrid.Rows.Count > 0)
						m_pDataGrid.CurrentCell			= m_pDataGrid["sPlaceTitle", m_pDataGrid.Rows.Count - 1];
					e.Handled							= true;
					break;
			}

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	protected override void Dispose(bool disposed)
	{
		// This class has nothing of its own to release, so both paths only pass the disposing flag
		// to the base class.
		if (disposed == true)
		{
			try
			{
			} finally
			{
				base.Dispose(true);
			}
		} else
		{
			base.Dispose(false);
		}
	}

	//---------------------------------------------------------------------------
}
