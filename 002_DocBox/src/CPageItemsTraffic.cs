using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

partial class CPageItemsTraffic : CPage
{
    public static CPageItemsTraffic m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public TItemsTraffic m_pItemsTraffic;
    public CComboBox m_pCompany;
    public CComboBox m_pOffice;
    public CComboBox m_pCashier;
    public CComboBox m_pType;
    public CComboBox m_pService;
    public CComboBox m_pStorage;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    /// <summary>
    /// Boxed id of the chosen item. OnLostFocus resets it to null when the item search box is
    /// emptied.
    /// </summary>
    public ValueType m_iItem;
    public CTextBox m_pItemSearch;
    public CTextBox m_pSupplierSearch;
    public ValueType m_iSupplier;
    public CTextBox m_pPartnerSearch;
    public ValueType m_iPartner;
    public CButton m_pRefresh;
    /// <summary>
    /// Option check boxes, keyed by option name.
    /// </summary>
    public Hashtable m_pItemsTrafficOptions;
    public CTextBox m_pItemGroup;
    public CTextBox m_pSupplierGroup;
    public CTextBox m_pUserSearch; 
    public CComboBox m_pDateColumn;
    public ValueType m_iUser;
    public CComboBox m_pExportType;
    public CButton m_pExport;
    public Hashtable m_pRegistryItems;
    public Hashtable m_pRegistryItemsGroups;
    public Hashtable m_pRegistryItemsGroupsTitles;
    public Hashtable m_pPartners;
    public Hashtable m_pOffices;
    public Hashtable m_pStorages; 
    public Hashtable m_pCashiers;
    public CComboBox m_pGroup;
    public Hashtable m_pGroups;
    /// <summary>
    /// Filled in the constructor with keys 0 to 19, one per property slot.
    /// </summary>
    public readonly Dictionary<int, CPageItemsTraffic.TGroupProperty> m_pGroupProperties = new Dictionary<int, CPageItemsTraffic.TGroupProperty>();
    public Hashtable m_pGroupsProperties;
    public Hashtable m_pGroupsPropertiesValues;
    public CPanel m_pBuyerStatsLayout;
    public ArrayList m_aBuyerStats;
    public ContextMenuStrip m_pMenu;

    public CPageItemsTraffic() : base()
    {
        Boolean bSuccess = false;

        try
        {
            // Only the first object built runs the rest of this constructor. A second new
            // CPageItemsTraffic made while m_pInstance is set comes back with no layout, controls
            // or handlers, so obtain the page through Instance.
            if (m_pInstance != null) { bSuccess = true; return; }

            // Set before the layout is built, so the guard above sees it from this point on, even
            // if a later step throws.
            m_pInstance = this;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"4BBF1D66", "Po artiklih");

            m_pRegistryItems = new Hashtable(); m_pPartners = new Hashtable();
            // The same empty report state that OnPageRemoved restores.
            m_pItemsTraffic = new TItemsTraffic(null, -1);
            this.PageRemoved += new EventHandler(OnPageRemoved);

            // Keys reported by the window manager and keys pressed in the user search box both go
            // to OnKeyDown.
            CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

            m_pLayout = new CPanel();
            {
                StringBuilder pSb = new StringBuilder();
                // Layout markup: a 240px left column for filters, print options and export, and
                // the grid filling the rest. Translated labels go through CXml.Escape because they
                // are inserted into markup. Rows marked display: none start hidden.
                pSb.Append(
                    "<table>" +
                        "<tr height=\"*\">" + // Main table
                            "<td width=\"240px\">" + // Header table.
                                "<table>" + // -start-
                                    "<tr height=\"*\">" +
                                        "<td width=\"*\">" +
                                            "<table>" +// -start-
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"COMPANY", "Podjetje")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pCompany\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"OFFICE", "Poslovalnica")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pOffice\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\" id=\"pStoragesContainer\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"STORAGE", "Skladišče")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pStorage\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"CASHIER", "Blagajna")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pCashier\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"DOCUMENT", "Dokument")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pType\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\" id=\"pServiceContainer\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD055D4", "Vrsta artikla")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pService\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\" style=\"display: none\" id=\"pGroupContainer\">" +
                                                    "<td width=\"*\">" + CTranslator.Translate("PageItemsTraffic"+"_"+"4D421E5C", "Skupina") + "</td>" +
                                                    "<td width=\"140px\" id=\"pGroup\"></td>" +
                                                "</tr>"
                            );
                            // The slot count 20 appears in four loops: these filter rows, the
                            // option rows below, the option check boxes and the m_pGroupProperties
                            // slots. All four must keep the same count, because each slot index
                            // becomes a cell id that m_pLayout must find. For example, slot 3
                            // needs pGroupPropertyContainer[3], pGroupProperty[3],
                            // pGroupPropertyValue[3] and
                            // pItemsTrafficOptions[bGroupByGroupsProperties][3].
                            for (int i = 0; i < 20; i++)
                            {
                                pSb.Append(
                                                "<tr height=\"22px\" style=\"display: none\" id=\"pGroupPropertyContainer[" + i + "]\">" +
                                                    "<td width=\"*\" id=\"pGroupProperty[" + i + "]\"></td>" +
                                                    "<td width=\"140px\" id=\"pGroupPropertyValue[" + i + "]\"></td>" +
                                                "</tr>"
                                );
                            }
                            pSb.Append(
                                                "<tr height=\"21px\">" +
                                                                        "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"ITEM", "Artikel")) + "</td>" +
                                                                        "<td width=\"140px\" id=\"pItemSearch\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"21px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD055DB", "Grupa art.")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pItemGroup\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"21px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"532B1128", "Partner")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pPartnerSearch\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"21px\" id=\"pSupplierContainer\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"SUPPLIER", "Dobavitelj")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pSupplierSearch\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"21px\" id=\"pSupplierGroupContainer\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD055E2", "Skupina dob.")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pSupplierGroup\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"21px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4EDBF5C0", "Uporabnik")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pUserSearch\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"547F1DF4", "Vrsta datuma")) + "</td>" +
                                                    "<td width=\"140px\" id=\"pDateColumn\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\" id=\"pFromDateTitle\">" + "" + "</td>" +
                                                    "<td width=\"140px\" id=\"pFromDate\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"22px\">" +
                                                    "<td width=\"*\" id=\"pToDateTitle\">" + "" + "</td>" +
                                                    "<td width=\"140px\" id=\"pToDate\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"20px\">" +
                                                    "<td width=\"75px\" id=\"pRefresh\"></td>" +
                                                "</tr>" +
                                                "<tr height=\"20px\">" +
                                                    "<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"PRINTTYPE", "Način izpisa")) + "</td>" +
                                                "</tr>" +
                                                "<tr height=\"*\">" +
                                                    "<td width=\"*\">" +
                                                        "<table style=\"overflow-y: auto\">" +
                                                            "<tr height=\"0px\" id=\"pMainContainer\">" +
                                                                "<td width=\"*\">" +
                                                                    "<table id=\"pContainer\">" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD055F8", "Prikazuj artikle")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bItems]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05600", "Loči po št. dokumenta")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByDocument]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05603", "Loči po grupah artiklov")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByOldGroups]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\" id=\"pItemsTrafficOptionsContainer[bGroupBySupplierGroup]\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4D3480B2", "Loči po skupinah dobaviteljev")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupBySupplierGroup]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\" id=\"pItemsTrafficOptionsContainer[bGroupBySuppliers]\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05607", "Loči po dobaviteljih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupBySuppliers]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CTranslator.Translate("PageItemsTraffic"+"_"+"4E568EDF", "Loči po partnerjih") + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByPartners]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD0560B", "Loči po uporabnikih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByUsers]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"54292138", "Loči po skupinah")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByGroups]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>"
                            );
                            // Option rows for the property slots. Their titles are left empty
                            // here.
                            for (int i = 0; i < 20; i++)
                            {
                                pSb.Append(
                                                                        "<tr height=\"20px\" id=\"pItemsTrafficOptionsContainer[bGroupByGroupsProperties][" + i + "]\">" +
                                                                            "<td width=\"*\" id=\"pItemsTrafficOptionsTitle[bGroupByGroupsProperties][" + i + "]\">" + "" + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByGroupsProperties][" + i + "]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>"
                                );
                            }
                            pSb.Append(
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BD0560F", "Loči po davčnih stopnjah")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByTaxes]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4F0DC022", "Loči po poslovalnicah")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByOffices]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4F0CD752", "Loči po mesecih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByMonths]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4CD11664", "Loči po dnevih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByDays]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4CD11686", "Loči po urah")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByHours]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4EDC023C", "Loči po popustih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByDiscounts]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\" id=\"pItemsTrafficOptionsContainer[bGroupByService]\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4F71E25C", "Loči blago in storitve")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByService]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\" id=\"pSalesFeesOptionsContainer\" style=\"display: none\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4ED64D79", "Prikazuj provizije")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bSalesFees]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"0px\" id=\"pBuyerStatsOptionsContainer\" style=\"display: none\">" +
                                                                            "<td width=\"*\" id=\"pBuyerStatsOptions\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"533941A7", "Prikazuj artikle brez prometa")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bItemsWithoutTraffic]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                        "<tr height=\"20px\" style=\"display: none\" id=\"pItemsTrafficOptionsContainer[bGroupByTargetStorages]\">" +
                                                                            "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"55719CFA", "Loči po ciljnih skladiščih")) + "</td>" +
                                                                            "<td width=\"30px\" id=\"pItemsTrafficOptions[bGroupByTargetStorages]\" style=\"padding-left: 10px\"></td>" +
                                                                        "</tr>" +
                                                                    "</table>" +
                                                                "</td>" +
                                                            "</tr>" +
                                                        "</table>" +
                                                    "</td>" +
                                                "</tr>" +
                                            "</table>" + // -end-
                                        "</td>" +
                                    "</tr>" +
                                    "<tr height=\"20px\">" +
                                        "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"EXPORTDATA", "Izvoz podatkov")) + "</td>" +
                                        "<td width=\"80px\" id=\"pExportType\"></td>" +
                                        "<td width=\"50px\" id=\"pExport\"></td>" +
                                    "</tr>" +
                                "</table>" + // -end-
                            "</td>" + // -end- Header table.
                            "<td width=\"*\" id=\"pDataGrid\"></td>" + // Data grid.
                        "</tr>" +
                    "</table>"
                );
                // Initialize must run before any m_pLayout["..."] lookup below. Every id used
                // later must be spelled exactly as in this markup, including the bracketed index
                // forms.
                m_pLayout.Initialize(pSb.ToString());
            }
            this.Controls.Add(m_pLayout);
            ((CPanel)m_pLayout["pContainer"].m_pPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice); 
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pCashier = new CComboBox();
            m_pLayout["pCashier"].Controls.Add(m_pCashier);
            m_pCashier.ValueChanged += new EventHandler(OnValueChanged);

            m_pType = new CComboBox();
            m_pLayout["pType"].Controls.Add(m_pType); 
            m_pType.ValueChanged += new EventHandler(OnValueChanged);

            m_pService = new CComboBox();
            m_pLayout["pService"].Controls.Add(m_pService); 
            m_pService.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05622", "Blago in storitve")));
            // null means no filter, and 2 and 1 are paired with the goods and services labels.
            // Keep each value with its label.
            m_pService.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05624", "Blago")));
            m_pService.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05627", "Storitve")));
            // SelectedIndex is set before ValueChanged is attached, so the initial pick does not
            // raise OnValueChanged. The same order is kept for m_pDateColumn, m_pExportType and
            // both date pickers.
            m_pService.SelectedIndex = 0;
            m_pService.ValueChanged += new EventHandler(OnValueChanged);

            m_pDateColumn = new CComboBox();
            // Item values are the strings pCreated and pServiced, not indexes. The first item,
            // document date, is the default.
            m_pDateColumn.Items.Add(new CComboBoxItem("pCreated", CTranslator.Translate("PageItemsTraffic"+"_"+"547F1EA3", "Datum dokumenta")));
            m_pDateColumn.Items.Add(new CComboBoxItem("pServiced", CTranslator.Translate("PageItemsTraffic"+"_"+"547F1EA7", "Datum opr. storitve")));
            m_pDateColumn.SelectedIndex = 0;
            m_pLayout["pDateColumn"].Controls.Add(m_pDateColumn); m_pDateColumn.ValueChanged += new EventHandler(OnValueChanged);

            m_pItemGroup = new CTextBox(typeof(String));
            m_pLayout["pItemGroup"].Controls.Add(m_pItemGroup);

            m_pSupplierGroup = new CTextBox(typeof(String));
            m_pLayout["pSupplierGroup"].Controls.Add(m_pSupplierGroup);

            m_pUserSearch = new CTextBox(typeof(String));
            m_pUserSearch.KeyDown += new KeyEventHandler(OnKeyDown);
            m_pLayout["pUserSearch"].Controls.Add(m_pUserSearch);
            m_pUserSearch.m_bSelectAll = true; m_pUserSearch.ValueChanged += new EventHandler(OnValueChanged);

            m_pSupplierSearch = new CTextBox(typeof(String));
            m_pLayout["pSupplierSearch"].Controls.Add(m_pSupplierSearch); m_pSupplierSearch.LostFocus += new EventHandler(OnLostFocus);

            m_pPartnerSearch = new CTextBox(typeof(String));
            m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch); m_pPartnerSearch.LostFocus += new EventHandler(OnLostFocus);

            m_pStorage = new CComboBox();
            m_pLayout["pStorage"].Controls.Add(m_pStorage); m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

            m_pItemsTrafficOptions = new Hashtable();

            {
                // Each check box is stored in m_pItemsTrafficOptions under the option name taken
                // from its cell id. For example, cell pItemsTrafficOptions[bItems] gives key
                // bItems.
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bItems]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bItems"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bItemsWithoutTraffic]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bItemsWithoutTraffic"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByDocument]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByDocument"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByOldGroups]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByOldGroups"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupBySupplierGroup]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupBySupplierGroup"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupBySuppliers]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupBySuppliers"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByPartners]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByPartners"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByUsers]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByUsers"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByGroups]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByGroups"] = pCheckBox;
            }
            // The Hashtable key differs from the layout id. Slot i is stored as
            // bGroupByGroupsProperties[i], without the outer bracket pair of its cell id.
            for (int i = 0; i < 20; i++)
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByGroupsProperties][" + i + "]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByGroupsProperties[" + i + "]"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByService]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByService"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByTaxes]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByTaxes"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByDays]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByDays"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByOffices]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByOffices"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByTargetStorages]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByTargetStorages"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByMonths]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByMonths"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByHours]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByHours"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bGroupByDiscounts]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bGroupByDiscounts"] = pCheckBox;
            }
            {
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bSalesFees]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bSalesFees"] = pCheckBox;
            }

            m_pFromDate = new CDateTimePicker();
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            // From defaults to the first day of the current month at 00:00:00. The value is set
            // before ValueChanged is attached, so this default does not reach OnValueChanged.
            m_pFromDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0); m_pFromDate.ValueChanged += new EventHandler(OnValueChanged);

            m_pToDate = new CDateTimePicker();
            m_pLayout["pToDate"].Controls.Add(m_pToDate);
            // To defaults to the last day of the current month at 23:59:59. DaysInMonth gives 30
            // in a 30-day month and 29 for February in a leap year, so the default range spans the
            // whole month.
            m_pToDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59); m_pToDate.ValueChanged += new EventHandler(OnValueChanged);

            m_iItem = null;
            m_pItemSearch = new CTextBox(typeof(System.String));
            m_pLayout["pItemSearch"].Controls.Add(m_pItemSearch); m_pItemSearch.LostFocus += new EventHandler(OnLostFocus);

            m_pRefresh = new CButton();
            m_pRefresh.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"REFRESH", "Osveži");
            m_pRefresh.Submit += new EventHandler(OnSubmit);
            m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

            m_pExportType = new CComboBox();
            m_pLayout["pExportType"].Controls.Add(m_pExportType);
            // The null value marks that no export type is chosen. OnSubmit refuses to export while
            // it is selected.
            m_pExportType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"SELECTEXPORTTYPE", "Izberite tip izvoza")));
            m_pExportType.Items.Add(new CComboBoxItem(TItemsTraffic.PrintType.ExportTXT, "TXT"));
            m_pExportType.Items.Add(new CComboBoxItem(TItemsTraffic.PrintType.ExportCSV, "CSV"));
            m_pExportType.SelectedIndex = 0;
            m_pExportType.ValueChanged += new EventHandler(OnValueChanged);

            m_pExport = new CButton();
            m_pExport.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"EXPORT", "Izvoz");
            m_pExport.Submit += new EventHandler(OnSubmit);
            m_pLayout["pExport"].Controls.Add(m_pExport);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.m_bSummary = true;
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.MultiSelect = true;
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Columns are generated from the bound data source, so none are declared here.
            m_pDataGrid.AutoGenerateColumns = true; m_pDataGrid.SummaryColumnsBeforeDisplayValues += new CDataGridView.SummaryColumnsEventHandler(OnSummaryColumnsBeforeDisplayValues);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            m_pMenu = new ContextMenuStrip();
            m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);
            {
                // Name is set so the item can be looked up by key in m_pMenu.Items.
                CToolStripMenuItem pItem = new CToolStripMenuItem(); pItem.Name = "ItemsCard"; pItem.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"5342CE5A", "Kartica artikla"); pItem.Submit += new MenuEventHandler(OnSubmit); m_pMenu.Items.Add(pItem);
            }
            m_pDataGrid.ContextMenuStrip = m_pMenu;

            m_pGroup = new CComboBox();
            m_pGroup.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pGroup"].Controls.Add(m_pGroup);

            for (int i = 0; i < 20; i++)
            {
                CComboBox pComboBox = new CComboBox();
                m_pLayout["pGroupPropertyValue[" + i + "]"].Controls.Add(pComboBox);
                pComboBox.ValueChanged += new EventHandler(OnValueChanged);

                // Slot i binds the row pGroupPropertyContainer[i], the label of cell
                // pGroupProperty[i] and its value combo box. The property id and XML element start
                // null, and every slot row starts hidden in the markup.
                m_pGroupProperties[i] = new CPageItemsTraffic.TGroupProperty();
                m_pGroupProperties[i].m_iProperty = null;
                m_pGroupProperties[i].m_pXmlProperty = null;
                m_pGroupProperties[i].m_pContainer = m_pLayout["pGroupPropertyContainer[" + i + "]"];
                m_pGroupProperties[i].m_pTitle = m_pLayout["pGroupProperty[" + i + "]"].Label;
                m_pGroupProperties[i].m_pValue = pComboBox;
            }
            {
                CPanel pContainer = new CPanel();
                pContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
                m_pShortcutsContainer = pContainer;

                FlowLayoutPanel pBox = new FlowLayoutPanel();
                pBox.Dock = DockStyle.Fill;
                pContainer["pShortcuts"].Controls.Add(pBox);

                // Adds an F5 shortcut button to the bar held in m_pShortcutsContainer.
                CWndManager.Instance.AddShortcutButton(pBox, Keys.F5, CTranslator.Translate("PageItemsTraffic" + "_" + "ITEMSMALL", "artikel"));
            }
            bSuccess = true;
        }
        catch (Exception pEx)
        {
            // The report joins the exception's own trace with the current stack. Every method with
            // this catch reports through CDebug and swallows the exception, so none of them throw
            // to the caller.
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
            bSuccess = true;
        }
        finally { if (bSuccess == false) { base.Dispose(true); } }
    }

    /// <summary>
    /// Creates the page on first access and returns the same object on every later access. Errors
    /// are reported, and whatever m_pInstance holds is returned.
    /// </summary>
    public static CPageItemsTraffic Instance
    {
        get
        {
            try { if (m_pInstance == null) { m_pInstance = new CPageItemsTraffic(); } }
            catch (Exception pEx)
            {
                String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public override void InitializeButtons()
    {
        try
        {
            base.InitializeButtons();
            // Controls["Print"] returns null when the toolbar has no control by that name, and
            // Show then throws into the catch below.
            CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Rebuilds the document type list from scratch. m_pStorages, m_pCashiers and m_pOffices must
    /// already be filled, because the constructor does not create them. Calling this again drops
    /// the current choice and selects the first entry.
    /// </summary>
    public void InitializeTypes()
    {
        try
        {
            m_pType.Items.Clear();
            // aOffices holds m_pStorages despite its name. Every entry guarded by aOffices.Count
            // is listed only when at least one storage is known.
            Hashtable aOffices = m_pStorages;
            m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLDOCUMENTTYPES", "Vsi tipi dokumentov")));
            // Separator rows carry a null value, the same value as the "all document types" entry.
            m_pType.Items.Add(new CComboBoxItem(null, "----------------------------------------------------"));
            // Module checks test against m_pCashiers, except TS_FlatRateRedemption and TS_Packets,
            // which test against m_pOffices. The order of the Add calls is the order the user
            // sees.
            if (CCommon.HaveModule("TS_Prepayment", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(6, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68C5", "Avansni račun"))); }
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(3, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68C7", "Dobavnica"))); }
            if (CCommon.HaveModule("TS_Reception", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(31, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68C9", "Dobavnica na recepcijo"))); }
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(13, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68CC", "Faktura dobavnic"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(14, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68CF", "Inventura"))); }
            if (CCommon.HaveModule("TS_ComissionPackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(19, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68D2", "Komisijska dobav."))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(20, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68DD", "Lastna poraba"))); }
            if (CCommon.HaveModule("TS_Order", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(27, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68E5", "Naročilo"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(9, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68D5", "Nivelacija"))); }
            if (CCommon.HaveModule("TS_Redemption", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(22, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68D8", "Odkup blaga"))); }
            if (CCommon.HaveModule("TS_FlatRateRedemption", m_pOffices)) { m_pType.Items.Add(new CComboBoxItem(34, CTranslator.Translate("PageItemsTraffic"+"_"+"5195D6A6", "Odkupni blok"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(15, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68DA", "Odpis blaga"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(35, CTranslator.Translate("PageItemsTraffic"+"_"+"51DC1721", "Poraba materiala"))); }
            if (CCommon.HaveModule("TS_PayIn", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(30, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68E8", "Potrdilo o vplačilu"))); }
            if (CCommon.HaveModule("TS_UsageConfirmation", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(32, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68EB", "Potrdilo o koriščenju"))); }
            if (CCommon.HaveModule("TS_Packets", m_pOffices)) { m_pType.Items.Add(new CComboBoxItem(12, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68E0", "Proizvod"))); }
            if (CCommon.HaveModule("TS_Proforma", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(5, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68E2", "Predračun"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(10, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68EE", "Premik"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F0", "Prevzemni list"))); }
            // Always listed, unlike most entries, which depend on a module or on a known storage.
            m_pType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F3", "Račun")));
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1003, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F6", "Račun, dobavnica"))); }
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1004, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F9", "Račun, fakt. dobavnic"))); }
            if (CCommon.HaveModule("TS_Reverse", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1007, CTranslator.Translate("PageItemsTraffic"+"_"+"540096D3", "Reverz"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(21, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B6902", "Vračilo dobavitelju"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(29, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B6905", "Zamenjava artiklov"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(36, CTranslator.Translate("PageItemsTraffic"+"_"+"52120AC6", "Zap. o sprem. DDV"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(8, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68FF", "Zap. o sprem. MP cen"))); }
            m_pType.Items.Add(new CComboBoxItem(null, "----------------------------------------------------"));
            // Entries after the second separator. All but the last two need at least one storage.
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(1006, CTranslator.Translate("PageItemsTraffic"+"_"+"4D89E24A", "Nabava - prodaja z zalogo"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(1000, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD0562C", "Nabava v TDr"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(1001, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD0562F", "Prodaja v TDr"))); }
            m_pType.Items.Add(new CComboBoxItem(1002, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05634", "Prodaja v TSt")));
            m_pType.Items.Add(new CComboBoxItem(1005, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD05637", "Prodaja v I-RAČ")));
            // Index 0 is the "all document types" entry.
            m_pType.SelectedIndex = 0;
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Printer output goes through the print preview dialog. DataGrid and the export types go
    /// straight to the three-argument overload.
    /// </summary>
    public void Print(TItemsTraffic.PrintType pType, [MarshalAs(UnmanagedType.U1)] Boolean bFetchData)
    {
        try
        {
            if (pType == TItemsTraffic.PrintType.Printer)
            {
                // bFetchData is boxed into the state array registered together with PrintCallBack,
                // so the callback receives the same flag.
                Object[] pArrObs = new Object[] { bFetchData };
                CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pArrObs);
                CCommon.SetPrintPreviewDefaults(null, 1, null, null);
                CWndPrintPreview.Instance.ShowDialog();
            }
            else
            {
                // pSb starts null and is passed by ref to the overload that handles grid and
                // export output.
                StringBuilder pSb = null;
                Print(pType, bFetchData, ref pSb);
            }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public override void OnSubmit(Object pSender, EventArgs pArgs)
    {
        try
        {
            // The Print button sits on the shared CWndManager toolbar, not on this page. Submits
            // are ignored unless this page is its parent's selected page, and in that case
            // base.OnSubmit is skipped too.
            if (m_pParent == null || (Object)m_pParent.SelectedPage != (Object)this) { return; }
            // Only Refresh passes bFetchData = true. Print and Export pass false.
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"]) { Print(TItemsTraffic.PrintType.Printer, false); }
            if (pSender == m_pRefresh) { Print(TItemsTraffic.PrintType.DataGrid, true); }
            if (pSender == m_pExport)
            {
                if (m_pExportType.m_pValue == null) { CDebug.Show(CTranslator.Translate("PageItemsTraffic"+"_"+"EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error); return; }
                // This unboxing cast needs every non-null value in m_pExportType to be a boxed
                // TItemsTraffic.PrintType, otherwise it throws InvalidCastException. The null
                // placeholder is stopped by the check above.
                Print((TItemsTraffic.PrintType)m_pExportType.m_pValue, false);
            }
            base.OnSubmit(pSender, pArgs);
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void OnLostFocus(Object pSender, EventArgs pArgs)
    {
        try
        {
            // Emptying a search box clears its stored id. A non-empty box keeps whatever id was
            // stored, even after its text was edited. This handler never sets an id.
            if (pSender == m_pItemSearch) { if (m_pItemSearch.m_pValue == null || m_pItemSearch.m_pValue.Equals("")) { m_iItem = null; } }
            if (pSender == m_pSupplierSearch) { if (m_pSupplierSearch.m_pValue == null || m_pSupplierSearch.m_pValue.Equals("")) { m_iSupplier = null; } }
            if (pSender == m_pPartnerSearch) { if (m_pPartnerSearch.m_pValue == null || m_pPartnerSearch.m_pValue.Equals("")) { m_iPartner = null; } }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs when the page is removed. It drops the report state and the grid rows, but m_pInstance
    /// and all filter values stay. The next Instance access therefore returns this same page with
    /// the old filters.
    /// </summary>
    public void OnPageRemoved(Object pSender, EventArgs pArgs)
    {
        try
        {
            m_pItemsTraffic = new TItemsTraffic(null, -1);
            // Assumes the grid is bound to a DataTable, and any other source type throws
            // InvalidCastException here. Only the rows are cleared; the generated columns remain.
            if (m_pDataGrid.DataSource != null) { ((DataTable)m_pDataGrid.DataSource).Rows.Clear(); }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Keeps the pMainContainer row, declared 0px high, as tall as the options table inside it.
    /// This lets the surrounding overflow-y: auto table scroll. For example, an options table
    /// totalling 600 px sets the row to 600.
    /// </summary>
    public void OnTotalHeightChanged(Object pSender, EventArgs pArgs)
    {
        try 
        {
            // Only the options panel subscribed in the constructor is handled. Other senders are
            // ignored.
            if (pSender == m_pLayout["pContainer"].m_pPanel) 
            {
                Int32 iTotalHeight = ((CPanel)m_pLayout["pContainer"].m_pOwner).m_iTotalHeight;
                // m_iHeight takes a Decimal, so the Int32 total is widened first.
                Decimal iHeight = iTotalHeight;
                m_pLayout["pMainContainer"].m_iHeight = iHeight;
            }
        }
        catch (Exception pEx) 
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean bDisposing)
    {
        // InternalDispose runs only on explicit disposal. The finally makes sure
        // base.Dispose(true) runs even if it throws.
        if (bDisposing)
        {
            try
            {
                InternalDispose();
            }
            finally { base.Dispose(true); }
        }
        else
        {
            base.Dispose(false);
        }
    }

    private void InternalDispose()
    {
        try
        {
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// One filter slot for a group property: its row, title label and value combo box, plus the
    /// property id and XML element held for it.
    /// </summary>
    public class TGroupProperty
    {
        public System.ValueType m_iProperty;
        public System.Xml.XmlElement m_pXmlProperty;
        public CPanel.Element m_pContainer;
        public Label m_pTitle;
        public CComboBox m_pValue;

        public TGroupProperty()
        {
        }
    }
}
