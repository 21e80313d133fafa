/*
 * Edits an item exchange stored as a document. It has a header (company, office, storage, date and
 * notes) and two sides of lines: the items removed and the items added in their place. One shared
 * window, handed out by Instance, is reused. OnLoad resets it, fills the lists company → office →
 * storage from top to bottom and, when m_iComputer and m_iSequence are set, reads that document
 * back with GetDocuments. Keys drive the editing: Return picks an item for the focused side, F3
 * turns that item and its amount into a line, F4 deletes a line, and F12 sends the whole document.
 * Every line gets a number that is unique across both sides, and each added line carries the
 * number of the removed line it replaces, held in the Added side's m_iLinkedDocumentItem. Every
 * request this class builds goes through CManager.Send as a CCommunicationDocument packet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;


/*
 *    CWndAddAlternate
 */

partial class CWndAddAlternate : CWindow
{
	/// <summary>
	/// The window that Instance hands out; the constructor sets it to the first instance it builds.
	/// </summary>
	public static CWndAddAlternate m_pInstance;

	/// <summary>
	/// One side of the exchange. It holds the lines grid, the item chosen for the next line (null
	/// until chosen and again after each finished line) and the item search and amount boxes. Only
	/// the Added side's m_iLinkedDocumentItem is ever set: it is the removed line that new added
	/// lines are linked to.
	/// </summary>
	public class Target
	{
		public CDataGridView m_pDataGrid;
		public ValueType m_iItem;
		public CTextBox m_pItemSearch;
		public CTextBox m_pAmount;
		public ValueType m_iLinkedDocumentItem;
	};

	/// <summary>
	/// Together with m_iSequence this names the stored document being edited. When both are null
	/// the exchange is new: OnLoad reads nothing, InitializeScreen leaves company and office open,
	/// and UpdateDocument sends AddDocument.
	/// </summary>
	public ValueType      m_iComputer;
	public ValueType      m_iSequence;
	
	/// <summary>
	/// GetActiveTarget returns Unknown when neither side has the focus. Unknown is never a key of
	/// m_pTargets, so FinishItem and DeleteItem return at once on it.
	/// </summary>
	public enum TargetType : int
	{
		Unknown                    =  -1,
		Added                      =   1,
		Removed                    =   2,
	};

	/// <summary>
	/// Holds exactly the Removed and Added sides, keyed by TargetType.
	/// </summary>
	public readonly Dictionary<TargetType, Target> m_pTargets;

	public class TNormative
	{
		private XmlElement m_pXmlItem;
		private decimal    m_iAmount;
	};

	public CPanel  m_pLayout;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pNotice;

	/// <summary>
	/// Builds the window once (Instance): the header (company, office, storage, date, notes) and
	/// one side a Target, the removed items on the left and the items added in their place on the
	/// right, each with its item search, amount, lines and their total.
	/// </summary>
	public CWndAddAlternate()
	{
		string sMsg;

		// The sides are created before the singleton check, so even a second instance that returns
		// early has both keys.
		m_pTargets = new Dictionary<TargetType, Target>();
		m_pTargets[TargetType.Removed] = new Target();
		m_pTargets[TargetType.Added] = new Target();

		try {
			// A second construction builds nothing; Instance hands out the first window.
			if (m_pInstance != null) {
				return;
			}
			m_pInstance = this;

			base.Width = 900;
			base.Height = 600;
			base.Text = CTranslator.Translate("WndAddAlternate" + "_" + "TITLE", "Zamenjava artiklov");
			base.Load += new EventHandler(OnLoad);
			base.Shown += new EventHandler(OnShown);
			base.KeyDown += new KeyEventHandler(OnKeyDown);
			m_iComputer = null;
			m_iSequence = null;

			m_pLayout = new CPanel();
			// The layout is an HTML-like table; cells that have an id are fetched later by name
			// through m_pLayout[...]. The two side cells come from Side, so their ids, such as
			// "pItem[Removed]", must match the names built further down.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"padding: 2px\">" +
							"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
								"<tr height=\"95px\">" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\"><td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "COMPANY", "Podjetje")) + "</td><td id=\"pCompany\" width=\"200px\"></td></tr>" +
											"<tr height=\"22px\"><td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "OFFICE", "Poslovalnica")) + "</td><td id=\"pOffice\" width=\"200px\"></td></tr>" +
											"<tr height=\"22px\"><td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "STORAGE", "Skladišče")) + "</td><td id=\"pStorage\" width=\"200px\"></td></tr>" +
										"</table>" +
									"</td>" +
									"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
										"<table>" +
											"<tr height=\"22px\"><td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "DATE", "Datum")) + "</td><td id=\"pCreated\" width=\"200px\"></td></tr>" +
											"<tr height=\"*\"><td width=\"100px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "NOTICE", "Opombe")) + "</td><td id=\"pNotice\" width=\"200px\"></td></tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
								"<tr height=\"*\">" +
									Side(TargetType.Removed, CTranslator.Translate("WndAddAlternate" + "_" + "REMOVED", "Odvzet artikel"), "#FCD1C0") +
									Side(TargetType.Added, CTranslator.Translate("WndAddAlternate" + "_" + "ADDED", "Dodan artikel"), "#c4e2d4") +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcuts\"></td>" +
					"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			// SHORTCUTS - the keys OnKeyDown handles
			FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
			pShortcuts.Dock = DockStyle.Fill;
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
			AddShortcutButton(pShortcuts, Keys.F3, CTranslator.Translate("WndAddAlternate" + "_" + "FINISHITEM", "zaključi art."));
			AddShortcutButton(pShortcuts, Keys.F4, CTranslator.Translate("WndAddAlternate" + "_" + "DELETEITEM", "briši art."));
			AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("WndAddAlternate" + "_" + "CLOSE", "zapri zam.")).m_bSelectable = true;

			// HEADER
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// A company or office change refills the lists below it through OnValueChanged; a
			// storage change also reaches OnValueChanged, so InitializeScreen reruns.
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);
			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(OnValueChanged);
			m_pCreated = new CDateTimePicker();
			m_pCreated.Value = DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);
			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Height = 60;
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);

			// SIDES
			foreach (TargetType iTarget in new TargetType[] { TargetType.Removed, TargetType.Added }) {
				Target pTarget = m_pTargets[iTarget];

				pTarget.m_pItemSearch = new CTextBox(typeof(string));
				pTarget.m_pItemSearch.m_bSelectAll = true;
				// Editing the search text reaches OnValueChanged, which forgets an item chosen
				// earlier on this side.
				pTarget.m_pItemSearch.ValueChanged += new EventHandler(OnValueChanged);
				m_pLayout["pItem" + "[" + iTarget + "]"].Controls.Add(pTarget.m_pItemSearch);

				pTarget.m_pAmount = new CTextBox(typeof(decimal));
				// Amounts are decimals shown with four decimals, the same format as the value and
				// amount columns.
				pTarget.m_pAmount.m_sFormat = "N4";
				m_pLayout["pAmount" + "[" + iTarget + "]"].Controls.Add(pTarget.m_pAmount);

				pTarget.m_pDataGrid = new CDataGridView();
				pTarget.m_pDataGrid.Dock = DockStyle.Fill;
				pTarget.m_pDataGrid.AllowUserToAddRows = false;
				pTarget.m_pDataGrid.AllowUserToDeleteRows = false;
				pTarget.m_pDataGrid.AllowUserToResizeRows = false;
				pTarget.m_pDataGrid.ReadOnly = true;
				// A grid that loses the focus drops its selection (OnLostFocus).
				pTarget.m_pDataGrid.LostFocus += new EventHandler(OnLostFocus);
				m_pLayout["pDataGrid" + "[" + iTarget + "]"].Controls.Add(pTarget.m_pDataGrid);

				CDataGridViewTextBoxColumn pColumn;
				// The columns are in the order of the values that InitializeDocument and
				// FinishItem pass to Rows.Add: iItem, iDocumentItem, iLinkedDocumentItem, sCipher,
				// sTitle, iValue, iAmount, iTotal. The three ids are hidden. Adding or moving a
				// column means changing both Rows.Add calls.
				pColumn = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
				pColumn.Visible = false;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("iDocumentItem", "iDocumentItem", typeof(int), null);
				pColumn.Visible = false;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("iLinkedDocumentItem", "iLinkedDocumentItem", typeof(int), null);
				pColumn.Visible = false;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddAlternate" + "_" + "CIPHER", "Šifra"), typeof(string), null);
				pColumn.m_bMarked = true;
				pColumn.Width = 80;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddAlternate" + "_" + "ITEM", "Artikel"), typeof(string), null);
				pColumn.m_bFill = true;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("WndAddAlternate" + "_" + "VALUE", "Cena"), typeof(decimal), "N4");
				pColumn.Width = 70;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				pColumn = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddAlternate" + "_" + "AMOUNT", "Količina"), typeof(decimal), "N4");
				pColumn.Width = 70;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
				// The line total shows two decimals, matching FinishItem, which rounds value times
				// amount to two places.
				pColumn = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("WndAddAlternate" + "_" + "TOTAL", "Znesek"), typeof(decimal), "N2");
				pColumn.Width = 70;
				pTarget.m_pDataGrid.Columns.Add(pColumn);
			}

		} catch (Exception e) {
			// Errors are not rethrown. The message, the exception's stack and the current stack
			// are logged, written, mailed as a debug report and shown, and the method then returns
			// normally. Every method below ends with the same handler.
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The layout of one side: its title, item search and cipher, amount, lines and the total of
	/// its lines (pSumAmount[side]). The cell ids carry the side's name, as OnLoad looks them up.
	/// </summary>
	private static string Side(
		TargetType iTarget,
		string     sTitle,
		string     sColor
	) {
		return
			"<td width=\"50%\" style=\"border: 1px solid #808080\" bgcolor=\"" + sColor + "\">" +
				"<table cellspacing=\"2px\">" +
					"<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(sTitle) + "</td></tr>" +
					"<tr height=\"22px\">" +
						"<td width=\"*\">" +
							"<table>" +
								"<tr height=\"*\">" +
									"<td width=\"55px\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "ITEM", "Artikel")) + "</td>" +
									"<td width=\"170px\" id=\"pItem[" + iTarget + "]\"></td>" +
									"<td width=\"55px\" style=\"padding-left: 5px\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "AMOUNT", "Količina")) + "</td>" +
									"<td width=\"80px\" id=\"pAmount[" + iTarget + "]\"></td>" +
									"<td width=\"*\" style=\"padding-left: 5px\" id=\"pCipher[" + iTarget + "]\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid[" + iTarget + "]\"></td></tr>" +
					"<tr height=\"20px\">" +
						"<td width=\"*\">" +
							"<table>" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"font-weight: bold;\" id=\"pLinked[" + iTarget + "]\"></td>" +
									"<td width=\"60px\" style=\"font-weight: bold;\">" + CXml.Escape(CTranslator.Translate("WndAddAlternate" + "_" + "SUM", "Skupaj")) + "</td>" +
									"<td width=\"100px\" style=\"font-weight: bold;\" id=\"pSumAmount[" + iTarget + "]\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>" +
			"</td>";
	}

	protected override void Dispose(
		bool iDisposing
	) {
		base.Dispose(iDisposing);
	}

	/// <summary>
	/// Creates the window on the first call and hands out the same one after that.
	/// </summary>
	public static CWndAddAlternate Instance
	{
		get
		{
			CWndAddAlternate pResult;
			string sMsg;

			try {
				if (m_pInstance == null) {
					m_pInstance = new CWndAddAlternate();
				}

			} catch (Exception e) {
				sMsg = e.Message
					+(  "("
					  +e.StackTrace
					  +")\n"
					  +"\n"
					  +"STACK TRACE: \n"
					  +Environment.StackTrace)
				;
				CDebug.Debug(sMsg);
				CDebug.Write(sMsg);
				CDebug.SendMail("Debug report", sMsg);
				CDebug.Show(sMsg, CDebug.Error);
			}

			pResult = m_pInstance;
			return pResult;
		}
	}

	/// <summary>
	/// Company and office can be changed only on a new exchange. The storage locks as soon as the
	/// removed side has a line. Item search and amount on both sides open only once an office and a
	/// storage are chosen. This runs after every change that can alter one of these conditions.
	/// </summary>
	public void InitializeScreen()
	{
		string sMsg;

		try {
			if (m_iComputer == null && m_iSequence == null) {
				m_pCompany.Enabled = true;
				m_pOffice.Enabled = true;
			}
			else {
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
			}
			if (m_pTargets[TargetType.Removed].m_pDataGrid.Rows.Count == 0) {
				m_pStorage.Enabled = true;
			}
			else {
				m_pStorage.Enabled = false;
			}
			if (
				   m_pOffice.m_pValue == null
				|| m_pStorage.m_pValue == null
			) {
				m_pTargets[TargetType.Added].m_pAmount.Enabled = false;
				m_pTargets[TargetType.Added].m_pItemSearch.Enabled = false;
				m_pTargets[TargetType.Removed].m_pAmount.Enabled = false;
				m_pTargets[TargetType.Removed].m_pItemSearch.Enabled = false;
			}
			else {
				m_pTargets[TargetType.Added].m_pAmount.Enabled = true;
				m_pTargets[TargetType.Added].m_pItemSearch.Enabled = true;
				m_pTargets[TargetType.Removed].m_pAmount.Enabled = true;
				m_pTargets[TargetType.Removed].m_pItemSearch.Enabled = true;
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnLoad(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			// The link is cleared while the removed rows still exist, so afterwards the Added side
			// names no removed line.
			InitializeRemovedItem(/*iItemSequence:*/null);
			m_pCompany.m_pValue = /*iValue:*/null;
			m_pOffice.m_pValue = /*iValue:*/null;
			m_pStorage.m_pValue = /*iValue:*/null;
			{
				DateTime iValue = DateTime.Now;
				m_pCreated.Value = iValue;
			}
			m_pNotice.m_pValue = /*sValue:*/null;
			{
				// Both side totals start at zero; for a loaded exchange, InitializeSums overwrites
				// them later.
				decimal nAmount;
				decimal nPrice;
				nAmount = 0.0M;
				{
					string sLabel = CCommon.PRICE_ROUNDSTR(nAmount, "N4");
					Label pLabel = (Label) m_pLayout["pSumAmount"+ "[" +TargetType.Added+ "]"].Label;
					pLabel.Text = sLabel;
				}
				nPrice = 0.0M;
				{
					string sLabel = CCommon.PRICE_ROUNDSTR(nPrice, "N4");
					Label pLabel = (Label) m_pLayout["pSumAmount"+ "[" +TargetType.Removed+ "]"].Label;
					pLabel.Text = sLabel;
				}
			}
			// Both sides lose their lines, chosen item and input, so a window reused through
			// Instance starts empty.
			m_pTargets[TargetType.Added].m_pDataGrid.Rows.Clear();
			m_pTargets[TargetType.Added].m_iItem = /*iValue:*/null;
			m_pTargets[TargetType.Added].m_pItemSearch.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Added].m_pAmount.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Removed].m_pDataGrid.Rows.Clear();
			m_pTargets[TargetType.Removed].m_iItem = /*iValue:*/null;
			m_pTargets[TargetType.Removed].m_pItemSearch.m_pValue = /*sValue:*/null;
			m_pTargets[TargetType.Removed].m_pAmount.m_pValue = /*sValue:*/null;

			// The lists are filled from top to bottom. With no company chosen, InitializeOffices
			// and InitializeStorages send no request and leave their lists empty.
			// InitializeDocument then sets a stored exchange's header, and InitializeScreen comes
			// last so that the enabled controls follow what was loaded.
			InitializeCompanies();
			InitializeOffices();
			InitializeStorages();
			InitializeDocument();
			InitializeScreen();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnShown(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			// No line shows as chosen when the window opens.
			m_pTargets[TargetType.Added].m_pDataGrid.ClearSelection();
			m_pTargets[TargetType.Removed].m_pDataGrid.ClearSelection();

			// The focus goes to the first header list that is still empty; when all three are
			// chosen it stays where the form put it.
			if (m_pCompany.m_pValue == null) {
				m_pCompany.Focus();
			}
			else if (m_pOffice.m_pValue == null) {
				m_pOffice.Focus();
			}
			else if (m_pStorage.m_pValue == null) {
				m_pStorage.Focus();
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnLostFocus(
		Object   oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			// Only the two side grids are handled; any other sender is ignored.
			if (oSender == m_pTargets[TargetType.Added].m_pDataGrid) {
				m_pTargets[TargetType.Added].m_pDataGrid.ClearSelection();
			}
			else if (oSender == m_pTargets[TargetType.Removed].m_pDataGrid) {
				m_pTargets[TargetType.Removed].m_pDataGrid.ClearSelection();
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnSubmit(
		Object          oSender,
		MenuEventArgs   pMenuEventsArgs
	) {
		string sMsg;

		try {

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public override void OnSubmit(
		Object oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			base.OnSubmit(oSender, pEventArgs);

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnOpening(
		Object oSender,
		System.ComponentModel.CancelEventArgs pCancelEventArgs
	) {
		string sMsg;

		try {

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The sElement rows of one sCommand request, filtered by sAttribute = pValue when given.
	/// </summary>
	private List<XmlElement> Get(
		string sCommand,
		string sElement,
		string sAttribute,
		object pValue
	) {
		List<XmlElement> aRows = new List<XmlElement>();
		CCommunicationDocument pDocument = new CCommunicationDocument();
		pDocument["Packet"].AppendChild(pDocument.CreateElement(sCommand));
		// Every request carries the registry language.
		pDocument["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		if (sAttribute != null) {
			pDocument["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		// Item lookups also send the current region, with bEmptyRegions and bEmptyLanguages set to
		// true.
		if (sCommand == "GetItems") {
			pDocument["Packet"][sCommand].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
			pDocument["Packet"][sCommand].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
			pDocument["Packet"][sCommand].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
		}
		CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
		// If Send returns no CCommunicationDocument, the result is an empty list, which callers
		// treat as no match.
		if (pResult == null) {
			return aRows;
		}
		// Only direct children of Packet named sElement are kept, in their order; other nodes are
		// skipped.
		foreach (XmlNode pNode in pResult["Packet"].ChildNodes) {
			if (pNode is XmlElement && pNode.Name == sElement) {
				aRows.Add((XmlElement) pNode);
			}
		}
		return aRows;
	}

	/// <summary>
	/// Fills a list with the rows of sCommand (filtered by sAttribute = pValue); none is chosen, as
	/// the lists below it follow the choice.
	/// </summary>
	private void Fill(
		CComboBox pList,
		string    sCommand,
		string    sElement,
		string    sKey,
		string    sAttribute,
		object    pValue
	) {
		// The list is cleared and refilled between setting and clearing m_bEventsDisabled. The
		// lists that depend on this one are refilled by the callers (OnValueChanged,
		// InitializeDocument), not here.
		pList.m_bEventsDisabled = true;
		pList.Items.Clear();
		// With a filter attribute but no parent value, such as offices while no company is chosen,
		// no request is sent and the list stays empty.
		if (sAttribute == null || pValue != null) {
			foreach (XmlElement pRow in Get(sCommand, sElement, sAttribute, pValue)) {
				// Each entry pairs the row's sKey attribute, read as an int, with its sTitle; e.g.
				// an Office row with iOffice "5" becomes an entry of value 5.
				pList.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pRow.GetAttribute(sKey)), CXml.XmlToObj(typeof(string), pRow.GetAttribute("sTitle")) as string));
			}
		}
		pList.m_bEventsDisabled = false;
	}

	/// <summary>
	/// Fills the company list (GetCompanies).
	/// </summary>
	public void InitializeCompanies()
	{
		string sMsg;

		try {
			Fill(m_pCompany, "GetCompanies", "Company", "iCompany", null, null);
		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the office list with the offices of the chosen company (GetOffices{iCompany}).
	/// </summary>
	public void InitializeOffices()
	{
		string sMsg;

		try {
			// Filtered by the chosen company, so the list stays empty while none is chosen.
			Fill(m_pOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue);
		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the storage list with the storages of the chosen office (GetStorages{iOffice}).
	/// </summary>
	public void InitializeStorages()
	{
		string sMsg;

		try {
			// Filtered by the chosen office, so the list stays empty while none is chosen.
			Fill(m_pStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pOffice.m_pValue);
		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The removed line iItemSequence (its iDocumentItem) is the one the items added next replace:
	/// the added side links its new lines to it and names it under its lines. Null links none.
	/// </summary>
	public void InitializeRemovedItem(
		ValueType iItemSequence
	) {
		string sMsg;

		try {
			// A null or unmatched sequence leaves sTitle empty, so the label under the added lines
			// is cleared and nothing is linked.
			string sTitle = "";
			m_pTargets[TargetType.Added].m_iLinkedDocumentItem = null;
			if (iItemSequence != null) {
				foreach (DataGridViewRow pRow in m_pTargets[TargetType.Removed].m_pDataGrid.Rows) {
					// The match uses Equals between the boxed number and the cell value.
					// FinishItem passes an int and the cells hold ints, so 2 matches a cell
					// holding 2; a value of another numeric type would not.
					if (iItemSequence.Equals(pRow.Cells["iDocumentItem"].Value)) {
						m_pTargets[TargetType.Added].m_iLinkedDocumentItem = iItemSequence;
						sTitle = CTranslator.Translate("WndAddAlternate" + "_" + "REPLACES", "Namesto") + ": " + pRow.Cells["sTitle"].Value;
					}
				}
			}
			m_pLayout["pLinked" + "[" + TargetType.Added + "]"].Label.Text = sTitle;

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Reads the exchange m_iComputer/m_iSequence (GetDocuments) into the header and the two
	/// sides: its Item children of type 28 are the removed items, the others the added ones. A new
	/// exchange (no m_iComputer/m_iSequence) reads nothing.
	/// </summary>
	public void InitializeDocument()
	{
		string sMsg;

		try {
			// A new exchange has nothing to read; OnLoad has already reset the window.
			if (m_iComputer == null || m_iSequence == null) {
				return;
			}
			CCommunicationDocument pDocument = new CCommunicationDocument();
			pDocument["Packet"].AppendChild(pDocument.CreateElement("GetDocuments"));
			pDocument["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
			pDocument["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Both a failed request and a reply without a Document end here.
			XmlElement pStored = pResult == null ? null : pResult["Packet"]["Document"];
			if (pStored == null) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "NOTFOUND", "Dokumenta ni mogoče najti."), CDebug.Error);
				// When the window is shown as a dialog, setting DialogResult closes it.
				DialogResult = DialogResult.Abort;
				return;
			}
			// The values are set from top to bottom, each list refilled right after its parent,
			// because InitializeOffices filters by the company just set and InitializeStorages by
			// the office.
			m_pCompany.m_bEventsDisabled = true;
			m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iCompany"));
			m_pCompany.m_bEventsDisabled = false;
			InitializeOffices();
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iOffice"));
			m_pOffice.m_bEventsDisabled = false;
			InitializeStorages();
			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iStorage"));
			m_pStorage.m_bEventsDisabled = false;
			// If pCreated does not parse to a DateTime, the date keeps the value OnLoad gave it.
			if (CXml.XmlToObj(typeof(DateTime), pStored.GetAttribute("pCreated")) is DateTime) {
				m_pCreated.Value = (DateTime) CXml.XmlToObj(typeof(DateTime), pStored.GetAttribute("pCreated"));
			}
			m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pStored.GetAttribute("sNotice"));

			foreach (XmlNode pNode in pStored.ChildNodes) {
				XmlElement pItem = pNode as XmlElement;
				if (pItem == null || pItem.Name != "Item") {
					continue;
				}
				// The side is chosen by comparing the iType text with the XML form of
				// CCommon.DOCUMENT_ALTERNATEITEM; a missing iType also goes to Added.
				TargetType iTarget = pItem.GetAttribute("iType") == CXml.ObjToXml(CCommon.DOCUMENT_ALTERNATEITEM) ? TargetType.Removed : TargetType.Added;
				m_pTargets[iTarget].m_pDataGrid.Rows.Add(
					CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")),
					CXml.XmlToObj(typeof(int), pItem.GetAttribute("iDocumentItem")),
					CXml.XmlToObj(typeof(int), pItem.GetAttribute("iLinkedDocumentItem")),
					CXml.XmlToObj(typeof(string), pItem.GetAttribute("sCipher")),
					CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")),
					CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iValue")),
					CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")),
					CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iTotal")));
			}
			// The totals are refreshed for the rows just read.
			InitializeSums();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The total of each side's lines under its lines.
	/// </summary>
	public void InitializeSums()
	{
		string sMsg;

		try {
			foreach (TargetType iTarget in new TargetType[] { TargetType.Removed, TargetType.Added }) {
				m_pLayout["pSumAmount" + "[" + iTarget + "]"].Label.Text = CCommon.PRICE_ROUNDSTR(GetTotal(iTarget), "N4");
			}
		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Sums the iTotal cells of one side. A cell that isn't a decimal adds nothing, and an empty
	/// side gives 0; e.g. lines of 10.00 and 2.50 give 12.50.
	/// </summary>
	private decimal GetTotal(
		TargetType iTarget
	) {
		decimal nTotal = 0.0M;
		foreach (DataGridViewRow pRow in m_pTargets[iTarget].m_pDataGrid.Rows) {
			if (pRow.Cells["iTotal"].Value is decimal) {
				nTotal += (decimal) pRow.Cells["iTotal"].Value;
			}
		}
		return nTotal;
	}

	/// <summary>
	/// The side whose item search, amount or lines have the focus; Unknown when none has.
	/// </summary>
	private TargetType GetActiveTarget()
	{
		// The first side whose search box, amount box or grid is the form's ActiveControl wins.
		foreach (KeyValuePair<TargetType, Target> pTarget in m_pTargets) {
			if (ActiveControl == pTarget.Value.m_pItemSearch || ActiveControl == pTarget.Value.m_pAmount || ActiveControl == pTarget.Value.m_pDataGrid) {
				return pTarget.Key;
			}
		}
		return TargetType.Unknown;
	}

	/// <summary>
	/// Chooses the item of a side in CWndItems, searched by the text of its item search box; its
	/// title and cipher are shown and the amount is entered next.
	/// </summary>
	public void SelectItem(
		TargetType iTarget
	) {
		string sMsg;

		try {
			Target pTarget = m_pTargets[iTarget];
			// CWndItems is also a shared window. Its input is preset to this side's search text,
			// so the selector opens on what was typed before Return.
			CWndItems pItems = CWndItems.Instance;
			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = pTarget.m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;
			// Cancel, or no current row, leaves this side's item and boxes as they were.
			if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null) {
				return;
			}
			pTarget.m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
			// The amount and cipher are cleared before the lookup, so a failed lookup leaves no
			// old values behind.
			pTarget.m_pAmount.m_pValue = null;
			m_pLayout["pCipher" + "[" + iTarget + "]"].Label.Text = "";
			// The item is fetched again through GetItems for its title and cipher. If the lookup
			// returns nothing, m_iItem is dropped, so F3 then reports that no item is selected.
			List<XmlElement> aItems = pTarget.m_iItem == null ? new List<XmlElement>() : Get("GetItems", "Item", "iItem", pTarget.m_iItem);
			if (aItems.Count == 0) {
				pTarget.m_iItem = null;
				return;
			}
			// OnValueChanged nulls m_iItem when this box changes, so the title is written with
			// m_bEventsDisabled raised around it.
			pTarget.m_pItemSearch.m_bEventsDisabled = true;
			pTarget.m_pItemSearch.m_pValue = CXml.XmlToObj(typeof(string), aItems[0].GetAttribute("sTitle"));
			pTarget.m_pItemSearch.m_bEventsDisabled = false;
			m_pLayout["pCipher" + "[" + iTarget + "]"].Label.Text = aItems[0].GetAttribute("sCipher");
			pTarget.m_pAmount.Focus();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// F3: the item of a side with its amount becomes a line of that side, valued at its retail
	/// price (GetItems iValue). A removed line is the one the items added next replace; an added
	/// line is linked to it.
	/// </summary>
	public void FinishItem(
		TargetType iTarget
	) {
		string sMsg;

		try {
			if (iTarget == TargetType.Unknown) {
				return;
			}
			Target pTarget = m_pTargets[iTarget];
			// Refused with a message and the focus on the box to fix, the item first and then the
			// amount.
			if (pTarget.m_iItem == null) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
				pTarget.m_pItemSearch.Focus();
				return;
			}
			// The amount must be a decimal above zero; an empty box, 0 or -1 is refused.
			if (!(pTarget.m_pAmount.m_pValue is decimal) || (decimal) pTarget.m_pAmount.m_pValue <= 0) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "AMOUNTEMPTY", "Količina ni vnešena."), CDebug.Error);
				pTarget.m_pAmount.Focus();
				return;
			}
			// The price is read from a fresh lookup of the item, not from the selector's grid.
			List<XmlElement> aItems = Get("GetItems", "Item", "iItem", pTarget.m_iItem);
			if (aItems.Count == 0) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "ITEMNOTEXISTS", "Artikel v šifrantu ne obstaja."), CDebug.Error);
				return;
			}
			decimal nAmount = (decimal) pTarget.m_pAmount.m_pValue;
			// A missing or unreadable iValue prices the line at 0, and it still becomes a line.
			decimal nValue = CXml.XmlToObj(typeof(decimal), aItems[0].GetAttribute("iValue")) is decimal ? (decimal) CXml.XmlToObj(typeof(decimal), aItems[0].GetAttribute("iValue")) : 0.0M;

			// The lines of both sides are items of one document, so their numbers run across both.
			int iDocumentItem = 1;
			foreach (Target pSide in m_pTargets.Values) {
				foreach (DataGridViewRow pLine in pSide.m_pDataGrid.Rows) {
					if (pLine.Cells["iDocumentItem"].Value is int && (int) pLine.Cells["iDocumentItem"].Value >= iDocumentItem) {
						iDocumentItem = (int) pLine.Cells["iDocumentItem"].Value + 1;
					}
				}
			}
			// Only added lines carry a link, to the removed line currently named under the Added
			// side (null when there is none). The total is value times amount rounded to two
			// places, e.g. 1.2345 × 3 = 3.7035 → 3.70.
			int iRow = pTarget.m_pDataGrid.Rows.Add(
				pTarget.m_iItem,
				iDocumentItem,
				iTarget == TargetType.Added ? m_pTargets[TargetType.Added].m_iLinkedDocumentItem : null,
				aItems[0].GetAttribute("sCipher"),
				CXml.XmlToObj(typeof(string), aItems[0].GetAttribute("sTitle")),
				nValue,
				nAmount,
				Math.Round(nValue * nAmount, 2));
			// The new line becomes the current row, so F4 right after deletes it.
			pTarget.m_pDataGrid.CurrentCell = pTarget.m_pDataGrid.Rows[iRow].Cells["sCipher"];
			if (iTarget == TargetType.Removed) {
				// A finished removed line at once becomes the line that the next added items
				// replace.
				InitializeRemovedItem(iDocumentItem);
			}

			// The side is reset so the next line starts with a new item. The search text is
			// cleared with events disabled, as when SelectItem writes it.
			pTarget.m_iItem = null;
			pTarget.m_pItemSearch.m_bEventsDisabled = true;
			pTarget.m_pItemSearch.m_pValue = null;
			pTarget.m_pItemSearch.m_bEventsDisabled = false;
			pTarget.m_pAmount.m_pValue = null;
			m_pLayout["pCipher" + "[" + iTarget + "]"].Label.Text = "";
			// The totals are refreshed, and InitializeScreen locks the storage after the first
			// removed line.
			InitializeSums();
			InitializeScreen();
			pTarget.m_pItemSearch.Focus();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// F4: removes the current line of a side.
	/// </summary>
	public void DeleteItem(
		TargetType iTarget
	) {
		string sMsg;

		try {
			// Nothing happens without a focused side or a current row.
			if (iTarget == TargetType.Unknown || m_pTargets[iTarget].m_pDataGrid.CurrentRow == null) {
				return;
			}
			// The number is read before the row is removed. If the deleted removed line was the
			// linked one, the link and its label are cleared, but added lines that already carry
			// that number in iLinkedDocumentItem keep it.
			object iDocumentItem = m_pTargets[iTarget].m_pDataGrid.CurrentRow.Cells["iDocumentItem"].Value;
			m_pTargets[iTarget].m_pDataGrid.Rows.Remove(m_pTargets[iTarget].m_pDataGrid.CurrentRow);
			if (iTarget == TargetType.Removed && iDocumentItem != null && iDocumentItem.Equals(m_pTargets[TargetType.Added].m_iLinkedDocumentItem)) {
				InitializeRemovedItem(null);
			}
			InitializeSums();
			InitializeScreen();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// F12: stores the exchange (AddDocument, or UpdateDocument of a loaded one) as a finished stock
	/// document of type 29: the removed lines are its Item children of type 28, the added ones of
	/// type 29, and its total is what the added items are worth more than the removed ones. On
	/// success m_iComputer and m_iSequence name the stored document.
	/// </summary>
	public bool UpdateDocument()
	{
		string sMsg;

		try {
			// The checks run in order; the first that fails shows its message, focuses the control
			// to fix and returns false.
			if (m_pCompany.m_pValue == null) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
				m_pCompany.Focus();
				return false;
			}
			if (m_pOffice.m_pValue == null) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
				m_pOffice.Focus();
				return false;
			}
			if (m_pStorage.m_pValue == null) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
				m_pStorage.Focus();
				return false;
			}
			if (m_pTargets[TargetType.Removed].m_pDataGrid.Rows.Count == 0) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "NOREMOVED", "Ni odvzetih artiklov."), CDebug.Error);
				m_pTargets[TargetType.Removed].m_pItemSearch.Focus();
				return false;
			}
			if (m_pTargets[TargetType.Added].m_pDataGrid.Rows.Count == 0) {
				CDebug.Show(CTranslator.Translate("WndAddAlternate" + "_" + "NOADDED", "Ni dodanih artiklov."), CDebug.Error);
				m_pTargets[TargetType.Added].m_pItemSearch.Focus();
				return false;
			}

			// A document that already has both ids is updated in place; otherwise it is added.
			bool bAdd = m_iComputer == null || m_iSequence == null;
			CCommunicationDocument pDocument = new CCommunicationDocument();
			XmlElement pStored = pDocument.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			pDocument["Packet"].AppendChild(pStored);
			if (!bAdd) {
				pStored.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
				pStored.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			}
			pStored.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_ALTERNATE));
			pStored.SetAttribute("iStatus", CXml.ObjToXml(3));
			pStored.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pStored.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pStored.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			// iYear follows the chosen date, not the current one.
			pStored.SetAttribute("iYear", CXml.ObjToXml(m_pCreated.Value.Year));
			pStored.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
			pStored.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
			pStored.SetAttribute("bBooked", CXml.ObjToXml(false));
			// Removed lines are written before added ones, each with its hidden ids, so
			// InitializeDocument can sort them back by iType and rebuild the links.
			foreach (TargetType iTarget in new TargetType[] { TargetType.Removed, TargetType.Added }) {
				foreach (DataGridViewRow pRow in m_pTargets[iTarget].m_pDataGrid.Rows) {
					XmlElement pItem = pDocument.CreateElement("Item");
					pItem.SetAttribute("iType", CXml.ObjToXml(iTarget == TargetType.Removed ? CCommon.DOCUMENT_ALTERNATEITEM : CCommon.DOCUMENT_ALTERNATE));
					pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(pRow.Cells["iDocumentItem"].Value));
					pItem.SetAttribute("iLinkedDocumentItem", CXml.ObjToXml(pRow.Cells["iLinkedDocumentItem"].Value));
					pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
					pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
					pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
					pItem.SetAttribute("iValue", CXml.ObjToXml(pRow.Cells["iValue"].Value));
					pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
					pItem.SetAttribute("iTotal", CXml.ObjToXml(pRow.Cells["iTotal"].Value));
					pStored.AppendChild(pItem);
				}
			}
			// The document total is added minus removed and can be negative; e.g. added 12.50 and
			// removed 15.00 give -2.50.
			pStored.SetAttribute("iTotal", CXml.ObjToXml(GetTotal(TargetType.Added) - GetTotal(TargetType.Removed)));

			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has reported a refused write already; the window stays open.
			if (pResult == null || pResult["Packet"]["Document"] == null) {
				return false;
			}
			// The ids of the returned Document replace both fields, so the next F12 sends
			// UpdateDocument for it.
			m_iComputer = CXml.XmlToObj(typeof(int), pResult["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
			m_iSequence = CXml.XmlToObj(typeof(int), pResult["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
			return true;

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
		// Reached only after an exception has been reported; the window stays open, as on any
		// other false.
		return false;
	}

	/// <summary>
	/// Return in an item search opens the item selector of its side; F3 and F4 finish and remove
	/// a line of the side with the focus; F12 stores the exchange and closes the window.
	/// </summary>
	public void OnKeyDown(
		Object       oSender,
		KeyEventArgs pKeyEventArgs
	) {
		string sMsg;

		try {
			switch (pKeyEventArgs.KeyCode) {
				case Keys.Return:
					// Return opens the selector only from an item search box; elsewhere the key is
					// left to the control.
					if (GetActiveTarget() != TargetType.Unknown && ActiveControl == m_pTargets[GetActiveTarget()].m_pItemSearch) {
						SelectItem(GetActiveTarget());
						pKeyEventArgs.Handled = true;
					}
					break;
				case Keys.F3:
					// With no focused side, FinishItem and DeleteItem return at once, but the key
					// is still marked as handled.
					FinishItem(GetActiveTarget());
					pKeyEventArgs.Handled = true;
					break;
				case Keys.F4:
					DeleteItem(GetActiveTarget());
					pKeyEventArgs.Handled = true;
					break;
				case Keys.F12:
					// DialogResult is set only when storing succeeded; otherwise the window keeps
					// its input.
					if (UpdateDocument()) {
						DialogResult = DialogResult.OK;
					}
					pKeyEventArgs.Handled = true;
					break;
			}

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// A company change refills the offices, an office change the storages; a changed item search
	/// text no longer names the chosen item.
	/// </summary>
	public void OnValueChanged(
		Object    oSender,
		EventArgs pEventArgs
	) {
		string sMsg;

		try {
			if (oSender == m_pCompany) {
				// A new company refills the offices, then the storages for whatever office value
				// remains after that refill.
				InitializeOffices();
				InitializeStorages();
			}
			if (oSender == m_pOffice) {
				InitializeStorages();
			}
			// A changed search text on either side forgets the chosen item and its cipher, so F3
			// refuses until Return picks an item again.
			foreach (KeyValuePair<TargetType, Target> pTarget in m_pTargets) {
				if (oSender == pTarget.Value.m_pItemSearch && pTarget.Value.m_iItem != null) {
					pTarget.Value.m_iItem = null;
					m_pLayout["pCipher" + "[" + pTarget.Key + "]"].Label.Text = "";
				}
			}
			// Every change, whether in the header or an item search, reruns InitializeScreen.
			InitializeScreen();

		} catch (Exception e) {
			sMsg = e.Message
				+(  "("
				  +e.StackTrace
				  +")\n"
				  +"\n"
				  +"STACK TRACE: \n"
				  +Environment.StackTrace)
			;
			CDebug.Debug(sMsg);
			CDebug.Write(sMsg);
			CDebug.SendMail("Debug report", sMsg);
			CDebug.Show(sMsg, CDebug.Error);
		}
	}
}
