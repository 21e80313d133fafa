/*
 * Implements a window for entering a goods receipt. It has a header with company, office, storage,
 * supplier and document fields, an item line where one item's amount and prices are edited, and a
 * read-only grid of the receipt's items with document totals below it. A value typed into the item
 * line goes through OnValueChanged to CalculateItem, which calls the static input and output
 * calculators. F3 copies the line into a grid row, and CalculateRow repeats the same calculation
 * from that row's cells. Header choices cascade: a company reloads the offices, an office reloads
 * the storages, and InitializeScreen then enables fields and sums the grid. OnLoad resets the
 * single shared window, OnLoadDocument reads an existing receipt into it, and F12 sends the
 * receipt as an XML packet through UpdateDocument.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

internal partial class CWndAddAcceptance : CWindow {
  /// <summary>
  /// The single window, assigned by the constructor itself and read by Instance. While it is
  /// non-null, any further constructor call returns before building anything.
  /// </summary>
  public static CWndAddAcceptance m_pInstance;

  /// <summary>
  /// Key of the receipt being changed; both parts are null for a new receipt. OnLoadDocument reads
  /// the receipt only when both are set. UpdateDocument sends UpdateDocument rather than
  /// AddDocument when m_iSequence is set, and afterwards stores the key the service returns.
  /// </summary>
  public ValueType m_iComputer;
  public ValueType m_iSequence;

  /// <summary>
  /// Key of the document the receipt is made from. While both parts are set, OnLoad hides the item
  /// line behind the load button. UpdateDocument sends this pair unless it is given a pair of its
  /// own.
  /// </summary>
  public ValueType m_iSourceComputer;
  public ValueType m_iSourceSequence;

  /// <summary>
  /// Panel built from the table markup in the constructor. Its indexer returns the cell with the
  /// given id, and that cell holds the controls, the labels and the visibility flag used throughout
  /// the class.
  /// </summary>
  public CPanel m_pLayout;
  public ContextMenuStrip m_pMenu;
  public Hashtable m_pMenuElements;

  /// <summary>
  /// The whole reply of the last GetStorages request, kept by InitializeStorages. It is null while
  /// no office is chosen or when the request returned nothing.
  /// </summary>
  public CCommunicationDocument m_pRStorages;
  /// <summary>
  /// Company elements from the last GetCompanies reply, keyed by their converted iCompany value.
  /// InitializeCompanies rebuilds it on every call.
  /// </summary>
  public Hashtable m_pCompanies;

  /// <summary>
  /// Index of the grid row taken into the item line with F2, or null for a new line. FinishItem
  /// overwrites that row instead of adding one. It is the row's position in the grid, not the value
  /// of the iDocumentItem column.
  /// </summary>
  public ValueType m_iDocumentItem;
  /// <summary>
  /// Item id of the item line. While it is null, InitializeScreen disables the amount and price
  /// fields and OnValueChanged skips the line calculation.
  /// </summary>
  public ValueType m_iItem;

  /// <summary>
  /// Supplier id. UpdateDocument refuses to save without it, and InitializePartner looks it up.
  /// </summary>
  public ValueType m_iPartner;
  /// <summary>
  /// The Partner element returned by the service for m_iPartner. UpdateDocument copies its
  /// attributes into the Partner child of the saved document.
  /// </summary>
  public XmlElement m_pXmlPartner;

  /// <summary>
  /// Supplier search text. Any change to it clears m_iPartner in OnValueChanged, and Return in this
  /// box opens the supplier selector.
  /// </summary>
  public CTextBox m_pPartnerSearch;

  public CComboBox m_pCompany;
  public CComboBox m_pOffice;
  public CComboBox m_pStorage;
  public CTextBox m_pSourceDocument;
  public CTextBox m_pOrderNumber;
  public CTextBox m_pReceiptNumber;
  public CCheckBox m_pAuthorizedRecipient;
  public CDateTimePicker m_pCreated;

  public CTextBox m_pSuperDiscount;
  /// <summary>
  /// Decimal copies of the super discount, expenses and document input total boxes, with zero
  /// standing in for an empty box. CalculateRow and CalculateItem read these copies, not the boxes,
  /// so the copies must be refreshed before rows are recalculated, as OnValueChanged does.
  /// </summary>
  public decimal m_iSuperDiscount;
  
  public CTextBox m_pDocumentExpenses;
  public decimal m_iDocumentExpenses;
  
  public CTextBox m_pDocumentInputTotalNett;
  public decimal m_iDocumentInputTotalNett;
  


  //items

  public CButton m_pImport;
  public CComboBox m_pImportType;

  public CTextBox m_pItemSearch;

  /// <summary>
  /// The boxes of the item line. Only amount, original price, discount, net input total, margin,
  /// net sale price, output tax and gross sale price are editable. The other boxes only display
  /// what CalculateItem writes into them.
  /// </summary>
  public CTextBox m_pAmount;

  public CComboBox m_pInputTaxPercent;
  public CTextBox m_pInputTaxValue;
  public CTextBox m_pInputTaxTotal;

  public CTextBox m_pInputOriginalValueNett;
  public CTextBox m_pInputOriginalTotalNett;
  public CTextBox m_pInputDiscount;
  public CTextBox m_pInputDiscountValue;
  public CTextBox m_pInputDiscountTotal;
  public CTextBox m_pInputValueNett;
  public CTextBox m_pInputTotalNett;

  public CTextBox m_pMargin;
  public CTextBox m_pMarginValue;
  public CTextBox m_pMarginTotal;
  public CTextBox m_pValueNett;
  public CTextBox m_pTotalNett;
  public CTextBox m_pValue;
  public CTextBox m_pTotal;

  public CTextBox m_pOutputTaxPercent;
  public CTextBox m_pOutputTaxValue;
  public CTextBox m_pOutputTaxTotal;
  
  /// <summary>
  /// The rows of the receipt. Column names equal the attribute names of the Item elements that are
  /// read and saved, and the hidden columns carry ids and totals for the summaries and for saving.
  /// </summary>
  public CDataGridView m_pDataGrid;
  public CButton m_pLoadItems;



  public CDataGridViewComparer m_pComparer;
	public Hashtable m_pOffices;
	public CTextBox m_pNotice;
  
  /// <summary>
  /// Set to true here. While it is true, CalculateItem works forwards from an existing net sale
  /// price when neither the gross price nor the margin was the field edited last.
  /// </summary>
  public bool m_bWholeSale = true;

  /// <summary>
  /// Records which sale field was edited last. OnValueChanged sets exactly one of the first three
  /// when the margin, net price or gross price changes. CalculateItem then calculates from that
  /// field and leaves its box as typed.
  /// </summary>
  public bool m_bMarginChanged;
  public bool m_bValueChanged;
  public bool m_bValueNettChanged;
  public bool m_bInputDiscountChanged;
  /// <summary>
  /// True only while the current change came from the net input total box, so CalculateItem derives
  /// the original price from that total.
  /// </summary>
  public bool m_bInputTotalNettChanged;

  public CTextBox m_pDocumentExpensesSummary;
  public CTextBox m_pDocumentInputOriginalTotalNettSummary;
  public CTextBox m_pDocumentInputTotalNettSummary;
  public CTextBox m_pDocumentInputTotalNettWithoutExpensesSummary;
  public CTextBox m_pDocumentInputTaxTotalSummary;
  public CTextBox m_pDocumentMarginTotalSummary;
  public CTextBox m_pDocumentTotalSummary;

  public CButton m_pSubmit;

	/// <summary>
	/// Each field is a boxed decimal, or null when its inputs were missing.
	/// </summary>
	public class TAcceptanceInputValues {
		public ValueType m_iInputOriginalTotalNett;
		public ValueType m_iInputTotalNett;
		public ValueType m_iInputTaxValue;
		public ValueType m_iInputTaxTotal;
		/// <summary>
		/// Holds the corrected per-unit net price, that is, after both discounts and with this
		/// line's share of expenses added.
		/// </summary>
		public ValueType m_iInputValueNett;
		public ValueType m_iInputDiscountValue;
		public ValueType m_iInputDiscountTotal;
		public ValueType m_iInputOriginalValue;
		public ValueType m_iInputOriginalTotal;
		public ValueType m_iInputValue;
		public ValueType m_iInputTotal;
		/// <summary>
		/// This line's share of the document expenses in two decimals. It is null when no
		/// distribution took place.
		/// </summary>
		public ValueType m_iExpensesTotal;
	}

  /// <summary>
  /// Results of both output calculators. Each field is a boxed decimal or null, and every field is
  /// null after an error.
  /// </summary>
  public class TAcceptanceOutputValues {
    public ValueType m_iMargin;
    public ValueType m_iMarginValue;
    public ValueType m_iMarginTotal;
    public ValueType m_iValueNett;
    public ValueType m_iValue;
    public ValueType m_iTotalNett;
    public ValueType m_iOutputTaxValue;
    public ValueType m_iOutputTaxTotal;
    public ValueType m_iTotal;
  }

  public class TDocument {
    public ValueType m_iComputer;
    public ValueType m_iSequence;
  }

  public class THeader {
    public ValueType m_iOffice;
    public ValueType m_iPartner;

    public string m_sSourceDocument;

    public ValueType m_iSourceComputer;
    public ValueType m_iSourceSequence;

    public ValueType m_pCreated;
    
    public ValueType m_iStorage;
  }

  public class TItem {
    public ValueType m_iItem;
    public string m_sCipher;
    public ValueType m_iAmount;
		
		public ValueType m_iInputOriginalValueNett;
    public ValueType m_iInputOriginalValue;
    public ValueType m_iInputOriginalTotalNett;
    public ValueType m_iInputOriginalTotal;
    public ValueType m_iInputTaxPercent;
    public ValueType m_iInputTaxTotal;
    public ValueType m_iInputDiscount;
    public ValueType m_iInputDiscountTotal;
    public ValueType m_iInputValueNett;
    public ValueType m_iInputValue;
    public ValueType m_iInputTotalNett;
    public ValueType m_iInputTotal;
  }

  /// <summary>
  /// Builds the window once: saved size, layout table, shortcut bar, header controls, import
  /// controls, item-line controls, summary boxes and grid columns. No data is loaded here; the Load
  /// handlers fill the window each time it is shown.
  /// </summary>
  public CWndAddAcceptance() : base() {
    string sErrorText;
    // bOK decides in the finally block whether the half-built window is disposed.
    bool bOK = false;

    try {
      // With bOK set to true, the finally block skips disposal. The window is left empty, and
      // m_pInstance keeps pointing at the first window.
      if (m_pInstance != null) { bOK = true; return; }
      m_pInstance = this;

      // Default size, replaced below when the options store a width and a height.
      Size = new System.Drawing.Size(1000, 700);
      Text = CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF1D9B", "Prevzem");

      // The size and state of the last use (OnResize stores them).
      XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddAcceptance"];
      // Both width and height must be stored; if only one of them is stored, the 1000 by 700
      // default stays.
      if (pOptions != null && pOptions.GetAttribute("iWidth") != "" && pOptions.GetAttribute("iHeight") != "") {
        Size = new System.Drawing.Size((int) CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int) CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
      }
      if (pOptions != null && pOptions.GetAttribute("bMaximized") != "" && (bool) CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized"))) {
        WindowState = FormWindowState.Maximized;
      }

      // Load handlers run in the order they were added. OnLoad therefore clears the window before
      // OnLoadDocument reads a saved receipt into it, and the clearing cannot wipe the loaded
      // values.
      Load += new EventHandler(OnLoad);
      Load += new EventHandler(OnLoadDocument);
      KeyDown += new KeyEventHandler(OnKeyDown);
      Resize += new EventHandler(OnResize);

      // The receipt key starts empty, which the rest of the class treats as a new receipt.
      m_iComputer = null;
      m_iSequence = null;

      // Opening cell tags shared by the markup rows. sLabel is for the bold 110-pixel header
      // labels and sSmall for the 95-pixel item-line and summary labels; each use closes its cell
      // with its own tag.
      string sLabel = "<td width=\"110px\" style=\"font-weight: bold; padding-right: 5px;\">";
      string sSmall = "<td width=\"95px\" style=\"padding-left: 5px; padding-right: 5px;\">";

      m_pLayout = new CPanel();
      // The ids are the keys passed to the m_pLayout indexer below and in InitializePartner/OnLoad
      // (pPartner[Id], pPartner[Address], pItemContainer, pLoadItemsContainer).
      m_pLayout.Initialize(
        "<table>" +
          "<tr height=\"*\">" +
            "<td width=\"*\" style=\"padding: 2px\">" +
              "<table cellpadding=\"2px\" cellspacing=\"2px\">" +
                "<tr height=\"160px\">" +
                  "<td width=\"45%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                    "<table>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "COMPANY", "Podjetje")) + "</td>" + "<td width=\"*\" id=\"pCompany\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "OFFICE", "Poslovalnica")) + "</td>" + "<td width=\"*\" id=\"pOffice\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "STORAGE", "Skladišče")) + "</td>" + "<td width=\"*\" id=\"pStorage\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "DATE", "Datum")) + "</td>" + "<td width=\"*\" id=\"pCreated\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D07F", "Super rabat %")) + "</td>" + "<td width=\"*\" id=\"pSuperDiscount\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D080", "Odvisni stroški")) + "</td>" + "<td width=\"*\" id=\"pDocumentExpenses\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D081", "Nab. vred. dok.")) + "</td>" + "<td width=\"*\" id=\"pDocumentInputTotalNett\"></td>" + "</tr>" +
                    "</table>" +
                  "</td>" +
                  "<td width=\"55%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                    "<table>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "SUPPLIER", "Dobavitelj")) + "</td>" + "<td width=\"*\" id=\"pPartner[Search]\"></td>" + "</tr>" +
                      "<tr height=\"20px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D1CC", "D.Š.:")) + "</td>" + "<td width=\"*\" id=\"pPartner[Id]\"></td>" + "</tr>" +
                      "<tr height=\"20px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D1CF", "Naslov:")) + "</td>" + "<td width=\"*\" id=\"pPartner[Address]\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2344", "Dobavnica")) + "</td>" + "<td width=\"*\" id=\"pSourceDocument\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "53A875FA", "Št. računa")) + "</td>" + "<td width=\"*\" id=\"pReceiptNumber\"></td>" + "</tr>" +
                      "<tr height=\"22px\" id=\"pOrderNumberContainer\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "53A87668", "Št. naročila")) + "</td>" + "<td width=\"*\" id=\"pOrderNumber\"></td>" + "</tr>" +
                      "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D082", "Pooblaščeni prejemnik")) + "</td>" + "<td width=\"*\" id=\"pAuthorizedRecipient\"></td>" + "</tr>" +
                      "<tr height=\"*\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BD0D087", "Opombe")) + "</td>" + "<td width=\"*\" id=\"pNotice\"></td>" + "</tr>" +
                    "</table>" +
                  "</td>" +
                "</tr>" +
                "<tr height=\"26px\">" +
                  "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                    "<table>" +
                      "<tr height=\"24px\">" +
                        sLabel + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "IMPORT", "Uvoz")) + "</td>" +
                        "<td width=\"160px\" id=\"pImportType\"></td>" +
                        "<td width=\"90px\" style=\"padding-left: 5px;\" id=\"pImport\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                    "</table>" +
                  "</td>" +
                "</tr>" +
                "<tr height=\"112px\" id=\"pItemContainer\">" +
                  "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                    "<table cellspacing=\"1px\">" +
                      "<tr height=\"22px\">" +
                        sSmall + "<b>" + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "ITEM", "Artikel")) + "</b></td>" + "<td width=\"220px\" id=\"pItem[Search]\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "CIPHER", "Šifra")) + "</td>" + "<td width=\"100px\" id=\"pItem[Cipher]\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "UNIT", "Enota")) + "</td>" + "<td width=\"60px\" id=\"pItem[Unit]\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNT", "Količina")) + "</td>" + "<td width=\"90px\" id=\"pAmount\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                      "<tr height=\"22px\">" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A1", "Nab. cena")) + "</td>" + "<td width=\"90px\" id=\"pInputOriginalValueNett\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A2", "Rabat %")) + "</td>" + "<td width=\"90px\" id=\"pInputDiscount\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A4", "Rabat")) + "</td>" + "<td width=\"90px\" id=\"pInputDiscountValue\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A5", "Neto nab. cena")) + "</td>" + "<td width=\"90px\" id=\"pInputValueNett\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A7", "Vstopni DDV")) + "</td>" + "<td width=\"90px\" id=\"pInputTaxPercent\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A8", "DDV")) + "</td>" + "<td width=\"90px\" id=\"pInputTaxValue\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                      "<tr height=\"22px\">" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AA", "Nab. vred.")) + "</td>" + "<td width=\"90px\" id=\"pInputOriginalTotalNett\"></td>" +
                        sSmall + "</td>" + "<td width=\"90px\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AB", "Rabat skupaj")) + "</td>" + "<td width=\"90px\" id=\"pInputDiscountTotal\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AC", "Neto nab. vred.")) + "</td>" + "<td width=\"90px\" id=\"pInputTotalNett\"></td>" +
                        sSmall + "</td>" + "<td width=\"90px\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AD", "DDV skupaj")) + "</td>" + "<td width=\"90px\" id=\"pInputTaxTotal\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                      "<tr height=\"22px\">" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AE", "Marža %")) + "</td>" + "<td width=\"90px\" id=\"pMargin\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AF", "Marža")) + "</td>" + "<td width=\"90px\" id=\"pMarginValue\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B0", "Prod. cena")) + "</td>" + "<td width=\"90px\" id=\"pValueNett\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B1", "Izstop. DDV")) + "</td>" + "<td width=\"90px\" id=\"pOutputTaxPercent\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A3", "MP cena")) + "</td>" + "<td width=\"90px\" id=\"pValue\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B2", "DDV")) + "</td>" + "<td width=\"90px\" id=\"pOutputTaxValue\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                      "<tr height=\"22px\">" +
                        sSmall + "</td>" + "<td width=\"90px\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B3", "Marža skupaj")) + "</td>" + "<td width=\"90px\" id=\"pMarginTotal\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B4", "Prod. vred.")) + "</td>" + "<td width=\"90px\" id=\"pTotalNett\"></td>" +
                        sSmall + "</td>" + "<td width=\"90px\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A9", "MP vred.")) + "</td>" + "<td width=\"90px\" id=\"pTotal\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B5", "DDV skupaj")) + "</td>" + "<td width=\"90px\" id=\"pOutputTaxTotal\"></td>" +
                        "<td width=\"*\"></td>" +
                      "</tr>" +
                    "</table>" +
                  "</td>" +
                "</tr>" +
                "<tr height=\"30px\" id=\"pLoadItemsContainer\">" +
                  "<td width=\"*\" style=\"border: 1px solid #808080\" bgcolor=\"#c4e2d4\">" +
                    "<table>" +
                      "<tr height=\"26px\">" + "<td width=\"200px\" id=\"pLoadItems\"></td>" + "<td width=\"*\"></td>" + "</tr>" +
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
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B6", "Nab. vred.")) + "</td>" + "<td width=\"85px\" id=\"pDocumentInputOriginalTotalNettSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B7", "Stroški")) + "</td>" + "<td width=\"85px\" id=\"pDocumentExpensesSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B8", "Brez stroškov")) + "</td>" + "<td width=\"85px\" id=\"pDocumentInputTotalNettWithoutExpensesSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B9", "Neto nab. vred.")) + "</td>" + "<td width=\"85px\" id=\"pDocumentInputTotalNettSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26BA", "Vstopni DDV")) + "</td>" + "<td width=\"85px\" id=\"pDocumentInputTaxTotalSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26BB", "Marža")) + "</td>" + "<td width=\"85px\" id=\"pDocumentMarginTotalSummary\"></td>" +
                        sSmall + CXml.Escape(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26BC", "MP vred.")) + "</td>" + "<td width=\"85px\" id=\"pDocumentTotalSummary\"></td>" +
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
        "</table>");
      // The layout must be on the form before its cells are given controls through the indexer
      // below.
      Controls.Add(m_pLayout);

      // Shortcuts: the item keys on the left, the confirmation on the right.
      {
        // A nested two-cell panel inside the pShortcuts cell: a filling left cell and a 200-pixel
        // right cell.
        CPanel pShortcuts = new CPanel();
        pShortcuts.Initialize(
          "<table bgcolor=\"#808080\">" +
            "<tr height=\"*\">" +
              "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
              "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
            "</tr>" +
          "</table>");
        m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

        FlowLayoutPanel pLeft = new FlowLayoutPanel();
        pLeft.Dock = DockStyle.Fill;
        pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);

        FlowLayoutPanel pRight = new FlowLayoutPanel();
        pRight.Dock = DockStyle.Fill;
        // Flowing right to left keeps the submit button at the right edge of the bar.
        pRight.FlowDirection = FlowDirection.RightToLeft;
        pShortcuts["pShortcutsRight"].Controls.Add(pRight);

        // The same keys are also handled by OnKeyDown on the window, where they call EditItem,
        // FinishItem and DeleteItem.
        AddShortcutButton(pLeft, Keys.F2, CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2134", "popravi art."));
        AddShortcutButton(pLeft, Keys.F3, CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2136", "zaključi art."));
        AddShortcutButton(pLeft, Keys.F4, CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2138", "briši art."));
        m_pSubmit = AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddAcceptance" + "_" + "SUBMITLOWER", "potrdi"));
        m_pSubmit.m_bSelectable = true;
      }

      // Header.
      m_pCompany = new CComboBox();
      m_pLayout["pCompany"].Controls.Add(m_pCompany);
      m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

      m_pOffice = new CComboBox();
      m_pLayout["pOffice"].Controls.Add(m_pOffice);
      m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

      m_pStorage = new CComboBox();
      m_pLayout["pStorage"].Controls.Add(m_pStorage);
      m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

      m_pCreated = new CDateTimePicker();
      // A new receipt is dated now; OnLoad sets the date again on every showing.
      m_pCreated.Value = DateTime.Now;
      m_pLayout["pCreated"].Controls.Add(m_pCreated);

      // A change in any of the three header numbers recalculates every grid row and the item line
      // through OnValueChanged.
      m_pSuperDiscount = new CTextBox(typeof(decimal));
      m_pSuperDiscount.m_sFormat = "N2";
      m_pLayout["pSuperDiscount"].Controls.Add(m_pSuperDiscount);
      m_pSuperDiscount.ValueChanged += new EventHandler(OnValueChanged);

      m_pDocumentExpenses = new CTextBox(typeof(decimal));
      m_pDocumentExpenses.m_sFormat = "N2";
      m_pLayout["pDocumentExpenses"].Controls.Add(m_pDocumentExpenses);
      m_pDocumentExpenses.ValueChanged += new EventHandler(OnValueChanged);

      m_pDocumentInputTotalNett = new CTextBox(typeof(decimal));
      m_pDocumentInputTotalNett.m_sFormat = "N2";
      m_pLayout["pDocumentInputTotalNett"].Controls.Add(m_pDocumentInputTotalNett);
      m_pDocumentInputTotalNett.ValueChanged += new EventHandler(OnValueChanged);

      // Text is selected in full on entry, so typing replaces the earlier search text.
      m_pPartnerSearch = new CTextBox(typeof(string));
      m_pPartnerSearch.m_bSelectAll = true;
      m_pLayout["pPartner[Search]"].Controls.Add(m_pPartnerSearch);
      m_pPartnerSearch.ValueChanged += new EventHandler(OnValueChanged);

      // Plain text fields that UpdateDocument saves as attributes and InitializeDocument fills
      // back. They have no change handler and start no recalculation.
      m_pSourceDocument = new CTextBox(typeof(string));
      m_pLayout["pSourceDocument"].Controls.Add(m_pSourceDocument);

      m_pReceiptNumber = new CTextBox(typeof(string));
      m_pLayout["pReceiptNumber"].Controls.Add(m_pReceiptNumber);

      m_pOrderNumber = new CTextBox(typeof(string));
      m_pLayout["pOrderNumber"].Controls.Add(m_pOrderNumber);

      // An unset checkbox value is saved as false by UpdateDocument.
      m_pAuthorizedRecipient = new CCheckBox();
      m_pLayout["pAuthorizedRecipient"].Controls.Add(m_pAuthorizedRecipient);

      m_pNotice = new CTextBox(typeof(string));
      m_pNotice.Multiline = true;
      m_pLayout["pNotice"].Controls.Add(m_pNotice);

      // Import.
      m_pImportType = new CComboBox();
      m_pLayout["pImportType"].Controls.Add(m_pImportType);

      // Both buttons raise Submit into OnSubmit, which tells them apart by sender.
      m_pImport = new CButton();
      m_pImport.Text = CTranslator.Translate("WndAddAcceptance" + "_" + "IMPORTLOWER", "uvozi");
      m_pImport.Submit += new EventHandler(OnSubmit);
      m_pLayout["pImport"].Controls.Add(m_pImport);

      m_pLoadItems = new CButton();
      m_pLoadItems.Text = CTranslator.Translate("WndAddAcceptance" + "_" + "LOADITEMS", "naloži artikle iz dokumenta");
      m_pLoadItems.Submit += new EventHandler(OnSubmit);
      m_pLayout["pLoadItems"].Controls.Add(m_pLoadItems);

      // Item line.
      m_pItemSearch = new CTextBox(typeof(string));
      m_pItemSearch.m_bSelectAll = true;
      m_pLayout["pItem[Search]"].Controls.Add(m_pItemSearch);
      m_pItemSearch.ValueChanged += new EventHandler(OnValueChanged);

      // The third argument makes a box editable and connects it to OnValueChanged. Amounts and
      // per-unit net prices get four decimals; percents, gross prices, taxes and totals get two.
      m_pAmount = NewItemBox("pAmount", "N4", true);
      m_pInputOriginalValueNett = NewItemBox("pInputOriginalValueNett", "N4", true);
      m_pInputDiscount = NewItemBox("pInputDiscount", "N2", true);
      m_pInputDiscountValue = NewItemBox("pInputDiscountValue", "N4", false);
      m_pInputValueNett = NewItemBox("pInputValueNett", "N4", false);
      m_pInputTaxValue = NewItemBox("pInputTaxValue", "N2", false);
      m_pInputOriginalTotalNett = NewItemBox("pInputOriginalTotalNett", "N2", false);
      m_pInputDiscountTotal = NewItemBox("pInputDiscountTotal", "N2", false);
      m_pInputTotalNett = NewItemBox("pInputTotalNett", "N2", true);
      m_pInputTaxTotal = NewItemBox("pInputTaxTotal", "N2", false);
      m_pMargin = NewItemBox("pMargin", "N2", true);
      m_pMarginValue = NewItemBox("pMarginValue", "N4", false);
      m_pMarginTotal = NewItemBox("pMarginTotal", "N2", false);
      m_pValueNett = NewItemBox("pValueNett", "N4", true);
      m_pTotalNett = NewItemBox("pTotalNett", "N2", false);
      m_pOutputTaxPercent = NewItemBox("pOutputTaxPercent", "N2", true);
      m_pValue = NewItemBox("pValue", "N2", true);
      m_pOutputTaxValue = NewItemBox("pOutputTaxValue", "N2", false);
      m_pTotal = NewItemBox("pTotal", "N2", false);
      m_pOutputTaxTotal = NewItemBox("pOutputTaxTotal", "N2", false);

      // The input tax is chosen from the rates InitializeInputTaxes loads, not typed, so only
      // listed percents can be used.
      m_pInputTaxPercent = new CComboBox();
      m_pLayout["pInputTaxPercent"].Controls.Add(m_pInputTaxPercent);
      m_pInputTaxPercent.ValueChanged += new EventHandler(OnValueChanged);

      // Edited fields are noticed when they gain focus (OnGotFocus clears their flag).
      m_pMargin.GotFocus += new EventHandler(OnGotFocus);
      m_pValue.GotFocus += new EventHandler(OnGotFocus);
      m_pValueNett.GotFocus += new EventHandler(OnGotFocus);
      m_pInputDiscount.GotFocus += new EventHandler(OnGotFocus);
      m_pInputTotalNett.GotFocus += new EventHandler(OnGotFocus);

      // Summaries.
      m_pDocumentInputOriginalTotalNettSummary = NewItemBox("pDocumentInputOriginalTotalNettSummary", "N2", false);
      m_pDocumentExpensesSummary = NewItemBox("pDocumentExpensesSummary", "N2", false);
      m_pDocumentInputTotalNettWithoutExpensesSummary = NewItemBox("pDocumentInputTotalNettWithoutExpensesSummary", "N2", false);
      m_pDocumentInputTotalNettSummary = NewItemBox("pDocumentInputTotalNettSummary", "N2", false);
      m_pDocumentInputTaxTotalSummary = NewItemBox("pDocumentInputTaxTotalSummary", "N2", false);
      m_pDocumentMarginTotalSummary = NewItemBox("pDocumentMarginTotalSummary", "N2", false);
      m_pDocumentTotalSummary = NewItemBox("pDocumentTotalSummary", "N2", false);

      // Items of the receipt.
      m_pDataGrid = new CDataGridView();
      m_pDataGrid.Dock = DockStyle.Fill;
      m_pDataGrid.AllowUserToAddRows = false;
      m_pDataGrid.AllowUserToDeleteRows = false;
      m_pDataGrid.AllowUserToResizeRows = false;
      m_pDataGrid.ReadOnly = true;
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      // UpdateDocument writes every column except iDocumentItem into each saved Item element.
      // AddItemRow reads the entered columns back, and the hidden columns carry ids and totals.
      AddItemColumn("iDocumentItem", "iDocumentItem", typeof(int), null, false);
      AddItemColumn("iItem", "iItem", typeof(int), null, false);
      AddItemColumn("sCipher", CTranslator.Translate("WndAddAcceptance" + "_" + "CIPHER", "Šifra"), typeof(string), null, true);
      AddItemColumn("sTitle", CTranslator.Translate("WndAddAcceptance" + "_" + "ITEM", "Artikel"), typeof(string), null, true);
      AddItemColumn("sUnit", CTranslator.Translate("WndAddAcceptance" + "_" + "UNIT", "Enota"), typeof(string), null, true);
      AddItemColumn("iAmount", CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNT", "Količina"), typeof(decimal), "N4", true);
      AddItemColumn("iInputOriginalValueNett", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A1", "Nab. cena"), typeof(decimal), "N4", true);
      AddItemColumn("iInputDiscount", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A2", "Rabat %"), typeof(decimal), "N2", true);
      AddItemColumn("iInputValueNett", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A5", "Neto nab. cena"), typeof(decimal), "N4", true);
      AddItemColumn("iInputOriginalTotalNett", "iInputOriginalTotalNett", typeof(decimal), "N2", false);
      AddItemColumn("iInputTotalNett", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AC", "Neto nab. vred."), typeof(decimal), "N2", true);
      AddItemColumn("iInputTaxPercent", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A7", "Vstopni DDV"), typeof(decimal), "N2", true);
      AddItemColumn("iInputTaxTotal", "iInputTaxTotal", typeof(decimal), "N2", false);
      AddItemColumn("iExpensesTotal", "iExpensesTotal", typeof(decimal), "N2", false);
      AddItemColumn("iMargin", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26AE", "Marža %"), typeof(decimal), "N2", true);
      AddItemColumn("iMarginTotal", "iMarginTotal", typeof(decimal), "N2", false);
      AddItemColumn("iValueNett", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B0", "Prod. cena"), typeof(decimal), "N4", true);
      AddItemColumn("iTotalNett", "iTotalNett", typeof(decimal), "N2", false);
      AddItemColumn("iOutputTaxPercent", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26B1", "Izstop. DDV"), typeof(decimal), "N2", true);
      AddItemColumn("iOutputTaxTotal", "iOutputTaxTotal", typeof(decimal), "N2", false);
      AddItemColumn("iValue", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A3", "MP cena"), typeof(decimal), "N2", true);
      AddItemColumn("iTotal", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A9", "MP vred."), typeof(decimal), "N2", true);

      // Reached only when every step above succeeded.
      bOK = true;
    } catch (Exception pException) {
      // After reporting, bOK is set as well, so a window that failed partway through is kept
      // rather than disposed.
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
      bOK = true;
    } finally {
      // bOK stays false only when the reporting in the catch throws too, and only then is the
      // half-built window disposed.
      if (!bOK) {
        base.Dispose(true);
      }
    }
  }

  /// <summary>
  /// A number box of the item line (or of the summary) in the layout cell sCell. Editable boxes
  /// recalculate the line when their value changes; the others only show calculated values.
  /// </summary>
  private CTextBox NewItemBox(string sCell, string sFormat, bool bEditable) {
    CTextBox pBox = new CTextBox(typeof(decimal));
    pBox.m_sFormat = sFormat;
    // Editable boxes are enabled or disabled later by InitializeScreen, depending on whether an
    // item is chosen. Boxes created read-only stay disabled.
    pBox.Enabled = bEditable;
    m_pLayout[sCell].Controls.Add(pBox);
    // Read-only boxes get no handler, so writing results into them never starts another
    // calculation.
    if (bEditable) {
      pBox.ValueChanged += new EventHandler(OnValueChanged);
    }
    return pBox;
  }

  /// <summary>
  /// Adds a text column with the given name, header, value type and format. Only the cipher column
  /// gets m_bMarked.
  /// </summary>
  private void AddItemColumn(string sName, string sTitle, Type pType, string sFormat, bool bVisible) {
    CDataGridViewTextBoxColumn pColumn = new CDataGridViewTextBoxColumn(sName, sTitle, pType, sFormat);
    pColumn.Visible = bVisible;
    if (sName == "sCipher") {
      pColumn.m_bMarked = true;
    }
    // Decimal columns are 80 pixels wide, the title 200, and other text columns 70.
    pColumn.Width = pType == typeof(decimal) ? 80 : (sName == "sTitle" ? 200 : 70);
    m_pDataGrid.Columns.Add(pColumn);
  }

  private void InitializeInstance() {
    string sErrorText;

    try {
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Derives per-unit and total input figures from the original net price, the line discount, the
  /// super discount and the document expenses. Any figure whose inputs are null stays null. Every
  /// non-null argument must box a decimal, because a boxed int fails the unboxing cast and lands in
  /// the catch.
  /// </summary>
  public static TAcceptanceInputValues CalculateAcceptanceInputValues(ValueType iAmount, ValueType iInputTaxPercent, ValueType iInputOriginalValueNett, ValueType iInputDiscount, ValueType iDocumentExpenses, ValueType iSuperDiscount, ValueType iDocumentInputTotalNett) {
    decimal iHundred = 100;
    decimal iZero = 0;

    string sErrorText;
    ValueType iCorrectedInputValueNett;
    ValueType iExpensesTotal = null;

    try {
			// round numbers

			if (iAmount != null) { iAmount = decimal.Round((decimal) iAmount, 4); }

			//correcting InputValueNett for discounts and for expenses

			iCorrectedInputValueNett = null;
			// Without an original net value the corrected value stays null, and so does every
			// result that depends on it.
			if (iInputOriginalValueNett != null) {
				iCorrectedInputValueNett = (decimal) iInputOriginalValueNett;
				if (iInputDiscount != null) {
					// The discount and the super discount compound rather than add. For 100 with
					// 10 and then 5 percent, the result is 90 and then 85.5, not 85.
					decimal iDiscountFactor = ((decimal)iCorrectedInputValueNett / iHundred) *(decimal)iInputDiscount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett - iDiscountFactor;
				}
				 // The super discount is taken from the value already reduced by the line
				 // discount.
				 if (iSuperDiscount != null) {
					decimal iSuperDiscountFactor = ((decimal)iCorrectedInputValueNett / iHundred) *(decimal)iSuperDiscount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett - iSuperDiscountFactor;
				}
				// Expenses are shared out by this line's share of the document's net input total.
				// The step is skipped when expenses, amount or document total is null or zero,
				// which also keeps the divisions below from dividing by zero. Example: a corrected
				// value of 85.5 with amount 2 gives a line total of 171. Against a document total
				// of 1000 that is a factor of 17.1, so expenses of 50 give 8.55 for the line,
				// 4.275 per unit, and a corrected value of 89.775.
				if (iDocumentExpenses != null && (decimal)iDocumentExpenses != iZero && iAmount != null && (decimal)iAmount != iZero && iDocumentInputTotalNett != null && (decimal)iDocumentInputTotalNett != iZero) {
					decimal iCorrectedInputTotalNett = (decimal)iCorrectedInputValueNett * (decimal)iAmount;
					// The document total is the header value typed by the user, not the sum of the
					// rows. The shares add up to the expenses only when that value equals the
					// rows' corrected net totals.
					decimal iDistributionFactor = iCorrectedInputTotalNett * iHundred / (decimal)iDocumentInputTotalNett;
					// Each line's share is rounded to two decimals on its own, so the shares are
					// not forced to add up exactly to the document expenses.
					iExpensesTotal = decimal.Round(iDistributionFactor * (decimal)iDocumentExpenses /iHundred,2);
					// The per-unit share is not rounded, so the corrected value can carry more
					// than two decimals into the tax and total steps.
					ValueType iExpensesValue = (decimal)iExpensesTotal /(decimal) iAmount;
					iCorrectedInputValueNett = (decimal)iCorrectedInputValueNett + (decimal)iExpensesValue;
				}
			}

			// calculate input totalnetts

			ValueType iInputOriginalTotalNett = null;
			if (iInputOriginalValueNett != null && iAmount != null) {
				// The original total is built from the uncorrected value, so it holds no discounts
				// and no expenses.
				iInputOriginalTotalNett = (decimal)iInputOriginalValueNett * (decimal)iAmount;
				iInputOriginalTotalNett = decimal.Round((decimal)iInputOriginalTotalNett, 2);
			}

			// calculate input taxvalue

			ValueType iInputTaxValue = null;
			if (iInputTaxPercent != null && iCorrectedInputValueNett != null) {
				// Tax is taken on the corrected value, so it already includes the discounts and
				// the share of expenses.
				iInputTaxValue = ((decimal)iCorrectedInputValueNett / iHundred) * (decimal)iInputTaxPercent;
				// The per-unit tax is rounded to cents, while the corrected value keeps its
				// precision. The tax total below is taken from the rounded line total, not from
				// this value times the amount.
				iInputTaxValue = decimal.Round((decimal)iInputTaxValue, 2);
			}

			// calculate input totalnett

			ValueType iInputTotalNett = null;
			if (iCorrectedInputValueNett != null && iAmount != null) {
				// With the corrected value 89.775 and an amount of 2 this gives 179.55, kept to
				// two decimals.
				iInputTotalNett = (decimal)iCorrectedInputValueNett * (decimal)iAmount;
				iInputTotalNett = decimal.Round((decimal)iInputTotalNett, 2);
			}

			// calculate input tax total

			ValueType iInputTaxTotal = null;
			if (iInputTaxPercent != null && iInputTotalNett != null) {
				// Continuing the example, 179.55 at 22 percent gives 39.501, rounded to 39.50.
				iInputTaxTotal = ((decimal)iInputTotalNett / iHundred) * (decimal)iInputTaxPercent;
				iInputTaxTotal = decimal.Round((decimal)iInputTaxTotal, 2);
			}

			//calculate discount value

			ValueType iInputDiscountValue = null;
			if (iInputOriginalValueNett != null && iCorrectedInputValueNett != null) {
				// Expenses were added to the corrected value, so this difference nets discounts
				// against expenses. It is negative when the expenses outweigh the discounts.
				iInputDiscountValue = (decimal)iInputOriginalValueNett - (decimal)iCorrectedInputValueNett;
			}

			ValueType iInputDiscountTotal = null;
			if (iInputOriginalTotalNett != null && iInputTotalNett != null) {
				// Both totals are already rounded. With an original price of 100, an amount of 2
				// and a corrected total of 179.55, this gives 200 minus 179.55, which is 20.45.
				iInputDiscountTotal = (decimal)iInputOriginalTotalNett - (decimal)iInputTotalNett;
			}

			// calculate input original values with tax

			ValueType iInputOriginalValue = null;
			if (iInputOriginalValueNett != null && iInputTaxPercent != null) {
				// Gross from net uses 100 plus the percent as a factor over 100. For example, 100
				// at 22 percent gives 122.00.
				decimal iOriginalFactor = iHundred + (decimal)iInputTaxPercent;
				iInputOriginalValue = decimal.Round((decimal)iInputOriginalValueNett / iHundred * iOriginalFactor, 2);
			}

			ValueType iInputOriginalTotal = null;
			if (iInputOriginalTotalNett != null && iInputTaxPercent != null) {
				decimal iOriginalFactor = iHundred + (decimal)iInputTaxPercent;
				iInputOriginalTotal = decimal.Round((decimal)iInputOriginalTotalNett / iHundred * iOriginalFactor, 2);
			}

			// calculate input values with tax

			ValueType iInputValue = null;
			if (iCorrectedInputValueNett != null && iInputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iInputTaxPercent;
				// The corrected gross per unit. For example, 89.775 at 22 percent gives 109.5255,
				// rounded to 109.53.
				iInputValue = decimal.Round((decimal)iCorrectedInputValueNett / iHundred * iFactor, 2);
			}

			ValueType iInputTotal = null;
			if (iInputTotalNett != null && iInputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iInputTaxPercent;
				// The gross total comes from the rounded net total, not from the gross per unit
				// times the amount. The two can differ by a cent: 179.55 gives 219.051, rounded to
				// 219.05, while 109.53 times 2 is 219.06.
				iInputTotal = decimal.Round((decimal)iInputTotalNett / iHundred * iFactor, 2);
			}
		
			// create structure

			TAcceptanceInputValues pAcceptanceInputValues = new TAcceptanceInputValues {
				m_iInputOriginalTotalNett = iInputOriginalTotalNett,
				m_iInputTotalNett = iInputTotalNett,
				m_iInputTaxValue = iInputTaxValue,
				m_iInputTaxTotal = iInputTaxTotal,
				m_iInputValueNett = iCorrectedInputValueNett,
				m_iInputDiscountValue = iInputDiscountValue,
				m_iInputDiscountTotal = iInputDiscountTotal,
				m_iInputOriginalValue = iInputOriginalValue,
				m_iInputOriginalTotal = iInputOriginalTotal,
				m_iInputValue = iInputValue,
				m_iInputTotal = iInputTotal,
				m_iExpensesTotal = iExpensesTotal
			};

			return pAcceptanceInputValues;
      
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		// After an error every field of the returned structure is null.
		return new TAcceptanceInputValues();
	}

	/// <summary>
	/// Works forwards from a net selling price. Example: net 10 at 22 percent gives a gross of
	/// 12.20 and tax of 2.20. Against an input net of 8 the margin is 25 percent.
	/// </summary>
	public static TAcceptanceOutputValues CalculateAcceptanceOutputValuesNett(ValueType iAmount, ValueType iInputValueNett, ValueType iInputTotalNett, ValueType iValueNett, ValueType iOutputTaxPercent) {
		decimal iHundred = 100;
		decimal iZero = 0;
		string sErrorText;

		try {
			// calculate value with tax

			ValueType iValue = null;
			if (iValueNett != null && iOutputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				iValue = decimal.Round((decimal)iValueNett / iHundred * iFactor, 2);
			}

			// calculate tax value

			ValueType iOutputTaxValue = null;
			if (iValue != null && iValueNett != null) {
				// The tax per unit is the rounded gross minus the net, so net plus tax always
				// equals the gross that is shown.
				iOutputTaxValue = decimal.Round((decimal)iValue - (decimal)iValueNett, 2);
			}

			// calculate total

			ValueType iTotalNett = null;
			if (iAmount != null && iValueNett != null) {
				// For example, an amount of 3 at a net price of 10 gives 30.00.
				iTotalNett = decimal.Round((decimal)iAmount * (decimal)iValueNett, 2);
			}

			// calculate total with tax

			ValueType iTotal = null;
			if (iTotalNett != null && iOutputTaxPercent != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				// Continuing the example, 30.00 at 22 percent gives 36.60.
				iTotal = decimal.Round((decimal)iTotalNett / iHundred * iFactor, 2);
			}

			// calculate total tax

			ValueType iOutputTaxTotal = null;
			if (iTotal != null && iTotalNett != null) {
				// Continuing the example, 36.60 minus 30.00 gives a total tax of 6.60.
				iOutputTaxTotal = decimal.Round((decimal)iTotal - (decimal)iTotalNett, 2);
			}

			// calculate margin value/total

			ValueType iMarginValue = null;
			if (iValueNett != null && iInputValueNett != null) {
				// The per-unit margin is left unrounded and can carry all the decimals of the
				// corrected input price.
				iMarginValue = (decimal)iValueNett - (decimal)iInputValueNett;
			}

			ValueType iMarginTotal = null;
			if (iTotalNett != null && iInputTotalNett != null) {
				iMarginTotal = (decimal)iTotalNett - (decimal)iInputTotalNett;
			}

			// calculate margin

			ValueType iMargin = null;
			// The margin is a markup on the input price. A zero input price yields a margin of 0
			// instead of a division by zero.
			if (iInputValueNett != null && iValueNett != null) {
				if ((decimal)iInputValueNett == iZero) {
					iMargin = iZero;
				} else {
					iMargin = decimal.Round((decimal)iValueNett * iHundred / (decimal)iInputValueNett - iHundred, 2);
				}
			} else if (iInputTotalNett != null && iTotalNett != null) {
        if ((decimal)iInputTotalNett == iZero) {
          iMargin = iZero;
        } else {
					iMargin = decimal.Round((decimal)iTotalNett * iHundred / (decimal)iInputTotalNett - iHundred, 2);
				}
			}

			// create structure

			TAcceptanceOutputValues pAcceptanceOutputValues = new TAcceptanceOutputValues {
				m_iMargin = iMargin,
				m_iMarginValue = iMarginValue,
				m_iMarginTotal = iMarginTotal,
				m_iValueNett = iValueNett,
				m_iValue = iValue,
				m_iTotalNett = iTotalNett,
				m_iOutputTaxValue = iOutputTaxValue,
				m_iOutputTaxTotal = iOutputTaxTotal,
				m_iTotal = iTotal
			};

			return pAcceptanceOutputValues;
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		// On error the callers get an empty structure, so CalculateItem and CalculateRow blank
		// their derived sale boxes and cells.
		return new TAcceptanceOutputValues();
	}

	/// <summary>
	/// Works backwards from a gross selling price. The totals are derived from the gross total and
	/// not from the rounded net value, so total net plus tax total always equals the gross total.
	/// </summary>
	public static TAcceptanceOutputValues CalculateAcceptanceOutputValues(ValueType iAmount, ValueType iInputValueNett, ValueType iInputTotalNett, ValueType iValue, ValueType iOutputTaxPercent) {
		decimal iHundred = 100;
		decimal iZero = 0;
		string sErrorText;

		try {
			// round numbers

			ValueType iValueNett = null;
			ValueType iOutputTaxValue = null;
			ValueType iTotalNett = null;
			ValueType iTotal = null;
			ValueType iOutputTaxTotal = null;
			ValueType iMarginValue = null;
			ValueType iMarginTotal = null;
			ValueType iMargin = null;

			// The rounded gross is also what is returned, so a typed 12.205 comes back as 12.20,
			// because midpoints round to even.
			if (iValue != null) { iValue = decimal.Round((decimal)iValue, 2); }

			// calculate value

			if (iOutputTaxPercent != null && iValue != null) {
				decimal iFactor = iHundred + (decimal)iOutputTaxPercent;
				// Net is kept to four decimals so that converting it back to gross reproduces the
				// two-decimal price. Example: 12.20 at 22 percent gives 10.0000.
				iValueNett = decimal.Round((decimal)iValue / iFactor * iHundred, 4);
			}

			// calculate total

			if (iAmount != null && iValue != null) {
				// The total uses the rounded gross price. For example, an amount of 2.5 at 12.20
				// gives 30.50.
				iTotal = decimal.Round((decimal)iAmount * (decimal)iValue, 2);
			}

			// calculate tax value

			if (iValue != null && iValueNett != null) {
				// A non-null net value implies the tax percent was non-null, so the cast here
				// cannot see null.
				iOutputTaxValue = decimal.Round((decimal)iValue / ((decimal)iOutputTaxPercent + iHundred) * (decimal)iOutputTaxPercent, 2);
			}

			// calculate tax total

			if (iOutputTaxPercent != null && iTotal != null) {
				// The tax is extracted from the gross total. Example: amount 3 at 12.20 gives
				// 36.60, the tax is 36.60 / 122 * 22 = 6.60, and the net total is 30.00.
				iOutputTaxTotal = decimal.Round((decimal)iTotal / ((decimal)iOutputTaxPercent + iHundred) * (decimal)iOutputTaxPercent, 2);
			}

			// calculate total net

			if (iTotal != null && iOutputTaxTotal != null) {
				// Both parts are already cents, so the difference needs no further rounding.
				iTotalNett = (decimal)iTotal - (decimal)iOutputTaxTotal;
			}

			// calculate margin value/total

			if (iValueNett != null && iInputValueNett != null) {
				// Uses the four-decimal net sale price against the unrounded corrected input
				// price.
				iMarginValue = (decimal)iValueNett - (decimal)iInputValueNett;
			}

			if (iTotalNett != null && iInputTotalNett != null) {
				iMarginTotal = (decimal)iTotalNett - (decimal)iInputTotalNett;
			}

			// calculate margin

			if (iInputValueNett != null && iValueNett != null) {
				if ((decimal)iInputValueNett == iZero) {
					iMargin = iZero;
				} else {
					iMargin = decimal.Round((decimal)iValueNett * iHundred / (decimal)iInputValueNett - iHundred, 2);
				}
			} else if (iInputTotalNett != null && iTotalNett != null) {
        if ((decimal)iInputTotalNett == iZero) {
          iMargin = iZero;
        } else {
					iMargin = decimal.Round((decimal)iTotalNett * iHundred / (decimal)iInputTotalNett - iHundred, 2);
				}
			}

			// create structure

			TAcceptanceOutputValues pAcceptanceOutputValues = new TAcceptanceOutputValues {
				m_iMargin = iMargin,
				m_iMarginValue = iMarginValue,
				m_iMarginTotal = iMarginTotal,
				m_iValueNett = iValueNett,
				m_iValue = iValue,
				m_iTotalNett = iTotalNett,
				m_iOutputTaxValue = iOutputTaxValue,
				m_iOutputTaxTotal = iOutputTaxTotal,
				m_iTotal = iTotal
			};

			return pAcceptanceOutputValues;
		} catch (Exception pException) {
			sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErrorText);
			CDebug.Write(sErrorText);
			CDebug.SendMail("Debug report", sErrorText);
			CDebug.Show(sErrorText, CDebug.Error);
		}

		return new TAcceptanceOutputValues();
	}

  /// <summary>
  /// The window is created once on first access and then reused. If the constructor throws, the
  /// error is reported and null is returned.
  /// </summary>
  public static CWndAddAcceptance Instance {
    get {
	    string sErrorText;

      try {
        if (m_pInstance == null) {
          // The constructor assigns m_pInstance itself, so this stores the same object again.
          m_pInstance = new CWndAddAcceptance();
        }
      } catch (Exception pException) {
        sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sErrorText);
        CDebug.Write(sErrorText);
        CDebug.SendMail("Debug report", sErrorText);
        CDebug.Show(sErrorText, CDebug.Error);
      }

      // Because the constructor reports its own errors and keeps the window, a window built only
      // partway is also returned here.
      return m_pInstance;
    }
  }

  /// <summary>
  /// Shows the supplier m_iPartner. It first clears the search text and the id and address labels.
  /// For a set partner it then asks the service for that partner and fills in its title, id and
  /// address, and keeps the element in m_pXmlPartner for saving.
  /// </summary>
  public void InitializePartner() {
    string sErrorText;

    try {
      m_pXmlPartner = null;

      // Events are switched off around the assignment, so setting the text from code does not run
      // the search box's own handlers.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      ((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
      ((Label)m_pLayout["pPartner[Address]"].Label).Text = "";

      if (m_iPartner != null) {
        CCommunicationDocument pRequest = new CCommunicationDocument();

        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
        
        pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
        
        CCommunicationDocument pResponse = (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument);

        // A null reply makes this line throw into the catch, which reports the error; a null reply
        // is not treated as an unknown partner.
        m_pXmlPartner = pResponse["Packet"]["Partner"];

        // An unknown partner aborts the window, and the screen is not initialized.
        if (m_pXmlPartner == null) {
          CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "4E047863", "Partner v šifrantu ne obstaja."), CDebug.Error);
          // On a form shown with ShowDialog, setting DialogResult closes it once the current
          // handler returns.
          DialogResult = DialogResult.Abort;
          return;
        }

        // Each attribute must be present. A missing one gives a null reference that ends in the
        // catch, leaving the labels partly filled.
        string sTitle = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sTitle"].Value) as string;
        string sAddress = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sAddress"].Value) as string;
        string sCity = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sCity"].Value) as string;

        m_pPartnerSearch.m_bEventsDisabled = true;
        m_pPartnerSearch.m_pValue = sTitle;
        m_pPartnerSearch.m_bEventsDisabled = false;
        
        ((Label)m_pLayout["pPartner[Id]"].Label).Text = CXml.XmlToObj(typeof(string), m_pXmlPartner.Attributes["sId"].Value) as string;

        ((Label)m_pLayout["pPartner[Address]"].Label).Text = sAddress + ", " + sCity;
      }

      // This also runs when no partner is set, so the screen is refreshed with the cleared fields.
      InitializeScreen();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public bool UpdateDocument() {
    string sErrorText;

    try {
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }

    // The parameterless form always delegates with both values null.
    return UpdateDocument((ValueType) null, (ValueType) null);
  }

  /// <summary>
  /// Sends a DeleteDocument packet for this key. It is static and needs no open window.
  /// </summary>
  public static void DeleteDocument(int iComputer, int iSequence) {
    string sErrorText;

    try {
      CCommunicationDocument pRequest = new CCommunicationDocument();

      pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteDocument"));

      pRequest["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
      pRequest["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));

      // The server's response is not inspected. Only an exception reaches the user, through the
      // catch.
      CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Resets the window on every showing. It reloads the import types, clears the header, supplier,
  /// item line and grid, dates the receipt now and zeroes the three header numbers. It then picks
  /// the item line or the load button, and reloads the company, office, storage and tax lists. The
  /// receipt key and the source key are not cleared, so values set before showing survive into
  /// OnLoadDocument.
  /// </summary>
  public void OnLoad(object a, EventArgs b)
  {
    string sErrorText;

    const decimal iZero = (decimal) 0;

    try
    {
      InitializeImportTypes();
      
      m_pComparer = null;

      // Clearing the choices first means InitializeCompanies finds no earlier value, and it picks
      // the company automatically when there is only one.
      m_pCompany.m_pValue = null;
      m_pOffice.m_pValue = null;
      m_pStorage.m_pValue = null;

      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;
      m_iPartner = null;

      m_iItem = null;
      m_pItemSearch.m_bEventsDisabled = true;
      m_pItemSearch.m_pValue = null;
      m_pItemSearch.m_bEventsDisabled = false;

      // With the grid empty, the InitializeScreen calls in the list loads below enable the header
      // combos again.
      m_pDataGrid.Rows.Clear();
      
      m_pSourceDocument.m_pValue = null;
      m_pOrderNumber.m_pValue = null;
      m_pReceiptNumber.m_pValue = null;
      m_pAuthorizedRecipient.m_pValue = null;
			
			DateTime iNow = DateTime.Now;
			m_pCreated.Value = iNow;

			// Both the stored value and its text box are reset to zero.
			m_iSuperDiscount = iZero;
      m_pSuperDiscount.m_pValue = new decimal(0);
			
			m_iDocumentExpenses = iZero;
      m_pDocumentExpenses.m_pValue = new decimal(0);
			
			m_iDocumentInputTotalNett = iZero;
      m_pDocumentInputTotalNett.m_pValue = new decimal(0);

      // When a source document is given, item entry stays hidden until its items are loaded
      // through the load button.
      if (m_iSourceComputer != null && m_iSourceSequence != null) {
        m_pLayout["pItemContainer"].m_bVisible = false;
        m_pLayout["pLoadItemsContainer"].m_bVisible = true;
      } else {
        m_pLayout["pItemContainer"].m_bVisible = true;
        m_pLayout["pLoadItemsContainer"].m_bVisible = false;
      }

      m_pNotice.m_pValue = null;

      

      // The order matters. Offices need the chosen company and storages need the chosen office.
      // InitializeItem runs last with m_iItem null, which clears the item line and refreshes the
      // screen.
      InitializeCompanies();
      InitializeOffices();
      InitializeStorages();
      InitializeInputTaxes();
      InitializeItem();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Handles focus for the five editable item-line boxes wired in the constructor. Until the box
  /// changes again, CalculateItem treats its content as calculated rather than typed.
  /// </summary>
  public void OnGotFocus(object a, EventArgs b) {
    string sErrorText;

    try {
      // Each flag is cleared when its field gains focus, so a set flag means the field was edited
      // since focus arrived.
      if (a == m_pMargin) {
        m_bMarginChanged = false;
      }

      if (a == m_pValue) {
        m_bValueChanged = false;
      }

      if (a == m_pValueNett) {
        m_bValueNettChanged = false;
      }

      if (a == m_pInputDiscount) {
        m_bInputDiscountChanged = false;
      }

      if (a == m_pInputTotalNett) {
        m_bInputTotalNettChanged = false;
      }
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Serves the import and load-items buttons and then hands every sender to the base handler.
  /// </summary>
  public override void OnSubmit(object a, EventArgs b) {
    string sErrorText;

    try {
      if (a == m_pImport) {
        // Index 0 of the import list is the null prompt, so nothing is imported, and the base
        // handler is skipped, until a type is chosen.
        if (m_pImportType.m_pValue == null) {
          CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF2E76", "Tip uvoza ni izbran."), CDebug.Error);
          return;
        }

        string sImportType = m_pImportType.m_pValue as string;

        // An import type other than these two is silently ignored.
        if (sImportType == "ImportCsv") {
          ImportCsv();
        } else if (sImportType == "ImportTSMobile") {
          ImportTSMobile();
        } 
      }

      if (a == m_pLoadItems) {
        // If loading fails, this returns before base.OnSubmit runs, and item entry stays hidden.
        if (m_iSourceComputer != null && m_iSourceSequence != null && !ImportDocument((int) m_iSourceComputer, (int) m_iSourceSequence)) {
          return;
        }
        
        // With no source key set, the button only switches the view. After a successful load, the
        // item line replaces the load button so more items can be entered.
        m_pLayout["pItemContainer"].m_bVisible = true;
        m_pLayout["pLoadItemsContainer"].m_bVisible = false;
      }

      // This runs for every sender, including the import button.
      base.OnSubmit(a, b);


    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  public void OnResize(object a, EventArgs b) {
    string sErrorText;

    try {
      bool bMaximized = WindowState == FormWindowState.Maximized;

      // When the element for this window is missing, this call throws and the catch reports the
      // error, so nothing is stored.
      COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

      // The size is stored only in the normal state, so restoring a maximized window brings back
      // the last normal size.
      if (bMaximized == false) {
        COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("iWidth", CXml.ObjToXml(Width));
        COptions.m_pOptions["Options"]["WndAddAcceptance"].SetAttribute("iHeight", CXml.ObjToXml(Height));
      }

      // Options are written out on every resize event.
      COptions.SaveOptions();
    } catch (Exception pException) {
      sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sErrorText);
      CDebug.Write(sErrorText);
      CDebug.SendMail("Debug report", sErrorText);
      CDebug.Show(sErrorText, CDebug.Error);
    }
  }

  /// <summary>
  /// Shared error path of the later methods. It logs the message with both stack traces, mails it
  /// as a debug report and shows it.
  /// </summary>
  private static void Report(Exception pException) {
    string sErrorText = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
    CDebug.Debug(sErrorText);
    CDebug.Write(sErrorText);
    CDebug.SendMail("Debug report", sErrorText);
    CDebug.Show(sErrorText, CDebug.Error);
  }

  /// <summary>
  /// Sends the request on the current session with the manager's timeouts. The reply is null when
  /// it is not a CCommunicationDocument.
  /// </summary>
  private static CCommunicationDocument Send(CCommunicationDocument pRequest) {
    return CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
  }

  /// <summary>
  /// Turns a cell or box value into a boxed decimal, or null for null and DBNull. This matters
  /// because the calculators unbox with a decimal cast and fail on a boxed int, while
  /// Convert.ToDecimal accepts ints as well.
  /// </summary>
  private static ValueType DecimalOf(object pValue) {
    if (pValue == null || pValue is DBNull) {
      return null;
    }
    return Convert.ToDecimal(pValue);
  }

  /// <summary>
  /// Returns null for a missing element or an empty attribute; otherwise the attribute converted by
  /// CXml to a decimal.
  /// </summary>
  private static ValueType DecimalAttribute(XmlElement pElement, string sAttribute) {
    if (pElement == null || pElement.GetAttribute(sAttribute) == "") {
      return null;
    }
    return CXml.XmlToObj(typeof(decimal), pElement.GetAttribute(sAttribute)) as ValueType;
  }

  /// <summary>
  /// The import types of the import button: a CSV file (ImportCsv) and the list of a TS Mobile
  /// barcode scanner (ImportTSMobile).
  /// </summary>
  public void InitializeImportTypes() {
    try {
      m_pImportType.m_bEventsDisabled = true;
      m_pImportType.Items.Clear();
      m_pImportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddAcceptance" + "_" + "CHOOSEIMPORT", "Izberite tip uvoza")));
      m_pImportType.Items.Add(new CComboBoxItem("ImportCsv", CTranslator.Translate("WndAddAcceptance" + "_" + "IMPORTCSV", "CSV datoteka")));
      m_pImportType.Items.Add(new CComboBoxItem("ImportTSMobile", CTranslator.Translate("WndAddAcceptance" + "_" + "IMPORTTSMOBILE", "TS Mobile")));
      // Selecting the prompt leaves the import type null until the user chooses one.
      m_pImportType.SelectedIndex = 0;
    } catch (Exception pException) {
      Report(pException);
    } finally {
      m_pImportType.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// The companies (GetCompanies), kept by id in m_pCompanies; a single company is chosen at once.
  /// </summary>
  public void InitializeCompanies() {
    try {
      // The current choice is remembered and put back after the list is rebuilt, so a refresh
      // keeps the chosen company.
      object pPrevious = m_pCompany.m_pValue;
      m_pCompany.m_bEventsDisabled = true;
      m_pCompany.Items.Clear();
      m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddAcceptance" + "_" + "CHOOSECOMPANY", "Izberite podjetje")));
      m_pCompanies = new Hashtable();

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
      CCommunicationDocument pResponse = Send(pRequest);
      if (pResponse != null) {
        foreach (XmlElement pCompany in pResponse["Packet"].GetElementsByTagName("Company")) {
          object iCompany = CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany"));
          m_pCompanies[iCompany] = pCompany;
          m_pCompany.Items.Add(new CComboBoxItem(iCompany, CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string));
        }
      }

      m_pCompany.SelectedIndex = 0;
      if (pPrevious != null) m_pCompany.m_pValue = pPrevious;
      // With no earlier choice and exactly one company, counting two items with the prompt, that
      // company is chosen.
      if (m_pCompany.m_pValue == null && m_pCompany.Items.Count == 2) m_pCompany.SelectedIndex = 1;
    } catch (Exception pException) {
      Report(pException);
    } finally {
      // Events stay off during the rebuild, so the resets above do not start the cascade in
      // OnValueChanged. The callers reload the dependent lists themselves.
      m_pCompany.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// The offices of the chosen company (GetOffices{iCompany}), kept by id in m_pOffices.
  /// </summary>
  public void InitializeOffices() {
    try {
      object pPrevious = m_pOffice.m_pValue;
      m_pOffice.m_bEventsDisabled = true;
      m_pOffice.Items.Clear();
      m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddAcceptance" + "_" + "CHOOSEOFFICE", "Izberite poslovalnico")));
      m_pOffices = new Hashtable();

      // Without a company, the list holds only the prompt and no request is sent.
      if (m_pCompany.m_pValue != null) {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
        pRequest["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
        CCommunicationDocument pResponse = Send(pRequest);
        if (pResponse != null) {
          foreach (XmlElement pOffice in pResponse["Packet"].GetElementsByTagName("Office")) {
            object iOffice = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));
            m_pOffices[iOffice] = pOffice;
            m_pOffice.Items.Add(new CComboBoxItem(iOffice, CXml.XmlToObj(typeof(string), pOffice.GetAttribute("sTitle")) as string));
          }
        }
      }

      m_pOffice.SelectedIndex = 0;
      if (pPrevious != null) m_pOffice.m_pValue = pPrevious;
      if (m_pOffice.m_pValue == null && m_pOffice.Items.Count == 2) m_pOffice.SelectedIndex = 1;
    } catch (Exception pException) {
      Report(pException);
    } finally {
      m_pOffice.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// The storages of the chosen office (GetStorages{iOffice}); the reply stays in m_pRStorages.
  /// </summary>
  public void InitializeStorages() {
    try {
      object pPrevious = m_pStorage.m_pValue;
      m_pStorage.m_bEventsDisabled = true;
      m_pStorage.Items.Clear();
      m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddAcceptance" + "_" + "CHOOSESTORAGE", "Izberite skladišče")));
      m_pRStorages = null;

      if (m_pOffice.m_pValue != null) {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
        pRequest["Packet"]["GetStorages"].SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
        m_pRStorages = Send(pRequest);
        if (m_pRStorages != null) {
          foreach (XmlElement pStorage in m_pRStorages["Packet"].GetElementsByTagName("Storage")) {
            m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sTitle")) as string));
          }
        }
      }

      m_pStorage.SelectedIndex = 0;
      if (pPrevious != null) m_pStorage.m_pValue = pPrevious;
      if (m_pStorage.m_pValue == null && m_pStorage.Items.Count == 2) m_pStorage.SelectedIndex = 1;

      // Storage is the last header choice that enables the item search and import, so the screen
      // is refreshed here.
      InitializeScreen();
    } catch (Exception pException) {
      Report(pException);
    } finally {
      m_pStorage.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// The input tax rates (GetTaxes) by their percent.
  /// </summary>
  public void InitializeInputTaxes() {
    try {
      m_pInputTaxPercent.m_bEventsDisabled = true;
      m_pInputTaxPercent.Items.Clear();
      // The first entry is an empty choice, so the input tax can remain unset.
      m_pInputTaxPercent.Items.Add(new CComboBoxItem(null, ""));

      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTaxes"));
      CCommunicationDocument pResponse = Send(pRequest);
      ArrayList aPercents = new ArrayList();
      if (pResponse != null) {
        foreach (XmlElement pTax in pResponse["Packet"].GetElementsByTagName("Tax")) {
          ValueType iPercent = DecimalAttribute(pTax, "iPercent");
          // ArrayList.Contains uses Equals on the boxed decimals, so 22 and 22.00 count as the
          // same rate and the rate appears once.
          if (iPercent == null || aPercents.Contains(iPercent)) {
            continue;
          }
          aPercents.Add(iPercent);
          // The percent is shown with two decimals, followed by a percent sign.
          m_pInputTaxPercent.Items.Add(new CComboBoxItem(iPercent, ((decimal) iPercent).ToString("N2") + " %"));
        }
      }
      m_pInputTaxPercent.SelectedIndex = 0;
    } catch (Exception pException) {
      Report(pException);
    } finally {
      m_pInputTaxPercent.m_bEventsDisabled = false;
    }
  }

  /// <summary>
  /// The item of the item line (m_iItem): its cipher, unit and title, its sale price (iValue) and
  /// output tax (iOutputTaxPercent) as the starting prices. An item that does not exist is
  /// reported and the line cleared. Without m_iItem the line is empty.
  /// </summary>
  public void InitializeItem() {
    try {
      XmlElement pItem = null;

      if (m_iItem != null) {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
        pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iItem));
        pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
        pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
        CCommunicationDocument pResponse = Send(pRequest);
        pItem = pResponse == null ? null : pResponse["Packet"]["Item"];
        if (pItem == null) {
          m_iItem = null;
          CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "ITEMMISSING", "Artikel ne obstaja."), CDebug.Error);
        }
      }

      SetBox(m_pItemSearch, pItem == null ? null : CXml.XmlToObj(typeof(string), pItem.GetAttribute("sTitle")));
      ((Label) m_pLayout["pItem[Cipher]"].Label).Text = pItem == null ? "" : pItem.GetAttribute("sCipher");
      ((Label) m_pLayout["pItem[Unit]"].Label).Text = pItem == null ? "" : pItem.GetAttribute("sUnit");

      // Every box of the line is emptied with its events off, so no calculation starts while the
      // line is half cleared.
      foreach (CTextBox pBox in new CTextBox[] { m_pAmount, m_pInputOriginalValueNett, m_pInputDiscount, m_pInputDiscountValue, m_pInputDiscountTotal, m_pInputValueNett, m_pInputTotalNett, m_pInputOriginalTotalNett, m_pInputTaxValue, m_pInputTaxTotal, m_pMargin, m_pMarginValue, m_pMarginTotal, m_pValueNett, m_pTotalNett, m_pOutputTaxPercent, m_pOutputTaxValue, m_pOutputTaxTotal, m_pValue, m_pTotal }) {
        SetBox(pBox, null);
      }
      m_pInputTaxPercent.m_bEventsDisabled = true;
      // Index 0 is the empty tax choice.
      m_pInputTaxPercent.SelectedIndex = m_pInputTaxPercent.Items.Count > 0 ? 0 : -1;
      m_pInputTaxPercent.m_bEventsDisabled = false;
      // Clearing this here ends any F2 edit whenever the line is reset.
      m_iDocumentItem = null;
      m_bMarginChanged = false;
      m_bValueChanged = false;
      m_bValueNettChanged = false;
      m_bInputDiscountChanged = false;
      m_bInputTotalNettChanged = false;

      if (pItem != null) {
        // The item brings its own output tax and gross sale price. The set flag then makes
        // CalculateItem work backwards from that gross price once purchase values are typed.
        SetBox(m_pOutputTaxPercent, DecimalAttribute(pItem, "iOutputTaxPercent"));
        SetBox(m_pValue, DecimalAttribute(pItem, "iValue"));
        if (m_pValue.m_pValue != null) {
          m_bValueChanged = true;
        }
      }

      InitializeScreen();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Assigns a box value with events off, so values written by the calculations never re-enter
  /// OnValueChanged.
  /// </summary>
  private static void SetBox(CTextBox pBox, object pValue) {
    pBox.m_bEventsDisabled = true;
    pBox.m_pValue = pValue;
    pBox.m_bEventsDisabled = false;
  }

  /// <summary>
  /// Enables the fields by what is chosen (header before items, an item before its amount and
  /// prices; company/office/storage/supplier are fixed once the receipt has items) and shows the
  /// receipt's totals.
  /// </summary>
  public void InitializeScreen() {
    try {
      bool bItems = m_pDataGrid.Rows.Count > 0;
      bool bStorage = m_pCompany.m_pValue != null && m_pOffice.m_pValue != null && m_pStorage.m_pValue != null;

      // Company and office are also locked for a saved receipt, where m_iComputer is set; the
      // storage is locked only while the grid has rows.
      m_pCompany.Enabled = !bItems && m_iComputer == null;
      m_pOffice.Enabled = !bItems && m_iComputer == null;
      m_pStorage.Enabled = !bItems;
      // Item search and import need company, office and storage to be chosen.
      m_pItemSearch.Enabled = bStorage;
      m_pImport.Enabled = bStorage;

      bool bItem = m_iItem != null;
      foreach (Control pControl in new Control[] { m_pAmount, m_pInputTaxPercent, m_pInputOriginalValueNett, m_pInputDiscount, m_pInputTotalNett, m_pMargin, m_pValueNett, m_pOutputTaxPercent, m_pValue }) {
        pControl.Enabled = bItem;
      }

      XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddAcceptance"];
      // The order number row is shown unless the option bDisplayOrderNumber is stored as false.
      m_pLayout["pOrderNumberContainer"].m_bVisible = pOptions == null || pOptions.GetAttribute("bDisplayOrderNumber") == "" || (bool) CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bDisplayOrderNumber"));

      decimal iInputOriginalTotalNett = 0, iExpensesTotal = 0, iInputTotalNett = 0, iInputTaxTotal = 0, iMarginTotal = 0, iTotal = 0;
      foreach (DataGridViewRow pRow in m_pDataGrid.Rows) {
        // Empty cells count as zero in every sum.
        iInputOriginalTotalNett += (decimal) (DecimalOf(pRow.Cells["iInputOriginalTotalNett"].Value) ?? 0m);
        iExpensesTotal += (decimal) (DecimalOf(pRow.Cells["iExpensesTotal"].Value) ?? 0m);
        iInputTotalNett += (decimal) (DecimalOf(pRow.Cells["iInputTotalNett"].Value) ?? 0m);
        iInputTaxTotal += (decimal) (DecimalOf(pRow.Cells["iInputTaxTotal"].Value) ?? 0m);
        iMarginTotal += (decimal) (DecimalOf(pRow.Cells["iMarginTotal"].Value) ?? 0m);
        iTotal += (decimal) (DecimalOf(pRow.Cells["iTotal"].Value) ?? 0m);
      }
      SetBox(m_pDocumentInputOriginalTotalNettSummary, iInputOriginalTotalNett);
      SetBox(m_pDocumentExpensesSummary, iExpensesTotal);
      // The net input total minus the expense shares. For example, 179.55 with expenses of 8.55
      // shows 171.00.
      SetBox(m_pDocumentInputTotalNettWithoutExpensesSummary, iInputTotalNett - iExpensesTotal);
      SetBox(m_pDocumentInputTotalNettSummary, iInputTotalNett);
      SetBox(m_pDocumentInputTaxTotalSummary, iInputTaxTotal);
      SetBox(m_pDocumentMarginTotalSummary, iMarginTotal);
      SetBox(m_pDocumentTotalSummary, iTotal);
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Reads the receipt m_iComputer/m_iSequence (GetDocuments) into the window: header, supplier and
  /// its Item children.
  /// </summary>
  public void InitializeDocument() {
    try {
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
      pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
      pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
      CCommunicationDocument pResponse = Send(pRequest);
      XmlElement pDocument = pResponse == null ? null : pResponse["Packet"]["Document"];
      if (pDocument == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "DOCUMENTMISSING", "Dokument ne obstaja."), CDebug.Error);
        DialogResult = DialogResult.Abort;
        return;
      }

      // Each choice is set before the next list is loaded, because offices are requested for the
      // chosen company and storages for the chosen office.
      m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
      InitializeOffices();
      m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
      InitializeStorages();
      m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
      m_pCreated.Value = (DateTime) CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
      m_pSourceDocument.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sSourceDocument"));
      m_pReceiptNumber.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sReceiptNumber"));
      m_pOrderNumber.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sOrderNumber"));
      m_pAuthorizedRecipient.m_pValue = pDocument.GetAttribute("bAuthorizedRecipient") == "" ? null : CXml.XmlToObj(typeof(bool), pDocument.GetAttribute("bAuthorizedRecipient"));
      m_pNotice.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sNotice"));
      // The stored source key replaces the one OnLoad used, so a later save keeps this receipt's
      // own source.
      m_iSourceComputer = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSourceComputer")) as ValueType;
      m_iSourceSequence = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iSourceSequence")) as ValueType;
      // Missing header numbers become zero. They are set before the rows are added, because
      // AddItemRow calculates each row with them.
      m_iSuperDiscount = (decimal) (DecimalAttribute(pDocument, "iSuperDiscount") ?? 0m);
      m_iDocumentExpenses = (decimal) (DecimalAttribute(pDocument, "iDocumentExpenses") ?? 0m);
      m_iDocumentInputTotalNett = (decimal) (DecimalAttribute(pDocument, "iDocumentInputTotalNett") ?? 0m);
      SetBox(m_pSuperDiscount, m_iSuperDiscount);
      SetBox(m_pDocumentExpenses, m_iDocumentExpenses);
      SetBox(m_pDocumentInputTotalNett, m_iDocumentInputTotalNett);

      m_iPartner = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iPartner")) as ValueType;
      InitializePartner();

      // Only direct Item children are taken. AddItemRow recalculates each of them, so the totals
      // stored in an element are not used.
      foreach (XmlNode pNode in pDocument.ChildNodes) {
        if (pNode is XmlElement && pNode.Name == "Item") {
          AddItemRow(pNode as XmlElement);
        }
      }
      InitializeScreen();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Adds a saved or imported Item{iItem, sCipher, sTitle, sUnit, iAmount, prices} as a row of the
  /// receipt, with its values calculated.
  /// </summary>
  private void AddItemRow(XmlElement pItem) {
    int iRow = m_pDataGrid.Rows.Add();
    DataGridViewRow pRow = m_pDataGrid.Rows[iRow];
    pRow.Cells["iItem"].Value = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem"));
    pRow.Cells["sCipher"].Value = pItem.GetAttribute("sCipher");
    pRow.Cells["sTitle"].Value = pItem.GetAttribute("sTitle");
    pRow.Cells["sUnit"].Value = pItem.GetAttribute("sUnit");
    pRow.Cells["iAmount"].Value = DecimalAttribute(pItem, "iAmount");
    // Elements without iInputOriginalValueNett fall back to iInputValueNett, which then passes
    // through the discounts again in CalculateRow.
    pRow.Cells["iInputOriginalValueNett"].Value = DecimalAttribute(pItem, "iInputOriginalValueNett") ?? DecimalAttribute(pItem, "iInputValueNett");
    pRow.Cells["iInputDiscount"].Value = DecimalAttribute(pItem, "iInputDiscount");
    pRow.Cells["iInputTaxPercent"].Value = DecimalAttribute(pItem, "iInputTaxPercent");
    pRow.Cells["iOutputTaxPercent"].Value = DecimalAttribute(pItem, "iOutputTaxPercent");
    // Both sale prices are kept, and CalculateRow prefers the gross one when it and the output tax
    // are present.
    pRow.Cells["iValueNett"].Value = DecimalAttribute(pItem, "iValueNett");
    pRow.Cells["iValue"].Value = DecimalAttribute(pItem, "iValue");
    CalculateRow(pRow);
  }

  /// <summary>
  /// Calculates a row's input values (discounts, the receipt's super discount and its share of the
  /// expenses) and its output values from its sale price (MP cena, or Prod. cena without it).
  /// </summary>
  private void CalculateRow(DataGridViewRow pRow) {
    ValueType iAmount = DecimalOf(pRow.Cells["iAmount"].Value);
    // The row uses the window's current super discount and expenses, so the same row gives
    // different results after those change; OnValueChanged then recalculates every row.
    TAcceptanceInputValues pInput = CalculateAcceptanceInputValues(iAmount, DecimalOf(pRow.Cells["iInputTaxPercent"].Value), DecimalOf(pRow.Cells["iInputOriginalValueNett"].Value), DecimalOf(pRow.Cells["iInputDiscount"].Value), m_iDocumentExpenses, m_iSuperDiscount, m_iDocumentInputTotalNett);
    pRow.Cells["iInputValueNett"].Value = pInput.m_iInputValueNett;
    pRow.Cells["iInputOriginalTotalNett"].Value = pInput.m_iInputOriginalTotalNett;
    pRow.Cells["iInputTotalNett"].Value = pInput.m_iInputTotalNett;
    pRow.Cells["iInputTaxTotal"].Value = pInput.m_iInputTaxTotal;
    pRow.Cells["iExpensesTotal"].Value = pInput.m_iExpensesTotal;

    TAcceptanceOutputValues pOutput;
    // With a gross price and a tax, it works backwards from the gross; with only a net price,
    // forwards from it, even without a tax. Otherwise the gross calculator runs with what exists:
    // a gross price without a tax still gives a gross total, but no net values or margin.
    if (DecimalOf(pRow.Cells["iValue"].Value) != null && DecimalOf(pRow.Cells["iOutputTaxPercent"].Value) != null) {
      pOutput = CalculateAcceptanceOutputValues(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, DecimalOf(pRow.Cells["iValue"].Value), DecimalOf(pRow.Cells["iOutputTaxPercent"].Value));
    } else if (DecimalOf(pRow.Cells["iValueNett"].Value) != null) {
      pOutput = CalculateAcceptanceOutputValuesNett(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, DecimalOf(pRow.Cells["iValueNett"].Value), DecimalOf(pRow.Cells["iOutputTaxPercent"].Value));
    } else {
      pOutput = CalculateAcceptanceOutputValues(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, DecimalOf(pRow.Cells["iValue"].Value), DecimalOf(pRow.Cells["iOutputTaxPercent"].Value));
    }
    pRow.Cells["iMargin"].Value = pOutput.m_iMargin;
    pRow.Cells["iMarginTotal"].Value = pOutput.m_iMarginTotal;
    pRow.Cells["iValueNett"].Value = pOutput.m_iValueNett;
    pRow.Cells["iTotalNett"].Value = pOutput.m_iTotalNett;
    pRow.Cells["iOutputTaxTotal"].Value = pOutput.m_iOutputTaxTotal;
    // A null gross result leaves the cell as it was; the forwards path gives no gross without a
    // tax.
    if (pOutput.m_iValue != null) {
      pRow.Cells["iValue"].Value = pOutput.m_iValue;
    }
    // Without a gross total, the net total stands in, so a row priced only net still counts in the
    // gross summary.
    pRow.Cells["iTotal"].Value = pOutput.m_iTotal ?? pOutput.m_iTotalNett;
  }

  /// <summary>
  /// Calculates the item line after one of its fields changed: the input values first (a typed
  /// net total gives the price), then the sale side from the field edited last (margin, net or
  /// gross sale price).
  /// </summary>
  private void CalculateItem() {
    ValueType iAmount = DecimalOf(m_pAmount.m_pValue);
    ValueType iInputTaxPercent = DecimalOf(m_pInputTaxPercent.m_pValue);
    ValueType iInputDiscount = DecimalOf(m_pInputDiscount.m_pValue);

    if (m_bInputTotalNettChanged && m_pInputTotalNett.m_pValue != null && iAmount != null && (decimal) iAmount != 0m) {
      // The typed net total is taken back to the original price before the discounts.
      decimal iValueNett = (decimal) DecimalOf(m_pInputTotalNett.m_pValue) / (decimal) iAmount;
      // Each discount is removed by multiplying by 100 over (100 minus the discount). For example,
      // 171 for amount 2 is 85.5; over 0.90 that is 95, and over 0.95 it is 100. A discount of
      // exactly 100 is skipped, which avoids a division by zero. Expense shares are not taken out.
      foreach (ValueType iDiscount in new ValueType[] { iInputDiscount, m_iSuperDiscount }) {
        if (iDiscount != null && (decimal) iDiscount != 100m) {
          iValueNett = iValueNett * 100m / (100m - (decimal) iDiscount);
        }
      }
      // The derived original price is written with four decimals and events off, so it starts no
      // new calculation.
      SetBox(m_pInputOriginalValueNett, decimal.Round(iValueNett, 4));
    }

    TAcceptanceInputValues pInput = CalculateAcceptanceInputValues(iAmount, iInputTaxPercent, DecimalOf(m_pInputOriginalValueNett.m_pValue), iInputDiscount, m_iDocumentExpenses, m_iSuperDiscount, m_iDocumentInputTotalNett);
    SetBox(m_pInputValueNett, pInput.m_iInputValueNett);
    SetBox(m_pInputOriginalTotalNett, pInput.m_iInputOriginalTotalNett);
    SetBox(m_pInputDiscountValue, pInput.m_iInputDiscountValue);
    SetBox(m_pInputDiscountTotal, pInput.m_iInputDiscountTotal);
    SetBox(m_pInputTaxValue, pInput.m_iInputTaxValue);
    SetBox(m_pInputTaxTotal, pInput.m_iInputTaxTotal);
    // A typed net total stays as typed; in every other case the box shows the calculated total.
    if (!m_bInputTotalNettChanged) {
      SetBox(m_pInputTotalNett, pInput.m_iInputTotalNett);
    }

    ValueType iOutputTaxPercent = DecimalOf(m_pOutputTaxPercent.m_pValue);
    TAcceptanceOutputValues pOutput;
    // With the margin edited last, the net sale price is the input net times (100 plus the margin)
    // over 100. For example, an input of 8 at 25 percent gives 10.0000.
    if (m_bMarginChanged && m_pMargin.m_pValue != null && pInput.m_iInputValueNett != null) {
      decimal iValueNett = decimal.Round((decimal) pInput.m_iInputValueNett * (100m + (decimal) DecimalOf(m_pMargin.m_pValue)) / 100m, 4);
      pOutput = CalculateAcceptanceOutputValuesNett(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, iValueNett, iOutputTaxPercent);
    } else if (m_bValueNettChanged || (!m_bValueChanged && m_bWholeSale && m_pValueNett.m_pValue != null)) {
      pOutput = CalculateAcceptanceOutputValuesNett(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, DecimalOf(m_pValueNett.m_pValue), iOutputTaxPercent);
    } else {
      pOutput = CalculateAcceptanceOutputValues(iAmount, pInput.m_iInputValueNett, pInput.m_iInputTotalNett, DecimalOf(m_pValue.m_pValue), iOutputTaxPercent);
    }
    // The field edited last keeps its typed value, and the others are overwritten with the
    // results.
    if (!m_bMarginChanged) SetBox(m_pMargin, pOutput.m_iMargin);
    SetBox(m_pMarginValue, pOutput.m_iMarginValue);
    SetBox(m_pMarginTotal, pOutput.m_iMarginTotal);
    if (!m_bValueNettChanged) SetBox(m_pValueNett, pOutput.m_iValueNett);
    SetBox(m_pTotalNett, pOutput.m_iTotalNett);
    SetBox(m_pOutputTaxValue, pOutput.m_iOutputTaxValue);
    SetBox(m_pOutputTaxTotal, pOutput.m_iOutputTaxTotal);
    // A null gross result leaves the gross box as it was.
    if (!m_bValueChanged && pOutput.m_iValue != null) SetBox(m_pValue, pOutput.m_iValue);
    SetBox(m_pTotal, pOutput.m_iTotal);
  }

  /// <summary>
  /// Chooses the item of the line in CWndItems, searched by the text of the item search box.
  /// </summary>
  public void SelectItem() {
    try {
      CWndItems pItems = CWndItems.Instance;
      pItems.m_pInput.m_bEventsDisabled = true;
      pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue;
      pItems.m_pInput.m_bEventsDisabled = false;
      // A cancelled dialog or a missing current row leaves the line unchanged.
      if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null) {
        return;
      }
      // The iItem cell must hold a value type; otherwise m_iItem becomes null and InitializeItem
      // clears the line.
      m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
      InitializeItem();
      if (m_iItem != null) {
        // Focus moves to the amount only when the item was found.
        m_pAmount.Focus();
      }
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Chooses the supplier in CWndPartners, searched by the text of the supplier search box.
  /// </summary>
  public void SelectPartner() {
    try {
      CWndPartners pPartners = CWndPartners.Instance;
      pPartners.m_pInput.m_bEventsDisabled = true;
      pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue;
      pPartners.m_pInput.m_bEventsDisabled = false;
      // Only OK takes the selector's m_iPartner; a null there clears the supplier through
      // InitializePartner.
      if (pPartners.ShowDialog() != DialogResult.OK) {
        return;
      }
      m_iPartner = pPartners.m_iPartner;
      InitializePartner();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// F3: the item line goes into the receipt (as a new row, or into the row taken with F2).
  /// </summary>
  public void FinishItem() {
    try {
      if (m_iItem == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "ITEMNOTSET", "Artikel ni izbran."), CDebug.Error);
        return;
      }
      // The amount must be present and non-zero; negative amounts pass this test.
      if (m_pAmount.m_pValue == null || (decimal) DecimalOf(m_pAmount.m_pValue) == 0m) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNTNOTSET", "Količina ni vnesena."), CDebug.Error);
        m_pAmount.Focus();
        return;
      }

      DataGridViewRow pRow = null;
      if (m_iDocumentItem != null) {
        // The row at the index EditItem stored is overwritten in place.
        pRow = m_pDataGrid.Rows[(int) m_iDocumentItem];
      } else {
        pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
      }
      // The cipher and unit come from the labels InitializeItem filled, and the title from the
      // search box.
      pRow.Cells["iItem"].Value = m_iItem;
      pRow.Cells["sCipher"].Value = ((Label) m_pLayout["pItem[Cipher]"].Label).Text;
      pRow.Cells["sTitle"].Value = m_pItemSearch.m_pValue;
      pRow.Cells["sUnit"].Value = ((Label) m_pLayout["pItem[Unit]"].Label).Text;
      pRow.Cells["iAmount"].Value = DecimalOf(m_pAmount.m_pValue);
      // Only entered values are copied. CalculateRow derives the totals again, so the results
      // shown in the line are not copied.
      pRow.Cells["iInputOriginalValueNett"].Value = DecimalOf(m_pInputOriginalValueNett.m_pValue);
      pRow.Cells["iInputDiscount"].Value = DecimalOf(m_pInputDiscount.m_pValue);
      pRow.Cells["iInputTaxPercent"].Value = DecimalOf(m_pInputTaxPercent.m_pValue);
      pRow.Cells["iOutputTaxPercent"].Value = DecimalOf(m_pOutputTaxPercent.m_pValue);
      pRow.Cells["iValueNett"].Value = DecimalOf(m_pValueNett.m_pValue);
      pRow.Cells["iValue"].Value = DecimalOf(m_pValue.m_pValue);
      CalculateRow(pRow);
      // Making the row current means a following F2 or F4 acts on it.
      m_pDataGrid.CurrentCell = pRow.Cells["sCipher"];

      // Clearing m_iItem before InitializeItem empties the line and resets m_iDocumentItem, which
      // ends an F2 edit.
      m_iItem = null;
      InitializeItem();
      m_pItemSearch.Focus();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// F2: the current row goes back into the item line to be changed.
  /// </summary>
  public void EditItem() {
    try {
      if (m_pDataGrid.CurrentRow == null) {
        return;
      }
      DataGridViewRow pRow = m_pDataGrid.CurrentRow;
      m_iItem = pRow.Cells["iItem"].Value as ValueType;
      // Reloads the item from the service and clears the line; if the item no longer exists, the
      // edit stops here.
      InitializeItem();
      if (m_iItem == null) {
        return;
      }
      // Set only after InitializeItem, because that method resets it.
      m_iDocumentItem = pRow.Index;
      // The row's values replace the default output tax and gross price that InitializeItem put
      // in.
      SetBox(m_pAmount, pRow.Cells["iAmount"].Value);
      SetBox(m_pInputOriginalValueNett, pRow.Cells["iInputOriginalValueNett"].Value);
      SetBox(m_pInputDiscount, pRow.Cells["iInputDiscount"].Value);
      SetBox(m_pOutputTaxPercent, pRow.Cells["iOutputTaxPercent"].Value);
      SetBox(m_pValue, pRow.Cells["iValue"].Value);
      m_pInputTaxPercent.m_bEventsDisabled = true;
      m_pInputTaxPercent.m_pValue = DecimalOf(pRow.Cells["iInputTaxPercent"].Value);
      m_pInputTaxPercent.m_bEventsDisabled = false;
      // A stored gross price makes CalculateItem work backwards from it.
      m_bValueChanged = m_pValue.m_pValue != null;
      CalculateItem();
      m_pAmount.Focus();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// F4: the current row leaves the receipt.
  /// </summary>
  public void DeleteItem() {
    try {
      if (m_pDataGrid.CurrentRow == null) {
        return;
      }
      // Rows after the removed one move up. The line reset ends a pending F2 edit, and the
      // InitializeScreen call inside InitializeItem refreshes the totals.
      m_pDataGrid.Rows.Remove(m_pDataGrid.CurrentRow);
      m_iItem = null;
      InitializeItem();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// The item of sCipher (GetItems{sCipher}), or of the barcode sBarcode (GetBarcodes{sBarcode}),
  /// or null.
  /// </summary>
  private static XmlElement FindItem(string sCipher, string sBarcode) {
    ValueType iItem = null;
    CCommunicationDocument pRequest = new CCommunicationDocument();
    // A barcode is resolved to an item id first. The second request then asks by that id, and the
    // cipher is not used.
    if (sBarcode != null) {
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetBarcodes"));
      pRequest["Packet"]["GetBarcodes"].SetAttribute("sBarcode", CXml.ObjToXml(sBarcode));
      CCommunicationDocument pBarcodes = Send(pRequest);
      if (pBarcodes == null || pBarcodes["Packet"]["Barcode"] == null || pBarcodes["Packet"]["Barcode"].GetAttribute("iItem") == "") {
        return null;
      }
      iItem = CXml.XmlToObj(typeof(int), pBarcodes["Packet"]["Barcode"].GetAttribute("iItem")) as ValueType;
      // A fresh request is needed because the first one already holds GetBarcodes.
      pRequest = new CCommunicationDocument();
    }
    pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
    if (iItem != null) {
      pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(iItem));
    } else {
      pRequest["Packet"]["GetItems"].SetAttribute("sCipher", CXml.ObjToXml(sCipher));
    }
    pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
    pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
    CCommunicationDocument pResponse = Send(pRequest);
    // Only the first Item element of the reply is used.
    return pResponse == null ? null : pResponse["Packet"]["Item"];
  }

  /// <summary>
  /// Adds the imported rows of CWndImport as items of the receipt: the item is found by sCipher
  /// (or sBarcode), the amount by iAmount, the prices from the row or else from the item. A row
  /// whose item is not found is reported.
  /// </summary>
  private void AddImported(string sKey) {
    foreach (Hashtable pResult in CWndImport.Instance.m_aResult) {
      string sValue = pResult[sKey] as string;
      // The key is trimmed before the lookup, and a blank key counts as a missing item.
      XmlElement pItem = sValue == null || sValue.Trim() == "" ? null : (sKey == "sBarcode" ? FindItem(null, sValue.Trim()) : FindItem(sValue.Trim(), null));
      if (pItem == null) {
        CWndImport.Instance.Error(pResult, CTranslator.Translate("WndAddAcceptance" + "_" + "ITEMMISSING", "Artikel ne obstaja."));
        continue;
      }
      if (pResult["iAmount"] == null) {
        CWndImport.Instance.Error(pResult, CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNTNOTSET", "Količina ni vnesena."));
        continue;
      }
      // The line is built as an Item element so that imported rows go through AddItemRow like
      // saved ones.
      XmlDocument pDocument = new XmlDocument();
      XmlElement pLine = pDocument.CreateElement("Item");
      pLine.SetAttribute("iItem", pItem.GetAttribute("iItem"));
      pLine.SetAttribute("sCipher", pItem.GetAttribute("sCipher"));
      pLine.SetAttribute("sTitle", pItem.GetAttribute("sTitle"));
      pLine.SetAttribute("sUnit", pItem.GetAttribute("sUnit"));
      // The item's defaults come first. The loop below overwrites them with any value the import
      // row has, including the gross price.
      pLine.SetAttribute("iOutputTaxPercent", pItem.GetAttribute("iOutputTaxPercent"));
      pLine.SetAttribute("iValue", pItem.GetAttribute("iValue"));
      foreach (string sColumn in new string[] { "iAmount", "iInputOriginalValueNett", "iInputDiscount", "iInputTaxPercent", "iValue" }) {
        if (pResult[sColumn] != null) {
          pLine.SetAttribute(sColumn, CXml.ObjToXml(pResult[sColumn]));
        }
      }
      AddItemRow(pLine);
    }
    // The errors in m_aErrors are shown together, once all rows have been processed.
    if (CWndImport.Instance.m_aErrors.Count > 0) {
      CDebug.Show(string.Join("\n", CWndImport.Instance.m_aErrors.ToArray()), CDebug.Error);
    }
    InitializeScreen();
  }

  /// <summary>
  /// Imports items from a CSV file (CWndImport): cipher, amount, purchase price, discount, input
  /// tax and sale price.
  /// </summary>
  public void ImportCsv() {
    try {
      CWndImport pImport = CWndImport.Instance;
      // CWndImport is a shared instance, also used by the other import here, so its columns and
      // errors are cleared first.
      pImport.m_aColumns.Clear();
      pImport.m_aErrors.Clear();
      pImport.m_aColumns.Add(new CWndImport.TColumn("sCipher", CTranslator.Translate("WndAddAcceptance" + "_" + "CIPHER", "Šifra"), typeof(string)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iAmount", CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNT", "Količina"), typeof(decimal)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iInputOriginalValueNett", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A1", "Nab. cena"), typeof(decimal)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iInputDiscount", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A2", "Rabat %"), typeof(decimal)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iInputTaxPercent", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A7", "Vstopni DDV"), typeof(decimal)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iValue", CTranslator.Translate("WndAddAcceptance" + "_" + "4BBF26A3", "MP cena"), typeof(decimal)));
      if (pImport.ShowDialog() != DialogResult.OK) {
        return;
      }
      AddImported("sCipher");
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Imports the list of a TS Mobile barcode scanner (CWndImport): each line a scanned barcode and
  /// its amount; the items are found by their barcodes.
  /// </summary>
  public void ImportTSMobile() {
    try {
      CWndImport pImport = CWndImport.Instance;
      pImport.m_aColumns.Clear();
      pImport.m_aErrors.Clear();
      pImport.m_aColumns.Add(new CWndImport.TColumn("sBarcode", CTranslator.Translate("WndAddAcceptance" + "_" + "BARCODE", "Črtna koda"), typeof(string)));
      pImport.m_aColumns.Add(new CWndImport.TColumn("iAmount", CTranslator.Translate("WndAddAcceptance" + "_" + "AMOUNT", "Količina"), typeof(decimal)));
      if (pImport.ShowDialog() != DialogResult.OK) {
        return;
      }
      AddImported("sBarcode");
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Takes the items of another document (e.g. a transfer, GetDocuments{iComputer, iSequence})
  /// into the receipt; a transfer's target office and storage become the receipt's, and its number
  /// the receipt's source document. False when the document does not exist.
  /// </summary>
  public bool ImportDocument(int iSourceComputer, int iSourceSequence) {
    try {
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
      pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(iSourceComputer));
      pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(iSourceSequence));
      CCommunicationDocument pResponse = Send(pRequest);
      XmlElement pDocument = pResponse == null ? null : pResponse["Packet"]["Document"];
      if (pDocument == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "DOCUMENTMISSING", "Dokument ne obstaja."), CDebug.Error);
        return false;
      }

      // Header choices are taken from the document only when it names a target office and the grid
      // has no rows yet.
      if (pDocument.GetAttribute("iTargetOffice") != "" && m_pDataGrid.Rows.Count == 0) {
        if (pDocument.GetAttribute("iCompany") != "") {
          m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
          InitializeOffices();
        }
        m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetOffice"));
        InitializeStorages();
        if (pDocument.GetAttribute("iTargetStorage") != "") {
          m_pStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetStorage"));
        }
      }
      // A source document number already typed by the user is kept.
      if (m_pSourceDocument.m_pValue == null || (m_pSourceDocument.m_pValue as string) == "") {
        m_pSourceDocument.m_pValue = CXml.XmlToObj(typeof(string), pDocument.GetAttribute("sDocument"));
      }

      // Items are appended to any rows already present.
      foreach (XmlNode pNode in pDocument.ChildNodes) {
        if (pNode is XmlElement && pNode.Name == "Item") {
          AddItemRow(pNode as XmlElement);
        }
      }
      InitializeScreen();
      return true;
    } catch (Exception pException) {
      Report(pException);
    }
    return false;
  }

  /// <summary>
  /// Saves the receipt as Document{iType=2, iStatus=3} with its Item children (AddDocument for a
  /// new one, UpdateDocument for m_iComputer/m_iSequence), made from the document
  /// iSourceComputer/iSourceSequence (null: the window's m_iSourceComputer/m_iSourceSequence).
  /// False when a required field is missing or the service refuses it.
  /// </summary>
  public bool UpdateDocument(ValueType iSourceComputer, ValueType iSourceSequence) {
    try {
      // Passing both values as null means the window's source key is used; passing only one keeps
      // the pair exactly as given.
      if (iSourceComputer == null && iSourceSequence == null) {
        iSourceComputer = m_iSourceComputer;
        iSourceSequence = m_iSourceSequence;
      }
      if (m_pCompany.m_pValue == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "COMPANYNOTSET", "Podjetje ni izbrano."), CDebug.Error);
        return false;
      }
      if (m_pOffice.m_pValue == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "OFFICENOTSET", "Poslovalnica ni izbrana."), CDebug.Error);
        return false;
      }
      if (m_pStorage.m_pValue == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "STORAGENOTSET", "Skladišče ni izbrano."), CDebug.Error);
        return false;
      }
      if (m_iPartner == null) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "PARTNERNOTSET", "Dobavitelj ni izbran."), CDebug.Error);
        return false;
      }
      if (m_pDataGrid.Rows.Count == 0) {
        CDebug.Show(CTranslator.Translate("WndAddAcceptance" + "_" + "ITEMSNOTSET", "Prevzem nima artiklov."), CDebug.Error);
        return false;
      }

      ValueType iComputer = m_iComputer;
      // Without CManager.Computer the save fails with no message.
      if (iComputer == null) {
        // A new receipt belongs to this workstation.
        iComputer = CManager.Computer;
        if (iComputer == null) {
          return false;
        }
      }

      CCommunicationDocument pRequest = new CCommunicationDocument();
      // The packet name depends on m_iSequence alone.
      XmlElement pDocument = pRequest.CreateElement(m_iSequence == null ? "AddDocument" : "UpdateDocument");
      pRequest["Packet"].AppendChild(pDocument);
      pDocument.SetAttribute("iComputer", CXml.ObjToXml(iComputer));
      if (m_iSequence != null) {
        pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
      }
      // Fixed type and status codes are sent with every receipt, and the receipt is saved
      // unbooked.
      pDocument.SetAttribute("iType", CXml.ObjToXml(2));
      pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
      pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
      pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
      pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
      pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
      pDocument.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
      pDocument.SetAttribute("pCreated", CXml.ObjToXml(m_pCreated.Value));
      pDocument.SetAttribute("sSourceDocument", CXml.ObjToXml(m_pSourceDocument.m_pValue));
      pDocument.SetAttribute("sReceiptNumber", CXml.ObjToXml(m_pReceiptNumber.m_pValue));
      pDocument.SetAttribute("sOrderNumber", CXml.ObjToXml(m_pOrderNumber.m_pValue));
      // true.Equals makes an unset checkbox, whose value is null, save as false.
      pDocument.SetAttribute("bAuthorizedRecipient", CXml.ObjToXml(true.Equals(m_pAuthorizedRecipient.m_pValue)));
      pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
      pDocument.SetAttribute("iSuperDiscount", CXml.ObjToXml(m_iSuperDiscount));
      pDocument.SetAttribute("iDocumentExpenses", CXml.ObjToXml(m_iDocumentExpenses));
      pDocument.SetAttribute("iDocumentInputTotalNett", CXml.ObjToXml(m_iDocumentInputTotalNett));
      pDocument.SetAttribute("iSourceComputer", CXml.ObjToXml(iSourceComputer));
      pDocument.SetAttribute("iSourceSequence", CXml.ObjToXml(iSourceSequence));
      // The totals come from the summary boxes, so they reflect the last InitializeScreen call.
      pDocument.SetAttribute("iInputTotalNett", CXml.ObjToXml(m_pDocumentInputTotalNettSummary.m_pValue));
      pDocument.SetAttribute("iTotal", CXml.ObjToXml(m_pDocumentTotalSummary.m_pValue));

      if (m_pXmlPartner != null) {
        XmlElement pPartner = pRequest.CreateElement("Partner");
        // The partner's attributes are copied as text, and a missing one is written as an empty
        // string.
        foreach (string sAttribute in new string[] { "iPartner", "sTitle", "sAddress", "sCity", "sId" }) {
          pPartner.SetAttribute(sAttribute, m_pXmlPartner.GetAttribute(sAttribute));
        }
        pDocument.AppendChild(pPartner);
      }

      // Items are numbered 1, 2, 3 in grid order on every save. The iDocumentItem column is
      // skipped because this number replaces it.
      int iDocumentItem = 0;
      foreach (DataGridViewRow pRow in m_pDataGrid.Rows) {
        XmlElement pItem = pRequest.CreateElement("Item");
        pItem.SetAttribute("iDocumentItem", CXml.ObjToXml(++iDocumentItem));
        foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns) {
          if (pColumn.Name == "iDocumentItem") {
            continue;
          }
          object pValue = pRow.Cells[pColumn.Name].Value;
          // DBNull cells are sent as null, the same as empty cells.
          pItem.SetAttribute(pColumn.Name, CXml.ObjToXml(pValue is DBNull ? null : pValue));
        }
        pDocument.AppendChild(pItem);
      }

      CCommunicationDocument pResponse = Send(pRequest);
      // A reply without a Document element counts as refused, and no message is shown here.
      if (pResponse == null || pResponse["Packet"]["Document"] == null) {
        return false;
      }

      // Keeping the returned key means a second save from the same window updates the receipt
      // instead of adding a new one.
      m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
      m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
      return true;
    } catch (Exception pException) {
      Report(pException);
    }
    return false;
  }

  /// <summary>
  /// Runs after OnLoad: a receipt being changed (m_iSequence set) is read into the window.
  /// </summary>
  public void OnLoadDocument(object a, EventArgs b) {
    try {
      if (m_iComputer != null && m_iSequence != null) {
        InitializeDocument();
      }
      InitializeScreen();
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Return opens the selector for the focused search box. F2, F3 and F4 edit, finish and delete
  /// items, F12 saves and closes, and Escape closes.
  /// </summary>
  public void OnKeyDown(object a, KeyEventArgs b) {
    try {
      switch (b.KeyCode) {
        case Keys.Return:
          // Return in a search box opens its selector with the text typed.
          if (ActiveControl == m_pItemSearch) {
            SelectItem();
            b.Handled = true;
          } else if (ActiveControl == m_pPartnerSearch) {
            SelectPartner();
            b.Handled = true;
          }
          break;
        case Keys.F2:
          EditItem();
          b.Handled = true;
          break;
        case Keys.F3:
          FinishItem();
          b.Handled = true;
          break;
        case Keys.F4:
          DeleteItem();
          b.Handled = true;
          break;
        case Keys.F12:
          // The window stays open when the receipt can't be saved.
          if (UpdateDocument()) {
            DialogResult = DialogResult.OK;
          }
          b.Handled = true;
          break;
        case Keys.Escape:
          // Closes without saving anything.
          DialogResult = DialogResult.Cancel;
          b.Handled = true;
          break;
      }
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Central change handler. Header combos cascade list reloads, search boxes drop their chosen
  /// ids, header numbers recalculate all rows, and item-line boxes recalculate the line.
  /// </summary>
  public void OnValueChanged(object a, EventArgs b) {
    try {
      if (a == m_pCompany) {
        InitializeOffices();
        InitializeStorages();
      }
      if (a == m_pOffice) {
        InitializeStorages();
      }
      if (a == m_pStorage) {
        InitializeScreen();
      }

      // A changed text in a search box no longer names the chosen supplier or item (Return looks
      // it up); an emptied supplier box drops the supplier.
      if (a == m_pPartnerSearch) {
        m_iPartner = null;
        // Text made only of spaces also counts as empty.
        if (m_pPartnerSearch.m_pValue == null || (m_pPartnerSearch.m_pValue as string).Trim() == "") {
          InitializePartner();
        }
      }
      if (a == m_pItemSearch) {
        m_iItem = null;
      }

      if (a == m_pSuperDiscount || a == m_pDocumentExpenses || a == m_pDocumentInputTotalNett) {
        // The receipt's discount and expenses change every row.
        m_iSuperDiscount = (decimal) (DecimalOf(m_pSuperDiscount.m_pValue) ?? 0m);
        m_iDocumentExpenses = (decimal) (DecimalOf(m_pDocumentExpenses.m_pValue) ?? 0m);
        // All three header numbers are reread whichever one changed, with an empty box counting as
        // zero.
        m_iDocumentInputTotalNett = (decimal) (DecimalOf(m_pDocumentInputTotalNett.m_pValue) ?? 0m);
        foreach (DataGridViewRow pRow in m_pDataGrid.Rows) {
          CalculateRow(pRow);
        }
        InitializeScreen();
        // The line is recalculated as well, because its input prices depend on the same values.
        if (m_iItem != null) CalculateItem();
      }

      // Item-line changes are handled only while an item is chosen.
      if (m_iItem != null && (a == m_pAmount || a == m_pInputTaxPercent || a == m_pInputOriginalValueNett || a == m_pInputDiscount || a == m_pInputTotalNett || a == m_pMargin || a == m_pValueNett || a == m_pValue || a == m_pOutputTaxPercent)) {
        // Only the three sale fields reset each other's flags. A change to the amount or a
        // purchase field leaves the sale field edited last in charge.
        if (a == m_pMargin || a == m_pValueNett || a == m_pValue) {
          m_bMarginChanged = a == m_pMargin;
          m_bValueNettChanged = a == m_pValueNett;
          m_bValueChanged = a == m_pValue;
        }
        if (a == m_pInputDiscount) m_bInputDiscountChanged = true;
        // Any other change clears the flag, so a typed net total steers only the calculation of
        // its own change.
        m_bInputTotalNettChanged = a == m_pInputTotalNett;
        CalculateItem();
      }
    } catch (Exception pException) {
      Report(pException);
    }
  }

  /// <summary>
  /// Disposing runs InitializeInstance first and then the base disposal.
  /// </summary>
  protected override void Dispose(bool bDisposing) {
    if (bDisposing) {
      try {
        InitializeInstance();
      } finally {
        // Base disposal runs even when the instance cleanup throws.
        base.Dispose(true);
      }
    } else {
      base.Dispose(false);
    }
  }
}
