/*
 * Builds a report page that sums the item lines of documents. The constructor, reached through
 * Instance, lays out the filters, option check boxes and result grid from markup and wires every
 * control to shared handlers. InitializePage fills the company and group lists, then
 * InitializeOffices, InitializeStoragesAndCashiers and InitializeTypes each rebuild their list
 * from server replies and keep the previous choice. Refresh calls Print with bFetchData, which
 * reads documents with GetDocuments and sums their item lines into the m_pItemsTraffic tree, one
 * level per grouping option. Grid, print preview and export all flatten that tree with Walk.
 */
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
    /// <summary>
    /// The single page object. The constructor sets it, Instance creates it when it is null, and
    /// PrintCallBack reaches the page through it.
    /// </summary>
    public static CPageItemsTraffic m_pInstance;

    /// <summary>
    /// Panel built from the markup string in the constructor; every control cell is found by its
    /// id, as in m_pLayout["pCompany"].
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Read-only result grid; each grid refresh in Print binds a new DataTable, and the columns are
    /// generated from that table.
    /// </summary>
    public CDataGridView m_pDataGrid;
    /// <summary>
    /// Tree of summed lines from the last fetch. Print with bFetchData replaces it, Print without
    /// that flag reuses it, and OnPageRemoved resets it to an empty tree.
    /// </summary>
    public TItemsTraffic m_pItemsTraffic;
    /// <summary>
    /// Company filter; the null entry means all companies, and a change refills the offices and
    /// every list below them.
    /// </summary>
    public CComboBox m_pCompany;
    /// <summary>
    /// Office filter; with the null entry chosen, InitializeStoragesAndCashiers queries the
    /// storages and cash registers of every listed office.
    /// </summary>
    public CComboBox m_pOffice;
    public CComboBox m_pCashier;
    /// <summary>
    /// Document type filter rebuilt by InitializeTypes; values from 1000 up are expanded by Print
    /// into one or more type numbers.
    /// </summary>
    public CComboBox m_pType;
    /// <summary>
    /// Holds null, 2 or 1, as added in the constructor.
    /// </summary>
    public CComboBox m_pService;
    public CComboBox m_pStorage;
    /// <summary>
    /// Print keeps only documents whose date lies between these two values, both ends included.
    /// </summary>
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    /// <summary>
    /// Boxed id of the chosen item. OnLostFocus resets it to null when the item search box is
    /// emptied.
    /// </summary>
    public ValueType m_iItem;
    public CTextBox m_pItemSearch;
    /// <summary>
    /// Supplier search box; only its LostFocus is handled, and emptying it clears m_iSupplier.
    /// </summary>
    public CTextBox m_pSupplierSearch;
    public ValueType m_iSupplier;
    public CTextBox m_pPartnerSearch;
    /// <summary>
    /// Partner id chosen in CWndPartners after Enter in the partner box; Print sends it as the
    /// iPartner attribute of GetDocuments.
    /// </summary>
    public ValueType m_iPartner;
    public CButton m_pRefresh;
    /// <summary>
    /// Option check boxes, keyed by option name.
    /// </summary>
    public Hashtable m_pItemsTrafficOptions;
    public CTextBox m_pItemGroup;
    public CTextBox m_pSupplierGroup;
    public CTextBox m_pUserSearch; 
    /// <summary>
    /// Chooses the document date attribute Print reads, pCreated or pServiced.
    /// </summary>
    public CComboBox m_pDateColumn;
    /// <summary>
    /// User id chosen in CWndUsers after Enter in the user box; Print skips documents whose iUser
    /// differs. Emptying the box clears it.
    /// </summary>
    public ValueType m_iUser;
    /// <summary>
    /// Starts with the null placeholder, then the TXT and CSV print types.
    /// </summary>
    public CComboBox m_pExportType;
    public CButton m_pExport;
    /// <summary>
    /// Created empty in the constructor.
    /// </summary>
    public Hashtable m_pRegistryItems;
    public Hashtable m_pRegistryItemsGroups;
    public Hashtable m_pRegistryItemsGroupsTitles;
    /// <summary>
    /// Created empty in the constructor, together with m_pRegistryItems.
    /// </summary>
    public Hashtable m_pPartners;
    /// <summary>
    /// Offices of the chosen company, keyed by boxed iOffice and holding each Office element; Print
    /// reads their titles for the office level.
    /// </summary>
    public Hashtable m_pOffices;
    /// <summary>
    /// Storages of the chosen office or offices, keyed by iStorage and holding each Storage
    /// element; Print uses them for target storage titles and InitializeTypes counts them.
    /// </summary>
    public Hashtable m_pStorages; 
    /// <summary>
    /// Cash registers keyed by iCashier; InitializeTypes passes them to CCommon.HaveModule for most
    /// module checks.
    /// </summary>
    public Hashtable m_pCashiers;
    public CComboBox m_pGroup;
    /// <summary>
    /// Groups keyed by boxed iGroup, holding each Group element from GetGroups; InitializePage
    /// creates a new table on each call.
    /// </summary>
    public Hashtable m_pGroups;
    /// <summary>
    /// Filled in the constructor with keys 0 to 19, one per property slot.
    /// </summary>
    public readonly Dictionary<int, CPageItemsTraffic.TGroupProperty> m_pGroupProperties = new Dictionary<int, CPageItemsTraffic.TGroupProperty>();
    public Hashtable m_pGroupsProperties;
    public Hashtable m_pGroupsPropertiesValues;
    public CPanel m_pBuyerStatsLayout;
    public ArrayList m_aBuyerStats;
    /// <summary>
    /// Context menu of the grid; OnOpening cancels it when the grid has no current row.
    /// </summary>
    public ContextMenuStrip m_pMenu;

    /// <summary>
    /// Runs the full build only for the first object: layout markup, controls with their handlers,
    /// the 20 property slots and the shortcut bar. Where a starting value must not raise
    /// OnValueChanged, the value is set before the handler is attached.
    /// </summary>
    public CPageItemsTraffic() : base()
    {
        // Set true on the normal path and in the catch alike, so the finally disposes the base
        // only when the catch itself fails.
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
            // The page title uses the same translation key as the heading of the printed report.
            this.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"4BBF1D66", "Po artiklih");

            // m_pOffices, m_pStorages and m_pCashiers are not created here; InitializePage's chain
            // creates them, and InitializeTypes reads them.
            m_pRegistryItems = new Hashtable(); m_pPartners = new Hashtable();
            // The same empty report state that OnPageRemoved restores.
            m_pItemsTraffic = new TItemsTraffic(null, -1);
            // OnPageRemoved clears the report and the grid rows when the page is removed.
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
                            // The check boxes for these rows are added by the constructor. Rows
                            // with a pItemsTrafficOptionsContainer id can be shown or hidden by
                            // that id, as OnValueChanged does for bGroupByTargetStorages.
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
            // The panel joins the page before its cells are used, and the options panel's height
            // event is wired to OnTotalHeightChanged right after.
            this.Controls.Add(m_pLayout);
            ((CPanel)m_pLayout["pContainer"].m_pPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);

            // The combo boxes get their handler now but stay empty until InitializePage fills them
            // with events disabled, so the first fill does not start the refill chain.
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

            m_pOffice = new CComboBox();
            m_pLayout["pOffice"].Controls.Add(m_pOffice); 
            m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

            m_pCashier = new CComboBox();
            m_pLayout["pCashier"].Controls.Add(m_pCashier);
            m_pCashier.ValueChanged += new EventHandler(OnValueChanged);

            // Its items come from InitializeTypes, which needs m_pStorages, m_pCashiers and
            // m_pOffices to exist.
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

            // No handler is attached to the item group or supplier group box here.
            m_pItemGroup = new CTextBox(typeof(String));
            m_pLayout["pItemGroup"].Controls.Add(m_pItemGroup);

            m_pSupplierGroup = new CTextBox(typeof(String));
            m_pLayout["pSupplierGroup"].Controls.Add(m_pSupplierGroup);

            m_pUserSearch = new CTextBox(typeof(String));
            // Enter in this box reaches OnKeyDown, which opens CWndUsers and stores the chosen
            // user in m_iUser.
            m_pUserSearch.KeyDown += new KeyEventHandler(OnKeyDown);
            m_pLayout["pUserSearch"].Controls.Add(m_pUserSearch);
            // OnValueChanged clears m_iUser whenever this box becomes empty.
            m_pUserSearch.m_bSelectAll = true; m_pUserSearch.ValueChanged += new EventHandler(OnValueChanged);

            m_pSupplierSearch = new CTextBox(typeof(String));
            // The supplier and partner boxes react only on LostFocus, where an emptied box clears
            // its stored id.
            m_pLayout["pSupplierSearch"].Controls.Add(m_pSupplierSearch); m_pSupplierSearch.LostFocus += new EventHandler(OnLostFocus);

            m_pPartnerSearch = new CTextBox(typeof(String));
            m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch); m_pPartnerSearch.LostFocus += new EventHandler(OnLostFocus);

            // Filled by InitializeStoragesAndCashiers together with the cash register list.
            m_pStorage = new CComboBox();
            m_pLayout["pStorage"].Controls.Add(m_pStorage); m_pStorage.ValueChanged += new EventHandler(OnValueChanged);

            // Keys are option names such as bItems; Option reads them and treats a missing key as
            // unchecked.
            m_pItemsTrafficOptions = new Hashtable();

            {
                // Each check box is stored in m_pItemsTrafficOptions under the option name taken
                // from its cell id. For example, cell pItemsTrafficOptions[bItems] gives key
                // bItems.
                CCheckBox pCheckBox = new CCheckBox(); m_pLayout["pItemsTrafficOptions[bItems]"].Controls.Add(pCheckBox); pCheckBox.ValueChanged += new EventHandler(OnValueChanged); m_pItemsTrafficOptions["bItems"] = pCheckBox;
            }
            {
                // The check boxes are created in an order different from the markup rows; this
                // does not matter, because each one finds its cell by id.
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
                // Its row starts hidden in the markup.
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

            // With no item chosen, Print keeps every item line.
            m_iItem = null;
            // F5, or Enter in this box, opens CWndItems through OnKeyDown; emptying the box clears
            // m_iItem in OnLostFocus.
            m_pItemSearch = new CTextBox(typeof(System.String));
            m_pLayout["pItemSearch"].Controls.Add(m_pItemSearch); m_pItemSearch.LostFocus += new EventHandler(OnLostFocus);

            // Refresh is the only button that fetches data; OnSubmit maps it to Print with the
            // DataGrid type and bFetchData true.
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

            // Export shares OnSubmit, which refuses to run until a type is chosen in
            // m_pExportType.
            m_pExport = new CButton();
            m_pExport.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"EXPORT", "Izvoz");
            m_pExport.Submit += new EventHandler(OnSubmit);
            m_pLayout["pExport"].Controls.Add(m_pExport);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // The summary row shows totals, and OnSummaryColumnsBeforeDisplayValues writes the
            // totals label into the first column.
            m_pDataGrid.m_bSummary = true;
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.MultiSelect = true;
            // A double click opens the row's document when the row carries both iComputer and
            // iSequence.
            m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
            // Columns are generated from the bound data source, so none are declared here.
            m_pDataGrid.AutoGenerateColumns = true; m_pDataGrid.SummaryColumnsBeforeDisplayValues += new CDataGridView.SummaryColumnsEventHandler(OnSummaryColumnsBeforeDisplayValues);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            m_pMenu = new ContextMenuStrip();
            // OnOpening keeps the menu closed while no row is current.
            m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);
            {
                // Name is set so the item can be looked up by key in m_pMenu.Items.
                CToolStripMenuItem pItem = new CToolStripMenuItem(); pItem.Name = "ItemsCard"; pItem.Text = CTranslator.Translate("PageItemsTraffic"+"_"+"5342CE5A", "Kartica artikla"); pItem.Submit += new MenuEventHandler(OnSubmit); m_pMenu.Items.Add(pItem);
            }
            m_pDataGrid.ContextMenuStrip = m_pMenu;

            // Group filter; its row pGroupContainer starts hidden in the markup.
            m_pGroup = new CComboBox();
            m_pGroup.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pGroup"].Controls.Add(m_pGroup);

            for (int i = 0; i < 20; i++)
            {
                // One combo box per slot goes into cell pGroupPropertyValue[i] and reports changes
                // to OnValueChanged like the other filters.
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
                // The shortcut bar is a separate small panel with its own markup, not part of
                // m_pLayout.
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
            // bSuccess is set even after a caught error, so a partly built page is kept and stays
            // in m_pInstance.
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
            // The constructor already stores itself in m_pInstance, so this assignment stores the
            // same object again.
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
            // The base buttons are set up first, then the shared toolbar's Print button is shown
            // for this page.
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
            // Clearing drops every earlier entry, so the list always reflects the current storages
            // and cash registers.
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
            // Each module check is made separately, so TS_PackingList is tested once for each
            // entry that depends on it.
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
            // Print expands 1003 to types 1 and 3, and 1004 to types 1 and 13.
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1003, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F6", "Račun, dobavnica"))); }
            if (CCommon.HaveModule("TS_PackingList", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1004, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68F9", "Račun, fakt. dobavnic"))); }
            // Print expands 1007 to types 23, 24, 25 and 26.
            if (CCommon.HaveModule("TS_Reverse", m_pCashiers)) { m_pType.Items.Add(new CComboBoxItem(1007, CTranslator.Translate("PageItemsTraffic"+"_"+"540096D3", "Reverz"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(21, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B6902", "Vračilo dobavitelju"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(29, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B6905", "Zamenjava artiklov"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(36, CTranslator.Translate("PageItemsTraffic"+"_"+"52120AC6", "Zap. o sprem. DDV"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(8, CTranslator.Translate("PageItemsTraffic"+"_"+"4F7B68FF", "Zap. o sprem. MP cen"))); }
            m_pType.Items.Add(new CComboBoxItem(null, "----------------------------------------------------"));
            // Entries after the second separator. All but the last two need at least one storage.
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(1006, CTranslator.Translate("PageItemsTraffic"+"_"+"4D89E24A", "Nabava - prodaja z zalogo"))); }
            if (aOffices.Count > 0) { m_pType.Items.Add(new CComboBoxItem(1000, CTranslator.Translate("PageItemsTraffic"+"_"+"4BD0562C", "Nabava v TDr"))); }
            // Print sends each of 1001, 1002 and 1005 as type 1.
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
            // Printer output needs the preview dialog, which asks for its HTML through
            // PrintCallBack.
            if (pType == TItemsTraffic.PrintType.Printer)
            {
                // bFetchData is boxed into the state array registered together with PrintCallBack,
                // so the callback receives the same flag.
                Object[] pArrObs = new Object[] { bFetchData };
                // The preview later calls PrintCallBack with this array, which runs the
                // three-argument Print on Instance with the Printer type and this flag.
                CWndPrintPreview.Instance.SetCallBack(PrintCallBack, pArrObs);
                CCommon.SetPrintPreviewDefaults(null, 1, null, null);
                // The dialog is modal, so the callback runs and the preview closes before Print
                // returns.
                CWndPrintPreview.Instance.ShowDialog();
            }
            else
            {
                // pSb starts null and is passed by ref to the overload that handles grid and
                // export output.
                StringBuilder pSb = null;
                // The overload replaces pSb only for Printer output, so it stays null on this
                // path.
                Print(pType, bFetchData, ref pSb);
            }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Fills the filter lists (companies, offices, storages, cash registers, document types,
    /// groups) with events off; the report itself is made by Osveži.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // Events are turned off on all six combo boxes first, so the refills below do not each
            // run OnValueChanged and start the chain again.
            m_pCompany.m_bEventsDisabled = true; m_pOffice.m_bEventsDisabled = true; m_pStorage.m_bEventsDisabled = true;
            m_pCashier.m_bEventsDisabled = true; m_pType.m_bEventsDisabled = true; m_pGroup.m_bEventsDisabled = true;

            // The company chosen before is kept so that a new InitializePage call selects it
            // again.
            Object pPrevious = m_pCompany.m_pValue;
            m_pCompany.Items.Clear();
            m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLCOMPANIES", "Vsa podjetja")));
            foreach (System.Xml.XmlElement pCompany in Get("GetCompanies", "Company", null, null)) { m_pCompany.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(Int32), pCompany.GetAttribute("iCompany")), CXml.XmlToObj(typeof(String), pCompany.GetAttribute("sTitle")) as String)); }
            // The first entry is selected, then the earlier choice is restored when there was one.
            m_pCompany.SelectedIndex = 0;
            if (pPrevious != null) { m_pCompany.m_pValue = pPrevious; }

            // m_pGroups is replaced, so groups gone from the server no longer appear.
            m_pGroups = new Hashtable();
            m_pGroup.Items.Clear();
            m_pGroup.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLGROUPS", "Vse skupine")));
            foreach (System.Xml.XmlElement pGroup in Get("GetGroups", "Group", null, null))
            {
                Object iGroup = CXml.XmlToObj(typeof(Int32), pGroup.GetAttribute("iGroup"));
                // Groups whose iGroup does not convert are skipped.
                if (iGroup == null) { continue; }
                m_pGroups[iGroup] = pGroup;
                m_pGroup.Items.Add(new CComboBoxItem(iGroup, CXml.XmlToObj(typeof(String), pGroup.GetAttribute("sTitle")) as String));
            }
            m_pGroup.SelectedIndex = 0;

            // Offices, storages, cash registers and types are refilled here while events are still
            // off.
            InitializeOffices();

            // Events come back on only after the whole chain has finished.
            m_pCompany.m_bEventsDisabled = false; m_pOffice.m_bEventsDisabled = false; m_pStorage.m_bEventsDisabled = false;
            m_pCashier.m_bEventsDisabled = false; m_pType.m_bEventsDisabled = false; m_pGroup.m_bEventsDisabled = false;
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Refills the offices of the chosen company (m_pOffices), then their storages (m_pStorages)
    /// and cash registers (m_pCashiers) within the chosen office, and the document types those
    /// allow.
    /// </summary>
    public void InitializeOffices()
    {
        try
        {
            // The flag is saved and restored, so a call from OnValueChanged turns events back on,
            // while a call from InitializePage leaves them off until InitializePage turns them on.
            Boolean bEvents = m_pOffice.m_bEventsDisabled; m_pOffice.m_bEventsDisabled = true;
            Object pPrevious = m_pOffice.m_pValue;
            // m_pOffices is replaced on every call; InitializeStoragesAndCashiers walks it next.
            m_pOffices = new Hashtable();
            m_pOffice.Items.Clear();
            m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLOFFICES", "Vse poslovalnice")));
            // One GetOffices request carries the chosen company as iCompany; the null entry sends
            // its null value as well.
            foreach (System.Xml.XmlElement pOffice in Get("GetOffices", "Office", "iCompany", m_pCompany.m_pValue))
            {
                Object iOffice = CXml.XmlToObj(typeof(Int32), pOffice.GetAttribute("iOffice"));
                m_pOffices[iOffice] = pOffice;
                m_pOffice.Items.Add(new CComboBoxItem(iOffice, CXml.XmlToObj(typeof(String), pOffice.GetAttribute("sTitle")) as String));
            }
            // The first entry is selected, and the previous office is restored when there was one.
            m_pOffice.SelectedIndex = 0;
            if (pPrevious != null) { m_pOffice.m_pValue = pPrevious; }
            m_pOffice.m_bEventsDisabled = bEvents;
            // Storages and cash registers depend on m_pOffices and the office choice set just
            // above, so they must follow.
            InitializeStoragesAndCashiers();
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void InitializeStoragesAndCashiers()
    {
        try
        {
            // Three flags and three selections are saved so the lists can be rebuilt and both
            // restored at the end.
            Boolean bStorage = m_pStorage.m_bEventsDisabled; m_pStorage.m_bEventsDisabled = true;
            Boolean bCashier = m_pCashier.m_bEventsDisabled; m_pCashier.m_bEventsDisabled = true;
            Boolean bType = m_pType.m_bEventsDisabled; m_pType.m_bEventsDisabled = true;
            Object pStorage = m_pStorage.m_pValue; Object pCashier = m_pCashier.m_pValue; Object pType = m_pType.m_pValue;

            // Both tables are replaced on every call; InitializeTypes reads them right after.
            m_pStorages = new Hashtable();
            m_pStorage.Items.Clear();
            m_pStorage.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLSTORAGES", "Vsa skladišča")));
            m_pCashiers = new Hashtable();
            m_pCashier.Items.Clear();
            m_pCashier.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageItemsTraffic"+"_"+"ALLCASHIERS", "Vse blagajne")));
            foreach (DictionaryEntry pOffice in m_pOffices)
            {
                // With an office chosen only its key passes: office 5 chosen among offices 3, 5
                // and 7 queries office 5 alone. With none chosen every office passes.
                if (m_pOffice.m_pValue != null && !m_pOffice.m_pValue.Equals(pOffice.Key)) { continue; }
                // Each office that passes costs one GetStorages and one GetCashiers request, so
                // three offices with none chosen send six requests.
                foreach (System.Xml.XmlElement pXStorage in Get("GetStorages", "Storage", "iOffice", pOffice.Key))
                {
                    Object iStorage = CXml.XmlToObj(typeof(Int32), pXStorage.GetAttribute("iStorage"));
                    m_pStorages[iStorage] = pXStorage;
                    m_pStorage.Items.Add(new CComboBoxItem(iStorage, CXml.XmlToObj(typeof(String), pXStorage.GetAttribute("sTitle")) as String));
                }
                foreach (System.Xml.XmlElement pXCashier in Get("GetCashiers", "Cashier", "iOffice", pOffice.Key))
                {
                    Object iCashier = CXml.XmlToObj(typeof(Int32), pXCashier.GetAttribute("iCashier"));
                    m_pCashiers[iCashier] = pXCashier;
                    m_pCashier.Items.Add(new CComboBoxItem(iCashier, CXml.XmlToObj(typeof(String), pXCashier.GetAttribute("sTitle")) as String));
                }
            }
            // Each list falls back to its first entry, then gets back its previous choice when
            // there was one.
            m_pStorage.SelectedIndex = 0; if (pStorage != null) { m_pStorage.m_pValue = pStorage; }
            m_pCashier.SelectedIndex = 0; if (pCashier != null) { m_pCashier.m_pValue = pCashier; }
            // InitializeTypes clears the type list and selects its first entry, so the earlier
            // type is restored after it.
            InitializeTypes();
            if (pType != null) { m_pType.m_pValue = pType; }
            // The three saved flags are put back, so the caller's events setting stays as it was.
            m_pStorage.m_bEventsDisabled = bStorage; m_pCashier.m_bEventsDisabled = bCashier; m_pType.m_bEventsDisabled = bType;
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// The sElement rows a one-command request sCommand answers, filtered by sAttribute = pValue
    /// when given; none when the request failed (Send has reported it).
    /// </summary>
    private List<System.Xml.XmlElement> Get(String sCommand, String sElement, String sAttribute, Object pValue)
    {
        // The method returns a list, possibly empty, and never null, so callers can loop over the
        // result directly.
        List<System.Xml.XmlElement> aRows = new List<System.Xml.XmlElement>();
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
        // The filter attribute goes on the command element, for example iOffice on GetStorages.
        if (sAttribute != null) { pRequest["Packet"][sCommand].SetAttribute(sAttribute, CXml.ObjToXml(pValue)); }
        CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pReply == null) { return aRows; }
        // Only direct children of Packet whose name matches sElement are kept; other elements in
        // the reply are ignored.
        foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes) { if (pNode is System.Xml.XmlElement && pNode.Name == sElement) { aRows.Add((System.Xml.XmlElement)pNode); } }
        return aRows;
    }

    /// <summary>
    /// Reads one option check box by key; a missing key or an unchecked box gives false.
    /// </summary>
    private Boolean Option(String sOption)
    {
        CCheckBox pCheckBox = m_pItemsTrafficOptions[sOption] as CCheckBox;
        return pCheckBox != null && pCheckBox.Checked;
    }

    /// <summary>
    /// Turns null into 0, so a line that lacks an amount attribute adds 0 to the sums.
    /// </summary>
    private static Decimal ToDecimal(Object pValue) { return pValue == null ? 0m : Convert.ToDecimal(pValue); }

    /// <summary>
    /// bFetchData: reads the documents of the chosen company, office, storage, cash register,
    /// document type and period (GetDocuments) and sums their items' amounts and values into
    /// m_pItemsTraffic, one level per chosen "Loči po" option and the items last when "Prikazuj
    /// artikle" is on; the chosen item, partner and user keep only their lines. Then shows the
    /// report in the grid, or builds it as HTML (pSb, Printer) or writes it to a CSV/TXT file.
    /// </summary>
    public void Print(TItemsTraffic.PrintType pType, [MarshalAs(UnmanagedType.U1)] Boolean bFetchData, ref StringBuilder pSb)
    {
        try
        {
            // Without bFetchData the stored tree is reused, so Print and Export output the data of
            // the last Refresh, whatever filters changed since.
            if (bFetchData)
            {
                // The order of these checks fixes the level order: with offices, months and items
                // on, the tree goes office, then month, then item.
                List<String> aColumns = new List<String>();
                if (Option("bGroupByOffices")) { aColumns.Add("sOffice"); }
                if (Option("bGroupByMonths")) { aColumns.Add("sMonth"); }
                if (Option("bGroupByDays")) { aColumns.Add("sDay"); }
                if (Option("bGroupByHours")) { aColumns.Add("sHour"); }
                if (Option("bGroupByDocument")) { aColumns.Add("sDocument"); }
                if (Option("bGroupByPartners")) { aColumns.Add("sPartner"); }
                if (Option("bGroupByUsers")) { aColumns.Add("iUser"); }
                if (Option("bGroupByTargetStorages")) { aColumns.Add("sTargetStorage"); }
                if (Option("bGroupByTaxes")) { aColumns.Add("iOutputTaxPercent"); }
                if (Option("bGroupByDiscounts")) { aColumns.Add("iDiscount"); }
                if (Option("bItems")) { aColumns.Add("iItem"); }
                // The root level covers the first column, index 0.
                TItemsTraffic pTraffic = new TItemsTraffic(aColumns.ToArray(), 0);

                // A single GetDocuments request carries the company, office, storage, cash
                // register and partner filters.
                CCommunicationDocument pRequest = new CCommunicationDocument();
                System.Xml.XmlElement pGet = pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments")) as System.Xml.XmlElement;
                // Combo values go in as they are, so the null all-entries choice is sent as null
                // too.
                pGet.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
                pGet.SetAttribute("iOffice", CXml.ObjToXml(m_pOffice.m_pValue));
                pGet.SetAttribute("iStorage", CXml.ObjToXml(m_pStorage.m_pValue));
                pGet.SetAttribute("iCashier", CXml.ObjToXml(m_pCashier.m_pValue));
                pGet.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
                // The combined entries (1000 and up) stand for the document types their titles name.
                Int32[] aTypes = null;
                if (m_pType.m_pValue != null)
                {
                    Int32 iType = (Int32)m_pType.m_pValue;
                    // A combined entry sends several Type children: 1003 sends types 1 and 3, and
                    // 1007 sends types 23 to 26. Any value below 1000 is sent alone.
                    if (iType == 1003) { aTypes = new Int32[] { 1, 3 }; }
                    else if (iType == 1004) { aTypes = new Int32[] { 1, 13 }; }
                    else if (iType == 1007) { aTypes = new Int32[] { 23, 24, 25, 26 }; }
                    else if (iType == 1000) { aTypes = new Int32[] { 2 }; }
                    else if (iType == 1001 || iType == 1002 || iType == 1005) { aTypes = new Int32[] { 1 }; }
                    else if (iType == 1006) { aTypes = new Int32[] { 2, 1 }; }
                    else { aTypes = new Int32[] { iType }; }
                    // One Type child is added per type number; with the all-types entry no Type
                    // child is sent.
                    foreach (Int32 i in aTypes) { (pGet.AppendChild(pRequest.CreateElement("Type")) as System.Xml.XmlElement).SetAttribute("iType", CXml.ObjToXml(i)); }
                }
                String sDateColumn = m_pDateColumn.m_pValue as String;
                // Only the document date is sent to the server as a range; for pServiced the range
                // is applied only by the date check in the loop below.
                if (sDateColumn == "pCreated")
                {
                    pGet.SetAttribute("pFromDate", CXml.ObjToXml(m_pFromDate.Value));
                    pGet.SetAttribute("pToDate", CXml.ObjToXml(m_pToDate.Value));
                }
                // A null reply leaves the new tree empty, and the empty tree still replaces
                // m_pItemsTraffic below.
                CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                Hashtable pUsers = new Hashtable();
                // User titles are fetched only when the user level is on, since nothing else reads
                // them.
                if (aColumns.Contains("iUser")) { foreach (System.Xml.XmlElement pUser in Get("GetUsers", "User", null, null)) { pUsers[CXml.XmlToObj(typeof(Int32), pUser.GetAttribute("iUser"))] = CXml.XmlToObj(typeof(String), pUser.GetAttribute("sTitle")); } }

                if (pReply != null)
                {
                    foreach (System.Xml.XmlNode pNode in pReply["Packet"].ChildNodes)
                    {
                        System.Xml.XmlElement pDocument = pNode as System.Xml.XmlElement;
                        // Only Document children of Packet are read.
                        if (pDocument == null || pDocument.Name != "Document") { continue; }
                        // The date comes from the chosen attribute, falls back to pCreated, and
                        // documents without either are skipped.
                        Object pDate = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute(sDateColumn));
                        if (pDate == null) { pDate = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated")); }
                        // Both ends are inclusive: with the default range, a document made at
                        // 00:00:00 on the first day of the month is kept.
                        if (pDate == null || (DateTime)pDate < m_pFromDate.Value || (DateTime)pDate > m_pToDate.Value) { continue; }
                        Object iUser = CXml.XmlToObj(typeof(Int32), pDocument.GetAttribute("iUser"));
                        // Documents by other users are skipped when a user is chosen.
                        if (m_iUser != null && !m_iUser.Equals(iUser)) { continue; }
                        // Documents without a Partner child have a null partner and fall under the
                        // null element of the partner level.
                        String sPartner = pDocument["Partner"] != null ? pDocument["Partner"].GetAttribute("sTitle") : null;
                        Object iOffice = CXml.XmlToObj(typeof(Int32), pDocument.GetAttribute("iOffice"));
                        Object iTargetStorage = CXml.XmlToObj(typeof(Int32), pDocument.GetAttribute("iTargetStorage"));
                        String sDocument = pDocument.GetAttribute("sDocument");
                        // A document with an empty sDocument is titled iComputer-iSequence
                        // instead.
                        if (sDocument == "") { sDocument = pDocument.GetAttribute("iComputer") + "-" + pDocument.GetAttribute("iSequence"); }

                        foreach (System.Xml.XmlNode pItemNode in pDocument.ChildNodes)
                        {
                            System.Xml.XmlElement pItem = pItemNode as System.Xml.XmlElement;
                            if (pItem == null || pItem.Name != "Item") { continue; }
                            Object iItem = CXml.XmlToObj(typeof(Int32), pItem.GetAttribute("iItem"));
                            // When an item is chosen, all other item lines are skipped.
                            if (m_iItem != null && !m_iItem.Equals(iItem)) { continue; }

                            // Each line starts at the root and walks down one level per column.
                            TItemsTraffic pLevel = pTraffic;
                            // The bound is Count inclusive, so with no columns the loop still runs
                            // once and all lines add into the root's null element.
                            for (int i = 0; i <= aColumns.Count; i++)
                            {
                                // This stops before reading past the last column when columns
                                // exist.
                                if (aColumns.Count > 0 && i == aColumns.Count) { break; }
                                Object pKey = null; String sTitle = null;
                                String sColumn = aColumns.Count > 0 ? aColumns[i] : null;
                                // Each level picks its key and title from the line or its
                                // document. The office, user and target storage levels fall back
                                // to the id text when no title is known. Month, day and hour use
                                // the formatted date as both key and title. The document level
                                // keys on iComputer-iSequence, so documents sharing an sDocument
                                // stay apart. The partner level keys on the title, so partners
                                // with equal titles merge.
                                if (sColumn == "sOffice") { pKey = iOffice; sTitle = (iOffice != null && m_pOffices[iOffice] != null) ? (m_pOffices[iOffice] as System.Xml.XmlElement).GetAttribute("sTitle") : Convert.ToString(iOffice); }
                                else if (sColumn == "sMonth") { sTitle = ((DateTime)pDate).ToString("MM.yyyy"); pKey = sTitle; }
                                else if (sColumn == "sDay") { sTitle = ((DateTime)pDate).ToString("dd.MM.yyyy"); pKey = sTitle; }
                                else if (sColumn == "sHour") { sTitle = ((DateTime)pDate).ToString("HH") + ":00"; pKey = sTitle; }
                                else if (sColumn == "sDocument") { pKey = pDocument.GetAttribute("iComputer") + "-" + pDocument.GetAttribute("iSequence"); sTitle = sDocument; }
                                else if (sColumn == "sPartner") { pKey = sPartner; sTitle = sPartner; }
                                else if (sColumn == "iUser") { pKey = iUser; sTitle = (iUser != null && pUsers[iUser] != null) ? pUsers[iUser] as String : Convert.ToString(iUser); }
                                else if (sColumn == "sTargetStorage") { pKey = iTargetStorage; sTitle = (iTargetStorage != null && m_pStorages[iTargetStorage] != null) ? (m_pStorages[iTargetStorage] as System.Xml.XmlElement).GetAttribute("sTitle") : Convert.ToString(iTargetStorage); }
                                else if (sColumn == "iOutputTaxPercent") { pKey = CXml.XmlToObj(typeof(Decimal), pItem.GetAttribute("iOutputTaxPercent")); sTitle = Convert.ToString(pKey); }
                                else if (sColumn == "iDiscount") { pKey = CXml.XmlToObj(typeof(Decimal), pItem.GetAttribute("iDiscount")); sTitle = Convert.ToString(pKey); }
                                else if (sColumn == "iItem") { pKey = iItem; sTitle = pItem.GetAttribute("sTitle"); }
                                // A null key is replaced by the level's m_pNullElement, so lines
                                // with no value for this level share one element.
                                if (pKey == null) { pKey = pLevel.m_pNullElement; }

                                TItemsTrafficElement pElement;
                                // The first line for a key creates its element, and the title is
                                // taken from that line.
                                if (!pLevel.m_pElements.TryGetValue(pKey, out pElement))
                                {
                                    pElement = new TItemsTrafficElement();
                                    pElement.m_pValues = new Hashtable();
                                    pElement.m_pValues["sTitle"] = sTitle;
                                    // iComputer and iSequence are kept on document elements only,
                                    // and sCipher and sUnit on item elements only.
                                    if (sColumn == "sDocument") { pElement.m_pValues["iComputer"] = CXml.XmlToObj(typeof(Int32), pDocument.GetAttribute("iComputer")); pElement.m_pValues["iSequence"] = CXml.XmlToObj(typeof(Int32), pDocument.GetAttribute("iSequence")); }
                                    if (sColumn == "iItem") { pElement.m_pValues["sCipher"] = pItem.GetAttribute("sCipher"); pElement.m_pValues["sUnit"] = pItem.GetAttribute("sUnit"); }
                                    pLevel.m_pElements[pKey] = pElement;
                                }
                                // The line's five sums are added on every level along its path, so
                                // each element holds the subtotal of the lines below it: a line
                                // with amount 2 adds 2 to its office element and to its item
                                // element.
                                foreach (String sSum in new String[] { "iAmount", "iTotalNett", "iOutputTaxTotal", "iDiscountTotal", "iTotal" })
                                {
                                    pElement.m_pValues[sSum] = ToDecimal(pElement.m_pValues[sSum]) + ToDecimal(CXml.XmlToObj(typeof(Decimal), pItem.GetAttribute(sSum)));
                                }
                                // After the last column the walk stops; with no columns, 0 + 1 >=
                                // 0 also stops it after the single pass.
                                if (i + 1 >= aColumns.Count) { break; }
                                // A child level shares the column array and covers the next index.
                                if (pElement.m_pChildNode == null) { pElement.m_pChildNode = new TItemsTraffic(pTraffic.m_aColumns, i + 1); }
                                pLevel = pElement.m_pChildNode;
                            }
                        }
                    }
                }
                // The tree is replaced only after every document has been read.
                m_pItemsTraffic = pTraffic;
            }

            // The report's columns: one per level (the item level as cipher, title and unit), then
            // the sums.
            List<String> aNames = new List<String>(); List<String> aTitles = new List<String>();
            // After OnPageRemoved the columns are null, so the report has no level columns and no
            // rows.
            String[] aLevels = m_pItemsTraffic.m_aColumns == null ? new String[0] : m_pItemsTraffic.m_aColumns;
            foreach (String sColumn in aLevels)
            {
                // The item level gives three columns: cipher, title and unit.
                if (sColumn == "iItem")
                {
                    aNames.Add("sCipher"); aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"CIPHER", "Šifra"));
                    aNames.Add("sTitle"); aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"ITEM", "Artikel"));
                    aNames.Add("sUnit"); aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"UNIT", "Enota"));
                    continue;
                }
                // Each other level adds one name and one title, keeping both lists parallel.
                aNames.Add(sColumn);
                if (sColumn == "sOffice") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"OFFICE", "Poslovalnica")); }
                if (sColumn == "sMonth") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"MONTH", "Mesec")); }
                if (sColumn == "sDay") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"DAY", "Dan")); }
                if (sColumn == "sHour") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"HOUR", "Ura")); }
                if (sColumn == "sDocument") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"DOCUMENT", "Dokument")); }
                if (sColumn == "sPartner") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"532B1128", "Partner")); }
                if (sColumn == "iUser") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"4EDBF5C0", "Uporabnik")); }
                if (sColumn == "sTargetStorage") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"TARGETSTORAGE", "Ciljno skladišče")); }
                if (sColumn == "iOutputTaxPercent") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"TAX", "DDV %")); }
                if (sColumn == "iDiscount") { aTitles.Add(CTranslator.Translate("PageItemsTraffic"+"_"+"DISCOUNT", "Popust %")); }
            }
            // The same five sums that the fetch adds on every level.
            String[] aSums = new String[] { "iAmount", "iTotalNett", "iOutputTaxTotal", "iDiscountTotal", "iTotal" };
            String[] aSumTitles = new String[] {
                CTranslator.Translate("PageItemsTraffic"+"_"+"AMOUNT", "Količina"), CTranslator.Translate("PageItemsTraffic"+"_"+"TOTALNETT", "Neto vrednost"),
                CTranslator.Translate("PageItemsTraffic"+"_"+"OUTPUTTAX", "DDV"), CTranslator.Translate("PageItemsTraffic"+"_"+"DISCOUNTTOTAL", "Popust"),
                CTranslator.Translate("PageItemsTraffic"+"_"+"TOTAL", "Vrednost") };

            // One row per element of the deepest level, with the titles of the levels above it.
            List<Object[]> aRows = new List<Object[]>();
            // One key pair per row, which only the grid output uses.
            List<Object[]> aKeys = new List<Object[]>();
            // Totals start at 0 and add each leaf once; the leaves split the lines between them,
            // so the totals match the sum of all lines.
            Object[] pTotals = new Object[aSums.Length];
            for (int i = 0; i < aSums.Length; i++) { pTotals[i] = 0m; }
            List<TItemsTrafficElement> aLeaves = new List<TItemsTrafficElement>();
            List<List<Object>> aLeafTitles = new List<List<Object>>();
            // Walk fills the leaves and their titles in the same order, so index i of both lists
            // describes the same row.
            Walk(m_pItemsTraffic, new List<Object>(), aLeaves, aLeafTitles);
            for (int i = 0; i < aLeaves.Count; i++)
            {
                List<Object> aCells = new List<Object>(aLeafTitles[i]);
                // Only document elements hold these values, so a row opens a document only when
                // the document level is the deepest one; otherwise both are null.
                Object[] aKey = new Object[] { aLeaves[i].m_pValues["iComputer"], aLeaves[i].m_pValues["iSequence"] };
                for (int j = 0; j < aSums.Length; j++)
                {
                    aCells.Add(ToDecimal(aLeaves[i].m_pValues[aSums[j]]));
                    pTotals[j] = (Decimal)pTotals[j] + ToDecimal(aLeaves[i].m_pValues[aSums[j]]);
                }
                aRows.Add(aCells.ToArray());
                aKeys.Add(aKey);
            }

            // Grid output binds a new table and returns without building any text.
            if (pType == TItemsTraffic.PrintType.DataGrid)
            {
                DataTable pTable = new DataTable();
                // Level columns are text columns captioned with their titles; sum columns are
                // Decimal columns.
                for (int i = 0; i < aNames.Count; i++) { pTable.Columns.Add(aNames[i], typeof(String)).Caption = aTitles[i]; }
                for (int i = 0; i < aSums.Length; i++) { pTable.Columns.Add(aSums[i], typeof(Decimal)).Caption = aSumTitles[i]; }
                // The key columns come last and are hidden below, but OnDoubleClick reads them.
                pTable.Columns.Add("iComputer", typeof(Int32)); pTable.Columns.Add("iSequence", typeof(Int32));
                for (int i = 0; i < aRows.Count; i++)
                {
                    List<Object> aCells = new List<Object>(aRows[i]);
                    // Null keys are stored as DBNull, which OnDoubleClick ignores.
                    aCells.Add(aKeys[i][0] ?? (Object)DBNull.Value); aCells.Add(aKeys[i][1] ?? (Object)DBNull.Value);
                    pTable.Rows.Add(aCells.ToArray());
                }
                // Binding generates the grid columns from the table, since AutoGenerateColumns is
                // on.
                m_pDataGrid.DataSource = pTable;
                foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns)
                {
                    // Each generated column takes its header text from the caption of its table
                    // column.
                    pColumn.HeaderText = pTable.Columns[pColumn.DataPropertyName].Caption;
                    if (pColumn.Name == "iComputer" || pColumn.Name == "iSequence") { pColumn.Visible = false; }
                    // The amount shows four decimals and the other sums two, so 3 shows as 3.0000
                    // in iAmount and as 3.00 in iTotal.
                    if (pTable.Columns[pColumn.DataPropertyName].DataType == typeof(Decimal)) { pColumn.DefaultCellStyle.Format = pColumn.Name == "iAmount" ? "N4" : "N2"; pColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight; }
                }
                return;
            }

            if (pType == TItemsTraffic.PrintType.Printer)
            {
                // A new builder replaces whatever the caller passed in.
                pSb = new StringBuilder();
                pSb.Append("<h1>" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"4BBF1D66", "Po artiklih")) + "</h1>");
                // The heading shows the chosen range as day, month and year.
                pSb.Append("<p>" + CXml.Escape(m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");
                pSb.Append("<table width=\"100%\"><tr>");
                foreach (String sTitle in aTitles) { pSb.Append("<th>" + CXml.Escape(sTitle) + "</th>"); }
                foreach (String sTitle in aSumTitles) { pSb.Append("<th>" + CXml.Escape(sTitle) + "</th>"); }
                pSb.Append("</tr>");
                foreach (Object[] aCells in aRows)
                {
                    pSb.Append("<tr>");
                    for (int i = 0; i < aCells.Length; i++)
                    {
                        // Level cells are escaped text; sum cells are right-aligned numbers with
                        // four decimals for the amount and two for the rest.
                        if (i < aNames.Count) { pSb.Append("<td>" + CXml.Escape(Convert.ToString(aCells[i])) + "</td>"); }
                        else { pSb.Append("<td align=\"right\">" + ((Decimal)aCells[i]).ToString(aSums[i - aNames.Count] == "iAmount" ? "N4" : "N2") + "</td>"); }
                    }
                    pSb.Append("</tr>");
                }
                // Math.Max keeps at least one label cell, so the totals row is labelled even with
                // no level columns.
                pSb.Append("<tr><td colspan=\"" + Math.Max(aNames.Count, 1) + "\"><b>" + CXml.Escape(CTranslator.Translate("PageItemsTraffic"+"_"+"TOTALS", "SKUPAJ")) + "</b></td>");
                for (int i = 0; i < aSums.Length; i++) { pSb.Append("<td align=\"right\"><b>" + ((Decimal)pTotals[i]).ToString(aSums[i] == "iAmount" ? "N4" : "N2") + "</b></td>"); }
                pSb.Append("</tr></table>");
                return;
            }

            if (pType == TItemsTraffic.PrintType.ExportCSV || pType == TItemsTraffic.PrintType.ExportTXT)
            {
                // CSV uses a semicolon between values and TXT a tab.
                String sSeparator = (pType == TItemsTraffic.PrintType.ExportCSV) ? ";" : "\t";
                SaveFileDialog pDialog = new SaveFileDialog();
                pDialog.FileName = "itemstraffic";
                pDialog.DefaultExt = (pType == TItemsTraffic.PrintType.ExportCSV) ? "csv" : "txt";
                // For CSV the filter reads CSV (*.csv)|*.csv.
                pDialog.Filter = pDialog.DefaultExt.ToUpper() + " (*." + pDialog.DefaultExt + ")|*." + pDialog.DefaultExt;
                // A cancelled dialog writes nothing.
                if (pDialog.ShowDialog() != DialogResult.OK) { return; }
                StringBuilder pOutput = new StringBuilder();
                List<String> aHeader = new List<String>(aTitles); aHeader.AddRange(aSumTitles);
                // The header uses the translated titles, not the column names.
                pOutput.AppendLine(String.Join(sSeparator, aHeader.ToArray()));
                foreach (Object[] aCells in aRows)
                {
                    String[] aText = new String[aCells.Length];
                    // Values are written with Convert.ToString in the current culture, without the
                    // grid's number formats.
                    for (int i = 0; i < aCells.Length; i++) { aText[i] = Convert.ToString(aCells[i]); }
                    pOutput.AppendLine(String.Join(sSeparator, aText));
                }
                // The file is written as UTF-8; a write error is shown in a message and the method
                // goes on.
                try { System.IO.File.WriteAllText(pDialog.FileName, pOutput.ToString(), Encoding.UTF8); }
                catch (Exception pException) { CDebug.Show(CTranslator.Translate("PageItemsTraffic"+"_"+"4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error); }
            }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// Collects the elements of the deepest level under pLevel, each with the titles of the levels
    /// above it and its own (an item as cipher, title and unit).
    /// </summary>
    private static void Walk(TItemsTraffic pLevel, List<Object> aTitles, List<TItemsTrafficElement> aLeaves, List<List<Object>> aLeafTitles)
    {
        // Each element of the level is visited once, in the dictionary's order.
        foreach (TItemsTrafficElement pElement in pLevel.m_pElements.Values)
        {
            List<Object> aCells = new List<Object>(aTitles);
            // A level adds a title only when its index lies inside the column array, so a root
            // with no columns adds none and the single leaf row holds only sums.
            if (pLevel.m_aColumns != null && pLevel.m_iColumn >= 0 && pLevel.m_iColumn < pLevel.m_aColumns.Length)
            {
                if (pLevel.m_aColumns[pLevel.m_iColumn] == "iItem") { aCells.Add(pElement.m_pValues["sCipher"]); aCells.Add(pElement.m_pValues["sTitle"]); aCells.Add(pElement.m_pValues["sUnit"]); }
                else { aCells.Add(pElement.m_pValues["sTitle"]); }
            }
            // Elements with children are not rows; their titles pass down, so office A with items
            // X and Y gives two rows that both start with A.
            if (pElement.m_pChildNode != null) { Walk(pElement.m_pChildNode, aCells, aLeaves, aLeafTitles); continue; }
            aLeaves.Add(pElement);
            aLeafTitles.Add(aCells);
        }
    }

    /// <summary>
    /// The print preview's callback: the report of the state registered by Print as HTML.
    /// </summary>
    public static StringBuilder PrintCallBack(Object pData)
    {
        try
        {
            // The state is the array Print registered with SetCallBack; its first entry is the
            // bFetchData flag.
            Object[] pArrObs = pData as Object[];
            StringBuilder pSb = null;
            // The preview gets its HTML from the overload through Instance, the same page that
            // registered the callback.
            Instance.Print(TItemsTraffic.PrintType.Printer, (Boolean)pArrObs[0], ref pSb);
            return pSb;
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
        // After an error the preview receives null.
        return null;
    }

    /// <summary>
    /// Company and office changes refill the lists below them; the transfer type shows the target
    /// storage option; an emptied user box drops the user.
    /// </summary>
    public void OnValueChanged(Object pSender, EventArgs pArgs)
    {
        try
        {
            // A company change refills offices, which refills storages, cash registers and types
            // in turn.
            if (pSender == m_pCompany) { InitializeOffices(); }
            // An office change refills only storages, cash registers and types.
            if (pSender == m_pOffice) { InitializeStoragesAndCashiers(); }
            if (pSender == m_pType)
            {
                // The target storage option is offered only for type value 10.
                Boolean bTransfer = m_pType.m_pValue != null && (Int32)m_pType.m_pValue == 10;
                m_pLayout["pItemsTrafficOptionsContainer[bGroupByTargetStorages]"].m_bVisible = bTransfer;
                // The hidden option is unchecked, so it cannot add a target storage level to the
                // next report.
                if (!bTransfer) { ((CCheckBox)m_pItemsTrafficOptions["bGroupByTargetStorages"]).Checked = false; }
            }
            // An emptied user box drops the chosen user, so Print keeps every user's documents
            // again.
            if (pSender == m_pUserSearch && (m_pUserSearch.m_pValue == null || m_pUserSearch.m_pValue.Equals(""))) { m_iUser = null; }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// F5 (or Enter in the item box) chooses the item in CWndItems, Enter in the partner box the
    /// partner in CWndPartners, Enter in the user box the user in CWndUsers.
    /// </summary>
    public void OnKeyDown(Object pSender, KeyEventArgs pArgs)
    {
        try
        {
            // Keys that are already handled, and keys that arrive while another page is selected,
            // are ignored.
            if (pArgs.Handled || m_pParent == null || (Object)m_pParent.SelectedPage != (Object)this) { return; }
            // F5 works anywhere on the page; Enter opens the item dialog only from the item box.
            if (pArgs.KeyCode == Keys.F5 || (pArgs.KeyCode == Keys.Return && m_pItemSearch.Focused))
            {
                pArgs.Handled = true;
                CWndItems pItems = CWndItems.Instance;
                // The item box text is copied into the dialog's input with its events off, which
                // gives the dialog a starting search.
                pItems.m_pInput.m_bEventsDisabled = true; pItems.m_pInput.m_pValue = m_pItemSearch.m_pValue; pItems.m_pInput.m_bEventsDisabled = false;
                // A cancelled dialog or one with no current row keeps the previous item.
                if (pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null) { return; }
                m_iItem = pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
                // The box shows the chosen item's title, and m_iItem holds its iItem.
                m_pItemSearch.m_pValue = pItems.m_pDataGrid.CurrentRow.Cells["sTitle"].Value as String;
            }
            else if (pArgs.KeyCode == Keys.Return && m_pPartnerSearch.Focused)
            {
                pArgs.Handled = true;
                CWndPartners pPartners = CWndPartners.Instance;
                pPartners.m_pInput.m_bEventsDisabled = true; pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue; pPartners.m_pInput.m_bEventsDisabled = false;
                // A cancelled dialog or a null partner keeps the previous partner.
                if (pPartners.ShowDialog() != DialogResult.OK || pPartners.m_iPartner == null) { return; }
                m_iPartner = pPartners.m_iPartner;
                // Find with an always-true test returns the first Partner element of the reply, or
                // null when there is none.
                System.Xml.XmlElement pPartner = Get("GetPartners", "Partner", "iPartner", m_iPartner).Find(delegate (System.Xml.XmlElement p) { return true; });
                m_pPartnerSearch.m_pValue = pPartner == null ? null : pPartner.GetAttribute("sTitle");
            }
            else if (pSender == m_pUserSearch && pArgs.KeyCode == Keys.Return)
            {
                pArgs.Handled = true;
                // The dialog starts on the current user; a cancel keeps it.
                CWndUsers.Instance.m_iUser = m_iUser;
                if (CWndUsers.Instance.ShowDialog() != DialogResult.OK) { return; }
                m_iUser = CWndUsers.Instance.m_iUser;
                System.Xml.XmlElement pUser = Get("GetUsers", "User", "iUser", m_iUser).Find(delegate (System.Xml.XmlElement p) { return true; });
                // Events are off while the title is written; otherwise a null title would reach
                // OnValueChanged and clear the m_iUser chosen just above.
                m_pUserSearch.m_bEventsDisabled = true;
                m_pUserSearch.m_pValue = pUser == null ? null : pUser.GetAttribute("sTitle");
                m_pUserSearch.m_bEventsDisabled = false;
            }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// A double click on a row of a report split by document shows that document.
    /// </summary>
    public void OnDoubleClick(Object pSender, EventArgs pArgs)
    {
        try
        {
            // Grids built by Print always have the iComputer column, so this stops only before the
            // first grid has been bound or when no row is current.
            if (m_pDataGrid.CurrentRow == null || !m_pDataGrid.Columns.Contains("iComputer")) { return; }
            Object iComputer = m_pDataGrid.CurrentRow.Cells["iComputer"].Value; Object iSequence = m_pDataGrid.CurrentRow.Cells["iSequence"].Value;
            // DBNull keys, from rows that are not document rows, fail this test and open nothing.
            if (!(iComputer is Int32) || !(iSequence is Int32)) { return; }
            CDocument.PrintDocument((Int32)iComputer, (Int32)iSequence, null);
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// The grid's menu opens only over a row.
    /// </summary>
    public void OnOpening(Object pSender, System.ComponentModel.CancelEventArgs pArgs)
    {
        try
        {
            // A grid with no current row gets no menu.
            if (m_pDataGrid.CurrentRow == null) { pArgs.Cancel = true; }
        }
        catch (Exception pEx)
        {
            String sMsg = pEx.Message + "(" + pEx.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// The summary row is labelled in the report's first column.
    /// </summary>
    public void OnSummaryColumnsBeforeDisplayValues(Object pSender, CDataGridView.SummaryColumnsEventArgs pArgs)
    {
        try
        {
            // The label goes into whatever column comes first, which is the first level column or,
            // with no levels, the first sum column.
            if (m_pDataGrid.Columns.Count > 0 && pArgs.m_pSummary != null) { pArgs.m_pSummary[m_pDataGrid.Columns[0].Name] = CTranslator.Translate("PageItemsTraffic"+"_"+"TOTALS", "SKUPAJ") + ":"; }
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
            // Refresh fetches the data and shows it in the grid.
            if (pSender == m_pRefresh) { Print(TItemsTraffic.PrintType.DataGrid, true); }
            // Export uses the tree of the last Refresh and writes it as the chosen file type.
            if (pSender == m_pExport)
            {
                if (m_pExportType.m_pValue == null) { CDebug.Show(CTranslator.Translate("PageItemsTraffic"+"_"+"EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error); return; }
                // This unboxing cast needs every non-null value in m_pExportType to be a boxed
                // TItemsTraffic.PrintType, otherwise it throws InvalidCastException. The null
                // placeholder is stopped by the check above.
                Print((TItemsTraffic.PrintType)m_pExportType.m_pValue, false);
            }
            // base.OnSubmit sees every submit that passed the page check above, after these
            // branches.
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
                Int32 iTotalHeight = ((CPanel)m_pLayout["pContainer"].m_pPanel).m_iTotalHeight;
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
        /// <summary>
        /// The property id, boxed; the constructor sets it to null.
        /// </summary>
        public System.ValueType m_iProperty;
        public System.Xml.XmlElement m_pXmlProperty;
        /// <summary>
        /// The layout element of the slot's row, pGroupPropertyContainer[i].
        /// </summary>
        public CPanel.Element m_pContainer;
        /// <summary>
        /// The label of cell pGroupProperty[i], which holds the slot's title.
        /// </summary>
        public Label m_pTitle;
        /// <summary>
        /// The value combo box of the slot, placed in pGroupPropertyValue[i].
        /// </summary>
        public CComboBox m_pValue;

        /// <summary>
        /// Fields are filled by the page constructor, one object per slot from 0 to 19.
        /// </summary>
        public TGroupProperty()
        {
        }
    }
}
