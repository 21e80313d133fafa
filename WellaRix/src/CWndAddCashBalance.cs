/*
 * Edits one cash book in a window that ends by setting DialogResult. The user picks a company,
 * office and cash register, then adds, changes and removes receipt and payout entries in a
 * read-only grid, and F12 sends the whole book to the service. The form is a singleton held in
 * m_pInstance. A caller sets m_iComputer and m_iSequence to open a stored book, or leaves them
 * null for a new one, and OnLoad resets every field before reading that book back through
 * InitializeDocument. FinishItem turns the entry fields into grid rows, UpdateItem copies a row
 * back into the fields, and m_iDocumentItem ties the two together. The public methods and handlers
 * each catch and report their own exceptions through CDebug, while the private helpers Get,
 * FillSelector and DocumentCommand let theirs rise to those callers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


#region CWndAddCashBalance
partial class CWndAddCashBalance : CWindow
{
	#region Variables

		/// <summary>
		/// Root panel built from the table markup in the constructor; every control below is added
		/// to m_pLayout[id] for an id named in that markup.
		/// </summary>
		public CPanel m_pLayout;

		/// <summary>
		/// Company selector; a change refills offices and cash registers, and InitializeScreen
		/// locks it once the book has entries or a stored identity.
		/// </summary>
		public CComboBox m_pCompany;

		/// <summary>
		/// Office selector, filled from the chosen company by InitializeOffices; a change refills
		/// the cash registers.
		/// </summary>
		public CComboBox m_pOffice;

		/// <summary>
		/// Cash register selector, filled from the chosen office; ImportPayments needs it set and
		/// UpdateDocument refuses to store without it.
		/// </summary>
		public CComboBox m_pCashier;

		/// <summary>
		/// Description of the entry being edited, holding a string; quick-title buttons and imports
		/// write into it, and FinishItem requires it to be non-blank.
		/// </summary>
		public CTextBox m_pTitle;

		/// <summary>
		/// Amount of the entry, typed decimal and shown with two decimals; FinishItem accepts only
		/// a value above zero.
		/// </summary>
		public CTextBox m_pValue;

		/// <summary>
		/// Date of the book, sent as pCreated and used by ImportPayments to choose the day whose
		/// receipts are summed.
		/// </summary>
		public CDateTimePicker m_pCreated;

		/// <summary>
		/// Entries of the book, one row per entry, with hidden identity columns before title,
		/// receipt (iTotal) and payout (iOriginalTotal).
		/// </summary>
		public CDataGridView m_pDataGrid;

		/// <summary>
		/// Container of the three event kinds; FinishItem refuses an entry while none of them is
		/// checked.
		/// </summary>
		public FlowLayoutPanel m_pBalanceType;

		/// <summary>
		/// Receipt kind; while checked, the cash import button is shown and FinishItem puts the
		/// amount only in iTotal.
		/// </summary>
		public CRadioButton m_pInlay;

		/// <summary>
		/// Payout kind; FinishItem puts the amount only in iOriginalTotal.
		/// </summary>
		public CRadioButton m_pOutlay;

		/// <summary>
		/// Receipt and payout kind; while checked, the bank card import button is shown and
		/// FinishItem writes the amount into both columns.
		/// </summary>
		public CRadioButton m_pInlayOutlay;

		/// <summary>
		/// Sums the cash payments of the day into the value; its cell starts hidden.
		/// </summary>
		public CButton m_pImportNormalPayments;

		/// <summary>
		/// Sums the bank card payments of the day into the value; its cell starts hidden.
		/// </summary>
		public CButton m_pImportBankCardPayments;

		/// <summary>
		/// Quick-title buttons, rebuilt from the options XML by InitializeTitles.
		/// </summary>
		public FlowLayoutPanel m_pTitles;

		/// <summary>
		/// Context menu shared by every quick-title button; its single item renames the button on
		/// which it was opened.
		/// </summary>
		public ContextMenuStrip m_pMenu;

		/// <summary>
		/// Created only when CManager.Instance offers a touch keypad; otherwise it stays null and
		/// its cell stays empty.
		/// </summary>
		public CTouchKeyboard m_pTouchKeypad;

		/// <summary>
		/// The single window handed out by Instance; the constructor stores itself here and returns
		/// at once when it is already set.
		/// </summary>
		public static CWndAddCashBalance m_pInstance;

		/// <summary>
		/// Workstation part of the book identity; null for a new book until UpdateDocument stores
		/// it.
		/// </summary>
		public int? m_iComputer;

		/// <summary>
		/// Sequence part of the book identity; null means F12 sends AddDocument, a value means
		/// UpdateDocument.
		/// </summary>
		public int? m_iSequence;

		/// <summary>
		/// Entry number being changed after F2 or a double click; null means F3 adds a new entry.
		/// </summary>
		public int? m_iDocumentItem;

	#endregion

	#region Constructors

		/// <summary>
		/// Builds the control tree once and wires every handler; nothing is loaded here, as OnLoad
		/// fills the selectors and the grid each time the window loads.
		/// </summary>
		public CWndAddCashBalance()
			: base()
		{
			try
			{
                // A second construction while an instance exists returns before any control is
                // built, so only the object in m_pInstance has its controls.
                if (m_pInstance != null)
                    return;

                m_pInstance = this;

				this.Size = new Size(740, 480);

				// Each visible text goes through CTranslator.Translate with a key made of the
				// window name, an underscore and a code, together with a Slovenian default text.
				this.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF1DC2", "Blagajniški dnevnik");
				
				this.Load += new EventHandler(this.OnLoad);
				this.Shown += new EventHandler(this.OnShown);

				this.KeyDown += new KeyEventHandler(this.OnKeyDown);

				// The constructor leaves no book identity; a caller sets m_iComputer and
				// m_iSequence afterwards and before the window loads, since OnLoad reads them.
				this.m_iComputer = null;
				this.m_iSequence = null;


                m_pLayout = new CPanel();
                // Layout: a 220px top area holds the selector box, the date box and the event,
                // value and description box beside a 220px keypad cell, the grid fills the rest,
                // and a 30px status row holds the shortcut buttons. Every id here is a cell name
                // looked up below, so renaming one needs the same change at its lookup; label
                // texts pass through CXml.Escape before entering the markup.
                m_pLayout.Initialize(

                    "<table>" +
                        
                        "<tr height=\"*\">" +
                            
                            "<td width=\"*\" style=\"padding: 2px\">" +

                                "<table>" +

                                    "<tr height=\"220px\">" +

                                        "<td width=\"*\">" +

                                            "<table cellpadding=\"2px\" cellspacing=\"2px\">" +

                                                "<tr height=\"80px\">" +

                                                    "<td width=\"280px\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +

                                                        "<table cellpadding=\"0\" cellspacing=\"0\">" +

                                                            "<tr height=\"22px\">" +

                                                                "<td width=\"90px\" style=\"font-size: 11px;\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"*\" id=\"pCompany\"></td>" +

                                                            "</tr>" +

                                                            "<tr height=\"22px\">" +

                                                                "<td width=\"90px\" style=\"font-size: 11px; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"*\" id=\"pOffice\"></td>" +

                                                            "</tr>" +

                                                            "<tr height=\"22px\">" +

                                                                "<td width=\"90px\" style=\"font-size: 11px; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "CASHIER", "Blagajna")) + "</td><td width=\"*\" id=\"pCashier\"></td>" +

                                                            "</tr>" +
                                                            
                                                        "</table>" +

                                                    "</td>" +

                                                    "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +

                                                        "<table>" +

                                                            "<tr height=\"*\">" +

                                                                "<td width=\"*\">" +

                                                                    "<table cellpadding=\"0\" cellspacing=\"1px\">" +

                                                                        "<tr height=\"22px\">" +

                                                                            "<td width=\"60px\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "DATE", "Datum")) + "</td><td width=\"140px\" id=\"pCreated\"></td>" +

                                                                        "</tr>" +

                                                                    "</table>" +

                                                                "</td>" +

                                                            "</tr>" +

                                                        "</table>" +

                                                    "</td>" +

                                                "</tr>" +

                                                "<tr height=\"*\">" +

                                                    "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +

                                                        "<table>" +

                                                            "<tr height=\"*\">" +
                                                                
                                                                "<td width=\"500px\">" +

                                                                    "<table cellpadding=\"0\" cellspacing=\"1px\">" +

                                                                        "<tr height=\"22px\">" +

                                                                            "<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "4E11B153", "Dogodek")) + "</td><td width=\"*\" id=\"pBalanceType\"></td>" +

                                                                        "</tr>" +

                                                                        "<tr height=\"20px\">" +

                                                                            "<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "4BD0D164", "Vrednost")) + "</td><td width=\"65px\" id=\"pValue\"></td>" +

                                                                            "<td width=\"90px\" id=\"pImportNormalPayments\" style=\"display: none\"></td>" +

                                                                            "<td width=\"120px\" id=\"pImportBankCardPayments\" style=\"display: none\"></td>" +

                                                                        "</tr>" +

                                                                        "<tr height=\"*\">" +

                                                                            "<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddCashBalance" + "_" + "4BD0D167", "Opis")) + "</td><td width=\"*\">" +

                                                                                "<table>" +

                                                                                    "<tr height=\"22px\">" +

                                                                                        "<td width=\"200px\" id=\"pTitle\"></td>" +

                                                                                    "</tr>" +

                                                                                    "<tr height=\"*\">" +

                                                                                        "<td width=\"*\" id=\"pTitles\"></td>" +

                                                                                    "</tr>" +

                                                                                "</table>" +

                                                                            "</td>" +

                                                                        "</tr>" +

                                                                    "</table>" +

                                                                "</td>" +
                                                                
                                                            "</tr>" +
                                                            
                                                        "</table>" +

                                                    "</td>" +

                                                "</tr>" +

                                            "</table>" +

                                        "</td>" +
                                        
                                        "<td width=\"220px\" id=\"pTouchKeypad\" style=\"padding-left: 1px\"></td>" +

                                    "</tr>" +

                                    "<tr height=\"2px\">" +

                                        "<td width=\"*\"></td>" +

                                    "</tr>" +

                                    "<tr height=\"*\">" +

                                        "<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080; border-top: 0px\"></td>" +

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

                    "</table>"
                );
                this.Controls.Add(m_pLayout);


                // The status row gets its own two-cell panel: entry shortcuts flow from the left
                // and the close button sits in a 200px cell on the right.
                CPanel pShortcuts = new CPanel();
                pShortcuts.Initialize(
                    "<table bgcolor=\"#808080\">" +

                        "<tr height=\"*\">" +

                            "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +

                            "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +

                        "</tr>" +

                    "</table>"
                );
                m_pLayout["pShortcuts"].Controls.Add(pShortcuts);


                FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
                pShortcutsLeft.Dock = System.Windows.Forms.DockStyle.Fill;
                pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

                FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
                pShortcutsRight.Dock = System.Windows.Forms.DockStyle.Fill;
                // Right-to-left flow places the close button at the right edge of its cell.
                pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
                pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);


                // The F2, F3 and F4 buttons carry the keys that OnKeyDown handles as change,
                // finish and delete.
                AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddCashBalance" + "_" + "UPDATELOWER", "popravi"));
                AddShortcutButton(pShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF210F", "zaključi"));
                AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF2111", "briši"));

                // F12 matches the OnKeyDown case that stores the book and closes with OK.
                CButton pClose = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF2113", "zapri dnev."));
                pClose.m_bSelectable = true;


                // The keypad is built from the manager's TouchKeypad entry only when the manager
                // has one.
                if (CManager.Instance.m_pTouchKeypad != null)
                {
                    m_pTouchKeypad = new CTouchKeyboard(CManager.Instance.m_pTouchKeypad["TouchKeypad"]);
                    m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
                }


                m_pCompany = new CComboBox();
                m_pLayout["pCompany"].Controls.Add(m_pCompany);
                // All three selectors share OnValueChanged, which tells them apart by sender to
                // refill the dependent lists.
                m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

                m_pOffice = new CComboBox();
                m_pLayout["pOffice"].Controls.Add(m_pOffice);
                m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

                m_pCashier = new CComboBox();
                m_pLayout["pCashier"].Controls.Add(m_pCashier);
                m_pCashier.ValueChanged += new EventHandler(this.OnValueChanged);


                // The description box is typed string, so its m_pValue is read with an as string
                // cast in FinishItem and ImportPayments.
                m_pTitle = new CTextBox(typeof(string));
                m_pTitle.Height = 60;
                m_pTitle.Multiline = false;
                m_pLayout["pTitle"].Controls.Add(m_pTitle);
                m_pTitle.ValueChanged += new EventHandler(this.OnValueChanged);


                m_pBalanceType = new FlowLayoutPanel();
                m_pBalanceType.Dock = System.Windows.Forms.DockStyle.Fill;
                m_pLayout["pBalanceType"].Controls.Add(m_pBalanceType);

                // Each radio button's ValueChanged goes to OnValueChanged, which shows or hides
                // the matching import button.
                m_pInlay = new CRadioButton();
                m_pInlay.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF1DC4", "Prejemek");
                m_pInlay.AutoSize = true;
                m_pInlay.ValueChanged += new EventHandler(this.OnValueChanged);
                m_pBalanceType.Controls.Add(m_pInlay);

                m_pOutlay = new CRadioButton();
                m_pOutlay.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF1DC6", "Izdatek");
                m_pOutlay.AutoSize = true;
                m_pOutlay.ValueChanged += new EventHandler(this.OnValueChanged);
                m_pBalanceType.Controls.Add(m_pOutlay);

                m_pInlayOutlay = new CRadioButton();
                m_pInlayOutlay.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "4BFD1623", "Prejemek in izdatek");
                m_pInlayOutlay.AutoSize = true;
                m_pInlayOutlay.ValueChanged += new EventHandler(this.OnValueChanged);
                m_pBalanceType.Controls.Add(m_pInlayOutlay);


                // Typed decimal, so FinishItem can test m_pValue with is decimal; unlike the other
                // inputs it has no ValueChanged handler.
                m_pValue = new CTextBox(typeof(decimal));
                m_pValue.m_sFormat = "N2";
                m_pLayout["pValue"].Controls.Add(m_pValue);


                // The picker's Value is overwritten with the current time by OnLoad and with
                // pCreated by InitializeDocument.
                m_pCreated = new CDateTimePicker();
                m_pLayout["pCreated"].Controls.Add(m_pCreated);


                // Both import buttons raise Submit into OnSubmit, which compares the sender with
                // these two fields.
                m_pImportNormalPayments = new CButton();
                m_pImportNormalPayments.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "5143289E", "Uvoz gotovine");
                m_pImportNormalPayments.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pImportNormalPayments"].Controls.Add(m_pImportNormalPayments);

                m_pImportBankCardPayments = new CButton();
                m_pImportBankCardPayments.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "51433D42", "Uvoz bančnih kartic");
                m_pImportBankCardPayments.Submit += new EventHandler(this.OnSubmit);
                m_pLayout["pImportBankCardPayments"].Controls.Add(m_pImportBankCardPayments);


                m_pDataGrid = new CDataGridView();

                m_pDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
                m_pDataGrid.AllowUserToAddRows = false;
                m_pDataGrid.AllowUserToDeleteRows = false;
                m_pDataGrid.AllowUserToResizeRows = false;
                // The grid is read-only; entries change only through the fields and F2, F3 and F4.
                m_pDataGrid.ReadOnly = true;

                // A double click reaches UpdateItem through OnDoubleClick, like F2.
                m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);

                m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

                // Column order is fixed here, and InitializeDocument adds rows by position in this
                // order: iComputer, iSequence, iDocumentItem, sTitle, iTotal, iOriginalTotal; the
                // same names serve as cell keys in every method.
                CDataGridViewTextBoxColumn pComputerColumn = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
                pComputerColumn.Visible = false;
                m_pDataGrid.Columns.Add(pComputerColumn);
                CDataGridViewTextBoxColumn pSequenceColumn = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
                pSequenceColumn.Visible = false;
                m_pDataGrid.Columns.Add(pSequenceColumn);
                CDataGridViewTextBoxColumn pDocumentItemColumn = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
                pDocumentItemColumn.Visible = false;
                m_pDataGrid.Columns.Add(pDocumentItemColumn);

                // The title column fills the remaining width; the two amount columns have fixed
                // widths.
                CDataGridViewTextBoxColumn pTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF2664", "Opis dogodka"), typeof(string), null);
                pTitleColumn.m_bFill = true;
                m_pDataGrid.Columns.Add(pTitleColumn);
                // iTotal carries receipts and iOriginalTotal payouts, both shown with format N2.
                CDataGridViewTextBoxColumn pTotalColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF2667", "Prejemek"), typeof(decimal), "N2");
                pTotalColumn.Width = 75;
                m_pDataGrid.Columns.Add(pTotalColumn);
                CDataGridViewTextBoxColumn pOriginalTotalColumn = new CDataGridViewTextBoxColumn("iOriginalTotal", CTranslator.Translate("WndAddCashBalance" + "_" + "4BBF266A", "Izdatek"), typeof(decimal), "N2");
                pOriginalTotalColumn.Width = 85;
                m_pDataGrid.Columns.Add(pOriginalTotalColumn);


                // Clicks on the menu go to OnItemClicked, which acts on the button the menu was
                // opened from.
                m_pMenu = new ContextMenuStrip();
                m_pMenu.ItemClicked += new ToolStripItemClickedEventHandler(this.OnItemClicked);

                CToolStripMenuItem pUpdateTitle = new CToolStripMenuItem();
                pUpdateTitle.Name = "UpdateTitle";
                pUpdateTitle.Text = CTranslator.Translate("WndAddCashBalance" + "_" + "4BFD2D5A", "Spremeni vsebino tipke");
                m_pMenu.Items.Add(pUpdateTitle);

                m_pTitles = new FlowLayoutPanel();
                m_pTitles.Dock = System.Windows.Forms.DockStyle.Fill;
                m_pLayout["pTitles"].Controls.Add(m_pTitles);

                // InitializeTitles needs m_pTitles and m_pMenu, so it runs last.
                this.InitializeTitles();
			}
			catch (Exception ex)
			{
			    // The report joins the exception message, its stack and the current stack, then
			    // passes the text to CDebug.Debug, Write, SendMail and Show; every public method
			    // here ends with the same block.
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}
	#endregion

	#region Static methods

		/// <summary>
		/// Called by Dispose(true) before the base class disposes.
		/// </summary>
		private void ReleaseResources()
		{
			try
			{
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// Hides the base Instance with new; creates the window on first access and returns the
		/// same object on every later access.
		/// </summary>
		public static new CWndAddCashBalance Instance
		{
			get
			{
				try
				{
					if (m_pInstance == null)
						m_pInstance = new CWndAddCashBalance();
				}
				catch (Exception ex)
				{
				    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
				    
					CDebug.Debug(sMessage);
					CDebug.Write(sMessage);
					CDebug.SendMail("Debug report", sMessage);
					CDebug.Show(sMessage, CDebug.Error);
				}

				return m_pInstance;
			}
		}
	#endregion
	#region Methods

		/// <summary>
		/// Enables the three selectors only while the grid is empty and both identity fields are
		/// null; an empty grid with either field set, or any row in the grid, disables them.
		/// </summary>
		public void InitializeScreen()
		{
			try
			{
				// Called after FinishItem, DeleteItem and OnLoad, so the lock follows the row
				// count.
				if (m_pDataGrid.Rows.Count == 0)
				{
					if (this.m_iComputer == null && this.m_iSequence == null)
					{
						this.m_pCompany.Enabled = true;
						this.m_pOffice.Enabled = true;
						this.m_pCashier.Enabled = true;
					}
					else
					{
						this.m_pCompany.Enabled = false;
						this.m_pOffice.Enabled = false;
						this.m_pCashier.Enabled = false;
					}
				}
				else
				{
					this.m_pCompany.Enabled = false;
					this.m_pOffice.Enabled = false;
					this.m_pCashier.Enabled = false;
				}

			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public void InitializeTitles()
		{
			try
			{
				CButton pTitle;

				// Clearing first makes a repeated call after SaveTitles rebuild the buttons
				// instead of appending to them.
				m_pTitles.Controls.Clear();

				// Titles are read from Options/WndAddCashBalance/Titles in COptions.m_pOptions.
				XmlElement pTitles = COptions.m_pOptions["Options"]["WndAddCashBalance"]["Titles"];

				// Walks the children of Titles in document order; the as XmlElement step ends the
				// walk at the first child that is not an element, and elements named other than
				// Title are skipped.
				for (XmlElement pTitleElement = (pTitles.FirstChild as XmlElement); pTitleElement != null; pTitleElement = (pTitleElement.NextSibling as XmlElement))
				{
					if (pTitleElement.Name != "Title")
						continue;

					pTitle = new CButton();
					m_pTitles.Controls.Add(pTitle);

					pTitle.Height = 20;
					pTitle.Width = 110;
					pTitle.Margin = new Padding(1);
					pTitle.Dock = System.Windows.Forms.DockStyle.None;

					// The button text is the sTitle attribute converted through CXml.XmlToObj.
					pTitle.Text = (CXml.XmlToObj(typeof(string), pTitleElement.Attributes["sTitle"].Value) as string);

					// OnSubmit recognises these buttons by their parent m_pTitles, and the shared
					// menu opens on each.
					pTitle.Submit += new EventHandler(this.OnSubmit);
					pTitle.ContextMenuStrip = m_pMenu;
					m_pTitles.Controls.Add(pTitle);
				}
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public void SaveTitles()
		{
			try
			{
				XmlElement pTitles = COptions.m_pOptions["Options"]["WndAddCashBalance"]["Titles"];

				// RemoveAll drops every child and attribute of Titles; one Title element per
				// button is then written in the order of m_pTitles.Controls, so a renamed button
				// keeps its place.
				pTitles.RemoveAll();

				for (int i = 0; i < m_pTitles.Controls.Count; i++)
				{
					// Every control in m_pTitles is taken as a CButton.
					CButton pTitle = (m_pTitles.Controls[i] as CButton);

					XmlElement pTitleElement = pTitles.OwnerDocument.CreateElement("Title");

					pTitleElement.SetAttribute("sTitle", CXml.ObjToXml(pTitle.Text));

					pTitles.AppendChild(pTitleElement);
				}

				// The options are written back by COptions.SaveOptions only after the whole list
				// is rebuilt.
				COptions.SaveOptions();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
		/// </summary>
		private System.Collections.ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
		{
			// Rows are collected as XmlNode objects; callers iterate them as XmlElement.
			System.Collections.ArrayList aRows = new System.Collections.ArrayList();

			// The packet gets one element named sCommand with the registry language and, only when
			// sAttribute is given, the filter attribute; Get("GetOffices", "Office", "iCompany",
			// 3) sends GetOffices with sLanguage and iCompany made from 3.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
			pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));

			if (sAttribute != null)
				pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));

			// The same CManager.Send arguments are used for every request in this window.
			CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// A null response gives an empty list, so callers see no rows rather than an error.
			if (pResponse == null)
				return aRows;

			// Only direct children of Packet are taken, matched by element name; other nodes are
			// ignored.
			foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				if (pNode is XmlElement && pNode.Name == sElement)
					aRows.Add(pNode);
			}

			return aRows;
		}

		/// <summary>
		/// Fills pComboBox with the sElement rows of sCommand (for sAttribute = pValue; none while
		/// pValue is not chosen). The earlier choice stays when it is still in the list.
		/// </summary>
		private void FillSelector(CComboBox pComboBox, string sCommand, string sElement, string sAttribute, object pValue)
		{
			// The previous choice is read before the list is cleared, so it can be put back
			// afterwards.
			object pPrevious = pComboBox.m_pValue;

			// m_bEventsDisabled stays set through the clear, the refill and the restore, and is
			// lowered only after them.
			pComboBox.m_bEventsDisabled = true;
			pComboBox.Items.Clear();

			// With a filter attribute but no parent choice, no request is sent and the list stays
			// empty; InitializeCompanies passes no attribute and always asks.
			if (sAttribute == null || pValue != null)
			{
				// The item id comes from attribute "i" + sElement, so sElement Cashier reads
				// iCashier, and the item text from sTitle.
				foreach (XmlElement pRow in Get(sCommand, sElement, sAttribute, pValue))
					pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute("i" + sElement)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
			}

			pComboBox.m_pValue = pPrevious;
			pComboBox.m_bEventsDisabled = false;
		}

		public void InitializeCompanies()
		{
			try
			{
				// Every company, with no filter attribute.
				FillSelector(m_pCompany, "GetCompanies", "Company", null, null);
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// The offices of the chosen company.
		/// </summary>
		public void InitializeOffices()
		{
			try
			{
				// m_pCompany is read at call time, so the company must be chosen before this runs.
				FillSelector(m_pOffice, "GetOffices", "Office", "iCompany", m_pCompany.m_pValue);
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// The cash registers of the chosen office.
		/// </summary>
		public void InitializeCashiers()
		{
			try
			{
				// m_pOffice is read at call time, so the office must be chosen before this runs.
				FillSelector(m_pCashier, "GetCashiers", "Cashier", "iOffice", m_pOffice.m_pValue);
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// Reads the cash book m_iComputer/m_iSequence (GetDocuments) into the header and its
		/// entries (Item children) into the grid.
		/// </summary>
		public void InitializeDocument()
		{
			try
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
				// Both identity fields are sent; OnLoad calls this only when both are set.
				pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(this.m_iComputer));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(this.m_iSequence));

				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// The first Document child of Packet is the book; no response counts the same as
				// no book.
				XmlElement pDocument = pResponse == null ? null : pResponse["Packet"]["Document"];

				if (pDocument == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "NOTFOUND", "Blagajniški dnevnik ne obstaja več."), CDebug.Error);
					// Abort ends the dialog when the stored book is gone.
					this.DialogResult = DialogResult.Abort;
					return;
				}

				// The order matters: the company is set before InitializeOffices because that
				// reads m_pCompany, and the office before InitializeCashiers; otherwise the office
				// would be restored against a list built for the previous company.
				this.m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
				this.InitializeOffices();
				this.m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
				this.InitializeCashiers();
				this.m_pCashier.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCashier"));

				// pCreated is converted twice; the picker changes only when the conversion gives a
				// DateTime, otherwise it keeps the time OnLoad put there.
				if (CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) is DateTime)
					this.m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));

				foreach (XmlNode pNode in pDocument.ChildNodes)
				{
					XmlElement pItem = pNode as XmlElement;

					if (pItem == null || pItem.Name != "Item")
						continue;

					// Values go in by position in the constructor's column order; iComputer and
					// iSequence come from the identity fields, not from the item.
					this.m_pDataGrid.Rows.Add(
						this.m_iComputer,
						this.m_iSequence,
						CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
						CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")),
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")),
						CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iOriginalTotal")));
				}
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// F2 / double click: the current entry goes back into the fields to be changed; F3 then
		/// replaces it (m_iDocumentItem).
		/// </summary>
		public void UpdateItem()
		{
			try
			{
				if (m_pDataGrid.CurrentRow == null)
					return;

				DataGridViewRow pRow = m_pDataGrid.CurrentRow;
				// A cell without a decimal counts as 0.
				decimal iTotal = pRow.Cells["iTotal"].Value is decimal ? (decimal)pRow.Cells["iTotal"].Value : 0;
				decimal iOriginalTotal = pRow.Cells["iOriginalTotal"].Value is decimal ? (decimal)pRow.Cells["iOriginalTotal"].Value : 0;

				// m_iDocumentItem marks the row that FinishItem will overwrite; a row without an
				// int number leaves it null, so F3 would add a new entry.
				this.m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as int?;
				this.m_pTitle.m_pValue = pRow.Cells["sTitle"].Value;

				// Kind from the amounts: both nonzero gives receipt and payout, only a payout
				// gives payout, and anything else gives receipt, a row of two zeros included. For
				// example (50, 50), (0, 20) and (30, 0) give the three kinds in that order.
				if (iTotal != 0 && iOriginalTotal != 0)
					this.m_pInlayOutlay.Checked = true;
				else if (iOriginalTotal != 0)
					this.m_pOutlay.Checked = true;
				else
					this.m_pInlay.Checked = true;

				// iTotal is used when nonzero, otherwise iOriginalTotal; for (50, 50) that is 50,
				// the one amount FinishItem wrote into both.
				this.m_pValue.m_pValue = iTotal != 0 ? iTotal : iOriginalTotal;
				this.m_pValue.Focus();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// F3: the event in the fields becomes an entry (or replaces the one taken with F2): a
		/// receipt goes to iTotal, a payout to iOriginalTotal, a receipt and payout (money taken in
		/// and handed on at once, as card payments) to both. The fields are cleared for the next one.
		/// </summary>
		public void FinishItem()
		{
			try
			{
				// Checks run in the order event kind, value, description; the first failure shows
				// its message, focuses its field and returns with the grid unchanged.
				if (!m_pInlay.Checked && !m_pOutlay.Checked && !m_pInlayOutlay.Checked)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "TYPENOTSELECTED", "Dogodek ni izbran."), CDebug.Error);
					this.m_pInlay.Focus();
					return;
				}

				// Empty, zero and negative values are refused, so every entry carries a positive
				// amount.
				if (!(this.m_pValue.m_pValue is decimal) || (decimal)this.m_pValue.m_pValue <= 0)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "VALUEEMPTY", "Vrednost ni vnešena."), CDebug.Error);
					this.m_pValue.Focus();
					return;
				}

				string sTitle = this.m_pTitle.m_pValue as string;

				// A description of only whitespace counts as empty.
				if (sTitle == null || sTitle.Trim().Equals(""))
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "TITLEEMPTY", "Opis ni vnešen."), CDebug.Error);
					this.m_pTitle.Focus();
					return;
				}

				decimal iValue = (decimal)this.m_pValue.m_pValue;
				DataGridViewRow pRow = null;

				// The row being changed is found by entry number rather than position; if several
				// rows match, the last one wins.
				if (this.m_iDocumentItem != null)
				{
					foreach (DataGridViewRow pLine in m_pDataGrid.Rows)
					{
						if (this.m_iDocumentItem.Equals(pLine.Cells["iDocumentItem"].Value))
							pRow = pLine;
					}
				}

				if (pRow == null)
				{
					// A new entry gets the next entry number of the book.
					int iDocumentItem = 1;

					// The next number is one above the highest int entry number. Rows 1, 4, 2
					// raise the counter to 2, then 5, and it stays 5; an empty grid gives 1, and
					// numbers freed by F4 are not reused.
					foreach (DataGridViewRow pLine in m_pDataGrid.Rows)
					{
						if (pLine.Cells["iDocumentItem"].Value is int && (int)pLine.Cells["iDocumentItem"].Value >= iDocumentItem)
							iDocumentItem = (int)pLine.Cells["iDocumentItem"].Value + 1;
					}

					// Rows.Add() returns the new row's index, which is used to fetch the row.
					pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
					pRow.Cells["iDocumentItem"].Value = iDocumentItem;
				}

				// The identity cells take the current book fields, both null for a book not yet
				// stored.
				pRow.Cells["iComputer"].Value = this.m_iComputer;
				pRow.Cells["iSequence"].Value = this.m_iSequence;
				pRow.Cells["sTitle"].Value = sTitle;
				// The amount is split by kind: with a value of 50, payout gives (0, 50), receipt
				// gives (50, 0) and receipt and payout gives (50, 50).
				pRow.Cells["iTotal"].Value = m_pOutlay.Checked ? 0m : iValue;
				pRow.Cells["iOriginalTotal"].Value = m_pInlay.Checked ? 0m : iValue;
				// Making the written row current lets F2 or F4 act on it next.
				m_pDataGrid.CurrentCell = pRow.Cells["sTitle"];

				// Value and description are cleared but the event kind stays checked, so further
				// entries of the same kind need only value and description; InitializeScreen then
				// locks the selectors because the grid has a row.
				this.m_iDocumentItem = null;
				this.m_pValue.m_pValue = null;
				this.m_pTitle.m_pValue = null;
				this.InitializeScreen();
				this.m_pValue.Focus();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// F4: removes the current entry.
		/// </summary>
		public void DeleteItem()
		{
			try
			{
				if (m_pDataGrid.CurrentRow == null)
					return;

				// The remaining rows keep their entry numbers.
				m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
				// Clears any F2 edit in progress, so the next F3 adds a new entry;
				// InitializeScreen then enables the selectors again only if the grid is now empty
				// and the book is new.
				this.m_iDocumentItem = null;
				this.InitializeScreen();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// The document command of the book: iType 16 (Blagajniški dnevnik), its cash register,
		/// date, the sums of receipts (iTotal) and payouts (iOriginalTotal) and the entries as Item
		/// children.
		/// </summary>
		private CCommunicationDocument DocumentCommand(string sCommand, object iComputer, object iSequence)
		{
			CCommunicationDocument pRequest = new CCommunicationDocument();
			XmlElement pDocument = pRequest.CreateElement(sCommand);
			pRequest["Packet"].AppendChild(pDocument);

			// Identity attributes are written only when non-null; the AddDocument call passes a
			// null sequence, so it carries only iComputer.
			if (iComputer != null)
				pDocument.SetAttribute("iComputer", CXml.ObjToXml(iComputer));

			if (iSequence != null)
				pDocument.SetAttribute("iSequence", CXml.ObjToXml(iSequence));

			pDocument.SetAttribute("iType", CXml.ObjToXml(16));
			// iStatus 3 and bBooked false are sent as fixed values on every add and update.
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
			// pCreated carries the picker's full date and time.
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));

			decimal iTotal = 0;
			decimal iOriginalTotal = 0;

			// One Item per row in grid order; the totals sum each column with non-decimal cells
			// counted as 0, so rows (50, 0), (0, 20) and (30, 30) give iTotal 80 and
			// iOriginalTotal 50.
			foreach (DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				XmlElement pItem = pRequest.CreateElement("Item");
				pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
				pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
				pItem.SetAttribute("iTotal", CXml.ObjToXml(pRow.Cells["iTotal"].Value));
				pItem.SetAttribute("iOriginalTotal", CXml.ObjToXml(pRow.Cells["iOriginalTotal"].Value));
				pDocument.AppendChild(pItem);

				iTotal += pRow.Cells["iTotal"].Value is decimal ? (decimal)pRow.Cells["iTotal"].Value : 0;
				iOriginalTotal += pRow.Cells["iOriginalTotal"].Value is decimal ? (decimal)pRow.Cells["iOriginalTotal"].Value : 0;
			}

			pDocument.SetAttribute("iTotal", CXml.ObjToXml(iTotal));
			pDocument.SetAttribute("iOriginalTotal", CXml.ObjToXml(iOriginalTotal));

			return pRequest;
		}

		/// <summary>
		/// F12: stores the book (AddDocument for this workstation, numbered by its sequence, or
		/// UpdateDocument of a loaded one). On success m_iComputer and m_iSequence name it.
		/// </summary>
		public bool UpdateDocument()
		{
			try
			{
				// Company, office, register and at least one entry are checked in that order; each
				// failure focuses its control and returns false, so F12 leaves the window open.
				if (m_pCompany.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
					m_pCompany.Focus();
					return false;
				}

				if (m_pOffice.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
					m_pOffice.Focus();
					return false;
				}

				if (m_pCashier.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "CASHIERNOTSELECTED", "Blagajna ni izbrana."), CDebug.Error);
					m_pCashier.Focus();
					return false;
				}

				if (m_pDataGrid.Rows.Count == 0)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "NOITEMS", "Blagajniški dnevnik nima dogodkov."), CDebug.Error);
					m_pValue.Focus();
					return false;
				}

				object iComputer = this.m_iComputer;

				if (iComputer == null)
				{
					// A new book belongs to this workstation.
					iComputer = CManager.Computer;

					// Without a workstation number from CManager.Computer the book is not sent and
					// false is returned with no message from this method.
					if (iComputer == null)
						return false;
				}

				// AddDocument while m_iSequence is null, otherwise UpdateDocument, with either the
				// stored workstation number or this workstation's.
				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, DocumentCommand(this.m_iSequence == null ? "AddDocument" : "UpdateDocument", iComputer, this.m_iSequence), CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				// Send has reported a refused write already; the window stays open.
				if (pResponse == null || pResponse["Packet"]["Document"] == null)
					return false;

				// m_iComputer is taken from the response after both add and update.
				this.m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as int?;

				if (this.m_iSequence == null)
				{
					// The number of a new book is its sequence, given by the service.
					this.m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as int?;

					// After a successful add, the whole book is sent again as UpdateDocument under
					// the returned identity. If that send returns null, false is returned, but
					// m_iComputer and m_iSequence are already set, so the next F12 sends
					// UpdateDocument rather than a second AddDocument.
					if (CManager.Send(CManager.m_pSession, DocumentCommand("UpdateDocument", this.m_iComputer, this.m_iSequence), CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
						return false;
				}

				return true;
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			// Reached only after a caught exception, which counts as not stored.
			return false;
		}

		/// <summary>
		/// The import buttons: the value becomes the sum of the payments of the chosen cash
		/// register's receipts (documents of type 1) of the book's day, of cash payments (payment
		/// type 0) or of bank card payments (7 bank card, 1 EFT terminal). A payment line without its
		/// own iType has the type of its payment (GetPayments).
		/// </summary>
		public void ImportPayments(bool bBankCards)
		{
			try
			{
				// The register is required because the receipts are filtered by it.
				if (m_pCashier.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashBalance" + "_" + "CASHIERNOTSELECTED", "Blagajna ni izbrana."), CDebug.Error);
					m_pCashier.Focus();
					return;
				}

				// Maps the iPayment attribute text to its payment type from GetPayments; only
				// payments whose iType converts to an int enter, and a repeated iPayment keeps the
				// last one.
				System.Collections.Generic.Dictionary<string, int> aPaymentTypes = new System.Collections.Generic.Dictionary<string, int>();

				foreach (XmlElement pPayment in Get("GetPayments", "Payment", null, null))
				{
					if (CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iType")) is int)
						aPaymentTypes[pPayment.GetAttribute("iPayment")] = (int)CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iType"));
				}

				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
				// Asks for documents of type 1 for the chosen register over the whole calendar day
				// of m_pCreated; a picked time of 14:30 gives 00:00:00 to 23:59:59 of that day.
				pRequest["Packet"]["GetDocuments"].SetAttribute("iType", CXml.ObjToXml(1));
				pRequest["Packet"]["GetDocuments"].SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
				pRequest["Packet"]["GetDocuments"].SetAttribute("pFromDate", CXml.ObjToXml(m_pCreated.Value.Date));
				pRequest["Packet"]["GetDocuments"].SetAttribute("pToDate", CXml.ObjToXml(m_pCreated.Value.Date.AddDays(1).AddSeconds(-1)));

				CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				// A failed request leaves value and description as they were.
				if (pResponse == null)
					return;

				decimal iValue = 0;

				// GetElementsByTagName finds Document elements at any depth under Packet, while
				// only their direct Payment children are read.
				foreach (XmlElement pDocument in pResponse["Packet"].GetElementsByTagName("Document"))
				{
					foreach (XmlNode pNode in pDocument.ChildNodes)
					{
						XmlElement pPayment = pNode as XmlElement;

						if (pPayment == null || pPayment.Name != "Payment")
							continue;

						// The type is the line's own iType when it converts, else the mapped type
						// of its iPayment, else -1, which matches neither filter, so the line is
						// skipped.
						int iType = -1;

						if (CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iType")) is int)
							iType = (int)CXml.XmlToObj(typeof(int), pPayment.GetAttribute("iType"));
						else if (aPaymentTypes.ContainsKey(pPayment.GetAttribute("iPayment")))
							iType = aPaymentTypes[pPayment.GetAttribute("iPayment")];

						// Bank card import counts types 7 and 1, cash import type 0. Lines of cash
						// 10, type 7 at 20 and type 1 at 5 give 10 for cash and 25 for bank cards.
						if (bBankCards ? (iType == 7 || iType == 1) : iType == 0)
						{
							object pValue = CXml.XmlToObj(typeof(decimal), pPayment.GetAttribute("iValue"));
							// A payment whose iValue does not convert to decimal adds 0.
							iValue += pValue is decimal ? (decimal)pValue : 0;
						}
					}
				}

				// The sum replaces the value even when it is 0, for example on a day without
				// matching payments.
				this.m_pValue.m_pValue = iValue;

				// The button text becomes the description only when none is typed, so a typed
				// description is kept.
				if (this.m_pTitle.m_pValue == null || (this.m_pTitle.m_pValue as string).Trim().Equals(""))
					this.m_pTitle.m_pValue = bBankCards ? m_pImportBankCardPayments.Text : m_pImportNormalPayments.Text;
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}
	#endregion
	#region Event handlers

		/// <summary>
		/// Starts empty (a new book for now, dated now) and reads the book m_iComputer/m_iSequence
		/// when one is given.
		/// </summary>
		public void OnLoad(object sender, EventArgs e)
		{
			try
			{
				// Each load starts from an empty grid with no edit in progress, so reopening the
				// singleton does not show the previous book's entries.
				this.m_pDataGrid.Rows.Clear();
				this.m_iDocumentItem = null;

				// Each selector is reset with m_bEventsDisabled set, the same flag FillSelector
				// uses around its refill.
				this.m_pCompany.m_bEventsDisabled = true;
				this.m_pCompany.m_pValue = null;
				this.m_pCompany.m_bEventsDisabled = false;
				this.m_pOffice.m_bEventsDisabled = true;
				this.m_pOffice.m_pValue = null;
				this.m_pOffice.m_bEventsDisabled = false;
				this.m_pCashier.m_bEventsDisabled = true;
				this.m_pCashier.m_pValue = null;
				this.m_pCashier.m_bEventsDisabled = false;

				// No event kind is checked, so FinishItem first asks for one.
				this.m_pInlay.Checked = false;
				this.m_pOutlay.Checked = false;
				this.m_pInlayOutlay.Checked = false;
				this.m_pValue.m_pValue = null;
				this.m_pTitle.m_pValue = null;
				this.m_pCreated.Value = DateTime.Now;

				// With the company just set to null, FillSelector sends no office or cashier
				// request and leaves those two lists empty.
				this.InitializeCompanies();
				this.InitializeOffices();
				this.InitializeCashiers();

				// A stored book is read only when both identity fields are set.
				if (this.m_iComputer != null && this.m_iSequence != null)
					this.InitializeDocument();

				// Runs last, so the lock reflects the loaded rows and identity.
				this.InitializeScreen();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// F2 change, F3 finish and F4 delete an entry; F12 stores the book and closes; Escape
		/// closes without storing.
		/// </summary>
		public void OnKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				switch (e.KeyCode)
				{
					case Keys.F2:
						this.UpdateItem();
						// Each handled key is marked Handled; other keys pass through unchanged.
						e.Handled = true;
						break;

					case Keys.F3:
						this.FinishItem();
						e.Handled = true;
						break;

					case Keys.F4:
						this.DeleteItem();
						e.Handled = true;
						break;

					case Keys.F12:
						// OK is set only when UpdateDocument returns true; otherwise the window
						// stays open with its messages shown.
						if (this.UpdateDocument())
							this.DialogResult = DialogResult.OK;
						e.Handled = true;
						break;

					case Keys.Escape:
						// Cancel stores nothing; the grid keeps its rows until the next OnLoad
						// clears them.
						this.DialogResult = DialogResult.Cancel;
						e.Handled = true;
						break;
				}
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// A quick-title button puts its text in the description; the import buttons fill the value;
		/// the shortcut buttons go on to the base as their keys.
		/// </summary>
		public override void OnSubmit(object sender, EventArgs e)
		{
			try
			{
				// Import buttons are checked first, then any CButton whose parent is m_pTitles;
				// every other sender goes to base.OnSubmit.
				if (sender == m_pImportNormalPayments)
				{
					this.ImportPayments(false);
					return;
				}

				if (sender == m_pImportBankCardPayments)
				{
					this.ImportPayments(true);
					return;
				}

				if (sender is CButton && (sender as CButton).Parent == m_pTitles)
				{
					// The quick title replaces the description and focus moves to the value box.
					this.m_pTitle.m_pValue = (sender as CButton).Text;
					this.m_pValue.Focus();
					return;
				}

				base.OnSubmit(sender, e);
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		/// <summary>
		/// A double click on an entry changes it, as F2 does.
		/// </summary>
		public void OnDoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Only the grid has this handler wired, so the sender test passes for grid double
				// clicks.
				if (sender == m_pDataGrid)
					this.UpdateItem();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public void OnShown(object sender, EventArgs e)
		{
			try
			{
				// Focus goes to the first unset selector in company, office, register order, else
				// to the value box; for a loaded book all three are set, so typing starts at the
				// value.
				if (this.m_pCompany.m_pValue == null)
					this.m_pCompany.Focus();
				else if (this.m_pOffice.m_pValue == null)
					this.m_pOffice.Focus();
				else if (this.m_pCashier.m_pValue == null)
					this.m_pCashier.Focus();
				else
					this.m_pValue.Focus();
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public void OnValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (sender == m_pInlay)
				{
					// The cash import cell's visibility follows the receipt button's Checked
					// state.
					if (m_pInlay.Checked == true)
						m_pLayout["pImportNormalPayments"].m_bVisible = true;
					else
						m_pLayout["pImportNormalPayments"].m_bVisible = false;
				}

				if (sender == m_pInlayOutlay)
				{
					// The bank card import cell's visibility follows the receipt and payout
					// button's Checked state.
					if (m_pInlayOutlay.Checked == true)
						m_pLayout["pImportBankCardPayments"].m_bVisible = true;
					else
						m_pLayout["pImportBankCardPayments"].m_bVisible = false;
				}

				if (sender == m_pCompany)
				{
					// Offices are refilled before cash registers, because InitializeCashiers reads
					// the office value restored by the office refill.
					InitializeOffices();
					InitializeCashiers();
				}

				if (sender == m_pOffice)
				{
					// An office change refreshes only the cash registers.
					InitializeCashiers();
				}
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public void OnItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			try
			{
				if (sender == m_pMenu)
				{
					// SourceControl is the quick-title button on which the menu was opened; the
					// menu holds only UpdateTitle, so any click means a rename.
					CButton pTitle = (m_pMenu.SourceControl as CButton);

					// CWndInput is a shared window, so SetDefaults is called before it is set up
					// for one-line string input prefilled with the current button text.
					CWndInput.Instance.SetDefaults();
					CWndInput.Instance.m_bEnterSubmit = true;
					CWndInput.Instance.m_pType = typeof(string);
					CWndInput.Instance.m_bMultiLine = false;
					CWndInput.Instance.m_pValue = pTitle.Text;
					CWndInput.Instance.m_sDescription = CTranslator.Translate("WndAddCashBalance" + "_" + "4BFD2F3A", "Vnesite vsebino tipke");

					CWndInput.Instance.m_bCapsLock = false;

					if (CWndInput.Instance.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						// On OK, the button gets the new text, every title is saved and the panel
						// is rebuilt from the saved options; a cancelled dialog changes nothing.
						pTitle.Text = (CWndInput.Instance.m_pValue as string);

						SaveTitles();
						InitializeTitles();
					}
				}
			}
			catch (Exception ex)
			{
			    string sMessage = (ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace);
			    
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

	#endregion

	#region Overridden methods

		/// <summary>
		/// With bDisposing true, ReleaseResources runs and the finally makes base.Dispose(true) run
		/// even if it throws; with false, only base.Dispose(false) runs.
		/// </summary>
		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing == true)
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

	#endregion
}
#endregion
