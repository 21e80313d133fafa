internal partial class CWndAddOwnConsumption : CWindow 
{
	public static CWndAddOwnConsumption m_pInstance;

	/// <summary>
	/// These are boxed as ValueType so that null can mean "not set". InitializeScreen and the grid
	/// columns rely on that null check.
	/// </summary>
	public System.ValueType m_iComputer;
	public System.ValueType m_iSequence;
	public CPanel m_pLayout;
	public System.ValueType m_iDocumentItem;
	public System.ValueType m_iItem;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CTextBox m_pItemSearch;
	public CTextBox m_pAmount;
	public CTextBox m_pValue;
	public CTextBox m_pNotice;
	public CDateTimePicker m_pCreated;
	public CDataGridView m_pDataGrid;

	public CWndAddOwnConsumption()
	{
		bool bInitializeScreen = false;
		try
		{
			// A second construction returns at once and leaves the new object without layout or
			// controls. The window behind m_pInstance stays the one in use.
			if(m_pInstance != null)
			{
				bInitializeScreen = true;
				return;
			}
			// The instance is published before any control is built. If a later step throws, the
			// catch swallows the exception, and Instance still hands out this partly built window.
			m_pInstance = this;

			this.Size = new System.Drawing.Size(770, 590);
			this.Text = CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF1E02", "Lastna poraba");
			this.Load += new System.EventHandler(OnLoad);
			this.Shown += new System.EventHandler(OnShown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
			// Both are null for a new entry. InitializeScreen treats that as "no saved document
			// yet".
			m_iComputer = null;
			m_iSequence = null;
			m_pLayout = new CPanel();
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
			// m_pLayout finds controls by the td id attributes in the markup above. Renaming an id
			// breaks the matching m_pLayout[...] lookup below.
			this.Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize("" +
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>");
			// The shortcut bar sits inside the status row's pShortcuts cell. The left part holds
			// the item keys and the fixed 200px right part holds F12.
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			System.Windows.Forms.FlowLayoutPanel pShortcutsLeft = new System.Windows.Forms.FlowLayoutPanel();
			pShortcutsLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			System.Windows.Forms.FlowLayoutPanel pShortcutsRight = new System.Windows.Forms.FlowLayoutPanel();
			pShortcutsRight.Dock = System.Windows.Forms.DockStyle.Fill;
			// Right-to-left flow keeps F12 pinned to the window's right edge.
			pShortcutsRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F2, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF2146", "popravi art."));
			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F3, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF2149", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.F4, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF214C", "briši art."));
			CButton pShortcutsRightF12 = AddShortcutButton(pShortcutsRight, System.Windows.Forms.Keys.F12, CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF214E", "zapri por."));
			pShortcutsRightF12.m_bSelectable = true;

			m_pCompany = new CComboBox(); 
			m_pLayout["pCompany"].Controls.Add(m_pCompany); 
			m_pCompany.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pOffice = new CComboBox(); 
			m_pLayout["pOffice"].Controls.Add(m_pOffice); 
			m_pOffice.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pStorage = new CComboBox(); 
			m_pLayout["pStorage"].Controls.Add(m_pStorage); 
			m_pStorage.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pItemSearch = new CTextBox(typeof(string)); 
			m_pItemSearch.m_bSelectAll = true;
			m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch); 
			m_pItemSearch.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pAmount = new CTextBox(typeof(decimal)); 
			// The quantity is shown with four decimals, for example 1.2500. The retail price box
			// below uses two.
			m_pAmount.m_sFormat = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount); 
			m_pValue = new CTextBox(typeof(decimal)); 
			// The retail price is shown for reference and cannot be typed over.
			m_pValue.Enabled = false;
			m_pValue.m_sFormat = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);
			m_pCreated = new CDateTimePicker(); 
			// The date defaults to the moment the window is built, not the moment it is shown.
			m_pCreated.Value = System.DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);
			m_pNotice = new CTextBox(typeof(string)); 
			m_pNotice.Height = 60;
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);
			m_pNotice.ValueChanged += new System.EventHandler(this.OnValueChanged);
			m_pDataGrid = new CDataGridView(); 
			m_pDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			// The grid is display only. Rows are edited, finished and deleted through F2, F3 and
			// F4 or a double-click, not in the cells.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// The hidden columns carry each row's item, computer, sequence and document item IDs,
			// so a row can be traced back after display. They are added first, so the visible
			// columns start at index 4.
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
			CDataGridViewTextBoxColumn pDataGridCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddOwnConsumption" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			pDataGridCipher.m_bMarked = true;
			pDataGridCipher.Width = 100;
			m_pDataGrid.Columns.Add(pDataGridCipher);
			CDataGridViewTextBoxColumn pDataGridTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddOwnConsumption" + "_" + "ITEM", "Artikel"), typeof(string), null);
			m_pDataGrid.Columns.Add(pDataGridTitle);
			// The Znesek column holds a separate total rather than computing it here. For example,
			// price 2.5000 times quantity 3.0000 would show 7.50 at N2.
			CDataGridViewTextBoxColumn pDataGridValue = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26E4", "MP cena"), typeof(decimal), "N4");
			pDataGridValue.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridValue);
			CDataGridViewTextBoxColumn pDataGridAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26E7", "Količina"), typeof(decimal), "N4");
			pDataGridAmount.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridAmount);
			CDataGridViewTextBoxColumn pDataGridTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddOwnConsumption" + "_" + "4BBF26EA", "Znesek"), typeof(decimal), "N2");
			pDataGridTotal.Width = 80;
			m_pDataGrid.Columns.Add(pDataGridTotal);

			bInitializeScreen = true;
		}
		catch(System.Exception exc)
		{
			// This is the shared failure path. It builds the message from the exception text plus
			// both stack traces, then logs it, mails it and shows it. The window stays open
			// afterwards.
			string sMessage = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
			bInitializeScreen = true;
		}
		finally
		{
			// Every path that reaches here has set the flag to true, except an exception thrown
			// from inside the catch block before its last line. Only in that case is the
			// half-built window disposed.
			if(bInitializeScreen == false)
			{
				base.Dispose(true);
			}
		}
	}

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
	
	public void InitializeScreen()
	{
		try
		{
			// Company and office stay editable only for a new document, meaning no computer or
			// sequence, with no rows yet. Storage stays editable until the first row is added.
			// Once any row exists, all three are locked so that the rows keep matching the header.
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
			// Item search needs all three header choices. Without them it is unclear which
			// company, office and storage an item would be booked against.
			if(m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
			// A quantity can be entered only after an item has been picked.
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
	
	public void OnShown(System.Object oSource, System.EventArgs oEvent)
	{
		try
		{
			// Focus goes to the first empty header field, checked in order: company, office,
			// storage, then notes. When everything is filled in, it lands on item search. A notes
			// value of empty text counts as not filled.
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
	
	protected override void Dispose([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bDispose)
	{
		if (bDispose == true)
		{
			// ReleaseResources runs inside try/finally, so base.Dispose still runs if it throws.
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
