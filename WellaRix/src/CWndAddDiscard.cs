/*
 * Runs a modal window for entering a stock write-off: a header of company, office, storage, date
 * and notice, and a grid of item lines. The company, office and storage combos cascade through
 * OnValueChanged, and each list is refilled from the server by Get. Return in the item search box
 * opens CWndItems, and InitializeItem fetches the chosen item's price and its stock in the chosen
 * storage. F3 turns the detail into a grid line, F2 or a double-click brings a line back, F4
 * removes it, and F12 sends the whole document through UpdateDocument. The fields m_iComputer and
 * m_iSequence identify a stored document and are read by OnLoad, so they must be set before the
 * window loads to open an existing one.
 */
using System;
using System.Drawing;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

partial class CWndAddDiscard : CWindow
{

	/// <summary>
	/// The shared window. The constructor stores itself here, and Instance creates the window on
	/// first use and returns this same object after that.
	/// </summary>
	public static CWndAddDiscard m_pInstance = null;

	/********** Data **********/

	public ValueType m_iComputer, m_iSequence;

	/********** Layout **********/

	public CPanel m_pLayout;

	/********** Data **********/

	public ValueType m_iDocumentItem, m_iItem;
	
	/// <summary>
	/// Each combo's ValueChanged goes to OnValueChanged, which branches on the sender to refill the
	/// dependent lists.
	/// </summary>
	public CComboBox m_pCompany, m_pOffice, m_pStorage;
	
	/// <summary>
	/// The search box holds text, the amount and price boxes hold decimals, and the notice is
	/// multiline text.
	/// </summary>
	public CTextBox m_pItemSearch, m_pAmount, m_pValue, m_pNotice;
	
	public CDateTimePicker m_pCreated;
	
	public CDataGridView m_pDataGrid;

	/********** Constructor **********/

	public CWndAddDiscard() : base()
	{
		// Tells the finally block whether to dispose: it is set on the normal return, on the early
		// return and at the end of the catch, so Dispose(true) runs only if neither path
		// completes.
		bool bOK = false;
		try
		{

			// When an instance already exists, this object returns before any layout, control or
			// handler is created; Instance is the path that reuses the first window.
			if (m_pInstance != null)
			{
				bOK = true;
				return;
			}
			
			// Stored before the controls are built, so Instance returns this object even when the
			// catch below handled a failure partway through.
			m_pInstance = this;
			
			/********** Declaration **********/
			
			FlowLayoutPanel pShortcutsLeft, pShortcutsRight;
			
			/********** Initialization **********/

			Size = new Size(770, 590);
			Text = CTranslator.Translate("WndAddDiscard" + "_" + "4BBF1DD6", "Odpis blaga");

			// Load resets the form and fills the lists on every showing; Shown then moves focus to
			// the first field that is still empty.
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			
			// Handles the Return, F2, F3, F4 and F12 shortcuts; see OnKeyDown.
			KeyDown += new KeyEventHandler(OnKeyDown);

			/********** Data **********/

			m_iComputer = null;
			// Both null starts a new document; a caller sets them before showing the window to
			// open a stored one.
			m_iSequence = null;

			/********** Layout **********/

			m_pLayout = new CPanel();
			// Two header boxes side by side (95px tall), the item detail strip (90px), the grid
			// taking the rest of the height ("*"), and a 30px status row holding the shortcuts.
			// The ids in the markup are the keys used below to place the controls.
			m_pLayout.Initialize
			(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"95px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "COMPANY", "Podjetje")) + "</td>" +
												"<td id=\"pCompany\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "OFFICE", "Poslovalnica")) + "</td>" +
												"<td id=\"pOffice\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"100px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "STORAGE", "Skladišče")) + "</td>" +
												"<td id=\"pStorage\" style=\"width: 200px\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\">" +
												"<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "DATE", "Datum")) + "</td>" +
												"<td id=\"pCreated\" style=\"width: 200px\"></td>" +
											"</tr>" +
											"<tr height=\"*\">" +
												"<td width=\"70px\" style=\"font-size: 11px; font-weight: bold; padding-right: 20px\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "4BD0D0D0", "Opombe")) + "</td>" +
												"<td width=\"200px\" id=\"pNotice\"></td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"90px\">" +
									"<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
										"<table cellspacing=\"0px\">" +
											"<tr height=\"*\">" +
												"<td width=\"*\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"55px\" style=\"padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "ITEM", "Artikel")) + "</td>" +
															"<td width=\"180px\" id=\"pItem[Search]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "CIPHER", "Šifra")) + "</td>" +
															"<td width=\"90px\" id=\"pItem[Cipher]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "UNIT", "Enota")) + "</td>" +
															"<td width=\"50px\" id=\"pItem[Unit]\"></td>" +
															"<td width=\"90px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "4BD0D0E4", "Izstop. DDV")) + "</td>" +
															"<td width=\"50px\" id=\"pItem[OutputTax]\"></td>" +
															"<td width=\"55px\" style=\"padding-left: 5px; padding-right: 5px; font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "4BD0D0E7", "Zaloga")) + "</td>" +
															"<td width=\"70px\" id=\"pItem[Stock]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"50px\">" +
												"<td width=\"*\">" +
													"<table cellspacing=\"0px\">" +
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "4BD0D0ED", "MP cena")) + "</td>" +
															"<td width=\"85px\" id=\"pValue\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"70px\">" + CXml.Escape(CTranslator.Translate("WndAddDiscard" + "_" + "4BD0D0EF", "Količina")) + "</td>" +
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
		"</table>"
			);
			Controls.Add(m_pLayout);
			
			/*** Shortcuts ***/
			
			CPanel pFooter = new CPanel();
			// The footer splits the status row: a flexible left cell for the line shortcuts and a
			// 200px right cell for the close shortcut.
			pFooter.Initialize
			(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>"
			);
			m_pLayout["pShortcuts"].Controls.Add(pFooter);

			pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pFooter["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// Right-to-left flow places the close button against the right edge of its cell.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pFooter["pShortcutsRight"].Controls.Add(pShortcutsRight);
			
			// The keys F2, F3 and F4 match the cases handled in OnKeyDown.
			AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF211E", "popravi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2120", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2123", "briši art."));

			CButton pCloseDiscard = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddDiscard" + "_" + "4D3482BF", "zapri odpis"));
			pCloseDiscard.m_bSelectable = true;
			
			/*** Company ***/
			
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			
			// All three combos share one handler; OnValueChanged uses the sender to decide which
			// lists to refill.
			m_pCompany.ValueChanged += new System.EventHandler(OnValueChanged);
			
			/*** Office ***/
			
			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			
			m_pOffice.ValueChanged += new System.EventHandler(OnValueChanged);
			
			/*** Storage ***/
			
			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			
			m_pStorage.ValueChanged += new System.EventHandler(OnValueChanged);

			/*** Item ***/
			
			m_pItemSearch = new CTextBox(typeof(string));
			m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
			
			m_pItemSearch.m_bSelectAll = true;
			
			// Editing the search text after an item has been chosen makes OnValueChanged drop that
			// item.
			m_pItemSearch.ValueChanged += new System.EventHandler(OnValueChanged);
			
			/*** Amount ***/
			
			m_pAmount = new CTextBox(typeof(decimal));
			// The amount is shown with four decimals, and FinishItem accepts only a decimal
			// greater than zero.
			m_pAmount.m_sFormat = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount);
			
			/*** Value ***/
			
			m_pValue = new CTextBox(typeof(decimal));
			// Read-only because the price comes from the item; InitializeItem fills it, and
			// FinishItem reads it as the line price.
			m_pValue.Enabled = false;
			m_pValue.m_sFormat = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);
			
			/*** Created ***/
			
			m_pCreated = new CDateTimePicker();
			// OnLoad sets the date to now again on each load, because the window is reused.
			m_pCreated.Value = System.DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			/*** Notice ***/
			
			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Height = 60;
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);
			
			// OnValueChanged has no branch for the notice, so edits here trigger nothing else.
			m_pNotice.ValueChanged += new EventHandler(OnValueChanged);

			/*** Grid ***/
			
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid is read-only, so lines change only through F2, F3, F4 and double-click.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);	
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The column order matters: InitializeDocument adds rows by position as iItem,
			// iComputer, iSequence, iDocumentItem, sCipher, sTitle, iValue, iAmount, iTotal. The
			// first four are hidden keys that FinishItem, UpdateItem and UpdateDocument read by
			// column name.
			CDataGridViewTextBoxColumn pItem = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
			pItem.Visible = false;
			m_pDataGrid.Columns.Add(pItem);

			CDataGridViewTextBoxColumn pComputer = new CDataGridViewTextBoxColumn("iComputer", "iComputer", typeof(int), null);
			pComputer.Visible = false;
			m_pDataGrid.Columns.Add(pComputer);

			CDataGridViewTextBoxColumn pSequence = new CDataGridViewTextBoxColumn("iSequence", "iSequence", typeof(int), null);
			pSequence.Visible = false;
			m_pDataGrid.Columns.Add(pSequence);

			CDataGridViewTextBoxColumn pDocumentItem = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
			pDocumentItem.Visible = false;
			m_pDataGrid.Columns.Add(pDocumentItem);
			
			// FinishItem makes this cell current after it writes a line, so the new or edited line
			// is selected.
			CDataGridViewTextBoxColumn pCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddDiscard" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			pCipher.m_bMarked = true;
			pCipher.Width = 100;
			m_pDataGrid.Columns.Add(pCipher);
			
			CDataGridViewTextBoxColumn pTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddDiscard" + "_" + "ITEM", "Artikel"), typeof(string), null);
			pTitle.m_bFill = true;
			m_pDataGrid.Columns.Add(pTitle);

			// The line price is shown with four decimals here, while the detail box shows two.
			CDataGridViewTextBoxColumn pValue = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2686", "MP cena"), typeof(decimal), "N4");
			pValue.Width = 80;
			m_pDataGrid.Columns.Add(pValue);
			
			CDataGridViewTextBoxColumn pAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF268A", "Količina"), typeof(decimal), "N4");
			pAmount.Width = 80;
			m_pDataGrid.Columns.Add(pAmount);

			// FinishItem fills this as the price times the amount, rounded to two decimals;
			// UpdateDocument sums it into the document total.
			CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF268D", "Znesek"), typeof(decimal), "N2");
			pTotal.Width = 80;
			m_pDataGrid.Columns.Add(pTotal);

			bOK = true;
			return;
		}
		catch (Exception x)
		{
			// The message joins the exception's own trace with the current call stack. It is then
			// logged, written, mailed and shown, and every method below handles errors the same
			// way.
			string sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
			bOK = true;
		}
		finally
		{
			// This disposes a window whose setup did not reach either assignment of bOK.
			if (!bOK) Dispose(true);
		}
	}

	/********** Destructor **********/

	private void Destroy()
	{
		// Dispose(true) calls this before the base disposal; its try block holds no statements.
		string sCatch;

		try
		{
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}

	public static CWndAddDiscard Instance
	{
		get
		{
			string sCatch;

			try
			{
				// The window is created lazily on the first read and reused afterwards; OnLoad
				// clears its state on each showing.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddDiscard();
				}
			}
			catch (Exception x)
			{
				sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sCatch);
				CDebug.Write(sCatch);
				CDebug.SendMail("Debug report", sCatch);
				CDebug.Show(sCatch, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	public void InitializeScreen()
	{
		string sCatch;

		try
		{
			// While the grid is empty, the header may still change. Once any line exists, company,
			// office and storage are all locked, so the lines stay tied to the header they were
			// entered under.
			if (m_pDataGrid.Rows.Count == 0)
			{
				// A new document may pick its company and office freely. A loaded one keeps the
				// company and office it was stored with, and only its storage can change while it
				// has no lines.
				if (m_iComputer == null && m_iSequence == null)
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
			// Items can be searched only when company, office and storage are all chosen, because
			// InitializeItem asks for stock in the chosen storage. For example, with a company
			// chosen but no storage, the search box stays disabled.
			if (m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
			// The amount is enabled only once an item has been chosen, so an amount cannot be
			// typed without an item to attach it to.
			if (m_iItem == null)
			{
				m_pAmount.Enabled = false;
			}
			else
			{
				m_pAmount.Enabled = true;
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}

	public void OnShown(System.Object sender, System.EventArgs e)
	{
		string sCatch;

		try
		{
			// Focus goes to the first empty field in the order company, office, storage, notice; a
			// fully filled header, such as a loaded document with a notice, lands in the item
			// search box.
			if (m_pCompany.m_pValue == null)
			{
				m_pCompany.Focus();
			}
			else if (m_pOffice.m_pValue == null)
			{
				m_pOffice.Focus();
			}
			else if (m_pStorage.m_pValue == null)
			{
				m_pStorage.Focus();
			}
			else if (m_pNotice.m_pValue == null || m_pNotice.m_pValue.Equals(""))
			{
				m_pNotice.Focus();
			}
			else
			{
				m_pItemSearch.Focus();
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}

	public void InitializeCompanies()
	{
		string sCatch;

		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pCompany.m_pValue;
			//FILL
			this.m_pCompany.m_bEventsDisabled = true;
			// Events stay off while the list is cleared and refilled, so the refill does not
			// cascade through OnValueChanged into the office and storage lists.
			this.m_pCompany.Items.Clear();
			// Companies are requested without a filter; each returned Company element becomes one
			// entry, with iCompany as the value and sTitle as the text.
			foreach (XmlElement xeCompany in this.Get("GetCompanies", "Company", null, null))
			{
				this.m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeCompany.GetAttribute("iCompany")), (string)CXml.XmlToObj(typeof(string), xeCompany.GetAttribute("sTitle"))));
			}
			// The selection made before the refill is put back, and events are enabled again only
			// afterwards.
			this.m_pCompany.m_pValue = pPrevious;
			this.m_pCompany.m_bEventsDisabled = false;
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	public void InitializeOffices()
	{
		string sCatch;

		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pOffice.m_pValue;
			//FILL - the offices of the chosen company
			this.m_pOffice.m_bEventsDisabled = true;
			// The office list is cleared with events off for the same reason as the company list.
			this.m_pOffice.Items.Clear();
			// With no company chosen, the office list stays empty.
			if (this.m_pCompany.m_pValue != null)
			{
				// Only the offices whose iCompany equals the chosen company are requested.
				foreach (XmlElement xeOffice in this.Get("GetOffices", "Office", "iCompany", this.m_pCompany.m_pValue))
				{
					this.m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeOffice.GetAttribute("iOffice")), (string)CXml.XmlToObj(typeof(string), xeOffice.GetAttribute("sTitle"))));
				}
			}
			// The previous office value is assigned back as it was before the fill.
			this.m_pOffice.m_pValue = pPrevious;
			this.m_pOffice.m_bEventsDisabled = false;
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	public void InitializeStorages()
	{
		string sCatch;

		try
		{
			//PREVIOUS VALUE
			object pPrevious = this.m_pStorage.m_pValue;
			//FILL - the storages of the chosen office
			this.m_pStorage.m_bEventsDisabled = true;
			// The storage list is cleared with events off for the same reason as the company and
			// office lists.
			this.m_pStorage.Items.Clear();
			// With no office chosen, the storage list stays empty, so clearing the company empties
			// both dependent lists.
			if (this.m_pOffice.m_pValue != null)
			{
				// Only the storages of the chosen office are requested.
				foreach (XmlElement xeStorage in this.Get("GetStorages", "Storage", "iOffice", this.m_pOffice.m_pValue))
				{
					this.m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), xeStorage.GetAttribute("iStorage")), (string)CXml.XmlToObj(typeof(string), xeStorage.GetAttribute("sTitle"))));
				}
			}
			this.m_pStorage.m_pValue = pPrevious;
			this.m_pStorage.m_bEventsDisabled = false;
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	private ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		//DECLARATIONS
		ArrayList aRows = new ArrayList();
		//CREATE DOCUMENT
		CCommunicationDocument doc = new CCommunicationDocument();
		// The request packet holds one element named after the command. For example,
		// Get("GetOffices", "Office", "iCompany", company) sends a GetOffices element carrying the
		// language and the company, and returns the Office elements of the reply.
		doc["Packet"].AppendChild(doc.CreateElement(sCommand));
		doc["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if (sAttribute != null)
		{
			// The filter attribute is added only when a name is given; InitializeCompanies passes
			// null and gets every company.
			doc["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		//SEND DOCUMENT
		CCommunicationDocument response = CManager.Send(CManager.m_pSession, doc,
			CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
			true, false, true, false) as CCommunicationDocument;
		// With no reply, an empty list is returned, so the caller's fill loop adds nothing and the
		// combo stays empty.
		if (response == null)
		{
			return aRows;
		}
		foreach (XmlNode xn in response["Packet"].ChildNodes)
		{
			// Only direct children of Packet with exactly the requested name are kept; any other
			// element in the reply is skipped.
			if (xn is XmlElement && xn.Name == sElement)
			{
				aRows.Add(xn);
			}
		}
		return aRows;
	}
	// Shows the chosen item (m_iItem): its cipher, unit, output tax and the stock in the chosen
	// storage beside the search box, and its retail price, which is the price of the line.
	public void InitializeItem()
	{
		string sCatch;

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
				// One packet carries two requests, the item's data and its stock, so the detail is
				// filled from a single round trip.
				doc["Packet"].AppendChild(doc.CreateElement("GetItems"));
				doc["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				doc["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				doc["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
				doc["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
				doc["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				doc["Packet"].AppendChild(doc.CreateElement("GetStock"));
				doc["Packet"]["GetStock"].SetAttribute("iItem", CXml.ObjToXml(this.m_iItem));
				// Stock is asked for in the storage currently chosen, so a change of storage has
				// to call this method again; OnValueChanged does that.
				doc["Packet"]["GetStock"].SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
				//SEND DOCUMENT
				CCommunicationDocument response = (CCommunicationDocument)CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false);
				//PROCESS RESPONSE
				XmlElement xeItem = response == null ? null : response["Packet"]["Item"];
				// With no Item element in the reply, or no reply at all, the message is shown and
				// the choice is dropped, which disables the amount through InitializeScreen.
				if (xeItem == null)
				{
					// An item that is not in the registry is not chosen.
					CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "ITEMNOTEXISTS", "Artikel v šifrantu ne obstaja."), CDebug.Error);
					this.m_iItem = null;
				}
				else
				{
					//SEARCH BOX - the item's title
					this.m_pItemSearch.m_bEventsDisabled = true;
					// The title is written with events off; otherwise OnValueChanged would see the
					// search text change and clear the item just chosen.
					this.m_pItemSearch.m_pValue = (string)CXml.XmlToObj(typeof(string), xeItem.GetAttribute("sTitle"));
					this.m_pItemSearch.m_bEventsDisabled = false;
					//LABELS
					this.m_pLayout["pItem[Cipher]"].Label.Text = xeItem.GetAttribute("sCipher");
					this.m_pLayout["pItem[Unit]"].Label.Text = xeItem.GetAttribute("sUnit");
					// Labels show the attribute text as received, without parsing.
					this.m_pLayout["pItem[OutputTax]"].Label.Text = xeItem.GetAttribute("iOutputTaxPercent");
					// Stock is the sum of every Stock element's iAmount that parses as a decimal;
					// others are skipped. For example, elements with 3 and 1.5 give 4.5, shown
					// with four decimals, and a reply with none shows zero.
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
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// Chooses the item in CWndItems, searched by the text of the item search box; the amount is
	// entered next.
	public void SelectItem()
	{
		string sCatch;

		try
		{
			// The shared item window is used; its input is pre-filled with the search text while
			// its events are off.
			CWndItems pItems = CWndItems.Instance;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = this.m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// Cancelling, or confirming with no current row, leaves the detail unchanged.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			// A newly chosen item always starts a new line, so m_iDocumentItem is cleared and
			// FinishItem adds a row instead of replacing the one being edited.
			this.m_iDocumentItem = null;
			// The item is taken from the hidden iItem cell of the row chosen in CWndItems; a value
			// that is not a value type gives null.
			this.m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			this.m_pAmount.m_pValue = null;
			this.InitializeItem();
			// Focus moves to the amount only if InitializeItem kept the item, that is, if the
			// server returned it.
			if (this.m_iItem != null)
			{
				this.m_pAmount.Focus();
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// F2: the current line goes back into the item detail to be changed.
	public void UpdateItem()
	{
		string sCatch;

		try
		{
			// Without a current line there is nothing to edit.
			if (this.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			DataGridViewRow pRow = this.m_pDataGrid.CurrentRow;
			// The line's number is kept, so FinishItem later replaces this row instead of adding
			// one.
			this.m_iDocumentItem = pRow.Cells["iDocumentItem"].Value as ValueType;
			this.m_iItem = pRow.Cells["iItem"].Value as ValueType;
			// The item is fetched again, so the edited line takes the current retail price and
			// stock rather than the price stored in the row.
			this.InitializeItem();
			// Only the amount is restored from the row; the item and its price come from the fetch
			// above.
			this.m_pAmount.m_pValue = pRow.Cells["iAmount"].Value;
			this.m_pAmount.Focus();
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// F3: the item in the detail with its amount becomes a line (or replaces the line it was taken
	// from with F2); the detail is cleared for the next item.
	public void FinishItem()
	{
		string sCatch;

		try
		{
			// Finishing needs an item; without one, focus goes back to the search box.
			if (this.m_iItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				this.m_pItemSearch.Focus();
				return;
			}
			// An empty, non-decimal, zero or negative amount is rejected and focus returns to the
			// amount box.
			if (!(this.m_pAmount.m_pValue is decimal) || (decimal)this.m_pAmount.m_pValue <= 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "AMOUNTEMPTY", "Količina ni vnešena."), CDebug.Error);
				this.m_pAmount.Focus();
				return;
			}
			decimal iAmount = (decimal)this.m_pAmount.m_pValue;
			// A missing price counts as zero, which makes the line total zero.
			decimal iValue = this.m_pValue.m_pValue is decimal ? (decimal)this.m_pValue.m_pValue : 0;
			DataGridViewRow pRow = null;
			// An edited line is found by its number; if several rows carry the same number, the
			// last one wins.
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
				// An empty row is appended, and the index returned by Add is used to fetch it.
				pRow = this.m_pDataGrid.Rows[this.m_pDataGrid.Rows.Add()];
				pRow.Cells["iDocumentItem"].Value = iDocumentItem;
			}
			pRow.Cells["iItem"].Value = this.m_iItem;
			// The line is stamped with the current document keys, which are null for a document
			// not yet stored.
			pRow.Cells["iComputer"].Value = this.m_iComputer;
			pRow.Cells["iSequence"].Value = this.m_iSequence;
			// The cipher and title are copied from the detail labels and the search text, as
			// InitializeItem filled them.
			pRow.Cells["sCipher"].Value = this.m_pLayout["pItem[Cipher]"].Label.Text;
			pRow.Cells["sTitle"].Value = this.m_pItemSearch.m_pValue;
			pRow.Cells["iValue"].Value = iValue;
			pRow.Cells["iAmount"].Value = iAmount;
			// For example, price 2.49 with amount 3.3333 gives 8.299917, stored as 8.30.
			// Math.Round uses banker's rounding by default, so an exact midpoint such as 0.125
			// becomes 0.12.
			pRow.Cells["iTotal"].Value = Math.Round(iValue * iAmount, 2);
			// Making the line's cipher cell current selects the written line, so F2 or F4 acts on
			// it next.
			this.m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];
			//CLEAR ITEM DETAIL
			this.m_iDocumentItem = null;
			this.m_iItem = null;
			this.m_pItemSearch.m_bEventsDisabled = true;
			this.m_pItemSearch.m_pValue = null;
			this.m_pItemSearch.m_bEventsDisabled = false;
			this.m_pAmount.m_pValue = null;
			this.InitializeItem();
			this.m_pItemSearch.Focus();
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// F4: removes the current line.
	public void DeleteItem()
	{
		string sCatch;

		try
		{
			if (this.m_pDataGrid.CurrentRow == null)
			{
				return;
			}
			this.m_pDataGrid.Rows.Remove(this.m_pDataGrid.CurrentRow);
			// Removing the last line unlocks the header again through InitializeScreen.
			this.InitializeScreen();
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// Reads the document m_iComputer/m_iSequence (GetDocuments) into the header and the lines.
	public void InitializeDocument()
	{
		string sCatch;

		try
		{
			//CREATE DOCUMENT
			CCommunicationDocument doc = new CCommunicationDocument();
			// The document is requested by its two keys alone.
			doc["Packet"].AppendChild(doc.CreateElement("GetDocuments"));
			doc["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(this.m_iComputer));
			doc["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(this.m_iSequence));
			//SEND DOCUMENT
			CCommunicationDocument response = CManager.Send(CManager.m_pSession, doc,
				CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
				true, false, true, false) as CCommunicationDocument;
			XmlElement xeDocument = response == null ? null : response["Packet"]["Document"];
			// Without the document, the window closes with Abort, and OnLoad goes on to clear the
			// detail.
			if (xeDocument == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				this.DialogResult = DialogResult.Abort;
				return;
			}
			//HEADER
			this.m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iCompany"));
			// Offices are refilled after the company is set and before the office is assigned, and
			// storages likewise, so each value is chosen from the list that belongs to its parent.
			this.InitializeOffices();
			this.m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iOffice"));
			this.InitializeStorages();
			this.m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), xeDocument.GetAttribute("iStorage"));
			// The stored date is used only when it parses; otherwise the date OnLoad set stays.
			if (CXml.XmlToObj(typeof(DateTime), xeDocument.GetAttribute("pCreated")) is DateTime)
			{
				this.m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), xeDocument.GetAttribute("pCreated"));
			}
			this.m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), xeDocument.GetAttribute("sNotice"));
			//LINES
			foreach (XmlNode xn in xeDocument.ChildNodes)
			{
				XmlElement xeItem = xn as XmlElement;
				// Only Item children of the document become lines; any other child node is
				// skipped.
				if (xeItem == null || xeItem.Name != "Item")
				{
					continue;
				}
				// The values are given by position in the constructor's column order, with the
				// window's document keys placed in the hidden iComputer and iSequence columns.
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
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	// F12: stores the write-off (AddDocument, or UpdateDocument of a loaded one) as a
	// finished stock document of type 15 with its lines. On success m_iComputer and
	// m_iSequence name the stored document and the window closes with OK.
	public bool UpdateDocument()
	{
		string sCatch;

		try
		{
			//CHECKS
			if (this.m_pCompany.m_pValue == null)
			{
				// Checks run in header order (company, office, storage, then at least one line),
				// and the first one that fails gets the focus.
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				this.m_pCompany.Focus();
				return false;
			}
			if (this.m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
				this.m_pOffice.Focus();
				return false;
			}
			if (this.m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				this.m_pStorage.Focus();
				return false;
			}
			if (this.m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddDiscard" + "_" + "NOITEMS", "Ni artiklov."), CDebug.Error);
				this.m_pItemSearch.Focus();
				return false;
			}
			//CREATE DOCUMENT
			bool bAdd = this.m_iComputer == null || this.m_iSequence == null;
			// The request is AddDocument when either key is null and UpdateDocument otherwise;
			// only an update carries the keys.
			CCommunicationDocument doc = new CCommunicationDocument();
			XmlElement xeDocument = doc.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			doc["Packet"].AppendChild(xeDocument);
			if (!bAdd)
			{
				xeDocument.SetAttribute("iComputer", CXml.ObjToXml(this.m_iComputer));
				xeDocument.SetAttribute("iSequence", CXml.ObjToXml(this.m_iSequence));
			}
			// Type and status are fixed for every write-off sent from this window.
			xeDocument.SetAttribute("iType", CXml.ObjToXml(15));
			xeDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			xeDocument.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
			xeDocument.SetAttribute("iOffice", CXml.ObjToXml(this.m_pOffice.m_pValue));
			xeDocument.SetAttribute("iStorage", CXml.ObjToXml(this.m_pStorage.m_pValue));
			// The document year is taken from the chosen date, not from today.
			xeDocument.SetAttribute("iYear", CXml.ObjToXml(this.m_pCreated.Value.Year));
			xeDocument.SetAttribute("pCreated", CXml.ObjToXml(this.m_pCreated.Value));
			xeDocument.SetAttribute("sNotice", CXml.ObjToXml(this.m_pNotice.m_pValue));
			// Every write-off is sent as not booked.
			xeDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
			//LINES
			decimal iTotal = 0;
			// Each grid row becomes one Item element carrying the values as they appear in the
			// row.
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
				// The document total is the sum of the line totals that are decimals. For example,
				// lines of 8.30 and 1.20 give 9.50.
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
			// The keys are read from the reply, so a document just added is identified by what the
			// server assigned.
			this.m_iComputer = CXml.XmlToObj(typeof(int), response["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
			this.m_iSequence = CXml.XmlToObj(typeof(int), response["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
			return true;
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
		// This is reached only after the catch, so an exception counts as a failed save and keeps
		// the window open.
		return false;
	}
	public void OnLoad(object sender, EventArgs e)
	{
		string sCatch;

		try
		{
			//RESET
			this.m_pDataGrid.Rows.Clear();
			// Each combo is reset with its events off, so clearing one does not cascade through
			// OnValueChanged during the reset.
			this.m_pCompany.m_bEventsDisabled = true;
			this.m_pCompany.m_pValue = null;
			this.m_pCompany.m_bEventsDisabled = false;
			this.m_pOffice.m_bEventsDisabled = true;
			this.m_pOffice.m_pValue = null;
			this.m_pOffice.m_bEventsDisabled = false;
			this.m_pStorage.m_bEventsDisabled = true;
			this.m_pStorage.m_pValue = null;
			this.m_pStorage.m_bEventsDisabled = false;
			this.m_iItem = null;
			this.m_iDocumentItem = null;
			this.m_pItemSearch.m_bEventsDisabled = true;
			this.m_pItemSearch.m_pValue = null;
			this.m_pItemSearch.m_bEventsDisabled = false;
			this.m_pAmount.m_pValue = null;
			this.m_pNotice.m_pValue = null;
			// The reused window starts each showing with an empty grid, no item, no notice and
			// today's date.
			this.m_pCreated.Value = DateTime.Now;
			//FILL LISTS
			this.InitializeCompanies();
			this.InitializeOffices();
			this.InitializeStorages();
			//LOAD DOCUMENT
			if (this.m_iComputer != null && this.m_iSequence != null)
			{
				// A stored document is loaded only when both keys are set.
				this.InitializeDocument();
			}
			// With no item chosen, this clears the detail and runs InitializeScreen to set which
			// fields are enabled.
			this.InitializeItem();
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		string sCatch;

		try
		{
			switch (e.KeyCode)
			{
				//SEARCH - Return in a search box opens its selector
				case Keys.Return:
					// Return opens the item selector only from the search box; in any other
					// control the key passes through.
					if (this.ActiveControl == this.m_pItemSearch)
					{
						this.SelectItem();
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
				//CLOSE WRITE-OFF
				case Keys.F12:
					// A successful save sets DialogResult to OK, which closes the dialog; a failed
					// save keeps the window open with the focus on the field that failed.
					if (this.UpdateDocument())
					{
						this.DialogResult = DialogResult.OK;
					}
					e.Handled = true;
					break;
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	public void OnValueChanged(object sender, EventArgs e)
	{
		string sCatch;

		try
		{
			//COMPANY - its offices
			if (sender == this.m_pCompany)
			{
				// Offices are refilled before storages, because the storage list depends on the
				// office value left after the office refill.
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
				// A new storage changes the stock shown, so the item is fetched again; with no
				// item chosen, this only clears the detail.
				this.InitializeItem();
			}
			//ITEM SEARCH - a changed text no longer names the chosen item
			if (sender == this.m_pItemSearch && this.m_iItem != null)
			{
				// Typed text no longer names the chosen item, so the item is dropped. The line
				// number is cleared too, so F3 cannot replace a line that F2 loaded; a new item
				// has to be chosen with Return.
				this.m_iItem = null;
				this.m_iDocumentItem = null;
				this.InitializeItem();
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}
	public void OnDoubleClick(object sender, EventArgs e)
	{
		string sCatch;

		try
		{
			//a double-click on a line edits it, as F2 does
			if (sender == this.m_pDataGrid)
			{
				// A double-click on the grid edits the current line, as F2 does.
				this.UpdateItem();
			}
		}
		catch (Exception x)
		{
			sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
		}
	}

	protected override void Dispose(bool disposing)
	{
		// When disposing, the base class is disposed even if Destroy throws, because its call is
		// inside a finally.
		if (disposing)
		{
			try
			{
				Destroy();
			}			
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			// The finalizer path goes straight to the base class without calling Destroy.
			base.Dispose(false);
		}
	}

}
