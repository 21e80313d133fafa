/*
 * A Windows Forms page that lists business premises with their company titles and, below them, the
 * workstations that no premise lists among its Computer children. The page is a singleton: the
 * constructor registers itself in m_pInstance and builds the layout, the grid and the shortcut
 * buttons, and Instance creates it on first use. InitializePage sends a single packet and refills
 * both hashtables, the grid rows and the unlinked-workstation text. Add, Update, Delete and
 * PrintInternalNotice each reload through InitializePage before acting or after a change. Toolbar
 * clicks and keys act only while this page is the selected one, and Dispose clears the singleton.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

/*************************************************************/

partial class CPageFursOffices : CPage
{
	/// <summary>
	/// The page instance the constructor registers. Dispose clears it only when it still points at
	/// the disposed page, so Instance can build a fresh page afterwards.
	/// </summary>
	public static CPageFursOffices m_pInstance					= null;
	
	public	CPanel					m_pLayout						= null;
	public	CDataGridView			m_pDataGrid						= null;
	/// <summary>
	/// The shortcut button AddShortcutButton returns for the internal act. OnSubmit compares the
	/// sender against it.
	/// </summary>
	public	CButton					m_pInternalNotice				= null;
	
	/// <summary>
	/// Maps a company's iCompany attribute text to its title, filled by InitializePage. A premise's
	/// iCompany must match this text exactly, or its company cell and notice heading come out
	/// empty.
	/// </summary>
	public	Hashtable				m_pCompanies					= new Hashtable();
	/// <summary>
	/// Maps ComputerKey of each Computer element in the last reply to that element, for
	/// PrintInternalNotice's device lookups.
	/// </summary>
	public	Hashtable				m_pComputers					= new Hashtable();
		
	/******************************/
	/**Public Part*****************/
	/******************************/	
	public CPageFursOffices()
	{
		// The finally block disposes the base control whenever this flag is still false on the way
		// out.
		bool fInitialized = false;
		
		try
		{
			// A second construction while a page exists builds nothing and registers no key
			// handler, leaving the existing singleton in place.
			if(m_pInstance != null)
			{
				fInitialized = true;
				return;
			}
			
			// Registered before anything is built, so the singleton points at this page even if a
			// later step throws.
			m_pInstance = this;

			this.BackColor				= Color.White;
			this.Text					= CTranslator.Translate("PageFursOffices_564B0DD2", "FURS poslovni prostori");			
			
			// CWndManager raises this KeyDown for every page, which is why OnKeyDown checks that
			// this page is the selected one.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
			
			m_pLayout					= new CPanel();
			// The 200px row carries the id pNonLinkedComputersContainer so InitializePage can hide
			// it. The label text is passed through CXml.Escape because it is embedded in the
			// markup.
			m_pLayout.Initialize(
			"<table>" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
				"</tr>" +
				
				"<tr height=\"200px\" id=\"pNonLinkedComputersContainer\">" +
					"<td width=\"450px\" style=\"padding: 2px\">" +
						"<table>" +
							"<tr height=\"35px\">" +
								"<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(
									CTranslator.Translate("PageFursOffices_5673E639",
									"Delovne postaje, ki niso vezane na noben FURS poslovni prostor in iz njih ne bo mogoče izdajati gotovinskih računov po 2.1.2016:")) + "</td>" +
							"</tr>" +
							
							"<tr height=\"*\" style=\"border: 1px solid black;\" bgcolor=\"#FFB2A8\">" +
								"<td width=\"*\" id=\"pNonLinkedComputers\"></td>" +
							"</tr>" +
						"</table>" +
					"</td>" +
				"</tr>" +
			"</table>");
			
			Controls.Add(m_pLayout);			
			
			// Editing in the grid is switched off. Changes go through the add dialog, opened by
			// Update on a double-click.
			m_pDataGrid					= new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
						
			// Column names serve as cell keys elsewhere. The hidden iFursOffice column holds the
			// key, and the hidden pXmlFursOffice column holds the whole premise element for Delete
			// and PrintInternalNotice. The order of the columns must match the argument order of
			// CreateCells in InitializePage.
			CDataGridViewTextBoxColumn		x4;
			(x4 = new CDataGridViewTextBoxColumn("iFursOffice", "iFursOffice", typeof(int), null)).Visible = false;			m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("pXmlFursOffice", "pXmlFursOffice", typeof(object), null)).Visible = false;	m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sCompanyTitle"			, CTranslator.Translate("PageFursOffices_5672D3DC", "Podjetje")					, typeof(string)	, null)).Width = 220;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sTitle"					, CTranslator.Translate("PageFursOffices_564B0F99", "Naziv poslovnega prostora")	, typeof(string)	, null)).Width = 280;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sBusinessPremiseID"		, CTranslator.Translate("PageFursOffices_564B0F82", "Oznaka poslovnega prostora")	, typeof(string)	, null)).Width = 100;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sLocked"					, CTranslator.Translate("PageFursOffices_5681C598", "Zaklenjen")					, typeof(string)	, null)).Width = 060;				m_pDataGrid.Columns.Add(x4);
			(x4 = new CDataGridViewTextBoxColumn("sAddress"					, CTranslator.Translate("PageFursOffices_564BB1DF", "Naslov")						, typeof(string)	, null)).Width = 260;				m_pDataGrid.Columns.Add(x4);			
			(x4 = new CDataGridViewTextBoxColumn("sCity"					, CTranslator.Translate("PageFursOffices_564BB1FC", "Naselje")						, typeof(string)	, null)).Width = 140;				m_pDataGrid.Columns.Add(x4);			
			///////////////////////////////////////////////////////////////////////////////////////////////////

			TextBox pTextBox = m_pLayout["pNonLinkedComputers"].TextBox;
			// The unlinked workstations are written one per line, so the box needs multiple lines
			// and a scrollbar. Its colour matches the cell's background.
			pTextBox.Multiline = true;
			pTextBox.ScrollBars = ScrollBars.Vertical;
			pTextBox.BackColor = ColorTranslator.FromHtml("#FFB2A8");
			pTextBox.BorderStyle = BorderStyle.None;
			
			// The panel for the shortcut bar. It is kept in m_pShortcutsContainer and holds a flow
			// panel for the buttons.
			CPanel pShortcuts		= new CPanel();
			pShortcuts.Initialize(
			"<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
				"</tr>" +
			"</table>");

			m_pShortcutsContainer = pShortcuts;
			
			FlowLayoutPanel pShortcuts1	= new FlowLayoutPanel();
			pShortcuts1.Dock = DockStyle.Fill;
			pShortcuts["pShortcuts"].Controls.Add(pShortcuts1);
			
			// Pressing F1 or F2 reaches OnKeyDown through CWndManager. The internal-act button has
			// no key and works only through its click, which OnSubmit matches against
			// m_pInternalNotice.
			CWndManager.Instance.AddShortcutButton(pShortcuts1, Keys.F1, 				CTranslator.Translate("PageFursOffices_ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts1, Keys.F2, 				CTranslator.Translate("PageFursOffices_UPDATELOWER", "popravi"));
			m_pInternalNotice			= CWndManager.Instance.AddShortcutButton(pShortcuts1, null, 			CTranslator.Translate("PageFursOffices_5672E359", "interni akt"));
			
			fInitialized				= true;
		}
		catch(Exception e)
		{
			// The same pattern is used in every handler: the exception message, its stack trace
			// and the current stack trace go to the debug output, the log, a mail report and an
			// error dialog.
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
			fInitialized				= true;
		}
		
		finally
		{
			if(fInitialized == false)
				base.Dispose(true);
		}
	}

	/// <summary>
	/// Creates the page on first access. The constructor catches its own exceptions, so this getter
	/// returns whatever the constructor registered.
	/// </summary>
	static public CPageFursOffices Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance				= new CPageFursOffices();
				}
			}
			
			catch(Exception e)
			{
				string s				= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
			}

			return m_pInstance;
		}
	}
	
	/// <summary>
	/// The Add, Delete and Update buttons are shared toolbar buttons. Their clicks come back
	/// through OnSubmit, which checks the sender.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}		
	}
	
	/// <summary>
	/// Lists the premises with their company titles, and below them the workstations that no
	/// premise lists among its Computer children (the row is hidden when there are none). One
	/// packet asks for the companies, the computers and the premises.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			// All three requests go in one packet, so companies, computers and premises come from
			// the same reply.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetComputers"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetFursOffices"));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has already reported a failed request; the page keeps what it showed.
			if(pReply == null) return;
			
			// Both maps are emptied first so that entries missing from the new reply do not
			// linger.
			m_pCompanies.Clear();
			m_pComputers.Clear();
			// Keeps the workstation keys in reply order, because a Hashtable enumerates in no
			// defined order and the unlinked list should follow the reply.
			System.Collections.Generic.List<string> aComputers = new System.Collections.Generic.List<string>();
			for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
			{
				if(pElement.Name == "Company")
					m_pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
				else if(pElement.Name == "Computer")
				{
					m_pComputers[ComputerKey(pElement)] = pElement;
					aComputers.Add(ComputerKey(pElement));
				}
			}
			
			// A second pass over the same children reads only FursOffice elements and records the
			// key of every Computer child in pLinked.
			m_pDataGrid.Rows.Clear();
			Hashtable pLinked = new Hashtable();
			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			for(System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
			{
				if(pElement.Name != "FursOffice") continue;
				
				for(System.Xml.XmlElement pComputer = pElement.FirstChild as System.Xml.XmlElement; pComputer != null; pComputer = pComputer.NextSibling as System.Xml.XmlElement)
					if(pComputer.Name == "Computer")
						pLinked[ComputerKey(pComputer)] = true;
				
				// A premise counts as locked only when XmlToObj yields a boxed true. Any other
				// result, including null, leaves the cell empty and allows deletion.
				bool bLocked = true.Equals(CXml.XmlToObj(typeof(bool), pElement.GetAttribute("bLocked")));
				DataGridViewRow pRow = new DataGridViewRow();
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int), pElement.GetAttribute("iFursOffice")),
					pElement,
					m_pCompanies[pElement.GetAttribute("iCompany")] as string,
					CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
					CXml.XmlToObj(typeof(string), pElement.GetAttribute("sBusinessPremiseID")) as string,
					bLocked ? CTranslator.Translate("PageFursOffices_YES", "da") : "",
					CXml.XmlToObj(typeof(string), pElement.GetAttribute("sAddress")) as string,
					CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCity")) as string);
				aRows.Add(pRow);
			}
			// The rows are built first and added in a single AddRange call.
			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			
			System.Text.StringBuilder pNonLinked = new System.Text.StringBuilder();
			// For example, with workstations A, B and C and premises listing only A and C, the
			// text becomes the title of B followed by a line break, and the row stays visible.
			foreach(string sKey in aComputers)
				if(pLinked[sKey] == null)
					pNonLinked.Append(ComputerTitle(m_pComputers[sKey] as System.Xml.XmlElement)).Append("\r\n");
			m_pLayout["pNonLinkedComputers"].TextBox.Text = pNonLinked.ToString();
			m_pLayout["pNonLinkedComputersContainer"].m_bVisible = pNonLinked.Length > 0;
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	/// <summary>
	/// The key a premise's Computer child shares with the workstation: "iComputer=.." when the
	/// element carries iComputer, otherwise "sComputer=..".
	/// </summary>
	public static string ComputerKey(System.Xml.XmlElement pComputer)
	{
		// For example, iComputer="7" gives "iComputer=7", while an element with only
		// sComputer="PC1" gives "sComputer=PC1". A workstation and a premise's child therefore
		// match only when both use the same attribute.
		if(pComputer.GetAttribute("iComputer") != "")
			return "iComputer=" + pComputer.GetAttribute("iComputer");
		return "sComputer=" + pComputer.GetAttribute("sComputer");
	}
	
	/// <summary>
	/// A workstation's title, or its name or username when it has none.
	/// </summary>
	public static string ComputerTitle(System.Xml.XmlElement pComputer)
	{
		// Falls back from sTitle to sComputer to sUsername, taking the first non-empty one. A null
		// element gives an empty string.
		if(pComputer == null) return "";
		if(pComputer.GetAttribute("sTitle") != "") return pComputer.GetAttribute("sTitle");
		if(pComputer.GetAttribute("sComputer") != "") return pComputer.GetAttribute("sComputer");
		return pComputer.GetAttribute("sUsername");
	}
	
	/// <summary>
	/// Compares with boxed Equals, so the value must be an int like the iFursOffice cells, not
	/// another numeric type. The visible sTitle cell is made current because WinForms refuses a
	/// hidden cell as the current cell. Only the first match is selected, and a null key or no
	/// match changes nothing.
	/// </summary>
	public void SelectFursOffice(ValueType iFursOffice)
	{
		try
		{
			if(iFursOffice == null) return;
			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
				if(iFursOffice.Equals(m_pDataGrid.Rows[i].Cells["iFursOffice"].Value))
				{
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
					break;
				}
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	public void Add()
	{
		try
		{
			// A null key opens the dialog empty; after a save it holds the new premise's key.
			CWndAddFursOffice.Instance.m_iFursOffice = null;
			// The add dialog is a shared instance, so its key is set before every ShowDialog. On
			// Cancel the page is not reloaded.
			if(CWndAddFursOffice.Instance.ShowDialog() == DialogResult.OK)
			{
				// The reload must come before the selection, since it replaces every row.
				InitializePage();
				SelectFursOffice(CWndAddFursOffice.Instance.m_iFursOffice);
			}
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	public new void Update()
	{
		try
		{
			// Acting without a selected row only shows the message.
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageFursOffices_NOTSELECTED", "Poslovni prostor ni izbran."), CDebug.Error);
				return;
			}
			// The key is read before the dialog opens, because the reload afterwards rebuilds the
			// rows and the current row with them.
			ValueType iFursOffice = m_pDataGrid.CurrentRow.Cells["iFursOffice"].Value as ValueType;
			
			CWndAddFursOffice.Instance.m_iFursOffice = iFursOffice;
			if(CWndAddFursOffice.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializePage();
				SelectFursOffice(iFursOffice);
			}
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Deletes the current premise. A locked premise (already registered with FURS) is refused:
	/// it can only be closed there.
	/// </summary>
	public void Delete()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageFursOffices_NOTSELECTED", "Poslovni prostor ni izbran."), CDebug.Error);
				return;
			}
			// The lock is read from the stored premise element rather than from the displayed "da"
			// text, which is translated.
			ValueType iFursOffice = m_pDataGrid.CurrentRow.Cells["iFursOffice"].Value as ValueType;
			System.Xml.XmlElement pFursOffice = m_pDataGrid.CurrentRow.Cells["pXmlFursOffice"].Value as System.Xml.XmlElement;
			if(pFursOffice != null && true.Equals(CXml.XmlToObj(typeof(bool), pFursOffice.GetAttribute("bLocked"))))
			{
				CDebug.Show(CTranslator.Translate("PageFursOffices_LOCKED", "Poslovni prostor je zaklenjen in ga ni mogoče izbrisati."), CDebug.Error);
				return;
			}
			
			// Question returns false when the user declines, and then nothing is sent.
			if(CDebug.Question(CTranslator.Translate("PageFursOffices_DELETEQUESTION", "Ali ste prepričani, da želite izbrisati poslovni prostor?"), CDebug.Warning, false) == false) return;
			
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteFursOffice"));
			// The key is serialised with CXml.ObjToXml, the counterpart of the XmlToObj reads
			// above.
			pRequest["Packet"]["DeleteFursOffice"].SetAttribute("iFursOffice", CXml.ObjToXml(iFursOffice));
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			if(pReply == null) return;
			
			// The index is taken before the reload. For example, deleting index 4 of 5 rows leaves
			// 4 rows, and Math.Min(4, 3) selects the new last row.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			InitializePage();
			if(m_pDataGrid.Rows.Count > 0)
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	/// <summary>
	/// The "interni akt": the internal act that fixes the labels of the business premises and of
	/// the electronic devices (workstations, by their unique ID) in them, per company, as the
	/// listed premises stand. It is written as text to the application's temp folder and opened
	/// with the program the system has for text files.
	/// </summary>
	public void PrintInternalNotice()
	{
		try
		{
			// The page's hashtables and rows hold what the last load brought.
			InitializePage();
			
			// pDone marks companies already written. The outer loop meets each company at its
			// first row in grid order, and the inner loop starts from that row to gather all its
			// premises. For example, rows for companies 1, 2, 1 give company 1 with rows 0 and 2,
			// then company 2 with row 1.
			System.Text.StringBuilder pText = new System.Text.StringBuilder();
			Hashtable pDone = new Hashtable();
			for(int i = 0; i < m_pDataGrid.Rows.Count; i++)
			{
				System.Xml.XmlElement pFirst = m_pDataGrid.Rows[i].Cells["pXmlFursOffice"].Value as System.Xml.XmlElement;
				string sCompany = pFirst.GetAttribute("iCompany");
				if(pDone[sCompany] != null) continue;
				pDone[sCompany] = true;
				
				pText.Append(CTranslator.Translate("PageFursOffices_INTERNALNOTICETITLE", "INTERNI AKT O DOLOČITVI OZNAK POSLOVNIH PROSTOROV IN ELEKTRONSKIH NAPRAV")).Append("\r\n\r\n");
				// The heading takes the company title from m_pCompanies, so a company missing from
				// the reply prints an empty name.
				pText.Append(CTranslator.Translate("PageFursOffices_5672D3DC", "Podjetje")).Append(": ").Append(m_pCompanies[sCompany] as string).Append("\r\n\r\n");
				
				for(int j = i; j < m_pDataGrid.Rows.Count; j++)
				{
					System.Xml.XmlElement pFursOffice = m_pDataGrid.Rows[j].Cells["pXmlFursOffice"].Value as System.Xml.XmlElement;
					if(pFursOffice.GetAttribute("iCompany") != sCompany) continue;
					
					pText.Append(CTranslator.Translate("PageFursOffices_564B0F99", "Naziv poslovnega prostora")).Append(": ").Append(pFursOffice.GetAttribute("sTitle")).Append("\r\n");
					pText.Append(CTranslator.Translate("PageFursOffices_564B0F82", "Oznaka poslovnega prostora")).Append(": ").Append(pFursOffice.GetAttribute("sBusinessPremiseID")).Append("\r\n");
					pText.Append(CTranslator.Translate("PageFursOffices_564BB1DF", "Naslov")).Append(": ").Append(pFursOffice.GetAttribute("sAddress")).Append(", ").Append(pFursOffice.GetAttribute("sCity")).Append("\r\n");
					pText.Append(CTranslator.Translate("PageFursOffices_DEVICES", "Elektronske naprave")).Append(":\r\n");
					for(System.Xml.XmlElement pComputer = pFursOffice.FirstChild as System.Xml.XmlElement; pComputer != null; pComputer = pComputer.NextSibling as System.Xml.XmlElement)
					{
						if(pComputer.Name != "Computer") continue;
						// The device label is the stored workstation's iUniqueId. Without it, the
						// label is the title of the stored workstation, or of the premise's own
						// Computer child when none is stored. The title always follows in
						// parentheses.
						System.Xml.XmlElement pStored = m_pComputers[ComputerKey(pComputer)] as System.Xml.XmlElement;
						string sDevice = (pStored != null && pStored.GetAttribute("iUniqueId") != "") ? pStored.GetAttribute("iUniqueId") : ComputerTitle(pStored != null ? pStored : pComputer);
						pText.Append("  - ").Append(CTranslator.Translate("PageFursOffices_DEVICEID", "Oznaka naprave")).Append(": ").Append(sDevice).Append(" (").Append(ComputerTitle(pStored != null ? pStored : pComputer)).Append(")\r\n");
					}
					pText.Append("\r\n");
				}
				// Each company section ends with today's date in day.month.year form.
				pText.Append(CTranslator.Translate("PageFursOffices_DATE", "Datum")).Append(": ").Append(DateTime.Today.ToString("dd.MM.yyyy")).Append("\r\n\r\n\r\n");
			}
			
			// The text is empty only when the grid has no rows.
			if(pText.Length == 0)
			{
				CDebug.Show(CTranslator.Translate("PageFursOffices_NOOFFICES", "Ni vnešenih poslovnih prostorov."), CDebug.Error);
				return;
			}
			
			// CreateDirectory does nothing if the folder exists. The file name carries the time to
			// the second, and WriteAllText replaces a file of the same name.
			string sFolder = CManager.m_sAppFolder + "/data/temp";
			System.IO.Directory.CreateDirectory(sFolder);
			string sFile = sFolder + "/" + "InterniAkt_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
			System.IO.File.WriteAllText(sFile, pText.ToString(), System.Text.Encoding.UTF8);
			System.Diagnostics.Process.Start(sFile);
		}
		catch(Exception e)
		{
			string s					= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	/******************************/
	/**Private Part****************/
	/******************************/	
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// A key already marked handled by another subscriber is ignored, and keys only act
			// while this page is selected.
			if(e.Handled || m_pParent == null || m_pParent.SelectedPage != this) return;
			
			switch(e.KeyCode)
			{
				case Keys.F1: Add(); e.Handled = true; break;
				case Keys.F2: Update(); e.Handled = true; break;
			}
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}

	/******************************/
	/**Event Part******************/
	/******************************/
	public void OnSubmit(object sender, MenuEventArgs pArgs)
	{
		try
		{
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			// The toolbar and the page's own buttons are shared with every page, so only the
			// selected page acts.
			if(m_pParent == null || m_pParent.SelectedPage != this) return;
			
			// Each sender is tested separately, and base.OnSubmit runs after any of these actions.
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"]) Add();
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"]) Delete();
			if(sender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"]) Update();
			if(sender == m_pInternalNotice) PrintInternalNotice();
			
			base.OnSubmit(sender, e);
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	public void OnDoubleClick(object sender, EventArgs e)
	{
		try
		{
			// Only a double-click on the grid opens the selected premise for editing.
			if(sender == m_pDataGrid)
				Update();
		}
		catch(Exception x)
		{
			string s = x.Message + "(" + x.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}	
	
	/******************************/
	/**Release Part************************************************************************************/
	/******************************/	
	private void ReleaseUnmanagedResources()
	{
		try
		{
		}
		catch(Exception e)
		{
			string s						= e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s); CDebug.Write(s); CDebug.SendMail("Debug report", s); CDebug.Show(s, CDebug.Error);
		}
	}
	
	/// <summary>
	/// When disposing, the singleton is cleared and the base control disposed in finally, so both
	/// happen even if releasing throws. Finalizer calls only pass to the base.
	/// </summary>
	protected override void Dispose(bool fDisposing)
	{
		if(fDisposing)
		{
			try
			{
				ReleaseUnmanagedResources();
			}

			finally
			{
				if(m_pInstance == this)
					m_pInstance				= null;
				base.Dispose(true);
			}
		}

		else
		{
			base.Dispose(false);
		}
	}
}

/*************************************************************/
