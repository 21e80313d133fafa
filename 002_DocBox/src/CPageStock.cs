using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using  SHDocVw;
using Microsoft.JScript;









internal partial class CPageStock : CPage
{
	/// <summary>
	/// One slot per group property filter row. It holds the row container, its title label and its
	/// value combo, plus the property id and XML once the slot is filled. Unused slots keep both of
	/// those null.
	/// </summary>
	public class TGroupProperty
	{
		public ValueType m_iProperty;

		public XmlElement m_pXmlProperty;

		public CPanel.Element m_pContainer;

		public Label m_pTitle;

		public CComboBox m_pValue;
	}

	public static CPageStock m_pInstance;

	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	public CComboBox m_pCompany;

	public CComboBox m_pOffice;

	public CComboBox m_pStorage;

	public CDateTimePicker m_pDate;

	public ValueType m_iItem;

	public CTextBox m_pItemSearch;

	public CTextBox m_pSupplierSearch;

	public ValueType m_iSupplier;

	public CTextBox m_pOldGroup;

	public CButton m_pRefresh;

	public CComboBox m_pExportType;

	public CButton m_pExport;

	public Hashtable m_pStockOptions;

	public ContextMenuStrip m_pMenu;

	public Hashtable m_pStorages;

	public Hashtable m_pOffices;

	public CComboBox m_pGroup;

	public Hashtable m_pGroups;

	/// <summary>
	/// Keys run from 0 to 19, one for each property row built in the constructor.
	/// </summary>
	public readonly Dictionary<int, TGroupProperty> m_pGroupProperties = new Dictionary<int, TGroupProperty>();

	public Hashtable m_pGroupsProperties;

	public Hashtable m_pGroupsPropertiesValues;

	public CCommunicationDocument m_pRStock;

	public Hashtable m_pItems;

	/// <summary>
	/// Numbering starts at 1 and follows declaration order: DataGrid 1, Printer 2, ExportCSV 3,
	/// ExportTXT 4, ExportXML 5.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer,
		ExportCSV,
		ExportTXT,
		ExportXML
	}

	public CPageStock()
	{
		bool flag = false;
		try
		{
			// Only the first instance becomes the page. A later construction returns here with no
			// layout, controls or handlers, so the page should always be obtained through
			// Instance.
			if (m_pInstance != null)
			{
				flag = true;
				return;
			}
			m_pInstance = this;
			BackColor = Color.White;
			Text = CTranslator.Translate("PageStock" + "_" + "4BBF1D9E", "Zaloga art.");
			CWndManager.Instance.KeyDown += OnKeyDown;
			PageRemoved += OnPageRemoved;
			m_pRStock = new CCommunicationDocument();
			m_pGroups = new Hashtable();
			m_pLayout = new CPanel();
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<table><tr height=\"*\"><td width=\"240px\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "STORAGE", "Skladišče")) + "</td><td width=\"140px\" id=\"pStorage\"></td></tr><tr height=\"22px\" id=\"pGroupContainer\"><td width=\"*\">" + CTranslator.Translate("PageStock" + "_" + "5344EAF6", "Skupina") + "</td><td width=\"140px\" id=\"pGroup\"></td></tr>");
			int num;
			// This 20 must equal the 20 in the loops that create the property combos, the property
			// grid columns and the property checkboxes. Each index ties one layout row, one combo,
			// one column and one checkbox together by id.
			for (num = 0; num < 20; num++)
			{
				// Property filter rows start hidden. Ids such as pGroupPropertyContainer[3] are
				// looked up below by exact string, so a change to the id format here breaks those
				// lookups.
				stringBuilder.Append("<tr height=\"22px\" style=\"display: none\" id=\"pGroupPropertyContainer[" + num + "]\"><td width=\"*\" id=\"pGroupProperty[" + num + "]\"></td><td width=\"140px\" id=\"pGroupPropertyValue[" + num + "]\"></td></tr>");
			}
			stringBuilder.Append("<tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "ITEM", "Artikel")) + "</td><td width=\"140px\" id=\"pItemSearch\"></td></tr><tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "SUPPLIER", "Dobavitelj")) + "</td><td width=\"140px\" id=\"pSupplierSearch\"></td></tr><tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "GROUP", "Grupa")) + "</td><td width=\"140px\" id=\"pOldGroup\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "DATE", "Datum")) + "</td><td width=\"140px\" id=\"pDate\"></td></tr><tr height=\"20px\"><td width=\"80px\" id=\"pRefresh\"></td></tr><tr height=\"20px\"><td></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D4", "Prikazuj artikle")) + "</td><td width=\"*\" id=\"pStockOptions[bItems]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D8", "Loči po grupah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByOldGroups]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D9", "Loči po skupinah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByGroups]\" style=\"padding-left: 10px\"></td></tr>");
			for (num = 0; num < 20; num++)
			{
				// Title cells are empty when built, and these rows are not hidden, unlike the
				// property filter rows.
				stringBuilder.Append("<tr height=\"20px\" id=\"pStockOptionsContainer[bGroupByGroupsProperties][" + num + "]\"><td width=\"150px\" id=\"pStockOptionsTitle[bGroupByGroupsProperties][" + num + "]\">" + "" + "</td><td width=\"*\" id=\"pStockOptions[bGroupByGroupsProperties][" + num + "]\" style=\"padding-left: 10px\"></td></tr>");
			}
			// The office and storage grouping rows start hidden.
			stringBuilder.Append("<tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4DC", "Loči po davčnih stopnjah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByTaxes]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4DF", "Loči po dobaviteljih")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupBySuppliers]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\" style=\"display: none\" id=\"pGroupByOfficesContainer\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "5140FBF8", "Loči po poslovalnicah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByOffices]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\" style=\"display: none\" id=\"pGroupByStoragesContainer\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "5140FC58", "Loči po skladiščih")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByStorages]\" style=\"padding-left: 10px\"></td></tr></table></td></tr><tr height=\"20px\"><td width=\"*\"><table><tr height=\"*\"><td width=\"90px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "EXPORTDATA", "Izvoz podatkov")) + "</td><td width=\"80px\" id=\"pExportType\"></td><td width=\"50px\" id=\"pExport\"></td></tr></table></td></tr></table></td><td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td></tr></table>");
			m_pLayout.Initialize(stringBuilder.ToString());
			Controls.Add(m_pLayout);
			// Menu item names serve as lookup keys. Display has to be in m_pMenu.Items before its
			// sub-items are added through m_pMenu.Items["Display"].
			m_pMenu = new ContextMenuStrip();
			CToolStripMenuItem cToolStripMenuItem = new CToolStripMenuItem();
			cToolStripMenuItem.Name = "OpenCashierReceipt";
			cToolStripMenuItem.Text = CTranslator.Translate("PageStock" + "_" + "4EE5FCBE", "Kreiraj račun");
			cToolStripMenuItem.Submit += OnSubmit;
			// Only the three document-creation items get DropDownOpening. The item card and
			// display items react to Submit alone.
			cToolStripMenuItem.DropDownOpening += OnDropDownOpening;
			m_pMenu.Items.Add(cToolStripMenuItem);
			CToolStripMenuItem cToolStripMenuItem2 = new CToolStripMenuItem();
			cToolStripMenuItem2.Name = "OpenCashierPackingList";
			cToolStripMenuItem2.Text = CTranslator.Translate("PageStock" + "_" + "4EE5FCF5", "Kreiraj dobavnico");
			cToolStripMenuItem2.Submit += OnSubmit;
			cToolStripMenuItem2.DropDownOpening += OnDropDownOpening;
			m_pMenu.Items.Add(cToolStripMenuItem2);
			CToolStripMenuItem cToolStripMenuItem3 = new CToolStripMenuItem();
			cToolStripMenuItem3.Name = "OpenCashierShift";
			cToolStripMenuItem3.Text = CTranslator.Translate("PageStock" + "_" + "4EB90D00", "Kreiraj premik med skladišči");
			cToolStripMenuItem3.Submit += OnSubmit;
			cToolStripMenuItem3.DropDownOpening += OnDropDownOpening;
			m_pMenu.Items.Add(cToolStripMenuItem3);
			m_pMenu.Items.Add("-");
			CToolStripMenuItem cToolStripMenuItem4 = new CToolStripMenuItem();
			cToolStripMenuItem4.Name = "ItemsCard";
			cToolStripMenuItem4.Text = CTranslator.Translate("PageStock" + "_" + "4BBF1D5E", "Kartica artikla");
			cToolStripMenuItem4.Submit += OnSubmit;
			m_pMenu.Items.Add(cToolStripMenuItem4);
			m_pMenu.Items.Add("-");
			CToolStripMenuItem cToolStripMenuItem5 = new CToolStripMenuItem();
			cToolStripMenuItem5.Name = "Display";
			cToolStripMenuItem5.Text = CTranslator.Translate("PageStock" + "_" + "4E4CEBE8", "Prikazuj");
			m_pMenu.Items.Add(cToolStripMenuItem5);
			CToolStripMenuItem cToolStripMenuItem6 = new CToolStripMenuItem();
			cToolStripMenuItem6.Name = "DisplayBarcodes";
			cToolStripMenuItem6.Text = CTranslator.Translate("PageStock" + "_" + "4E4CEBF1", "Barkode");
			cToolStripMenuItem6.Submit += OnSubmit;
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(cToolStripMenuItem6);
			CToolStripMenuItem cToolStripMenuItem7 = new CToolStripMenuItem();
			cToolStripMenuItem7.Name = "DisplayInternalTitle";
			cToolStripMenuItem7.Text = CTranslator.Translate("PageStock" + "_" + "50A11193", "Interni naziv");
			cToolStripMenuItem7.Submit += OnSubmit;
			(m_pMenu.Items["Display"] as CToolStripMenuItem).DropDownItems.Add(cToolStripMenuItem7);
			m_pGroup = new CComboBox();
			m_pLayout["pGroup"].Controls.Add(m_pGroup);
			m_pGroup.ValueChanged += OnValueChanged;
			for (num = 0; num < 20; num++)
			{
				CComboBox cComboBox = new CComboBox();
				m_pLayout["pGroupPropertyValue[" + num + "]"].Controls.Add(cComboBox);
				cComboBox.ValueChanged += OnValueChanged;
				m_pGroupProperties[num] = new TGroupProperty();
				m_pGroupProperties[num].m_iProperty = null;
				m_pGroupProperties[num].m_pXmlProperty = null;
				m_pGroupProperties[num].m_pContainer = m_pLayout["pGroupPropertyContainer[" + num + "]"];
				m_pGroupProperties[num].m_pTitle = m_pLayout["pGroupProperty[" + num + "]"].Label;
				m_pGroupProperties[num].m_pValue = cComboBox;
			}
			// The grid is read-only and columns are addressed by name. iOffice, iStorage and iItem
			// are added hidden.
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageStock" + "_" + "5141025F", "Poslovalnica"), typeof(int), null);
			cDataGridViewTextBoxColumn.Width = 200;
			cDataGridViewTextBoxColumn.Visible = false;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn2 = new CDataGridViewTextBoxColumn("iStorage", CTranslator.Translate("PageStock" + "_" + "51410259", "Skladišče"), typeof(int), null);
			cDataGridViewTextBoxColumn2.Width = 160;
			cDataGridViewTextBoxColumn2.Visible = false;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn2);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn3 = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
			cDataGridViewTextBoxColumn3.Visible = false;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn3);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn4 = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PageStock" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			cDataGridViewTextBoxColumn4.m_bMarked = true;
			cDataGridViewTextBoxColumn4.Width = 100;
			cDataGridViewTextBoxColumn4.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn4);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn5 = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageStock" + "_" + "4BBF25C0", "Naziv"), typeof(string), null);
			cDataGridViewTextBoxColumn5.Width = 120;
			cDataGridViewTextBoxColumn5.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn5);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn6 = new CDataGridViewTextBoxColumn("sInternalTitle", CTranslator.Translate("PageStock" + "_" + "50A11314", "Interni naziv"), typeof(string), null);
			cDataGridViewTextBoxColumn6.Width = 120;
			cDataGridViewTextBoxColumn6.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn6);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn7 = new CDataGridViewTextBoxColumn("sBarcodes", CTranslator.Translate("PageStock" + "_" + "4EB9537B", "Barkoda"), typeof(string), null);
			cDataGridViewTextBoxColumn7.Width = 120;
			cDataGridViewTextBoxColumn7.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn7);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn8 = new CDataGridViewTextBoxColumn("sSupplierTitle", CTranslator.Translate("PageStock" + "_" + "SUPPLIER", "Dobavitelj"), typeof(string), null);
			cDataGridViewTextBoxColumn8.Width = 100;
			cDataGridViewTextBoxColumn8.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn8);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn9 = new CDataGridViewTextBoxColumn("sOldGroup", CTranslator.Translate("PageStock" + "_" + "GROUP", "Grupa"), typeof(string), null);
			cDataGridViewTextBoxColumn9.Width = 80;
			cDataGridViewTextBoxColumn9.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn9);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn10 = new CDataGridViewTextBoxColumn("iGroup", CTranslator.Translate("PageStock" + "_" + "5344F91A", "Skupina"), typeof(string), null);
			cDataGridViewTextBoxColumn10.Width = 80;
			cDataGridViewTextBoxColumn10.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn10);
			for (num = 0; num < 20; num++)
			{
				// Property columns start with empty headers, one per property slot index, placed
				// between iGroup and iAmount.
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn11 = new CDataGridViewTextBoxColumn("iGroupProperty[" + num + "]", "", typeof(string), null);
				cDataGridViewTextBoxColumn11.Width = 80;
				cDataGridViewTextBoxColumn11.m_bSortable = true;
				m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn11);
			}
			// Columns flagged m_bSummary take part in the grid summary, which is switched on for
			// the grid above.
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn12 = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("PageStock" + "_" + "4BBF25C6", "Zaloga"), typeof(decimal), "N4");
			cDataGridViewTextBoxColumn12.Width = 65;
			cDataGridViewTextBoxColumn12.m_bSortable = true;
			cDataGridViewTextBoxColumn12.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn12);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn13 = new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("PageStock" + "_" + "UNIT", "Enota"), typeof(string), null);
			cDataGridViewTextBoxColumn13.Width = 65;
			cDataGridViewTextBoxColumn13.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn13);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn14 = new CDataGridViewTextBoxColumn("iInputValueNett", CTranslator.Translate("PageStock" + "_" + "4BBF25CC", "Zad. nab. cena"), typeof(decimal), "N4");
			cDataGridViewTextBoxColumn14.Width = 80;
			cDataGridViewTextBoxColumn14.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn14);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn15 = new CDataGridViewTextBoxColumn("iInputTotalNett", CTranslator.Translate("PageStock" + "_" + "4BBF25D0", "Nab. vred."), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn15.Width = 65;
			cDataGridViewTextBoxColumn15.m_bSortable = true;
			cDataGridViewTextBoxColumn15.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn15);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn16 = new CDataGridViewTextBoxColumn("iInputTotalNettDiff", CTranslator.Translate("PageStock" + "_" + "4E1BFC12", "Razlika v nab. vred. zal.") + " [S]", typeof(decimal), "N2");
			cDataGridViewTextBoxColumn16.Width = 95;
			cDataGridViewTextBoxColumn16.m_bSortable = true;
			cDataGridViewTextBoxColumn16.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn16);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn17 = new CDataGridViewTextBoxColumn("iMargin", CTranslator.Translate("PageStock" + "_" + "4BBF25D6", "Marža"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn17.Width = 65;
			cDataGridViewTextBoxColumn17.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn17);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn18 = new CDataGridViewTextBoxColumn("iMarginTotal", CTranslator.Translate("PageStock" + "_" + "4BBF25DA", "Vred. marže"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn18.Width = 65;
			cDataGridViewTextBoxColumn18.m_bSortable = true;
			cDataGridViewTextBoxColumn18.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn18);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn19 = new CDataGridViewTextBoxColumn("iTotalNett", CTranslator.Translate("PageStock" + "_" + "4BBF25E5", "Vred. zal. brez DDV"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn19.Width = 90;
			cDataGridViewTextBoxColumn19.m_bSortable = true;
			cDataGridViewTextBoxColumn19.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn19);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn20 = new CDataGridViewTextBoxColumn("iOutputTaxPercent", CTranslator.Translate("PageStock" + "_" + "4BBF25E9", "DDV %"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn20.Width = 65;
			cDataGridViewTextBoxColumn20.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn20);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn21 = new CDataGridViewTextBoxColumn("iOutputTaxTotal", CTranslator.Translate("PageStock" + "_" + "4BBF25EC", "Vred. DDV"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn21.Width = 65;
			cDataGridViewTextBoxColumn21.m_bSortable = true;
			cDataGridViewTextBoxColumn21.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn21);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn22 = new CDataGridViewTextBoxColumn("iValue", CTranslator.Translate("PageStock" + "_" + "4BBF25F0", "MP cena"), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn22.Width = 65;
			cDataGridViewTextBoxColumn22.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn22);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn23 = new CDataGridViewTextBoxColumn("iTotal", CTranslator.Translate("PageStock" + "_" + "4BBF25F3", "Vred. zal."), typeof(decimal), "N2");
			cDataGridViewTextBoxColumn23.Width = 70;
			cDataGridViewTextBoxColumn23.m_bSortable = true;
			cDataGridViewTextBoxColumn23.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn23);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn24 = new CDataGridViewTextBoxColumn("iTotalDiff", CTranslator.Translate("PageStock" + "_" + "4E1BFC0F", "Razlika v prod. vred. zal.") + " [S]", typeof(decimal), "N2");
			cDataGridViewTextBoxColumn24.Width = 95;
			cDataGridViewTextBoxColumn24.m_bSortable = true;
			cDataGridViewTextBoxColumn24.m_bSummary = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn24);
			m_pCompany = new CComboBox();
			m_pLayout["pCompany"].Controls.Add(m_pCompany);
			m_pCompany.ValueChanged += OnValueChanged;
			m_pOffice = new CComboBox();
			m_pLayout["pOffice"].Controls.Add(m_pOffice);
			m_pOffice.ValueChanged += OnValueChanged;
			m_pStorage = new CComboBox();
			m_pLayout["pStorage"].Controls.Add(m_pStorage);
			m_pStorage.ValueChanged += OnValueChanged;
			m_pDate = new CDateTimePicker();
			// The date filter defaults to the date and time at which the page was constructed.
			DateTime date = (m_pDate.Value = DateTime.Now);
			m_pDate.ValueChanged += OnValueChanged;
			m_pLayout["pDate"].Controls.Add(m_pDate);
			m_iItem = null;
			m_pItemSearch = new CTextBox(typeof(string));
			m_pLayout["pItemSearch"].Controls.Add(m_pItemSearch);
			m_pItemSearch.LostFocus += OnLostFocus;
			m_pSupplierSearch = new CTextBox(typeof(string));
			m_pLayout["pSupplierSearch"].Controls.Add(m_pSupplierSearch);
			m_pSupplierSearch.LostFocus += OnLostFocus;
			m_pOldGroup = new CTextBox(typeof(string));
			m_pLayout["pOldGroup"].Controls.Add(m_pOldGroup);
			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate("PageStock" + "_" + "REFRESH", "Osveži");
			((CButton)m_pRefresh).Submit += OnSubmit;
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);
			m_pStockOptions = new Hashtable();
			CCheckBox cCheckBox = new CCheckBox();
			m_pLayout["pStockOptions[bItems]"].Controls.Add(cCheckBox);
			cCheckBox.ValueChanged += OnValueChanged;
			m_pStockOptions["bItems"] = cCheckBox;
			CCheckBox cCheckBox2 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupByOldGroups]"].Controls.Add(cCheckBox2);
			cCheckBox2.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupByOldGroups"] = cCheckBox2;
			CCheckBox cCheckBox3 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupByGroups]"].Controls.Add(cCheckBox3);
			cCheckBox3.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupByGroups"] = cCheckBox3;
			CCheckBox cCheckBox4 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupByTaxes]"].Controls.Add(cCheckBox4);
			cCheckBox4.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupByTaxes"] = cCheckBox4;
			CCheckBox cCheckBox5 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupBySuppliers]"].Controls.Add(cCheckBox5);
			cCheckBox5.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupBySuppliers"] = cCheckBox5;
			CCheckBox cCheckBox6 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupByOffices]"].Controls.Add(cCheckBox6);
			cCheckBox6.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupByOffices"] = cCheckBox6;
			CCheckBox cCheckBox7 = new CCheckBox();
			m_pLayout["pStockOptions[bGroupByStorages]"].Controls.Add(cCheckBox7);
			cCheckBox7.ValueChanged += OnValueChanged;
			m_pStockOptions["bGroupByStorages"] = cCheckBox7;
			for (num = 0; num < 20; num++)
			{
				CCheckBox cCheckBox8 = new CCheckBox();
				m_pLayout["pStockOptions[bGroupByGroupsProperties][" + num + "]"].Controls.Add(cCheckBox8);
				cCheckBox8.ValueChanged += OnValueChanged;
				// The option key has the form bGroupByGroupsProperties[n], not the layout id form
				// pStockOptions[bGroupByGroupsProperties][n]. Code reading m_pStockOptions has to
				// use this key.
				m_pStockOptions["bGroupByGroupsProperties[" + num + "]"] = cCheckBox8;
			}
			m_pExportType = new CComboBox();
			m_pExportType.ValueChanged += OnValueChanged;
			m_pLayout["pExportType"].Controls.Add(m_pExportType);
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageStock" + "_" + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportXML, "XML"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
			// Starts on the null prompt entry, so Export refuses to run until a type is chosen.
			m_pExportType.SelectedIndex = 0;
			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate("PageStock" + "_" + "EXPORT", "Izvoz");
			((CButton)m_pExport).Submit += OnSubmit;
			m_pLayout["pExport"].Controls.Add(m_pExport);
			CPanel cPanel = new CPanel();
			cPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			m_pShortcutsContainer = cPanel;
			FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
			flowLayoutPanel.Dock = DockStyle.Fill;
			cPanel["pShortcuts"].Controls.Add(flowLayoutPanel);
			// F5 is also caught in OnKeyDown, which calls SelectItem.
			CWndManager.Instance.AddShortcutButton(flowLayoutPanel, Keys.F5, CTranslator.Translate("PageStock" + "_" + "ITEMSMALL", "artikel"));
			flag = true;
		}
		catch (Exception ex)
		{
			// Every method in this class handles errors the same way. The message, both stack
			// traces and the debug report are logged, written, mailed and shown, and the exception
			// is never rethrown. Setting flag keeps the finally block from disposing the page.
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	/// <summary>
	/// The page is created on first access and kept in m_pInstance. OnPageRemoved does not reset
	/// it.
	/// </summary>
	public static CPageStock Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageStock();
				}
			}
			catch (Exception ex)
			{
				string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(error);
				CDebug.Write(error);
				CDebug.SendMail("Debug report", error);
				CDebug.Show(error, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			// The shared Print button is shown after the base setup. OnSubmit handles its clicks
			// only while this page is selected.
			CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	public void Print(PrintType pType, [MarshalAs(UnmanagedType.U1)] bool bFetchData)
	{
		try
		{
			// Printer output goes through the preview dialog, which calls PrintCallBack with
			// bFetchData packed as its single argument.
			if (pType == PrintType.Printer)
			{
				object[] pArguments = new object[1] { bFetchData };
				CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pArguments);
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
				// Grid and export output call the overload directly, and the builder passed by ref
				// is not read afterwards.
				StringBuilder result = null;
				Print(pType, bFetchData, ref result);
			}
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs EventArgs)
	{
		try
		{
			// OnSubmit also receives clicks from the shared toolbar Print button, so it acts only
			// while this page is the selected page of its parent. The object cast makes this a
			// reference comparison.
			if (m_pParent == null || (object)m_pParent.SelectedPage != this)
			{
				return;
			}
			// Print and export pass false for bFetchData, so they work on the data the last
			// Refresh loaded. Only Refresh passes true.
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				Print(PrintType.Printer, false);
			}
			if (sender == m_pRefresh)
			{
				Print(PrintType.DataGrid, true);
			}
			if (sender == m_pExport)
			{
				// The first export entry holds a null value as its prompt. Returning here also
				// skips base.OnSubmit.
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PageStock" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}
				// Every other export entry holds a PrintType value, so this cast holds for the
				// items added in the constructor.
				Print((PrintType)m_pExportType.m_pValue, false);
			}
			// This runs for every sender, including the context menu items, after this page's own
			// buttons are handled.
			base.OnSubmit(sender, EventArgs);
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// KeyDown is subscribed on the window manager, so it arrives for every page. Keys are
			// ignored while another page is selected or once another handler has set Handled.
			if (e.Handled || m_pParent == null || (object)m_pParent.SelectedPage != this)
			{
				return;
			}
			switch (e.KeyCode)
			{
			case Keys.Return:
				// Enter in the group text box is only marked handled, so nothing else acts on it.
				// That box has no lookup of its own and no change handler.
				if (m_pOldGroup.Focused)
				{
					e.Handled = true;
				}
				if (m_pSupplierSearch.Focused)
				{
					SelectSupplier();
					e.Handled = true;
				}
				if (m_pItemSearch.Focused)
				{
					SelectItem();
					e.Handled = true;
				}
				break;
			// F5 selects an item whichever control has focus. It pairs with the F5 shortcut button
			// added at the end of the constructor.
			case Keys.F5:
				SelectItem();
				e.Handled = true;
				break;
			}
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	public void OnLostFocus(object sender, EventArgs EventArgs)
	{
		try
		{
			// Only a null or empty text clears the selected item id. Any other edit leaves m_iItem
			// unchanged here.
			if (sender == m_pItemSearch && (m_pItemSearch.m_pValue == null || m_pItemSearch.m_pValue.Equals("")))
			{
				m_iItem = null;
			}
			// Same rule for the supplier: only a null or empty text clears m_iSupplier.
			if (sender == m_pSupplierSearch && (m_pSupplierSearch.m_pValue == null || m_pSupplierSearch.m_pValue.Equals("")))
			{
				m_iSupplier = null;
			}
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	public void OnPageRemoved(object sender, EventArgs EventArgs)
	{
		try
		{
			// The instance stays in m_pInstance after the page is removed, so the fetched document
			// and grid rows are dropped here. When the page is shown again, the grid stays empty
			// until Refresh.
			m_pRStock = new CCommunicationDocument();
			m_pDataGrid.Rows.Clear();
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
	}

	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				// Kept in finally so the base disposal runs even if ReleaseResources throws.
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(disposing);
		}
	}
}
