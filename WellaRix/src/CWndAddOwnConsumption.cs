internal partial class CWndAddOwnConsumption : CWindow 
{
	/// <summary>
	/// The one shared window. The constructor stores the first object built here, and Instance
	/// builds a new one only while this is still null.
	/// </summary>
	public static CWndAddOwnConsumption m_pInstance;

	/// <summary>
	/// m_iComputer and m_iSequence together form the key of the stored document, held as boxed ints
	/// so that null can mean "no key". OnLoad reads a document only when both are set.
	/// UpdateDocument sends AddDocument when either is null, and after a successful save it fills
	/// both from the response.
	/// </summary>
	public System.ValueType m_iComputer;
	public System.ValueType m_iSequence;
	/// <summary>
	/// A panel built from table markup. Cells with an id are addressed through its indexer, as in
	/// m_pLayout["pCompany"], and each receives one control or label text.
	/// </summary>
	public CPanel m_pLayout;
	/// <summary>
	/// The line number of the grid row taken back for correction with F2. It is null while a new
	/// item is being entered, and then FinishItem appends a row instead of overwriting one.
	/// </summary>
	public System.ValueType m_iDocumentItem;
	/// <summary>
	/// The key of the item in the item fields. While it is null, InitializeScreen disables the
	/// amount box and FinishItem refuses the item. Any typed change in the search box sets it back
	/// to null.
	/// </summary>
	public System.ValueType m_iItem;
	/// <summary>
	/// The company, office and storage boxes form a cascade: each change refills the boxes below it
	/// through OnValueChanged.
	/// </summary>
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	/// <summary>
	/// Takes the text that Return passes to the item selector. Its Tag holds the item element last
	/// read by InitializeItem, and FinishItem needs that element.
	/// </summary>
	public CTextBox m_pItemSearch;
	/// <summary>
	/// The quantity, formatted N4. It has no ValueChanged handler and is checked only when F3 is
	/// pressed.
	/// </summary>
	public CTextBox m_pAmount;
	/// <summary>
	/// The retail price, shown N2 and disabled so it cannot be typed. Only InitializeItem and
	/// ClearItem set it.
	/// </summary>
	public CTextBox m_pValue;
	public CTextBox m_pNotice;
	public CDateTimePicker m_pCreated;
	public CDataGridView m_pDataGrid;

	public CWndAddOwnConsumption()
	{
		// The finally block disposes the base form only while this is still false. The early
		// return, the end of setup and the catch block all set it to true.
		bool bInitializeScreen = false;
		try
		{
			// When an instance already exists, the constructor returns before building any
			// controls, and m_pInstance keeps pointing to the first object.
			if(m_pInstance != null)
			{
				bInitializeScreen = true;
				return;
			}
			m_pInstance = this;

			// The form is 770 by 590.
			this.Size = new System.Drawing.Size(770, 590);
			// Every visible text goes through CTranslator.Translate, with a key made of the window
			// name and a suffix together with the Slovenian text.
			this.Text = CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF1E02", "Lastna poraba");
			// Load resets the form or reads a stored document, Shown puts the focus on the first
			// empty header field, and KeyDown dispatches the shortcut keys.
			this.Load += new System.EventHandler(OnLoad);
			this.Shown += new System.EventHandler(OnShown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
			// Both key parts start as null, so a stored document is read only when they are set
			// after construction and before Load runs.
			m_iComputer = null;
			m_iSequence = null;
			m_pLayout = new CPanel();
			// The top row holds two boxes: company, office and storage, and beside them the date
			// and notes. Below them is the item line (search, cipher, unit, VAT, stock, price,
			// quantity), then the grid, then a grey status row. Translated labels pass through
			// CXml.Escape because they are placed inside the markup.
			m_pLayout.Initialize("" +
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"95px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "COMPANY", "Podjetje")) + "</td>" +
												"<td id=\"pCompany\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
												"<td id=\"pOffice\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "STORAGE", "Skladišče")) + "</td>" +
												"<td id=\"pStorage\" style=\"width: 200px\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "DATE", "Datum")) + "</td>" +
												"<td id=\"pCreated\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BD0CFB0", "Opombe")) + "</td>" +
												"<td width=\"200px\" id=\"pNotice\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"90px\">" +
									"<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
										"<table cellspacing=\"3px\">" +
											"<tr height=\"*\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"55px\" style=\"padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEM", "Artikel")) + "</td>" +
															"<td width=\"180px\" id=\"pItem[Search]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "CIPHER", "Šifra")) + "</td>" +
															"<td width=\"90px\" id=\"pItem[Cipher]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "UNIT", "Enota")) + "</td>" +
															"<td width=\"50px\" id=\"pItem[Unit]\"></td>" +
															"<td width=\"90px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BD0CFC8", "Izstop. DDV")) + "</td>" +
															"<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BD0CFCD", "Zaloga")) + "</td>" +
															"<td width=\"70px\" id=\"pItem[Stock]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"50px\">" + 
												"<td width=\"*\">" + 
													"<table cellspacing=\"1px\">" + 
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BD0CFD2", "MP cena")) + "</td>" + 
															"<td width=\"85px\" id=\"pValue\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BD0CFD6", "Količina")) + "</td>" +
															"<td width=\"85px\" id=\"pAmount\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"*\">" +
									"<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");
			this.Controls.Add(m_pLayout);

			// Splits the status row into a wide left cell and a 200px right cell.
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("" +
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			// The left cell holds the item keys F2 to F4, flowing from the left.
			System.Windows.Forms.FlowLayoutPanel pShortcutsLeft = new System.Windows.Forms.FlowLayoutPanel();
			pShortcutsLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			// The right cell flows right to left, so the F12 button sits at the right edge.
			System.Windows.Forms.FlowLayoutPanel pShortcutsRight = new System.Windows.Forms.FlowLayoutPanel();
			pShortcutsRight.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcutsRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// Each button is labelled with one of the keys that OnKeyDown handles.
			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F2, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF2146", "popravi art."));
			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F3, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF2149", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F4, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF214C", "briši art."));
			CButton pShortcutsRightF12 = AddShortcutButton(pShortcutsRight, System.Windows.Forms.Keys.F12, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF214E", "zapri por."));
			pShortcutsRightF12.m_bSelectable = true;

			// All three header boxes report changes to OnValueChanged, which refills the dependent
			// boxes and updates which fields are enabled.
			m_pCompany = new CComboBox(); 
			m_pLayout["pCompany"].Controls.Add(m_pCompany); 
			m_pCompany.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pOffice = new CComboBox(); 
			m_pLayout["pOffice"].Controls.Add(m_pOffice); 
			m_pOffice.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pStorage = new CComboBox(); 
			m_pLayout["pStorage"].Controls.Add(m_pStorage); 
			m_pStorage.ValueChanged += new System.EventHandler(this.OnValueChanged);
			// Select-all means that focusing the box selects its text, so a new search can simply
			// be typed over it.
			m_pItemSearch = new CTextBox(typeof(string)); 
			m_pItemSearch.m_bSelectAll = true;
			m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch); 
			m_pItemSearch.ValueChanged += new System.EventHandler(this.OnValueChanged);
			// Quantities keep four decimals, matching the N4 format of the grid's quantity column.
			m_pAmount = new CTextBox(typeof(decimal)); 
			m_pAmount.m_sFormat = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount); 
			// The price box shows two decimals, while the grid's price column shows four.
			m_pValue = new CTextBox(typeof(decimal)); 
			m_pValue.Enabled = false;
			m_pValue.m_sFormat = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);
			// The date defaults to now here, and OnLoad sets it to now again on every load.
			m_pCreated = new CDateTimePicker(); 
			m_pCreated.Value = System.DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);
			// The notes box is multiline and 60px high. Its ValueChanged is wired, but
			// OnValueChanged has no branch for it.
			m_pNotice = new CTextBox(typeof(string)); 
			m_pNotice.Height = 60;
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);
			m_pNotice.ValueChanged += new System.EventHandler(this.OnValueChanged);
			// The grid is read-only, and users can neither add nor delete rows in it. Rows change
			// only through OnLoad, FinishItem and DeleteItem, and a double click runs UpdateItem.
			m_pDataGrid = new CDataGridView(); 
			m_pDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// The four hidden key columns come first. OnLoad fills rows by position in exactly
			// this column order: iItem, iComputer, iSequence, iDocumentItem, sCipher, sTitle,
			// iValue, iAmount, iTotal. Reordering the columns would misplace values.
			CDataGridViewTextBoxColumn pDataGridItem = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
			pDataGridItem.Visible = false;
			m_pDataGrid.Columns.Add(pDataGridItem);
			CDataGridViewTextBoxColumn pDataGridComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			pDataGridComputer.Visible = false;
			m_pDataGrid.Columns.Add(pDataGridComputer);
			CDataGridViewTextBoxColumn pDataGridSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			pDataGridSequence.Visible = false;
			m_pDataGrid.Columns.Add(pDataGridSequence);
			CDataGridViewTextBoxColumn pDataGridDocumentItem = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
			pDataGridDocumentItem.Visible = false;
			m_pDataGrid.Columns.Add(pDataGridDocumentItem);
			// The visible columns are read back by name in FinishItem and UpdateDocument, so their
			// names must stay as they are.
			CDataGridViewTextBoxColumn pDataGridCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddOwnConsumption" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			pDataGridCipher.m_bMarked = true;
			pDataGridCipher.Width = 100;
			m_pDataGrid.Columns.Add(pDataGridCipher);
			CDataGridViewTextBoxColumn pDataGridTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEM", "Artikel"), typeof(string), null);
			m_pDataGrid.Columns.Add(pDataGridTitle);
			// Prices are shown here with four decimals, so a price with more than two decimals is
			// visible in full even though the price box rounds it.
			CDataGridViewTextBoxColumn pDataGridValue = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26E4", "MP cena"), typeof(decimal), "N4");
			pDataGridValue.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridValue);
			CDataGridViewTextBoxColumn pDataGridAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26E7", "Količina"), typeof(decimal), "N4");
			pDataGridAmount.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridAmount);
			// Line amounts are shown with two decimals, and FinishItem rounds them to two decimals
			// before storing.
			CDataGridViewTextBoxColumn pDataGridTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26EA", "Znesek"), typeof(decimal), "N2");
			pDataGridTotal.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridTotal);

			bInitializeScreen = true;
		}
		catch(System.Exception exc)
		{
			// Every catch block in this class builds the same text from the exception message, the
			// exception's stack trace and the current call stack, then passes it to CDebug.Debug,
			// Write, SendMail and Show.
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
			bInitializeScreen = true;
		}
		finally
		{
			if(bInitializeScreen == false)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Called from Dispose(true) before the base form is disposed.
	/// </summary>
	private void ReleaseResources()
	{
		try
		{
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Builds the window on first use and then returns the same object on every call. Any exception
	/// is reported, and the getter still returns whatever m_pInstance holds at that point.
	/// </summary>
	public static CWndAddOwnConsumption Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null) 
					m_pInstance = new CWndAddOwnConsumption();
			}
			catch(System.Exception exc)
			{
				string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
			return m_pInstance;
		}
	}
	
	/// <summary>
	/// Sets which fields are enabled from the current state. With rows present, the whole header is
	/// locked so that every row stays on one storage. With no rows, the storage is open, while
	/// company and office are open only for a new document. For example, when all rows of a stored
	/// document are deleted, company and office stay locked but the storage can be changed again.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			if(m_pDataGrid.Rows.Count == 0)
			{
				if(m_iComputer == null && m_iSequence == null)
				{
					m_pCompany.Enabled = true;
					m_pOffice.Enabled = true;
				}
				else
				{
					m_pCompany.Enabled = false;
					m_pOffice.Enabled = false;
				}
				m_pStorage.Enabled = true;
			}
			else
			{
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
				m_pStorage.Enabled = false;
			}
			// An item can be searched for only once company, office and storage are all chosen,
			// because the stock lookup needs the storage.
			if(m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
			// A quantity can be entered only once an item has been chosen.
			if(m_iItem == null)
			{
				m_pAmount.Enabled = false;
			}
			else
			{
				m_pAmount.Enabled = true;
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Focus goes to the first missing value in the order company, office, storage, notes, and
	/// otherwise to the item search. For example, a stored document that has notes opens with the
	/// cursor in the item search.
	/// </summary>
	public void OnShown(System.Object oSource, System.EventArgs oEvent)
	{
		try
		{
			if(m_pCompany.m_pValue == null)
			{
				m_pCompany.Focus();
			}
			else if(m_pOffice.m_pValue == null)
			{
				m_pOffice.Focus();
			}
			else if(m_pStorage.m_pValue == null)
			{
				m_pStorage.Focus();
			}
			else if(m_pNotice.m_pValue == null || m_pNotice.m_pValue.Equals(""))
			{
				m_pNotice.Focus();
			}
			else
			{
				m_pItemSearch.Focus();
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	/// <summary>
	/// The document type stored by F12: 20 (Lastna poraba) unless the opener asks for another one
	/// (CPageMaterialConsumptions opens this window for 35, Poraba materiala).
	/// </summary>
	public int m_iType = 20;

	/// <summary>
	/// A new consumption starts empty with today's date; with m_iComputer and m_iSequence set, the
	/// stored document is read (GetDocuments) into the header and the item rows.
	/// </summary>
	public void OnLoad(System.Object oSource, System.EventArgs oEvent)
	{
		try
		{
			// Events stay disabled while the values are set from code, so that OnValueChanged does
			// not refill the offices and storages halfway through loading.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pNotice.m_bEventsDisabled = true;
			// The same instance is reused, so the rows and item fields left from the previous use
			// are cleared first.
			m_pDataGrid.Rows.Clear();
			ClearItem();
			m_pCreated.Value = System.DateTime.Now;
			m_pNotice.m_pValue = null;

			// The company list is refilled on every load and no company is chosen, which a stored
			// document may then override.
			InitializeCompanies();
			m_pCompany.m_pValue = null;
			System.Xml.XmlElement pDocument = null;
			// A document is requested only when both key parts are set.
			if(m_iComputer != null && m_iSequence != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
				// A null response leaves pDocument null, so the branch below treats the window as
				// a new consumption and drops the key.
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if(pResponse != null)
				{
					pDocument = pResponse["Packet"]["Document"];
				}
			}
			if(pDocument != null)
			{
				// The order matters: FillComboBox filters by the value of the box above, so the
				// company must be set before the offices are filled, and the office before the
				// storages.
				m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
				InitializeOffices();
				m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
				InitializeStorages();
				m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
				// An empty pCreated keeps the date set to now above.
				if(pDocument.GetAttribute("pCreated") != "")
				{
					m_pCreated.Value = (System.DateTime)CXml.XmlToObj(typeof(System.DateTime), pDocument.GetAttribute("pCreated"));
				}
				m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
				// Only child elements named Item become rows; other nodes are skipped.
				foreach(System.Xml.XmlNode pNode in pDocument.ChildNodes)
				{
					System.Xml.XmlElement pItem = pNode as System.Xml.XmlElement;
					if(pItem == null || pItem.Name != "Item")
					{
						continue;
					}
					// An empty iValue or iTotal becomes an empty cell, while iAmount is always
					// parsed. The values follow the column order set in the constructor.
					int iRow = m_pDataGrid.Rows.Add(
						CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")),
						m_iComputer,
						m_iSequence,
						CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
						pItem.GetAttribute("sCipher"),
						pItem.GetAttribute("sTitle"),
						pItem.GetAttribute("iValue") == "" ? null : CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue")),
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")),
						pItem.GetAttribute("iTotal") == "" ? null : CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")));
					// The stored item line goes with its row, so F12 writes back its unit and VAT.
					m_pDataGrid.Rows[iRow].Tag = pItem;
				}
			}
			else
			{
				// For a new consumption the key is dropped. Because no company is chosen,
				// FillComboBox returns right after clearing, so the office and storage lists stay
				// empty until a company is picked.
				m_iComputer = null;
				m_iSequence = null;
				InitializeOffices();
				InitializeStorages();
			}

			// Change events are active again from here on, so the user's choices start the
			// cascade.
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pNotice.m_bEventsDisabled = false;
			// For a loaded document with rows, this locks the header.
			InitializeScreen();
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills a combo box with the rows sRow of the command sCommand, narrowed by sFilter = pFilter
	/// when sFilter is given; the value of an entry is its sKey, its text sTitle.
	/// </summary>
	private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter)
	{
		try
		{
			// The list is cleared first, so stale entries disappear even when the method returns
			// early.
			pComboBox.Items.Clear();
			// When a filter is asked for but has no value, the list stays empty and no request is
			// sent. For example, offices with no company chosen.
			if(sFilter != null && pFilter == null)
			{
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			if(sFilter != null)
			{
				// The filter value is sent as an attribute of the command element, for example
				// GetOffices iCompany="5".
				pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
			}
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// With no response, the list stays empty.
			if(pResponse == null)
			{
				return;
			}
			foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pRow = pNode as System.Xml.XmlElement;
				// Only elements named sRow become entries, for example Office for GetOffices.
				if(pRow == null || pRow.Name != sRow)
				{
					continue;
				}
				// The key attribute is parsed as an int to become the entry's value, and sTitle
				// becomes its text. For example, an Office element with iOffice="7" gives an entry
				// whose value is 7.
				pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void InitializeCompanies()
	{
		// No filter is used, so every company the server returns is listed.
		FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null);
	}

	/// <summary>
	/// The offices of the chosen company.
	/// </summary>
	public void InitializeOffices()
	{
		// The flag is set for the refill and then restored, so the caller's own setting is kept.
		// OnLoad, for instance, has it disabled throughout.
		bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
		m_pOffice.m_bEventsDisabled = true;
		FillComboBox(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue);
		m_pOffice.m_bEventsDisabled = bEventsDisabled;
	}

	/// <summary>
	/// The storages of the chosen office.
	/// </summary>
	public void InitializeStorages()
	{
		// The same save-and-restore as for the offices, here around the storages of the office
		// currently chosen.
		bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
		m_pStorage.m_bEventsDisabled = true;
		FillComboBox(m_pStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pOffice.m_pValue);
		m_pStorage.m_bEventsDisabled = bEventsDisabled;
	}

	/// <summary>
	/// Empties the item fields: no item, no line being edited.
	/// </summary>
	public void ClearItem()
	{
		try
		{
			// With both keys null, the next F3 appends a new row instead of overwriting one.
			m_iItem = null;
			m_iDocumentItem = null;
			// The search box is cleared with events disabled, so OnValueChanged does not run for
			// this change made from code.
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = null;
			m_pItemSearch.m_bEventsDisabled = false;
			// Without the stored item element, FinishItem refuses to add a row.
			m_pItemSearch.Tag = null;
			m_pValue.m_pValue = null;
			m_pAmount.m_pValue = null;
			m_pLayout["pItem[Cipher]"].Label.Text = "";
			m_pLayout["pItem[Unit]"].Label.Text = "";
			m_pLayout["pItem[OutputTax]"].Label.Text = "";
			m_pLayout["pItem[Stock]"].Label.Text = "";
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Shows the item m_iItem (GetItems): its title in the search box, cipher, unit, VAT, retail
	/// price and its stock in the chosen storage (GetStock). An item that does not exist is
	/// reported and dropped.
	/// </summary>
	public void InitializeItem()
	{
		try
		{
			// There is nothing to show without an item.
			if(m_iItem == null)
			{
				return;
			}
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
			// The item is requested for the current region and the registry language, and also for
			// items without a region or language entry.
			pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
			pRequest["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
			pRequest["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
			pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
			pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// When the request fails, the item fields are emptied so that no half-filled item
			// remains.
			if(pResponse == null)
			{
				ClearItem();
				return;
			}
			// Only the first Item element of the response is used.
			System.Xml.XmlElement pItem = pResponse["Packet"]["Item"];
			if(pItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
				ClearItem();
				return;
			}
			// The item as the server gave it stays with the search box until F3 puts it in a row.
			m_pItemSearch.Tag = pItem;
			// The title is written with events disabled. Otherwise OnValueChanged would treat it
			// as typed text and set m_iItem back to null.
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle"));
			m_pItemSearch.m_bEventsDisabled = false;
			m_pLayout["pItem[Cipher]"].Label.Text = pItem.GetAttribute("sCipher");
			m_pLayout["pItem[Unit]"].Label.Text = pItem.GetAttribute("sUnit");
			// An empty VAT percent leaves the label blank; otherwise it is shown with two
			// decimals.
			m_pLayout["pItem[OutputTax]"].Label.Text = pItem.GetAttribute("iOutputTaxPercent") == "" ? "" : ((decimal)CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOutputTaxPercent"))).ToString("N2");
			// An item without a price leaves the price empty, and FinishItem then stores no amount
			// for the line.
			m_pValue.m_pValue = pItem.GetAttribute("iValue") == "" ? null : CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue"));

			// The stock shown is the sum of every Stock element with an iAmount for this item and
			// storage. For example, 3.5 and 1.25 show as 4.7500. When there is no response or no
			// elements, it shows 0.0000.
			decimal iStock = 0;
			pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStock"));
			pRequest["Packet"]["GetStock"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
			pRequest["Packet"]["GetStock"].SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if(pResponse != null)
			{
				foreach(System.Xml.XmlNode pNode in pResponse["Packet"].ChildNodes)
				{
					System.Xml.XmlElement pStock = pNode as System.Xml.XmlElement;
					if(pStock != null && pStock.Name == "Stock" && pStock.GetAttribute("iAmount") != "")
					{
						iStock += (decimal)CXml.XmlToObj(typeof(decimal), pStock.GetAttribute("iAmount"));
					}
				}
			}
			m_pLayout["pItem[Stock]"].Label.Text = iStock.ToString("N4");
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Chooses the item in CWndItems, searched by the text typed in the item search box.
	/// </summary>
	public void AddItem()
	{
		try
		{
			// The selector is given the office and the typed text, the latter with events disabled
			// on its input.
			CWndItems pItems = CWndItems.Instance;
			pItems.m_iOffice = m_pOffice.m_pValue as System.ValueType;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// When the selector is cancelled or has no current row, the item fields are emptied.
			if(pItems.ShowDialog() != System.Windows.Forms.DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
			{
				ClearItem();
				InitializeScreen();
				return;
			}
			// The chosen item is a new line, so any row being corrected with F2 is dropped and the
			// quantity starts empty.
			m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as System.ValueType;
			m_iDocumentItem = null;
			m_pAmount.m_pValue = null;
			InitializeItem();
			InitializeScreen();
			// The amount box gets focus only if InitializeItem kept the item.
			if(m_iItem != null)
			{
				m_pAmount.Focus();
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// F2: the current row goes back to the item fields to be corrected and finished again with F3.
	/// </summary>
	public void UpdateItem()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				return;
			}
			System.Windows.Forms.DataGridViewRow pRow = m_pDataGrid.CurrentRow;
			// InitializeItem reads the item again, so the price comes from the server now and not
			// from the row, and F3 stores that current price.
			m_iItem = pRow.Cells["iItem"].Value as System.ValueType;
			InitializeItem();
			// An item the server no longer knows was cleared by InitializeItem, so the row is not
			// taken back.
			if(m_iItem == null)
			{
				return;
			}
			// A row added in this session has no iDocumentItem until F12 numbers it, so this stays
			// null and FinishItem then appends a new row.
			m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as System.ValueType;
			m_pAmount.m_pValue = pRow.Cells["iAmount"].Value;
			InitializeScreen();
			m_pAmount.Focus();
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// F3: the item with its quantity becomes a row (the row it was taken from with F2, if any); the
	/// amount is the retail price times the quantity.
	/// </summary>
	public void FinishItem()
	{
		try
		{
			// Both the key and the item element read by InitializeItem are required, because the
			// row's cipher, title and its Tag come from that element.
			System.Xml.XmlElement pItem = m_pItemSearch.Tag as System.Xml.XmlElement;
			if(m_iItem == null || pItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				m_pItemSearch.Focus();
				return;
			}
			// An empty, non-number, zero or negative quantity is rejected.
			if(!(m_pAmount.m_pValue is decimal) || (decimal)m_pAmount.m_pValue <= 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "AMOUNTEMPTY", "Količina ni vnesena."), CDebug.Error);
				m_pAmount.Focus();
				return;
			}
			decimal iAmount = (decimal)m_pAmount.m_pValue;
			object iValue = m_pValue.m_pValue;
			// The amount is the price times the quantity, rounded to two decimals. decimal.Round
			// sends midpoints to the even digit, so 2.49 × 3.5 = 8.715 gives 8.72. A missing price
			// gives no amount.
			object iTotal = iValue is decimal ? (object)decimal.Round((decimal)iValue * iAmount, 2) : null;

			System.Windows.Forms.DataGridViewRow pRow = null;
			if(m_iDocumentItem != null)
			{
				// The row to overwrite is found by its line number, not by its position in the
				// grid.
				foreach(System.Windows.Forms.DataGridViewRow pOther in m_pDataGrid.Rows)
				{
					if(m_iDocumentItem.Equals(pOther.Cells["iDocumentItem"].Value))
					{
						pRow = pOther;
						break;
					}
				}
			}
			if(pRow == null)
			{
				// A new row takes the current document key, which is null for a new consumption.
				pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
				pRow.Cells["iComputer"].Value = m_iComputer;
				pRow.Cells["iSequence"].Value = m_iSequence;
			}
			pRow.Cells["iItem"].Value = m_iItem;
			pRow.Cells["sCipher"].Value = pItem.GetAttribute("sCipher");
			pRow.Cells["sTitle"].Value = pItem.GetAttribute("sTitle");
			pRow.Cells["iValue"].Value = iValue;
			pRow.Cells["iAmount"].Value = iAmount;
			pRow.Cells["iTotal"].Value = iTotal;
			// The row keeps the item element, because UpdateDocument takes sUnit and
			// iOutputTaxPercent from it.
			pRow.Tag = pItem;
			// The new or corrected row becomes the current row.
			m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];

			ClearItem();
			InitializeScreen();
			m_pItemSearch.Focus();
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// F4: the current row leaves the consumption.
	/// </summary>
	public void DeleteItem()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				return;
			}
			// The row leaves only the grid. It is then missing from the Item list that F12 sends.
			m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
			ClearItem();
			InitializeScreen();
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// F12: stores the consumption as a finished stock document of type m_iType (AddDocument for a
	/// new one, UpdateDocument with its key otherwise) with its rows as Item children. On success
	/// m_iComputer and m_iSequence hold the stored document and the window closes with OK.
	/// </summary>
	public void UpdateDocument()
	{
		try
		{
			// The checks run in order, and the first one that fails shows its message and focuses
			// its field.
			if(m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				m_pCompany.Focus();
				return;
			}
			if(m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
				m_pOffice.Focus();
				return;
			}
			if(m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				m_pStorage.Focus();
				return;
			}
			if(m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddOwnConsumption" + "_" + "NOITEMS", "Ni vnesenih artiklov."), CDebug.Error);
				m_pItemSearch.Focus();
				return;
			}
			// A new document is added when either key part is missing; otherwise the stored one is
			// updated with its key.
			bool bAdd = m_iComputer == null || m_iSequence == null;
			CCommunicationDocument pRequest = new CCommunicationDocument();
			System.Xml.XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			pRequest["Packet"].AppendChild(pDocument);
			if(!bAdd)
			{
				pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
				pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			}
			pDocument.SetAttribute("iType", CXml.ObjToXml(m_iType));
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
			// The year is taken from the chosen date, not from today.
			pDocument.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
			pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
			pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));

			int iNextItem = 1;
			foreach(System.Windows.Forms.DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				if(pRow.Cells["iDocumentItem"].Value is int && (int)pRow.Cells["iDocumentItem"].Value >= iNextItem)
				{
					iNextItem = (int)pRow.Cells["iDocumentItem"].Value + 1;
				}
			}
			decimal iDocumentTotal = 0;
			foreach(System.Windows.Forms.DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				if(!(pRow.Cells["iDocumentItem"].Value is int))
				{
					// The number is written into the cell, so a repeated F12 or a later F2 sees
					// the same line number.
					pRow.Cells["iDocumentItem"].Value = iNextItem++;
				}
				System.Xml.XmlElement pSource = pRow.Tag as System.Xml.XmlElement;
				System.Xml.XmlElement pItem = pRequest.CreateElement("Item");
				pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
				pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
				pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
				pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
				// Rows without a stored item element send an empty unit and VAT.
				pItem.SetAttribute("sUnit", pSource == null ? "" : pSource.GetAttribute("sUnit"));
				pItem.SetAttribute("iOutputTaxPercent", pSource == null ? "" : pSource.GetAttribute("iOutputTaxPercent"));
				pItem.SetAttribute("iValue", CXml.ObjToXml(pRow.Cells["iValue"].Value));
				pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
				pItem.SetAttribute("iTotal", CXml.ObjToXml(pRow.Cells["iTotal"].Value));
				pDocument.AppendChild(pItem);
				// Lines without an amount are left out of the total. For example, 8.72, empty and
				// 3.00 give 11.72.
				if(pRow.Cells["iTotal"].Value is decimal)
				{
					iDocumentTotal += (decimal)pRow.Cells["iTotal"].Value;
				}
			}
			pDocument.SetAttribute("iTotal", CXml.ObjToXml(iDocumentTotal));

			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported a refused request; the window stays open with the entries.
			if(pResponse == null)
			{
				return;
			}
			// Without a Document element in the response, the key stays as it was.
			if(pResponse["Packet"]["Document"] != null)
			{
				m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as System.ValueType;
				m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as System.ValueType;
			}
			// Setting DialogResult to OK closes the window when it is shown as a dialog.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(System.Object oSource, System.EventArgs oEvent)
	{
		try
		{
			// A new company offers its offices, a new office its storages; the choice below goes.
			if(oSource == m_pCompany)
			{
				// The storages are refilled as well, because the storage list depends on the
				// office box that has just been refilled.
				InitializeOffices();
				InitializeStorages();
				InitializeScreen();
			}
			if(oSource == m_pOffice)
			{
				InitializeStorages();
				InitializeScreen();
			}
			if(oSource == m_pStorage)
			{
				// A new storage refreshes the stock of the item in the item fields.
				InitializeItem();
				InitializeScreen();
			}
			// A changed text in the item search box no longer names the chosen item (Return looks it up).
			if(oSource == m_pItemSearch)
			{
				m_iItem = null;
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnKeyDown(System.Object oSource, System.Windows.Forms.KeyEventArgs oEvent)
	{
		try
		{
			switch(oEvent.KeyCode)
			{
				case System.Windows.Forms.Keys.Return:
					// Return in the item search box opens the item selector with its text.
					if(ActiveControl == m_pItemSearch)
					{
						AddItem();
						oEvent.Handled = true;
					}
					break;
				// The function keys work whichever control has the focus.
				case System.Windows.Forms.Keys.F2:
					UpdateItem();
					oEvent.Handled = true;
					break;
				case System.Windows.Forms.Keys.F3:
					FinishItem();
					oEvent.Handled = true;
					break;
				case System.Windows.Forms.Keys.F4:
					DeleteItem();
					oEvent.Handled = true;
					break;
				case System.Windows.Forms.Keys.F12:
					UpdateDocument();
					oEvent.Handled = true;
					break;
				// Escape closes the window without saving. The rows are cleared only on the next
				// load.
				case System.Windows.Forms.Keys.Escape:
					this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
					oEvent.Handled = true;
					break;
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// A double click on a row corrects it, as F2 does.
	/// </summary>
	public void OnDoubleClick(System.Object oSource, System.EventArgs oEvent)
	{
		try
		{
			// Only a double click on the grid takes a row back for correction.
			if(oSource == m_pDataGrid)
			{
				UpdateItem();
			}
		}
		catch(System.Exception exc)
		{
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	protected override void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDispose)
	{
		// ReleaseResources runs first, and the finally block still disposes the base form even if
		// it throws.
		if (bDispose == true)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				base.Dispose(bDispose);
			}
		}
		else
		{
			base.Dispose(bDispose);
		}
	}
}
