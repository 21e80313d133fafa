internal partial class CWndAddBookTSt:CWindow
{
	public CManager m_pGlobal=null;
	public System.Xml.XmlDocument m_pOptions=null;
	public static CWndAddBookTSt m_pInstance=null;
	public System.ValueType m_iComputer;
	public System.ValueType m_iSequence;
	public CPanel m_pLayout;
	public System.ValueType m_iDocumentItem=null;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pNotice;
	public CComboBox m_pOutputTaxPercent;
	public CTextBox m_pTotal;
	public CDataGridView m_pDataGrid;
	public CWndAddBookTSt()
	{
		bool l_bDone=false;
		try
		{
			// Builds the whole window. Every cell id in the markup below (pCompany, pOffice,
			// pCreated, pNotice, pOutputTaxPercent, pTotal, pDataGrid, pShortcuts) is looked up by
			// name afterwards, so renaming an id means renaming its lookup too.
			this.Size=new System.Drawing.Size(770,590);
			this.Text=CTranslator.Translate("WndAddBookTSt_4BBF1DC0","Ročni vnos v knjigo TSt");
			this.Load+=new System.EventHandler(this.OnLoad);
			this.Shown+=new System.EventHandler(this.OnShown);
			this.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.m_iComputer=null;
			this.m_iSequence=null;
			this.m_pLayout=new CPanel();
			this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" style=\"padding: 2px\"><table cellpadding=\"2px\" cellspacing=\"2px\"><tr height=\"95px\"><td width=\"50%\" valign=\"top\" height=\"50px\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\"><table cellpadding=\"0\" cellspacing=\"0\"><tr height=\"22px\"><td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_COMPANY","Podjetje"))+"</td><td id=\"pCompany\" style=\"width: 200px\"></td></tr><tr height=\"22px\"><td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_OFFICE","Poslovalnica"))+"</td><td id=\"pOffice\" style=\"width: 200px\"></td></tr></table></td><td width=\"50%\" valign=\"top\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\"><table><tr height=\"22px\"><td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_DATE","Datum"))+"</td><td id=\"pCreated\" style=\"width: 200px\"></td></tr><tr height=\"*\"><td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BD0D0D0","Opombe"))+"</td><td width=\"200px\" id=\"pNotice\"></td></tr></table></td></tr><tr height=\"70px\"><td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\"><table cellpadding=\"0px\" cellspacing=\"1px\"><tr height=\"22px\"><td width=\"120px\" style=\"padding-right: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BE97AD7","DDV %"))+"</td><td width=\"100px\" id=\"pOutputTaxPercent\"></td></tr><tr height=\"22px\"><td width=\"120px\" style=\"padding-right: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddBookTSt_4BD0D19D","Vred. storitev"))+"</td><td width=\"100px\" id=\"pTotal\"></td></tr></table></td></tr><tr height=\"*\"><td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
			this.Controls.Add(this.m_pLayout);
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
			// Left-panel buttons flow left to right. The F12 button goes into the right panel,
			// whose flow is RightToLeft, so it sits at the far right edge.
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F2,"popravi vnos");
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F3,"zaključi vnos");
			this.AddShortcutButton(l_pLeft,System.Windows.Forms.Keys.F4,"briši vnos");
			this.AddShortcutButton(l_pRight,System.Windows.Forms.Keys.F12,CTranslator.Translate("WndAddBookTSt_SUBMITLOWER","potrdi"));
			this.m_pCompany=new CComboBox();
			this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany);
			// Only company, office and date are wired to OnValueChanged. Edits to notes, VAT rate
			// or total trigger no reload and no change to which fields are enabled.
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
			this.m_pTotal=new CTextBox(typeof(decimal));
			// N2 shows two decimals with group separators, e.g. 1234.5 appears as 1,234.50 under
			// an English culture.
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
			this.m_pDataGrid.ReadOnly=true;
			this.m_pDataGrid.DoubleClick+=new System.EventHandler(this.OnDoubleClick);
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
			// The three hidden columns are added first, so the visible VAT and total columns sit
			// at indexes 3 and 4. Code that reads cells by index depends on this order.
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
	/// Creates the window on first access and reuses it afterwards. There is no locking, so call
	/// this only from a single thread.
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
	/// Once the grid holds a row, company and office are locked, so every row in the grid shares
	/// the same company and office. Clearing the grid unlocks them again.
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
			// The service value can only be entered after both company and office have a value.
			// With either one null, the total box stays disabled.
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
	/// Focus goes to the first unfilled field in the order company, office, notes. When all three
	/// are filled, focus goes to the date.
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
	/// Each reload runs before InitializeScreen so that InitializeScreen sees the values the reload
	/// left behind.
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
				// Both office and date changes reload the tax rates. Only the office change also
				// refreshes enabled state, because InitializeScreen does not read the date.
				this.InitializeTaxes();
				this.InitializeScreen();
			}
			if(sender==this.m_pCreated)
			{
				// No InitializeScreen call here, since the date plays no part in which fields are
				// enabled.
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
			this.m_pCompany.m_bEventsDisabled=true;
			this.m_pOffice.m_bEventsDisabled=true;
			this.m_pCreated.m_bEventsDisabled=true;
			this.m_pDataGrid.Rows.Clear();
			this.m_iDocumentItem=null;
			this.m_pNotice.m_pValue=null;
			this.m_pTotal.m_pValue=null;
			this.m_pCreated.Value=System.DateTime.Today;
			this.m_pCompany.Items.Clear();
			this.m_pCompany.Items.Add(new CComboBoxItem(null,CTranslator.Translate("WndAddBookTSt_CHOOSECOMPANY","Izberite podjetje")));
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetCompanies"));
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
			this.m_pCompany.SelectedIndex=(this.m_pCompany.Items.Count==2)?1:0;
			System.Xml.XmlElement l_pDocument=null;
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
					l_pDocument=l_pReply["Packet"]["Document"];
				}
			}
			if(l_pDocument!=null)
			{
				System.Object l_iCompany=CXml.XmlToObj(typeof(System.Int32),l_pDocument.GetAttribute("iCompany"));
				if(l_iCompany==null&&l_pDocument["Office"]!=null)
				{
					l_iCompany=CXml.XmlToObj(typeof(System.Int32),l_pDocument["Office"].GetAttribute("iCompany"));
				}
				this.m_pCompany.m_pValue=l_iCompany;
				this.InitializeOffices();
				this.m_pOffice.m_pValue=CXml.XmlToObj(typeof(System.Int32),l_pDocument.GetAttribute("iOffice"));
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
					this.m_pDataGrid.Rows.Add(this.m_iComputer,this.m_iSequence,CXml.XmlToObj(typeof(System.Int32),l_pItem.GetAttribute("iDocumentItem")),CXml.XmlToObj(typeof(System.Decimal),l_pItem.GetAttribute("iOutputTaxPercent")),CXml.XmlToObj(typeof(System.Decimal),l_pItem.GetAttribute("iTotal")));
				}
			}
			else
			{
				this.InitializeOffices();
			}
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
		bool l_bEventsDisabled=this.m_pOffice.m_bEventsDisabled;
		try
		{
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
			System.Object l_pPrevious=this.m_pOutputTaxPercent.m_pValue;
			this.m_pOutputTaxPercent.m_bEventsDisabled=true;
			this.m_pOutputTaxPercent.Items.Clear();
			this.m_pOutputTaxPercent.Items.Add(new CComboBoxItem(null,CTranslator.Translate("WndAddBookTSt_CHOOSETAX","Izberite DDV")));
			if(this.m_pOffice.m_pValue!=null)
			{
				CCommunicationDocument l_pRequest=new CCommunicationDocument();
				l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetOffices"));
				l_pRequest["Packet"]["GetOffices"].SetAttribute("iOffice",CXml.ObjToXml(this.m_pOffice.m_pValue));
				CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
				System.Object l_iRegion=(l_pReply==null||l_pReply["Packet"]["Office"]==null)?null:CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Office"].GetAttribute("iRegion"));
				if(l_iRegion!=null)
				{
					l_pRequest=new CCommunicationDocument();
					l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetTaxes"));
					l_pRequest["Packet"]["GetTaxes"].SetAttribute("iRegion",CXml.ObjToXml(l_iRegion));
					l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
					if(l_pReply!=null)
					{
						System.Collections.Generic.List<System.Decimal> l_aPercents=new System.Collections.Generic.List<System.Decimal>();
						foreach(System.Xml.XmlNode l_pNode in l_pReply["Packet"].ChildNodes)
						{
							System.Xml.XmlElement l_pTax=l_pNode as System.Xml.XmlElement;
							if(l_pTax==null||l_pTax.Name!="Tax")
							{
								continue;
							}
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
			this.m_iDocumentItem=l_pRow.Cells["iDocumentItem"].Value as System.ValueType;
			this.m_pOutputTaxPercent.m_pValue=l_pRow.Cells["iOutputTaxPercent"].Value;
			this.m_pTotal.m_pValue=l_pRow.Cells["iTotal"].Value;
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
			this.m_pDataGrid.Rows.Add(this.m_iComputer,this.m_iSequence,this.m_iDocumentItem,this.m_pOutputTaxPercent.m_pValue,this.m_pTotal.m_pValue);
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
			l_pDocument.SetAttribute("iYear",CXml.ObjToXml(this.m_pCreated.Value.Year));
			l_pDocument.SetAttribute("pCreated",CXml.ObjToXml(this.m_pCreated.Value));
			l_pDocument.SetAttribute("sNotice",CXml.ObjToXml(this.m_pNotice.m_pValue));
			System.Decimal l_iDocumentTotal=0;
			System.Decimal l_iDocumentTotalNett=0;
			int l_iNextItem=1;
			foreach(System.Windows.Forms.DataGridViewRow l_pRow in this.m_pDataGrid.Rows)
			{
				if(l_pRow.Cells["iDocumentItem"].Value is int&&(int)l_pRow.Cells["iDocumentItem"].Value>=l_iNextItem)
				{
					l_iNextItem=(int)l_pRow.Cells["iDocumentItem"].Value+1;
				}
			}
			foreach(System.Windows.Forms.DataGridViewRow l_pRow in this.m_pDataGrid.Rows)
			{
				System.Decimal l_iPercent=(System.Decimal)l_pRow.Cells["iOutputTaxPercent"].Value;
				System.Decimal l_iTotal=(System.Decimal)l_pRow.Cells["iTotal"].Value;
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
			l_pDocument.SetAttribute("iTotalNett",CXml.ObjToXml(l_iDocumentTotalNett));
			l_pDocument.SetAttribute("iOutputTaxTotal",CXml.ObjToXml(l_iDocumentTotal-l_iDocumentTotalNett));
			l_pDocument.SetAttribute("iTotal",CXml.ObjToXml(l_iDocumentTotal));
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported a refused request; the window stays open with the entry.
			if(l_pReply==null)
			{
				return;
			}
			if(l_pReply["Packet"]["Document"]!=null)
			{
				this.m_iComputer=CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Document"].GetAttribute("iComputer")) as System.ValueType;
				this.m_iSequence=CXml.XmlToObj(typeof(System.Int32),l_pReply["Packet"]["Document"].GetAttribute("iSequence")) as System.ValueType;
			}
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
	/// ReleaseResources sits in a try block so base.Dispose(true) still runs if it throws.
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
/// Holds one ledger row. The boxed ValueType fields use null to mean "not set", which a plain value
/// field could not express. Unbox them to the exact stored type or the cast fails.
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
internal partial class CPageBuyerStats:CPage
{
	public static CPageBuyerStats m_pInstance;
	public CPanel m_pLayout;
	public CTreeView m_pBuyerStats;
	public System.Windows.Forms.ContextMenuStrip m_pMenu;
	/// <summary>
	/// Only the first instance registers itself and builds controls. A later construction returns
	/// at once with no layout or menu, so obtain the page through Instance.
	/// </summary>
	public CPageBuyerStats()
	{
		bool l_bDone=false;
		try
		{
			if(CPageBuyerStats.m_pInstance!=null)
			{
				l_bDone=true;
				return;
			}
			// The instance is registered before any control is built. If a later step throws, this
			// partly built page is the one Instance returns.
			CPageBuyerStats.m_pInstance=this;
			this.BackColor=System.Drawing.Color.White;
			this.Text=CTranslator.Translate("PageBuyerStats_500FE306","Stat. kupcev");
			// Subscribes to the main window's KeyDown. OnKeyDown therefore fires for keys pressed
			// on any page and has to filter by the selected page.
			CWndManager.Instance.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.m_pLayout=new CPanel();
			this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pBuyerStats\"></td></tr></table>");
			this.Controls.Add(this.m_pLayout);
			CPanel l_pShortcuts=new CPanel();
			l_pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			this.m_pShortcutsContainer=l_pShortcuts;
			System.Windows.Forms.FlowLayoutPanel l_pFlow=new System.Windows.Forms.FlowLayoutPanel();
			l_pFlow.Dock=System.Windows.Forms.DockStyle.Fill;
			l_pShortcuts["pShortcuts"].Controls.Add(l_pFlow);
			this.m_pMenu=new System.Windows.Forms.ContextMenuStrip();
			this.m_pMenu.Opening+=new System.ComponentModel.CancelEventHandler(this.OnOpening);
			// The Name of each menu item doubles as its lookup key, both in the Items[...]
			// indexers below and for telling items apart. Names must stay unique and match those
			// lookups exactly.
			CToolStripMenuItem c_UpdateValueType;
			c_UpdateValueType=new CToolStripMenuItem();
			c_UpdateValueType.Name="UpdateValueType";
			c_UpdateValueType.Text=CTranslator.Translate("PageBuyerStats_5010EFED","Vrsta vrednosti");
			this.m_pMenu.Items.Add(c_UpdateValueType);
			CToolStripMenuItem c_UpdateValueType_Registry;
			c_UpdateValueType_Registry=new CToolStripMenuItem();
			c_UpdateValueType_Registry.Name="UpdateValueTypeRegistry";
			c_UpdateValueType_Registry.Text=CTranslator.Translate("PageBuyerStats_500FEC41","Šifrant prednastavljenih vrednosti");
			c_UpdateValueType_Registry.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateValueType_Registry);
			CToolStripMenuItem c_UpdateValueType_Integer;
			c_UpdateValueType_Integer=new CToolStripMenuItem();
			c_UpdateValueType_Integer.Name="UpdateValueTypeInteger";
			c_UpdateValueType_Integer.Text=CTranslator.Translate("PageBuyerStats_500FEBB7","Ročni vnos celega števila");
			c_UpdateValueType_Integer.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateValueType_Integer);
			CToolStripMenuItem c_UpdateValueType_Decimal;
			c_UpdateValueType_Decimal=new CToolStripMenuItem();
			c_UpdateValueType_Decimal.Name="UpdateValueTypeDecimal";
			c_UpdateValueType_Decimal.Text=CTranslator.Translate("PageBuyerStats_500FEBB8","Ročni vnos decimalnega števila");
			c_UpdateValueType_Decimal.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateValueType_Decimal);
			CToolStripMenuItem c_UpdateValueType_String;
			c_UpdateValueType_String=new CToolStripMenuItem();
			c_UpdateValueType_String.Name="UpdateValueTypeString";
			c_UpdateValueType_String.Text=CTranslator.Translate("PageBuyerStats_500FEBB9","Ročni vnos besedila");
			c_UpdateValueType_String.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateValueType_String);
			CToolStripMenuItem c_UpdateValueType_Countries;
			c_UpdateValueType_Countries=new CToolStripMenuItem();
			c_UpdateValueType_Countries.Name="UpdateValueTypeCountries";
			c_UpdateValueType_Countries.Text=CTranslator.Translate("PageBuyerStats_500FEC61","Šifrant držav");
			c_UpdateValueType_Countries.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateValueType_Countries);
			// The parent items UpdateValueType, UpdateSort and UpdateNecessary have no Submit
			// handler. Only their sub-items act.
			CToolStripMenuItem c_UpdateSort;
			c_UpdateSort=new CToolStripMenuItem();
			c_UpdateSort.Name="UpdateSort";
			c_UpdateSort.Text=CTranslator.Translate("PageBuyerStats_5028C1CF","Zaporedje prikaza");
			this.m_pMenu.Items.Add(c_UpdateSort);
			CToolStripMenuItem c_UpdateSort_Null;
			c_UpdateSort_Null=new CToolStripMenuItem();
			// The "not set" entry carries null in m_pData. The entries UpdateSort[1] to
			// UpdateSort[10] carry the ints 1 to 10, so null is the only way to clear the order.
			c_UpdateSort_Null.Name="UpdateSort[]";
			c_UpdateSort_Null.Text=CTranslator.Translate("PageBuyerStats_5028CFB9","Ni določen");
			c_UpdateSort_Null.Submit+=new MenuEventHandler(this.OnSubmit);
			c_UpdateSort_Null.m_pData=null;
			(this.m_pMenu.Items["UpdateSort"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateSort_Null);
			for(int i=1;i<=10;i++)
			{
				CToolStripMenuItem c_UpdateSortItem;
				c_UpdateSortItem=new CToolStripMenuItem();
				c_UpdateSortItem.Name="UpdateSort["+i+"]";
				// The label is taken from the same value as m_pData, so the visible number and the
				// stored number always match.
				int n=i;
				c_UpdateSortItem.Text=n.ToString();
				c_UpdateSortItem.Submit+=new MenuEventHandler(this.OnSubmit);
				c_UpdateSortItem.m_pData=i;
				(this.m_pMenu.Items["UpdateSort"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateSortItem);
			}
			CToolStripMenuItem c_UpdateNecessary;
			c_UpdateNecessary=new CToolStripMenuItem();
			c_UpdateNecessary.Name="UpdateNecessary";
			c_UpdateNecessary.Text=CTranslator.Translate("PageBuyerStats_50295DFC","Obveznost vnosa");
			this.m_pMenu.Items.Add(c_UpdateNecessary);
			CToolStripMenuItem c_UpdateNecessary_False;
			c_UpdateNecessary_False=new CToolStripMenuItem();
			c_UpdateNecessary_False.Name="UpdateNecessaryFalse";
			c_UpdateNecessary_False.Text=CTranslator.Translate("PageBuyerStats_50295E46","Vnos ni obvezen");
			c_UpdateNecessary_False.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateNecessary"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateNecessary_False);
			CToolStripMenuItem c_UpdateNecessary_True;
			c_UpdateNecessary_True=new CToolStripMenuItem();
			c_UpdateNecessary_True.Name="UpdateNecessaryTrue";
			c_UpdateNecessary_True.Text=CTranslator.Translate("PageBuyerStats_50295E31","Vnos je obvezen");
			c_UpdateNecessary_True.Submit+=new MenuEventHandler(this.OnSubmit);
			(this.m_pMenu.Items["UpdateNecessary"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateNecessary_True);
			CToolStripMenuItem c_AddBuyerStat;
			c_AddBuyerStat=new CToolStripMenuItem();
			c_AddBuyerStat.Name="AddBuyerStat";
			c_AddBuyerStat.Text=CTranslator.Translate("PageBuyerStats_500FE32D","Dodaj statistiko");
			c_AddBuyerStat.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_AddBuyerStat);
			CToolStripMenuItem c_AddValue;
			c_AddValue=new CToolStripMenuItem();
			c_AddValue.Name="AddValue";
			c_AddValue.Text=null;
			c_AddValue.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_AddValue);
			CToolStripMenuItem c_UpdateBuyerStat;
			c_UpdateBuyerStat=new CToolStripMenuItem();
			c_UpdateBuyerStat.Name="UpdateBuyerStat";
			c_UpdateBuyerStat.Text=CTranslator.Translate("PageBuyerStats_500FE351","Popravi naziv statistike");
			c_UpdateBuyerStat.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_UpdateBuyerStat);
			CToolStripMenuItem c_UpdateValue;
			c_UpdateValue=new CToolStripMenuItem();
			c_UpdateValue.Name="UpdateValue";
			c_UpdateValue.Text=CTranslator.Translate("PageBuyerStats_500FE35B","Popravi vrednost");
			c_UpdateValue.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_UpdateValue);
			CToolStripMenuItem c_DeleteBuyerStat;
			c_DeleteBuyerStat=new CToolStripMenuItem();
			c_DeleteBuyerStat.Name="DeleteBuyerStat";
			c_DeleteBuyerStat.Text=CTranslator.Translate("PageBuyerStats_500FE649","Izbriši statistiko");
			c_DeleteBuyerStat.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_DeleteBuyerStat);
			CToolStripMenuItem c_DeleteValue;
			c_DeleteValue=new CToolStripMenuItem();
			c_DeleteValue.Name="DeleteValue";
			c_DeleteValue.Text=CTranslator.Translate("PageBuyerStats_4D4202EF","Izbriši vrednost");
			c_DeleteValue.Submit+=new MenuEventHandler(this.OnSubmit);
			this.m_pMenu.Items.Add(c_DeleteValue);
			this.m_pBuyerStats=new CTreeView();
			this.m_pBuyerStats.AllowDrop=true;
			this.m_pBuyerStats.NodeMouseClick+=new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
			this.m_pBuyerStats.ContextMenuStrip=this.m_pMenu;
			this.m_pLayout["pBuyerStats"].Controls.Add(this.m_pBuyerStats);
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
	/// Creates the page on first access and reuses it afterwards. There is no locking, so call this
	/// only from a single thread.
	/// </summary>
	public static CPageBuyerStats Instance
	{
		get
		{
			string st;
			try
			{
				if(CPageBuyerStats.m_pInstance==null)
				{
					CPageBuyerStats.m_pInstance=new CPageBuyerStats();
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
			CPageBuyerStats result=CPageBuyerStats.m_pInstance;
			return result;
		}
	}
	public override void InitializePage()
	{
		string st;
		try
		{
			this.InitializeBuyerStats();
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
	public override void InitializeButtons()
	{
		string st;
		try
		{
			base.InitializeButtons();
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
	/// Skips keys that are already handled or that arrive while another page is shown. The handler
	/// is attached to the shared main window, not to this page.
	/// </summary>
	public void OnKeyDown(System.Object sender,System.Windows.Forms.KeyEventArgs e)
	{
		string st;
		try
		{
			if(e.Handled==true||this.m_pParent==null||this.m_pParent.SelectedPage!=this)
			{
				return;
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
	/// The toolbar buttons are shared across pages, so a submit is ignored unless this page is the
	/// selected one. base.OnSubmit runs for every sender that passes that check, including the menu
	/// items.
	/// </summary>
	public override void OnSubmit(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			if(this.m_pParent==null||this.m_pParent.SelectedPage!=this)
			{
				return;
			}
			// Buttons are matched by their toolbar Name. If the Add, Delete or Update names
			// change, these branches silently stop matching.
			if(sender==CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				this.Add();
			}
			if(sender==CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				this.Delete();
			}
			if(sender==CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				this.Update();
			}
			// The context menu's items arrive here too; they are told apart by their Name.
			if(sender is CToolStripMenuItem)
			{
				this.OnMenuSubmit(sender as CToolStripMenuItem);
			}
			base.OnSubmit(sender,e);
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
	/// A right-click does not move the TreeView selection by default. Selecting the clicked node
	/// here makes the context menu act on the node under the pointer, not the one selected earlier.
	/// </summary>
	public void OnNodeMouseClick(System.Object sender,System.Windows.Forms.TreeNodeMouseClickEventArgs e)
	{
		string st;
		try
		{
			if(e.Node!=null)
			{
				this.m_pBuyerStats.SelectedNode=e.Node;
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
	public void OnValueChanged(System.Object sender,System.EventArgs e)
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
	/// How a statistic's value is entered at the sale (iValueType): chosen from the statistic's own
	/// preset values, typed as a whole number, a decimal number or text, or chosen from the countries.
	/// </summary>
	public enum ValueTypes
	{
		Registry=1,
		Integer=2,
		Decimal=3,
		String=4,
		Countries=5
	}
	/// <summary>
	/// Fills the tree: one node per statistic (BuyerStat, by iSort, those without an order last, then
	/// by title), under a statistic with preset values its values (BuyerStatValue, by title). Each
	/// node carries its row in Tag and is named Element[id], so the selection survives the reload.
	/// </summary>
	public void InitializeBuyerStats()
	{
		string st;
		try
		{
			System.String l_sSelected=null;
			if(this.m_pBuyerStats.SelectedNode!=null)
			{
				l_sSelected=this.m_pBuyerStats.SelectedNode.Name;
			}
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetBuyerStats"));
			l_pRequest["Packet"].AppendChild(l_pRequest.CreateElement("GetBuyerStatsValues"));
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			// Send has already reported a failed request; the tree stays as it was.
			if(l_pReply==null)
			{
				return;
			}
			System.Collections.Generic.List<System.Xml.XmlElement> l_aStats=new System.Collections.Generic.List<System.Xml.XmlElement>();
			System.Collections.Generic.List<System.Xml.XmlElement> l_aValues=new System.Collections.Generic.List<System.Xml.XmlElement>();
			foreach(System.Xml.XmlNode l_pNode in l_pReply["Packet"].ChildNodes)
			{
				System.Xml.XmlElement l_pElement=l_pNode as System.Xml.XmlElement;
				if(l_pElement==null)
				{
					continue;
				}
				if(l_pElement.Name=="BuyerStat")
				{
					l_aStats.Add(l_pElement);
				}
				if(l_pElement.Name=="BuyerStatValue")
				{
					l_aValues.Add(l_pElement);
				}
			}
			l_aStats.Sort(delegate(System.Xml.XmlElement a,System.Xml.XmlElement b)
			{
				System.Object l_iSortA=CXml.XmlToObj(typeof(System.Int32),a.GetAttribute("iSort"));
				System.Object l_iSortB=CXml.XmlToObj(typeof(System.Int32),b.GetAttribute("iSort"));
				if(l_iSortA!=null&&l_iSortB==null)
				{
					return -1;
				}
				if(l_iSortA==null&&l_iSortB!=null)
				{
					return 1;
				}
				if(l_iSortA!=null&&(int)l_iSortA!=(int)l_iSortB)
				{
					return ((int)l_iSortA).CompareTo((int)l_iSortB);
				}
				return System.String.Compare(a.GetAttribute("sTitle"),b.GetAttribute("sTitle"),System.StringComparison.CurrentCultureIgnoreCase);
			});
			l_aValues.Sort(delegate(System.Xml.XmlElement a,System.Xml.XmlElement b)
			{
				return System.String.Compare(a.GetAttribute("sTitle"),b.GetAttribute("sTitle"),System.StringComparison.CurrentCultureIgnoreCase);
			});
			this.m_pBuyerStats.BeginUpdate();
			this.m_pBuyerStats.Nodes.Clear();
			foreach(System.Xml.XmlElement l_pStat in l_aStats)
			{
				System.Windows.Forms.TreeNode l_pStatNode=new System.Windows.Forms.TreeNode(CXml.XmlToObj(typeof(System.String),l_pStat.GetAttribute("sTitle")) as System.String);
				l_pStatNode.Name="BuyerStat["+l_pStat.GetAttribute("iBuyerStat")+"]";
				l_pStatNode.Tag=l_pStat;
				this.m_pBuyerStats.Nodes.Add(l_pStatNode);
				// Only a statistic chosen from preset values shows them; the values of the other
				// types are entered at the sale.
				if(!System.Object.Equals(CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iValueType")),(int)ValueTypes.Registry))
				{
					continue;
				}
				foreach(System.Xml.XmlElement l_pValue in l_aValues)
				{
					if(!System.Object.Equals(CXml.XmlToObj(typeof(System.Int32),l_pValue.GetAttribute("iBuyerStat")),CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iBuyerStat"))))
					{
						continue;
					}
					System.Windows.Forms.TreeNode l_pValueNode=new System.Windows.Forms.TreeNode(CXml.XmlToObj(typeof(System.String),l_pValue.GetAttribute("sTitle")) as System.String);
					l_pValueNode.Name="BuyerStatValue["+l_pValue.GetAttribute("iBuyerStatValue")+"]";
					l_pValueNode.Tag=l_pValue;
					l_pStatNode.Nodes.Add(l_pValueNode);
				}
			}
			this.m_pBuyerStats.ExpandAll();
			this.m_pBuyerStats.EndUpdate();
			this.SelectNode(l_sSelected);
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
	/// Selects the node named sName (BuyerStat[id] or BuyerStatValue[id]), when the tree has it.
	/// </summary>
	public void SelectNode(System.String sName)
	{
		string st;
		try
		{
			if(sName==null)
			{
				return;
			}
			System.Windows.Forms.TreeNode[] l_aNodes=this.m_pBuyerStats.Nodes.Find(sName,true);
			if(l_aNodes.Length>0)
			{
				this.m_pBuyerStats.SelectedNode=l_aNodes[0];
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
	/// The statistic of the selected node: the node's own row, or its parent's when a value is
	/// selected; null when nothing is selected.
	/// </summary>
	public System.Xml.XmlElement SelectedBuyerStat()
	{
		System.Windows.Forms.TreeNode l_pNode=this.m_pBuyerStats.SelectedNode;
		while(l_pNode!=null)
		{
			System.Xml.XmlElement l_pElement=l_pNode.Tag as System.Xml.XmlElement;
			if(l_pElement!=null&&l_pElement.Name=="BuyerStat")
			{
				return l_pElement;
			}
			l_pNode=l_pNode.Parent;
		}
		return null;
	}
	/// <summary>
	/// Asks for a title in the input window, prefilled with sValue; null when it was cancelled.
	/// An empty title is refused with the message sEmpty and gives null too.
	/// </summary>
	public System.String InputTitle(System.String sDescription,System.String sValue,System.String sEmpty)
	{
		string st;
		try
		{
			CWndInput.Instance.SetDefaults();
			CWndInput.Instance.m_bEnterSubmit=true;
			CWndInput.Instance.m_pType=typeof(System.String);
			CWndInput.Instance.m_bMultiLine=false;
			CWndInput.Instance.m_bCapsLock=false;
			CWndInput.Instance.m_pValue=sValue;
			CWndInput.Instance.m_sDescription=sDescription;
			if(CWndInput.Instance.ShowDialog()!=System.Windows.Forms.DialogResult.OK)
			{
				return null;
			}
			System.String l_sTitle=CWndInput.Instance.m_pValue as System.String;
			if(l_sTitle==null||l_sTitle.Trim()=="")
			{
				CDebug.Show(sEmpty,CDebug.Error);
				return null;
			}
			return l_sTitle.Trim();
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
		return null;
	}
	/// <summary>
	/// Sends one command (AddBuyerStat, UpdateBuyerStatValue ...) and reloads the tree; the row the
	/// server answered with (or sSelect, for a delete) is selected afterwards. False when the
	/// request failed, which Send has already reported.
	/// </summary>
	public bool SendAndReload(System.Xml.XmlElement pCommand,System.String sRow,System.String sSelect)
	{
		string st;
		try
		{
			CCommunicationDocument l_pRequest=pCommand.OwnerDocument as CCommunicationDocument;
			l_pRequest["Packet"].AppendChild(pCommand);
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			if(l_pReply==null)
			{
				return false;
			}
			if(sRow!=null&&l_pReply["Packet"][sRow]!=null)
			{
				sSelect=sRow+"["+l_pReply["Packet"][sRow].GetAttribute("i"+sRow)+"]";
			}
			this.InitializeBuyerStats();
			this.SelectNode(sSelect);
			return true;
		}
		catch(System.Exception exc)
		{
			st=exc.Message+"("+exc.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace;
			CDebug.Debug(st);
			CDebug.Write(st);
			CDebug.SendMail("Debug report",st);
			CDebug.Show(st,CDebug.Error);
		}
		return false;
	}
	/// <summary>
	/// Adds a statistic: its title is asked for; it starts with preset values, no display order and
	/// an optional entry.
	/// </summary>
	public void Add()
	{
		string st;
		try
		{
			System.String l_sTitle=this.InputTitle(CTranslator.Translate("PageBuyerStats_TITLEINPUT","Vnesite naziv statistike"),null,CTranslator.Translate("PageBuyerStats_TITLEEMPTY","Naziv statistike ni vnesen."));
			if(l_sTitle==null)
			{
				return;
			}
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			System.Xml.XmlElement l_pCommand=l_pRequest.CreateElement("AddBuyerStat");
			l_pCommand.SetAttribute("sTitle",CXml.ObjToXml(l_sTitle));
			l_pCommand.SetAttribute("iValueType",CXml.ObjToXml((int)ValueTypes.Registry));
			l_pCommand.SetAttribute("iSort",CXml.ObjToXml(null));
			l_pCommand.SetAttribute("bNecessary",CXml.ObjToXml(false));
			this.SendAndReload(l_pCommand,"BuyerStat",null);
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
	/// Adds a preset value to the selected statistic, which must be one chosen from preset values.
	/// </summary>
	public void AddValue()
	{
		string st;
		try
		{
			System.Xml.XmlElement l_pStat=this.SelectedBuyerStat();
			if(l_pStat==null)
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_STATNOTSELECTED","Statistika ni izbrana."),CDebug.Error);
				return;
			}
			if(!System.Object.Equals(CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iValueType")),(int)ValueTypes.Registry))
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_NOREGISTRY","Statistika nima šifranta prednastavljenih vrednosti."),CDebug.Error);
				return;
			}
			System.String l_sTitle=this.InputTitle(CTranslator.Translate("PageBuyerStats_VALUEINPUT","Vnesite vrednost"),null,CTranslator.Translate("PageBuyerStats_VALUEEMPTY","Vrednost ni vnesena."));
			if(l_sTitle==null)
			{
				return;
			}
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			System.Xml.XmlElement l_pCommand=l_pRequest.CreateElement("AddBuyerStatValue");
			l_pCommand.SetAttribute("iBuyerStat",l_pStat.GetAttribute("iBuyerStat"));
			l_pCommand.SetAttribute("sTitle",CXml.ObjToXml(l_sTitle));
			this.SendAndReload(l_pCommand,"BuyerStatValue",null);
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
	/// Renames the selected statistic or value.
	/// </summary>
	public new void Update()
	{
		string st;
		try
		{
			System.Xml.XmlElement l_pRow=(this.m_pBuyerStats.SelectedNode==null)?null:this.m_pBuyerStats.SelectedNode.Tag as System.Xml.XmlElement;
			if(l_pRow==null)
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_STATNOTSELECTED","Statistika ni izbrana."),CDebug.Error);
				return;
			}
			System.String l_sTitle;
			if(l_pRow.Name=="BuyerStat")
			{
				l_sTitle=this.InputTitle(CTranslator.Translate("PageBuyerStats_TITLEINPUT","Vnesite naziv statistike"),CXml.XmlToObj(typeof(System.String),l_pRow.GetAttribute("sTitle")) as System.String,CTranslator.Translate("PageBuyerStats_TITLEEMPTY","Naziv statistike ni vnesen."));
			}
			else
			{
				l_sTitle=this.InputTitle(CTranslator.Translate("PageBuyerStats_VALUEINPUT","Vnesite vrednost"),CXml.XmlToObj(typeof(System.String),l_pRow.GetAttribute("sTitle")) as System.String,CTranslator.Translate("PageBuyerStats_VALUEEMPTY","Vrednost ni vnesena."));
			}
			if(l_sTitle==null)
			{
				return;
			}
			this.UpdateRow(l_pRow,"sTitle",l_sTitle);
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
	/// Stores pRow (a BuyerStat or BuyerStatValue) again with one attribute changed; the other
	/// attributes go as they are, since the update replaces the whole row.
	/// </summary>
	public void UpdateRow(System.Xml.XmlElement pRow,System.String sAttribute,System.Object pValue)
	{
		string st;
		try
		{
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			System.Xml.XmlElement l_pCommand=l_pRequest.CreateElement("Update"+pRow.Name);
			foreach(System.Xml.XmlAttribute l_pAttribute in pRow.Attributes)
			{
				l_pCommand.SetAttribute(l_pAttribute.Name,l_pAttribute.Value);
			}
			l_pCommand.SetAttribute(sAttribute,CXml.ObjToXml(pValue));
			this.SendAndReload(l_pCommand,pRow.Name,null);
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
	/// Deletes the selected statistic, with its preset values, or the selected value, once the
	/// question is answered yes.
	/// </summary>
	public void Delete()
	{
		string st;
		try
		{
			System.Windows.Forms.TreeNode l_pNode=this.m_pBuyerStats.SelectedNode;
			System.Xml.XmlElement l_pRow=(l_pNode==null)?null:l_pNode.Tag as System.Xml.XmlElement;
			if(l_pRow==null)
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_STATNOTSELECTED","Statistika ni izbrana."),CDebug.Error);
				return;
			}
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			System.Xml.XmlElement l_pCommand;
			System.String l_sSelect=null;
			if(l_pRow.Name=="BuyerStat")
			{
				if(CDebug.Question(CTranslator.Translate("PageBuyerStats_DELETESTATQUESTION","Ali ste prepričani, da želite izbrisati statistiko?"),CDebug.Warning,false)==false)
				{
					return;
				}
				// The values go first, in the same packet, so none is left without its statistic.
				foreach(System.Windows.Forms.TreeNode l_pValueNode in l_pNode.Nodes)
				{
					System.Xml.XmlElement l_pValue=l_pValueNode.Tag as System.Xml.XmlElement;
					System.Xml.XmlElement l_pDeleteValue=l_pRequest.CreateElement("DeleteBuyerStatValue");
					l_pDeleteValue.SetAttribute("iBuyerStatValue",l_pValue.GetAttribute("iBuyerStatValue"));
					l_pRequest["Packet"].AppendChild(l_pDeleteValue);
				}
				l_pCommand=l_pRequest.CreateElement("DeleteBuyerStat");
				l_pCommand.SetAttribute("iBuyerStat",l_pRow.GetAttribute("iBuyerStat"));
			}
			else
			{
				if(CDebug.Question(CTranslator.Translate("PageBuyerStats_DELETEVALUEQUESTION","Ali ste prepričani, da želite izbrisati vrednost?"),CDebug.Warning,false)==false)
				{
					return;
				}
				l_pCommand=l_pRequest.CreateElement("DeleteBuyerStatValue");
				l_pCommand.SetAttribute("iBuyerStatValue",l_pRow.GetAttribute("iBuyerStatValue"));
				// After deleting a value its statistic stays selected.
				l_sSelect=l_pNode.Parent.Name;
			}
			this.SendAndReload(l_pCommand,null,l_sSelect);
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
	/// The context menu's items, told apart by their Name: the value type, display order and
	/// obligation of the selected statistic, and adding, renaming and deleting statistics and values.
	/// </summary>
	public void OnMenuSubmit(CToolStripMenuItem pItem)
	{
		string st;
		try
		{
			System.Xml.XmlElement l_pStat=this.SelectedBuyerStat();
			switch(pItem.Name)
			{
				case "AddBuyerStat":
					this.Add();
					return;
				case "AddValue":
					this.AddValue();
					return;
				case "UpdateBuyerStat":
				case "UpdateValue":
					this.Update();
					return;
				case "DeleteBuyerStat":
				case "DeleteValue":
					this.Delete();
					return;
			}
			if(l_pStat==null)
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_STATNOTSELECTED","Statistika ni izbrana."),CDebug.Error);
				return;
			}
			switch(pItem.Name)
			{
				case "UpdateValueTypeRegistry":
					this.UpdateRow(l_pStat,"iValueType",(int)ValueTypes.Registry);
					return;
				case "UpdateValueTypeInteger":
					this.UpdateRow(l_pStat,"iValueType",(int)ValueTypes.Integer);
					return;
				case "UpdateValueTypeDecimal":
					this.UpdateRow(l_pStat,"iValueType",(int)ValueTypes.Decimal);
					return;
				case "UpdateValueTypeString":
					this.UpdateRow(l_pStat,"iValueType",(int)ValueTypes.String);
					return;
				case "UpdateValueTypeCountries":
					this.UpdateRow(l_pStat,"iValueType",(int)ValueTypes.Countries);
					return;
				case "UpdateNecessaryFalse":
					this.UpdateRow(l_pStat,"bNecessary",false);
					return;
				case "UpdateNecessaryTrue":
					this.UpdateRow(l_pStat,"bNecessary",true);
					return;
			}
			// UpdateSort[] .. UpdateSort[10] carry the order (null for none) in m_pData.
			if(pItem.Name.StartsWith("UpdateSort["))
			{
				this.UpdateRow(l_pStat,"iSort",pItem.m_pData);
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
	/// Offers what fits the selected node: for a statistic its settings (checked as they are),
	/// rename, delete and, with preset values, adding a value; for a value rename and delete; adding
	/// a statistic always.
	/// </summary>
	public void OnOpening(System.Object sender,System.ComponentModel.CancelEventArgs e)
	{
		string st;
		try
		{
			System.Xml.XmlElement l_pRow=(this.m_pBuyerStats.SelectedNode==null)?null:this.m_pBuyerStats.SelectedNode.Tag as System.Xml.XmlElement;
			System.Xml.XmlElement l_pStat=this.SelectedBuyerStat();
			bool l_bStat=l_pRow!=null&&l_pRow.Name=="BuyerStat";
			bool l_bValue=l_pRow!=null&&l_pRow.Name=="BuyerStatValue";
			System.Object l_iValueType=(l_pStat==null)?null:CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iValueType"));
			this.m_pMenu.Items["UpdateValueType"].Visible=l_bStat;
			this.m_pMenu.Items["UpdateSort"].Visible=l_bStat;
			this.m_pMenu.Items["UpdateNecessary"].Visible=l_bStat;
			this.m_pMenu.Items["UpdateBuyerStat"].Visible=l_bStat;
			this.m_pMenu.Items["DeleteBuyerStat"].Visible=l_bStat;
			this.m_pMenu.Items["UpdateValue"].Visible=l_bValue;
			this.m_pMenu.Items["DeleteValue"].Visible=l_bValue;
			this.m_pMenu.Items["AddValue"].Visible=System.Object.Equals(l_iValueType,(int)ValueTypes.Registry);
			if(l_pStat!=null)
			{
				this.m_pMenu.Items["AddValue"].Text=CTranslator.Translate("PageBuyerStats_ADDVALUE","Dodaj vrednost")+" ("+l_pStat.GetAttribute("sTitle")+")";
				System.Object l_iSort=CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iSort"));
				System.Object l_bNecessary=CXml.XmlToObj(typeof(System.Boolean),l_pStat.GetAttribute("bNecessary"));
				foreach(System.Windows.Forms.ToolStripItem l_pItem in (this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems)
				{
					(l_pItem as CToolStripMenuItem).Checked=l_pItem.Name=="UpdateValueType"+System.Enum.GetName(typeof(ValueTypes),l_iValueType==null?0:l_iValueType);
				}
				foreach(System.Windows.Forms.ToolStripItem l_pItem in (this.m_pMenu.Items["UpdateSort"] as CToolStripMenuItem).DropDownItems)
				{
					(l_pItem as CToolStripMenuItem).Checked=System.Object.Equals((l_pItem as CToolStripMenuItem).m_pData,l_iSort);
				}
				((this.m_pMenu.Items["UpdateNecessary"] as CToolStripMenuItem).DropDownItems["UpdateNecessaryTrue"] as CToolStripMenuItem).Checked=System.Object.Equals(l_bNecessary,true);
				((this.m_pMenu.Items["UpdateNecessary"] as CToolStripMenuItem).DropDownItems["UpdateNecessaryFalse"] as CToolStripMenuItem).Checked=!System.Object.Equals(l_bNecessary,true);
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
	/// ReleaseResources sits in a try block so base.Dispose(true) still runs if it throws.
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
	static CPageBuyerStats()
	{
	}
}
