using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

/* DOCUMENT FIELDS:
 * 1. iComputer int
 * 2. iSequence int
 * 
 * CREATE COMMUNICATION DOCUMENT FIELDS:
 * 1. iComputer int
 * 2. iSequence int
 */
partial class CWndAddGiveBack : CWindow
{
	//----------------------------------------
	// INSTANCE
	//----------------------------------------
	public static CWndAddGiveBack m_pInstance;
	//----------------------------------------
	//VARIABLES
	//----------------------------------------
	public ValueType m_iComputer;
	public ValueType m_iSequence;
	//----------------------------------------
	//CONTROLS
	//----------------------------------------
	public CPanel m_pLayout;
	//ITEM DETAIL
	public ValueType m_iDocumentItem;
	public ValueType m_iItem;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CTextBox m_pItemSearch;
	//DOCUMENT ITEM HEADER
	public CTextBox m_pAmount;
	public CTextBox m_pValue;
	//DOCUMENT ITEM HEADER
	public CTextBox m_pNotice;
	public CDateTimePicker m_pCreated;
	//DATA GRID
	public CDataGridView m_pDataGrid;
	//PARTNER
	public ValueType m_iPartner;
	public CTextBox m_pPartnerSearch;
	public CTextBox m_pSourceDocument;
	public Hashtable m_pCompanies;
	//----------------------------------------
	//CONSTRUCTOR, DESTRUCTOR, SINGLETON
	//----------------------------------------
	//--------
	//CONSTRUCTOR
	//--------
	public CWndAddGiveBack() : base()
	{
		// bOK decides in the finally block whether the window is disposed.
		bool bOK = false;

		try
		{
			//----------
			//VARIABLES
			//----------
			if (m_pInstance != null) { bOK = true; return; }
			m_pInstance			= this;
			//--------
			//WINDOW
			//--------
			this.Size			= new System.Drawing.Size(770, 590);
			this.Text			= CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF1DDB", "Vračilo dobavitelju"); //<TRANSLATION ID="WndAddGiveBack_4BBF1DDB">Add give back</TRANSLATION>
			//--------
			//EVENTS
			//--------
			this.Load			+= new EventHandler(this.OnLoad);
			this.Shown			+= new EventHandler(this.OnShown);
			this.KeyDown		+= new KeyEventHandler(this.OnKeyDown);
			//----------
			//ATTRIBUTES
			//----------
			this.m_iComputer	= null;
			this.m_iSequence	= null;
			//----------
			//CONTROLS
			//----------
			this.m_pLayout		= new CPanel();
			// The id attributes in this markup are the keys later passed to the m_pLayout indexer,
			// such as "pCompany", "pPartner[Search]" and "pShortcuts". Renaming one on either side
			// breaks the lookup.
			this.m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"140px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "COMPANY", "Podjetje")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_COMPANY">Company</TRANSLATION>
												"<td id=\"pCompany\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "OFFICE", "Poslovalnica")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_OFFICE">Office</TRANSLATION>
												"<td id=\"pOffice\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "STORAGE", "Skladišče")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_STORAGE">Storage</TRANSLATION>
												"<td id=\"pStorage\" style=\"width: 200px\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"44px\">" +
												"<td width=\"*\">" +
													"<table cellpadding=\"0\" cellspacing=\"0px\">" +
														"<tr height=\"22px\">" +
															"<td width=\"110px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "SUPPLIER", "Dobavitelj")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_SUPPLIER">Supplier</TRANSLATION>
															"<td width=\"180px\" id=\"pPartner[Search]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"35px\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D1CC", "D.Š.:")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D1CC">ID No:</TRANSLATION>
															"<td width=\"80px\" id=\"pPartner[Id]\"></td>" +
															"<td width=\"50px\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D1CF", "Naslov:")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D1CF">Address:</TRANSLATION>
															"<td width=\"*\" id=\"pPartner[Address]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "DATE", "Datum")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_DATE">Date</TRANSLATION>
												"<td id=\"pCreated\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D07F", "Št. dokumenta")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D07F">Document no.</TRANSLATION>
												"<td id=\"pSourceDocument\" style=\"width: 120px\"></td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D087", "Opombe")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D087">Notice</TRANSLATION>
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
															"<td width=\"55px\" style=\"padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "ITEM", "Artikel")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_ITEM">Item</TRANSLATION>
															"<td width=\"180px\" id=\"pItem[Search]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "CIPHER", "Šifra")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_CIPHER">Cipher</TRANSLATION>
															"<td width=\"90px\" id=\"pItem[Cipher]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "UNIT", "Enota")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_UNIT">Unit</TRANSLATION>
															"<td width=\"50px\" id=\"pItem[Unit]\"></td>" +
															"<td width=\"90px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D0A0", "Izstop. DDV")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D0A0">Output Tax</TRANSLATION>
															"<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D0A4", "Zaloga")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D0A4">Stock</TRANSLATION>
															"<td width=\"70px\" id=\"pItem[Stock]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"50px\">" +
												"<td width=\"*\">" +
													"<table cellspacing=\"1px\">" +
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D0AA", "MP cena")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D0AA">RP price</TRANSLATION>
															"<td width=\"85px\" id=\"pValue\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddGiveBack" + "_" + "4BD0D0AD", "Količina")) + "</td>" + //<TRANSLATION ID="WndAddGiveBack_4BD0D0AD">Amount</TRANSLATION>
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
			this.Controls.Add(this.m_pLayout);
			//----
            //SHORTCUTS
            //----
            {
				CPanel pShortcuts		= new CPanel();
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
							"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
						"</tr>" +
					"</table>");
				this.m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
				FlowLayoutPanel pLeft	= new FlowLayoutPanel();
				pLeft.Dock				= DockStyle.Fill;
				pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);
				FlowLayoutPanel pRight	= new FlowLayoutPanel();
				pRight.Dock				= DockStyle.Fill;
				// Right-to-left flow keeps the close button against the right edge.
				pRight.FlowDirection	= FlowDirection.RightToLeft;
				pShortcuts["pShortcutsRight"].Controls.Add(pRight);
				//BUTTONS
				this.AddShortcutButton(pLeft, Keys.F2, CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF2134", "popravi art.")); //<TRANSLATION ID="WndAddGiveBack_4BBF2134">Edit item</TRANSLATION>
				this.AddShortcutButton(pLeft, Keys.F3, CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF2136", "zaključi art.")); //<TRANSLATION ID="WndAddGiveBack_4BBF2136">Finish item</TRANSLATION>
				this.AddShortcutButton(pLeft, Keys.F4, CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF2138", "briši art.")); //<TRANSLATION ID="WndAddGiveBack_4BBF2138">Erase item</TRANSLATION>
				CButton bClose					= this.AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF213B", "zapri vra.")); //<TRANSLATION ID="WndAddGiveBack_4BBF213B">Close give back</TRANSLATION>
				// Only the close button is marked selectable; the three item shortcuts are not.
				bClose.m_bSelectable	= true;
            }
			//ITEM DETAIL
			this.m_pCompany				= new CComboBox();
			this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany); this.m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pOffice				= new CComboBox();
			this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice); this.m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pStorage				= new CComboBox();
			this.m_pLayout["pStorage"].Controls.Add(this.m_pStorage); this.m_pStorage.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pItemSearch			= new CTextBox(typeof(string));
			this.m_pLayout["pItem[Search]"].Controls.Add(this.m_pItemSearch); this.m_pItemSearch.m_bSelectAll = true; this.m_pItemSearch.ValueChanged += new EventHandler(this.OnValueChanged);
			//DOCUMENT ITEM HEADER
			this.m_pSourceDocument		= new CTextBox(typeof(string));
			this.m_pLayout["pSourceDocument"].Controls.Add(this.m_pSourceDocument); this.m_pSourceDocument.ValueChanged += new EventHandler(this.OnValueChanged);

			this.m_pAmount				= new CTextBox(typeof(decimal));
			// Amount accepts and shows four decimals, while the price field uses two.
			this.m_pAmount.m_sFormat	= "N4";
			this.m_pLayout["pAmount"].Controls.Add(this.m_pAmount);
			this.m_pValue				= new CTextBox(typeof(decimal));
			this.m_pValue.Enabled		= false;//must be calculated
			this.m_pValue.m_sFormat		= "N2";
			this.m_pLayout["pValue"].Controls.Add(this.m_pValue);
			this.m_pCreated				= new CDateTimePicker();
			// The date starts at the local time at which the window is constructed.
			this.m_pCreated.Value		= DateTime.Now;
			this.m_pLayout["pCreated"].Controls.Add(this.m_pCreated);
			this.m_pNotice				= new CTextBox(typeof(string));
			this.m_pNotice.Height		= 60;
			this.m_pNotice.Multiline	= true;
			this.m_pLayout["pNotice"].Controls.Add(this.m_pNotice); this.m_pNotice.ValueChanged += new EventHandler(this.OnValueChanged);
			//PARTNER
			this.m_pPartnerSearch		= new CTextBox(typeof(string));
			this.m_pLayout["pPartner[Search]"].Controls.Add(this.m_pPartnerSearch); this.m_pPartnerSearch.m_bSelectAll = true; this.m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);
			//DATA GRID
			this.m_pDataGrid			= new CDataGridView();
			this.m_pDataGrid.Dock		= DockStyle.Fill;
			// The grid is display only: rows cannot be added, removed or edited in it directly.
			this.m_pDataGrid.AllowUserToAddRows		= false;
			this.m_pDataGrid.AllowUserToDeleteRows	= false;
			this.m_pDataGrid.AllowUserToResizeRows	= false;
			this.m_pDataGrid.ReadOnly = true;
			this.m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);
			this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
			//DATA GRID COLUMNS
			{
				CDataGridViewTextBoxColumn gridColumn;
				//COLUMN - CORRECTION ITEM
				gridColumn					= new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
				gridColumn.Visible			= false;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION COMPUTER
				gridColumn					= new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
				gridColumn.Visible			= false;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION SEQUENCE
				gridColumn					= new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
				gridColumn.Visible			= false;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION DOCUMENT ITEM
				gridColumn					= new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
				gridColumn.Visible			= false;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION CIPHER
				gridColumn					= new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddGiveBack" + "_" + "CIPHER", "Šifra"), typeof(string), null); //<TRANSLATION ID="WndAddGiveBack_CIPHER">Cipher</TRANSLATION>
				gridColumn.m_bMarked		= true;
				gridColumn.Width			= 100;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION TITLE
				gridColumn					= new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddGiveBack" + "_" + "ITEM", "Artikel"), typeof(string), null); //<TRANSLATION ID="WndAddGiveBack_ITEM">Item</TRANSLATION>
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION VALUE
				gridColumn					= new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF26A3", "MP cena"), typeof(decimal), "N4"); //<TRANSLATION ID="WndAddGiveBack_4BBF26A3">RP price</TRANSLATION>
				gridColumn.Width			= 80;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION AMOUNT
				gridColumn					= new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF26A6", "Količina"), typeof(decimal), "N4"); //<TRANSLATION ID="WndAddGiveBack_4BBF26A6">Amount</TRANSLATION>
				gridColumn.Width			= 80;
				this.m_pDataGrid.Columns.Add(gridColumn);
				//COLUMN - CORRECTION TOTAL
				gridColumn					= new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF26A9", "Znesek"), typeof(decimal), "N2"); //<TRANSLATION ID="WndAddGiveBack_4BBF26A9">Total</TRANSLATION>
				gridColumn.Width			= 80;
				this.m_pDataGrid.Columns.Add(gridColumn);
			}

			bOK = true;
		}
		catch (Exception exc)
		{
			//DECLARATIONS
			string sOutput;
			//PROCESSING
			sOutput = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			// Errors are logged, mailed and shown instead of rethrown, so construction always
			// returns an object.
			CDebug.Debug(sOutput);
			CDebug.Write(sOutput);
			CDebug.SendMail("Debug report", sOutput);
			CDebug.Show(sOutput, CDebug.Error);
			bOK = true;
		}
		finally
		{	
			if (!bOK)
			{
				base.Dispose(true);
			}
		}
	}
	//----------------------------------------
	//METHODS - PRIVATE
	//----------------------------------------
	private void ReleaseResources()
	{
		//DECLARATIONS
		string sOutput;
		
		try
		{
		}
		catch (Exception exc)
		{
			//DECLARATIONS
			string sError;
			//PROCESSING
			sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	//----------------------------------------
	//METHODS - PROPERTIES
	//----------------------------------------
	//--------
	//METHODS - PROPERTIES - INSTANCE
	//--------
	public static CWndAddGiveBack Instance
	{
		get
		{
			//DECLARATIONS
			string sOutput;
			
			// Creates the window on first access and hands back the same object on every later
			// access.
			try
			{
				//PROCESSING
				if (m_pInstance == null)
				{
					// The constructor already stores itself in m_pInstance, so this assignment
					// repeats the same value.
					m_pInstance		= new CWndAddGiveBack();
				}
			}
			catch (Exception exc)
			{
				//DECLARATIONS
				string sError;
				//PROCESSING
				sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}
			//RETURN
			return CWndAddGiveBack.m_pInstance;
		}
	}
	//----------------------------------------
	//METHODS - PUBLIC - INITIALIZE
	//----------------------------------------
	public void InitializeScreen()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//REORDER DATA GRID
			{
				//if there are no rows
				if (this.m_pDataGrid.Rows.Count == 0)
				{
					// With an empty grid, company and office stay editable only while both
					// m_iComputer and m_iSequence are null. Once either is set they are locked,
					// and only storage and supplier remain open.
					if (this.m_iComputer == null && this.m_iSequence == null)
					{
						this.m_pCompany.Enabled		= true;
						this.m_pOffice.Enabled		= true;
					}
					else
					{
						this.m_pCompany.Enabled		= false;
						this.m_pOffice.Enabled		= false;
					}
					this.m_pStorage.Enabled			= true;
					this.m_pPartnerSearch.Enabled	= true;
				}
				//else
				else
				{
					// Once the grid holds any row, company, office, storage and supplier search
					// are all locked.
					this.m_pCompany.Enabled			= false;
					this.m_pOffice.Enabled			= false;
					this.m_pStorage.Enabled			= false;
					this.m_pPartnerSearch.Enabled	= false;
				}
			}
			//REORDER CREATE CORRECTION
			{
				//if storage is not set
				if (this.m_pCompany.m_pValue == null || this.m_pOffice.m_pValue == null || this.m_pStorage.m_pValue == null)
				{
					this.m_pItemSearch.Enabled = false;
					this.m_pPartnerSearch.Enabled = false;
					this.m_pSourceDocument.Enabled = false;
					this.m_pCreated.Enabled = false;
					this.m_pNotice.Enabled = false;
				}
				//else
				else
				{
					this.m_pItemSearch.Enabled = true;
					// This block runs after the grid block, so the supplier search state set here
					// replaces the one chosen there.
					this.m_pPartnerSearch.Enabled = true;
					this.m_pSourceDocument.Enabled = true;
					this.m_pCreated.Enabled = true;
					this.m_pNotice.Enabled = true;
				}
			}
			//REORDER ITEM DETAIL
			{
				// Amount can be entered only after an item is chosen, that is, when m_iItem is not
				// null.
				if (this.m_iItem == null)
				{
					this.m_pAmount.Enabled		= false;
				}
				else
				{
					this.m_pAmount.Enabled		= true;
				}
			}
		}
		catch (Exception exc)
		{
			//DECLARATIONS
			string sError;
			//PROCESSING
			sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public void InitializePartner()
	{
		//DECLARATIONS
				string sOutput;

		try
		{
			//CLEAR PARTNER
			{
				//DISABLE EVENTS
				this.m_pPartnerSearch.m_bEventsDisabled = true;
				//SET VALUE
				this.m_pPartnerSearch.m_pValue = null;
				//ENABLE EVENTS
				this.m_pPartnerSearch.m_bEventsDisabled = false;
				//SET CONTROLS
				this.m_pLayout["pPartner[Id]"].Label.Text = "";
				// The labels are cleared before the lookup, so they stay empty when m_iPartner is
				// null or the request fails.
				this.m_pLayout["pPartner[Address]"].Label.Text = "";
			}
			//IF PARTNER IS SET
			if (this.m_iPartner != null)
			{
				//DECLARATIONS
				XmlElement xePartner;
				//CREATE DOCUMENT
				CCommunicationDocument doc = new CCommunicationDocument();
				// The request is Packet/GetPartners with an iPartner attribute, and the reply is
				// read from Packet/Partner.
				doc["Packet"].AppendChild(doc.CreateElement("GetPartners"));
				doc["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(this.m_iPartner));
				//SEND DOCUMENT
				CCommunicationDocument response = (CCommunicationDocument)CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false);
				//PROCESS RESPONSE
				{
					//GET PARTNER
					xePartner = response["Packet"]["Partner"];
					//SET CONTROLS
					{
						//DECLARATIONS
						string sTitle;
						string sAddress;
						string sCity;
						//GET VALUES
						sTitle = (string)CXml.XmlToObj(typeof(string), xePartner.Attributes["sTitle"].Value);
						sAddress = (string)CXml.XmlToObj(typeof(string), xePartner.Attributes["sAddress"].Value);
						sCity = (string)CXml.XmlToObj(typeof(string), xePartner.Attributes["sCity"].Value);
						//FILL CONTROLS

						//DISABLE EVENTS
						this.m_pPartnerSearch.m_bEventsDisabled = true;
						//SET VALUE
						this.m_pPartnerSearch.m_pValue = sTitle;
						//ENABLE EVENTS
						this.m_pPartnerSearch.m_bEventsDisabled = false;

						//LABEL - ID
						this.m_pLayout["pPartner[Id]"].Label.Text = (string)CXml.XmlToObj(typeof(string), xePartner.Attributes["sId"].Value);
						//LABEL - ADDRESS
						this.m_pLayout["pPartner[Address]"].Label.Text = sAddress + ", " + sCity;
					}
				}
			}
			//INITIALIZE SCREEN
			this.InitializeScreen();
		}
		catch (Exception exc)
		{
			//DECLARATIONS
			string sError;
			//PROCESSING
			sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	//----------------------------------------
	//METHODS - PUBLIC - EVENTS
	//----------------------------------------
	public void OnShown(object sender, EventArgs e)
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//FOCUS
			//if the company is not set
			if (this.m_pCompany.m_pValue == null)
			{
				this.m_pCompany.Focus();
			}
			//else if the office is not set
			else if (this.m_pOffice.m_pValue == null)
			{
				this.m_pOffice.Focus();
			}
			//else if the storage is not set
			else if (this.m_pStorage.m_pValue == null)
			{
				this.m_pStorage.Focus();
			}
			//else if the partner is not set
			else if (this.m_iPartner == null)
			{
				this.m_pPartnerSearch.Focus();
			}
				//else if the source document is not set
			else if (this.m_pSourceDocument.m_pValue == null || this.m_pSourceDocument.m_pValue.Equals(""))
			{
				this.m_pSourceDocument.Focus();
				//else if the notice is not set
			}
			else if (this.m_pNotice.m_pValue == null || this.m_pNotice.m_pValue.Equals(""))
			{
				this.m_pNotice.Focus();
			}
			//else
			else
			{
				this.m_pItemSearch.Focus();
			}
		}
		catch (Exception exc)
		{
			//DECLARATIONS
			string sError;
			//PROCESSING
			sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	//----------------------------------------
	//METHODS - OVERRIDES
	//----------------------------------------
	protected override void Dispose(bool disposing)
	{
		//DISPOSE OF YOURSELF
		if (disposing)
		{
			//THIS
			try
			{
				this.ReleaseResources();
			}
			//BASE
			finally
			{
				base.Dispose(true);
			}
		}
		//DON'T DISPOSE
		else
		{
			// On the finalizer path only the base class is called, and ReleaseResources is
			// skipped.
			base.Dispose(false);
		}
	}
}
