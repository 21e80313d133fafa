internal partial class CWndAddBookTSt:CWindow
{
	public CManager m_pGlobal=null;
	public System.Xml.XmlDocument m_pOptions=null;
	/// <summary>
	/// The one shared window that Instance hands out. Its fields outlive each showing: OnLoad
	/// resets the lines, notes, value and date, but it does not reset m_iComputer and m_iSequence.
	/// </summary>
	public static CWndAddBookTSt m_pInstance=null;
	/// <summary>
	/// Together with m_iSequence this identifies the stored document. Both null means a new entry,
	/// which Submit sends as AddDocument. Both set means OnLoad fetches that document and Submit
	/// sends UpdateDocument. Callers set them before the window is shown.
	/// </summary>
	public System.ValueType m_iComputer;
	public System.ValueType m_iSequence;
	public CPanel m_pLayout;
	/// <summary>
	/// Item number of the line taken back for correction by EditRow. FinishRow and OnLoad reset it
	/// to null. A line whose item is null gets a fresh number in Submit.
	/// </summary>
	public System.ValueType m_iDocumentItem=null;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pNotice;
	public CComboBox m_pOutputTaxPercent;
	/// <summary>
	/// Value of the services with VAT included; Submit derives the net value and the VAT from it.
	/// </summary>
	public CTextBox m_pTotal;
	/// <summary>
	/// Columns are iComputer, iSequence, iDocumentItem (hidden), then the rate and the value. Every
	/// Rows.Add in this class passes its values positionally in exactly that order.
	/// </summary>
	public CDataGridView m_pDataGrid;
	public CWndAddBookTSt()
	{
		// Both the end of the try and the catch set this flag, so the finally block disposes the
		// window only when neither of them ran to its end.
		bool l_bDone=false;
		try
		{
			this.Size=new System.Drawing.Size(770,590);
			this.Text=CTranslator.Translate("WndAddBookTSt_4BBF1DC0","Ročni vnos v knjigo TSt");
			// Load fills the fields from the server, Shown places the focus, and KeyDown drives
			// the function-key commands.
			this.Load+=new System.EventHandler(this.OnLoad);
			this.Shown+=new System.EventHandler(this.OnShown);
			this.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.m_iComputer=null;
			this.m_iSequence=null;
			this.m_pLayout=new CPanel();
			// The cell ids in this markup (pCompany, pOffice, pCreated, pNotice,
			// pOutputTaxPercent, pTotal, pDataGrid, pShortcuts) are looked up through the panel's
			// indexer below, so an id renamed here must be renamed there too. The translated
			// labels go through CXml.Escape so that a translation containing markup characters
			// cannot break the layout.
			this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" style=\"padding: 2px\"><table cellpadding=\"2px\" cellspacing=\"2px\"><tr height=\"95px\"><td width=\"50%\" valign=\"top\" height=\"50px\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\"><table cellpadding=\"0\" cellspacing=\"0\"><tr height=\"22px\"><td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_COMPANY","Podjetje"))+"</td><td id=\"pCompany\" style=\"width: 200px\"></td></tr><tr height=\"22px\"><td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_OFFICE","Poslovalnica"))+"</td><td id=\"pOffice\" style=\"width: 200px\"></td></tr></table></td><td width=\"50%\" valign=\"top\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\"><table><tr height=\"22px\"><td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_DATE","Datum"))+"</td><td id=\"pCreated\" style=\"width: 200px\"></td></tr><tr height=\"*\"><td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BD0D0D0","Opombe"))+"</td><td width=\"200px\" id=\"pNotice\"></td></tr></table></td></tr><tr height=\"70px\"><td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\"><table cellpadding=\"0px\" cellspacing=\"1px\"><tr height=\"22px\"><td width=\"120px\" style=\"padding-right: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BE97AD7","DDV %"))+"</td><td width=\"100px\" id=\"pOutputTaxPercent\"></td></tr><tr height=\"22px\"><td width=\"120px\" style=\"padding-right: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BD0D19D","Vred. storitev"))+"</td><td width=\"100px\" id=\"pTotal\"></td></tr></table></td></tr><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
			this.Controls.Add(this.m_pLayout);
			// The shortcut bar is split in two: the left flow panel holds F2 to F4, and the right
			// one flows right to left so F12 sits at the right edge.
			CPanel l_pShortcuts=new CPanel();
			l_pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
			this.m_pLayout["pShortcuts"].Controls.Add(l_pShortcuts);
			System.Windows.Forms.FlowLayoutPanel l_pLeft=new System.Windows.Forms.FlowLayoutPanel();
			l_pLeft.Dock=System.Windows.Forms.DockStyle.Fill;
			l_pShortcuts["pShortcutsLeft"].Controls.Add(l_pLeft);
			System.Windows.Forms.FlowLayoutPanel l_pRight=new System.Windows.Forms.FlowLayoutPanel();
			l_pRight.Dock=System.Windows.Forms.DockStyle.Fill;
			l_pRight.FlowDirection=System.Windows.Forms.FlowDirection.RightToLeft;
			l_pShortcuts["pShortcutsRight"].Controls.Add(l_pRight);
			// These three labels are passed as they are, without CTranslator.Translate, so they
			// show the same in every language.
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F2,"popravi vnos");
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F3,"zaključi vnos");
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F4,"briši vnos");
			this.AddShortcutButton(l_pRight,System.Windows.Forms.Keys.F12,CTranslator.Translate("WndAddBookTSt_SUBMITLOWER","potrdi"));
			this.m_pCompany=new CComboBox();
			this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
			// Only the company, office and date raise OnValueChanged; the notes, tax rate and
			// value fields do not.
			this.m_pCompany.ValueChanged+=new System.EventHandler(this.OnValueChanged);
			this.m_pOffice=new CComboBox();
			this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice);
			this.m_pOffice.ValueChanged+=new System.EventHandler(this.OnValueChanged);
			this.m_pCreated=new CDateTimePicker();
			this.m_pLayout["pCreated"].Controls.Add(this.m_pCreated);
			this.m_pCreated.ValueChanged+=new System.EventHandler(this.OnValueChanged);
			this.m_pNotice=new CTextBox(typeof(System.String));
			this.m_pNotice.Height=60;
			this.m_pNotice.Multiline=true;
			this.m_pLayout["pNotice"].Controls.Add(this.m_pNotice);
			// Typed as decimal, so m_pValue holds a decimal or null, and the value is shown with
			// two decimals.
			this.m_pTotal=new CTextBox(typeof(decimal));
			this.m_pTotal.m_sFormat="N2";
			this.m_pLayout["pTotal"].Controls.Add(this.m_pTotal);
			this.m_pOutputTaxPercent=new CComboBox();
			this.m_pLayout["pOutputTaxPercent"].Controls.Add(this.m_pOutputTaxPercent);
			CDataGridViewTextBoxColumn l_pColumn;
			this.m_pDataGrid=new CDataGridView();
			this.m_pDataGrid.Dock=System.Windows.Forms.DockStyle.Fill;
			this.m_pDataGrid.AllowUserToAddRows=false;
			this.m_pDataGrid.AllowUserToDeleteRows=false;
			this.m_pDataGrid.AllowUserToResizeRows=false;
			// Read-only grid: lines change only through FinishRow, EditRow and F4.
			this.m_pDataGrid.ReadOnly=true;
			this.m_pDataGrid.DoubleClick+=new System.EventHandler(this.OnDoubleClick);
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
			// The hidden columns carry the stored document and item ids with each line, so Submit
			// can update the same items.
			CDataGridViewTextBoxColumn l_pHiddenColumn;
			l_pHiddenColumn=new CDataGridViewTextBoxColumn("iComputer","iComputer",typeof(System.Int32),null);
			l_pHiddenColumn.Visible=false;
			this.m_pDataGrid.Columns.Add(l_pHiddenColumn);
			l_pHiddenColumn=new CDataGridViewTextBoxColumn("iSequence","iSequence",typeof(System.Int32),null);
			l_pHiddenColumn.Visible=false;
			this.m_pDataGrid.Columns.Add(l_pHiddenColumn);
			l_pHiddenColumn=new CDataGridViewTextBoxColumn("iDocumentItem","iDocumentItem",typeof(System.Int32),null);
			l_pHiddenColumn.Visible=false;
			this.m_pDataGrid.Columns.Add(l_pHiddenColumn);
			// Column names are the keys that EditRow and Submit use to read the cells.
			l_pColumn=new CDataGridViewTextBoxColumn("iOutputTaxPercent",CTranslator.Translate("WndAddBookTSt_4BE97ECA","DDV %"),typeof(System.Decimal),"N2");
			l_pColumn.Width=120;
			this.m_pDataGrid.Columns.Add(l_pColumn);
			l_pColumn=new CDataGridViewTextBoxColumn("iTotal",CTranslator.Translate("WndAddBookTSt_4BE97EC2","Vred. storitev"),typeof(System.Decimal),"N2");
			l_pColumn.Width=120;
			this.m_pDataGrid.Columns.Add(l_pColumn);
			l_bDone=true;
		}
		catch(System.Exception exc)
		{
			string st;
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
			l_bDone=true;
		}
		finally
		{
			if(!l_bDone)
			{
				base.Dispose(true);
			}
		}
	}
	private void ReleaseResources()
	{
		string st;
		try
		{
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Creates the window on first access and returns the same object on every later access.
	/// </summary>
	public static CWndAddBookTSt Instance
	{
		get
		{
			string st;
			try
			{
				if(CWndAddBookTSt.m_pInstance==null)
				{
					CWndAddBookTSt.m_pInstance=new CWndAddBookTSt();
				}
			}
			catch(System.Exception exc)
			{
				st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
				CDebug.Debug(st);
				CDebug.Write(st);
				CDebug.SendMail("Debug report",st);
				CDebug.Show(st,CDebug.Error);
			}
			CWndAddBookTSt result=CWndAddBookTSt.m_pInstance;
			return result;
		}
	}
	/// <summary>
	/// Once the grid has lines, the company and office are locked, so the lines keep the office
	/// whose region supplied their VAT rates. Removing the last line unlocks them again. The value
	/// field is enabled only while both a company and an office are chosen. Each Enabled flag is
	/// assigned only when it actually changes.
	/// </summary>
	public void InitializeScreen()
	{
		string st;
		try
		{
			if(this.m_pDataGrid.Rows.Count==0)
			{
				if(!this.m_pCompany.Enabled)
				{
					this.m_pCompany.Enabled=true;
				}
				if(!this.m_pOffice.Enabled)
				{
					this.m_pOffice.Enabled=true;
				}
			}
			else
			{
				if(this.m_pCompany.Enabled)
				{
					this.m_pCompany.Enabled=false;
				}
				if(this.m_pOffice.Enabled)
				{
					this.m_pOffice.Enabled=false;
				}
			}
			if(this.m_pCompany.m_pValue==null||this.m_pOffice.m_pValue==null)
			{
				if(this.m_pTotal.Enabled)
				{
					this.m_pTotal.Enabled=false;
				}
			}
			else
			{
				if(!this.m_pTotal.Enabled)
				{
					this.m_pTotal.Enabled=true;
				}
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Focus goes to the first field that still needs input, in the order company, office, notes.
	/// The date always has a value, so it is the last fallback.
	/// </summary>
	public void OnShown(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			if(this.m_pCompany.m_pValue==null)
			{
				this.m_pCompany.Focus();
			}
			else
			{
				if(this.m_pOffice.m_pValue==null)
				{
					this.m_pOffice.Focus();
				}
				else
				{
					if(this.m_pNotice.m_pValue==null)
					{
						this.m_pNotice.Focus();
					}
					else
					{
						this.m_pCreated.Focus();
					}
				}
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// A company change reloads the offices, and an office change reloads the VAT rates; both then
	/// re-evaluate which fields are enabled. A date change reloads only the rates, because a rate's
	/// percent depends on the date.
	/// </summary>
	public void OnValueChanged(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			if(sender==this.m_pCompany)
			{
				this.InitializeOffices();
				this.InitializeScreen();
			}
			if(sender==this.m_pOffice)
			{
				this.InitializeTaxes();
				this.InitializeScreen();
			}
			if(sender==this.m_pCreated)
			{
				this.InitializeTaxes();
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Starts empty on today's date, or, when m_iComputer and m_iSequence name a stored entry, with
	/// that entry's company, office, date, notes and service lines.
	/// </summary>
	public void OnLoad(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			// Events stay off while the fields are filled, so setting values here does not run
			// OnValueChanged. The finally block switches them back on even when loading fails.
			this.m_pCompany.m_bEventsDisabled=true;
			this.m_pOffice.m_bEventsDisabled=true;
			this.m_pCreated.m_bEventsDisabled=true;
			this.m_pDataGrid.Rows.Clear();
			this.m_iDocumentItem=null;
			this.m_pNotice.m_pValue=null;
			this.m_pTotal.m_pValue=null;
			// Today is the default date; a loaded document with pCreated overrides it below.
			this.m_pCreated.Value=System.DateTime.Today;
			this.m_pCompany.Items.Clear();
			// The placeholder item has a null value, which is how the rest of the class reads "no
			// company chosen".
			this.m_pCompany.Items.Add(new CComboBoxItem(null,CTranslator.Translate("WndAddBookTSt_CHOOSECOMPANY","Izberite podjetje")));
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetCompanies"));
			// The reply lists Company elements carrying iCompany and sTitle. A null reply leaves
			// only the placeholder in the list.
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			if(l_pReply!=null)
			{
				foreach(System.Xml.XmlNode l_pNode in l_pReply["Packet"].ChildNodes)
				{
					System.Xml.XmlElement l_pCompany=l_pNode as System.Xml.XmlElement;
					if(l_pCompany!=null&&l_pCompany.Name=="Company")
					{
						this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32),l_pCompany.GetAttribute("iCompany")),CXml.XmlToObj(typeof(System.String),l_pCompany.GetAttribute("sTitle")) as System.String));
					}
				}
			}
			// With exactly one company the list holds 2 items (placeholder plus that company), so
			// the company is selected at once. With any other count the placeholder stays
			// selected.
			this.m_pCompany.SelectedIndex=(this.m_pCompany.Items.Count==2)?1:0;
			System.Xml.XmlElement l_pDocument=null;
			// An existing entry is fetched only when both ids are set.
			if(this.m_iComputer!=null&&this.m_iSequence!=null)
			{
				l_pRequest=new CCommunicationDocument();
				l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetDocuments"));
				l_pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer",CXml.ObjToXml(this.m_iComputer));
				l_pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence",CXml.ObjToXml(this.m_iSequence));
				l_pRequest["Packet"]["GetDocuments"].SetAttribute("bExtendOffice",CXml.ObjToXml(true));
				l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
				if(l_pReply!=null)
				{
					// If the reply carries no Document, the else branch below runs and the window
					// starts empty.
					l_pDocument=l_pReply["Packet"]["Document"];
				}
			}
			if(l_pDocument!=null)
			{
				// The company comes from the document itself or, when the document has none, from
				// its nested Office element.
				System.Object l_iCompany=CXml.XmlToObj(typeof(System.Int32),l_pDocument.GetAttribute("iCompany"));
				if(l_iCompany==null&&l_pDocument["Office"]!=null)
				{
					l_iCompany=CXml.XmlToObj(typeof(System.Int32),l_pDocument["Office"].GetAttribute("iCompany"));
				}
				this.m_pCompany.m_pValue=l_iCompany;
				// The offices of the loaded company are listed before the stored office is
				// assigned to the office field.
				this.InitializeOffices();
				this.m_pOffice.m_pValue=CXml.XmlToObj(typeof(System.Int32),l_pDocument.GetAttribute("iOffice"));
				// A missing pCreated keeps today's date.
				System.Object l_pCreated=CXml.XmlToObj(typeof(System.DateTime),l_pDocument.GetAttribute("pCreated"));
				if(l_pCreated!=null)
				{
					this.m_pCreated.Value=(System.DateTime)l_pCreated;
				}
				this.m_pNotice.m_pValue=CXml.XmlToObj(typeof(System.String),l_pDocument.GetAttribute("sNotice"));
				foreach(System.Xml.XmlNode l_pNode in l_pDocument.ChildNodes)
				{
					System.Xml.XmlElement l_pItem=l_pNode as System.Xml.XmlElement;
					if(l_pItem==null||l_pItem.Name!="Item")
					{
						continue;
					}
					// Each stored Item becomes a line carrying its own iDocumentItem, so Submit
					// sends it back as the same item instead of a new one.
					this.m_pDataGrid.Rows.Add(this.m_iComputer,this.m_iSequence,CXml.XmlToObj(typeof(System.Int32),l_pItem.GetAttribute("iDocumentItem")),CXml.XmlToObj(typeof(System.Decimal),l_pItem.GetAttribute("iOutputTaxPercent")),CXml.XmlToObj(typeof(System.Decimal),l_pItem.GetAttribute("iTotal")));
				}
			}
			else
			{
				this.InitializeOffices();
			}
			// The rates are loaded only after the office and date are known. InitializeScreen runs
			// last, so loaded lines lock the company and office.
			this.InitializeTaxes();
			this.InitializeScreen();
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
		finally
		{
			this.m_pCompany.m_bEventsDisabled=false;
			this.m_pOffice.m_bEventsDisabled=false;
			this.m_pCreated.m_bEventsDisabled=false;
		}
	}
	/// <summary>
	/// The offices of the chosen company; the office chosen before stays when the company has it,
	/// and a company's only office is chosen at once.
	/// </summary>
	public void InitializeOffices()
	{
		string st;
		// The caller's event flag is saved and restored rather than cleared. OnLoad calls this
		// with events already off and must keep them off; OnValueChanged calls it with events on.
		bool l_bEventsDisabled=this.m_pOffice.m_bEventsDisabled;
		try
		{
			// The chosen office is remembered before Clear empties the list, then assigned again
			// after the new list is filled.
			System.Object l_pPrevious=this.m_pOffice.m_pValue;
			this.m_pOffice.m_bEventsDisabled=true;
			this.m_pOffice.Items.Clear();
			this.m_pOffice.Items.Add(new CComboBoxItem(null,CTranslator.Translate("WndAddBookTSt_CHOOSEOFFICE","Izberite poslovalnico")));
			if(this.m_pCompany.m_pValue!=null)
			{
				CCommunicationDocument l_pRequest=new CCommunicationDocument();
				l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetOffices"));
				l_pRequest["Packet"]["GetOffices"].SetAttribute("iCompany",CXml.ObjToXml(this.m_pCompany.m_pValue));
				CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
				if(l_pReply!=null)
				{
					foreach(System.Xml.XmlNode l_pNode in l_pReply["Packet"].ChildNodes)
					{
						System.Xml.XmlElement l_pOffice=l_pNode as System.Xml.XmlElement;
						if(l_pOffice!=null&&l_pOffice.Name=="Office")
						{
							this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32),l_pOffice.GetAttribute("iOffice")),CXml.XmlToObj(typeof(System.String),l_pOffice.GetAttribute("sTitle")) as System.String));
						}
					}
				}
			}
			// The placeholder is selected first, then the previous office is reapplied. If nothing
			// ends up chosen and the company has exactly one office, that office is taken.
			// Example: items [placeholder, Center] with no previous office gives Center.
			this.m_pOffice.SelectedIndex=0;
			if(l_pPrevious!=null)
			{
				this.m_pOffice.m_pValue=l_pPrevious;
			}
			if(this.m_pOffice.m_pValue==null&&this.m_pOffice.Items.Count==2)
			{
				this.m_pOffice.SelectedIndex=1;
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
		finally
		{
			this.m_pOffice.m_bEventsDisabled=l_bEventsDisabled;
		}
	}
	/// <summary>
	/// The VAT rates of the chosen office's region as they stand on the chosen date (a rate's
	/// DateTax changes count from their pFromDate, as on the tax rates page).
	/// </summary>
	public void InitializeTaxes()
	{
		string st;
		try
		{
			// The chosen rate is kept across the reload and assigned again afterwards.
			System.Object l_pPrevious=this.m_pOutputTaxPercent.m_pValue;
			this.m_pOutputTaxPercent.m_bEventsDisabled=true;
			this.m_pOutputTaxPercent.Items.Clear();
			this.m_pOutputTaxPercent.Items.Add(new CComboBoxItem(null,CTranslator.Translate("WndAddBookTSt_CHOOSETAX","Izberite DDV")));
			if(this.m_pOffice.m_pValue!=null)
			{
				CCommunicationDocument l_pRequest=new CCommunicationDocument();
				// GetOffices is asked for a single office only to learn its iRegion, which is what
				// GetTaxes needs.
				l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetOffices"));
				l_pRequest["Packet"]["GetOffices"].SetAttribute("iOffice",CXml.ObjToXml(this.m_pOffice.m_pValue));
				CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
				// With no reply or no Office element the region stays null, and the list keeps
				// only the placeholder.
				System.Object l_iRegion=(l_pReply==null||l_pReply["Packet"]["Office"]==null)?null:CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Office"].GetAttribute("iRegion"));
				if(l_iRegion!=null)
				{
					l_pRequest=new CCommunicationDocument();
					l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetTaxes"));
					l_pRequest["Packet"]["GetTaxes"].SetAttribute("iRegion",CXml.ObjToXml(l_iRegion));
					l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
					if(l_pReply!=null)
					{
						// Several Tax elements can give the same percent on one date, so each
						// percent is listed once, in ascending order. Example: 22, 9.5 and 22
						// become "9.50 %" and "22.00 %".
						System.Collections.Generic.List<System.Decimal> l_aPercents=new System.Collections.Generic.List<System.Decimal>();
						foreach(System.Xml.XmlNode l_pNode in l_pReply["Packet"].ChildNodes)
						{
							System.Xml.XmlElement l_pTax=l_pNode as System.Xml.XmlElement;
							if(l_pTax==null||l_pTax.Name!="Tax")
							{
								continue;
							}
							// A null result means this tax has no percent on the chosen date, and
							// it is skipped.
							System.Object l_iPercent=CPageTaxes.GetPercent(l_pTax,this.m_pCreated.Value);
							if(l_iPercent!=null&&!l_aPercents.Contains((System.Decimal)l_iPercent))
							{
								l_aPercents.Add((System.Decimal)l_iPercent);
							}
						}
						l_aPercents.Sort();
						foreach(System.Decimal l_iPercent in l_aPercents)
						{
							this.m_pOutputTaxPercent.Items.Add(new CComboBoxItem(l_iPercent,l_iPercent.ToString("N2")+" %"));
						}
					}
				}
			}
			this.m_pOutputTaxPercent.SelectedIndex=0;
			if(l_pPrevious!=null)
			{
				this.m_pOutputTaxPercent.m_pValue=l_pPrevious;
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
		finally
		{
			// Unlike InitializeOffices, this switches the events back on whatever their state was
			// before.
			this.m_pOutputTaxPercent.m_bEventsDisabled=false;
		}
	}
	/// <summary>
	/// F2 takes the current line back into the fields to correct it, F3 ends the entry in the fields
	/// as a line, F4 deletes the current line, F12 stores the entry and Escape leaves it.
	/// </summary>
	public void OnKeyDown(System.Object sender,System.Windows.Forms.KeyEventArgs e)
	{
		string st;
		try
		{
			// Each handled key sets Handled, so the key is not processed further. Escape sets
			// DialogResult to Abort, which closes the window when it is shown modally.
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.F2:
					e.Handled=true;
					this.EditRow();
					break;
				case System.Windows.Forms.Keys.F3:
					e.Handled=true;
					this.FinishRow();
					break;
				case System.Windows.Forms.Keys.F4:
					e.Handled=true;
					// F4 removes the current line at once, without asking. InitializeScreen then
					// unlocks the company and office if no lines remain.
					if(this.m_pDataGrid.CurrentRow!=null)
					{
						this.m_pDataGrid.Rows.Remove(this.m_pDataGrid.CurrentRow);
						this.InitializeScreen();
					}
					break;
				case System.Windows.Forms.Keys.F12:
					e.Handled=true;
					this.Submit();
					break;
				case System.Windows.Forms.Keys.Escape:
					e.Handled=true;
					this.DialogResult=System.Windows.Forms.DialogResult.Abort;
					break;
			}
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// A double-click on a line corrects it, as F2 does.
	/// </summary>
	public void OnDoubleClick(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			this.EditRow();
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Moves the current line into the VAT and value fields; m_iDocumentItem keeps its stored item,
	/// so F3 puts the corrected line back as the same item.
	/// </summary>
	public void EditRow()
	{
		string st;
		try
		{
			System.Windows.Forms.DataGridViewRow l_pRow=this.m_pDataGrid.CurrentRow;
			if(l_pRow==null)
			{
				return;
			}
			// A line that was never stored has a null item cell, so m_iDocumentItem becomes null
			// as well.
			this.m_iDocumentItem=l_pRow.Cells["iDocumentItem"].Value as System.ValueType;
			this.m_pOutputTaxPercent.m_pValue=l_pRow.Cells["iOutputTaxPercent"].Value;
			this.m_pTotal.m_pValue=l_pRow.Cells["iTotal"].Value;
			// The line leaves the grid while it is being corrected. Submit sends only the grid's
			// lines, so the line is stored again only after F3 puts it back.
			this.m_pDataGrid.Rows.Remove(l_pRow);
			this.InitializeScreen();
			this.m_pTotal.Focus();
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Adds the VAT rate and service value in the fields as a line and empties the fields.
	/// </summary>
	public void FinishRow()
	{
		string st;
		try
		{
			// The rate is checked before the value, and focus moves to the first missing field.
			if(this.m_pOutputTaxPercent.m_pValue==null)
			{
				CDebug.Show(CTranslator.Translate("WndAddBookTSt_TAXNOTSELECTED","DDV ni izbran."),CDebug.Error);
				this.m_pOutputTaxPercent.Focus();
				return;
			}
			if(this.m_pTotal.m_pValue==null)
			{
				CDebug.Show(CTranslator.Translate("WndAddBookTSt_TOTALEMPTY","Vrednost storitev ni vnesena."),CDebug.Error);
				this.m_pTotal.Focus();
				return;
			}
			// Values are passed positionally in the grid's column order: ids, item, rate, value.
			this.m_pDataGrid.Rows.Add(this.m_iComputer,this.m_iSequence,this.m_iDocumentItem,this.m_pOutputTaxPercent.m_pValue,this.m_pTotal.m_pValue);
			// Only the item and the value are cleared; the rate stays selected for the next line.
			this.m_iDocumentItem=null;
			this.m_pTotal.m_pValue=null;
			this.InitializeScreen();
			this.m_pTotal.Focus();
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// Stores the entry as a closed balance document (iType 7, the type the TSt book reads with the
	/// invoices) of the office on the chosen date, one service item per line with its net value and
	/// VAT worked out from the value with VAT; a new entry is added, a loaded one updated. On
	/// success m_iComputer and m_iSequence hold the stored document and the window closes with OK.
	/// </summary>
	public void Submit()
	{
		string st;
		try
		{
			if(this.m_pCompany.m_pValue==null)
			{
				CDebug.Show(CTranslator.Translate("WndAddBookTSt_COMPANYNOTSELECTED","Podjetje ni izbrano."),CDebug.Error);
				return;
			}
			if(this.m_pOffice.m_pValue==null)
			{
				CDebug.Show(CTranslator.Translate("WndAddBookTSt_OFFICENOTSELECTED","Poslovalnica ni izbrana."),CDebug.Error);
				return;
			}
			if(this.m_pDataGrid.Rows.Count==0)
			{
				CDebug.Show(CTranslator.Translate("WndAddBookTSt_NOROWS","Ni vnosov."),CDebug.Error);
				return;
			}
			// Without both ids the entry is new and goes as AddDocument; otherwise it goes as
			// UpdateDocument with the ids.
			bool l_bAdd=this.m_iComputer==null||this.m_iSequence==null;
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			System.Xml.XmlElement l_pDocument=l_pRequest.CreateElement(l_bAdd?"AddDocument":"UpdateDocument");
			l_pRequest["Packet"].AppendChild(l_pDocument);
			if(!l_bAdd)
			{
				l_pDocument.SetAttribute("iComputer",CXml.ObjToXml(this.m_iComputer));
				l_pDocument.SetAttribute("iSequence",CXml.ObjToXml(this.m_iSequence));
			}
			l_pDocument.SetAttribute("iCompany",CXml.ObjToXml(this.m_pCompany.m_pValue));
			l_pDocument.SetAttribute("iOffice",CXml.ObjToXml(this.m_pOffice.m_pValue));
			l_pDocument.SetAttribute("iType",CXml.ObjToXml(7));
			l_pDocument.SetAttribute("iStatus",CXml.ObjToXml(3));
			// The year is taken from the chosen date, not from today.
			l_pDocument.SetAttribute("iYear",CXml.ObjToXml(this.m_pCreated.Value.Year));
			l_pDocument.SetAttribute("pCreated",CXml.ObjToXml(this.m_pCreated.Value));
			l_pDocument.SetAttribute("sNotice",CXml.ObjToXml(this.m_pNotice.m_pValue));
			System.Decimal l_iDocumentTotal=0;
			System.Decimal l_iDocumentTotalNett=0;
			int l_iNextItem=1;
			foreach(System.Windows.Forms.DataGridViewRow l_pRow in this.m_pDataGrid.Rows)
			{
				// The is-int test skips lines with a null item, which have no number yet.
				if(l_pRow.Cells["iDocumentItem"].Value is int&&(int)l_pRow.Cells["iDocumentItem"].Value>=l_iNextItem)
				{
					l_iNextItem=(int)l_pRow.Cells["iDocumentItem"].Value+1;
				}
			}
			foreach(System.Windows.Forms.DataGridViewRow l_pRow in this.m_pDataGrid.Rows)
			{
				System.Decimal l_iPercent=(System.Decimal)l_pRow.Cells["iOutputTaxPercent"].Value;
				System.Decimal l_iTotal=(System.Decimal)l_pRow.Cells["iTotal"].Value;
				// Net is the value with VAT divided by (1 + rate/100), rounded to 2 decimals, and
				// VAT is the remainder, so net plus VAT always equals the value exactly. Example:
				// 122.00 at 22 gives 100.00 and 22.00; 10.00 at 9.5 gives 9.13 and 0.87.
				System.Decimal l_iTotalNett=System.Math.Round(l_iTotal*100/(100+l_iPercent),2);
				System.Object l_iDocumentItem=l_pRow.Cells["iDocumentItem"].Value;
				if(l_iDocumentItem==null)
				{
					l_iDocumentItem=l_iNextItem++;
				}
				System.Xml.XmlElement l_pItem=l_pRequest.CreateElement("Item");
				l_pItem.SetAttribute("iDocumentItem",CXml.ObjToXml(l_iDocumentItem));
				l_pItem.SetAttribute("bService",CXml.ObjToXml(true));
				l_pItem.SetAttribute("iOutputTaxPercent",CXml.ObjToXml(l_iPercent));
				l_pItem.SetAttribute("iTotalNett",CXml.ObjToXml(l_iTotalNett));
				l_pItem.SetAttribute("iOutputTaxTotal",CXml.ObjToXml(l_iTotal-l_iTotalNett));
				l_pItem.SetAttribute("iTotal",CXml.ObjToXml(l_iTotal));
				l_pDocument.AppendChild(l_pItem);
				l_iDocumentTotal+=l_iTotal;
				l_iDocumentTotalNett+=l_iTotalNett;
			}
			// The document totals add up the rounded line amounts, so they match the sum of the
			// items.
			l_pDocument.SetAttribute("iTotalNett",CXml.ObjToXml(l_iDocumentTotalNett));
			l_pDocument.SetAttribute("iOutputTaxTotal",CXml.ObjToXml(l_iDocumentTotal-l_iDocumentTotalNett));
			l_pDocument.SetAttribute("iTotal",CXml.ObjToXml(l_iDocumentTotal));
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported a refused request; the window stays open with the entry.
			if(l_pReply==null)
			{
				return;
			}
			// For a new entry the reply's Document carries the ids assigned to it, which the
			// caller can read after the window closes.
			if(l_pReply["Packet"]["Document"]!=null)
			{
				this.m_iComputer=CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Document"].GetAttribute("iComputer")) as System.ValueType;
				this.m_iSequence=CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Document"].GetAttribute("iSequence")) as System.ValueType;
			}
			// Setting DialogResult closes the window when it is shown modally.
			this.DialogResult=System.Windows.Forms.DialogResult.OK;
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
	}
	/// <summary>
	/// ReleaseResources runs before the base dispose, and the finally block makes the base dispose
	/// run even if it throws.
	/// </summary>
	protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
	{
		if(disposing)
		{
			try
			{
				this.ReleaseResources();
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
	static CWndAddBookTSt()
	{
	}
}
/// <summary>
/// Holds the values of one row; every field starts null, so a field that was never filled reads as
/// absent, not as zero.
/// </summary>
internal class TBookTStRow
{
	public System.ValueType m_iComputer=null;
	public System.ValueType m_iSequence=null;
	public System.ValueType m_iDocument=null;
	public System.ValueType m_iType=null;
	public System.ValueType m_iOffice=null;
	public System.ValueType m_iStatus=null;
	public System.ValueType m_pCreated=null;
	public System.String m_sDocument=null;
	public System.String m_sDescription=null;
	public System.ValueType m_iTotalNett=null;
	public System.ValueType m_iOutputTaxTotal=null;
	public System.ValueType m_iTotal=null;
	public System.ValueType m_iServicesTotalNett=null;
	public System.ValueType m_iServicesOutputTaxTotal=null;
	public System.ValueType m_iServicesTotal=null;
	public System.ValueType m_iTaxPercent=null;
	public System.Collections.Hashtable m_pTaxes=null;
	public TBookTStRow()
	{
	}
}
