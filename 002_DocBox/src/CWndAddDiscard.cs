using System;
using System.Drawing;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

partial class CWndAddDiscard : CWindow
{

	public static CWndAddDiscard m_pInstance = null;

	/********** Data **********/

	public ValueType m_iComputer, m_iSequence;

	/********** Layout **********/

	public CPanel m_pLayout;

	/********** Data **********/

	public ValueType m_iDocumentItem, m_iItem;
	
	public CComboBox m_pCompany, m_pOffice, m_pStorage;
	
	public CTextBox m_pItemSearch, m_pAmount, m_pValue, m_pNotice;
	
	public CDateTimePicker m_pCreated;
	
	public CDataGridView m_pDataGrid;

	/********** Constructor **********/

	public CWndAddDiscard() : base()
	{
		bool bOK = false;
		try
		{

			// Only the first window builds its controls. Any later construction returns here with
			// an empty form, and m_pInstance keeps pointing at the first one.
			if (m_pInstance != null)
			{
				bOK = true;
				return;
			}
			
			m_pInstance = this;
			
			/********** Declaration **********/
			
			FlowLayoutPanel pShortcutsLeft, pShortcutsRight;
			
			/********** Initialization **********/

			Size = new Size(770, 590);
			Text = CTranslator.Translate("WndAddDiscard" + "_" + "4BBF1DD6", "Odpis blaga");

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			
			KeyDown += new KeyEventHandler(OnKeyDown);

			/********** Data **********/

			m_iComputer = null;
			// Both null mark a document with no keys yet. InitializeScreen reads this state to
			// decide whether company and office stay editable.
			m_iSequence = null;

			/********** Layout **********/

			m_pLayout = new CPanel();
			// The id attributes in this markup are the keys the indexer uses below (pCompany,
			// pItem[Search], pShortcuts and so on). An id and its lookup must match exactly.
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
			pFooter.Initialize
			(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>"
			);
			// The footer table goes into the pShortcuts cell of the grey status row, not onto the
			// form itself.
			m_pLayout["pShortcuts"].Controls.Add(pFooter);

			pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pFooter["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// RightToLeft keeps the close button against the right edge of its 200px cell.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pFooter["pShortcutsRight"].Controls.Add(pShortcutsRight);
			
			AddShortcutButton(pShortcutsLeft, Keys.F2, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF211E", "popravi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F3, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2120", "zaključi art."));
			AddShortcutButton(pShortcutsLeft, Keys.F4, CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2123", "briši art."));

			CButton pCloseDiscard = AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddDiscard" + "_" + "4D3482BF", "zapri odpis"));
			pCloseDiscard.m_bSelectable = true;
			
			/*** Company ***/
			
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			
			// Company, office, storage, item search and notice all share one OnValueChanged
			// handler. The amount field is not hooked to it.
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
			
			m_pItemSearch.ValueChanged += new System.EventHandler(OnValueChanged);
			
			/*** Amount ***/
			
			m_pAmount = new CTextBox(typeof(decimal));
			// Quantities keep four decimal places. The price box shows two, while the grid shows
			// the price with four and the line total with two.
			m_pAmount.m_sFormat = "N4";
			m_pLayout["pAmount"].Controls.Add(m_pAmount);
			
			/*** Value ***/
			
			m_pValue = new CTextBox(typeof(decimal));
			// The retail price is display only and cannot be typed here.
			m_pValue.Enabled = false;
			m_pValue.m_sFormat = "N2";
			m_pLayout["pValue"].Controls.Add(m_pValue);
			
			/*** Created ***/
			
			m_pCreated = new CDateTimePicker();
			// The date defaults to the moment the window is built, not when it is shown.
			m_pCreated.Value = System.DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			/*** Notice ***/
			
			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Height = 60;
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);
			
			m_pNotice.ValueChanged += new EventHandler(OnValueChanged);

			/*** Grid ***/
			
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			// With no user add, delete or edit, grid lines change only through code.
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);	
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// Hidden columns carry each line's item, computer, sequence and document item ids. The
			// visible columns start with sCipher.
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
			
			// The header reuses the "CIPHER" key of the form label, so both always show the same
			// translated text. The item column does the same with "ITEM".
			CDataGridViewTextBoxColumn pCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddDiscard" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			pCipher.m_bMarked = true;
			pCipher.Width = 100;
			m_pDataGrid.Columns.Add(pCipher);
			
			CDataGridViewTextBoxColumn pTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddDiscard" + "_" + "ITEM", "Artikel"), typeof(string), null);
			pTitle.m_bFill = true;
			m_pDataGrid.Columns.Add(pTitle);

			CDataGridViewTextBoxColumn pValue = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF2686", "MP cena"), typeof(decimal), "N4");
			pValue.Width = 80;
			m_pDataGrid.Columns.Add(pValue);
			
			CDataGridViewTextBoxColumn pAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF268A", "Količina"), typeof(decimal), "N4");
			pAmount.Width = 80;
			m_pDataGrid.Columns.Add(pAmount);

			CDataGridViewTextBoxColumn pTotal = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddDiscard" + "_" + "4BBF268D", "Znesek"), typeof(decimal), "N2");
			pTotal.Width = 80;
			m_pDataGrid.Columns.Add(pTotal);

			bOK = true;
			return;
		}
		catch (Exception x)
		{
			// Errors are not rethrown. The message and both stack traces go to the debug output,
			// the log, a mailed report and an error dialog, and bOK is set so the finally block
			// does not dispose the window.
			string sCatch = x.Message + "(" + x.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sCatch);
			CDebug.Write(sCatch);
			CDebug.SendMail("Debug report", sCatch);
			CDebug.Show(sCatch, CDebug.Error);
			bOK = true;
		}
		finally
		{
			if (!bOK) Dispose(true);
		}
	}

	/********** Destructor **********/

	private void Destroy()
	{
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
				// The window is created on first access, and later calls return the same one. The
				// constructor reports its own errors, so this returns m_pInstance as it stands.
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
			// Once the grid holds any line, company, office and storage are all locked, so every
			// line of one write-off stays in the same warehouse. The choice can change only while
			// the list is empty.
			if (m_pDataGrid.Rows.Count == 0)
			{
				// With no lines, company and office stay editable only while both m_iComputer and
				// m_iSequence are null. If either is set (e.g. m_iComputer null, m_iSequence 7),
				// both are locked and only storage can still be chosen.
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
			// Item search opens only after company, office and storage all have a value.
			if (m_pCompany.m_pValue == null || m_pOffice.m_pValue == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
			// A quantity can be typed only once an item is held in m_iItem.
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
			// Focus goes to the first field still unset, in the order company, office, storage,
			// notice, then item search. A notice holding an empty string counts as unset.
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

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				// Destroy runs inside try so that base.Dispose(true) still happens if it throws.
				// The finalizer path (disposing false) skips Destroy.
				Destroy();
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

}
