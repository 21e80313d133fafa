/*
 * Shows a page for editing stored translations. The user picks a source language and a target
 * language from lists the server returns, plus one category of keys; Refresh then loads rows that
 * pair each key's source text with its target text. Committing an edit in a target cell sends the
 * new value to the server on its own thread, and a shared mutex makes those sends run one at a
 * time. The page is a singleton reached through Instance. Changing a language or category, or
 * removing the page, first commits any pending edit and then clears the grid, so no rows stay
 * visible for choices they were not loaded with.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

internal partial class CPageTranslations : CPage
{
    // instance of singleton class
    public static CPageTranslations m_pInstance;

    // components
    public CPanel m_pLayout;
    /// <summary>
    /// Grid with four columns in this order: hidden key, hidden cipher, read-only source text and
    /// editable target text; InitializeDataGrid builds its cells in the same order.
    /// </summary>
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Each language combo box holds a first item with a null value, then one item per language,
    /// whose value is the code the server sent; only the codes travel in requests.
    /// </summary>
    public CComboBox m_pSourceLanguage;
	public CComboBox m_pTargetLanguage;
	public CButton m_pRefresh;
	public FlowLayoutPanel m_pFiltersPanel;
    /// <summary>
    /// The radio buttons in the order their categories were declared; InitializeDataGrid takes the
    /// first checked one from this list.
    /// </summary>
    public ArrayList m_aFilters;
    /// <summary>
    /// Holds each thread that Translate starts, in start order.
    /// </summary>
    public ArrayList m_aThreads;
    /// <summary>
    /// Unnamed mutex shared by all TranslateInterface threads so that only one SetTranslation send
    /// is in flight at a time.
    /// </summary>
    public Mutex m_pMutex;

    // constructor
    public CPageTranslations()
    {
        // When an instance already exists, the constructor returns at once and leaves the new
        // object with no controls or handlers, so the page should be reached through Instance
        // rather than built with new.
        try
        {
            // pattern
            if (m_pInstance != null)
                return;
            m_pInstance = this;

            // properties
            this.BackColor = Color.White;
            // The page title and every label go through CTranslator with a key and a fallback
            // text, so the UI follows the application language.
            Text = CTranslator.Translate("PageTranslations_50F6AD01", "Prevodi");
			// Created before any handler can fire, because Translate and TranslateInterface use
			// these two fields.
			m_aThreads = new ArrayList();
			m_pMutex = new Mutex();

			// events CWndManager
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            // events page
            PageRemoved += new EventHandler(OnPageRemoved);

            // controls
            m_pLayout = new CPanel();
            // Two columns: a 240px left column stacks the source and target language rows (22px
            // each, with a 140px cell for each combo box) above a filters cell that takes the
            // remaining height; the data grid fills the rest of the width. The id attributes are
            // the names later used to index m_pLayout.
            m_pLayout.Initialize("<table>" +
									"<tr height=\"*\">" +
										"<td width=\"240px\">" +
											"<table>" +
												"<tr height=\"*\">" +
													"<td width=\"*\">" +
														"<table>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTranslations_50F6B3B8", "Izvorni jezik")) + "</td>" +
																"<td width=\"140px\" id=\"pSourceLanguage\"></td>" +
															"</tr>" +
															"<tr height=\"22px\">" +
																"<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTranslations_50F6B3D0", "Ciljni jezik")) + "</td>" +
																"<td width=\"140px\" id=\"pTargetLanguage\"></td>" +
															"</tr>" +
															"<tr height=\"*\">" +
																"<td width=\"*\" id=\"pFilters\"></td>" +
															"</tr>" +
														"</table>" +
													"</td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
										"<td width=\"*\" id=\"pDataGrid\"></td>" +
									"</tr>" +
								"</table>");
			// The layout is added before the languages are requested, so the page keeps its frame
			// even if building the lists fails partway and the catch below reports it.
			Controls.Add(m_pLayout);

			// get languages
			CCommunicationDocument pIn;
            CCommunicationDocument pOut = null;
			pIn = new CCommunicationDocument();
            pIn["Packet"].AppendChild(pIn.CreateElement("GetLanguages"));
            // Synchronous request; the constructor waits for the language list before it builds
            // either combo box.
            pOut = CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // create languages controls
            m_pSourceLanguage = new CComboBox();
            // Placeholder item with a null value; while it is selected, InitializeDataGrid refuses
            // to load and shows a warning.
            m_pSourceLanguage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageTranslations_50F6B41B", "Izberite jezik")));
            // Only child elements named Language are used; any other elements in the reply are
            // skipped.
            for (XmlElement pNode = pOut["Packet"].FirstChild as XmlElement; pNode != null; pNode = pNode.NextSibling as XmlElement)
                if (pNode.Name == "Language")
                {
                    XmlElement pLanguageNode = pNode;
                    string sLanguage = CXml.XmlToObj(typeof(System.String), pLanguageNode.Attributes["sLanguage"].Value) as string;
                    string sTitleInApplicationLanguage = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
                    string sTitleInLanguage = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
                    string sTitleInEnglish = CManager.GetLanguageTitle(sLanguage, "EN", false);
                    // The shown title falls back in this order: title in the application language,
                    // then the English title, then the bare code. For example, with application
                    // language EN, code DE, an English title "German" and a native title
                    // "Deutsch", the item reads "German (Deutsch)"; when the code equals the
                    // application language, the native title is not appended.
                    string sTitle = sLanguage;
                    if (sTitleInApplicationLanguage != null && !sTitleInApplicationLanguage.Equals(""))
                        sTitle = sTitleInApplicationLanguage;
                    else if (sTitleInEnglish != null && !sTitleInEnglish.Equals(""))
                        sTitle = sTitleInEnglish;
                    if (sTitleInLanguage != null && !sTitleInLanguage.Equals("") && sLanguage != CManager.ApplicationLanguage)
                        sTitle += " (" + sTitleInLanguage + ")";
                    m_pSourceLanguage.Items.Add(new CComboBoxItem(sLanguage, sTitle));
                }
            // Starts on the placeholder, so nothing is loaded until a real language is picked.
            m_pSourceLanguage.SelectedIndex = 0;
            m_pLayout["pSourceLanguage"].Controls.Add(m_pSourceLanguage);
            // A change of source language only clears the grid; new rows come only from Refresh.
            m_pSourceLanguage.ValueChanged += new EventHandler(OnValueChanged);

			// Same list and the same title rules as the source box, read again from the same
			// reply.
			m_pTargetLanguage = new CComboBox();
			m_pTargetLanguage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageTranslations_50F6B41B", "Izberite jezik")));
			for (XmlElement pNode = pOut["Packet"].FirstChild as XmlElement; pNode != null; pNode = pNode.NextSibling as XmlElement)
				if (pNode.Name == "Language")
				{
					XmlElement pLanguageNode = pNode;
					string sLanguage = CXml.XmlToObj(typeof(System.String), pLanguageNode.Attributes["sLanguage"].Value) as string;
					string sTitleInApplicationLanguage = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
					string sTitleInLanguage = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
					string sTitleInEnglish = CManager.GetLanguageTitle(sLanguage, "EN", false);
					string sTitle = sLanguage;
					if (sTitleInApplicationLanguage != null && !sTitleInApplicationLanguage.Equals(""))
						sTitle = sTitleInApplicationLanguage;
					else if (sTitleInEnglish != null && !sTitleInEnglish.Equals(""))
						sTitle = sTitleInEnglish;
					if (sTitleInLanguage != null && !sTitleInLanguage.Equals("") && sLanguage != CManager.ApplicationLanguage)
						sTitle += " (" + sTitleInLanguage + ")";
					m_pTargetLanguage.Items.Add(new CComboBoxItem(sLanguage, sTitle));
				}
			m_pTargetLanguage.SelectedIndex = 0;
			m_pLayout["pTargetLanguage"].Controls.Add(m_pTargetLanguage);
			m_pTargetLanguage.ValueChanged += new EventHandler(OnValueChanged);

			// create filters control
			m_pFiltersPanel = new FlowLayoutPanel();
			m_pFiltersPanel.Dock = DockStyle.Fill;
            m_pLayout["pFilters"].Controls.Add(m_pFiltersPanel);

			// Each entry is an array: display text, key prefix ending in a dot, and a flag. The
			// prefix selects which keys the server returns; the flag is stored with the button but
			// not read by the code shown here.
			ArrayList aTables = new ArrayList();
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C4CA", "Artikli") + " - " + CTranslator.Translate("PageTranslations_50F6C4DA", "Nazivi"), "TItems.sTitle.", true });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C4CA", "Artikli") + " - " + CTranslator.Translate("PageTranslations_50F6C578", "Nazivi na Touch tipkah"), "TItems.sTouchTitle.", true });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C4CA", "Artikli") + " - " + CTranslator.Translate("PageTranslations_50F6C56A", "Deklaracije"), "TItems.sDeclaration.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C4CA", "Artikli") + " - " + CTranslator.Translate("PageTranslations_50F82953", "Interni nazivi"), "TItems.sInternalTitle.", false });
            aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C4CA", "Artikli") + " - " + CTranslator.Translate("PageTranslations_50F8275C", "Dopisi na računu"), "TItems.sReceiptQuote.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C58A", "Enote"), "TUnits.sTitle.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F7DE98", "Plačila"), "TPayments.sTitle.", true });
            aTables.Add(new object[] { CTranslator.Translate("PageTranslations_549833F6", "Podjetja"), "TCompanies.sQuote.", false });
            aTables.Add(new object[] { CTranslator.Translate("PageTranslations_556D9D48", "Poslovalnice"), "TOffices.sQuote.", false });
            aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C587", "Skupine"), "TGroups.sTitle.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C588", "Skupine") + " - " + CTranslator.Translate("PageTranslations_50F6C5A6", "Lastnosti"), "TGroupsProperties.sTitle.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C588", "Skupine") + " - " + CTranslator.Translate("PageTranslations_50F6C5B2", "Vrednosti"), "TGroupsPropertiesValues.sTitle.", false });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F8297C", "Statistike"), "TBuyerStats.sTitle.", true });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F8297C", "Statistike") + " - " + CTranslator.Translate("PageTranslations_50F6C5B2", "Vrednosti"), "TBuyerStatsValues.sTitle.", true });
			aTables.Add(new object[] { CTranslator.Translate("PageTranslations_50F6C58B", "Touch tipkovnice"), "TTouchKeyboards.sTitle.", true });
			// One radio button per entry, none checked at start, so the user must pick a category
			// before Refresh can load anything.
			m_aFilters = new ArrayList();
			for (int i = 0; i < aTables.Count; i++)
            {
				object[] pData = aTables[i] as object[];
                string sFilter = pData[0] as string;
                CRadioButton pRadioButton = new CRadioButton();
				pRadioButton.Dock = DockStyle.None;
				pRadioButton.AutoSize = true;
				pRadioButton.Text = sFilter;
                // The entry array rides on the button, and InitializeDataGrid reads the key prefix
                // from it at index 1.
                pRadioButton.m_pData = pData;
				// A flow break after every button stacks the categories in a single vertical list
				// inside the filters cell.
				m_pFiltersPanel.SetFlowBreak(pRadioButton, true);
				m_pFiltersPanel.Controls.Add(pRadioButton);
                // Switching category clears rows loaded for the previous category.
                pRadioButton.CheckedChanged += new EventHandler(OnCheckedChanged);
                m_aFilters.Add(pRadioButton);
            }

            // Refresh sits in the same flow panel, below the last category, and is the only
            // control shown here that starts a load.
            m_pRefresh = new CButton();
            m_pRefresh.Text = CTranslator.Translate("PageTranslations_50F6C0B9", "Osveži");
            m_pRefresh.Dock = DockStyle.None;
            m_pRefresh.Size = new Size(80, 24);
            // Submit is routed through OnSubmit, which calls InitializeDataGrid only when the
            // sender is this button.
            m_pRefresh.Submit += new EventHandler(OnSubmit);
            m_pFiltersPanel.SetFlowBreak(m_pRefresh, true);
            m_pFiltersPanel.Controls.Add(m_pRefresh);

            // create datagrid
            m_pDataGrid = new CDataGridView();
            // No new-row placeholder and no row deletion: rows exist only as the server returns
            // them.
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = true;
            // The grid is editable, but only the target column leaves ReadOnly false; the other
            // columns lock themselves.
            m_pDataGrid.ReadOnly = false;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Every committed change of a target cell leads to one SetTranslation request through
            // this handler.
            m_pDataGrid.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
            m_pDataGrid.m_bArrowDefaultMoves = true;
            m_pDataGrid.CellClick += new DataGridViewCellEventHandler(OnCellClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // hidden
            CDataGridViewTextBoxColumn pColumnKey = new CDataGridViewTextBoxColumn("sKey", "sKey", typeof(System.String), null);
            // The key is kept but hidden, because OnCellValueChanged needs it to address the write
            // on the server.
            pColumnKey.Visible = false;
            m_pDataGrid.Columns.Add(pColumnKey);

            // read only
            CDataGridViewTextBoxColumn pColumnCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PageTranslations_50F6DF50", "Šifra"), typeof(System.String), null);
			// Hidden, yet still marked and sortable; it receives the sCipher attribute of each
			// Translation element.
			pColumnCipher.Visible = false;
			pColumnCipher.m_bMarked = true;
            pColumnCipher.ReadOnly = true;
            pColumnCipher.m_bSortable = true;
            pColumnCipher.Width = 80;
            m_pDataGrid.Columns.Add(pColumnCipher);

			// Shown for reference only; edits to the source language are not possible on this
			// page.
			CDataGridViewTextBoxColumn pColumnSourceValue = new CDataGridViewTextBoxColumn("sSourceValue", CTranslator.Translate("PageTranslations_50F6C1FA", "Izvorni prevod"), typeof(System.String), null);
            pColumnSourceValue.Width = 340;
            pColumnSourceValue.ReadOnly = true;
            pColumnSourceValue.m_bMultiLine = true;
            pColumnSourceValue.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumnSourceValue);

			// The single editable column; its name "sTargetValue" is matched by
			// OnCellValueChanged, so the two must change together.
			CDataGridViewTextBoxColumn pColumnTargetValue = new CDataGridViewTextBoxColumn("sTargetValue", CTranslator.Translate("PageTranslations_50F6C1FF", "Ciljni prevod"), typeof(System.String), null);
			pColumnTargetValue.Width = 340;
			pColumnTargetValue.ReadOnly = false;
			pColumnTargetValue.m_bMultiLine = true;
			pColumnTargetValue.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumnTargetValue);

			// create shortcuts container
			CPanel pShortcutsPanel;
            // A gray panel holding an empty flow panel is handed to the base page as its shortcuts
            // container.
            pShortcutsPanel = new CPanel();
            pShortcutsPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
            m_pShortcutsContainer = pShortcutsPanel;
            FlowLayoutPanel pShortcutsFlow = new FlowLayoutPanel();
			pShortcutsFlow.Dock = DockStyle.Fill;
			pShortcutsPanel["pShortcuts"].Controls.Add(pShortcutsFlow);
		}
		catch (Exception pException)
		{
			// Each catch in this class builds the same report (message, throw-site stack and
			// current stack), logs it, writes it, mails it and shows it as an error. The
			// constructor therefore returns normally even when it fails, leaving a partly built
			// page in m_pInstance.
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

    /// <summary>
    /// Called from Dispose before the base dispose; its body holds no steps, only the shared catch.
    /// </summary>
    private void Destruct()
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    
    // singleton
    public static CPageTranslations Instance
    {
        // Lazy creation on first use. The constructor stores itself in m_pInstance, so this
        // assignment stores the same object. If construction throws inside the constructor, the
        // catch there swallows it and the partly built page is still returned here.
        get
        {
            try
            {
                // pattern
                if (m_pInstance == null)
                    m_pInstance = new CPageTranslations();
            }
            catch (Exception pException)
            {
                string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Leaves the page with an empty grid; rows come back only through Refresh.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // EndEdit commits a cell being edited, which can send its value before the rows go;
            // when it fails, the rows are kept so the edit is not lost.
            if (!m_pDataGrid.EndEdit())
                return;
            m_pDataGrid.Rows.Clear();
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Adds no buttons of its own beyond those of the base page.
    /// </summary>
    public override void InitializeButtons()
    {
        try
        {
            // parent
            base.InitializeButtons();
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Loads the chosen table/field: one row per registry entry with its value in the source
    /// language and in the target language, asked from the server by the key prefix of the checked
    /// category ("TItems.sTitle." + "*", as GetArchive searches keys).
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
            // A pending target edit is committed (and sent by OnCellValueChanged) before the rows
            // are replaced; a rejected edit leaves the grid as it is.
            if (!m_pDataGrid.EndEdit())
                return;
            m_pDataGrid.Rows.Clear();

            // objects
            string sSourceLanguage = m_pSourceLanguage.m_pValue as string;
            string sTargetLanguage = m_pTargetLanguage.m_pValue as string;
            object[] pData = null;
            // Radio buttons normally have at most one checked, but the loop still stops at the
            // first checked one in list order.
            for (int i = 0; i < m_aFilters.Count; i++)
            {
                CRadioButton pRadioButton = m_aFilters[i] as CRadioButton;
                if (pRadioButton.Checked)
                {
                    pData = pRadioButton.m_pData as object[];
                    break;
                }
            }

            // validation
            if (sSourceLanguage == null || sSourceLanguage.Equals("") || sTargetLanguage == null || sTargetLanguage.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("PageTranslations_LANGUAGES", "Izberite izvorni in ciljni jezik."), CDebug.Warning);
                return;
            }
            // Reached when no category has been checked since the page was built.
            if (pData == null)
            {
                CDebug.Show(CTranslator.Translate("PageTranslations_TABLE", "Izberite, kaj želite prevajati."), CDebug.Warning);
                return;
            }

            // get translations
            CCommunicationDocument pIn = new CCommunicationDocument();
            CCommunicationDocument pOut = null;
            pIn["Packet"].AppendChild(pIn.CreateElement("GetTranslations"));
            pIn["Packet"]["GetTranslations"].SetAttribute("sSourceLanguage", CXml.ObjToXml(sSourceLanguage));
            pIn["Packet"]["GetTranslations"].SetAttribute("sTargetLanguage", CXml.ObjToXml(sTargetLanguage));
            XmlElement pKeySearch = pIn.CreateElement("KeySearch");
            // The prefix plus "*" forms the search, for example "TItems.sTitle." gives
            // "TItems.sTitle.*".
            pKeySearch.SetAttribute("sKeySearch", CXml.ObjToXml((pData[1] as string) + "*"));
            pIn["Packet"]["GetTranslations"].AppendChild(pKeySearch);
            pOut = CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a failed request, and the grid stays empty.
            if (pOut == null)
                return;

            // Rows are built first and added at once; filling cells before the rows join the grid
            // raises no CellValueChanged, so loading sends nothing back.
            ArrayList aRows = new ArrayList();
            for (XmlElement pNode = pOut["Packet"].FirstChild as XmlElement; pNode != null; pNode = pNode.NextSibling as XmlElement)
                if (pNode.Name == "Translation")
                {
                    DataGridViewRow pRow = new DataGridViewRow();
                    // The argument order must match the column order set in the constructor: key,
                    // cipher, source, target. A missing attribute comes back from GetAttribute as
                    // an empty string, not null.
                    pRow.CreateCells(m_pDataGrid,
                        CXml.XmlToObj(typeof(System.String), pNode.GetAttribute("sKey")) as string,
                        CXml.XmlToObj(typeof(System.String), pNode.GetAttribute("sCipher")) as string,
                        CXml.XmlToObj(typeof(System.String), pNode.GetAttribute("sSourceValue")) as string,
                        CXml.XmlToObj(typeof(System.String), pNode.GetAttribute("sTargetValue")) as string);
                    aRows.Add(pRow);
                }
            // A single AddRange inserts all rows at once; an empty reply leaves the grid empty
            // without any message.
            m_pDataGrid.Rows.AddRange(aRows.ToArray(typeof(DataGridViewRow)) as DataGridViewRow[]);
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	/// <summary>
	/// Thread body of Translate: stores the value of one key in one language on the server. The
	/// argument is the array key, language, value. A refused write is shown by Send, on the
	/// window's thread.
	/// </summary>
	public void TranslateInterface(object pArguments)
	{
		// Tracks whether WaitOne returned, so finally releases only a mutex this thread owns;
		// releasing one it does not own would throw.
		bool bLocked = false;
		try
		{
			// objects
			object[] aArguments = pArguments as object[];
			string sKey = aArguments[0] as string;
			string sLanguage = aArguments[1] as string;
			string sValue = aArguments[2] as string;

			// The sends of the threads go out one at a time, in the order they get the mutex.
			m_pMutex.WaitOne();
			bLocked = true;

			// set translation
			CCommunicationDocument pIn = new CCommunicationDocument();
			pIn["Packet"].AppendChild(pIn.CreateElement("SetTranslation"));
			pIn["Packet"]["SetTranslation"].SetAttribute("sKey", CXml.ObjToXml(sKey));
			pIn["Packet"]["SetTranslation"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
			pIn["Packet"]["SetTranslation"].SetAttribute("sValue", CXml.ObjToXml(sValue));
			CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
		finally
		{
			// Runs after a failed send too, so one failing write does not block the threads queued
			// behind it.
			if (bLocked)
				m_pMutex.ReleaseMutex();
		}
	}

	/// <summary>
	/// Returns at once so the grid stays responsive while the request runs; each call starts a new
	/// thread, so several quick edits make several threads that wait on m_pMutex.
	/// </summary>
	public void Translate(string sKey, string sLanguage, string sValue)
	{
		try
		{
			// The three values are packed into one object array because ParameterizedThreadStart
			// takes a single argument; TranslateInterface unpacks them in this order.
			Thread pThread = new Thread(new ParameterizedThreadStart(TranslateInterface));
			pThread.Start(new object[] { sKey, sLanguage, sValue });
			// The thread is recorded only after it has started, so a failed Start adds nothing to
			// the list.
			m_aThreads.Add(pThread);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	// events CWndManager
	public void OnKeyDown(object pSender, KeyEventArgs pArguments)
	{
		// CWndManager raises KeyDown for the whole window; the guard drops keys already handled
		// and keys pressed while another page is selected. No key action follows the guard.
		try
		{
			// tracking
			if (pArguments.Handled || m_pParent == null || m_pParent.SelectedPage != this)
				return;
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	// events
	public override void OnSubmit(object pSender, EventArgs pArguments)
	{
		// The same guard as OnKeyDown, so a submit aimed at another page does nothing here.
		try
		{
			// tracking
			if (m_pParent == null || m_pParent.SelectedPage != this)
				return;

            // refresh
			if (pSender == m_pRefresh)
			{
				// Loads only for the Refresh button; base.OnSubmit then runs for every sender that
				// passes the guard, including Refresh.
				InitializeDataGrid();
			}

			// parent
			base.OnSubmit(pSender, pArguments);
        }
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnDoubleClick(object pSender, EventArgs pArguments)
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Both combo boxes share this handler, and pSender tells them apart.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pArguments)
	{
		try
		{
			// source
			if (pSender == m_pSourceLanguage)
			{
				// Commits a pending edit first, then drops rows loaded for the old language. A
				// rejected commit keeps the rows and the edit, even though the combo box already
				// shows the new value.
				if (!m_pDataGrid.EndEdit())
					return;
				m_pDataGrid.Rows.Clear();
			}
			if (pSender == m_pTargetLanguage)
			{
				if (!m_pDataGrid.EndEdit())
					return;
				m_pDataGrid.Rows.Clear();
			}
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Any category button clears the grid; a button not in m_aFilters does nothing.
	/// </summary>
	public void OnCheckedChanged(object pSender, EventArgs pArguments)
	{
		try
		{
			// tables
			for (int i = 0; i < m_aFilters.Count; i++)
            {
                CRadioButton pRadioButton = m_aFilters[i] as CRadioButton;
                if (pSender == pRadioButton)
                {
                    // Commit before clearing, so a pending edit is sent rather than dropped with
                    // its row.
                    if (!m_pDataGrid.EndEdit())
                        return;
                    m_pDataGrid.Rows.Clear();
                    break;
                }
            }
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// Rows added through AddRange raise no CellValueChanged, so only edits made by the user reach
	/// the send below.
	/// </summary>
	public void OnCellValueChanged(object pSender, DataGridViewCellEventArgs pArguments)
	{
		try
		{
			// validation
			if (pArguments.RowIndex < 0)
				return;

			// objects
			DataGridViewRow pRow = m_pDataGrid.Rows[pArguments.RowIndex];
			// Changes to any column other than the target text are ignored.
			DataGridViewColumn pColumn = m_pDataGrid.Columns[pArguments.ColumnIndex];

			// translate
			if (pColumn.Name != "sTargetValue")
				return;

			// objects
			string sKey = pRow.Cells["sKey"].Value as string;
			// Rows without a key cannot be addressed on the server, so their edits are not sent.
			if (sKey == null || sKey.Equals(""))
                return;

            // objects
            string sLanguage = m_pTargetLanguage.m_pValue as string;
            // The language is read from the target combo box when the edit is committed, not from
            // the state when the rows were loaded.
            if (sLanguage == null || sLanguage.Equals(""))
                return;

            // objects
            string sValue = pRow.Cells["sTargetValue"].Value as string;

            // translate
            Translate(sKey, sLanguage, sValue);
        }
		catch (Exception pException)
		{
			// A failure here only reports the error; the cell keeps the new value even though
			// nothing was sent.
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	// events CPage
	public void OnPageRemoved(object pSender, EventArgs pArguments)
    {
        // Commits and sends a pending edit, then empties the grid when the page leaves its parent.
        try
        {
            if (!m_pDataGrid.EndEdit())
                return;
            m_pDataGrid.Rows.Clear();
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

	public void OnCellClick(object pSender, DataGridViewCellEventArgs pArguments)
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// When disposing, Destruct runs first, and the finally makes sure base.Dispose(true) runs even
	/// if Destruct throws.
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                Destruct();
            }
            finally { base.Dispose(true); }
        }
        else base.Dispose(false);
    }
}
