/*
 * Builds a return-to-supplier stock document in one window: a header of company, office, storage,
 * supplier, date, source document number and notice, plus a grid of item lines with price, amount
 * and total. OnLoad resets every control and fills the company, office and storage lists through
 * Get. If both m_iComputer and m_iSequence are set, it then reads that stored document, and it
 * finishes by showing the supplier and the item. Keys drive the work: Return in a search box opens
 * the item or supplier selector, F2, F3 and F4 edit, finish and remove grid lines, and F12
 * validates and sends the whole document. After each change InitializeScreen runs again to lock or
 * open controls, based on the header choices and on whether the grid holds rows. One window object
 * is shared through the static m_pInstance, so every open starts from the reset done in OnLoad.
 */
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
	/// <summary>
	/// m_iComputer and m_iSequence together are the key of the stored document. With either one
	/// null, F12 sends AddDocument. With both set, OnLoad reads that document and F12 sends
	/// UpdateDocument. After a successful save both hold the key the server returned.
	/// </summary>
	public ValueType m_iSequence;
	//----------------------------------------
	//CONTROLS
	//----------------------------------------
	public CPanel m_pLayout;
	//ITEM DETAIL
	public ValueType m_iDocumentItem;
	/// <summary>
	/// m_iItem is the item shown in the detail row, and null means none is chosen, which keeps the
	/// amount box disabled. m_iDocumentItem is set only while a grid line taken with F2 is being
	/// changed, so that F3 replaces that line instead of adding one.
	/// </summary>
	public ValueType m_iItem;
	/// <summary>
	/// Company, office and storage form a chain: a change in one refills the lists below it through
	/// OnValueChanged.
	/// </summary>
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	/// <summary>
	/// Free text typed here is used as the search term for CWndItems when Return is pressed. After
	/// a choice it shows the item's title.
	/// </summary>
	public CTextBox m_pItemSearch;
	//DOCUMENT ITEM HEADER
	public CTextBox m_pAmount;
	/// <summary>
	/// The retail price of the chosen item, filled only by InitializeItem. FinishItem copies it
	/// into the line as its price.
	/// </summary>
	public CTextBox m_pValue;
	//DOCUMENT ITEM HEADER
	public CTextBox m_pNotice;
	/// <summary>
	/// Its year is also sent as iYear when the document is stored.
	/// </summary>
	public CDateTimePicker m_pCreated;
	//DATA GRID
	public CDataGridView m_pDataGrid;
	//PARTNER
	public ValueType m_iPartner;
	/// <summary>
	/// m_iPartner is the chosen supplier's id, while this box only holds the search text or the
	/// supplier's title. Typing into the box after a choice clears m_iPartner again.
	/// </summary>
	public CTextBox m_pPartnerSearch;
	/// <summary>
	/// Sent as sSourceDocument. It is not required for saving, but OnShown focuses it while it is
	/// empty.
	/// </summary>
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
			// The instance is registered before any control is built, so Instance hands back this
			// object even if building the layout throws. A second construction while an instance
			// exists returns early and builds nothing.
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
			// OnShown runs each time the window appears and moves the focus to the first header
			// field still empty.
			this.Shown			+= new EventHandler(this.OnShown);
			// OnKeyDown maps Return, F2, F3, F4 and F12 to the search selectors, the line editing
			// methods and saving.
			this.KeyDown		+= new KeyEventHandler(this.OnKeyDown);
			//----------
			//ATTRIBUTES
			//----------
			this.m_iComputer	= null;
			// Both keys start as null, so a fresh window creates a new document unless the caller
			// sets them before the window loads.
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
			// The layout panel holds every cell looked up later by id, so it must be added and
			// initialized before any control is placed into a cell.
			this.Controls.Add(this.m_pLayout);
			//----
            //SHORTCUTS
            //----
            {
				// A nested layout splits the status bar into a left strip for the line shortcuts
				// and a fixed 200px right strip for closing.
				CPanel pShortcuts		= new CPanel();
				pShortcuts.Initialize(
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
							"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
						"</tr>" +
					"</table>");
				// pShortcuts is a cell of the outer layout, while pShortcutsLeft and
				// pShortcutsRight are looked up in the nested panel.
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
				// F12 saves through UpdateDocument and closes only when saving succeeds.
				CButton bClose					= this.AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddGiveBack" + "_" + "4BBF213B", "zapri vra.")); //<TRANSLATION ID="WndAddGiveBack_4BBF213B">Close give back</TRANSLATION>
				// Only the close button is marked selectable; the three item shortcuts are not.
				bClose.m_bSelectable	= true;
            }
			//ITEM DETAIL
			this.m_pCompany				= new CComboBox();
			// A changed company refills the offices and storages and then reruns InitializeScreen.
			this.m_pLayout["pCompany"].Controls.Add(this.m_pCompany); this.m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pOffice				= new CComboBox();
			// A changed office refills only the storages.
			this.m_pLayout["pOffice"].Controls.Add(this.m_pOffice); this.m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pStorage				= new CComboBox();
			// A changed storage reloads the item so that its stock is the stock of the new
			// storage.
			this.m_pLayout["pStorage"].Controls.Add(this.m_pStorage); this.m_pStorage.ValueChanged += new EventHandler(this.OnValueChanged);
			this.m_pItemSearch			= new CTextBox(typeof(string));
			// m_bSelectAll is set on the item search box. Once an item is chosen, any edit of the
			// text drops it, so the box never shows a title that disagrees with m_iItem.
			this.m_pLayout["pItem[Search]"].Controls.Add(this.m_pItemSearch); this.m_pItemSearch.m_bSelectAll = true; this.m_pItemSearch.ValueChanged += new EventHandler(this.OnValueChanged);
			//DOCUMENT ITEM HEADER
			this.m_pSourceDocument		= new CTextBox(typeof(string));
			// OnValueChanged has no branch for this sender, so edits here change nothing else on
			// the screen.
			this.m_pLayout["pSourceDocument"].Controls.Add(this.m_pSourceDocument); this.m_pSourceDocument.ValueChanged += new EventHandler(this.OnValueChanged);

			// The amount box has no ValueChanged handler. Its value is read only when F3 runs
			// FinishItem.
			this.m_pAmount				= new CTextBox(typeof(decimal));
			// Amount accepts and shows four decimals, while the price field uses two.
			this.m_pAmount.m_sFormat	= "N4";
			this.m_pLayout["pAmount"].Controls.Add(this.m_pAmount);
			this.m_pValue				= new CTextBox(typeof(decimal));
			this.m_pValue.Enabled		= false;//must be calculated
			this.m_pValue.m_sFormat		= "N2";
			this.m_pLayout["pValue"].Controls.Add(this.m_pValue);
			// The user may change the date, and InitializeDocument overwrites it with the stored
			// date when one is present.
			this.m_pCreated				= new CDateTimePicker();
			// The date starts at the local time at which the window is constructed.
			this.m_pCreated.Value		= DateTime.Now;
			this.m_pLayout["pCreated"].Controls.Add(this.m_pCreated);
			this.m_pNotice				= new CTextBox(typeof(string));
			// A 60px multi-line box, so the notice can span several lines.
			this.m_pNotice.Height		= 60;
			this.m_pNotice.Multiline	= true;
			this.m_pLayout["pNotice"].Controls.Add(this.m_pNotice); this.m_pNotice.ValueChanged += new EventHandler(this.OnValueChanged);
			//PARTNER
			this.m_pPartnerSearch		= new CTextBox(typeof(string));
			// As with the item box, editing the supplier text after a choice clears m_iPartner and
			// the id and address labels.
			this.m_pLayout["pPartner[Search]"].Controls.Add(this.m_pPartnerSearch); this.m_pPartnerSearch.m_bSelectAll = true; this.m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);
			//DATA GRID
			this.m_pDataGrid			= new CDataGridView();
			this.m_pDataGrid.Dock		= DockStyle.Fill;
			// The grid is display only: rows cannot be added, removed or edited in it directly.
			this.m_pDataGrid.AllowUserToAddRows		= false;
			this.m_pDataGrid.AllowUserToDeleteRows	= false;
			this.m_pDataGrid.AllowUserToResizeRows	= false;
			this.m_pDataGrid.ReadOnly = true;
			// Double-clicking a line does the same as F2.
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

			// Reached only when every control and column was built without an exception.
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
			// The error path also sets bOK, so the finally block keeps the partly built window
			// instead of disposing it.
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

		// Three blocks set Enabled one after another, and a later block can overwrite an earlier
		// one. Example: a new document with company, office and storage chosen and one grid line.
		// It ends with company, office, storage and supplier search locked, item search, source
		// document, date and notice open, and amount open only if an item is chosen.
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
					// On an empty grid the storage and supplier search are opened here, but the
					// next block can still close them again.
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
					// Without all three of company, office and storage, every later field is
					// locked. This includes the supplier search, even though the grid block had
					// just opened it. Example: a fresh window with nothing chosen leaves only
					// company, office and storage usable.
					this.m_pItemSearch.Enabled = false;
					this.m_pPartnerSearch.Enabled = false;
					this.m_pSourceDocument.Enabled = false;
					this.m_pCreated.Enabled = false;
					this.m_pNotice.Enabled = false;
				}
				//else
				else
				{
					// From here on item search, source document, date and notice depend only on
					// the three header choices.
					this.m_pItemSearch.Enabled = true;
					// This block runs after the grid block, so the supplier search stays enabled
					// only while the grid holds no rows.
					this.m_pPartnerSearch.Enabled = this.m_pDataGrid.Rows.Count == 0;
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
					// FinishItem also refuses a null item, so keeping the amount disabled here
					// only guides the user.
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
				// Only the partner id is sent; the reply is expected to carry one Partner element
				// under Packet.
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

		// The focus goes to the first empty field in the order company, office, storage, supplier,
		// source document, notice, and otherwise to the item search. Example: a loaded document
		// with every header field filled opens with the cursor in the item search.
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
	public void InitializeCompanies()
	{
		//DECLARATIONS
		string sOutput;

		// The current choice is saved first and restored after the refill, so a refresh does not
		// lose it.
		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pCompany.m_pValue;
			//FILL
			this.m_pCompany.m_bEventsDisabled = true;
			// Events stay off for the whole refill. Clearing and restoring the value therefore
			// does not run OnValueChanged and does not cascade into the offices.
			this.m_pCompany.Items.Clear();
			// No filter attribute is passed, so every company the server returns is listed.
			foreach (XmlElement xeCompany in this.Get("GetCompanies", "Company", null, null))
			{
				// Each entry pairs the int id, which becomes the combo's value, with the title
				// that is shown.
				this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeCompany.GetAttribute("iCompany")), (string)CXml.XmlToObj(typeof(string), xeCompany.GetAttribute("sTitle"))));
			}
			this.m_pCompany.m_pValue = pPrevious;
			this.m_pCompany.m_bEventsDisabled = false;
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
	public void InitializeOffices()
	{
		//DECLARATIONS
		string sOutput;

		// Works like InitializeCompanies, but the list depends on the chosen company.
		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pOffice.m_pValue;
			//FILL - the offices of the chosen company
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.Items.Clear();
			// With no company chosen the list stays empty, and restoring an earlier office then
			// has no entry to match.
			if (this.m_pCompany.m_pValue != null)
			{
				foreach (XmlElement xeOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue))
				{
					this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeOffice.GetAttribute("iOffice")), (string)CXml.XmlToObj(typeof(string), xeOffice.GetAttribute("sTitle"))));
				}
			}
			this.m_pOffice.m_pValue = pPrevious;
			this.m_pOffice.m_bEventsDisabled = false;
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
	/// <summary>
	/// Works like InitializeOffices, one level down: the storages of the chosen office.
	/// </summary>
	public void InitializeStorages()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pStorage.m_pValue;
			//FILL - the storages of the chosen office
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.Items.Clear();
			// With no office chosen the storage list stays empty.
			if (this.m_pOffice.m_pValue != null)
			{
				foreach (XmlElement xeStorage in this.Get("GetStorages", "Storage", "iOffice", this.m_pOffice.m_pValue))
				{
					this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeStorage.GetAttribute("iStorage")), (string)CXml.XmlToObj(typeof(string), xeStorage.GetAttribute("sTitle"))));
				}
			}
			this.m_pStorage.m_pValue = pPrevious;
			this.m_pStorage.m_bEventsDisabled = false;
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
	//--------
	// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	//--------
	private ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		//DECLARATIONS
		ArrayList aRows = new ArrayList();
		//CREATE DOCUMENT
		CCommunicationDocument doc = new CCommunicationDocument();
		// The request is one Packet child named after the command, always carrying sLanguage.
		// Example: Get("GetOffices", "Office", "iCompany", value) sends a GetOffices element with
		// sLanguage and iCompany and returns every Office element under the reply's Packet.
		doc["Packet"].AppendChild(doc.CreateElement(sCommand));
		doc["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		// A null sAttribute means no filter, as InitializeCompanies uses it.
		if (sAttribute != null)
		{
			doc["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		//SEND DOCUMENT
		CCommunicationDocument response = CManager.Send(CManager.m_pSession, doc,
			CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
			true, false, true, false) as CCommunicationDocument;
		// A missing or non-document reply yields an empty list, so the combo being filled is
		// simply left empty.
		if (response == null)
		{
			return aRows;
		}
		// Only direct children of Packet are scanned. Elements of other names, and anything nested
		// deeper, are skipped.
		foreach (XmlNode xn in response["Packet"].ChildNodes)
		{
			if (xn is XmlElement && xn.Name == sElement)
			{
				aRows.Add(xn);
			}
		}
		return aRows;
	}
	//--------
	// Shows the chosen item (m_iItem): its cipher, unit, output tax and the stock in the chosen
	// storage beside the search box, and its retail price, which is the price of the line.
	//--------
	public void InitializeItem()
	{
		//DECLARATIONS
		string sOutput;

		// The labels and the price are cleared first, so they stay empty when no item is chosen or
		// the lookup fails.
		try
		{
			//CLEAR ITEM
			this.m_pLayout["pItem[Cipher]"].Label.Text = "";
			this.m_pLayout["pItem[Unit]"].Label.Text = "";
			this.m_pLayout["pItem[OutputTax]"].Label.Text = "";
			this.m_pLayout["pItem[Stock]"].Label.Text = "";
			this.m_pValue.m_pValue = null;
			//IF ITEM IS SET
			if (this.m_iItem != null)
			{
				//CREATE DOCUMENT
				CCommunicationDocument doc = new CCommunicationDocument();
				// GetItems and GetStock travel in the same packet, so details and stock come back
				// in a single round trip.
				doc["Packet"].AppendChild(doc.CreateElement("GetItems"));
				doc["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				doc["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				doc["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
				doc["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
				doc["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				doc["Packet"].AppendChild(doc.CreateElement("GetStock"));
				doc["Packet"]["GetStock"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				// Stock is asked for the storage chosen right now, which is why a storage change
				// reruns this method.
				doc["Packet"]["GetStock"].SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
				//SEND DOCUMENT
				CCommunicationDocument response = (CCommunicationDocument)CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false);
				//PROCESS RESPONSE
				XmlElement xeItem = response == null ? null : response["Packet"]["Item"];
				// The reply may lack an Item element, or there may be no reply at all; both are
				// treated as an unknown item.
				if (xeItem == null)
				{
					// An item that is not in the registry is not chosen.
					CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "ITEMNOTEXISTS", "Artikel v šifrantu ne obstaja."), CDebug.Error);
					// Clearing m_iItem here means the InitializeScreen call below disables the
					// amount, and F3 will refuse the line.
					this.m_iItem = null;
				}
				else
				{
					//SEARCH BOX - the item's title
					this.m_pItemSearch.m_bEventsDisabled = true;
					// The title goes into the search box with events off. Otherwise OnValueChanged
					// would see changed text, clear m_iItem and call this method again.
					this.m_pItemSearch.m_pValue = (string)CXml.XmlToObj(typeof(string), xeItem.GetAttribute("sTitle"));
					this.m_pItemSearch.m_bEventsDisabled = false;
					//LABELS
					this.m_pLayout["pItem[Cipher]"].Label.Text = xeItem.GetAttribute("sCipher");
					this.m_pLayout["pItem[Unit]"].Label.Text = xeItem.GetAttribute("sUnit");
					// The output tax is shown as the raw attribute text and is not parsed.
					this.m_pLayout["pItem[OutputTax]"].Label.Text = xeItem.GetAttribute("iOutputTaxPercent");
					// The stock is the sum of iAmount over every Stock element in the reply, and
					// values that do not convert to decimal are skipped. Example: Stock amounts
					// 3.5 and 1.25 show as 4.7500.
					decimal iStock = 0;
					foreach (XmlNode xn in response["Packet"].ChildNodes)
					{
						if (xn is XmlElement && xn.Name == "Stock" && CXml.XmlToObj(typeof(decimal), ((XmlElement)xn).GetAttribute("iAmount")) is decimal)
						{
							iStock += (decimal)CXml.XmlToObj(typeof(decimal), ((XmlElement)xn).GetAttribute("iAmount"));
						}
					}
					this.m_pLayout["pItem[Stock]"].Label.Text = iStock.ToString("N4");
					//RETAIL PRICE
					this.m_pValue.m_pValue = CXml.XmlToObj(typeof(decimal), xeItem.GetAttribute("iValue"));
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
	//--------
	// Chooses the item in CWndItems, searched by the text of the item search box; the amount is
	// entered next.
	//--------
	public void SelectItem()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			// The selector is a shared window. Its input is preset with this box's text, with
			// events off, so it opens already searching for what was typed.
			CWndItems pItems = CWndItems.Instance;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = this.m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// Cancelling, or confirming with no row selected, keeps the current item and amount
			// unchanged.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			// A newly chosen item always starts a new line, even if a line was being edited with
			// F2.
			this.m_iDocumentItem = null;
			// The id is read from the selector's iItem cell, and a value that is not a value type
			// becomes null.
			this.m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			// The amount is cleared before InitializeItem so that the new item never inherits the
			// previous amount.
			this.m_pAmount.m_pValue = null;
			this.InitializeItem();
			// The focus moves to the amount only if the item still exists after the lookup.
			if (this.m_iItem != null)
			{
				this.m_pAmount.Focus();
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
	//--------
	// Chooses the supplier in CWndPartners, searched by the text of the supplier search box.
	//--------
	public void SelectPartner()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			// Works like SelectItem: the shared supplier selector opens with the typed text as its
			// search input.
			CWndPartners pPartners = CWndPartners.Instance;
			pPartners.m_pInput.m_bEventsDisabled = true;
			pPartners.m_pInput.m_pValue = this.m_pPartnerSearch.m_pValue;
			pPartners.m_pInput.m_bEventsDisabled = false;
			// Cancelling keeps the supplier already chosen, including its labels.
			if (pPartners.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The chosen id is read from the selector, and InitializePartner then fetches the
			// supplier's title, id and address.
			this.m_iPartner = pPartners.m_iPartner;
			this.InitializePartner();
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
	//--------
	// F2: the current line goes back into the item detail to be changed.
	//--------
	public void UpdateItem()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			// With no current line, F2 and double-click do nothing.
			if (this.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			DataGridViewRow pRow = this.m_pDataGrid.CurrentRow;
			// Remembering the line's number makes the next F3 overwrite this line rather than add
			// a new one.
			this.m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as ValueType;
			this.m_iItem = pRow.Cells["iItem"].Value as ValueType;
			// The item is reloaded from the server, so a changed line takes the current retail
			// price and not the price it had in the grid.
			this.InitializeItem();
			// The amount is set after InitializeItem. If the item no longer exists, m_iItem is
			// null by now, the amount box stays disabled, and F3 reports that no item is selected.
			this.m_pAmount.m_pValue = pRow.Cells["iAmount"].Value;
			this.m_pAmount.Focus();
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
	//--------
	// F3: the item in the detail with its amount becomes a line (or replaces the line it was taken
	// from with F2); the detail is cleared for the next item.
	//--------
	public void FinishItem()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			// A line needs a chosen item, and the focus returns to the search box when none is
			// chosen.
			if (this.m_iItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				this.m_pItemSearch.Focus();
				return;
			}
			// Null, non-decimal, zero and negative amounts are all refused.
			if (!(this.m_pAmount.m_pValue is decimal) || (decimal)this.m_pAmount.m_pValue <= 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "AMOUNTEMPTY", "Količina ni vnešena."), CDebug.Error);
				this.m_pAmount.Focus();
				return;
			}
			decimal iAmount = (decimal)this.m_pAmount.m_pValue;
			// A missing price counts as 0, which gives the line a total of 0.
			decimal iValue = this.m_pValue.m_pValue is decimal ? (decimal)this.m_pValue.m_pValue : 0;
			DataGridViewRow pRow = null;
			// Only a line taken with F2 has m_iDocumentItem set. The search compares boxed values,
			// and if several lines matched, the last one would be used.
			if (this.m_iDocumentItem != null)
			{
				foreach (DataGridViewRow pLine in this.m_pDataGrid.Rows)
				{
					if (this.m_iDocumentItem.Equals(pLine.Cells["iDocumentItem"].Value))
					{
						pRow = pLine;
					}
				}
			}
			// With no matching line a new one is added. This also covers a line taken with F2 and
			// removed with F4 before F3.
			if (pRow == null)
			{
				// A new line gets the next document item number.
				int iDocumentItem = 1;
				foreach (DataGridViewRow pLine in this.m_pDataGrid.Rows)
				{
					if (pLine.Cells["iDocumentItem"].Value is int && (int)pLine.Cells["iDocumentItem"].Value >= iDocumentItem)
					{
						iDocumentItem = (int)pLine.Cells["iDocumentItem"].Value + 1;
					}
				}
				// Rows.Add() returns the index of the empty row, which is then filled cell by
				// cell.
				pRow = this.m_pDataGrid.Rows[this.m_pDataGrid.Rows.Add()];
				pRow.Cells["iDocumentItem"].Value = iDocumentItem;
			}
			pRow.Cells["iItem"].Value = this.m_iItem;
			// The document key is copied into every line, which leaves it null while the document
			// is new.
			pRow.Cells["iComputer"].Value = this.m_iComputer;
			pRow.Cells["iSequence"].Value = this.m_iSequence;
			// The cipher comes from the label and the title from the search box, both as
			// InitializeItem filled them.
			pRow.Cells["sCipher"].Value = this.m_pLayout["pItem[Cipher]"].Label.Text;
			pRow.Cells["sTitle"].Value = this.m_pItemSearch.m_pValue;
			pRow.Cells["iValue"].Value = iValue;
			pRow.Cells["iAmount"].Value = iAmount;
			// The total is rounded to two places with Math.Round's default banker's rounding.
			// Example: price 12.3456 times amount 3 gives 37.0368, which becomes 37.04, and price
			// 2.5 times amount 0.05 gives 0.125, which becomes 0.12.
			pRow.Cells["iTotal"].Value = Math.Round(iValue * iAmount, 2);
			// Moving the current cell to the finished line lets F2 or F4 act on it at once.
			this.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
			//CLEAR ITEM DETAIL
			this.m_iDocumentItem = null;
			this.m_iItem = null;
			this.m_pItemSearch.m_bEventsDisabled = true;
			this.m_pItemSearch.m_pValue = null;
			this.m_pItemSearch.m_bEventsDisabled = false;
			this.m_pAmount.m_pValue = null;
			// With m_iItem null this empties the labels and the price and reruns InitializeScreen.
			// Once the grid has a row, that locks company, office, storage and supplier.
			this.InitializeItem();
			this.m_pItemSearch.Focus();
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
	//--------
	// F4: removes the current line.
	//--------
	public void DeleteItem()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			if (this.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			// The remaining lines keep their numbers, and the next new line is still numbered from
			// the highest one left.
			this.m_pDataGrid.Rows.Remove(this.m_pDataGrid.CurrentRow);
			// Removing the last line unlocks the header fields again through InitializeScreen.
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
	//--------
	// Reads the document m_iComputer/m_iSequence (GetDocuments) into the header and the lines.
	//--------
	public void InitializeDocument()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//CREATE DOCUMENT
			CCommunicationDocument doc = new CCommunicationDocument();
			// The document is asked for by its two-part key, and a single Document element is
			// expected under Packet.
			doc["Packet"].AppendChild(doc.CreateElement("GetDocuments"));
			doc["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(this.m_iComputer));
			doc["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(this.m_iSequence));
			//SEND DOCUMENT
			CCommunicationDocument response = CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			XmlElement xeDocument = response == null ? null : response["Packet"]["Document"];
			// If the document is not found, DialogResult is set to Abort, which closes the window
			// when it was opened with ShowDialog.
			if (xeDocument == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				this.DialogResult = DialogResult.Abort;
				return;
			}
			//HEADER
			this.m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iCompany"));
			this.InitializeOffices();
			this.m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iOffice"));
			this.InitializeStorages();
			this.m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iStorage"));
			// An absent or unparsable date leaves the picker at the time OnLoad set.
			if (CXml.XmlToObj(typeof(DateTime), xeDocument.GetAttribute("pCreated")) is DateTime)
			{
				this.m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), xeDocument.GetAttribute("pCreated"));
			}
			this.m_pSourceDocument.m_pValue = CXml.XmlToObj(typeof(string), xeDocument.GetAttribute("sSourceDocument"));
			this.m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), xeDocument.GetAttribute("sNotice"));
			// The supplier comes from a nested Partner element. Only its id is kept here, and
			// InitializePartner fills the labels afterwards in OnLoad.
			this.m_iPartner = xeDocument["Partner"] == null ? null : CXml.XmlToObj(typeof(int), xeDocument["Partner"].GetAttribute("iPartner")) as ValueType;
			//LINES
			foreach (XmlNode xn in xeDocument.ChildNodes)
			{
				XmlElement xeItem = xn as XmlElement;
				if (xeItem == null || xeItem.Name != "Item")
				{
					continue;
				}
				// The values are added by position and must follow the column order built in the
				// constructor. The stored iTotal is shown as read and is not recalculated.
				this.m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), xeItem.GetAttribute("iItem")),
					this.m_iComputer,
					this.m_iSequence,
					CXml.XmlToObj(typeof(int), xeItem.GetAttribute("iDocumentItem")),
					CXml.XmlToObj(typeof(string), xeItem.GetAttribute("sCipher")),
					CXml.XmlToObj(typeof(string), xeItem.GetAttribute("sTitle")),
					CXml.XmlToObj(typeof(decimal), xeItem.GetAttribute("iValue")),
					CXml.XmlToObj(typeof(decimal), xeItem.GetAttribute("iAmount")),
					CXml.XmlToObj(typeof(decimal), xeItem.GetAttribute("iTotal")));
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
	//--------
	// F12: stores the return to supplier (AddDocument, or UpdateDocument of a loaded one) as a
	// finished stock document of type 21 with its supplier and lines. On success m_iComputer and
	// m_iSequence name the stored document and the window closes with OK.
	//--------
	public bool UpdateDocument()
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//CHECKS
			if (this.m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				this.m_pCompany.Focus();
				return false;
			}
			if (this.m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
				this.m_pOffice.Focus();
				return false;
			}
			if (this.m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				this.m_pStorage.Focus();
				return false;
			}
			if (this.m_iPartner == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "SUPPLIERNOTSELECTED", "Dobavitelj ni izbran."), CDebug.Error);
				this.m_pPartnerSearch.Focus();
				return false;
			}
			if (this.m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddGiveBack" + "_" + "NOITEMS", "Ni artiklov."), CDebug.Error);
				this.m_pItemSearch.Focus();
				return false;
			}
			//CREATE DOCUMENT
			bool bAdd = this.m_iComputer == null || this.m_iSequence == null;
			CCommunicationDocument doc = new CCommunicationDocument();
			XmlElement xeDocument = doc.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			doc["Packet"].AppendChild(xeDocument);
			// Only an update names the document it replaces.
			if (!bAdd)
			{
				xeDocument.SetAttribute("iComputer", CXml.ObjToXml(this.m_iComputer));
				xeDocument.SetAttribute("iSequence", CXml.ObjToXml(this.m_iSequence));
			}
			// The type and status are fixed values for every document this window sends.
			xeDocument.SetAttribute("iType", CXml.ObjToXml(21));
			xeDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			xeDocument.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
			xeDocument.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
			xeDocument.SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
			// The year is derived from the chosen date, not from today's date.
			xeDocument.SetAttribute("iYear", CXml.ObjToXml(this.m_pCreated.Value.Year));
			xeDocument.SetAttribute("pCreated", CXml.ObjToXml(this.m_pCreated.Value));
			xeDocument.SetAttribute("sSourceDocument", CXml.ObjToXml(this.m_pSourceDocument.m_pValue));
			xeDocument.SetAttribute("sNotice", CXml.ObjToXml(this.m_pNotice.m_pValue));
			xeDocument.SetAttribute("iPartner", CXml.ObjToXml(this.m_iPartner));
			xeDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
			//PARTNER
			XmlElement xePartner = doc.CreateElement("Partner");
			xePartner.SetAttribute("iPartner", CXml.ObjToXml(this.m_iPartner));
			xePartner.SetAttribute("sTitle", CXml.ObjToXml(this.m_pPartnerSearch.m_pValue));
			xePartner.SetAttribute("sId", CXml.ObjToXml(this.m_pLayout["pPartner[Id]"].Label.Text));
			xePartner.SetAttribute("sAddress", CXml.ObjToXml(this.m_pLayout["pPartner[Address]"].Label.Text));
			xeDocument.AppendChild(xePartner);
			//LINES
			decimal iTotal = 0;
			foreach (DataGridViewRow pRow in this.m_pDataGrid.Rows)
			{
				XmlElement xeItem = doc.CreateElement("Item");
				xeItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
				xeItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
				xeItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
				xeItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
				xeItem.SetAttribute("iValue", CXml.ObjToXml(pRow.Cells["iValue"].Value));
				xeItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
				xeItem.SetAttribute("iTotal", CXml.ObjToXml(pRow.Cells["iTotal"].Value));
				xeDocument.AppendChild(xeItem);
				iTotal += pRow.Cells["iTotal"].Value is decimal ? (decimal)pRow.Cells["iTotal"].Value : 0;
			}
			xeDocument.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
			//SEND DOCUMENT
			CCommunicationDocument response = CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			// Send has reported a refused write already; the window stays open.
			if (response == null || response["Packet"]["Document"] == null)
			{
				return false;
			}
			// The returned key is kept, so a second F12 sends UpdateDocument for the same document
			// instead of adding a copy.
			this.m_iComputer = CXml.XmlToObj(typeof(int), response["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
			this.m_iSequence = CXml.XmlToObj(typeof(int), response["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
			return true;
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
		// Reached only after an exception, so the window stays open.
		return false;
	}
	//----------------------------------------
	//METHODS - PUBLIC - EVENTS (LOAD, KEYS, VALUES)
	//----------------------------------------
	public void OnLoad(object sender, EventArgs e)
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//RESET
			this.m_pDataGrid.Rows.Clear();
			// Values are cleared with events off so the resets do not trigger the company, office
			// and storage cascade.
			this.m_pCompany.m_bEventsDisabled = true;
			this.m_pCompany.m_pValue = null;
			this.m_pCompany.m_bEventsDisabled = false;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.m_pValue = null;
			this.m_pOffice.m_bEventsDisabled = false;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.m_pValue = null;
			this.m_pStorage.m_bEventsDisabled = false;
			this.m_iPartner = null;
			this.m_iItem = null;
			this.m_iDocumentItem = null;
			this.m_pItemSearch.m_bEventsDisabled = true;
			this.m_pItemSearch.m_pValue = null;
			this.m_pItemSearch.m_bEventsDisabled = false;
			this.m_pAmount.m_pValue = null;
			this.m_pSourceDocument.m_pValue = null;
			this.m_pNotice.m_pValue = null;
			this.m_pCreated.Value = DateTime.Now;
			//FILL LISTS
			this.InitializeCompanies();
			this.InitializeOffices();
			this.InitializeStorages();
			//LOAD DOCUMENT
			if (this.m_iComputer != null && this.m_iSequence != null)
			{
				this.InitializeDocument();
			}
			// Runs after the document is read, because that is where m_iPartner may be set. It
			// also reruns InitializeScreen.
			this.InitializePartner();
			// With m_iItem null after the reset, this only clears the item labels and the price.
			this.InitializeItem();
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
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			switch (e.KeyCode)
			{
				//SEARCH - Return in a search box opens its selector
				case Keys.Return:
					// Return is handled only in the two search boxes. In other controls it goes on
					// unhandled.
					if (this.ActiveControl == this.m_pItemSearch)
					{
						this.SelectItem();
						e.Handled = true;
					}
					else if (this.ActiveControl == this.m_pPartnerSearch)
					{
						this.SelectPartner();
						e.Handled = true;
					}
					break;
				//EDIT ITEM
				case Keys.F2:
					this.UpdateItem();
					e.Handled = true;
					break;
				//FINISH ITEM
				case Keys.F3:
					this.FinishItem();
					e.Handled = true;
					break;
				//ERASE ITEM
				case Keys.F4:
					this.DeleteItem();
					e.Handled = true;
					break;
				//CLOSE GIVE BACK
				case Keys.F12:
					// DialogResult OK closes the window only after a successful save. On failure
					// the user stays in the window with the failing field focused.
					if (this.UpdateDocument())
					{
						this.DialogResult = DialogResult.OK;
					}
					e.Handled = true;
					break;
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
	public void OnValueChanged(object sender, EventArgs e)
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//COMPANY - its offices
			if (sender == this.m_pCompany)
			{
				// The offices are refilled for the new company and then the storages for whatever
				// office remains chosen, before the locks are recalculated.
				this.InitializeOffices();
				this.InitializeStorages();
				this.InitializeScreen();
			}
			//OFFICE - its storages
			if (sender == this.m_pOffice)
			{
				this.InitializeStorages();
				this.InitializeScreen();
			}
			//STORAGE - the stock of the item shown is the storage's
			if (sender == this.m_pStorage)
			{
				// With an item chosen this refreshes its stock for the new storage. With none
				// chosen it only clears the labels and reruns InitializeScreen.
				this.InitializeItem();
			}
			//ITEM SEARCH - a changed text no longer names the chosen item
			if (sender == this.m_pItemSearch && this.m_iItem != null)
			{
				this.m_iItem = null;
				this.m_iDocumentItem = null;
				this.InitializeItem();
			}
			//PARTNER SEARCH - a changed text no longer names the chosen supplier
			if (sender == this.m_pPartnerSearch && this.m_iPartner != null)
			{
				// Typed text no longer names the chosen supplier, so the id and both labels are
				// cleared together.
				this.m_iPartner = null;
				this.m_pLayout["pPartner[Id]"].Label.Text = "";
				this.m_pLayout["pPartner[Address]"].Label.Text = "";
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
	public void OnDoubleClick(object sender, EventArgs e)
	{
		//DECLARATIONS
		string sOutput;

		try
		{
			//a double-click on a line edits it, as F2 does
			if (sender == this.m_pDataGrid)
			{
				this.UpdateItem();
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
				// ReleaseResources runs first, and the finally block makes sure the base class is
				// disposed even if it throws.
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
