/*
 * Builds and runs a stock report page with a filter panel, grouping check boxes and a read-only
 * grid. The filter panel covers company, office, storage, group, item, supplier, old group and
 * date. Filter combos are filled by one-command server requests through Get. Refresh sends one
 * combined request and caches the reply in m_pRStock; Print then merges the cached Stock rows into
 * per-item lines, groups them by the chosen options and sorts them by group key. The same lines
 * feed the grid, an HTML report for the print preview (through the static PrintCallBack) or a CSV,
 * TXT or XML file. The grid's context menu turns selected rows into a cashier document or a
 * storage transfer, looking storages and offices up in the tables InitializeOffices and
 * InitializeStorages fill.
 */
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
	/// One of the 20 group-property filter slots. It holds the property it shows (m_iProperty, null
	/// for an empty slot), that property's XML, the layout row that is shown or hidden, the row's
	/// title label and its value combo. The constructor builds all 20 with no property, and
	/// InitializeGroupProperties hides every slot whose m_iProperty is null.
	/// </summary>
	public class TGroupProperty
	{
		public ValueType m_iProperty;

		public XmlElement m_pXmlProperty;

		/// <summary>
		/// The layout row pGroupPropertyContainer[i]; its m_bVisible is what
		/// InitializeGroupProperties switches.
		/// </summary>
		public CPanel.Element m_pContainer;

		public Label m_pTitle;

		public CComboBox m_pValue;
	}

	/// <summary>
	/// The single page instance, set by the first constructor call; Instance creates it on demand
	/// and PrintCallBack renders through it.
	/// </summary>
	public static CPageStock m_pInstance;

	/// <summary>
	/// The layout built from the markup in the constructor; m_pLayout[id] returns the cell with
	/// that id, and controls are placed into that cell's Controls.
	/// </summary>
	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	public CComboBox m_pCompany;

	public CComboBox m_pOffice;

	public CComboBox m_pStorage;

	public CDateTimePicker m_pDate;

	/// <summary>
	/// Item filter as an int id, or null for all items. SelectItem sets it, and OnLostFocus clears
	/// it when the search text is emptied. Typed text alone does not change it.
	/// </summary>
	public ValueType m_iItem;

	public CTextBox m_pItemSearch;

	public CTextBox m_pSupplierSearch;

	/// <summary>
	/// Supplier filter as a partner id, or null. SelectSupplier sets it, and OnLostFocus clears it
	/// when the box is emptied; Print compares it with the partner of each item's last goods
	/// receipt.
	/// </summary>
	public ValueType m_iSupplier;

	/// <summary>
	/// Free-text filter on the item's sOldGroup attribute, matched in Print as a trimmed,
	/// case-insensitive substring; Enter in it is only swallowed by OnKeyDown.
	/// </summary>
	public CTextBox m_pOldGroup;

	public CButton m_pRefresh;

	public CComboBox m_pExportType;

	public CButton m_pExport;

	/// <summary>
	/// Option check boxes by key: bItems, bGroupByOldGroups, bGroupByGroups, bGroupByTaxes,
	/// bGroupBySuppliers, bGroupByOffices, bGroupByStorages and bGroupByGroupsProperties[0] to
	/// [19].
	/// </summary>
	public Hashtable m_pStockOptions;

	public ContextMenuStrip m_pMenu;

	/// <summary>
	/// Storages listed in the storage combo, keyed by boxed int iStorage from CXml.XmlToObj and
	/// rebuilt by InitializeStorages. CreateShift resolves a row's storage here, so only a listed
	/// storage can be the source of a transfer.
	/// </summary>
	public Hashtable m_pStorages;

	/// <summary>
	/// Offices listed in the office combo, keyed by boxed int iOffice; InitializeStorages drops
	/// every storage whose office is not a key here.
	/// </summary>
	public Hashtable m_pOffices;

	public CComboBox m_pGroup;

	/// <summary>
	/// Groups by int iGroup, rebuilt by InitializePage; a non-empty table shows the group filter
	/// row.
	/// </summary>
	public Hashtable m_pGroups;

	/// <summary>
	/// The 20 slots, indexed 0 to 19 to match the layout ids, option check boxes and grid columns
	/// of the same index.
	/// </summary>
	public readonly Dictionary<int, TGroupProperty> m_pGroupProperties = new Dictionary<int, TGroupProperty>();

	public Hashtable m_pGroupsProperties;

	public Hashtable m_pGroupsPropertiesValues;

	/// <summary>
	/// Last stock reply; Print without a fetch (print, export) reuses it. A fresh document has an
	/// empty Packet, which InitializePage reads as no data yet.
	/// </summary>
	public CCommunicationDocument m_pRStock;

	/// <summary>
	/// Item elements of the last reply, keyed by their iItem attribute text rather than an int, so
	/// a lookup must pass the id through CXml.ObjToXml, as CreateShift does.
	/// </summary>
	public Hashtable m_pItems;

	/// <summary>
	/// What Print produces. DataGrid is 1 and the others follow as 2 to 5; the export combo stores
	/// the three export values as its item values, and OnSubmit casts the selected one back.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer,
		ExportCSV,
		ExportTXT,
		ExportXML
	}

	/// <summary>
	/// Builds the page once: layout, context menu, grid columns, filter controls, option boxes and
	/// shortcut bar. Most controls send ValueChanged to OnValueChanged and Submit to OnSubmit,
	/// where the sender decides the action.
	/// </summary>
	public CPageStock()
	{
		// flag tells the finally block that the constructor finished or reported its error; it
		// stays false only when the catch block itself throws, and only then is the page disposed.
		bool flag = false;
		try
		{
			// A second construction returns here with nothing built, leaving m_pInstance as the
			// page in use.
			if (m_pInstance != null)
			{
				flag = true;
				return;
			}
			// Set before any control is built, so m_pInstance already refers to this page even if
			// a later step throws.
			m_pInstance = this;
			BackColor = Color.White;
			Text = CTranslator.Translate("PageStock" + "_" + "4BBF1D9E", "Zaloga art.");
			// The window manager's KeyDown reaches this handler whatever page is shown, which is
			// why OnKeyDown checks that this page is selected.
			CWndManager.Instance.KeyDown += OnKeyDown;
			PageRemoved += OnPageRemoved;
			m_pRStock = new CCommunicationDocument();
			m_pGroups = new Hashtable();
			m_pLayout = new CPanel();
			// The markup is a table with an id on every cell that later receives a control; each
			// id used with m_pLayout[...] below must appear here, and translated labels are
			// escaped with CXml.Escape before going in.
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<table><tr height=\"*\"><td width=\"240px\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "COMPANY", "Podjetje")) + "</td><td width=\"140px\" id=\"pCompany\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "OFFICE", "Poslovalnica")) + "</td><td width=\"140px\" id=\"pOffice\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "STORAGE", "Skladišče")) + "</td><td width=\"140px\" id=\"pStorage\"></td></tr><tr height=\"22px\" id=\"pGroupContainer\"><td width=\"*\">" + CTranslator.Translate("PageStock" + "_" + "5344EAF6", "Skupina") + "</td><td width=\"140px\" id=\"pGroup\"></td></tr>");
			int num;
			// Twenty hidden rows for group-property filters, with ids pGroupPropertyContainer[i],
			// pGroupProperty[i] and pGroupPropertyValue[i]. The count 20 is repeated in every loop
			// that uses these ids and must stay equal in all of them.
			for (num = 0; num < 20; num++)
			{
				stringBuilder.Append("<tr height=\"22px\" style=\"display: none\" id=\"pGroupPropertyContainer[" + num + "]\"><td width=\"*\" id=\"pGroupProperty[" + num + "]\"></td><td width=\"140px\" id=\"pGroupPropertyValue[" + num + "]\"></td></tr>");
			}
			stringBuilder.Append("<tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "ITEM", "Artikel")) + "</td><td width=\"140px\" id=\"pItemSearch\"></td></tr><tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "SUPPLIER", "Dobavitelj")) + "</td><td width=\"140px\" id=\"pSupplierSearch\"></td></tr><tr height=\"21px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "GROUP", "Grupa")) + "</td><td width=\"140px\" id=\"pOldGroup\"></td></tr><tr height=\"22px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "DATE", "Datum")) + "</td><td width=\"140px\" id=\"pDate\"></td></tr><tr height=\"20px\"><td width=\"80px\" id=\"pRefresh\"></td></tr><tr height=\"20px\"><td></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D4", "Prikazuj artikle")) + "</td><td width=\"*\" id=\"pStockOptions[bItems]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D8", "Loči po grupah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByOldGroups]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4D9", "Loči po skupinah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByGroups]\" style=\"padding-left: 10px\"></td></tr>");
			// Twenty option rows for grouping by a group property; their titles start empty, and
			// InitializeGroupProperties hides each row whose slot holds no property.
			for (num = 0; num < 20; num++)
			{
				stringBuilder.Append("<tr height=\"20px\" id=\"pStockOptionsContainer[bGroupByGroupsProperties][" + num + "]\"><td width=\"150px\" id=\"pStockOptionsTitle[bGroupByGroupsProperties][" + num + "]\">" + "" + "</td><td width=\"*\" id=\"pStockOptions[bGroupByGroupsProperties][" + num + "]\" style=\"padding-left: 10px\"></td></tr>");
			}
			// The office and storage grouping rows start hidden; InitializeScreen shows them only
			// while no office or storage is chosen, and Print treats a hidden option as off.
			stringBuilder.Append("<tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4DC", "Loči po davčnih stopnjah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByTaxes]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BD0C4DF", "Loči po dobaviteljih")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupBySuppliers]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\" style=\"display: none\" id=\"pGroupByOfficesContainer\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "5140FBF8", "Loči po poslovalnicah")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByOffices]\" style=\"padding-left: 10px\"></td></tr><tr height=\"20px\" style=\"display: none\" id=\"pGroupByStoragesContainer\"><td width=\"150px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "5140FC58", "Loči po skladiščih")) + "</td><td width=\"*\" id=\"pStockOptions[bGroupByStorages]\" style=\"padding-left: 10px\"></td></tr></table></td></tr><tr height=\"20px\"><td width=\"*\"><table><tr height=\"*\"><td width=\"90px\">" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "EXPORTDATA", "Izvoz podatkov")) + "</td><td width=\"80px\" id=\"pExportType\"></td><td width=\"50px\" id=\"pExport\"></td></tr></table></td></tr></table></td><td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td></tr></table>");
			m_pLayout.Initialize(stringBuilder.ToString());
			Controls.Add(m_pLayout);
			// Context menu of the grid. It has three document-creation items whose choices
			// OnDropDownOpening builds, the item card, and a Display submenu with two column
			// toggles. OnSubmit dispatches on these Name values.
			m_pMenu = new ContextMenuStrip();
			CToolStripMenuItem cToolStripMenuItem = new CToolStripMenuItem();
			cToolStripMenuItem.Name = "OpenCashierReceipt";
			cToolStripMenuItem.Text = CTranslator.Translate("PageStock" + "_" + "4EE5FCBE", "Kreiraj račun");
			cToolStripMenuItem.Submit += OnSubmit;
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
			// Display has no Submit handler of its own; only its two sub-items act.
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
			// Each slot gets a value combo in its cell, plus its layout row and title label;
			// m_iProperty starts null, which keeps the slot hidden.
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
			// Read-only, multi-select grid carrying the context menu. Columns are addressed by
			// name throughout (Cells["iItem"] and so on), so the names given below must match
			// those used in Print, AddGroupRow and the menu actions.
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.MultiSelect = true;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// Office and storage id columns stay hidden until Print groups by them; they hold
			// boxed int ids, which CreateShift reads to find a row's storage.
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn = new CDataGridViewTextBoxColumn("iOffice", CTranslator.Translate("PageStock" + "_" + "5141025F", "Poslovalnica"), typeof(int), null);
			cDataGridViewTextBoxColumn.Width = 200;
			cDataGridViewTextBoxColumn.Visible = false;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn);
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn2 = new CDataGridViewTextBoxColumn("iStorage", CTranslator.Translate("PageStock" + "_" + "51410259", "Skladišče"), typeof(int), null);
			cDataGridViewTextBoxColumn2.Width = 160;
			cDataGridViewTextBoxColumn2.Visible = false;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn2);
			// Hidden item id; rows without it are group total rows, which SelectedRows and the
			// item card skip.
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
			// Despite its name this column receives the group title string, not the id.
			CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn10 = new CDataGridViewTextBoxColumn("iGroup", CTranslator.Translate("PageStock" + "_" + "5344F91A", "Skupina"), typeof(string), null);
			cDataGridViewTextBoxColumn10.Width = 80;
			cDataGridViewTextBoxColumn10.m_bSortable = true;
			m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn10);
			// One column per group-property slot, named iGroupProperty[i] and shown by
			// InitializeGroupProperties only for a used slot.
			for (num = 0; num < 20; num++)
			{
				CDataGridViewTextBoxColumn cDataGridViewTextBoxColumn11 = new CDataGridViewTextBoxColumn("iGroupProperty[" + num + "]", "", typeof(string), null);
				cDataGridViewTextBoxColumn11.Width = 80;
				cDataGridViewTextBoxColumn11.m_bSortable = true;
				m_pDataGrid.Columns.Add(cDataGridViewTextBoxColumn11);
			}
			// The amount and the last purchase price show four decimals, the money values two.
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
			// The report date defaults to now; Print asks for booked goods receipts up to the end
			// of this day through CDate.EndOfDate.
			DateTime date = (m_pDate.Value = DateTime.Now);
			m_pDate.ValueChanged += OnValueChanged;
			m_pLayout["pDate"].Controls.Add(m_pDate);
			m_iItem = null;
			// Item search text; its id changes only through SelectItem (Enter or F5) or is cleared
			// on losing focus when emptied.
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
			// The option boxes are stored by key in m_pStockOptions. Print reads them only when it
			// runs, so ticking one takes effect at the next refresh, print or export.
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
				m_pStockOptions["bGroupByGroupsProperties[" + num + "]"] = cCheckBox8;
			}
			// The first entry has a null value and only prompts; OnSubmit refuses to export while
			// it is selected.
			m_pExportType = new CComboBox();
			m_pExportType.ValueChanged += OnValueChanged;
			m_pLayout["pExportType"].Controls.Add(m_pExportType);
			m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageStock" + "_" + "SELECTEXPORTTYPE", "Izberite tip izvoza")));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportXML, "XML"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportTXT, "TXT"));
			m_pExportType.Items.Add(new CComboBoxItem(PrintType.ExportCSV, "CSV"));
			m_pExportType.SelectedIndex = 0;
			m_pExport = new CButton();
			m_pExport.Text = CTranslator.Translate("PageStock" + "_" + "EXPORT", "Izvoz");
			((CButton)m_pExport).Submit += OnSubmit;
			m_pLayout["pExport"].Controls.Add(m_pExport);
			CPanel cPanel = new CPanel();
			// Shortcut bar for this page with an F5 button labelled for items; OnKeyDown handles
			// F5 itself.
			cPanel.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
			m_pShortcutsContainer = cPanel;
			FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
			flowLayoutPanel.Dock = DockStyle.Fill;
			cPanel["pShortcuts"].Controls.Add(flowLayoutPanel);
			CWndManager.Instance.AddShortcutButton(flowLayoutPanel, Keys.F5, CTranslator.Translate("PageStock" + "_" + "ITEMSMALL", "artikel"));
			flag = true;
		}
		catch (Exception ex)
		{
			// The error text combines the exception's message and stack with the current stack. It
			// goes to CDebug.Debug, CDebug.Write, CDebug.SendMail and an error box from
			// CDebug.Show. The same block ends most methods here, so a failure is reported instead
			// of propagating to the caller.
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
			flag = true;
		}
		finally
		{
			// Reached with flag false only when the error handling itself threw.
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Called from Dispose(true) before the base class disposes the page.
	/// </summary>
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
	/// Creates the page on first use. Because the constructor stores m_pInstance itself and catches
	/// its own errors, this returns that page even when its construction reported an error.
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

	/// <summary>
	/// After the base toolbar setup, shows the Print toolbar button, whose Submit reaches OnSubmit
	/// as a print request.
	/// </summary>
	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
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

	/// <summary>
	/// Printer output goes through the print preview: PrintCallBack is stored with bFetchData as
	/// its only argument, and the dialog calls back to build the HTML. The other types run the full
	/// overload directly, and its result is not used afterwards.
	/// </summary>
	public void Print(PrintType pType, [MarshalAs(UnmanagedType.U1)] bool bFetchData)
	{
		try
		{
			if (pType == PrintType.Printer)
			{
				// PrintCallBack reads element 0 of this array as the bool.
				object[] pArguments = new object[1] { bFetchData };
				CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pArguments);
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
			}
			else
			{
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

	/// <summary>
	/// Dispatches by sender: the toolbar Print button, Refresh, Export and the context-menu items.
	/// The sender checks are separate ifs, and base.OnSubmit runs afterwards in every case except
	/// the early returns.
	/// </summary>
	public override void OnSubmit(object sender, EventArgs EventArgs)
	{
		try
		{
			// Submits are ignored while another page is selected.
			if (m_pParent == null || (object)m_pParent.SelectedPage != this)
			{
				return;
			}
			if (sender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
			{
				// Printing reuses the cached reply (bFetchData false); only Refresh fetches.
				Print(PrintType.Printer, false);
			}
			if (sender == m_pRefresh)
			{
				// Refresh is the only place data is fetched; the grid then shows the new reply
				// filtered by the current controls.
				Print(PrintType.DataGrid, true);
			}
			if (sender == m_pExport)
			{
				if (m_pExportType.m_pValue == null)
				{
					CDebug.Show(CTranslator.Translate("PageStock" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
					return;
				}
				// The combo item values are the PrintType values added in the constructor, so the
				// cast gives ExportXML, ExportTXT or ExportCSV.
				Print((PrintType)m_pExportType.m_pValue, false);
			}
			// the list's context menu (and the choices its document-creation items offer, which
			// carry their item's name)
			CToolStripMenuItem pMenuItem = sender as CToolStripMenuItem;
			// Top-level menu items pass the first test; submenu entries, Display's toggles and the
			// choices from OnDropDownOpening, pass through having an OwnerItem.
			if (pMenuItem != null && (m_pMenu.Items.Contains(pMenuItem) || pMenuItem.OwnerItem != null))
			{
				switch (pMenuItem.Name)
				{
				case "OpenCashierReceipt":
					// A choice's m_pData is the cashier id; OpenCashier treats null as the cash
					// register page's current cashier.
					OpenCashier(CCommon.DOCUMENT_RECEIPT, pMenuItem.m_pData as ValueType);
					break;
				case "OpenCashierPackingList":
					OpenCashier(CCommon.DOCUMENT_PACKINGLIST, pMenuItem.m_pData as ValueType);
					break;
				case "OpenCashierShift":
					// A transfer choice's m_pData is the target storage id; null creates a
					// transfer without a target.
					CreateShift(pMenuItem.m_pData as ValueType);
					break;
				case "ItemsCard":
					// The item card of the current line's item.
					if (m_pDataGrid.CurrentRow != null && m_pDataGrid.CurrentRow.Cells["iItem"].Value != null)
					{
						CPageItemsCards.Instance.m_iItem = m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
						CPageItemsCards.Instance.InitializeItem();
						CWndManager.Instance.SelectPage(CPageItemsCards.Instance);
					}
					break;
				case "DisplayBarcodes":
					// Flips the column's visibility and copies the result into the item's check
					// mark.
					m_pDataGrid.Columns["sBarcodes"].Visible = !m_pDataGrid.Columns["sBarcodes"].Visible;
					pMenuItem.Checked = m_pDataGrid.Columns["sBarcodes"].Visible;
					break;
				case "DisplayInternalTitle":
					m_pDataGrid.Columns["sInternalTitle"].Visible = !m_pDataGrid.Columns["sInternalTitle"].Visible;
					pMenuItem.Checked = m_pDataGrid.Columns["sInternalTitle"].Visible;
					break;
				}
			}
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

	/// <summary>
	/// Handles page-wide keys. Enter confirms the focused search box, and F5 opens item selection
	/// from anywhere on the page. Events already handled elsewhere, and keys while another page is
	/// selected, are left alone.
	/// </summary>
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (e.Handled || m_pParent == null || (object)m_pParent.SelectedPage != this)
			{
				return;
			}
			switch (e.KeyCode)
			{
			case Keys.Return:
				// Enter in the old group box is only swallowed; its text takes effect at the next
				// refresh.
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

	/// <summary>
	/// Emptying a search box clears its chosen id. Text typed but not confirmed with Enter leaves
	/// the previous id in place, and Print filters by the id, not the text.
	/// </summary>
	public void OnLostFocus(object sender, EventArgs EventArgs)
	{
		try
		{
			if (sender == m_pItemSearch && (m_pItemSearch.m_pValue == null || m_pItemSearch.m_pValue.Equals("")))
			{
				m_iItem = null;
			}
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

	/// <summary>
	/// Fills the company, office, storage and group filters (GetCompanies, GetOffices, GetStorages,
	/// GetGroups), keeping what was chosen while it is still listed. The grid is filled by Refresh.
	/// </summary>
	public override void InitializePage()
	{
		try
		{
			base.InitializePage();
			// Events are off while the combos are refilled, so clearing and re-selecting does not
			// run OnValueChanged and reload offices and storages midway; the two helpers below
			// keep the flag as they find it.
			m_pCompany.m_bEventsDisabled = true;
			m_pOffice.m_bEventsDisabled = true;
			m_pStorage.m_bEventsDisabled = true;
			m_pGroup.m_bEventsDisabled = true;
			// The current company and group are kept by value and set again after their lists are
			// rebuilt.
			object iCompany = m_pCompany.m_pValue;
			object iGroup = m_pGroup.m_pValue;
			m_pCompany.Items.Clear();
			// Each combo starts with an empty entry whose null value means no filter.
			m_pCompany.Items.Add(new CComboBoxItem(null, ""));
			foreach (XmlElement pCompany in Get("GetCompanies", "Company", null, null))
			{
				m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iCompany")), pCompany.GetAttribute("sTitle")));
			}
			m_pCompany.m_pValue = iCompany;
			// Offices before storages, since InitializeStorages keeps only storages of offices in
			// m_pOffices.
			InitializeOffices();
			InitializeStorages();
			// m_pGroups is rebuilt here, before InitializeScreen reads its count.
			m_pGroups = new Hashtable();
			m_pGroup.Items.Clear();
			m_pGroup.Items.Add(new CComboBoxItem(null, ""));
			foreach (XmlElement pGroup in Get("GetGroups", "Group", null, null))
			{
				m_pGroups[CXml.XmlToObj(typeof(int), pGroup.GetAttribute("iGroup"))] = pGroup;
				m_pGroup.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pGroup.GetAttribute("iGroup")), pGroup.GetAttribute("sTitle")));
			}
			m_pGroup.m_pValue = iGroup;
			m_pCompany.m_bEventsDisabled = false;
			m_pOffice.m_bEventsDisabled = false;
			m_pStorage.m_bEventsDisabled = false;
			m_pGroup.m_bEventsDisabled = false;
			// Items are shown unless the user asked for the group totals only.
			if (m_pRStock["Packet"] == null || !m_pRStock["Packet"].HasChildNodes)
			{
				(m_pStockOptions["bItems"] as CCheckBox).Checked = true;
			}
			InitializeGroupProperties();
			InitializeScreen();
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
	/// The offices of the chosen company (every office for none); m_pOffices keeps them by iOffice.
	/// </summary>
	private void InitializeOffices()
	{
		// Saves the caller's events flag and restores it at the end, so a call from InitializePage
		// leaves events off and a call from OnValueChanged turns them back on.
		bool bEventsDisabled = m_pOffice.m_bEventsDisabled;
		m_pOffice.m_bEventsDisabled = true;
		object iOffice = m_pOffice.m_pValue;
		m_pOffices = new Hashtable();
		m_pOffice.Items.Clear();
		m_pOffice.Items.Add(new CComboBoxItem(null, ""));
		// Offices of the chosen company; with no company chosen, the null value is sent as the
		// filter.
		foreach (XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
		{
			m_pOffices[CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"))] = pOffice;
			m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice")), pOffice.GetAttribute("sTitle")));
		}
		// The previous office stays chosen only if it is still listed. For example, office 3 under
		// a newly chosen company that lacks it becomes no office, and InitializeScreen then shows
		// the office grouping row.
		m_pOffice.m_pValue = iOffice != null && m_pOffices.ContainsKey(iOffice) ? iOffice : null;
		m_pOffice.m_bEventsDisabled = bEventsDisabled;
	}

	/// <summary>
	/// The storages of the chosen office (of the listed offices for none); m_pStorages keeps them by
	/// iStorage.
	/// </summary>
	private void InitializeStorages()
	{
		bool bEventsDisabled = m_pStorage.m_bEventsDisabled;
		m_pStorage.m_bEventsDisabled = true;
		object iStorage = m_pStorage.m_pValue;
		m_pStorages = new Hashtable();
		m_pStorage.Items.Clear();
		m_pStorage.Items.Add(new CComboBoxItem(null, ""));
		// Asks for the storages of the chosen office, sending the null value when none is chosen.
		foreach (XmlElement pStorage in Get("GetStorages", "Storage", "iOffice", m_pOffice.m_pValue))
		{
			object iStorageOffice = CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iOffice"));
			// A storage whose office is not listed is skipped, which is how the company filter
			// reaches this list: with a company chosen and no office, storages in other companies'
			// offices are still left out.
			if (iStorageOffice == null || !m_pOffices.ContainsKey(iStorageOffice))
			{
				continue;
			}
			m_pStorages[CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage"))] = pStorage;
			m_pStorage.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iStorage")), pStorage.GetAttribute("sTitle")));
		}
		// Same keep rule as for the office: the previous storage survives only if it is among the
		// new keys.
		m_pStorage.m_pValue = iStorage != null && m_pStorages.ContainsKey(iStorage) ? iStorage : null;
		m_pStorage.m_bEventsDisabled = bEventsDisabled;
	}

	/// <summary>
	/// The group property slots, their grouping options and their columns show only when a slot
	/// holds a property; the items carry no property values, so none is filled here.
	/// </summary>
	private void InitializeGroupProperties()
	{
		for (int i = 0; i < 20; i++)
		{
			// A slot is used when it holds a property id; its layout row, its grouping option row
			// and its grid column are shown or hidden together.
			bool bUsed = m_pGroupProperties[i].m_iProperty != null;
			m_pGroupProperties[i].m_pContainer.m_bVisible = bUsed;
			m_pLayout["pStockOptionsContainer[bGroupByGroupsProperties][" + i + "]"].m_bVisible = bUsed;
			m_pDataGrid.Columns["iGroupProperty[" + i + "]"].Visible = bUsed;
		}
	}

	/// <summary>
	/// The office and storage grouping is offered only when the stock of several offices or
	/// storages can be in the list; the group filter shows only when there are groups.
	/// </summary>
	private void InitializeScreen()
	{
		// Grouping by office only makes sense while no single office is chosen, and the same holds
		// for storages.
		m_pLayout["pGroupByOfficesContainer"].m_bVisible = m_pOffice.m_pValue == null;
		m_pLayout["pGroupByStoragesContainer"].m_bVisible = m_pStorage.m_pValue == null;
		m_pLayout["pGroupContainer"].m_bVisible = m_pGroups.Count > 0;
	}

	/// <summary>
	/// The rows (sElement) a one-command request (sCommand) answers, filtered by sAttribute = pValue
	/// when given; none when the request failed (Send has reported it).
	/// </summary>
	private static ArrayList Get(string sCommand, string sElement, string sAttribute, object pValue)
	{
		// Returning an empty list on failure lets callers iterate without a null check.
		ArrayList aRows = new ArrayList();
		CCommunicationDocument pRequest = new CCommunicationDocument();
		pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
		if (sAttribute != null)
		{
			// The filter attribute is added only when a name is given; its value goes through
			// CXml.ObjToXml.
			pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue));
		}
		// Every command carries the language from the registry.
		pRequest["Packet"][sCommand].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
		CCommunicationDocument pReply = Send(pRequest);
		if (pReply == null)
		{
			return aRows;
		}
		foreach (XmlNode pNode in pReply["Packet"].ChildNodes)
		{
			// Only direct children of Packet with the requested name count; other elements in the
			// reply are ignored.
			if (pNode is XmlElement && pNode.Name == sElement)
			{
				aRows.Add(pNode);
			}
		}
		return aRows;
	}

	private static CCommunicationDocument Send(CCommunicationDocument pRequest)
	{
		// All requests of this page go through here with the manager's session and timeouts. A
		// reply that is not a CCommunicationDocument becomes null, which every caller treats as
		// failure.
		return CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
	}

	/// <summary>
	/// One line of the report: the stock of an item (in an office or storage when grouped by them)
	/// with its values, and the keys of the groups it belongs to.
	/// </summary>
	private class TLine
	{
		/// <summary>
		/// Office and storage ids are set only when the line is split by them or the matching
		/// filter is chosen; otherwise they stay null and the line may sum several storages.
		/// </summary>
		public object m_iOffice;
		public object m_iStorage;
		public object m_iItem;
		/// <summary>
		/// The item's element from the reply, read for cipher, title, unit, retail price, tax and
		/// old group.
		/// </summary>
		public XmlElement m_pXmlItem;
		public string m_sSupplierTitle = "";
		public object m_iSupplier;
		/// <summary>
		/// Last purchase price without VAT. It is null when the item has no booked receipt or no
		/// price can be derived, which leaves the purchase and margin cells empty.
		/// </summary>
		public decimal? m_iInputValueNett;
		/// <summary>
		/// Sum of the amounts of the item's Stock rows that fall on this line.
		/// </summary>
		public decimal m_iAmount;
		public string m_sGroup = "";
		/// <summary>
		/// Group titles joined with " / ", empty when no grouping option is on; lines are sorted
		/// and totalled by this string.
		/// </summary>
		public string m_sGroupKey = "";
	}

	/// <summary>
	/// With bFetchData the stock is read again (GetStock of the chosen item and storage, with the
	/// storages, offices, items, groups, partners and the booked goods receipts for the last
	/// purchase price and supplier) into m_pRStock. The stock rows that pass the filters make the
	/// lines, grouped by the chosen options, which go to the grid (DataGrid), into pResult as HTML
	/// (Printer) or into a file (ExportCSV, ExportTXT, ExportXML).
	/// </summary>
	public void Print(PrintType pType, [MarshalAs(UnmanagedType.U1)] bool bFetchData, ref StringBuilder pResult)
	{
		try
		{
			// The fetch sends seven commands in one packet and replaces m_pRStock only when a
			// reply arrives; on failure the previous data and the grid stay as they were.
			if (bFetchData)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				XmlElement pGetStock = pRequest.CreateElement("GetStock");
				// Stock is requested for the chosen item and storage only; the company, office,
				// group, supplier and old-group filters are applied below in memory.
				pGetStock.SetAttribute("iItem", CXml.ObjToXml(m_iItem));
				pGetStock.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
				pRequest["Packet"].AppendChild(pGetStock);
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
				XmlElement pGetOffices = pRequest.CreateElement("GetOffices");
				pGetOffices.SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				pRequest["Packet"].AppendChild(pGetOffices);
				XmlElement pGetItems = pRequest.CreateElement("GetItems");
				pGetItems.SetAttribute("iItem", CXml.ObjToXml(m_iItem));
				pGetItems.SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				pRequest["Packet"].AppendChild(pGetItems);
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroups"));
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
				XmlElement pGetDocuments = pRequest.CreateElement("GetDocuments");
				// Booked goods receipts up to the end of the report date; below they serve only to
				// find each item's latest purchase price and supplier.
				pGetDocuments.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_ACCEPTANCE));
				pGetDocuments.SetAttribute("bBooked", CXml.ObjToXml(true));
				pGetDocuments.SetAttribute("pToDate", CXml.ObjToXml(CDate.EndOfDate(m_pDate.Value)));
				pRequest["Packet"].AppendChild(pGetDocuments);
				CCommunicationDocument pReply = Send(pRequest);
				if (pReply == null)
				{
					return;
				}
				m_pRStock = pReply;
			}
			// A reply without Packet is replaced by an empty document, so the loop below runs over
			// nothing and the output is empty.
			if (m_pRStock["Packet"] == null)
			{
				m_pRStock = new CCommunicationDocument();
			}

			// the registries of the reply
			Hashtable pStorages = new Hashtable();
			Hashtable pOffices = new Hashtable();
			Hashtable pGroups = new Hashtable();
			Hashtable pPartners = new Hashtable();
			m_pItems = new Hashtable();
			// the last booked goods receipt line of each item: its document and line
			Hashtable pInputs = new Hashtable();
			ArrayList aStock = new ArrayList();
			foreach (XmlNode pNode in m_pRStock["Packet"].ChildNodes)
			{
				XmlElement pElement = pNode as XmlElement;
				if (pElement == null)
				{
					continue;
				}
				switch (pElement.Name)
				{
				case "Stock":
					aStock.Add(pElement);
					break;
				case "Storage":
					pStorages[pElement.GetAttribute("iStorage")] = pElement;
					break;
				case "Office":
					pOffices[pElement.GetAttribute("iOffice")] = pElement;
					break;
				case "Item":
					m_pItems[pElement.GetAttribute("iItem")] = pElement;
					break;
				case "Group":
					pGroups[pElement.GetAttribute("iGroup")] = pElement;
					break;
				case "Partner":
					pPartners[pElement.GetAttribute("iPartner")] = pElement;
					break;
				case "Document":
					// Each Item line of a receipt competes for its iItem: the document with the
					// later pCreated wins, and on equal times the line met later replaces the
					// earlier. For example, receipts created on day 5 and then day 2 keep the
					// day-5 line. A receipt without a readable pCreated counts as the oldest.
					foreach (XmlNode pChild in pElement.ChildNodes)
					{
						XmlElement pLine = pChild as XmlElement;
						if (pLine == null || pLine.Name != "Item" || pLine.GetAttribute("iItem") == "")
						{
							continue;
						}
						XmlElement[] aLast = pInputs[pLine.GetAttribute("iItem")] as XmlElement[];
						if (aLast == null || Created(aLast[0]) <= Created(pElement))
						{
							pInputs[pLine.GetAttribute("iItem")] = new XmlElement[] { pElement, pLine };
						}
					}
					break;
				}
			}

			bool bItems = (m_pStockOptions["bItems"] as CCheckBox).Checked;
			// A hidden grouping option counts as off even when its box is ticked, for example
			// storage grouping after a storage has been chosen.
			bool bGroupByOffices = (m_pStockOptions["bGroupByOffices"] as CCheckBox).Checked && m_pLayout["pGroupByOfficesContainer"].m_bVisible;
			bool bGroupByStorages = (m_pStockOptions["bGroupByStorages"] as CCheckBox).Checked && m_pLayout["pGroupByStoragesContainer"].m_bVisible;
			string sOldGroup = m_pOldGroup.m_pValue as string;

			// the lines by item (and office/storage when grouped by them)
			Hashtable pLines = new Hashtable();
			ArrayList aLines = new ArrayList();
			foreach (XmlElement pStock in aStock)
			{
				// The office comes through the storage; stock rows whose item or storage is
				// missing from the reply are dropped.
				XmlElement pXmlStorage = pStorages[pStock.GetAttribute("iStorage")] as XmlElement;
				XmlElement pXmlOffice = pXmlStorage == null ? null : pOffices[pXmlStorage.GetAttribute("iOffice")] as XmlElement;
				XmlElement pXmlItem = m_pItems[pStock.GetAttribute("iItem")] as XmlElement;
				if (pXmlItem == null || pXmlStorage == null)
				{
					continue;
				}
				// company, office and storage filters
				if (m_pCompany.m_pValue != null && (pXmlOffice == null || pXmlOffice.GetAttribute("iCompany") != CXml.ObjToXml(m_pCompany.m_pValue)))
				{
					continue;
				}
				if (m_pOffice.m_pValue != null && pXmlStorage.GetAttribute("iOffice") != CXml.ObjToXml(m_pOffice.m_pValue))
				{
					continue;
				}
				if (m_pStorage.m_pValue != null && pXmlStorage.GetAttribute("iStorage") != CXml.ObjToXml(m_pStorage.m_pValue))
				{
					continue;
				}
				// item, group and old group filters
				if (m_iItem != null && pXmlItem.GetAttribute("iItem") != CXml.ObjToXml(m_iItem))
				{
					continue;
				}
				if (m_pGroup.m_pValue != null && pXmlItem.GetAttribute("iGroup") != CXml.ObjToXml(m_pGroup.m_pValue))
				{
					continue;
				}
				// The old group filter matches a trimmed, case-insensitive substring, so " ab "
				// matches an item whose sOldGroup is "CAB".
				if (sOldGroup != null && sOldGroup.Trim() != "" && pXmlItem.GetAttribute("sOldGroup").IndexOf(sOldGroup.Trim(), StringComparison.OrdinalIgnoreCase) < 0)
				{
					continue;
				}
				// the supplier is the partner of the item's last booked goods receipt
				XmlElement[] aInput = pInputs[pXmlItem.GetAttribute("iItem")] as XmlElement[];
				// The partner comes from the receipt's Partner child when that carries an
				// iPartner, else from the document's own iPartner attribute; an item without a
				// receipt gets an empty supplier.
				string sSupplier = aInput == null ? "" : aInput[0]["Partner"] != null && aInput[0]["Partner"].GetAttribute("iPartner") != "" ? aInput[0]["Partner"].GetAttribute("iPartner") : aInput[0].GetAttribute("iPartner");
				if (m_iSupplier != null && sSupplier != CXml.ObjToXml(m_iSupplier))
				{
					continue;
				}
				// The merge key is office/storage/item, with the office or storage part left empty
				// when not grouping by it. Item 7 in storages 1 and 2 gives "//7" twice without
				// storage grouping: one line with both amounts summed. With storage grouping it
				// gives "/1/7" and "/2/7".
				string sKey = (bGroupByOffices ? pXmlStorage.GetAttribute("iOffice") : "") + "/" + (bGroupByStorages ? pXmlStorage.GetAttribute("iStorage") : "") + "/" + pXmlItem.GetAttribute("iItem");
				TLine pLine = pLines[sKey] as TLine;
				if (pLine == null)
				{
					pLine = new TLine();
					// The ids are also kept when a filter is set, so with one storage chosen every
					// line knows its storage for CreateShift.
					pLine.m_iOffice = bGroupByOffices || m_pOffice.m_pValue != null ? CXml.XmlToObj(typeof(int), pXmlStorage.GetAttribute("iOffice")) : null;
					pLine.m_iStorage = bGroupByStorages || m_pStorage.m_pValue != null ? CXml.XmlToObj(typeof(int), pXmlStorage.GetAttribute("iStorage")) : null;
					pLine.m_iItem = CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem"));
					pLine.m_pXmlItem = pXmlItem;
					pLine.m_iSupplier = sSupplier == "" ? null : CXml.XmlToObj(typeof(int), sSupplier);
					XmlElement pXmlPartner = pPartners[sSupplier] as XmlElement;
					// Title from the partner table, else from the receipt's Partner child, else
					// empty.
					pLine.m_sSupplierTitle = pXmlPartner != null ? pXmlPartner.GetAttribute("sTitle") : aInput != null && aInput[0]["Partner"] != null ? aInput[0]["Partner"].GetAttribute("sTitle") : "";
					if (aInput != null)
					{
						decimal? iInputTotalNett = CXml.XmlToObj(typeof(decimal), aInput[1].GetAttribute("iInputTotalNett")) as decimal?;
						decimal? iInputAmount = CXml.XmlToObj(typeof(decimal), aInput[1].GetAttribute("iAmount")) as decimal?;
						decimal? iInputValueNett = CXml.XmlToObj(typeof(decimal), aInput[1].GetAttribute("iInputValueNett")) as decimal?;
						// The receipt line's own price wins; otherwise its total is divided by its
						// amount and rounded to 4 places, so 25.00 over 4 gives 6.25. A zero or
						// missing amount leaves the price null.
						pLine.m_iInputValueNett = iInputValueNett ?? (iInputTotalNett != null && iInputAmount != null && iInputAmount.Value != 0 ? (decimal?)decimal.Round(iInputTotalNett.Value / iInputAmount.Value, 4) : null);
					}
					XmlElement pXmlGroup = pGroups[pXmlItem.GetAttribute("iGroup")] as XmlElement;
					pLine.m_sGroup = pXmlGroup == null ? "" : pXmlGroup.GetAttribute("sTitle");

					// the groups the line belongs to, in the order of the options
					ArrayList aGroupKey = new ArrayList();
					if (bGroupByOffices)
					{
						// An office missing from the reply is shown by its id instead of its
						// title.
						aGroupKey.Add(pXmlOffice == null ? CXml.ObjToXml(pLine.m_iOffice) : pXmlOffice.GetAttribute("sTitle"));
					}
					if (bGroupByStorages)
					{
						aGroupKey.Add(pXmlStorage.GetAttribute("sTitle"));
					}
					if ((m_pStockOptions["bGroupByOldGroups"] as CCheckBox).Checked)
					{
						aGroupKey.Add(pXmlItem.GetAttribute("sOldGroup"));
					}
					if ((m_pStockOptions["bGroupByGroups"] as CCheckBox).Checked)
					{
						aGroupKey.Add(pLine.m_sGroup);
					}
					if ((m_pStockOptions["bGroupByTaxes"] as CCheckBox).Checked)
					{
						// The tax part is the label plus the percent formatted N2, so items at
						// different rates land in separate groups.
						aGroupKey.Add(CTranslator.Translate("PageStock" + "_" + "4BBF25E9", "DDV %") + " " + ToDecimal(pXmlItem.GetAttribute("iOutputTaxPercent")).ToString("N2"));
					}
					if ((m_pStockOptions["bGroupBySuppliers"] as CCheckBox).Checked)
					{
						aGroupKey.Add(pLine.m_sSupplierTitle);
					}
					// The parts are always joined in the order office, storage, old group, group,
					// tax, supplier, so the same options give comparable keys; with no option on
					// the key is empty.
					pLine.m_sGroupKey = string.Join(" / ", (string[])aGroupKey.ToArray(typeof(string)));
					pLines[sKey] = pLine;
					aLines.Add(pLine);
				}
				// Every matching stock row adds its amount, including rows that reuse a line
				// created earlier.
				pLine.m_iAmount += ToDecimal(pStock.GetAttribute("iAmount"));
			}

			// grouped lines in the order of their groups, the items by cipher within a group
			aLines.Sort(new LineComparer());

			if (pType == PrintType.DataGrid)
			{
				m_pDataGrid.Rows.Clear();
				// The office and storage columns appear only when the lines are split by them.
				m_pDataGrid.Columns["iOffice"].Visible = bGroupByOffices;
				m_pDataGrid.Columns["iStorage"].Visible = bGroupByStorages;
				TLine pGroup = null;
				decimal[] aGroupTotals = null;
				foreach (TLine pLine in aLines)
				{
					// Without items only group rows are added. Totals are summed over runs of
					// equal keys, and the sort makes each group one run. A row is written when the
					// key changes and once after the loop, so with no grouping option a single row
					// of grand totals appears.
					if (!bItems)
					{
						if (pGroup == null || pGroup.m_sGroupKey != pLine.m_sGroupKey)
						{
							if (pGroup != null)
							{
								AddGroupRow(pGroup, aGroupTotals);
							}
							pGroup = pLine;
							// Six totals, in the index order of Values.
							aGroupTotals = new decimal[6];
						}
						decimal[] aValues = Values(pLine);
						for (int i = 0; i < aGroupTotals.Length; i++)
						{
							aGroupTotals[i] += aValues[i];
						}
						continue;
					}
					DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
					decimal[] aLineValues = Values(pLine);
					pRow.Cells["iOffice"].Value = pLine.m_iOffice;
					pRow.Cells["iStorage"].Value = pLine.m_iStorage;
					pRow.Cells["iItem"].Value = pLine.m_iItem;
					pRow.Cells["sCipher"].Value = pLine.m_pXmlItem.GetAttribute("sCipher");
					pRow.Cells["sTitle"].Value = pLine.m_pXmlItem.GetAttribute("sTitle");
					pRow.Cells["sInternalTitle"].Value = pLine.m_pXmlItem.GetAttribute("sInternalTitle");
					pRow.Cells["sBarcodes"].Value = Barcodes(pLine.m_pXmlItem);
					pRow.Cells["sSupplierTitle"].Value = pLine.m_sSupplierTitle;
					pRow.Cells["sOldGroup"].Value = pLine.m_pXmlItem.GetAttribute("sOldGroup");
					pRow.Cells["iGroup"].Value = pLine.m_sGroup;
					pRow.Cells["iAmount"].Value = pLine.m_iAmount;
					pRow.Cells["sUnit"].Value = pLine.m_pXmlItem.GetAttribute("sUnit");
					pRow.Cells["iInputValueNett"].Value = pLine.m_iInputValueNett;
					// The purchase total and margins stay empty (null) when the purchase price is
					// unknown, instead of showing 0.
					pRow.Cells["iInputTotalNett"].Value = pLine.m_iInputValueNett == null ? null : (object)aLineValues[0];
					// Margin percent is nett sales value divided by purchase value, times 100,
					// minus 100, so 30.00 over 24.00 gives 25.00. It is also left empty when the
					// purchase value is 0, which avoids dividing by zero.
					pRow.Cells["iMargin"].Value = pLine.m_iInputValueNett == null || aLineValues[0] == 0 ? null : (object)decimal.Round(aLineValues[1] * 100 / aLineValues[0] - 100, 2);
					pRow.Cells["iMarginTotal"].Value = pLine.m_iInputValueNett == null ? null : (object)(aLineValues[1] - aLineValues[0]);
					pRow.Cells["iTotalNett"].Value = aLineValues[1];
					pRow.Cells["iOutputTaxPercent"].Value = ToDecimal(pLine.m_pXmlItem.GetAttribute("iOutputTaxPercent"));
					pRow.Cells["iOutputTaxTotal"].Value = aLineValues[2];
					pRow.Cells["iValue"].Value = CXml.XmlToObj(typeof(decimal), pLine.m_pXmlItem.GetAttribute("iValue"));
					pRow.Cells["iTotal"].Value = aLineValues[3];
				}
				if (pGroup != null)
				{
					AddGroupRow(pGroup, aGroupTotals);
				}
			}
			else if (pType == PrintType.Printer)
			{
				// The HTML has a title, a line with the date and the chosen storage and office,
				// and a nine-column table whose cells match AppendTotal.
				pResult = new StringBuilder();
				pResult.Append("<h1>" + CXml.Escape(Text) + "</h1>");
				pResult.Append("<p>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "DATE", "Datum")) + ": " + m_pDate.Value.ToString("dd.MM.yyyy") +
					(m_pStorage.m_pValue != null ? ", " + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "STORAGE", "Skladišče")) + ": " + CXml.Escape(m_pStorage.Text) : "") +
					(m_pOffice.m_pValue != null ? ", " + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "OFFICE", "Poslovalnica")) + ": " + CXml.Escape(m_pOffice.Text) : "") + "</p>");
				pResult.Append("<table width=\"100%\"><tr>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "CIPHER", "Šifra")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25C0", "Naziv")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25C6", "Zaloga")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "UNIT", "Enota")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25D0", "Nab. vred.")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25E5", "Vred. zal. brez DDV")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25EC", "Vred. DDV")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25F0", "MP cena")) + "</th>" +
					"<th>" + CXml.Escape(CTranslator.Translate("PageStock" + "_" + "4BBF25F3", "Vred. zal.")) + "</th></tr>");
				decimal[] aTotals = new decimal[6];
				decimal[] aGroupTotals = null;
				string sGroupKey = null;
				foreach (TLine pLine in aLines)
				{
					if (sGroupKey == null || sGroupKey != pLine.m_sGroupKey)
					{
						// A group total is written when a non-empty key ends; lines with an empty
						// key get no group total, only the grand total.
						if (sGroupKey != null && sGroupKey != "")
						{
							AppendTotal(pResult, sGroupKey, aGroupTotals);
						}
						sGroupKey = pLine.m_sGroupKey;
						aGroupTotals = new decimal[6];
						// Group headings appear only above items; without items the report
						// consists of the group total rows and the grand total.
						if (sGroupKey != "" && bItems)
						{
							pResult.Append("<tr><td colspan=\"9\"><b>" + CXml.Escape(sGroupKey) + "</b></td></tr>");
						}
					}
					decimal[] aValues = Values(pLine);
					// Every line counts in the grand total and its group total, whether or not its
					// own row is printed.
					for (int i = 0; i < aTotals.Length; i++)
					{
						aTotals[i] += aValues[i];
						aGroupTotals[i] += aValues[i];
					}
					if (bItems)
					{
						pResult.Append("<tr><td>" + CXml.Escape(pLine.m_pXmlItem.GetAttribute("sCipher")) + "</td>" +
							"<td>" + CXml.Escape(pLine.m_pXmlItem.GetAttribute("sTitle")) + "</td>" +
							"<td align=\"right\">" + pLine.m_iAmount.ToString("N4") + "</td>" +
							"<td>" + CXml.Escape(pLine.m_pXmlItem.GetAttribute("sUnit")) + "</td>" +
							"<td align=\"right\">" + (pLine.m_iInputValueNett == null ? "" : aValues[0].ToString("N2")) + "</td>" +
							"<td align=\"right\">" + aValues[1].ToString("N2") + "</td>" +
							"<td align=\"right\">" + aValues[2].ToString("N2") + "</td>" +
							"<td align=\"right\">" + ToDecimal(pLine.m_pXmlItem.GetAttribute("iValue")).ToString("N2") + "</td>" +
							"<td align=\"right\">" + aValues[3].ToString("N2") + "</td></tr>");
					}
				}
				if (sGroupKey != null && sGroupKey != "")
				{
					AppendTotal(pResult, sGroupKey, aGroupTotals);
				}
				AppendTotal(pResult, CTranslator.Translate("PageStock" + "_" + "TOTAL", "Skupaj"), aTotals);
				pResult.Append("</table>");
			}
			else
			{
				// ExportCSV, ExportTXT and ExportXML get the filtered, sorted lines but no group
				// rows.
				Export(pType, aLines);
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

	/// <summary>
	/// The lines of one group go together; within a group, by cipher.
	/// </summary>
	private class LineComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			TLine pX = (TLine)x;
			TLine pY = (TLine)y;
			// Group key first with the current culture, then cipher, then the storage id as
			// ordinal text, so an item split by storage keeps a fixed order; as text, "10" sorts
			// before "2".
			int iCompare = string.Compare(pX.m_sGroupKey, pY.m_sGroupKey, StringComparison.CurrentCulture);
			if (iCompare != 0)
			{
				return iCompare;
			}
			iCompare = string.Compare(pX.m_pXmlItem.GetAttribute("sCipher"), pY.m_pXmlItem.GetAttribute("sCipher"), StringComparison.CurrentCulture);
			if (iCompare != 0)
			{
				return iCompare;
			}
			return string.Compare(CXml.ObjToXml(pX.m_iStorage), CXml.ObjToXml(pY.m_iStorage), StringComparison.Ordinal);
		}
	}

	private static DateTime Created(XmlElement pDocument)
	{
		// A missing or unreadable pCreated gives DateTime.MinValue, the oldest possible time.
		return (CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")) as DateTime?) ?? DateTime.MinValue;
	}

	private static decimal ToDecimal(string sValue)
	{
		// Missing or unreadable text counts as 0, so an item without iValue has zero stock value.
		return (CXml.XmlToObj(typeof(decimal), sValue) as decimal?) ?? 0m;
	}

	/// <summary>
	/// The values of a line: purchase value (amount times the last purchase price), stock value
	/// without VAT, its VAT, stock value (amount times the retail price with VAT), the amount, and
	/// the margin value.
	/// </summary>
	private static decimal[] Values(TLine pLine)
	{
		// The retail price iValue includes VAT: 3 × 12.20 gives a total of 36.60.
		decimal iTotal = decimal.Round(pLine.m_iAmount * ToDecimal(pLine.m_pXmlItem.GetAttribute("iValue")), 2);
		decimal iOutputTaxPercent = ToDecimal(pLine.m_pXmlItem.GetAttribute("iOutputTaxPercent"));
		// Removes VAT: 36.60 × 100 / 122 = 30.00 at 22 %, leaving VAT (index 2) at 6.60. VAT is
		// taken as the remainder, so nett plus VAT always equals the total.
		decimal iTotalNett = decimal.Round(iTotal * 100 / (100 + iOutputTaxPercent), 2);
		// At a purchase price of 8, 3 × 8 = 24.00 and the margin value (index 5) is 30.00 − 24.00
		// = 6.00; without a price both are 0 and add nothing to totals.
		decimal iInputTotalNett = pLine.m_iInputValueNett == null ? 0m : decimal.Round(pLine.m_iAmount * pLine.m_iInputValueNett.Value, 2);
		return new decimal[] { iInputTotalNett, iTotalNett, iTotal - iTotalNett, iTotal, pLine.m_iAmount, pLine.m_iInputValueNett == null ? 0m : iTotalNett - iInputTotalNett };
	}

	/// <summary>
	/// The barcodes of an item (its Barcode children), separated by commas.
	/// </summary>
	private static string Barcodes(XmlElement pItem)
	{
		ArrayList aBarcodes = new ArrayList();
		foreach (XmlNode pNode in pItem.ChildNodes)
		{
			// Only Barcode child elements count; an item without any gives an empty string.
			if (pNode is XmlElement && pNode.Name == "Barcode")
			{
				aBarcodes.Add(((XmlElement)pNode).GetAttribute("sBarcode"));
			}
		}
		return string.Join(", ", (string[])aBarcodes.ToArray(typeof(string)));
	}

	/// <summary>
	/// A row with the totals of a group, when the items are not shown.
	/// </summary>
	private void AddGroupRow(TLine pGroup, decimal[] aTotals)
	{
		// The key goes into the title column and iItem stays empty, so SelectedRows and the item
		// card skip the row; the index mapping follows Values.
		DataGridViewRow pRow = m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
		pRow.Cells["sTitle"].Value = pGroup.m_sGroupKey;
		pRow.Cells["iInputTotalNett"].Value = aTotals[0];
		pRow.Cells["iTotalNett"].Value = aTotals[1];
		pRow.Cells["iOutputTaxTotal"].Value = aTotals[2];
		pRow.Cells["iTotal"].Value = aTotals[3];
		pRow.Cells["iAmount"].Value = aTotals[4];
		pRow.Cells["iMarginTotal"].Value = aTotals[5];
	}

	private static void AppendTotal(StringBuilder pResult, string sTitle, decimal[] aTotals)
	{
		// Cells line up with the nine header columns: title across cipher and name, amount, blank
		// unit, purchase, nett, VAT, blank retail price, total.
		pResult.Append("<tr><td colspan=\"2\"><b>" + CXml.Escape(sTitle) + "</b></td>" +
			"<td align=\"right\"><b>" + aTotals[4].ToString("N4") + "</b></td><td></td>" +
			"<td align=\"right\"><b>" + aTotals[0].ToString("N2") + "</b></td>" +
			"<td align=\"right\"><b>" + aTotals[1].ToString("N2") + "</b></td>" +
			"<td align=\"right\"><b>" + aTotals[2].ToString("N2") + "</b></td><td></td>" +
			"<td align=\"right\"><b>" + aTotals[3].ToString("N2") + "</b></td></tr>");
	}

	/// <summary>
	/// The lines into a file the user chooses: CSV (semicolons), TXT (tabs) or XML (Stock with an
	/// Item per line).
	/// </summary>
	private void Export(PrintType pType, ArrayList aLines)
	{
		SaveFileDialog pDialog = new SaveFileDialog();
		// Default file name and filter follow the type; any type other than CSV and TXT is treated
		// as XML.
		pDialog.FileName = "Zaloga." + (pType == PrintType.ExportCSV ? "csv" : pType == PrintType.ExportTXT ? "txt" : "xml");
		pDialog.Filter = pType == PrintType.ExportCSV ? "CSV|*.csv" : pType == PrintType.ExportTXT ? "TXT|*.txt" : "XML|*.xml";
		if (pDialog.ShowDialog() != DialogResult.OK)
		{
			return;
		}
		// These names are both the text header and the XML attribute names, in the same order as
		// the array from ExportValues; the two must change together.
		string[] aColumns = new string[] { "sCipher", "sTitle", "iAmount", "sUnit", "iInputTotalNett", "iTotalNett", "iOutputTaxTotal", "iValue", "iTotal" };
		if (pType == PrintType.ExportXML)
		{
			XmlDocument pXml = new XmlDocument();
			XmlElement pRoot = pXml.CreateElement("Stock");
			// Each XML Item also keeps the line's item and storage ids; group keys are not
			// exported.
			pRoot.SetAttribute("pDate", CXml.ObjToXml(m_pDate.Value));
			pXml.AppendChild(pRoot);
			foreach (TLine pLine in aLines)
			{
				string[] aValues = ExportValues(pLine, false);
				XmlElement pItem = pXml.CreateElement("Item");
				pItem.SetAttribute("iItem", CXml.ObjToXml(pLine.m_iItem));
				pItem.SetAttribute("iStorage", CXml.ObjToXml(pLine.m_iStorage));
				for (int i = 0; i < aColumns.Length; i++)
				{
					pItem.SetAttribute(aColumns[i], aValues[i]);
				}
				pRoot.AppendChild(pItem);
			}
			pXml.Save(pDialog.FileName);
			return;
		}
		// CSV uses semicolons, TXT tabs; every row ends with CR LF.
		string sSeparator = pType == PrintType.ExportCSV ? ";" : "\t";
		StringBuilder pText = new StringBuilder();
		pText.Append(string.Join(sSeparator, aColumns) + "\r\n");
		foreach (TLine pLine in aLines)
		{
			pText.Append(string.Join(sSeparator, ExportValues(pLine, true)) + "\r\n");
		}
		// Encoding.UTF8 writes a byte order mark at the start of the file.
		System.IO.File.WriteAllText(pDialog.FileName, pText.ToString(), Encoding.UTF8);
	}

	private static string[] ExportValues(TLine pLine, bool bText)
	{
		decimal[] aValues = Values(pLine);
		// Numbers go through CXml.ObjToXml. The purchase value is 0 for an unknown price, unlike
		// the blank grid cell, and iValue is copied as the item's own attribute text.
		string[] aResult = new string[] { pLine.m_pXmlItem.GetAttribute("sCipher"), pLine.m_pXmlItem.GetAttribute("sTitle"), CXml.ObjToXml(pLine.m_iAmount), pLine.m_pXmlItem.GetAttribute("sUnit"), CXml.ObjToXml(aValues[0]), CXml.ObjToXml(aValues[1]), CXml.ObjToXml(aValues[2]), pLine.m_pXmlItem.GetAttribute("iValue"), CXml.ObjToXml(aValues[3]) };
		if (bText)
		{
			for (int i = 0; i < aResult.Length; i++)
			{
				// In text mode, characters that could break a column or row are replaced:
				// semicolon by comma, tab and CR/LF by spaces. Null becomes empty.
				aResult[i] = (aResult[i] ?? "").Replace(";", ",").Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
			}
		}
		return aResult;
	}

	/// <summary>
	/// The preview's renderer: the report as HTML (Print with PrintType.Printer), reading the stock
	/// again when the first argument says so.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
	{
		try
		{
			// The argument is the object array Print(PrintType, bool) hands to the preview, with
			// the bool at element 0.
			bool bFetchData = (bool)(pData as object[])[0];
			StringBuilder pResult = null;
			// Goes through Instance, since the callback is static.
			Instance.Print(PrintType.Printer, bFetchData, ref pResult);
			return pResult;
		}
		catch (Exception ex)
		{
			string error = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(error);
			CDebug.Write(error);
			CDebug.SendMail("Debug report", error);
			CDebug.Show(error, CDebug.Error);
		}
		// Null after a reported error.
		return null;
	}

	/// <summary>
	/// The item to show: a typed cipher that names an item is taken as it is; otherwise the item
	/// list (CWndItems) opens with the typed text. Nothing chosen clears the item.
	/// </summary>
	public void SelectItem()
	{
		try
		{
			string sSearch = m_pItemSearch.m_pValue as string;
			XmlElement pXmlItem = null;
			if (sSearch != null && sSearch.Trim() != "")
			{
				// A typed cipher is taken directly only when the lookup returns exactly one item;
				// no match or several matches open the item list.
				ArrayList aItems = Get("GetItems", "Item", "sCipher", sSearch.Trim());
				pXmlItem = aItems.Count == 1 ? aItems[0] as XmlElement : null;
			}
			if (pXmlItem == null)
			{
				CWndItems pItems = CWndItems.Instance;
				// The list's search box receives the typed text with its events off.
				pItems.m_pInput.m_bEventsDisabled = true;
				pItems.m_pInput.m_pValue = sSearch;
				pItems.m_pInput.m_bEventsDisabled = false;
				if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null || pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value == null)
				{
					// Cancel, or a list without a current item row, clears both the filter and the
					// text.
					m_iItem = null;
					m_pItemSearch.m_bEventsDisabled = true;
					m_pItemSearch.m_pValue = null;
					m_pItemSearch.m_bEventsDisabled = false;
					return;
				}
				// The chosen row is read again by iItem to get its cipher; if it no longer exists
				// an error is shown and the previous item filter stays.
				ArrayList aItems = Get("GetItems", "Item", "iItem", pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value);
				pXmlItem = aItems.Count > 0 ? aItems[0] as XmlElement : null;
				if (pXmlItem == null)
				{
					CDebug.Show(CTranslator.Translate("PageStock" + "_" + "ITEMNOTEXISTS", "Artikel ne obstaja."), CDebug.Error);
					return;
				}
			}
			// The box then shows the item's cipher, not what was typed.
			m_iItem = CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem")) as ValueType;
			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = pXmlItem.GetAttribute("sCipher");
			m_pItemSearch.m_bEventsDisabled = false;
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
	/// The supplier to show the items of, chosen in the partner list (CWndPartners) searched by the
	/// typed text. Nothing chosen clears the supplier.
	/// </summary>
	public void SelectSupplier()
	{
		try
		{
			CWndPartners pPartners = CWndPartners.Instance;
			pPartners.m_pInput.m_bEventsDisabled = true;
			pPartners.m_pInput.m_pValue = m_pSupplierSearch.m_pValue;
			pPartners.m_pInput.m_bEventsDisabled = false;
			ArrayList aPartners = null;
			// Any outcome other than OK with a partner, or a partner the lookup no longer returns,
			// ends with the supplier cleared and the box empty.
			if (pPartners.ShowDialog() == DialogResult.OK && pPartners.m_iPartner != null)
			{
				aPartners = Get("GetPartners", "Partner", "iPartner", pPartners.m_iPartner);
			}
			XmlElement pXmlPartner = aPartners != null && aPartners.Count > 0 ? aPartners[0] as XmlElement : null;
			m_iSupplier = pXmlPartner == null ? null : CXml.XmlToObj(typeof(int), pXmlPartner.GetAttribute("iPartner")) as ValueType;
			m_pSupplierSearch.m_bEventsDisabled = true;
			// The box shows the partner's title.
			m_pSupplierSearch.m_pValue = pXmlPartner == null ? null : pXmlPartner.GetAttribute("sTitle");
			m_pSupplierSearch.m_bEventsDisabled = false;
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
	/// A company reloads its offices and an office its storages; the
	/// grouping options offered follow the filters.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs EventArgs)
	{
		try
		{
			// The combos, check boxes and date picker all route here, but only company and office
			// changes reload lists. The grid does not refresh; new filters apply at the next
			// refresh, print or export.
			if (sender == m_pCompany)
			{
				InitializeOffices();
				InitializeStorages();
			}
			if (sender == m_pOffice)
			{
				InitializeStorages();
			}
			// Runs for every change, since a reload may have dropped the office or storage to
			// none.
			InitializeScreen();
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
	/// The document-creation items offer where to create: the cashiers for an invoice or a delivery
	/// note (GetCashiers), the target storages for a transfer (GetStorages). Each choice carries its
	/// id in m_pData and keeps the name of its item, so OnSubmit treats it like the item itself.
	/// </summary>
	public void OnDropDownOpening(object sender, EventArgs EventArgs)
	{
		try
		{
			CToolStripMenuItem pItem = sender as CToolStripMenuItem;
			if (pItem == null)
			{
				return;
			}
			// The choices are rebuilt at every opening, so they follow the current server lists.
			pItem.DropDownItems.Clear();
			bool bShift = pItem.Name == "OpenCashierShift";
			// A transfer offers all storages, not filtered by the page's company or office; the
			// other two items offer cashiers.
			foreach (XmlElement pXmlChoice in bShift ? Get("GetStorages", "Storage", null, null) : Get("GetCashiers", "Cashier", null, null))
			{
				CToolStripMenuItem pChoice = new CToolStripMenuItem();
				// The same Name as the parent, so OnSubmit's switch treats a choice like its
				// parent item.
				pChoice.Name = pItem.Name;
				pChoice.Text = pXmlChoice.GetAttribute("sTitle");
				pChoice.m_pData = CXml.XmlToObj(typeof(int), pXmlChoice.GetAttribute(bShift ? "iStorage" : "iCashier"));
				pChoice.Submit += OnSubmit;
				pItem.DropDownItems.Add(pChoice);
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

	/// <summary>
	/// The item rows chosen in the list (the selected ones, else the current one), or null after
	/// telling that none is chosen.
	/// </summary>
	private ArrayList SelectedRows()
	{
		ArrayList aRows = new ArrayList();
		foreach (DataGridViewRow pRow in m_pDataGrid.SelectedRows)
		{
			// Rows without an item id, such as group total rows, are skipped.
			if (pRow.Cells["iItem"].Value != null)
			{
				aRows.Add(pRow);
			}
		}
		// Falls back to the current row when no selected row has an item.
		if (aRows.Count == 0 && m_pDataGrid.CurrentRow != null && m_pDataGrid.CurrentRow.Cells["iItem"].Value != null)
		{
			aRows.Add(m_pDataGrid.CurrentRow);
		}
		if (aRows.Count == 0)
		{
			CDebug.Show(CTranslator.Translate("PageStock" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
			return null;
		}
		// Sorted by grid position, so documents receive the items in the order shown.
		aRows.Sort(new RowComparer());
		return aRows;
	}

	private class RowComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return ((DataGridViewRow)x).Index.CompareTo(((DataGridViewRow)y).Index);
		}
	}

	/// <summary>
	/// "Kreiraj račun" / "Kreiraj dobavnico": a new document of iDocumentType at the cash register
	/// (on the cashier iCashier, the register's own for null) with the chosen items and their stock
	/// as the amounts.
	/// </summary>
	private void OpenCashier(int iDocumentType, ValueType iCashier)
	{
		// Has no try of its own; exceptions reach the handler in OnSubmit.
		ArrayList aRows = SelectedRows();
		if (aRows == null)
		{
			return;
		}
		CPageCashier pPageCashier = CWndManager.Instance.m_pPageCashier;
		// The cashier page is selected before a cashier is checked, so with none the user is left
		// on that page with nothing opened.
		CWndManager.Instance.SelectPage(pPageCashier);
		if (iCashier == null)
		{
			if (pPageCashier.m_pXmlCashier == null)
			{
				return;
			}
			iCashier = CXml.XmlToObj(typeof(int), pPageCashier.m_pXmlCashier.GetAttribute("iCashier")) as ValueType;
		}
		// When opening fails (false), no items are added.
		if (!pPageCashier.OpenDocument((int)iCashier, iDocumentType, true, false))
		{
			return;
		}
		foreach (DataGridViewRow pRow in aRows)
		{
			// Each item is added with its listed stock amount as the quantity; for a line summing
			// several storages that is the sum.
			pPageCashier.AddItem(pRow.Cells["iItem"].Value as ValueType, pRow.Cells["iAmount"].Value as ValueType);
		}
	}

	/// <summary>
	/// "Kreiraj premik med skladišči": a transfer of the chosen items with their stock out of their
	/// storage (to iTargetStorage when chosen) is stored and opened in the transfer dialog; it is
	/// removed again when the dialog is left without saving.
	/// </summary>
	private void CreateShift(ValueType iTargetStorage)
	{
		ArrayList aRows = SelectedRows();
		if (aRows == null)
		{
			return;
		}
		// The source storage is the chosen storage filter or else the storage of the rows, and all
		// rows with a storage must agree. Rows from storages 1 and 2 under storage grouping are
		// refused. Rows without a storage id (no grouping, no filter) leave the storage unknown,
		// and the transfer is refused too.
		object iStorage = m_pStorage.m_pValue;
		foreach (DataGridViewRow pRow in aRows)
		{
			if (pRow.Cells["iStorage"].Value != null)
			{
				if (iStorage != null && !iStorage.Equals(pRow.Cells["iStorage"].Value))
				{
					CDebug.Show(CTranslator.Translate("PageStock" + "_" + "ONESTORAGE", "Izbrani artikli morajo biti iz enega skladišča."), CDebug.Error);
					return;
				}
				iStorage = pRow.Cells["iStorage"].Value;
			}
		}
		// The storage must be among those the storage combo lists, since m_pStorages holds only
		// those, keyed by the int id the row carries.
		XmlElement pXmlStorage = iStorage == null ? null : m_pStorages[iStorage] as XmlElement;
		if (pXmlStorage == null)
		{
			CDebug.Show(CTranslator.Translate("PageStock" + "_" + "STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
			return;
		}
		object iOffice = CXml.XmlToObj(typeof(int), pXmlStorage.GetAttribute("iOffice"));
		XmlElement pXmlOffice = iOffice == null ? null : m_pOffices[iOffice] as XmlElement;

		CCommunicationDocument pRequest = new CCommunicationDocument();
		XmlElement pDocument = pRequest.CreateElement("AddDocument");
		pRequest["Packet"].AppendChild(pDocument);
		pDocument.SetAttribute("iComputer", CXml.ObjToXml(CManager.Computer));
		pDocument.SetAttribute("iType", CXml.ObjToXml(CCommon.DOCUMENT_SHIFT));
		pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
		// The company comes from the source office and is empty when that office is not in
		// m_pOffices.
		pDocument.SetAttribute("iCompany", pXmlOffice == null ? "" : pXmlOffice.GetAttribute("iCompany"));
		pDocument.SetAttribute("iOffice", pXmlStorage.GetAttribute("iOffice"));
		pDocument.SetAttribute("iStorage", pXmlStorage.GetAttribute("iStorage"));
		// The target is looked up by id on the server; an id it no longer returns leaves the
		// target attributes out.
		XmlElement pXmlTarget = iTargetStorage == null ? null : Get("GetStorages", "Storage", "iStorage", iTargetStorage).Count > 0 ? Get("GetStorages", "Storage", "iStorage", iTargetStorage)[0] as XmlElement : null;
		if (pXmlTarget != null)
		{
			ArrayList aTargetOffices = Get("GetOffices", "Office", "iOffice", CXml.XmlToObj(typeof(int), pXmlTarget.GetAttribute("iOffice")));
			pDocument.SetAttribute("iTargetCompany", aTargetOffices.Count > 0 ? (aTargetOffices[0] as XmlElement).GetAttribute("iCompany") : "");
			pDocument.SetAttribute("iTargetOffice", pXmlTarget.GetAttribute("iOffice"));
			pDocument.SetAttribute("iTargetStorage", pXmlTarget.GetAttribute("iStorage"));
		}
		// Creation time and year come from the local clock.
		pDocument.SetAttribute("pCreated", CXml.ObjToXml(DateTime.Now));
		pDocument.SetAttribute("iYear", CXml.ObjToXml(DateTime.Now.Year));
		foreach (DataGridViewRow pRow in aRows)
		{
			// m_pItems is keyed by the id as XML text, hence CXml.ObjToXml here; iValue is the
			// item's retail price from the last reply.
			XmlElement pXmlItem = m_pItems[CXml.ObjToXml(pRow.Cells["iItem"].Value)] as XmlElement;
			XmlElement pItem = pRequest.CreateElement("Item");
			pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
			pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
			pItem.SetAttribute("sBarcodes", CXml.ObjToXml(pRow.Cells["sBarcodes"].Value));
			pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
			pItem.SetAttribute("sUnit", CXml.ObjToXml(pRow.Cells["sUnit"].Value));
			pItem.SetAttribute("iValue", pXmlItem == null ? "" : pXmlItem.GetAttribute("iValue"));
			// Each line moves the row's whole listed stock amount.
			pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
			pDocument.AppendChild(pItem);
		}
		// The transfer is stored at once; the reply's Document gives its iComputer and iSequence,
		// which identify it for the dialog and for deletion.
		CCommunicationDocument pReply = Send(pRequest);
		if (pReply == null || pReply["Packet"]["Document"] == null)
		{
			return;
		}
		ValueType iComputer = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
		ValueType iSequence = CXml.XmlToObj(typeof(int), pReply["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
		CWndAddShift.Instance.m_iComputer = iComputer;
		CWndAddShift.Instance.m_iSequence = iSequence;
		// Leaving the dialog without OK deletes the stored document again.
		if (CWndAddShift.Instance.ShowDialog() != DialogResult.OK)
		{
			CWndAddShift.DeleteDocument((int)iComputer, (int)iSequence);
		}
	}

	public void OnPageRemoved(object sender, EventArgs EventArgs)
	{
		try
		{
			// Drops the cached reply, so the next InitializePage finds an empty Packet and ticks
			// the item option again, and a print without a fetch has no data.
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
		// ReleaseResources runs first, and the finally block disposes the base class even if it
		// throws.
		if (disposing)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(disposing);
		}
	}
}
