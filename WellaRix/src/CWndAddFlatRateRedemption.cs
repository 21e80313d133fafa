/*
 * A single reused dialog for entering a flat-rate redemption slip, which records goods bought from
 * a seller. The company, office and storage lists cascade: each list is loaded from the service
 * for the choice above it. The seller is chosen through CWndPartners and each item through
 * CWndItems. Calculate derives the values of the item line and of every grid row, and
 * CalculateDocument sums the rows into the slip totals. Each time the window opens, OnLoad resets
 * it, and OnLoadDocument then reads the existing slip named by m_iComputer and m_iSequence, if
 * any. Return, F2, F3, F4 and F12 drive the editing and the save. Values the code sets itself are
 * written with m_bEventsDisabled set, so they are not treated as user edits.
 */
using System;
using System.Collections;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddFlatRateRedemption : CWindow
{
	/// <summary>
	/// One shared window is reused for every add and update, so OnLoad must reset all state each
	/// time it opens.
	/// </summary>
	public static CWndAddFlatRateRedemption m_pInstance;
	/// <summary>
	/// m_iComputer and m_iSequence together name the slip being changed. When either is null,
	/// UpdateDocument adds a new slip, and afterwards both are filled from the service reply.
	/// </summary>
	public ValueType m_iComputer;
	public ValueType m_iSequence;
	/// <summary>
	/// These are the source document ids read from a loaded slip. UpdateDocument sends them again
	/// when it is called without explicit source ids.
	/// </summary>
	public ValueType m_iSourceComputer;
	public ValueType m_iSourceSequence;
	public CPanel m_pLayout;
	public ContextMenuStrip m_pMenu;
	public Hashtable m_pMenuElements;
	/// <summary>
	/// Holds the whole GetStorages reply from the last InitializeStorages. It is null when no
	/// office is chosen or the request returned nothing.
	/// </summary>
	public CCommunicationDocument m_pRStorages;
	/// <summary>
	/// Maps each company id, as returned by CXml.XmlToObj, to its Company element. It is rebuilt on
	/// every InitializeCompanies.
	/// </summary>
	public Hashtable m_pCompanies;
	/// <summary>
	/// The grid row index of the line taken back into the item line with F2. Null means F3 appends
	/// a new row. InitializeItem always sets it back to null.
	/// </summary>
	public ValueType m_iDocumentItem;
	/// <summary>
	/// The item shown in the item line. While it is null, InitializeItem keeps the amount, price,
	/// discount and percent inputs disabled.
	/// </summary>
	public ValueType m_iItem;
	/// <summary>
	/// The chosen seller. Item search is enabled only when this and a storage are both set, and the
	/// slip cannot be saved without it.
	/// </summary>
	public ValueType m_iPartner;
	/// <summary>
	/// The Partner element from GetPartners. UpdateDocument copies its attributes into the saved
	/// slip, and InitializeItem reads the starting compensation percent from it.
	/// </summary>
	public XmlElement m_pXmlPartner;
	public CTextBox m_pPartnerSearch;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CTextBox m_pOrderNumber;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pItemSearch;
	public CTextBox m_pAmount;
	public CComboBox m_pOutputTaxPercent;
	public CTextBox m_pOutputTaxValue;
	public CTextBox m_pOutputTaxTotal;
	public CTextBox m_pOriginalValueNett;
	public CTextBox m_pOriginalTotalNett;
	public CTextBox m_pDiscount;
	public CTextBox m_pDiscountValue;
	public CTextBox m_pDiscountTotal;
	public CTextBox m_pValueNett;
	public CTextBox m_pTotalNett;
	public CTextBox m_pDocumentOutputTaxTotal;
	public CTextBox m_pDocumentTotalNett;
	public CTextBox m_pDocumentTotal;
	public CDataGridView m_pDataGrid;
	public CDataGridViewComparer m_pComparer;
	/// <summary>
	/// Maps each office id to its Office element. It is rebuilt on every InitializeOffices.
	/// </summary>
	public Hashtable m_pOffices;
	public CTextBox m_pNotice;

	/// <summary>
	/// Creates the window on first use. The constructor stores itself in m_pInstance, so every
	/// later read returns that same object.
	/// </summary>
	public static CWndAddFlatRateRedemption Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CWndAddFlatRateRedemption();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Builds the window once (m_pInstance): the header (company, office, storage, date, order
	/// number, notice), the seller chosen in CWndPartners, the item line (item chosen in CWndItems,
	/// amount, purchase price, discount, flat-rate compensation percent and the values calculated
	/// from them), the lines of the slip and its totals. A second construction returns at once.
	/// </summary>
	public CWndAddFlatRateRedemption() : base()
	{
		// bOK decides in the finally block whether the half-built window is disposed.
		bool bOK = false;

		try
		{
			// A second construction leaves the first window as the shared one. bOK is set so the
			// finally block does not dispose this unbuilt second object.
			if(m_pInstance != null)
			{
				bOK = true;
				return;
			}

			// m_pInstance is stored before any control is built, so even a construction that fails
			// part way leaves this object as the shared instance.
			m_pInstance = this;

			// This default size applies only when no earlier size is stored in the options.
			this.Size = new System.Drawing.Size(1000, 650);
			this.Text = CTranslator.Translate("WndAddFlatRateRedemption_TITLE", "Odkupni blok");

			// The size and state of the last use (OnResize stores them).
			XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"];

			// An empty attribute means nothing is stored yet. Both width and height must be
			// present before the stored size replaces the default.
			if(pOptions != null && pOptions.GetAttribute("iWidth") != "" && pOptions.GetAttribute("iHeight") != "")
			{
				this.Size = new System.Drawing.Size((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
			}

			if(pOptions != null && pOptions.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized")))
			{
				this.WindowState = FormWindowState.Maximized;
			}

			// OnLoad resets the window; OnLoadDocument, added after it, reads a slip being changed.
			this.Load += new EventHandler(this.OnLoad);
			// Load handlers run in the order they were added. That order lets this one see the
			// lists OnLoad has just rebuilt; the reverse order would let OnLoad wipe a slip just
			// read.
			this.Load += new EventHandler(this.OnLoadDocument);
			this.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.Resize += new EventHandler(this.OnResize);

			m_iComputer = null;
			m_iSequence = null;

			// sLabel and sSmall open a label cell of the layout markup. Each use is followed by
			// the translated text and a closing td.
			string sLabel = "<td width=\"110px\" style=\"font-weight: bold; padding-right: 5px;\">";
			string sSmall = "<td width=\"95px\" style=\"padding-left: 5px; padding-right: 5px;\">";

			m_pLayout = new CPanel();
			// The ids are the keys passed to the m_pLayout indexer below and in InitializePartner and
			// InitializeItem (pPartner[Id], pPartner[Address], pItem[Cipher], pItem[Unit]).
			m_pLayout.Initialize
				(
					"<table>" +
					"<tr height=\"*\">" +
					"<td width=\"*\" style=\"padding: 2px\">" +
					"<table cellpadding=\"2px\" cellspacing=\"2px\">" +
					"<tr height=\"140px\">" +
					"<td width=\"45%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
					"<table>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_COMPANY", "Podjetje")) + "</td><td width=\"*\" id=\"pCompany\"></td></tr>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_OFFICE", "Poslovalnica")) + "</td><td width=\"*\" id=\"pOffice\"></td></tr>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_STORAGE", "Skladišče")) + "</td><td width=\"*\" id=\"pStorage\"></td></tr>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DATE", "Datum")) + "</td><td width=\"*\" id=\"pCreated\"></td></tr>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ORDERNUMBER", "Št. naročila")) + "</td><td width=\"*\" id=\"pOrderNumber\"></td></tr>" +
					"<tr height=\"*\"><td width=\"*\"></td></tr>" +
					"</table>" +
					"</td>" +
					"<td width=\"55%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
					"<table>" +
					"<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_SUPPLIER", "Dobavitelj")) + "</td><td width=\"*\" id=\"pPartner[Search]\"></td></tr>" +
					"<tr height=\"20px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ID", "D.Š.:")) + "</td><td width=\"*\" id=\"pPartner[Id]\"></td></tr>" +
					"<tr height=\"20px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ADDRESS", "Naslov:")) + "</td><td width=\"*\" id=\"pPartner[Address]\"></td></tr>" +
					"<tr height=\"20px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_FLATRATENUMBER", "Št. pavšalne odločbe:")) + "</td><td width=\"*\" id=\"pPartner[FlatRateNumber]\"></td></tr>" +
					"<tr height=\"*\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_NOTICE", "Opombe")) + "</td><td width=\"*\" id=\"pNotice\"></td></tr>" +
					"</table>" +
					"</td>" +
					"</tr>" +
					"<tr height=\"70px\">" +
					"<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
					"<table cellspacing=\"1px\">" +
					"<tr height=\"22px\">" +
					sSmall + "<b>" + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ITEM", "Artikel")) + "</b></td><td width=\"220px\" id=\"pItem[Search]\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_CIPHER", "Šifra")) + "</td><td width=\"100px\" id=\"pItem[Cipher]\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_UNIT", "Enota")) + "</td><td width=\"60px\" id=\"pItem[Unit]\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_AMOUNT", "Količina")) + "</td><td width=\"90px\" id=\"pAmount\"></td>" +
					"<td width=\"*\"></td>" +
					"</tr>" +
					"<tr height=\"22px\">" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ORIGINALVALUENETT", "Odkupna cena")) + "</td><td width=\"90px\" id=\"pOriginalValueNett\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DISCOUNT", "Rabat %")) + "</td><td width=\"90px\" id=\"pDiscount\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DISCOUNTVALUE", "Rabat")) + "</td><td width=\"90px\" id=\"pDiscountValue\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_VALUENETT", "Neto cena")) + "</td><td width=\"90px\" id=\"pValueNett\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_OUTPUTTAXPERCENT", "Pavšal %")) + "</td><td width=\"90px\" id=\"pOutputTaxPercent\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_OUTPUTTAXVALUE", "Pavšal. nad.")) + "</td><td width=\"90px\" id=\"pOutputTaxValue\"></td>" +
					"<td width=\"*\"></td>" +
					"</tr>" +
					"<tr height=\"22px\">" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_ORIGINALTOTALNETT", "Odkupna vred.")) + "</td><td width=\"90px\" id=\"pOriginalTotalNett\"></td>" +
					sSmall + "</td><td width=\"90px\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DISCOUNTTOTAL", "Rabat skupaj")) + "</td><td width=\"90px\" id=\"pDiscountTotal\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_TOTALNETT", "Neto vred.")) + "</td><td width=\"90px\" id=\"pTotalNett\"></td>" +
					sSmall + "</td><td width=\"90px\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_OUTPUTTAXTOTAL", "Pavšal. nad. skupaj")) + "</td><td width=\"90px\" id=\"pOutputTaxTotal\"></td>" +
					"<td width=\"*\"></td>" +
					"</tr>" +
					"</table>" +
					"</td>" +
					"</tr>" +
					"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pDataGrid\" style=\"border: 1px solid #808080\"></td>" +
					"</tr>" +
					"<tr height=\"22px\">" +
					"<td width=\"*\">" +
					"<table>" +
					"<tr height=\"22px\">" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DOCUMENTTOTALNETT", "Neto vred.")) + "</td><td width=\"85px\" id=\"pDocumentTotalNett\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DOCUMENTOUTPUTTAXTOTAL", "Pavšal. nad.")) + "</td><td width=\"85px\" id=\"pDocumentOutputTaxTotal\"></td>" +
					sSmall + CXml.Escape(CTranslator.Translate("WndAddFlatRateRedemption_DOCUMENTTOTAL", "Za izplačilo")) + "</td><td width=\"85px\" id=\"pDocumentTotal\"></td>" +
					"<td width=\"*\"></td>" +
					"</tr>" +
					"</table>" +
					"</td>" +
					"</tr>" +
					"</table>" +
					"</td>" +
					"</tr>" +
					"<tr height=\"30px\">" +
					"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcuts\"></td>" +
					"</tr>" +
					"</table>"
				);
			// The layout is added to the form before its cells are filled, and every m_pLayout[id]
			// below looks up a cell by an id from the markup.
			this.Controls.Add(m_pLayout);

			// Shortcuts: the item keys on the left, the confirmation on the right.
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize
				(
					"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
					"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
					"</table>"
				);
			// The shortcut panel fills the gray bottom row of the main layout.
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pLeft = new FlowLayoutPanel();
			pLeft.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);

			FlowLayoutPanel pRight = new FlowLayoutPanel();
			pRight.Dock = DockStyle.Fill;
			// RightToLeft flow puts the F12 button against the right edge of its 200-pixel cell.
			pRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pRight);

			// The keys on these buttons are the ones handled by OnKeyDown.
			AddShortcutButton(pLeft, Keys.F2, CTranslator.Translate("WndAddFlatRateRedemption_UPDATEITEM", "popravi art."));
			AddShortcutButton(pLeft, Keys.F3, CTranslator.Translate("WndAddFlatRateRedemption_FINISHITEM", "zaključi art."));
			AddShortcutButton(pLeft, Keys.F4, CTranslator.Translate("WndAddFlatRateRedemption_DELETEITEM", "briši art."));
			CButton pSubmit = AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddFlatRateRedemption_SUBMITLOWER", "potrdi"));
			pSubmit.m_bSelectable = true;

			// ---- Header
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			// A change of company, office or storage is handled in OnValueChanged, which refills
			// the lists below the changed one.
			m_pCompany.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pCreated = new CDateTimePicker();
			// This first date is replaced by OnLoad on every opening, and by the slip's own date
			// when a slip is read.
			m_pCreated.Value = DateTime.Now;
			m_pLayout["pCreated"].Controls.Add(m_pCreated);

			m_pOrderNumber = new CTextBox(typeof(string));
			m_pLayout["pOrderNumber"].Controls.Add(m_pOrderNumber);

			m_pPartnerSearch = new CTextBox(typeof(string));
			m_pPartnerSearch.m_bSelectAll = true;
			m_pLayout["pPartner[Search]"].Controls.Add(m_pPartnerSearch);
			// Typing in the seller search box drops the chosen seller in OnValueChanged. Return in
			// it opens CWndPartners.
			m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);

			m_pNotice = new CTextBox(typeof(string));
			m_pNotice.Multiline = true;
			m_pLayout["pNotice"].Controls.Add(m_pNotice);

			// ---- Item line
			m_pItemSearch = new CTextBox(typeof(string));
			m_pItemSearch.m_bSelectAll = true;
			m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
			m_pItemSearch.ValueChanged += new EventHandler(this.OnValueChanged);

			// Amount, purchase price and discount can be edited and trigger a recalculation. The
			// other boxes only show what Calculate returns. Unit values use N4 and totals use N2,
			// matching the rounding to 4 and 2 decimals in Calculate.
			m_pAmount = NewBox("pAmount", "N4", true);
			m_pOriginalValueNett = NewBox("pOriginalValueNett", "N4", true);
			m_pDiscount = NewBox("pDiscount", "N2", true);
			m_pDiscountValue = NewBox("pDiscountValue", "N4", false);
			m_pValueNett = NewBox("pValueNett", "N4", false);
			m_pOutputTaxValue = NewBox("pOutputTaxValue", "N4", false);
			m_pOriginalTotalNett = NewBox("pOriginalTotalNett", "N2", false);
			m_pDiscountTotal = NewBox("pDiscountTotal", "N2", false);
			m_pTotalNett = NewBox("pTotalNett", "N2", false);
			m_pOutputTaxTotal = NewBox("pOutputTaxTotal", "N2", false);

			// The percent list is filled by InitializeTaxes and extended by AddTaxPercent. A
			// change to it recalculates the item line like the editable boxes do.
			m_pOutputTaxPercent = new CComboBox();
			m_pLayout["pOutputTaxPercent"].Controls.Add(m_pOutputTaxPercent);
			m_pOutputTaxPercent.ValueChanged += new EventHandler(this.OnValueChanged);

			// ---- Totals of the slip
			m_pDocumentTotalNett = NewBox("pDocumentTotalNett", "N2", false);
			m_pDocumentOutputTaxTotal = NewBox("pDocumentOutputTaxTotal", "N2", false);
			m_pDocumentTotal = NewBox("pDocumentTotal", "N2", false);

			// ---- Lines of the slip
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			// The grid cannot be edited directly. Rows change only through F2, F3 and F4, which
			// keeps every row's calculated cells consistent with its inputs.
			m_pDataGrid.ReadOnly = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			// The column names are the cell keys used by CalculateRow, FinishItem and
			// InitializeDocument. They are also the attribute names of every saved Item, and
			// hidden columns are saved too.
			AddColumn("iItem", "iItem", typeof(int), null, false);
			AddColumn("sCipher", CTranslator.Translate("WndAddFlatRateRedemption_CIPHER", "Šifra"), typeof(string), null, true);
			AddColumn("sTitle", CTranslator.Translate("WndAddFlatRateRedemption_ITEM", "Artikel"), typeof(string), null, true);
			AddColumn("sUnit", CTranslator.Translate("WndAddFlatRateRedemption_UNIT", "Enota"), typeof(string), null, true);
			AddColumn("iAmount", CTranslator.Translate("WndAddFlatRateRedemption_AMOUNT", "Količina"), typeof(decimal), "N4", true);
			AddColumn("iOriginalValueNett", CTranslator.Translate("WndAddFlatRateRedemption_ORIGINALVALUENETT", "Odkupna cena"), typeof(decimal), "N4", true);
			AddColumn("iDiscount", CTranslator.Translate("WndAddFlatRateRedemption_DISCOUNT", "Rabat %"), typeof(decimal), "N2", true);
			AddColumn("iDiscountValue", "iDiscountValue", typeof(decimal), "N4", false);
			AddColumn("iValueNett", CTranslator.Translate("WndAddFlatRateRedemption_VALUENETT", "Neto cena"), typeof(decimal), "N4", true);
			AddColumn("iOriginalTotalNett", "iOriginalTotalNett", typeof(decimal), "N2", false);
			AddColumn("iDiscountTotal", "iDiscountTotal", typeof(decimal), "N2", false);
			AddColumn("iTotalNett", CTranslator.Translate("WndAddFlatRateRedemption_TOTALNETT", "Neto vred."), typeof(decimal), "N2", true);
			AddColumn("iOutputTaxPercent", CTranslator.Translate("WndAddFlatRateRedemption_OUTPUTTAXPERCENT", "Pavšal %"), typeof(decimal), "N2", true);
			AddColumn("iOutputTaxValue", "iOutputTaxValue", typeof(decimal), "N4", false);
			AddColumn("iOutputTaxTotal", CTranslator.Translate("WndAddFlatRateRedemption_OUTPUTTAXTOTAL", "Pavšal. nad. skupaj"), typeof(decimal), "N2", true);
			// iValue, the unit price including compensation, and the other hidden decimal columns
			// are filled only by CalculateRow.
			AddColumn("iValue", "iValue", typeof(decimal), "N4", false);
			AddColumn("iTotal", CTranslator.Translate("WndAddFlatRateRedemption_TOTAL", "Za izplačilo"), typeof(decimal), "N2", true);

			// bOK is set on both paths, so Dispose in the finally block runs only if the reporting
			// in the catch block itself throws.
			bOK = true;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);

			bOK = true;
		}
		finally
		{
			if(bOK == false)
			{
				// Only a construction whose error reporting itself failed reaches this Dispose
				// call.
				Dispose(true);
			}
		}
	}

	/// <summary>
	/// A number box of the item line (or of the totals) in the layout cell sCell. Editable boxes
	/// recalculate the line when their value changes; the others only show calculated values.
	/// </summary>
	private CTextBox NewBox(string sCell, string sFormat, bool bEditable)
	{
		CTextBox pBox = new CTextBox(typeof(decimal));
		pBox.m_sFormat = sFormat;
		// Calculated boxes are disabled, so only the code writes them, through SetBox.
		pBox.Enabled = bEditable;
		m_pLayout[sCell].Controls.Add(pBox);

		if(bEditable)
		{
			// Only editable boxes are wired to OnValueChanged, so a calculated value never starts
			// another recalculation.
			pBox.ValueChanged += new EventHandler(this.OnValueChanged);
		}

		return pBox;
	}

	/// <summary>
	/// Adds a grid column keyed by sName. Decimal columns are 80 wide, sTitle is 200 and the other
	/// text columns 70, and only sCipher gets m_bMarked.
	/// </summary>
	private void AddColumn(string sName, string sTitle, Type pType, string sFormat, bool bVisible)
	{
		CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(sName, sTitle, pType, sFormat);
		pColumn.Visible = bVisible;
		pColumn.m_bMarked = (sName == "sCipher");
		pColumn.Width = (pType == typeof(decimal)) ? 80 : (sName == "sTitle" ? 200 : 70);
		m_pDataGrid.Columns.Add(pColumn);
	}

	/// <summary>
	/// Decides which header controls may still change. The grid's row count and whether the slip is
	/// new decide the header, and seller plus storage decide item search. It is called after each
	/// step that can add or remove lines or change the seller or storage.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// ---- Document has no items
			if(m_pDataGrid.Rows.Count == 0)
			{
				// A slip that is being changed keeps its company and office even when all of its
				// lines have been deleted.
				if(m_iComputer == null && m_iSequence == null)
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
			// ---- Document has items
			else
			{
				// Once the slip has lines, company, office and storage are all locked, because the
				// lines were entered for that storage.
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
				m_pStorage.Enabled = false;
			}

			// Items can be searched only after both a supplier and a storage are chosen.
			if(m_iPartner == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The save used by F12. Passing null and null makes the overload fall back to the window's own
	/// source ids.
	/// </summary>
	public bool UpdateDocument()
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		// Always delegates to the two-argument overload with both arguments null.
		return UpdateDocument(null, null);
	}

	/// <summary>
	/// Every service request of this window goes through this call with the session and connection
	/// timeouts. The as cast makes any reply that is not a CCommunicationDocument null, and the
	/// callers treat null as no reply.
	/// </summary>
	private static CCommunicationDocument Send(CCommunicationDocument pRequest)
	{
		return CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
	}

	/// <summary>
	/// Grid cells hold DBNull or null when empty, and both become null here. Other values go
	/// through Convert.ToDecimal, so an int 4 becomes 4m, while text that is not a number throws
	/// into the caller's catch.
	/// </summary>
	private static ValueType DecimalOf(object pValue)
	{
		if(pValue == null || pValue is DBNull)
		{
			return null;
		}

		return Convert.ToDecimal(pValue);
	}

	/// <summary>
	/// A missing element or an empty attribute gives null rather than 0, so Calculate can tell an
	/// absent amount or price from a zero one.
	/// </summary>
	private static ValueType DecimalAttribute(XmlElement pElement, string sAttribute)
	{
		if(pElement == null || pElement.GetAttribute(sAttribute) == "")
		{
			return null;
		}

		return CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute)) as ValueType;
	}

	/// <summary>
	/// Writes a box with m_bEventsDisabled set around the assignment. This window uses that pattern
	/// for every value it sets itself, so the write is not handled by OnValueChanged.
	/// </summary>
	private static void SetBox(CTextBox pBox, object pValue)
	{
		pBox.m_bEventsDisabled = true;
		pBox.m_pValue = pValue;
		pBox.m_bEventsDisabled = false;
	}

	/// <summary>
	/// The companies (GetCompanies), kept by id in m_pCompanies.
	/// </summary>
	public void InitializeCompanies()
	{
		try
		{
			// The current choice is read before the list is cleared and put back afterwards, so a
			// reload keeps it when it is still offered.
			object pPrevious = m_pCompany.m_pValue;

			m_pCompany.m_bEventsDisabled = true;
			m_pCompany.Items.Clear();
			// The first entry carries a null value. Selecting index 0 therefore means no company,
			// which UpdateDocument refuses.
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddFlatRateRedemption_CHOOSECOMPANY", "Izberite podjetje")));
			m_pCompanies = new Hashtable();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			CCommunicationDocument pResponse = Send(pRequest);

			if(pResponse != null)
			{
				foreach(XmlElement pCompany in pResponse["Packet"].GetElementsByTagName("Company"))
				{
					object iCompany = CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany"));
					// Companies are keyed by the boxed id from XmlToObj, the same value the combo
					// entries carry.
					m_pCompanies[iCompany] = pCompany;
					m_pCompany.Items.Add(new CComboBoxItem(iCompany, CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
				}
			}

			m_pCompany.SelectedIndex = 0;

			if(pPrevious != null)
			{
				m_pCompany.m_pValue = pPrevious;
			}

			// A single company is chosen at once.
			if(m_pCompany.m_pValue == null && m_pCompany.Items.Count == 2)
			{
				// Two entries means the placeholder plus exactly one company, which is then chosen
				// without asking.
				m_pCompany.SelectedIndex = 1;
			}

			// Events come back on only after the automatic choice, so that choice does not load
			// offices by itself; callers run InitializeOffices explicitly.
			m_pCompany.m_bEventsDisabled = false;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The offices of the chosen company (GetOffices{iCompany}), kept by id in m_pOffices.
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			object pPrevious = m_pOffice.m_pValue;

			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddFlatRateRedemption_CHOOSEOFFICE", "Izberite poslovalnico")));
			m_pOffices = new Hashtable();

			// Without a company the list holds only the placeholder, and no request is sent.
			if(m_pCompany.m_pValue != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
				pRequest["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
				CCommunicationDocument pResponse = Send(pRequest);

				if(pResponse != null)
				{
					foreach(XmlElement pOffice in pResponse["Packet"].GetElementsByTagName("Office"))
					{
						object iOffice = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));
						m_pOffices[iOffice] = pOffice;
						m_pOffice.Items.Add(new CComboBoxItem(iOffice, CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
					}
				}
			}

			m_pOffice.SelectedIndex = 0;

			if(pPrevious != null)
			{
				m_pOffice.m_pValue = pPrevious;
			}

			if(m_pOffice.m_pValue == null && m_pOffice.Items.Count == 2)
			{
				// As with companies, a single office is chosen without asking.
				m_pOffice.SelectedIndex = 1;
			}

			m_pOffice.m_bEventsDisabled = false;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The storages of the chosen office (GetStorages{iOffice}); the reply stays in m_pRStorages.
	/// </summary>
	public void InitializeStorages()
	{
		try
		{
			object pPrevious = m_pStorage.m_pValue;

			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.Items.Clear();
			m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddFlatRateRedemption_CHOOSESTORAGE", "Izberite skladišče")));
			// The old reply is dropped first, so a failed or skipped request leaves m_pRStorages
			// null rather than describing another office.
			m_pRStorages = null;

			if(m_pOffice.m_pValue != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
				pRequest["Packet"]["GetStorages"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
				m_pRStorages = Send(pRequest);

				if(m_pRStorages != null)
				{
					foreach(XmlElement pStorage in m_pRStorages["Packet"].GetElementsByTagName("Storage"))
					{
						m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
					}
				}
			}

			m_pStorage.SelectedIndex = 0;

			if(pPrevious != null)
			{
				m_pStorage.m_pValue = pPrevious;
			}

			if(m_pStorage.m_pValue == null && m_pStorage.Items.Count == 2)
			{
				// A single storage is chosen without asking, the same way as a single company or
				// office.
				m_pStorage.SelectedIndex = 1;
			}

			m_pStorage.m_bEventsDisabled = false;

			// The storage choice is one of the two conditions for enabling item search, so the
			// screen state is refreshed here.
			InitializeScreen();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The percents the flat-rate compensation can take: the tax rates (GetTaxes) by their percent;
	/// a seller's own flat-rate percent is added by InitializeItem.
	/// </summary>
	public void InitializeTaxes()
	{
		try
		{
			m_pOutputTaxPercent.m_bEventsDisabled = true;
			m_pOutputTaxPercent.Items.Clear();
			// The empty entry carries null, which Calculate treats as a zero percent, that is, no
			// compensation.
			m_pOutputTaxPercent.Items.Add(new CComboBoxItem(null, ""));

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTaxes"));
			CCommunicationDocument pResponse = Send(pRequest);

			if(pResponse != null)
			{
				foreach(XmlElement pTax in pResponse["Packet"].GetElementsByTagName("Tax"))
				{
					// AddTaxPercent skips null and repeated percents, so two taxes with the same
					// rate give one entry.
					AddTaxPercent(DecimalAttribute(pTax, "iPercent"));
				}
			}

			// The list starts at no percent, and InitializeItem or EditItem choose the real one.
			m_pOutputTaxPercent.SelectedIndex = 0;
			m_pOutputTaxPercent.m_bEventsDisabled = false;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Adds iPercent to the percents of the compensation unless it is there already.
	/// </summary>
	private void AddTaxPercent(ValueType iPercent)
	{
		// A seller without a flat-rate percent, or a row without one, adds nothing.
		if(iPercent == null)
		{
			return;
		}

		foreach(CComboBoxItem pItem in m_pOutputTaxPercent.Items)
		{
			// decimal.Equals compares values, so 8 and 8.00 count as the same percent, and the
			// null placeholder never matches.
			if(iPercent.Equals(pItem.m_pValue))
			{
				return;
			}
		}

		// The entry is shown with two decimals and a percent sign, for example 8 as "8.00 %" with
		// the culture's separators.
		m_pOutputTaxPercent.Items.Add(new CComboBoxItem(iPercent, ((decimal)iPercent).ToString("N2") + " %"));
	}

	/// <summary>
	/// The seller m_iPartner (GetPartners{iPartner}) in m_pXmlPartner: its title in the search box,
	/// its tax number, address and flat-rate decision number beside it.
	/// </summary>
	public void InitializePartner()
	{
		try
		{
			// Everything about the seller is cleared first, so a missing m_iPartner or a failed
			// lookup leaves an empty seller.
			m_pXmlPartner = null;

			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			m_pLayout["pPartner[Id]"].Label.Text = "";
			m_pLayout["pPartner[Address]"].Label.Text = "";
			m_pLayout["pPartner[FlatRateNumber]"].Label.Text = "";

			if(m_iPartner != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
				pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
				CCommunicationDocument pResponse = Send(pRequest);

				m_pXmlPartner = (pResponse == null) ? null : pResponse["Packet"]["Partner"];

				if(m_pXmlPartner == null)
				{
					// An id the service does not know is dropped, so item search stays disabled
					// and the slip cannot be saved with it.
					m_iPartner = null;
					CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_PARTNERMISSING", "Partner v šifrantu ne obstaja."), CDebug.Error);
				}
				else
				{
					m_pPartnerSearch.m_bEventsDisabled = true;
					m_pPartnerSearch.m_pValue = CXml.XmlToObj(typeof(string), m_pXmlPartner.GetAttribute("sTitle"));
					m_pPartnerSearch.m_bEventsDisabled = false;

					m_pLayout["pPartner[Id]"].Label.Text = m_pXmlPartner.GetAttribute("sId");
					// The address and the city are shown on one line, joined by a comma.
					m_pLayout["pPartner[Address]"].Label.Text = m_pXmlPartner.GetAttribute("sAddress") + ", " + m_pXmlPartner.GetAttribute("sCity");
					m_pLayout["pPartner[FlatRateNumber]"].Label.Text = m_pXmlPartner.GetAttribute("sFlatRateNumber");
				}
			}

			// The seller is one of the conditions for item search, so the screen state is
			// refreshed here.
			InitializeScreen();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The item of the item line (m_iItem, GetItems{iItem}): its title, cipher and unit, and empty
	/// values; the compensation percent is the seller's. Without m_iItem the line is empty.
	/// </summary>
	public void InitializeItem()
	{
		try
		{
			// pItem stays null when there is no item or the lookup failed, and the rest of the
			// method then empties the line.
			XmlElement pItem = null;

			if(m_iItem != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
				pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
				pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				CCommunicationDocument pResponse = Send(pRequest);

				pItem = (pResponse == null) ? null : pResponse["Packet"]["Item"];

				if(pItem == null)
				{
					// An item the service no longer knows is dropped and the line is left empty.
					m_iItem = null;
					CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_ITEMMISSING", "Artikel ne obstaja."), CDebug.Error);
				}
			}

			// This is always cleared, so after the next F3 the line is appended as a new row
			// unless EditItem sets this again after calling this method.
			m_iDocumentItem = null;

			SetBox(m_pItemSearch, (pItem == null) ? null : CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")));
			m_pLayout["pItem[Cipher]"].Label.Text = (pItem == null) ? "" : pItem.GetAttribute("sCipher");
			m_pLayout["pItem[Unit]"].Label.Text = (pItem == null) ? "" : pItem.GetAttribute("sUnit");

			// The inputs and calculated values start empty, and SetBox keeps these writes from
			// triggering a recalculation.
			foreach(CTextBox pBox in new CTextBox[] { m_pAmount, m_pOriginalValueNett, m_pDiscount, m_pDiscountValue, m_pValueNett, m_pOutputTaxValue, m_pOriginalTotalNett, m_pDiscountTotal, m_pTotalNett, m_pOutputTaxTotal })
			{
				SetBox(pBox, null);
			}

			// The compensation starts at the seller's flat-rate percent (Partner@iFlatRateTaxPercent).
			ValueType iFlatRateTaxPercent = DecimalAttribute(m_pXmlPartner, "iFlatRateTaxPercent");

			// The seller's percent is added to the list so the combo can show it even when
			// GetTaxes does not offer that rate.
			AddTaxPercent(iFlatRateTaxPercent);

			m_pOutputTaxPercent.m_bEventsDisabled = true;
			// An empty line gets no percent; a chosen item starts at the seller's percent, or at
			// none when the seller has no percent.
			m_pOutputTaxPercent.m_pValue = (pItem == null) ? null : iFlatRateTaxPercent;
			m_pOutputTaxPercent.m_bEventsDisabled = false;

			foreach(Control pControl in new Control[] { m_pAmount, m_pOriginalValueNett, m_pDiscount, m_pOutputTaxPercent })
			{
				// The inputs are enabled only while an item is shown, so values can never be typed
				// for a line without an item.
				pControl.Enabled = (pItem != null);
			}

			InitializeScreen();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The values of a line from its amount, purchase price (net, per unit), discount and flat-rate
	/// compensation percent: the net price after the discount, the purchase, discount and net totals,
	/// the compensation per unit and in total (of the net values) and the price and total paid
	/// (net plus compensation). Example: 4 at 2.50 with 10 % discount and 8 % compensation gives a
	/// net price of 2.25, a net total of 9.00, compensation 0.72 and 9.72 to pay. Values whose
	/// inputs are missing are null; no discount counts as 0 and no percent as no compensation.
	/// </summary>
	private static ValueType[] Calculate(ValueType iAmount, ValueType iOriginalValueNett, ValueType iDiscount, ValueType iOutputTaxPercent)
	{
		decimal iHundred = 100;
		decimal iDiscountPercent = (iDiscount == null) ? 0 : (decimal)iDiscount;
		decimal iTaxPercent = (iOutputTaxPercent == null) ? 0 : (decimal)iOutputTaxPercent;

		ValueType iValueNett = null;
		ValueType iDiscountValue = null;
		ValueType iOutputTaxValue = null;
		ValueType iValue = null;
		ValueType iOriginalTotalNett = null;
		ValueType iTotalNett = null;
		ValueType iDiscountTotal = null;
		ValueType iOutputTaxTotal = null;
		ValueType iTotal = null;

		if(iOriginalValueNett != null)
		{
			// The net unit price is rounded to 4 decimals. For example, 2.50 × (100 − 10) / 100 =
			// 2.25.
			iValueNett = decimal.Round((decimal)iOriginalValueNett * (iHundred - iDiscountPercent) / iHundred, 4);
			// The discount is the difference of the two unit prices, so net price plus discount
			// always equals the purchase price exactly: 2.50 − 2.25 = 0.25.
			iDiscountValue = (decimal)iOriginalValueNett - (decimal)iValueNett;
			// Compensation per unit is taken from the rounded net price: 2.25 × 8 / 100 = 0.18,
			// which makes iValue 2.43.
			iOutputTaxValue = decimal.Round((decimal)iValueNett * iTaxPercent / iHundred, 4);
			iValue = (decimal)iValueNett + (decimal)iOutputTaxValue;
		}

		if(iOriginalValueNett != null && iAmount != null)
		{
			// The totals are rounded to 2 decimals and use the rounded net unit price: 4 × 2.50 =
			// 10.00 and 4 × 2.25 = 9.00, so the discount total is 1.00.
			iOriginalTotalNett = decimal.Round((decimal)iAmount * (decimal)iOriginalValueNett, 2);
			iTotalNett = decimal.Round((decimal)iAmount * (decimal)iValueNett, 2);
			iDiscountTotal = (decimal)iOriginalTotalNett - (decimal)iTotalNett;
			// The compensation total is taken from the rounded net total, 9.00 × 8 / 100 = 0.72,
			// not from the unit compensation times the amount, so the two can differ in the last
			// digit.
			iOutputTaxTotal = decimal.Round((decimal)iTotalNett * iTaxPercent / iHundred, 2);
			iTotal = (decimal)iTotalNett + (decimal)iOutputTaxTotal;
		}

		// The order of this array matches m_aCalculated, which CalculateRow relies on when it
		// copies by index.
		return new ValueType[] { iValueNett, iDiscountValue, iOutputTaxValue, iValue, iOriginalTotalNett, iTotalNett, iDiscountTotal, iOutputTaxTotal, iTotal };
	}

	/// <summary>
	/// Grid column names in the same order as the results of Calculate. Index 3 (iValue) and index
	/// 8 (iTotal) exist only in the grid and have no box in the item line.
	/// </summary>
	private static readonly string[] m_aCalculated = new string[] { "iValueNett", "iDiscountValue", "iOutputTaxValue", "iValue", "iOriginalTotalNett", "iTotalNett", "iDiscountTotal", "iOutputTaxTotal", "iTotal" };

	/// <summary>
	/// Shows the calculated values of the item line.
	/// </summary>
	public void CalculateItem()
	{
		try
		{
			// Empty boxes pass null, so the calculated boxes clear when a price is missing and
			// keep only the unit values when just the amount is missing.
			ValueType[] aValues = Calculate(DecimalOf(m_pAmount.m_pValue), DecimalOf(m_pOriginalValueNett.m_pValue), DecimalOf(m_pDiscount.m_pValue), DecimalOf(m_pOutputTaxPercent.m_pValue));

			SetBox(m_pValueNett, aValues[0]);
			SetBox(m_pDiscountValue, aValues[1]);
			SetBox(m_pOutputTaxValue, aValues[2]);
			// aValues[3] and aValues[8] are skipped because the item line has no boxes for them.
			SetBox(m_pOriginalTotalNett, aValues[4]);
			SetBox(m_pTotalNett, aValues[5]);
			SetBox(m_pDiscountTotal, aValues[6]);
			SetBox(m_pOutputTaxTotal, aValues[7]);
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The totals of the slip: net value, flat-rate compensation and the amount paid out.
	/// </summary>
	public void CalculateDocument()
	{
		try
		{
			decimal iTotalNett = 0;
			decimal iOutputTaxTotal = 0;
			decimal iTotal = 0;

			// Empty cells count as 0, so a slip with no lines shows totals of 0.
			foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				// Each total is the sum of the rounded row totals, so for example rows of 9.72 and
				// 5.40 to pay give 15.12.
				iTotalNett += (decimal)(DecimalOf(pRow.Cells["iTotalNett"].Value) ?? 0m);
				iOutputTaxTotal += (decimal)(DecimalOf(pRow.Cells["iOutputTaxTotal"].Value) ?? 0m);
				iTotal += (decimal)(DecimalOf(pRow.Cells["iTotal"].Value) ?? 0m);
			}

			SetBox(m_pDocumentTotalNett, iTotalNett);
			SetBox(m_pDocumentOutputTaxTotal, iOutputTaxTotal);
			SetBox(m_pDocumentTotal, iTotal);

			// The number of rows decides whether the header is locked, so the screen is refreshed
			// after every change of the totals.
			InitializeScreen();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Chooses the item of the line in CWndItems, searched by the text of the item search box.
	/// </summary>
	public void SelectItem()
	{
		try
		{
			// The shared item selector starts with the text of the item search box as its search
			// input, written with its events muted.
			CWndItems pItems = CWndItems.Instance;

			pItems.m_pInput.m_bEventsDisabled = true;
			pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
			pItems.m_pInput.m_bEventsDisabled = false;

			// Cancelling, or confirming without a current row, leaves the item line as it was.
			if(pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null)
			{
				return;
			}

			// A cell that does not hold a ValueType gives null, and InitializeItem then empties
			// the line.
			m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;

			InitializeItem();

			if(m_iItem != null)
			{
				// The cursor moves to the amount only when the item was found, which is the next
				// field to fill in.
				m_pAmount.Focus();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Chooses the seller in CWndPartners, searched by the text of the seller search box.
	/// </summary>
	public void SelectPartner()
	{
		try
		{
			CWndPartners pPartners = CWndPartners.Instance;

			pPartners.m_pInput.m_bEventsDisabled = true;
			pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue;
			pPartners.m_pInput.m_bEventsDisabled = false;

			// Cancelling keeps the current seller.
			if(pPartners.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			// InitializePartner fetches the seller again by this id and clears the id if the
			// service does not know it.
			m_iPartner = pPartners.m_iPartner;

			InitializePartner();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// F3: the item line goes into the slip (as a new line, or into the line taken with F2).
	/// </summary>
	public void FinishItem()
	{
		try
		{
			if(m_iItem == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_ITEMNOTSET", "Artikel ni izbran."), CDebug.Error);
				return;
			}

			// Only a null or zero amount is refused here. A line without a price is still
			// accepted, and its calculated cells stay empty.
			if(m_pAmount.m_pValue == null || (decimal)DecimalOf(m_pAmount.m_pValue) == 0m)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_AMOUNTNOTSET", "Količina ni vnesena."), CDebug.Error);
				m_pAmount.Focus();
				return;
			}

			// A line taken with F2 is written back into its own row. Otherwise Rows.Add appends a
			// row and returns its index.
			DataGridViewRow pRow = (m_iDocumentItem != null) ? m_pDataGrid.Rows[(int)m_iDocumentItem] : m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];

			pRow.Cells["iItem"].Value = m_iItem;
			// The cipher and unit come from the labels InitializeItem filled, so no second request
			// is needed.
			pRow.Cells["sCipher"].Value = m_pLayout["pItem[Cipher]"].Label.Text;
			pRow.Cells["sTitle"].Value = m_pItemSearch.m_pValue;
			pRow.Cells["sUnit"].Value = m_pLayout["pItem[Unit]"].Label.Text;
			pRow.Cells["iAmount"].Value = DecimalOf(m_pAmount.m_pValue);
			pRow.Cells["iOriginalValueNett"].Value = DecimalOf(m_pOriginalValueNett.m_pValue);
			pRow.Cells["iDiscount"].Value = DecimalOf(m_pDiscount.m_pValue);
			pRow.Cells["iOutputTaxPercent"].Value = DecimalOf(m_pOutputTaxPercent.m_pValue);
			// The row's values are worked out again from its four inputs rather than copied from
			// the item line's boxes.
			CalculateRow(pRow);

			// The finished row becomes current, so a following F2 or F4 acts on it.
			m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];

			// Clearing the item also clears m_iDocumentItem in InitializeItem, so the next F3
			// appends a new row.
			m_iItem = null;
			InitializeItem();
			// The totals change with every finished line, and the first line locks the header
			// through InitializeScreen.
			CalculateDocument();

			m_pItemSearch.Focus();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Uses the same Calculate as the item line, so a grid row always agrees with what the item
	/// line showed for the same inputs.
	/// </summary>
	private void CalculateRow(DataGridViewRow pRow)
	{
		ValueType[] aValues = Calculate(DecimalOf(pRow.Cells["iAmount"].Value), DecimalOf(pRow.Cells["iOriginalValueNett"].Value), DecimalOf(pRow.Cells["iDiscount"].Value), DecimalOf(pRow.Cells["iOutputTaxPercent"].Value));

		for(int i = 0; i < m_aCalculated.Length; i++)
		{
			pRow.Cells[m_aCalculated[i]].Value = aValues[i];
		}
	}

	/// <summary>
	/// F2: the current line goes back into the item line to be changed.
	/// </summary>
	public void EditItem()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				return;
			}

			DataGridViewRow pRow = m_pDataGrid.CurrentRow;

			m_iItem = pRow.Cells["iItem"].Value as ValueType;
			// The item is fetched again, and its title, cipher and unit come from the service
			// rather than from the row.
			InitializeItem();

			// If the item no longer exists, the line stays empty and the row is left unchanged.
			if(m_iItem == null)
			{
				return;
			}

			// This must come after InitializeItem, which clears m_iDocumentItem.
			m_iDocumentItem = pRow.Index;

			SetBox(m_pAmount, pRow.Cells["iAmount"].Value);
			SetBox(m_pOriginalValueNett, pRow.Cells["iOriginalValueNett"].Value);
			SetBox(m_pDiscount, pRow.Cells["iDiscount"].Value);

			// The row's percent is added to the list first, so a percent no longer offered by
			// GetTaxes can still be chosen.
			AddTaxPercent(DecimalOf(pRow.Cells["iOutputTaxPercent"].Value));
			m_pOutputTaxPercent.m_bEventsDisabled = true;
			m_pOutputTaxPercent.m_pValue = DecimalOf(pRow.Cells["iOutputTaxPercent"].Value);
			m_pOutputTaxPercent.m_bEventsDisabled = false;

			// The boxes were written with events muted, so the calculated values are refreshed
			// here explicitly.
			CalculateItem();

			m_pAmount.Focus();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// F4: the current line leaves the slip.
	/// </summary>
	public void DeleteItem()
	{
		try
		{
			if(m_pDataGrid.CurrentRow == null)
			{
				return;
			}

			// Removing a row shifts the indexes of the rows after it.
			m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);

			// Clearing the line also clears m_iDocumentItem, which after the removal could point
			// at a different row.
			m_iItem = null;
			InitializeItem();
			// The totals and the header lock follow the new row count.
			CalculateDocument();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Reads the slip m_iComputer/m_iSequence (GetDocuments) into the window: header, seller and
	/// lines, whose values are calculated again.
	/// </summary>
	public void InitializeDocument()
	{
		try
		{
			// Both ids name the slip; a reply without a Document element is treated as a missing
			// slip.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
			pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			CCommunicationDocument pResponse = Send(pRequest);

			XmlElement pDocument = (pResponse == null) ? null : pResponse["Packet"]["Document"];

			if(pDocument == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_DOCUMENTMISSING", "Dokument ne obstaja."), CDebug.Error);
				// Setting DialogResult during loading ends the modal dialog with Abort.
				DialogResult = DialogResult.Abort;
				return;
			}

			// Each level is set with events muted and the list below it is loaded explicitly, so
			// the lists are filled in company, office, storage order.
			m_pCompany.m_bEventsDisabled = true;
			m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
			m_pCompany.m_bEventsDisabled = false;
			InitializeOffices();

			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
			m_pOffice.m_bEventsDisabled = false;
			InitializeStorages();

			m_pStorage.m_bEventsDisabled = true;
			m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
			m_pStorage.m_bEventsDisabled = false;

			// The date is changed only when the attribute converts to a DateTime; otherwise the
			// current time set by OnLoad stays.
			if(CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) is DateTime)
			{
				m_pCreated.Value = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
			}

			m_pOrderNumber.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sOrderNumber"));
			m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
			m_iSourceComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSourceComputer")) as ValueType;
			m_iSourceSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSourceSequence")) as ValueType;

			// The seller id is read from the Document itself, or, when that is empty, from its
			// Partner child.
			m_iPartner = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iPartner")) as ValueType;

			if(m_iPartner == null && pDocument["Partner"] != null)
			{
				m_iPartner = CXml.XmlToObj(typeof(int), pDocument["Partner"].GetAttribute("iPartner")) as ValueType;
			}

			// The seller is fetched again, so the labels show the seller's current data.
			InitializePartner();

			// Only the Item children become rows. Every row's calculated cells are worked out
			// again from its four stored inputs.
			foreach(XmlNode pNode in pDocument.ChildNodes)
			{
				XmlElement pItem = pNode as XmlElement;

				if(pItem == null || pItem.Name != "Item")
				{
					continue;
				}

				DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];

				pRow.Cells["iItem"].Value = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
				pRow.Cells["sCipher"].Value = pItem.GetAttribute("sCipher");
				pRow.Cells["sTitle"].Value = pItem.GetAttribute("sTitle");
				pRow.Cells["sUnit"].Value = pItem.GetAttribute("sUnit");
				pRow.Cells["iAmount"].Value = DecimalAttribute(pItem, "iAmount");
				pRow.Cells["iOriginalValueNett"].Value = DecimalAttribute(pItem, "iOriginalValueNett");
				pRow.Cells["iDiscount"].Value = DecimalAttribute(pItem, "iDiscount");
				pRow.Cells["iOutputTaxPercent"].Value = DecimalAttribute(pItem, "iOutputTaxPercent");
				CalculateRow(pRow);
			}

			// The totals shown come from the recalculated rows, and the header is locked because
			// the slip has lines.
			CalculateDocument();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// F12: saves the slip as Document{iType=34, iStatus=3} with its seller (Partner) and Item lines
	/// (AddDocument for a new one, UpdateDocument for m_iComputer/m_iSequence), made from the document
	/// iSourceComputer/iSourceSequence (null: the window's m_iSourceComputer/m_iSourceSequence). False
	/// when a required entry is missing or the service refuses it.
	/// </summary>
	public bool UpdateDocument(ValueType iSourceComputer, ValueType iSourceSequence)
	{
		try
		{
			// Only when both are null does the window's own pair apply; a single given id is sent
			// as it is.
			if(iSourceComputer == null && iSourceSequence == null)
			{
				iSourceComputer = m_iSourceComputer;
				iSourceSequence = m_iSourceSequence;
			}

			// Each refused check shows a message and returns false, so OnKeyDown leaves the window
			// open.
			if(m_pCompany.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_COMPANYNOTSET", "Podjetje ni izbrano."), CDebug.Error);
				return false;
			}

			if(m_pOffice.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_OFFICENOTSET", "Poslovalnica ni izbrana."), CDebug.Error);
				return false;
			}

			if(m_pStorage.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_STORAGENOTSET", "Skladišče ni izbrano."), CDebug.Error);
				return false;
			}

			if(m_iPartner == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_PARTNERNOTSET", "Dobavitelj ni izbran."), CDebug.Error);
				return false;
			}

			if(m_pDataGrid.Rows.Count == 0)
			{
				CDebug.Show(CTranslator.Translate("WndAddFlatRateRedemption_ITEMSNOTSET", "Odkupni blok nima artiklov."), CDebug.Error);
				return false;
			}

			// The totals are refreshed so the three total attributes below match the grid.
			CalculateDocument();

			// A slip missing either id is added as new.
			bool bAdd = (m_iComputer == null || m_iSequence == null);

			CCommunicationDocument pRequest = new CCommunicationDocument();
			XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
			pRequest["Packet"].AppendChild(pDocument);

			// A new slip gets the requesting workstation's iComputer and its next iSequence.
			if(bAdd == false)
			{
				pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
				pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
			}

			pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_FLATRATEREDEMPTION));
			pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
			// A saved slip is always sent as not booked.
			pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
			pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
			pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
			pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
			pDocument.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
			pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
			pDocument.SetAttribute("sOrderNumber", CXml.ObjToXml(m_pOrderNumber.m_pValue));
			pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
			pDocument.SetAttribute("iSourceComputer", CXml.ObjToXml(iSourceComputer));
			pDocument.SetAttribute("iSourceSequence", CXml.ObjToXml(iSourceSequence));
			pDocument.SetAttribute("iTotalNett", CXml.ObjToXml(m_pDocumentTotalNett.m_pValue));
			pDocument.SetAttribute("iOutputTaxTotal", CXml.ObjToXml(m_pDocumentOutputTaxTotal.m_pValue));
			pDocument.SetAttribute("iTotal", CXml.ObjToXml(m_pDocumentTotal.m_pValue));

			// A copy of the seller's attributes is sent with the slip. It is left out when no
			// seller data was loaded.
			if(m_pXmlPartner != null)
			{
				XmlElement pPartner = pRequest.CreateElement("Partner");

				foreach(string sAttribute in new string[] { "iPartner", "sTitle", "sAddress", "sCity", "sId", "iFlatRateTaxPercent", "sFlatRateNumber" })
				{
					pPartner.SetAttribute(sAttribute, m_pXmlPartner.GetAttribute(sAttribute));
				}

				pDocument.AppendChild(pPartner);
			}

			int iDocumentItem = 0;

			foreach(DataGridViewRow pRow in m_pDataGrid.Rows)
			{
				XmlElement pItem = pRequest.CreateElement("Item");
				// Lines are numbered 1, 2, 3 in grid order, independent of row indexes or of any
				// earlier numbering.
				pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(++iDocumentItem));

				// Every column, hidden ones included, becomes an attribute named after the column,
				// and empty DBNull cells are sent as null.
				foreach(DataGridViewColumn pColumn in m_pDataGrid.Columns)
				{
					object pValue = pRow.Cells[pColumn.Name].Value;
					pItem.SetAttribute(pColumn.Name, CXml.ObjToXml((pValue is DBNull) ? null : pValue));
				}

				pDocument.AppendChild(pItem);
			}

			CCommunicationDocument pResponse = Send(pRequest);

			// Send has reported a refused write already; the window stays open.
			if(pResponse == null || pResponse["Packet"]["Document"] == null)
			{
				return false;
			}

			// The ids come from the reply, so the window now names the saved slip.
			m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
			m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;

			return true;
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return false;
	}

	/// <summary>
	/// Runs after OnLoad: a slip being changed is read into the window; a new one starts without a
	/// seller and with zero totals.
	/// </summary>
	public void OnLoadDocument(object sender, EventArgs e)
	{
		try
		{
			// Both ids must be set. With only one, the window starts as a new slip.
			if(m_iComputer != null && m_iSequence != null)
			{
				InitializeDocument();
			}
			else
			{
				// For a new slip m_iPartner was cleared by OnLoad, so this empties the seller
				// labels, and CalculateDocument shows totals of 0.
				InitializePartner();
				CalculateDocument();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Return searches, F2/F3/F4 change, finish and delete a line, F12 saves the slip.
	/// </summary>
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			switch(e.KeyCode)
			{
				// Return in a search box opens its selector.
				case Keys.Return:
					// Return anywhere other than the two search boxes is left unhandled.
					if(this.ActiveControl == m_pItemSearch)
					{
						SelectItem();
						e.Handled = true;
					}
					else if(this.ActiveControl == m_pPartnerSearch)
					{
						SelectPartner();
						e.Handled = true;
					}
					break;
				case Keys.F2:
					// F2, F3 and F4 are handled here whatever control has focus.
					EditItem();
					e.Handled = true;
					break;
				case Keys.F3:
					FinishItem();
					e.Handled = true;
					break;
				case Keys.F4:
					DeleteItem();
					e.Handled = true;
					break;
				case Keys.F12:
					// The window stays open when the slip can't be saved.
					if(UpdateDocument())
					{
						// Setting DialogResult ends the modal dialog with OK.
						DialogResult = DialogResult.OK;
					}
					e.Handled = true;
					break;
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// A changed company or office refills the lists below it; a changed amount, price, discount or
	/// compensation percent recalculates the item line.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
			if(sender == m_pCompany)
			{
				// A company change reloads the offices and then the storages explicitly, because
				// any automatic choice inside InitializeOffices is muted.
				InitializeOffices();
				InitializeStorages();
			}

			if(sender == m_pOffice)
			{
				InitializeStorages();
			}

			if(sender == m_pStorage)
			{
				// A storage change only refreshes which controls are enabled.
				InitializeScreen();
			}

			// A changed text no longer names the chosen item or seller.
			if(sender == m_pItemSearch && m_iItem != null)
			{
				m_iItem = null;
				InitializeItem();
			}

			if(sender == m_pPartnerSearch && m_iPartner != null)
			{
				// The seller's labels and data are cleared here directly, without a new request.
				m_iPartner = null;
				m_pXmlPartner = null;
				m_pLayout["pPartner[Id]"].Label.Text = "";
				m_pLayout["pPartner[Address]"].Label.Text = "";
				m_pLayout["pPartner[FlatRateNumber]"].Label.Text = "";
				InitializeScreen();
			}

			// Nothing is calculated while no item is chosen, because InitializeItem keeps those
			// inputs empty and disabled.
			if(m_iItem != null && (sender == m_pAmount || sender == m_pOriginalValueNett || sender == m_pDiscount || sender == m_pOutputTaxPercent))
			{
				CalculateItem();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnLoad(object sender, EventArgs e)
	{
		try
		{
			// ---- Comparer
			m_pComparer = null;

			// ---- Data
			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_pStorage.m_pValue = null;

			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			// ---- Invoice Item
			m_iPartner = null;
			m_iItem = null;

			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = null;
			m_pItemSearch.m_bEventsDisabled = false;

			// ---- Price invoice
			m_pDataGrid.Rows.Clear();

			m_pOrderNumber.m_pValue = null;
			// A new document defaults to the current date and time.
			m_pCreated.Value = DateTime.Now;

			m_pNotice.m_pValue = null;



			// ----
			InitializeCompanies();

			// Offices and storages follow the companies explicitly, because an automatic company
			// choice does not load them. InitializeTaxes clears the percent list, so running it
			// after InitializeItem would remove the seller's percent.
			InitializeOffices();
			InitializeStorages();

			// Taxes are loaded before InitializeItem runs.
			InitializeTaxes();
			
			// ---- Item
			InitializeItem();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Forwards to the CWindow OnSubmit, with errors reported like the rest of the window.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			base.OnSubmit(sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnResize(object sender, EventArgs e)
	{
		try
		{
			// The maximized flag is always stored. Width and height are stored only when the
			// window is not maximized, so the restored size is not overwritten by the maximized
			// size.
			bool bMaximized = (this.WindowState == FormWindowState.Maximized);

			COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

			if(bMaximized == false)
			{
				COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
				COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
			}

			// Options are written out on every resize event.
			COptions.SaveOptions();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// Both branches hand over to the base Dispose with the same flag.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing == true)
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
		{
			base.Dispose(false);
		}
	}
}
