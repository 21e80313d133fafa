/*
 * Settings page for exporting the item list to weighing scales. Each scale is an ExportBalance
 * element under Options/ExportBalances in COptions.m_pOptions, and the grid lists these elements
 * by decoded sTitle. Selecting a row runs SelectExportBalance, which loads that element into the
 * editors with their events off. Any later editor change goes to OnValueChanged, which finds or
 * creates the element by the row's title, rewrites its attributes and saves the options. Add and
 * Delete (toolbar, or F1 for Add) change the list and rebuild the grid through InitializePage. F12
 * runs Export, which fetches items with a GetItems request and then, for each enabled scale,
 * writes a data file and runs the transfer program in that scale's folder.
 */
#region NAMESPACES

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

#endregion

internal partial class CPageExportBalances : CPage
{
	#region VARIABLES
	
	/// <summary>
	/// Singleton slot, filled by the first constructor run and read by Instance. A later
	/// construction returns at once from the constructor body, so that object builds no controls.
	/// </summary>
	public static CPageExportBalances m_pInstance;

	/// <summary>
	/// Table-shaped panel. Its cells are looked up by id (m_pLayout["..."]) to host the editors,
	/// and InitializeScreen looks up the same ids to show or hide whole rows.
	/// </summary>
	public CPanel m_pLayout;
	
	/// <summary>
	/// Read-only grid with one sTitle column. Its current row decides which ExportBalance element
	/// the editors load and OnValueChanged writes.
	/// </summary>
	public CDataGridView m_pDataGrid;

	/// <summary>
	/// Bound to bEnabled. When unchecked, the settings row is hidden, and Export leaves the scale
	/// out.
	/// </summary>
	public CCheckBox m_pEnabled;

	/// <summary>
	/// Item values are the sType keys that OnValueChanged, InitializeScreen and ExportBalance
	/// compare against. A change here clears every attribute of the element before it is rewritten.
	/// </summary>
	public CComboBox m_pType;

	/// <summary>
	/// Values 1 to 4, stored as iDepartment and written as the department field of each exported
	/// line.
	/// </summary>
	public CComboBox m_pDepartment;

	/// <summary>
	/// Values 1 to 10, stored as iNumber only while sType is "Bizerba".
	/// </summary>
	public CComboBox m_pBizerbaNumber;

	/// <summary>
	/// Folder boxes like this one are disabled for typing. They get their value only from the
	/// matching "..." button, which stores the directory of the chosen program.
	/// </summary>
	public CTextBox m_pBizerbaFolder;

	public CButton m_pBizerbaFolderSearch;

	public CTextBox m_pDigiFolder;

	public CButton m_pDigiFolderSearch;

	/// <summary>
	/// Even values 0 to 98, stored as iNumber only while sType is "LibelaElsi".
	/// </summary>
	public CComboBox m_pLibelaElsiNumber;

	public CTextBox m_pLibelaElsiDibalComFolder;

	public CButton m_pLibelaElsiDibalComFolderSearch;

	public CTextBox m_pMettlerToledoFolder;

	public CButton m_pMettlerToledoFolderSearch;

	/// <summary>
	/// Its value is stored as sFilename. It also gives the file name that the folder search dialog
	/// filters on, so it must be chosen before the folder.
	/// </summary>
	public CComboBox m_pMettlerToledoFilename;

	#endregion

	#region PAGE

	/// <summary>
	/// Builds the layout and every editor and wires all handlers once. Each editor's initial
	/// SelectedIndex is set before its ValueChanged handler is attached, so the setup reaches no
	/// handler.
	/// </summary>
	public CPageExportBalances() : base()
	{
		try
		{
			if(m_pInstance != null)
				return;
			m_pInstance = this;

			this.BackColor = Color.White;

			this.Text = CTranslator.Translate("PageExportBalances_51477DB5", "Izvoz na tehtnice");
			// KeyDown is the window manager's event, not this page's, so OnKeyDown must filter out
			// keys that arrive while another page is selected.
			CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

			//
			// Layout
			//
			{
				m_pLayout = new CPanel();
				// The pExportBalance cell starts hidden and only InitializeScreen shows it. Each
				// settings row has its own id so it can be toggled by type. Translated labels pass
				// through CXml.Escape because they are spliced into the markup.
				m_pLayout.Initialize("" +
					"<table>" +
					"	<tr height=\"*\">" +
					"		<td id=\"pDataGrid\" width=\"130px\"></td>" +
					"		<td width=\"*\" id=\"pExportBalance\" style=\"display: none\">" +
					"			<table>" +
					"				<tr height=\"20px\">" +
					"					<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_ENABLED", "Vklopljen")) + "</td>" +
					"					<td width=\"150px\" id=\"bEnabled\"></td>" +
					"				</tr>" +
					"				<tr height=\"*\" id=\"pSettings\">" +
					"					<td width=\"*\">" +
					"						<table>" +
					"							<tr height=\"22px\" id=\"pType\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51477EE8", "Tip tehtnice")) + "</td>" +
					"								<td width=\"130px\" id=\"sType\"></td>" +
					"							</tr>" +
					"							<tr height=\"22px\" id=\"pDepartment\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51477F00", "Oddelek")) + "</td>" +
					"								<td width=\"50px\" id=\"iDepartment\"></td>" +
					"							</tr>" +
					"							<tr height=\"22px\" id=\"pBizerbaNumber\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51479906", "Št. tehtnice")) + "</td>" +
					"								<td width=\"50px\" id=\"iBizerbaNumber\"></td>" +
					"							</tr>" +
					"							<tr height=\"21px\" id=\"pBizerbaFolder\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D02A48", "Mapa Bizerba")) + "</td>" +
					"								<td width=\"280px\" id=\"sBizerbaFolder\"></td>" +
					"								<td width=\"40px\" id=\"pBizerbaFolderSearch\" style=\"padding-left: 1px\"></td>" +
					"								<td width=\"*\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51479516", "Mapa, v kateri je Bizerba program za prenos sw_zap.exe.")) + "</td>" +
					"							</tr>" +
					"							<tr height=\"21px\" id=\"pDigiFolder\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D02A4B", "Mapa Digi")) + "</td>" +
					"								<td width=\"280px\" id=\"sDigiFolder\"></td>" +
					"								<td width=\"40px\" id=\"pDigiFolderSearch\" style=\"padding-left: 1px\"></td>" +
					"								<td width=\"*\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51479CE0", "Mapa, v kateri je Digi program za prenos FIS3D.EXE.")) + "</td>" +
					"							</tr>" +
					"							<tr height=\"22px\" id=\"pLibelaElsiNumber\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51477F2B", "Št. tehtnice")) + "</td>" +
					"								<td width=\"50px\" id=\"iLibelaElsiNumber\"></td>" +
					"							</tr>" +
					"							<tr height=\"21px\" id=\"pLibelaElsiDibalComFolder\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D02A5C", "Mapa DibalCom")) + "</td>" +
					"								<td width=\"280px\" id=\"sLibelaElsiDibalComFolder\"></td>" +
					"								<td width=\"40px\" id=\"pLibelaElsiDibalComFolderSearch\" style=\"padding-left: 1px\"></td>" +
					"								<td width=\"*\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_51477F43", "Mapa, v kateri je DibalCom program za prenos DibalCom.exe.")) + "</td>" +
					"							</tr>" +
					"							<tr height=\"22px\" id=\"pMettlerToledoFilename\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D0248B", "Program za prenos")) + "</td>" +
					"								<td width=\"180px\" id=\"sMettlerToledoFilename\"></td>" +
					"							</tr>" +
					"							<tr height=\"21px\" id=\"pMettlerToledoFolder\">" +
					"								<td width=\"160px\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D02A6D", "Mapa Mettler Toledo")) + "</td>" +
					"								<td width=\"280px\" id=\"sMettlerToledoFolder\"></td>" +
					"								<td width=\"40px\" id=\"pMettlerToledoFolderSearch\" style=\"padding-left: 1px\"></td>" +
					"								<td width=\"*\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("PageExportBalances_52D02AC8", "Mapa, v kateri je Mettler Toledo program za prenos TRANSL2.EXE ali TRETHNET.EXE.")) + "</td>" +
					"							</tr>" +
					"						</table>" +
					"					</td>" +
					"				</tr>" +
					"			</table>" +
					"		</td>" +
					"	</tr>" +
					"</table>");
				this.Controls.Add(m_pLayout);

				m_pEnabled = new CCheckBox();
				// Every editor's ValueChanged goes to OnValueChanged, which writes only the
				// element of the current grid row.
				m_pEnabled.ValueChanged += new EventHandler(this.OnValueChanged);
				m_pLayout["bEnabled"].Controls.Add(m_pEnabled);

				m_pType = new CComboBox();
				m_pLayout["sType"].Controls.Add(m_pType);
				// The null-valued first item means "no type". With it selected, OnValueChanged
				// writes only sTitle, bEnabled, sType and iDepartment, and Export skips the scale.
				m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageExportBalances_51477FD0", "Izberite tip tehtnice")));
				m_pType.Items.Add(new CComboBoxItem("Bizerba", "Bizerba"));
				m_pType.Items.Add(new CComboBoxItem("DigiSM25", "Digi SM25"));
				m_pType.Items.Add(new CComboBoxItem("DigiSM80", "Digi SM80"));
				m_pType.Items.Add(new CComboBoxItem("LibelaElsi", "Libela Elsi"));
				m_pType.Items.Add(new CComboBoxItem("MettlerToledo", "Mettler Toledo"));
				m_pType.SelectedIndex = 0;
				m_pType.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pDepartment = new CComboBox();
				m_pLayout["iDepartment"].Controls.Add(m_pDepartment);
				// Items carry int values, so SelectExportBalance can assign the parsed iDepartment
				// straight to m_pValue.
				for(int i = 1;i <= 4;i++)
					m_pDepartment.Items.Add(new CComboBoxItem(i, i.ToString()));
				m_pDepartment.SelectedIndex = 0;
				m_pDepartment.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pBizerbaNumber = new CComboBox();
				m_pLayout["iBizerbaNumber"].Controls.Add(m_pBizerbaNumber);
				for(int i = 1;i <= 10;i++)
					m_pBizerbaNumber.Items.Add(new CComboBoxItem(i, i.ToString()));
				m_pBizerbaNumber.SelectedIndex = 0;
				m_pBizerbaNumber.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pBizerbaFolder = new CTextBox(typeof(string));
				// The folder box is disabled, but its ValueChanged handler is still attached, so a
				// folder picked by the search button is saved like any other change.
				m_pBizerbaFolder.Enabled = false;
				m_pBizerbaFolder.m_bCapsLock = false;
				m_pLayout["sBizerbaFolder"].Controls.Add(m_pBizerbaFolder);
				m_pBizerbaFolder.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pBizerbaFolderSearch = new CButton();
				m_pBizerbaFolderSearch.Text = "...";
				m_pLayout["pBizerbaFolderSearch"].Controls.Add(m_pBizerbaFolderSearch);
				m_pBizerbaFolderSearch.Submit += new EventHandler(this.OnSubmit);

				m_pDigiFolder = new CTextBox(typeof(string));
				m_pDigiFolder.Enabled = false;
				m_pDigiFolder.m_bCapsLock = false;
				m_pLayout["sDigiFolder"].Controls.Add(m_pDigiFolder);
				m_pDigiFolder.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pDigiFolderSearch = new CButton();
				m_pDigiFolderSearch.Text = "...";
				m_pLayout["pDigiFolderSearch"].Controls.Add(m_pDigiFolderSearch);
				m_pDigiFolderSearch.Submit += new EventHandler(this.OnSubmit);

				m_pLibelaElsiNumber = new CComboBox();
				m_pLayout["iLibelaElsiNumber"].Controls.Add(m_pLibelaElsiNumber);
				// Steps of 2 give 50 entries, labelled with two digits: 0 → "00", 8 → "08", 98 →
				// "98".
				for(int i = 0;i <= 98;i += 2)
					m_pLibelaElsiNumber.Items.Add(new CComboBoxItem(i, string.Format("{0:00}", i)));
				m_pLibelaElsiNumber.SelectedIndex = 0;
				m_pLibelaElsiNumber.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pLibelaElsiDibalComFolder = new CTextBox(typeof(string));
				m_pLibelaElsiDibalComFolder.Enabled = false;
				m_pLibelaElsiDibalComFolder.m_bCapsLock = false;
				m_pLayout["sLibelaElsiDibalComFolder"].Controls.Add(m_pLibelaElsiDibalComFolder);
				m_pLibelaElsiDibalComFolder.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pLibelaElsiDibalComFolderSearch = new CButton();
				m_pLibelaElsiDibalComFolderSearch.Text = "...";
				m_pLayout["pLibelaElsiDibalComFolderSearch"].Controls.Add(m_pLibelaElsiDibalComFolderSearch);
				m_pLibelaElsiDibalComFolderSearch.Submit += new EventHandler(this.OnSubmit);

				// Users cannot add, delete or edit rows. The list changes only through Add and
				// Delete, which save the options and rebuild the grid from them.
				m_pDataGrid = new CDataGridView();
				m_pDataGrid.AllowUserToAddRows = false;
				m_pDataGrid.AllowUserToDeleteRows = false;
				m_pDataGrid.AllowUserToResizeRows = false;
				m_pDataGrid.ReadOnly = true;
				// A new current row reloads the editors through OnSelectionChanged and
				// SelectExportBalance.
				m_pDataGrid.SelectionChanged += new EventHandler(this.OnSelectionChanged);
				m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

				{
					// The column name "sTitle" is the key read through CurrentRow.Cells["sTitle"]
					// wherever a row is matched to its element.
					CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageExportBalances_51478038", "Naziv"), typeof(string), null);
					pColumn.Width = 120;
					m_pDataGrid.Columns.Add(pColumn);
				}

				m_pMettlerToledoFolder = new CTextBox(typeof(string));
				m_pMettlerToledoFolder.Enabled = false;
				m_pMettlerToledoFolder.m_bCapsLock = false;
				m_pLayout["sMettlerToledoFolder"].Controls.Add(m_pMettlerToledoFolder);
				m_pMettlerToledoFolder.ValueChanged += new EventHandler(this.OnValueChanged);

				m_pMettlerToledoFolderSearch = new CButton();
				m_pMettlerToledoFolderSearch.Text = "...";
				m_pLayout["pMettlerToledoFolderSearch"].Controls.Add(m_pMettlerToledoFolderSearch);
				m_pMettlerToledoFolderSearch.Submit += new EventHandler(this.OnSubmit);

				m_pMettlerToledoFilename = new CComboBox();
				// The null first item means no program is chosen; the Mettler folder search and
				// ExportBalance both reject that with the same message.
				m_pMettlerToledoFilename.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageExportBalances_52D0285F", "Izberite program")));
				m_pMettlerToledoFilename.Items.Add(new CComboBoxItem("TRANSL2.EXE", "TRANSL2.EXE - RS232"));
				m_pMettlerToledoFilename.Items.Add(new CComboBoxItem("TRETHNET.EXE", "TRETHNET.EXE - Ethernet"));
				m_pMettlerToledoFilename.ValueChanged += new EventHandler(this.OnValueChanged);
				m_pLayout["sMettlerToledoFilename"].Controls.Add(m_pMettlerToledoFilename);
			}

			//
			// Buttons
			//
			{
				// Grey bar holding the shortcut buttons, stored in m_pShortcutsContainer.
				CPanel pLayout = new CPanel();
				pLayout.Initialize("" +
					"<table bgcolor=\"#808080\">" +
					"	<tr height=\"*\">" +
					"		<td width=\"*\" id=\"pShortcuts\"></td>" +
					"	</tr>" +
					"</table>");
				m_pShortcutsContainer = pLayout;

				FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
				pShortcuts.Dock = DockStyle.Fill;
				pLayout["pShortcuts"].Controls.Add(pShortcuts);

				// Labels the F1 key, which OnKeyDown maps to Add.
				CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PageExportBalances_ADDLOWER", "dodaj"));
				// F12 matches the F12 case in OnKeyDown. Both call Export.
				CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("PageExportBalances_EXPORTLOWER", "izvozi"));
			}
		}
		catch(Exception e)
		{
			// Every handler in this class reports a caught exception the same way: the message,
			// the exception's trace and the current stack go to the debug output, the log, a mail
			// report and an error dialog.
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Called from Dispose(true). Its try block holds no code.
	/// </summary>
	private void Cleanup()
	{
		try
		{
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	#endregion

	#region PROPERTIES

	/// <summary>
	/// Creates the page on first use. The constructor stores itself in m_pInstance, so later reads
	/// return that same object.
	/// </summary>
	public static CPageExportBalances Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
					m_pInstance = new CPageExportBalances();
			}
			catch(Exception e)
			{
				String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(s);
				CDebug.Write(s);
				CDebug.SendMail("Debug report", s);
				CDebug.Show(s, CDebug.Error);
			}
			return (m_pInstance);
		}
	}

	#endregion
	#region OVERRIDEN
	
	/// <summary>
	/// Rebuilds the grid from the options, one row per ExportBalance element in document order,
	/// showing the decoded sTitle. The walk stops at the first sibling that is not an element,
	/// because the cast then gives null.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			m_pDataGrid.Rows.Clear();

			{
				XmlElement pRoot;
				System.Collections.Generic.List<DataGridViewRow> pRows = new System.Collections.Generic.List<DataGridViewRow>();

				pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
				while(pRoot != null)
				{
					if(pRoot.Name == "ExportBalance")
					{
						string pUserName;
						{
							string sUserName;
							sUserName = pRoot.GetAttribute("sTitle");
							pUserName = CXml.XmlToObj(typeof(string), sUserName) as string;
						}
						DataGridViewRow pRow = new DataGridViewRow();
						pRow.CreateCells(m_pDataGrid, new Object[] { pUserName });
						pRows.Add(pRow);
					}
					pRoot = pRoot.NextSibling as XmlElement;
				}

				// All rows are added in one AddRange call. Then the first row is made current, so
				// the editors have a scale to show.
				m_pDataGrid.Rows.AddRange(pRows.ToArray());
				if(m_pDataGrid.Rows.Count > 0)
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", 0];
			}

			// Refreshes visibility after the rebuild. With no rows, the whole editor cell stays
			// hidden.
			this.InitializeScreen();
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
	
	#endregion

	#region FUNCTIONS
	
	/// <summary>
	/// The ExportBalance element of the current row, found by its title; null without a row or
	/// element.
	/// </summary>
	private XmlElement CurrentExportBalance()
	{
		// The lookup returns the first ExportBalance whose decoded title equals the row's title.
		// Add keeps titles unique, so at most one can match.
		if(m_pDataGrid.CurrentRow == null)
			return null;
		String sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
		XmlElement pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
		while(pRoot != null)
		{
			if(pRoot.Name == "ExportBalance" && (CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sTitle")) as string) == sTitle)
				return pRoot;
			pRoot = pRoot.NextSibling as XmlElement;
		}
		return null;
	}

	/// <summary>
	/// Shows the editors of the current row: nothing without a row, only "Vklopljen" while the scale
	/// is switched off, and of the settings only the rows of the chosen type.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			String sType = this.m_pType.m_pValue as String;

			// The settings row follows only bEnabled, whatever the type. The type and department
			// rows inside it are always shown. Example: sType "DigiSM80" shows pDigiFolder and
			// none of the other type rows.
			m_pLayout["pExportBalance"].m_bVisible = m_pDataGrid.CurrentRow != null;
			m_pLayout["pSettings"].m_bVisible = m_pEnabled.Checked;
			m_pLayout["pBizerbaNumber"].m_bVisible = sType == "Bizerba";
			m_pLayout["pBizerbaFolder"].m_bVisible = sType == "Bizerba";
			m_pLayout["pDigiFolder"].m_bVisible = sType == "DigiSM25" || sType == "DigiSM80";
			m_pLayout["pLibelaElsiNumber"].m_bVisible = sType == "LibelaElsi";
			m_pLayout["pLibelaElsiDibalComFolder"].m_bVisible = sType == "LibelaElsi";
			m_pLayout["pMettlerToledoFilename"].m_bVisible = sType == "MettlerToledo";
			m_pLayout["pMettlerToledoFolder"].m_bVisible = sType == "MettlerToledo";
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Loads the scale of the current row into the editors. Their events are off meanwhile, so
	/// loading writes nothing back through OnValueChanged (a type change there would wipe the
	/// element's attributes).
	/// </summary>
	public void SelectExportBalance()
	{
		try
		{
			XmlElement pRoot = CurrentExportBalance();
			// With no element, every value is null, so the editors reset: unchecked, no type,
			// first department and number, empty folders.
			String sType = pRoot == null ? null : CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sType")) as String;
			Object pEnabled = pRoot == null ? null : CXml.XmlToObj(typeof(bool), pRoot.GetAttribute("bEnabled"));
			Object pDepartment = pRoot == null ? null : CXml.XmlToObj(typeof(int), pRoot.GetAttribute("iDepartment"));
			Object pNumber = pRoot == null ? null : CXml.XmlToObj(typeof(int), pRoot.GetAttribute("iNumber"));
			String sFolder = pRoot == null ? null : CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sFolder")) as String;

			// Every editor wired to OnValueChanged is muted. The finally block unmutes them even
			// if a setter throws.
			m_pEnabled.m_bEventsDisabled = true;
			m_pType.m_bEventsDisabled = true;
			m_pDepartment.m_bEventsDisabled = true;
			m_pBizerbaNumber.m_bEventsDisabled = true;
			m_pBizerbaFolder.m_bEventsDisabled = true;
			m_pDigiFolder.m_bEventsDisabled = true;
			m_pLibelaElsiNumber.m_bEventsDisabled = true;
			m_pLibelaElsiDibalComFolder.m_bEventsDisabled = true;
			m_pMettlerToledoFolder.m_bEventsDisabled = true;
			m_pMettlerToledoFilename.m_bEventsDisabled = true;
			try
			{
				// A missing or unreadable bEnabled reads as unchecked.
				m_pEnabled.Checked = pEnabled != null && (bool)pEnabled;
				m_pType.m_pValue = sType;
				// A missing number keeps the first entry, as a new page shows it.
				m_pDepartment.SelectedIndex = 0;
				if(pDepartment != null)
					m_pDepartment.m_pValue = pDepartment;
				m_pBizerbaNumber.SelectedIndex = 0;
				// iNumber is shared by both numbered types, so it goes only to the combobox of the
				// stored type; the other combobox keeps its first entry.
				if(sType == "Bizerba" && pNumber != null)
					m_pBizerbaNumber.m_pValue = pNumber;
				m_pLibelaElsiNumber.SelectedIndex = 0;
				if(sType == "LibelaElsi" && pNumber != null)
					m_pLibelaElsiNumber.m_pValue = pNumber;
				// sFolder belongs to the chosen brand; the other brands' boxes stay empty.
				m_pBizerbaFolder.m_pValue = sType == "Bizerba" ? sFolder : null;
				m_pDigiFolder.m_pValue = sType == "DigiSM25" || sType == "DigiSM80" ? sFolder : null;
				m_pMettlerToledoFolder.m_pValue = sType == "MettlerToledo" ? sFolder : null;
				// sDibalComFolder and sFilename have attributes of their own, so they are read
				// whatever the stored type is.
				m_pLibelaElsiDibalComFolder.m_pValue = pRoot == null ? null : CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sDibalComFolder")) as String;
				m_pMettlerToledoFilename.m_pValue = pRoot == null ? null : CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sFilename")) as String;
			}
			finally
			{
				m_pEnabled.m_bEventsDisabled = false;
				m_pType.m_bEventsDisabled = false;
				m_pDepartment.m_bEventsDisabled = false;
				m_pBizerbaNumber.m_bEventsDisabled = false;
				m_pBizerbaFolder.m_bEventsDisabled = false;
				m_pDigiFolder.m_bEventsDisabled = false;
				m_pLibelaElsiNumber.m_bEventsDisabled = false;
				m_pLibelaElsiDibalComFolder.m_bEventsDisabled = false;
				m_pMettlerToledoFolder.m_bEventsDisabled = false;
				m_pMettlerToledoFilename.m_bEventsDisabled = false;
			}

			// Visibility is recomputed after loading, so it follows the loaded bEnabled and sType.
			this.InitializeScreen();
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// F12: sends the item list (GetItems) to every switched-on scale of a chosen type. For each
	/// scale the list is written to the data file its type names, in the folder of its transfer
	/// program, and the program is run there; the first scale that fails stops the export.
	/// </summary>
	public void Export()
	{
		try
		{
			// Only enabled elements with a non-empty sType are picked. This happens before the
			// server request, so nothing is sent when no scale qualifies.
			System.Collections.Generic.List<XmlElement> aBalances = new System.Collections.Generic.List<XmlElement>();
			{
				XmlElement pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
				while(pRoot != null)
				{
					if(pRoot.Name == "ExportBalance")
					{
						Object pEnabled = CXml.XmlToObj(typeof(bool), pRoot.GetAttribute("bEnabled"));
						String sType = CXml.XmlToObj(typeof(string), pRoot.GetAttribute("sType")) as String;
						if(pEnabled != null && (bool)pEnabled && !(sType == null || sType.Equals("")))
							aBalances.Add(pRoot);
					}
					pRoot = pRoot.NextSibling as XmlElement;
				}
			}
			if(aBalances.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("PageExportBalances_NOBALANCES", "Nobena tehtnica ni vklopljena."), CDebug.Error);
				return;
			}

			System.Collections.Generic.List<XmlElement> aItems = new System.Collections.Generic.List<XmlElement>();
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				// Builds a Packet holding one GetItems element, tagged with the language from
				// CManager.RegistryLanguage.
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
				pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest,
					CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
					true, false, true, false) as CCommunicationDocument;
				// Send has already reported a failed request.
				if(pResponse == null)
					return;
				// Only Item children are kept. Their sCipher, sTitle and iValue attributes become
				// the fields of each exported line.
				for(XmlElement pItem = pResponse["Packet"].FirstChild as XmlElement; pItem != null; pItem = pItem.NextSibling as XmlElement)
					if(pItem.Name == "Item")
						aItems.Add(pItem);
			}
			if(aItems.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("PageExportBalances_NOITEMS", "Ni artiklov za izvoz."), CDebug.Error);
				return;
			}

			// Scales run in document order. Those before a failing one have already received the
			// items, and those after it are not tried.
			foreach(XmlElement pBalance in aBalances)
				if(!ExportBalance(pBalance, aItems))
					return;

			// The count is of items, not scales: 120 items sent to 3 scales reports 120.
			CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_EXPORTED", "Na tehtnice je izvoženih {0} artiklov."), aItems.Count), CDebug.Notice);
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// Writes aItems for one scale and runs its transfer program. The attributes are those
	/// OnValueChanged writes for the type: the folder (sDibalComFolder for Libela Elsi), the program
	/// (sExecuteFilename, sDibalComFilename or the chosen Mettler Toledo sFilename) and the data file
	/// (sPlstFilename, sFis3DLabFilename, sTxFilename, sInputFilename). One line per item:
	/// [scale number;]department;cipher (PLU);title;price with two decimals. Libela Elsi gets
	/// iItemsPerMessage items per run and each run may take iResponseTimeout milliseconds. Reports
	/// the failure and returns false when the folder, the program or the data file is not there to
	/// be used, or the program fails.
	/// </summary>
	private bool ExportBalance(XmlElement pBalance, System.Collections.Generic.List<XmlElement> aItems)
	{
		String sTitle = CXml.XmlToObj(typeof(string), pBalance.GetAttribute("sTitle")) as String;
		String sType = CXml.XmlToObj(typeof(string), pBalance.GetAttribute("sType")) as String;
		Object pDepartment = CXml.XmlToObj(typeof(int), pBalance.GetAttribute("iDepartment"));
		Object pNumber = CXml.XmlToObj(typeof(int), pBalance.GetAttribute("iNumber"));
		String sFolder, sProgram, sDataFilename;
		// Defaults: every item goes in one run, and each run may take 60000 ms. Only the
		// "LibelaElsi" branch overrides these, and only with positive stored values.
		int iItemsPerMessage = aItems.Count, iTimeout = 60 * 1000;

		if(sType == "Bizerba")
		{
			sFolder = pBalance.GetAttribute("sFolder");
			sProgram = pBalance.GetAttribute("sExecuteFilename");
			sDataFilename = pBalance.GetAttribute("sPlstFilename");
		}
		else if(sType == "DigiSM25" || sType == "DigiSM80")
		{
			sFolder = pBalance.GetAttribute("sFolder");
			sProgram = pBalance.GetAttribute("sExecuteFilename");
			sDataFilename = pBalance.GetAttribute("sFis3DLabFilename");
		}
		else if(sType == "LibelaElsi")
		{
			sFolder = pBalance.GetAttribute("sDibalComFolder");
			sProgram = pBalance.GetAttribute("sDibalComFilename");
			sDataFilename = pBalance.GetAttribute("sTxFilename");
			Object pItemsPerMessage = CXml.XmlToObj(typeof(int), pBalance.GetAttribute("iItemsPerMessage"));
			Object pResponseTimeout = CXml.XmlToObj(typeof(int), pBalance.GetAttribute("iResponseTimeout"));
			if(pItemsPerMessage != null && (int)pItemsPerMessage > 0)
				iItemsPerMessage = (int)pItemsPerMessage;
			if(pResponseTimeout != null && (int)pResponseTimeout > 0)
				iTimeout = (int)pResponseTimeout;
		}
		else
		{
			// This branch covers "MettlerToledo" and any other non-empty sType. The program name
			// comes from the user's choice stored in sFilename.
			sFolder = pBalance.GetAttribute("sFolder");
			sProgram = pBalance.GetAttribute("sFilename");
			sDataFilename = pBalance.GetAttribute("sInputFilename");
		}
		// The raw attribute text is decoded only after the type has chosen which attributes to
		// read.
		sFolder = CXml.XmlToObj(typeof(string), sFolder) as String;
		sProgram = CXml.XmlToObj(typeof(string), sProgram) as String;
		sDataFilename = CXml.XmlToObj(typeof(string), sDataFilename) as String;

		// Checks run in order: the folder exists, a program is named, then the program file exists
		// in that folder. The data file is not checked here; a failed write is caught below.
		if(sFolder == null || sFolder.Equals("") || !System.IO.Directory.Exists(sFolder))
		{
			CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_FOLDERMISSING", "Tehtnica {0}: mapa programa za prenos ne obstaja."), sTitle), CDebug.Error);
			return false;
		}
		if(sProgram == null || sProgram.Equals(""))
		{
			CDebug.Show(CTranslator.Translate("PageExportBalances_52D02D53", "Program za prenos ni izbran."), CDebug.Error);
			return false;
		}
		if(!System.IO.File.Exists(System.IO.Path.Combine(sFolder, sProgram)))
		{
			CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_PROGRAMMISSING", "Tehtnica {0}: program za prenos {1} ne obstaja."), sTitle, sProgram), CDebug.Error);
			return false;
		}

		// Splits the items into runs. Example: 45 items with iItemsPerMessage 20 give runs over
		// items 0–19, 20–39 and 40–44, and each run rewrites the same data file.
		for(int iFirst = 0;iFirst < aItems.Count;iFirst += iItemsPerMessage)
		{
			System.Text.StringBuilder pLines = new System.Text.StringBuilder();
			for(int i = iFirst;i < aItems.Count && i < iFirst + iItemsPerMessage;i++)
			{
				XmlElement pItem = aItems[i];
				Object pPrice = CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue"));
				// The scale number is the first field only for the two numbered types. Appending a
				// null pNumber adds nothing, so the line then starts with an empty field. Example:
				// number 3, department 2, cipher "A1", title "Bread", price 1.5 gives
				// "3;2;A1;Bread;1.50".
				if(sType == "Bizerba" || sType == "LibelaElsi")
					pLines.Append(pNumber).Append(';');
				pLines.Append(pDepartment).Append(';');
				// The separator cannot stand in a field, so it is left out of the cipher and title.
				pLines.Append(pItem.GetAttribute("sCipher").Replace(";", " ")).Append(';');
				pLines.Append(pItem.GetAttribute("sTitle").Replace(";", " ")).Append(';');
				// A missing iValue is written as 0.00. The invariant culture gives a dot as the
				// decimal separator whatever the machine's locale.
				pLines.Append(((decimal)(pPrice == null ? 0m : pPrice)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
				pLines.Append("\r\n");
			}
			try
			{
				// WriteAllText replaces the file on each run and writes no byte-order mark. A null
				// data file name makes Path.Combine throw, which is reported here as a write
				// failure.
				System.IO.File.WriteAllText(System.IO.Path.Combine(sFolder, sDataFilename), pLines.ToString(), new System.Text.UTF8Encoding(false));
			}
			catch(Exception e)
			{
				CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_WRITEFAILED", "Tehtnica {0}: datoteke {1} ni mogoče zapisati ({2})."), sTitle, sDataFilename, e.Message), CDebug.Error);
				return false;
			}

			// The program is started directly, without the shell, and with its folder as working
			// directory. That is the folder where the data file was just written.
			System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(sFolder, sProgram));
			pInfo.WorkingDirectory = sFolder;
			pInfo.UseShellExecute = false;
			pInfo.CreateNoWindow = true;
			// The program gets its own streams, not this program's; what it prints is not used.
			pInfo.RedirectStandardInput = true;
			pInfo.RedirectStandardOutput = true;
			pInfo.RedirectStandardError = true;
			using(System.Diagnostics.Process pProcess = System.Diagnostics.Process.Start(pInfo))
			{
				// Standard input is closed at once, so the program sees end of input instead of
				// waiting. Output and error are read asynchronously into empty handlers, so the
				// pipes keep draining while WaitForExit waits.
				pProcess.StandardInput.Close();
				pProcess.OutputDataReceived += delegate { };
				pProcess.ErrorDataReceived += delegate { };
				pProcess.BeginOutputReadLine();
				pProcess.BeginErrorReadLine();
				// On timeout the program is killed and the scale is reported as failed. An exit
				// code other than 0 also fails it. The using block disposes the process in every
				// case.
				if(!pProcess.WaitForExit(iTimeout))
				{
					pProcess.Kill();
					CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_TIMEOUT", "Tehtnica {0}: program za prenos se ni pravočasno končal."), sTitle), CDebug.Error);
					return false;
				}
				if(pProcess.ExitCode != 0)
				{
					CDebug.Show(string.Format(CTranslator.Translate("PageExportBalances_TRANSFERFAILED", "Tehtnica {0}: prenos ni uspel (koda {1})."), sTitle, pProcess.ExitCode), CDebug.Error);
					return false;
				}
			}
		}
		// Reached only after every run has written its file and exited with code 0.
		return true;
	}
	
	public void Add()
	{
		try
		{
			String sTitle;

			// Sets up the shared input dialog for one line of text with caps lock off.
			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_bEnterSubmit = true;
			CWndInput.Instance.m_pType = typeof(string);
			CWndInput.Instance.m_bMultiLine = false;
			CWndInput.Instance.m_pValue = null;
			CWndInput.Instance.m_sDescription = CTranslator.Translate("PageExportBalances_51478A11", "Vnesite naziv tehtnice");
			CWndInput.Instance.m_bCapsLock = false;

			if(CWndInput.Instance.ShowDialog() != DialogResult.OK)
				return;
			sTitle = CWndInput.Instance.m_pValue as string;
			// Cancel ends silently; an empty or null title is reported and nothing is added.
			if(sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("PageExportBalances_51478A22", "Naziv ni podan."), CDebug.Error);
				return;
			}

			{
				XmlElement pRoot;

				pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
				while(pRoot != null)
				{
					if(pRoot.Name == "ExportBalance")
					{
						string pUserName;
						{
							string sUserName;
							sUserName = pRoot.GetAttribute("sTitle");
							pUserName = CXml.XmlToObj(typeof(string), sUserName) as string;
						}
						// Titles compare exactly after decoding. A duplicate title is refused,
						// because titles are the only link between a grid row and its element.
						if(pUserName == sTitle)
						{
							CDebug.Show(CTranslator.Translate("PageExportBalances_51478A54", "Tehtnica s podanim nazivom že obstaja."), CDebug.Error);
							return;
						}
					}
					pRoot = pRoot.NextSibling as XmlElement;
				}
			}

			{
				XmlElement pRoot;
				// The new element gets only sTitle. The other attributes appear when
				// OnValueChanged first runs for that row.
				pRoot = COptions.m_pOptions.CreateElement("ExportBalance");
				pRoot.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
				COptions.m_pOptions["Options"]["ExportBalances"].AppendChild(pRoot);
				COptions.SaveOptions();
				// Rebuilding the grid makes the first row current, not the new scale.
				InitializePage();
			}
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
			String sTitle;
			XmlElement pRoot, pResult;

			// Deletion needs a current row and a confirmed question.
			if(this.m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("PageExportBalances_51478AA0", "Tehtnica ni izbrana."), CDebug.Error);
				return;
			}
			if(CDebug.Question(CTranslator.Translate("PageExportBalances_51478ACC", "Ali ste prepričani, da želite izbrisati tehtnico?"), CDebug.Warning, false) == false)
				return;

			sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
			pResult = null;

			// Removes the first element whose decoded title matches the row. If none matches,
			// nothing is saved and the grid is left unchanged.
			pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
			while(pRoot != null)
			{
				if(pRoot.Name == "ExportBalance")
				{
					XmlElement pAdmin;
					string pUserName;
					{
						string sUserName;
						pAdmin = pRoot;
						sUserName = pAdmin.GetAttribute("sTitle");
						pUserName = CXml.XmlToObj(typeof(string), sUserName) as string;
					}
					if(pUserName == sTitle)
					{
						pResult = pAdmin;
						break;
					}
				}
				pRoot = pRoot.NextSibling as XmlElement;
			}

			if(pResult != null)
			{
				COptions.m_pOptions["Options"]["ExportBalances"].RemoveChild(pResult);
				COptions.SaveOptions();
				this.InitializePage();
			}
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// After the base buttons, shows the shared Add and Delete toolbar buttons. OnSubmit matches
	/// its sender against these same controls.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	#endregion

	#region EVENTS
	
	public void OnValueChanged(Object oSender, EventArgs oArgs)
	{
		try
		{
			// Reacts only to this page's editors. Other senders leave the options untouched.
			if(oSender == this.m_pEnabled ||
				oSender == this.m_pType ||
				oSender == this.m_pDepartment ||
				oSender == this.m_pBizerbaNumber ||
				oSender == this.m_pBizerbaFolder ||
				oSender == this.m_pDigiFolder ||
				oSender == this.m_pLibelaElsiNumber ||
				oSender == this.m_pLibelaElsiDibalComFolder ||
				oSender == this.m_pMettlerToledoFolder ||
				oSender == this.m_pMettlerToledoFilename)
			{
				String sTitle;
				XmlElement pRoot;
				{
					XmlElement pResult;
					// Finds the element by the current row's title. If none exists, one is
					// created, so an editor change always has an element to write.
					sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
					pResult = null;
					pRoot = COptions.m_pOptions["Options"]["ExportBalances"].FirstChild as XmlElement;
					while(pRoot != null)
					{
						if(pRoot.Name == "ExportBalance")
						{
							XmlElement pAdmin;
							string pUserName;
							pAdmin = pRoot;
							{
								string sUserName;
								sUserName = pAdmin.Attributes["sTitle"].Value;
								pUserName = CXml.XmlToObj(typeof(string), sUserName) as string;
							}
							if(pUserName == sTitle)
							{
								pResult = pAdmin;
								break;
							}
						}
						pRoot = pRoot.NextSibling as XmlElement;
					}
					if(pResult == null)
					{
						pResult = COptions.m_pOptions.CreateElement("ExportBalance");
						pResult.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
						COptions.m_pOptions["Options"]["ExportBalances"].AppendChild(pResult);
					}
					pRoot = pResult;
				}
				// A type change first clears every attribute, so the keys of the previous type
				// (for example iNumber or sDibalComFolder) do not remain. This is why
				// SelectExportBalance mutes the editors while loading.
				if(oSender == this.m_pType)
					pRoot.RemoveAllAttributes();
				{
					String sType = this.m_pType.m_pValue as String;
					// sTitle is written again because RemoveAllAttributes may just have removed
					// it.
					pRoot.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
					pRoot.SetAttribute("bEnabled", CXml.ObjToXml(this.m_pEnabled.m_pValue));
					pRoot.SetAttribute("sType", CXml.ObjToXml(sType));
					pRoot.SetAttribute("iDepartment", CXml.ObjToXml(this.m_pDepartment.m_pValue));
					// The type-specific attributes come from the editors of the current type. The
					// program and data file names are fixed per type and are written again on
					// every change.
					if(!(sType == null || sType.Equals("")))
					{
						if(sType == "Bizerba")
						{
							pRoot.SetAttribute("iNumber", CXml.ObjToXml(this.m_pBizerbaNumber.m_pValue));
							pRoot.SetAttribute("sFolder", CXml.ObjToXml(this.m_pBizerbaFolder.m_pValue));
							pRoot.SetAttribute("sExecuteFilename", CXml.ObjToXml("pisi.bat"));
							pRoot.SetAttribute("sPlstFilename", CXml.ObjToXml("plst.txt"));
						}
						else if(sType == "DigiSM25" || sType == "DigiSM80")
						{
							pRoot.SetAttribute("sFolder", CXml.ObjToXml(this.m_pDigiFolder.m_pValue));
							pRoot.SetAttribute("sExecuteFilename", CXml.ObjToXml("FIS3D.EXE"));
							pRoot.SetAttribute("sFis3DLabFilename", CXml.ObjToXml("FIS3D.LAB"));
							pRoot.SetAttribute("sFis3DRetFilename", CXml.ObjToXml("FIS3D.RET"));
						}
						else if(sType == "LibelaElsi")
						{
							pRoot.SetAttribute("iNumber", CXml.ObjToXml(this.m_pLibelaElsiNumber.m_pValue));
							pRoot.SetAttribute("sDibalComFolder", CXml.ObjToXml(this.m_pLibelaElsiDibalComFolder.m_pValue));
							pRoot.SetAttribute("sDibalComFilename", CXml.ObjToXml("Dibalcom.exe"));
							pRoot.SetAttribute("sTxFilename", CXml.ObjToXml("TX.TXT"));
							pRoot.SetAttribute("sCtrlFilename", CXml.ObjToXml("CTRL.TXT"));
							// Every change to a "LibelaElsi" scale resets iItemsPerMessage to 20
							// and iResponseTimeout to 5000 ms, the values ExportBalance uses to
							// split runs and time them.
							pRoot.SetAttribute("iItemsPerMessage", CXml.ObjToXml(20));
							pRoot.SetAttribute("iResponseTimeout", CXml.ObjToXml(5 * 1000));
						}
						else if(sType == "MettlerToledo")
						{
							pRoot.SetAttribute("sFolder", CXml.ObjToXml(this.m_pMettlerToledoFolder.m_pValue));
							pRoot.SetAttribute("sFilename", CXml.ObjToXml(this.m_pMettlerToledoFilename.m_pValue));
							pRoot.SetAttribute("sInputFilename", CXml.ObjToXml("INPUT.TXT"));
							pRoot.SetAttribute("sOutputFilename", CXml.ObjToXml("OUTPUT.TXT"));
						}
					}
				}
				// The options are saved after every change. Visibility is refreshed only for
				// m_pEnabled and m_pType, the only editors InitializeScreen depends on.
				COptions.SaveOptions();
				if(oSender == this.m_pEnabled || oSender == this.m_pType)
					this.InitializeScreen();
			}
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnSelectionChanged(Object oSender, EventArgs oArgs)
	{
		try
		{
			// A new current row in the grid reloads the editors.
			if(oSender == this.m_pDataGrid)
				SelectExportBalance();
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public override void OnSubmit(Object oSender, EventArgs oArgs)
	{
		try
		{
			// The toolbar buttons belong to CWndManager, so a submit is ignored unless this page
			// is the one selected.
			if(m_pParent == null || m_pParent.SelectedPage != this)
				return;
			if(oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
				this.Add();
			if(oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
				this.Delete();

			// The dialog shows only the one program name. The directory of the picked file is
			// stored in the folder box, and the box's ValueChanged passes it to OnValueChanged to
			// be saved.
			if(oSender == this.m_pBizerbaFolderSearch) // BIZERBA
			{
				OpenFileDialog pDialog;
				pDialog = new OpenFileDialog();
				pDialog.Title = CTranslator.Translate("PageExportBalances_51479634", "Navedite pot do datoteke sw_zap.exe");
				pDialog.DefaultExt = "exe";
				pDialog.Filter = "exe " + CTranslator.Translate("PageExportBalances_FILESSMALL", "datoteke") + " (sw_zap.exe)|sw_zap.exe";
				pDialog.Multiselect = false;
				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					this.m_pBizerbaFolder.m_pValue = new System.IO.FileInfo(pDialog.FileName).Directory;
				}
			}

			if(oSender == this.m_pDigiFolderSearch) // DIGI
			{
				OpenFileDialog pDialog;
				pDialog = new OpenFileDialog();
				pDialog.Title = CTranslator.Translate("PageExportBalances_51479DA1", "Navedite pot do datoteke FIS3D.EXE");
				pDialog.DefaultExt = "exe";
				pDialog.Filter = "exe " + CTranslator.Translate("PageExportBalances_FILESSMALL", "datoteke") + " (FIS3D.EXE)|FIS3D.EXE";
				pDialog.Multiselect = false;
				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					this.m_pDigiFolder.m_pValue = new System.IO.FileInfo(pDialog.FileName).Directory;
				}
			}

			if(oSender == this.m_pLibelaElsiDibalComFolderSearch) // LIBELA ELSI
			{
				OpenFileDialog pDialog;
				pDialog = new OpenFileDialog();
				pDialog.Title = CTranslator.Translate("PageExportBalances_5147873D", "Navedite pot do datoteke DibalCom.exe");
				pDialog.DefaultExt = "exe";
				pDialog.Filter = "exe " + CTranslator.Translate("PageExportBalances_FILESSMALL", "datoteke") + " (DibalCom.exe)|DibalCom.exe";
				pDialog.Multiselect = false;
				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					this.m_pLibelaElsiDibalComFolder.m_pValue = new System.IO.FileInfo(pDialog.FileName).Directory;
				}
			}

			// The filter uses the chosen program's name, so a program must be chosen first.
			// Example: "TRETHNET.EXE" gives the filter "exe datoteke (TRETHNET.EXE)|TRETHNET.EXE".
			if(oSender == this.m_pMettlerToledoFolderSearch) // METTLER TOLEDO
			{
				string pFilename;
				pFilename = this.m_pMettlerToledoFilename.m_pValue as string;
				if(pFilename == null || pFilename.Equals(""))
				{
					CDebug.Show(CTranslator.Translate("PageExportBalances_52D02D53", "Program za prenos ni izbran."), CDebug.Error);
					return;
				}

				OpenFileDialog pDialog;
				pDialog = new OpenFileDialog();
				pDialog.Title = string.Format(CTranslator.Translate("PageExportBalances_52D02D5B", "Navedite pot do datoteke {0}."), pFilename);
				pDialog.DefaultExt = "exe";
				pDialog.Filter = "exe " + CTranslator.Translate("PageExportBalances_FILESSMALL", "datoteke") + " (" + pFilename + ")|" + pFilename + "";
				pDialog.Multiselect = false;
				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					this.m_pMettlerToledoFolder.m_pValue = new System.IO.FileInfo(pDialog.FileName).Directory;
				}
			}

			// The base handler runs after this page's own checks, for every sender.
			base.OnSubmit(oSender, oArgs);
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnKeyDown(Object oSender, KeyEventArgs oArgs)
	{
		try
		{
			// Keys already handled elsewhere, or arriving while another page is selected, are
			// ignored.
			if (oArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;
			switch(oArgs.KeyCode)
			{
				// F1 adds a scale and F12 exports. Both mark the key handled, and all other keys
				// pass through untouched.
				case Keys.F1:
				{
					this.Add();
					oArgs.Handled = true;
				}
				break;
				case Keys.F12:
				{
					this.Export();
					oArgs.Handled = true;
				}
				break;
			}
		}
		catch(Exception e)
		{
			String s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		// A disposing call runs Cleanup, and the finally block still calls base.Dispose(true) if
		// Cleanup throws.
		if(bDisposing)
		{
			try
			{
				this.Cleanup();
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

	#endregion
}
