using System;
using System.ComponentModel;
using System.Drawing  ;
using System.Drawing.Drawing2D ;
using System.Drawing.Imaging ;
using System.Drawing.Printing ;
using System.Windows.Forms;

using System.Data.OleDb ;
using System.Data.SqlClient ;

partial class CPageSalesFees : CPage
{
	public static CPageSalesFees m_pInstance = null;

	public CPanel m_pLayout = null;
	public CDataGridView m_pDataGrid = null;
	public CButton m_pTest = null;
    public System.Threading.Mutex m_pMutex = null;

	public CPageSalesFees() : base()
	{
		try
		{
			// Only the first construction builds the page; any later one returns at once and
			// leaves that object with no grid or buttons. Callers should use Instance.
			if(m_pInstance != null)	return;
			// The instance is stored before the controls are built, so if an exception is caught
			// below, Instance still returns this partly built page.
			m_pInstance = this;


			BackColor =
				Color.White;
            Text =
                CTranslator.Translate("PageSalesFees" + "_" + "4ED625A9" , "Provizije")

			;

			// The handler is on the window manager, so it sees keys for every page. OnKeyDown
			// filters them by the selected page.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);
			m_pMutex = new System.Threading.Mutex(); 
			// Create layout
			m_pLayout = new CPanel();
			// The cell id "pDataGrid" is the key used below to place the grid.
			m_pLayout.Initialize(	"<table>"
										+ "<tr height=\"*\">"
										+ "<td width=\"*\" id=\"pDataGrid\">"
										+ "</td>"
										+ "</tr>"
									+ "</table>");
			Controls.Add(m_pLayout);
				// Create data grid view
				m_pDataGrid = new CDataGridView();
				m_pDataGrid.AllowUserToAddRows = false;
				m_pDataGrid.AllowUserToDeleteRows = false;
				m_pDataGrid.AllowUserToResizeRows = false;
				// The grid as a whole is editable, but the code column and the name column are
				// read-only, so only the two formula columns take input.
				m_pDataGrid.ReadOnly = false;
				m_pDataGrid.MultiSelect = true;
				m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
				m_pDataGrid.CellValueChanged += new DataGridViewCellEventHandler(this.OnCellValueChanged);
				m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
                    // Create columns
                    CDataGridViewTextBoxColumn colItem = new CDataGridViewTextBoxColumn(
                                   "iItem",
                                   "iItem",
                                   typeof(int),
                                   null
                           );
                    // This hidden column holds the item key and is not shown to the user.
                    colItem.Visible = false;
                    m_pDataGrid.Columns.Add(colItem);
                    CDataGridViewTextBoxColumn colCipher = new CDataGridViewTextBoxColumn(
									"sCipher",
                                    CTranslator.Translate("PageSalesFees" + "_" + "4ED62CEF"  , "Šifra"),
									typeof(string),
									null
							);
					colCipher.m_bMarked = true;
					colCipher.m_bSortable = true;
					colCipher.Width = 100;
					colCipher.ReadOnly = true;
					m_pDataGrid.Columns.Add(colCipher);
                    CDataGridViewTextBoxColumn colTitle = new CDataGridViewTextBoxColumn(
                                    "sTitle",
                                    CTranslator.Translate("PageSalesFees" + "_" + "4ED62B29"  , "Naziv"),
                                    typeof(string),
                                    null
                            );
                    colTitle.m_bSortable = true;
                    colTitle.Width = 160;
                    colTitle.ReadOnly = true;
                    m_pDataGrid.Columns.Add(colTitle);
					// The column name must stay equal to the entry in Test(); otherwise that
					// column is no longer checked.
					CDataGridViewTextBoxColumn colRedemptionExpression = new CDataGridViewTextBoxColumn(
                                            "sRedemptionExpression",
                                            CTranslator.Translate("PageSalesFees" + "_" + "4ED62B3F"  , "Formula za odkup"),
                                            typeof(string),
                                            null
                                    );
					colRedemptionExpression.Width = 260;
					colRedemptionExpression.m_bSortable = true;
					colRedemptionExpression.ReadOnly = false;
					m_pDataGrid.Columns.Add(colRedemptionExpression);
					// This column is checked by Test() under this exact name.
					CDataGridViewTextBoxColumn colReceiptExpression = new CDataGridViewTextBoxColumn(
                                            "sReceiptExpression",
                                            CTranslator.Translate("PageSalesFees" + "_" + "4ED62B56"  , "Formula za prodajo"),
                                            typeof(string),
                                            null
                                    );
					colReceiptExpression.Width = 260;
					colReceiptExpression.m_bSortable = true;
					colReceiptExpression.ReadOnly = false;
					m_pDataGrid.Columns.Add(colReceiptExpression);
                

				// Create shortcuts
				CPanel pPanel = new CPanel();
				pPanel.Initialize(	"<table bgcolor=\"#808080\">"
										+ "<tr height=\"*\">"
										+ "<td width=\"*\" id=\"pShortcuts\">"
										+ "</td>"
										+ "</tr>"
									+ "</table>");
				m_pShortcutsContainer = pPanel;
					FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
					pShortcuts.Dock = DockStyle.Fill;
					pPanel["pShortcuts"].Controls.Add(pShortcuts);

				// The button gets no key, so it can only be clicked. OnSubmit matches it by
				// reference.
				m_pTest = CWndManager.Instance.AddShortcutButton(pShortcuts, null, CTranslator.Translate("PageSalesFees" + "_" + "4EDBF07A"  , "test formul"));
		}
		catch(Exception pE)
		{
			// Errors are logged, mailed and shown but never rethrown, so the caller gets back a
			// page that may not be fully built.
			string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			// Log the error
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			// Show error message
			CDebug.Show(sError, CDebug.Error);
		}
	}


		public static CPageSalesFees Instance {
			get
			{
				try
				{

					// Create a new page if it does not exist
					if(m_pInstance == null)	m_pInstance = new CPageSalesFees();

				}
				catch(Exception pE)
				{
					string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

					// Log the error
					CDebug.Debug(sError);
					CDebug.Write(sError);
					CDebug.SendMail("Debug report", sError);

					// Show error message
					CDebug.Show(sError, CDebug.Error);
				}

				return m_pInstance;
			}
		}

		/// <summary>
		/// Loads the items with their commission formulas: every item is a row, and the formulas come
		/// from the stored sales fee of the item (both empty when it has none yet).
		/// </summary>
		public override void InitializePage()
		{
			try
			{
				// An open edit is committed (and saved) before the rows are replaced.
				m_pDataGrid.EndEdit();
				m_pDataGrid.Rows.Clear();

				CCommunicationDocument pIn = new CCommunicationDocument();
				pIn["Packet"].AppendChild(pIn.CreateElement("GetItems"));
				pIn["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				pIn["Packet"].AppendChild(pIn.CreateElement("GetSalesFees"));
				CCommunicationDocument pOut = CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// Send has already reported a failed request, and the grid stays empty.
				if(pOut == null)	return;

				// The sales fee of each item, by iItem.
				System.Collections.Hashtable aSalesFees = new System.Collections.Hashtable();
				for(System.Xml.XmlElement pNode = pOut["Packet"].FirstChild as System.Xml.XmlElement; pNode != null; pNode = pNode.NextSibling as System.Xml.XmlElement)
					if(pNode.Name == "SalesFee" && CXml.XmlToObj(typeof(int), pNode.GetAttribute("iItem")) != null)
						aSalesFees[CXml.XmlToObj(typeof(int), pNode.GetAttribute("iItem"))] = pNode;

				// Cells filled before the rows join the grid raise no CellValueChanged, so loading
				// saves nothing back.
				System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
				for(System.Xml.XmlElement pNode = pOut["Packet"].FirstChild as System.Xml.XmlElement; pNode != null; pNode = pNode.NextSibling as System.Xml.XmlElement)
				{
					if(pNode.Name != "Item")	continue;

					object iItem = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iItem"));
					System.Xml.XmlElement pSalesFee = iItem == null ? null : aSalesFees[iItem] as System.Xml.XmlElement;

					DataGridViewRow pRow = new DataGridViewRow();
					pRow.CreateCells(m_pDataGrid,
						iItem,
						CXml.XmlToObj(typeof(string), pNode.GetAttribute("sCipher")) as string,
						CXml.XmlToObj(typeof(string), pNode.GetAttribute("sTitle")) as string,
						pSalesFee == null ? null : CXml.XmlToObj(typeof(string), pSalesFee.GetAttribute("sRedemptionExpression")) as string,
						pSalesFee == null ? null : CXml.XmlToObj(typeof(string), pSalesFee.GetAttribute("sReceiptExpression")) as string);
					aRows.Add(pRow);
				}
				m_pDataGrid.Rows.AddRange(aRows.ToArray());
				m_pDataGrid.Sort(m_pDataGrid.Columns["sCipher"], ListSortDirection.Ascending);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}

		/// <summary>
		/// Edits the formula of the current row in the grid; on the code or the name column the
		/// buy-out formula is edited.
		/// </summary>
		public void Update()
		{
			try
			{
				if(m_pDataGrid.CurrentRow == null)
				{
					CDebug.Show(CTranslator.Translate("PageSalesFees" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
					return;
				}

				if(m_pDataGrid.CurrentCell == null || m_pDataGrid.CurrentCell.ReadOnly)
					m_pDataGrid.CurrentCell = m_pDataGrid.CurrentRow.Cells["sRedemptionExpression"];
				m_pDataGrid.BeginEdit(true);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}

		/// <summary>
		/// Thread body of OnCellValueChanged: stores the formulas of one item (the array iItem,
		/// buy-out formula, sale formula) as its sales fee, updating the stored one or adding it. A
		/// refused write is shown by Send.
		/// </summary>
		public void Save(object pArguments)
		{
			bool bLocked = false;
			try
			{
				object[] aArguments = pArguments as object[];
				object iItem = aArguments[0];
				string sRedemptionExpression = aArguments[1] as string;
				string sReceiptExpression = aArguments[2] as string;

				// The saves of the threads go out one at a time, so that two quick edits of one item
				// never both add its sales fee.
				m_pMutex.WaitOne();
				bLocked = true;

				// The stored sales fee of the item, if any
				CCommunicationDocument pIn = new CCommunicationDocument();
				pIn["Packet"].AppendChild(pIn.CreateElement("GetSalesFees"));
				pIn["Packet"]["GetSalesFees"].SetAttribute("iItem", CXml.ObjToXml(iItem));
				CCommunicationDocument pOut = CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if(pOut == null)	return;
				System.Xml.XmlElement pSalesFee = pOut["Packet"]["SalesFee"];

				string sCommand = pSalesFee == null ? "AddSalesFee" : "UpdateSalesFee";
				pIn = new CCommunicationDocument();
				pIn["Packet"].AppendChild(pIn.CreateElement(sCommand));
				if(pSalesFee != null)
					pIn["Packet"][sCommand].SetAttribute("iSalesFee", pSalesFee.GetAttribute("iSalesFee"));
				pIn["Packet"][sCommand].SetAttribute("iItem", CXml.ObjToXml(iItem));
				pIn["Packet"][sCommand].SetAttribute("sRedemptionExpression", CXml.ObjToXml(sRedemptionExpression));
				pIn["Packet"][sCommand].SetAttribute("sReceiptExpression", CXml.ObjToXml(sReceiptExpression));
				CManager.Send(CManager.m_pSession, pIn, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
			finally
			{
				if(bLocked)	m_pMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// A formula was edited in the grid: the item's formulas are saved at once, on their own
		/// thread.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnCellValueChanged(object pSender, DataGridViewCellEventArgs pEventArgs)
		{
			try
			{
				if(pEventArgs.RowIndex < 0 || pEventArgs.ColumnIndex < 0)	return;

				string sColumn = m_pDataGrid.Columns[pEventArgs.ColumnIndex].Name;
				if(sColumn != "sRedemptionExpression" && sColumn != "sReceiptExpression")	return;

				DataGridViewRow pRow = m_pDataGrid.Rows[pEventArgs.RowIndex];
				if(pRow.Cells["iItem"].Value == null)	return;

				System.Threading.Thread pThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Save));
				pThread.Start(new object[] { pRow.Cells["iItem"].Value, pRow.Cells["sRedemptionExpression"].Value as string, pRow.Cells["sReceiptExpression"].Value as string });
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}

		
		/// <summary>
		/// Initialize toolbars.
		/// </summary>
		public override void InitializeButtons()
		{
			try
			{
				base.InitializeButtons();

			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Fills each formula with 1 for every placeholder, evaluates it, and marks each cell black
		/// or red by whether the result parses as a decimal. For example, "$VALUE * 0.05" becomes
		/// "1 * 0.05" and gives "0.05", which is black. The grid cells themselves are not changed.
		/// </summary>
		public void Test()
		{
			try
			{
				string[] saColumns = new string[] { "sRedemptionExpression", "sReceiptExpression" };
		
				bool bError = false;

				CWndProgress.Show(1000);
				
				for(int u = 0; u < m_pDataGrid.Rows.Count; u++)
				{
					DataGridViewRow pRow = m_pDataGrid.Rows[u];
					
					for(int i = 0; i < saColumns.Length; i++)
					{
						string sColumn = saColumns[i];

						string sExpression = pRow.Cells[sColumn].Value as string;

						// An empty formula is skipped, keeps its colour and does not count as an
						// error.
						if(sExpression == null || sExpression.Equals(""))	continue;

						// Replace is case-sensitive, so a placeholder in any other case stays in
						// the text and goes to the evaluator as it is. Every placeholder is set to
						// 1, so this test checks that a number comes out, not what the number is.
						sExpression = sExpression.Replace("$BONUS", "1");
						sExpression = sExpression.Replace("$DISCOUNT", "1");
						sExpression = sExpression.Replace("$VALUE", "1");

						string sResult = CJScript.Evaluate(sExpression);

						try
						{
							// The en-US culture requires '.' as the decimal point whatever the
							// machine's culture is. The parsed value is not used; only whether
							// parsing succeeds matters. Text such as "NaN" or "Infinity", a null,
							// or a comma decimal all fail and turn the cell red.
							decimal dResult = decimal.Parse(sResult, new System.Globalization.CultureInfo("en-US"));


							// Setting black on success clears the red mark left by an earlier run
							// on a formula that has since been corrected.
							pRow.Cells[sColumn].Style.ForeColor = Color.Black;
							

						}
						catch(Exception)
						{
							pRow.Cells[sColumn].Style.ForeColor = Color.Red;

							// One failure decides the final message, but the loop goes on so that
							// every bad cell gets marked.
							bError = true;
						}
					}
				}
				
				CWndProgress.Hide();
				
				if(bError)
				{
					CDebug.Show(CTranslator.Translate("PageSalesFees" + "_" + "4EDBF334"  , "Test ni uspešen. Najdene so napake v formulah. Označene so z rdečo."), CDebug.Notice);
				}
				else
				{
					CDebug.Show(CTranslator.Translate("PageSalesFees" + "_" + "4EDBF322"  , "Test je uspešen. Ni najdenih napak v formulah."), CDebug.Notice);
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}

		}
		/// <summary>
		/// Key was pressed.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
		{
			try
			{
				// Continue only if the tab is active
				if(pEventArgs.Handled == true || m_pParent == null || m_pParent.SelectedPage != this)	return;
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Something was submitted.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public override void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// Continue only if the tab is active
				if(m_pParent == null || m_pParent.SelectedPage != this)	return;

				// The base handler is still called after Test() has run.
				if(pSender == m_pTest)
				{
					Test();
				}
				base.OnSubmit(pSender, pEventArgs);
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}
		/// <summary>
		/// Double click event occured.
		/// </summary>
		/// <param name="pSender">Object that initiated the event.</param>
		/// <param name="pEventArgs">Event data.</param>
		public void OnDoubleClick(object pSender, EventArgs pEventArgs)
		{
			try
			{


				if(pSender == m_pDataGrid)
				{
					Update();
				}
			}
			catch(Exception pE)
			{
				string sError = pE.Message + "(" + pE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				// Log the error
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);

				// Show error message
				CDebug.Show(sError, CDebug.Error);
			}
		}




	protected override void Dispose(bool bDisposing)
	{
		// Nothing of this page's own is released; the base disposal runs in all cases.
		if(bDisposing)
		{
			try
			{

				
					

			}
			finally
			{
			base.Dispose(true);
			}
		}
		else
		base.Dispose(false);
	}
	
}
