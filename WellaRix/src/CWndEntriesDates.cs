/*
 * Lets the user set an entry date and time, or a validity period, for the tickets of an item and
 * returns the result as XML. Callers set m_pXmlItem, and optionally m_pXmlEntriesDates from an
 * earlier choice, before showing the form. OnLoad fetches place titles and builds one grid row per
 * ticket, or per entry when a ticket takes a date per entry, with defaults taken from the earlier
 * choice or from now. The checkbox switches the visible columns between the two modes through
 * InitializeScreen. Submit checks each row and, only if all pass, replaces m_pXmlEntriesDates with
 * a new EntriesDates element and closes with OK. The form is a shared instance kept in
 * m_pInstance.
 */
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
	/// <summary>
	/// Both input and output: an EntriesDates element with bValidity and EntryDate children matched
	/// by iTicket and iEntry. Submit replaces it only after every row passes.
	/// </summary>
	public XmlElement						m_pXmlEntriesDates;

	public CPanel							m_pLayout;
	public CDataGridView					m_pDataGrid;
	public CButton							m_pAbort;

	/// <summary>
	/// Maps the boxed iPlace int to its title; rebuilt on every OnLoad.
	/// </summary>
	public Hashtable						m_pRegistryPlaces;

	public CCheckBox						m_pValidity;

	//-------------------------------------------------------------------------------

	public CWndEntriesDates() : base()
	{
		try
		{
			// Only the first instance is built; later constructions return with nothing set up.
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

			// KeyPreview lets OnKeyDown see Enter, Escape and the navigation keys before the grid
			// cell that has focus.
			KeyPreview			= true;

			// creates layout
			m_pLayout = new CPanel();
			// Three rows: the grid, the 22px validity checkbox, and the grey shortcut bar.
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
			// Enter submits here, and OnKeyDown also handles it directly.
			CButton pSubmit				= AddShortcutButton(pRightContainer,	Keys.Enter,		CTranslator.Translate("WndEntriesDates_SUBMITLOWER", "potrdi"));

			pSubmit.m_bSelectable = true;

			// creates checkbox for validity
			m_pValidity						= new CCheckBox();
			m_pValidity.Text				= CTranslator.Translate("WndEntriesDates_509A8210", "Vstopnico je mogoče koristiti kadarkoli v določenem obdobju");
			m_pLayout["pValidity"].Controls.Add(m_pValidity);

			// Ticking or clearing the box calls InitializeScreen through OnValueChanged, which
			// swaps the visible date columns.
			m_pValidity.ValueChanged += new EventHandler(OnValueChanged);

			// creates data grid
			m_pDataGrid						= new CDataGridView();
			m_pDataGrid.Dock				= DockStyle.Fill;
			// No adding or deleting of rows, so the grid keeps exactly the rows OnLoad builds.
			m_pDataGrid.AllowUserToAddRows	= false;
			m_pDataGrid.AllowUserToDeleteRows	= false;
			m_pDataGrid.AllowUserToResizeRows	= false;
			m_pDataGrid.ReadOnly				= false;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
				
			// Hidden key columns. AddRow passes its cell values by position, so the order of all
			// columns here must match its Rows.Add call.
			CDataGridViewTextBoxColumn pTitle	= new CDataGridViewTextBoxColumn("iTicket",			"iTicket",			typeof(int),	null);	pTitle.Visible = false;	m_pDataGrid.Columns.Add(pTitle);
			CDataGridViewTextBoxColumn pPlace	= new CDataGridViewTextBoxColumn("iPlace",			"iPlace",			typeof(int),	null);	pPlace.Visible = false;	m_pDataGrid.Columns.Add(pPlace);
			CDataGridViewTextBoxColumn pEntry	= new CDataGridViewTextBoxColumn("iEntry",			"iEntry",			typeof(int),	null);	pEntry.Visible = false;	m_pDataGrid.Columns.Add(pEntry);
			CDataGridViewTextBoxColumn pCopies	= new CDataGridViewTextBoxColumn("iCopies",			"iCopies",			typeof(int),	null);	pCopies.Visible = false;m_pDataGrid.Columns.Add(pCopies);
			CDataGridViewTextBoxColumn pPerEntry= new CDataGridViewTextBoxColumn("bDatePerEntry",	"bDatePerEntry",	typeof(bool),	null);	pPerEntry.Visible = false;m_pDataGrid.Columns.Add(pPerEntry);

			// The only visible read-only column. It is used for the first current cell and for
			// Home/End, because WinForms will not make a hidden cell current.
			CDataGridViewTextBoxColumn pTitle2			= new CDataGridViewTextBoxColumn("sPlaceTitle",	CTranslator.Translate("WndEntriesDates_4FEF079E", "Prostor"),		typeof(string),	null);	pTitle2.Visible = true; pTitle2.ReadOnly = true;	m_pDataGrid.Columns.Add(pTitle2);	pTitle2.m_bFill = true;
			CDataGridViewDateTimeColumn pDate			= new CDataGridViewDateTimeColumn("pDate",		CTranslator.Translate("WndEntriesDates_4FEF07C7", "Datum"));										pDate.Width = 80;	pDate.ReadOnly = false;				m_pDataGrid.Columns.Add(pDate);
			CDataGridViewDateTimeColumn pDateFrom		= new CDataGridViewDateTimeColumn("pDateFrom",	CTranslator.Translate("WndEntriesDates_509A7FD6", "Velja od"));									pDateFrom.Width = 80;	pDateFrom.ReadOnly = false;			m_pDataGrid.Columns.Add(pDateFrom);
			CDataGridViewDateTimeColumn pDateFromTo		= new CDataGridViewDateTimeColumn("pDateTo",	CTranslator.Translate("WndEntriesDates_509A7DBF", "Velja do"));									pDateFromTo.Width = 80;	pDateFromTo.ReadOnly = false;		m_pDataGrid.Columns.Add(pDateFromTo);
			// Hour and minute are plain int text boxes; Submit checks their ranges.
			CDataGridViewTextBoxColumn pHour			= new CDataGridViewTextBoxColumn("iHour",		CTranslator.Translate("WndEntriesDates_4FEF07E4", "Ure"),			typeof(int),	null);		pHour.Width = 50;		pHour.ReadOnly = false;				m_pDataGrid.Columns.Add(pHour);
			CDataGridViewTextBoxColumn pMinute			= new CDataGridViewTextBoxColumn("iMinute",		CTranslator.Translate("WndEntriesDates_4FEF07FB", "Minute"),		typeof(int),	null);		pMinute.Width = 50;		pMinute.ReadOnly = false;			m_pDataGrid.Columns.Add(pMinute);

		} catch (System.Exception eErr)
		{
			// Same reporting as everywhere in this class; the form stays only partly built.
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
				// The constructor assigns m_pInstance itself, so this stores the same object.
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

			// Visibility only; cell values in hidden columns are kept, so switching back shows
			// them again.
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

	public void OnLoad(object sender, EventArgs tEvent)
	{
		// Fills one row per ticket of the item, or per entry of a ticket that takes a date per
		// entry, with the dates chosen before (m_pXmlEntriesDates) or today.
		try
		{
			// Emptied first so that showing the form again does not duplicate rows.
			m_pDataGrid.Rows.Clear();

			// place titles
			m_pRegistryPlaces				= new Hashtable();
			// If the request fails, the table stays empty and every title falls back to the place
			// number.
			CCommunicationDocument pRequest	= new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPlaces"));
			CCommunicationDocument pReply	= CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pReply != null)
			{
				for (XmlElement pPlace = pReply["Packet"].FirstChild as XmlElement; pPlace != null; pPlace = pPlace.NextSibling as XmlElement)
				{
					if (pPlace.Name != "Place")
						continue;
					object iPlace = CXml.XmlToObj(typeof(int), pPlace.GetAttribute("iPlace"));
					// Places without a readable iPlace are skipped.
					if (iPlace != null)
						m_pRegistryPlaces[iPlace] = CXml.XmlToObj(typeof(string), pPlace.GetAttribute("sTitle")) as string;
				}
			}

			// validity period or a specific date, as chosen before
			bool bValidity = false;
			if (m_pXmlEntriesDates != null)
			{
				// A missing or unreadable bValidity means single date mode.
				object pValidity = CXml.XmlToObj(typeof(bool), m_pXmlEntriesDates.GetAttribute("bValidity"));
				bValidity = pValidity != null && (bool)pValidity;
			}
			m_pValidity.Checked = bValidity;

			// Taken once so every new row gets the same default date and time.
			DateTime pNow = DateTime.Now;

			// With no m_pXmlItem the grid stays empty.
			for (XmlElement pTicket = m_pXmlItem == null ? null : m_pXmlItem.FirstChild as XmlElement; pTicket != null; pTicket = pTicket.NextSibling as XmlElement)
			{
				if (pTicket.Name != "Ticket")
					continue;

				object iTicket			= CXml.XmlToObj(typeof(int), pTicket.GetAttribute("iTicket"));
				object iCopies			= CXml.XmlToObj(typeof(int), pTicket.GetAttribute("iCopies"));
				object pDatePerEntry	= CXml.XmlToObj(typeof(bool), pTicket.GetAttribute("bDatePerEntry"));
				bool bDatePerEntry		= pDatePerEntry != null && (bool)pDatePerEntry;

				// A ticket without a date per entry has one row naming all its places.
				string sTicketPlaces	= "";
				// Only the first entry's place goes into the hidden iPlace column of a ticket row.
				object iTicketPlace		= null;

				for (XmlElement pEntry = pTicket.FirstChild as XmlElement; pEntry != null; pEntry = pEntry.NextSibling as XmlElement)
				{
					if (pEntry.Name != "Entry")
						continue;

					object iEntry		= CXml.XmlToObj(typeof(int), pEntry.GetAttribute("iEntry"));
					object iPlace		= CXml.XmlToObj(typeof(int), pEntry.GetAttribute("iPlace"));
					// Example: place 7 missing from the table is shown as "7"; an entry without
					// iPlace shows an empty title.
					string sPlaceTitle	= iPlace == null ? null : m_pRegistryPlaces[iPlace] as string;
					if (sPlaceTitle == null)
						sPlaceTitle		= iPlace == null ? "" : iPlace.ToString();

					if (bDatePerEntry)
					{
						AddRow(iTicket, iPlace, iEntry, iCopies, true, sPlaceTitle, pNow);
						continue;
					}

					// Titles are joined with commas, for example "Hall, Foyer".
					sTicketPlaces		+= (sTicketPlaces == "" ? "" : ", ") + sPlaceTitle;
					if (iTicketPlace == null)
						iTicketPlace	= iPlace;
				}

				// A ticket without any Entry child still gets a row, with a null place and an
				// empty title.
				if (!bDatePerEntry)
					AddRow(iTicket, iTicketPlace, null, iCopies, false, sTicketPlaces, pNow);
			}

			// Applied after filling, so the columns match the checkbox set above.
			InitializeScreen();

			// Skipped on an empty grid, where there is no cell to select.
			if (m_pDataGrid.Rows.Count > 0)
				m_pDataGrid.CurrentCell = m_pDataGrid["sPlaceTitle", 0];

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

	// Adds the row of a ticket (iEntry null) or of one of its entries, with the dates chosen
	// before for it or today and the current time.
	private void AddRow(object iTicket, object iPlace, object iEntry, object iCopies, bool bDatePerEntry, string sPlaceTitle, DateTime pNow)
	{
		XmlElement pChosen = null;
		// Object.Equals treats null as equal to null, so a ticket row with a null iEntry matches a
		// saved EntryDate whose iEntry converts to null.
		for (XmlElement pElement = m_pXmlEntriesDates == null ? null : m_pXmlEntriesDates.FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
		{
			if (pElement.Name != "EntryDate")
				continue;
			if (Equals(CXml.XmlToObj(typeof(int), pElement.GetAttribute("iTicket")), iTicket) && Equals(CXml.XmlToObj(typeof(int), pElement.GetAttribute("iEntry")), iEntry))
			{
				pChosen = pElement;
				break;
			}
		}

		// Defaults are today's date for all three date cells and the current hour and minute.
		object pDate		= pNow.Date;
		object pDateFrom	= pNow.Date;
		object pDateTo		= pNow.Date;
		object iHour		= pNow.Hour;
		object iMinute		= pNow.Minute;
		if (pChosen != null)
		{
			// Every value comes from the saved element. Submit writes only the chosen mode's
			// attributes, so the other mode's cells come from absent attributes and not from
			// today.
			pDate			= CXml.XmlToObj(typeof(DateTime), pChosen.GetAttribute("pDate"));
			pDateFrom		= CXml.XmlToObj(typeof(DateTime), pChosen.GetAttribute("pDateFrom"));
			pDateTo			= CXml.XmlToObj(typeof(DateTime), pChosen.GetAttribute("pDateTo"));
			iHour			= CXml.XmlToObj(typeof(int), pChosen.GetAttribute("iHour"));
			iMinute			= CXml.XmlToObj(typeof(int), pChosen.GetAttribute("iMinute"));
		}

		// Values follow the order in which the constructor added the columns.
		m_pDataGrid.Rows.Add(iTicket, iPlace, iEntry, iCopies, bDatePerEntry, sPlaceTitle, pDate, pDateFrom, pDateTo, iHour, iMinute);
	}

	//---------------------------------------------------------------------------

	public void Submit()
	{
		// Checks the dates of every row and keeps them in m_pXmlEntriesDates; a wrong row becomes
		// the current one and the dialog stays open.
		try
		{
			// Commits the cell being edited, so its value is read below and not the value from
			// before the edit.
			m_pDataGrid.EndEdit();

			bool bValidity						= m_pValidity.Checked;
			// Built in a separate document, so a rejected row leaves m_pXmlEntriesDates as it was.
			XmlDocument pDocument				= new XmlDocument();
			XmlElement pEntriesDates			= pDocument.CreateElement("EntriesDates");
			pDocument.AppendChild(pEntriesDates);
			pEntriesDates.SetAttribute("bValidity", CXml.ObjToXml(bValidity));

			for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				DataGridViewRow pRow			= m_pDataGrid.Rows[i];
				object pDate					= pRow.Cells["pDate"].Value;
				object pDateFrom				= pRow.Cells["pDateFrom"].Value;
				object pDateTo					= pRow.Cells["pDateTo"].Value;
				object iHour					= pRow.Cells["iHour"].Value;
				object iMinute					= pRow.Cells["iMinute"].Value;

				string sError					= null;
				string sColumn					= null;
				if (bValidity)
				{
					// Example: from the 10th and to the 5th fails, and the from cell becomes
					// current. Equal dates pass.
					if (!(pDateFrom is DateTime))						{ sError = CTranslator.Translate("WndEntriesDates_NODATEFROM", "Začetek veljavnosti ni vnesen.");	sColumn = "pDateFrom"; }
					else if (!(pDateTo is DateTime))					{ sError = CTranslator.Translate("WndEntriesDates_NODATETO", "Konec veljavnosti ni vnesen.");		sColumn = "pDateTo"; }
					else if ((DateTime)pDateFrom > (DateTime)pDateTo)	{ sError = CTranslator.Translate("WndEntriesDates_DATEORDER", "Začetek veljavnosti je za koncem.");	sColumn = "pDateFrom"; }
				} else
				{
					if (!(pDate is DateTime))							{ sError = CTranslator.Translate("WndEntriesDates_NODATE", "Datum vstopa ni vnesen.");				sColumn = "pDate"; }
					else if (!(iHour is int) || (int)iHour < 0 || (int)iHour > 23)			{ sError = CTranslator.Translate("WndEntriesDates_HOUR", "Ura vstopa mora biti med 0 in 23.");		sColumn = "iHour"; }
					else if (!(iMinute is int) || (int)iMinute < 0 || (int)iMinute > 59)	{ sError = CTranslator.Translate("WndEntriesDates_MINUTE", "Minute vstopa morajo biti med 0 in 59.");	sColumn = "iMinute"; }
				}
				if (sError != null)
				{
					// Each check only looks at columns that are visible in its mode, so the cell
					// made current here is always visible.
					m_pDataGrid.CurrentCell		= m_pDataGrid[sColumn, i];
					CDebug.Show(sError, CDebug.Error);
					return;
				}

				XmlElement pEntryDate			= pDocument.CreateElement("EntryDate");
				// The hidden keys are copied so that callers can tell the rows apart, and so
				// AddRow can match them on the next load.
				pEntryDate.SetAttribute("iTicket",		CXml.ObjToXml(pRow.Cells["iTicket"].Value));
				pEntryDate.SetAttribute("iPlace",		CXml.ObjToXml(pRow.Cells["iPlace"].Value));
				pEntryDate.SetAttribute("iEntry",		CXml.ObjToXml(pRow.Cells["iEntry"].Value));
				pEntryDate.SetAttribute("iCopies",		CXml.ObjToXml(pRow.Cells["iCopies"].Value));
				pEntryDate.SetAttribute("bDatePerEntry",CXml.ObjToXml(pRow.Cells["bDatePerEntry"].Value));
				if (bValidity)
				{
					// Only the date part of the period is stored.
					pEntryDate.SetAttribute("pDateFrom",	CXml.ObjToXml(((DateTime)pDateFrom).Date));
					pEntryDate.SetAttribute("pDateTo",		CXml.ObjToXml(((DateTime)pDateTo).Date));
				} else
				{
					// pDate carries the time too; for example hour 14 and minute 30 give that day
					// at 14:30. Hour and minute are also stored separately for AddRow.
					pEntryDate.SetAttribute("pDate",		CXml.ObjToXml(((DateTime)pDate).Date.AddHours((int)iHour).AddMinutes((int)iMinute)));
					pEntryDate.SetAttribute("iHour",		CXml.ObjToXml(iHour));
					pEntryDate.SetAttribute("iMinute",		CXml.ObjToXml(iMinute));
				}
				pEntriesDates.AppendChild(pEntryDate);
			}

			m_pXmlEntriesDates					= pEntriesDates;
			DialogResult						= System.Windows.Forms.DialogResult.OK;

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
			// Only the validity checkbox is wired to this handler, so other senders are ignored.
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
					// Abort leaves m_pXmlEntriesDates unchanged.
					DialogResult						= System.Windows.Forms.DialogResult.Abort;
					e.Handled							= true;
					break;
				
				case Keys.Enter:
					// Works even while a cell is being edited, since Submit ends the edit first.
					Submit();
					e.Handled							= true;
					break;
				
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Up:
				case Keys.Down:
					// These keys reach the form first because of KeyPreview; they are passed to
					// the grid's ForceOnKeyDown and then marked handled.
					m_pDataGrid.ForceOnKeyDown(e);
					e.Handled							= true;
					break;

				case Keys.Home:
					// Home and End jump to the first and last row in the title column; an empty
					// grid is left alone.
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
		// Nothing of its own to release; disposal is passed on to the base class.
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
