internal partial class CPageBuyerStats:CPage
{
	/// <summary>
	/// The one page that Instance hands out; the constructor sets it before building any control,
	/// so a second constructor call sees it and returns at once.
	/// </summary>
	public static CPageBuyerStats m_pInstance;
	public CPanel m_pLayout;
	public CTreeView m_pBuyerStats;
	public System.Windows.Forms.ContextMenuStrip m_pMenu;
	public CPageBuyerStats()
	{
		// Stays false only if something escapes both the try and the catch below, which are the
		// only paths that set it; the finally then disposes the half-built page.
		bool l_bDone=false;
		try
		{
			// When a page already exists, this object returns without a title, tree or menu, and
			// it is not disposed, because l_bDone is set first.
			if(CPageBuyerStats.m_pInstance!=null)
			{
				l_bDone=true;
				return;
			}
			CPageBuyerStats.m_pInstance=this;
			this.BackColor=System.Drawing.Color.White;
			this.Text=CTranslator.Translate("PageBuyerStats_500FE306","Stat. kupcev");
			// The window manager's KeyDown is shared by all pages, which is why OnKeyDown first
			// checks that this page is the one selected.
			CWndManager.Instance.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.m_pLayout=new CPanel();
			// A one-cell layout whose cell id "pBuyerStats" is where the tree is put at the end of
			// the constructor.
			this.m_pLayout.Initialize("<table><tr height=\"*\"><td width=\"*\" id=\"pBuyerStats\"></td></tr></table>");
			this.Controls.Add(this.m_pLayout);
			CPanel l_pShortcuts=new CPanel();
			l_pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			// The grey shortcut panel goes to the inherited m_pShortcutsContainer field and is not
			// added to this page's Controls; only an empty flow panel is placed in it.
			this.m_pShortcutsContainer=l_pShortcuts;
			System.Windows.Forms.FlowLayoutPanel l_pFlow=new System.Windows.Forms.FlowLayoutPanel();
			l_pFlow.Dock=System.Windows.Forms.DockStyle.Fill;
			l_pShortcuts["pShortcuts"].Controls.Add(l_pFlow);
			this.m_pMenu=new System.Windows.Forms.ContextMenuStrip();
			// OnOpening shows, hides and checks these items for the selected node each time the
			// menu opens.
			this.m_pMenu.Opening+=new System.ComponentModel.CancelEventHandler(this.OnOpening);
			CToolStripMenuItem c_UpdateValueType;
			c_UpdateValueType=new CToolStripMenuItem();
			// Names are the keys: OnMenuSubmit dispatches on them and OnOpening finds items by
			// them, so a renamed item silently stops working.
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
			CToolStripMenuItem c_UpdateSort;
			c_UpdateSort=new CToolStripMenuItem();
			c_UpdateSort.Name="UpdateSort";
			c_UpdateSort.Text=CTranslator.Translate("PageBuyerStats_5028C1CF","Zaporedje prikaza");
			this.m_pMenu.Items.Add(c_UpdateSort);
			CToolStripMenuItem c_UpdateSort_Null;
			c_UpdateSort_Null=new CToolStripMenuItem();
			// "UpdateSort[]" with null data means no display order; OnMenuSubmit only tests the
			// "UpdateSort[" prefix and sends m_pData as the new iSort.
			c_UpdateSort_Null.Name="UpdateSort[]";
			c_UpdateSort_Null.Text=CTranslator.Translate("PageBuyerStats_5028CFB9","Ni določen");
			c_UpdateSort_Null.Submit+=new MenuEventHandler(this.OnSubmit);
			c_UpdateSort_Null.m_pData=null;
			(this.m_pMenu.Items["UpdateSort"] as CToolStripMenuItem).DropDownItems.Add(c_UpdateSort_Null);
			// Orders 1 to 10 are offered. Each item holds its number boxed in m_pData, and
			// OnOpening compares that with the parsed iSort. For example, iSort "3" checks
			// "UpdateSort[3]", and an order of 11 leaves no item checked.
			for(int i=1;i<=10;i++)
			{
				CToolStripMenuItem c_UpdateSortItem;
				c_UpdateSortItem=new CToolStripMenuItem();
				c_UpdateSortItem.Name="UpdateSort["+i+"]";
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
			// It has no text yet; OnOpening sets it each time to the translated label followed by
			// the statistic's title in parentheses.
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
			// The node under the mouse becomes selected on any button, including the right one, so
			// the menu's commands act on the clicked node.
			this.m_pBuyerStats.NodeMouseClick+=new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnNodeMouseClick);
			this.m_pBuyerStats.ContextMenuStrip=this.m_pMenu;
			// The tree goes into the layout cell whose id is "pBuyerStats", named in the table at
			// the top.
			this.m_pLayout["pBuyerStats"].Controls.Add(this.m_pBuyerStats);
			l_bDone=true;
		}
		catch(System.Exception exc)
		{
			string st;
			// The same report is built in every handler of this page: the message and the
			// exception's stack, then the current call stack, sent to the debug output, the log, a
			// mail and a message box.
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
				// Disposal is called on the base so that this page's own Dispose does not run
				// ReleaseResources for an unfinished object.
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
	public static CPageBuyerStats Instance
	{
		get
		{
			string st;
			try
			{
				// Creates the page lazily. The constructor itself stores this into m_pInstance, so
				// the assignment here writes the same object again.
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
			// This may still be null if creating the page threw past the constructor's own catch.
			CPageBuyerStats result=CPageBuyerStats.m_pInstance;
			return result;
		}
	}
	public override void InitializePage()
	{
		string st;
		try
		{
			// Preparing the page only reloads the tree from the server; the menu and the layout
			// already exist from the constructor.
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
	public void OnKeyDown(System.Object sender,System.Windows.Forms.KeyEventArgs e)
	{
		string st;
		try
		{
			// This only skips keys already handled and keys that arrive while another page is
			// shown; no key is acted on after that.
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
	public override void OnSubmit(System.Object sender,System.EventArgs e)
	{
		string st;
		try
		{
			// The toolbar and the context menu both reach this handler; when another page is
			// selected the event is ignored here and is not passed to base.OnSubmit.
			if(this.m_pParent==null||this.m_pParent.SelectedPage!=this)
			{
				return;
			}
			// Toolbar buttons are told apart by reference, against the shared toolbar's controls
			// named "Add", "Delete" and "Update".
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
				// Calls this page's Update, which hides the inherited Update, because the call
				// goes through this class.
				this.Update();
			}
			// The context menu's items arrive here too; they are told apart by their Name.
			if(sender is CToolStripMenuItem)
			{
				this.OnMenuSubmit(sender as CToolStripMenuItem);
			}
			// The base handler runs for every sender once the page is selected, after this page's
			// own action.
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
	public void OnNodeMouseClick(System.Object sender,System.Windows.Forms.TreeNodeMouseClickEventArgs e)
	{
		string st;
		try
		{
			// The argument can carry no node; the selection is then left as it was.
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
		/// <summary>
		/// These numbers are what iValueType stores. The member names must match the endings of the
		/// "UpdateValueType…" menu items, because OnOpening builds the item name from Enum.GetName.
		/// </summary>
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
			// The selected node's Name (BuyerStat[id] or BuyerStatValue[id]) is kept so SelectNode
			// can find the same row after Nodes.Clear.
			System.String l_sSelected=null;
			if(this.m_pBuyerStats.SelectedNode!=null)
			{
				l_sSelected=this.m_pBuyerStats.SelectedNode.Name;
			}
			CCommunicationDocument l_pRequest=new CCommunicationDocument();
			// Both lists are asked for in one packet and one round trip; the reply's Packet holds
			// BuyerStat and BuyerStatValue elements mixed, and they are split by element name
			// below.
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
			// Statistics with an order come first, ascending, and ties and those without order go
			// by title, ignoring case. Example: orders 2, none, 1 give 1, 2, none.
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
				// Both orders are known here, since either being null has returned above; equal
				// orders fall through to the title.
				if(l_iSortA!=null&&(int)l_iSortA!=(int)l_iSortB)
				{
					return ((int)l_iSortA).CompareTo((int)l_iSortB);
				}
				return System.String.Compare(a.GetAttribute("sTitle"),b.GetAttribute("sTitle"),System.StringComparison.CurrentCultureIgnoreCase);
			});
			// The values are sorted once as a whole; the filter per statistic below keeps that
			// order, so each statistic's values appear by title.
			l_aValues.Sort(delegate(System.Xml.XmlElement a,System.Xml.XmlElement b)
			{
				return System.String.Compare(a.GetAttribute("sTitle"),b.GetAttribute("sTitle"),System.StringComparison.CurrentCultureIgnoreCase);
			});
			// BeginUpdate keeps the tree from repainting while it is cleared and rebuilt;
			// EndUpdate below must follow even when there are no rows.
			this.m_pBuyerStats.BeginUpdate();
			this.m_pBuyerStats.Nodes.Clear();
			foreach(System.Xml.XmlElement l_pStat in l_aStats)
			{
				System.Windows.Forms.TreeNode l_pStatNode=new System.Windows.Forms.TreeNode(CXml.XmlToObj(typeof(System.String),l_pStat.GetAttribute("sTitle")) as System.String);
				// The node name uses the raw attribute text, the same form SendAndReload and
				// Delete build, so Nodes.Find can locate it.
				l_pStatNode.Name="BuyerStat["+l_pStat.GetAttribute("iBuyerStat")+"]";
				l_pStatNode.Tag=l_pStat;
				this.m_pBuyerStats.Nodes.Add(l_pStatNode);
				// Only a statistic chosen from preset values shows them; the values of the other
				// types are entered at the sale.
				if(!System.Object.Equals(CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iValueType")),(int)ValueTypes.Registry))
				{
					continue;
				}
				// Every value is checked against every statistic with preset values. A value whose
				// statistic is missing or of another type gets no node.
				foreach(System.Xml.XmlElement l_pValue in l_aValues)
				{
					// The ids are compared as parsed integers, so "7" and "07" would match, and
					// two ids that do not parse both give null and also count as equal.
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
			// Expanding shows every value under its statistic before the saved selection is
			// restored.
			this.m_pBuyerStats.ExpandAll();
			this.m_pBuyerStats.EndUpdate();
			// When the saved row no longer exists, for example after it was deleted, Find returns
			// nothing and no node stays selected.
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
			// Search all levels, so value nodes under statistics are found too; only the first
			// match is used.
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
		// A value node's row is a BuyerStatValue, so the loop climbs to its parent statistic. A
		// node without an XmlElement in Tag is passed over the same way.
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
			// CWndInput is one shared window, so every setting is reset first; settings left by
			// another page would otherwise carry over.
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
			// Blanks count as empty, so "   " is refused; otherwise the trimmed text is returned,
			// for example "  North " gives "North".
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
		// An exception in the window also gives null, which callers treat as a cancelled input.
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
			// The command must have been created by a CCommunicationDocument; it is appended after
			// anything already in that Packet, so Delete's value deletions go first.
			CCommunicationDocument l_pRequest=pCommand.OwnerDocument as CCommunicationDocument;
			l_pRequest["Packet"].AppendChild(pCommand);
			CCommunicationDocument l_pReply=CManager.Send(CManager.m_pSession,l_pRequest,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
			if(l_pReply==null)
			{
				return false;
			}
			// The reply's first child with the row's name gives the new selection. For example,
			// sRow "BuyerStat" and a reply row iBuyerStat="42" give "BuyerStat[42]".
			if(sRow!=null&&l_pReply["Packet"][sRow]!=null)
			{
				sSelect=sRow+"["+l_pReply["Packet"][sRow].GetAttribute("i"+sRow)+"]";
			}
			// The reload is a second request. It restores the old selection first, and sSelect,
			// when set, replaces it afterwards.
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
			// Every value goes through CXml.ObjToXml, the same conversion whose output
			// CXml.XmlToObj parses on reload.
			l_pCommand.SetAttribute("sTitle",CXml.ObjToXml(l_sTitle));
			l_pCommand.SetAttribute("iValueType",CXml.ObjToXml((int)ValueTypes.Registry));
			l_pCommand.SetAttribute("iSort",CXml.ObjToXml(null));
			l_pCommand.SetAttribute("bNecessary",CXml.ObjToXml(false));
			// The new statistic is selected afterwards, when the reply returns its BuyerStat row.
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
			// It is refused for the other value types, whose values are typed at the sale. The
			// tree would not show such a value anyway.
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
			// The statistic id is copied as the raw attribute text from the loaded row.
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
			// The row may be a statistic or a value; the name of its element picks the prompt
			// below.
			System.Xml.XmlElement l_pRow=(this.m_pBuyerStats.SelectedNode==null)?null:this.m_pBuyerStats.SelectedNode.Tag as System.Xml.XmlElement;
			if(l_pRow==null)
			{
				CDebug.Show(CTranslator.Translate("PageBuyerStats_STATNOTSELECTED","Statistika ni izbrana."),CDebug.Error);
				return;
			}
			System.String l_sTitle;
			if(l_pRow.Name=="BuyerStat")
			{
				// The current title is parsed from the row and offered as the prefilled text.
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
			// Only the title changes; UpdateRow sends the row's other attributes unchanged.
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
			// The command name follows the row's element name: BuyerStat gives UpdateBuyerStat and
			// BuyerStatValue gives UpdateBuyerStatValue.
			System.Xml.XmlElement l_pCommand=l_pRequest.CreateElement("Update"+pRow.Name);
			foreach(System.Xml.XmlAttribute l_pAttribute in pRow.Attributes)
			{
				// All attributes are copied as raw text, the id included, which tells the server
				// which row to replace.
				l_pCommand.SetAttribute(l_pAttribute.Name,l_pAttribute.Value);
			}
			// Setting the attribute again overwrites the copied one. For example,
			// UpdateRow(stat,"iSort",3) sends the old row with iSort set to ObjToXml(3).
			l_pCommand.SetAttribute(sAttribute,CXml.ObjToXml(pValue));
			// Passing the row's name makes SendAndReload select the row the server answers with.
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
			// It stays null for a deleted statistic, so after the reload the vanished row is not
			// found and nothing is selected.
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
			// sRow is null because a delete returns no row to select.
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
			// The commands that need a statistic act on the selected node's statistic, so a change
			// made with a value selected goes to that value's parent.
			System.Xml.XmlElement l_pStat=this.SelectedBuyerStat();
			// These commands find their own selection and report their own errors, so they run
			// before the check that a statistic is selected.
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
					// Switching to preset values does not create any; switching away leaves the
					// stored values, and the tree hides them.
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
			// Both are read: l_pRow is the node's own row and decides the item set, and l_pStat is
			// its statistic, which is the parent when a value is selected.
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
			// This follows the statistic, so adding a value is offered with a preset-value
			// statistic selected and also with one of its values selected.
			this.m_pMenu.Items["AddValue"].Visible=System.Object.Equals(l_iValueType,(int)ValueTypes.Registry);
			if(l_pStat!=null)
			{
				this.m_pMenu.Items["AddValue"].Text=CTranslator.Translate("PageBuyerStats_ADDVALUE","Dodaj vrednost")+" ("+l_pStat.GetAttribute("sTitle")+")";
				System.Object l_iSort=CXml.XmlToObj(typeof(System.Int32),l_pStat.GetAttribute("iSort"));
				System.Object l_bNecessary=CXml.XmlToObj(typeof(System.Boolean),l_pStat.GetAttribute("bNecessary"));
				// GetName turns the stored number into a member name. For example, 3 gives
				// "Decimal", which checks "UpdateValueTypeDecimal". A missing type becomes 0,
				// which names no member, so no item is checked.
				foreach(System.Windows.Forms.ToolStripItem l_pItem in (this.m_pMenu.Items["UpdateValueType"] as CToolStripMenuItem).DropDownItems)
				{
					(l_pItem as CToolStripMenuItem).Checked=l_pItem.Name=="UpdateValueType"+System.Enum.GetName(typeof(ValueTypes),l_iValueType==null?0:l_iValueType);
				}
				// The boxed m_pData and the parsed iSort compare by value, and two nulls are
				// equal, so "Ni določen" is checked when no order is stored.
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
	protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
	{
		if(disposing)
		{
			try
			{
				// ReleaseResources runs inside a try, and the base is disposed in the finally even
				// if it throws.
				this.ReleaseResources();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			// Without disposing, only the base's own cleanup runs.
			base.Dispose(false);
		}
	}
	static CPageBuyerStats()
	{
	}
}
