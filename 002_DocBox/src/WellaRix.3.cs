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
