/*
 * Builds one shared dialog for adding or editing a branch office: its company, region, document
 * language, title, wholesale flag, document city, two header texts, an optional own bank account
 * with BIC, a module packet and a grid of module checkboxes. The constructor lays the form out
 * from table markup and creates the controls. OnLoad refills the company, region and language
 * combos from the server, clears every field and, when m_iOffice is set, loads that office with
 * GetOffices. Value changes go through OnValueChanged either to InitializeScreen, which enables or
 * shows fields by the service-user flag and the bank checkbox, or to RefreshBankBic. F12 runs
 * Submit, which validates the fields, sends AddOffice or UpdateOffice and closes with OK, while
 * Escape closes with Cancel. The constructor and each public method catch their own exceptions and
 * report them through CDebug.
 */
using System;
using System.Drawing;
using System.Web.Services.Protocols;
using System.Security.Cryptography;
using System.Data.Odbc;
using System.Xml;
using System.Windows.Forms;
using System.Collections;

internal partial class CWndAddOffice : CWindow {
	/// <summary>
	/// The single shared window. The constructor stores itself here on its first run, and Instance
	/// returns it.
	/// </summary>
	public static CWndAddOffice m_pInstance = null;

	/// <summary>
	/// Selects the mode. Null means add mode and a boxed office id means edit mode. OnLoad uses it
	/// to decide whether to fetch an office, and Submit uses it to choose between AddOffice and
	/// UpdateOffice. After a successful add, Submit stores the new id here. Nothing in this class
	/// resets it to null, so it keeps its last value between showings.
	/// </summary>
	public System.ValueType m_iOffice = null;

	/// <summary>
	/// Root panel built from the table markup in the constructor. Its string indexer returns the
	/// cell with that id, and the controls are added to those cells.
	/// </summary>
	public CPanel m_pLayout;

	public CComboBox m_pCompany;

	public CComboBox m_pRegion;

	public CComboBox m_pOffice;

	public CTextBox m_pTitle;

	public CCheckBox m_pWholeSale;

	public CTextBox m_pDocumentCity;

	public CTextBox m_pHeaderNormal;

	public CTextBox m_pHeaderRaw;

	public CComboBox m_pLanguage;

	public CTextBox m_pBankAccount;

	public CTextBox m_pBankBic;

	public CCheckBox m_pDisplayBankAccount;

	/// <summary>
	/// Ordered list of two-element string arrays: the module key, then the translated caption.
	/// Submit writes Module elements in this order. Where each checkbox appears on screen comes
	/// from the markup cells, not from this order.
	/// </summary>
	public System.Collections.ArrayList m_aModules;

	/// <summary>
	/// Maps each module key to its CCheckBox, so OnLoad and Submit can find a checkbox by the key
	/// the server uses.
	/// </summary>
	public System.Collections.Hashtable m_pModules;

	/// <summary>
	/// Packet selector. The first item has a null value and stands for "no packet". The other items
	/// carry the packet keys sent as sModulesPacket.
	/// </summary>
	public CComboBox m_pModulesPacket;

 public CWndAddOffice () : base () {
  System.Boolean bDone = false;
  try {
   try {
    // If a window already exists, the constructor returns before building anything. The new object
    // then has no controls, and m_pInstance and Instance still point at the first window.
    if (CWndAddOffice.m_pInstance != null) {
     bDone = true;
     return;
    }
    // This is assigned before the layout is built. A construction that fails partway and ends in
    // the catch below still leaves this object stored as the instance.
    CWndAddOffice.m_pInstance = this;
    this.Size = new System.Drawing.Size(780, 580);
    ((System.Windows.Forms.Form)this).Text = CTranslator.Translate("WndAddOffice" + "_" + "4BBF1DFF", "Urejanje podatkov o poslovalnici");
    this.Load += new System.EventHandler(this.OnLoad);
    this.Shown += new System.EventHandler(this.OnShown);
    this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
    this.m_pLayout = new CPanel();
    // In the markup, pMainOwner scrolls vertically and holds the pMainContainer row, whose height
    // is set below to the content height. Cell ids such as iCompany, sTitle and pModules[key] are
    // where the controls are added. The pBankAccount and pBankBic rows start hidden. The grey
    // pStatus row at the bottom holds the shortcut bar.
    this.m_pLayout.Initialize(
     "<table><tr height=\"*\"><td width=\"*\"><table id=\"pMainOwner\" style=\"overflow-y: auto;\"><tr height=\"100px\" id=\"pMainContainer\"><td width=\"*\"><table id=\"pContainer\"><tr height=\"22px\"><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "COMPANY", "Podjetje")) +
     "</td><td width=\"160px\" id=\"iCompany\"></td></tr><tr height=\"22px\"><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4E243A74", "Regija")) +
     "</td><td width=\"160px\" id=\"iRegion\"></td></tr><tr height=\"22px\"><td width=\"160px\">" +
     CTranslator.Translate("WndAddOffice" + "_" + "5074B33D", "Privzeti jezik dokumentov") +
     "</td><td width=\"160px\" id=\"sLanguage\"></td></tr><tr height=\"22px\"><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4BD0CFE2", "Naziv poslovalnice")) +
     "</td><td width=\"160px\" id=\"sTitle\"></td></tr><tr height=\"22px\"><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4BD0CFE4", "Veleprodaja")) +
     "</td><td width=\"160px\" id=\"bWholeSale\"></td></tr><tr height=\"22px\"><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4BD0CFE8", "Kraj izdaje dokumenta")) +
     "</td><td width=\"160px\" id=\"sDocumentCity\"></td></tr><tr height=\"22px\"><td width=\"260px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "54AFC8DF", "TRR je različen od TRR na nivoju podjetja")) +
     "</td><td width=\"220px\" id=\"pDisplayBankAccount\"></td></tr><tr height=\"22px\" id=\"pBankAccount\" style=\"display: none\"><td width=\"20px\"></td><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4D300901", "TRR")) +
     "</td><td width=\"220px\" id=\"sBankAccount\"></td></tr><tr height=\"22px\" id=\"pBankBic\" style=\"display: none\"><td width=\"20px\"></td><td width=\"160px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "5452398E", "SWIFT-BIC koda banke")) +
     "</td><td width=\"80px\" id=\"sBankBic\"></td></tr><tr height=\"20px\"><td width=\"350px\" align=\"center\" style=\"font-weight: bold\">" +
     CTranslator.Translate("WndAddOffice" + "_" + "4D2F16E0", "A4 tiskalnik") +
     "</td><td width=\"350px\" align=\"center\" style=\"font-weight: bold; padding-left: 5px;\">" +
     CTranslator.Translate("WndAddOffice" + "_" + "4D2F16F7", "Paragonski tiskalnik") +
     "</td></tr><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" +
     CTranslator.Translate("WndAddOffice" + "_" + "4D307570", "GLAVA POSLOVALNICE VSEH DOKUMENTOV") +
     "</td></tr><tr height=\"80px\"><td width=\"350px\" id=\"sHeaderNormal\"></td><td width=\"1px\"></td><td width=\"350px\" id=\"sHeaderRaw\"></td></tr><tr height=\"10px\"><td></td></tr><tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4F966D79", "Podpora funkcionalnosti na poslovalnici")) +
     "</td></tr><tr height=\"22px\"><td width=\"140px\">" +
     CXml.Escape(CTranslator.Translate("WndAddOffice" + "_" + "4FFC0698", "Paket poslovne enote")) +
     "</td><td width=\"100px\" id=\"pModulesPacket\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_BookReceipts]\"></td><td width=\"240px\" id=\"pModules[TS_ValueExpressions]\"></td><td width=\"240px\" id=\"pModules[TS_Reminder]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_TSt]\"></td><td width=\"240px\" id=\"pModules[TS_ImportInventoryDenso]\"></td><td width=\"240px\" id=\"pModules[TS_CarpeDiem]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_TDr]\"></td><td width=\"240px\" id=\"pModules[TS_DocForward]\"></td><td width=\"240px\" id=\"pModules[TS_ImportInventoryMobile]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_LoginLogout]\"></td><td width=\"240px\" id=\"pModules[TS_SubscriptionItems]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_PriceActions]\"></td><td width=\"240px\" id=\"pModules[TS_BuyerStats]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_LabelsNormalPrinter]\"></td><td width=\"240px\" id=\"pModules[TS_ItemsImages]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_LabelsLabelPrinter]\"></td><td width=\"240px\" id=\"pModules[TS_AccessControl]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_BalanceExportPrices]\"></td><td width=\"240px\" id=\"pModules[TS_UsersItemsData]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_SalesFees]\"></td><td width=\"240px\" id=\"pModules[TS_FlatRateRedemption]\"></td></tr><tr height=\"20px\"><td width=\"240px\" id=\"pModules[TS_Packets]\"></td><td width=\"240px\" id=\"pModules[TS_PriceLists]\"></td></tr></table></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
    this.Controls.Add((System.Windows.Forms.Control)this.m_pLayout);
    System.Int32 iTotalHeight;
    // Sets the scrolling row to the total height of the inner pContainer table, then repositions
    // the outer panel so its scroll range matches. OnTotalHeightChanged repeats this whenever that
    // height changes later.
    iTotalHeight = (this.m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
    System.Decimal dHeight;
    dHeight = new System.Decimal(iTotalHeight);
    this.m_pLayout["pMainContainer"].m_iHeight = dHeight;
    (this.m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
    ((System.Object)this.m_pLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new System.EventHandler(this.OnTotalHeightChanged);
    CPanel pShortcuts;
    pShortcuts = new CPanel();
    // The bottom bar is split into a stretching left cell and a 200 px right cell. The right flow
    // panel runs right to left, so buttons added to it line up against the right edge.
    pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
    this.m_pLayout["pShortcuts"].Controls.Add((System.Windows.Forms.Control)pShortcuts);
    System.Windows.Forms.FlowLayoutPanel pShortcutsLeft;
    pShortcutsLeft = new System.Windows.Forms.FlowLayoutPanel();
    pShortcutsLeft.Dock = System.Windows.Forms.DockStyle.Fill;
    pShortcuts["pShortcutsLeft"].Controls.Add((System.Windows.Forms.Control)pShortcutsLeft);
    System.Windows.Forms.FlowLayoutPanel pShortcutsRight;
    pShortcutsRight = new System.Windows.Forms.FlowLayoutPanel();
    pShortcutsRight.Dock = System.Windows.Forms.DockStyle.Fill;
    pShortcutsRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
    pShortcuts["pShortcutsRight"].Controls.Add((System.Windows.Forms.Control)pShortcutsRight);
    // Adds the "potrdi" button for F12 to the right-hand group. The key itself is handled in
    // OnKeyDown.
    this.AddShortcutButton((System.Windows.Forms.Control)pShortcutsRight, (System.Enum)System.Windows.Forms.Keys.F12, CTranslator.Translate("WndAddOffice" + "_" + "SUBMITLOWER", "potrdi"));
    this.m_pModulesPacket = new CComboBox();
    // The placeholder carries a null value. It is selected below before ValueChanged is attached,
    // so this first selection does not run InitializeScreen.
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem(null, CTranslator.Translate("WndAddOffice" + "_" + "4FFBF7BB", "Izberite paket")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_Basic", CTranslator.Translate("WndAddOffice" + "_" + "540052BC", "Osnovni paket")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_SmallShop", CTranslator.Translate("WndAddOffice" + "_" + "4FFBFCDE", "Trgovinica")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_MediumShop", CTranslator.Translate("WndAddOffice" + "_" + "4FFBFCE3", "Trgovina")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_BigShop", CTranslator.Translate("WndAddOffice" + "_" + "4FFBFCE7", "Trgovec")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_Fentavio1", CTranslator.Translate("WndAddOffice" + "_" + "563516E4", "Fentavio 1")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_Fentavio2", CTranslator.Translate("WndAddOffice" + "_" + "563516EF", "Fentavio 2")));
    this.m_pModulesPacket.Items.Add((System.Object)new CComboBoxItem("TS_Office_Fentavio3", CTranslator.Translate("WndAddOffice" + "_" + "563516F2", "Fentavio 3")));
    this.m_pLayout["pModulesPacket"].Controls.Add((System.Windows.Forms.Control)this.m_pModulesPacket);
    ((System.Windows.Forms.ComboBox)this.m_pModulesPacket).SelectedIndex = 0;
    // After this, each packet change re-runs InitializeScreen through OnValueChanged. The module
    // checkboxes are not ticked or cleared by the packet here.
    this.m_pModulesPacket.ValueChanged += new System.EventHandler(this.OnValueChanged);
    // Each entry pairs a key with its caption. A key only appears on screen if the markup has a
    // cell with id pModules[key], so a new module needs both an entry here and a cell there.
    this.m_aModules = new System.Collections.ArrayList();
    System.String[] aLabelsNormalPrinter;
    aLabelsNormalPrinter = new System.String[] {
 "TS_LabelsNormalPrinter", CTranslator.Translate("WndAddOffice" + "_" + "4F9803E2", "Tiskanje etiket na A4 tiskalnik")
};
    this.m_aModules.Add((System.Object)aLabelsNormalPrinter);
    System.String[] aBalanceExportPrices;
    aBalanceExportPrices = new System.String[] {
 "TS_BalanceExportPrices", CTranslator.Translate("WndAddOffice" + "_" + "4F968555", "Izvoz cenika na tehtnico")
};
    this.m_aModules.Add((System.Object)aBalanceExportPrices);
    System.String[] aPackets;
    aPackets = new System.String[] {
 "TS_Packets", CTranslator.Translate("WndAddOffice" + "_" + "4F98023E", "Proizvodni nalog")
};
    this.m_aModules.Add((System.Object)aPackets);
    System.String[] aLabelsLabelPrinter;
    aLabelsLabelPrinter = new System.String[] {
 "TS_LabelsLabelPrinter", CTranslator.Translate("WndAddOffice" + "_" + "4F98040C", "Tiskanje etiket na etiketni tiskalnik")
};
    this.m_aModules.Add((System.Object)aLabelsLabelPrinter);
    System.String[] aImportInventoryDenso;
    aImportInventoryDenso = new System.String[] {
 "TS_ImportInventoryDenso", CTranslator.Translate("WndAddOffice" + "_" + "4FFD70E2", "Uvoz inventure iz čitalca Denso")
};
    this.m_aModules.Add((System.Object)aImportInventoryDenso);
    System.String[] aCarpeDiem;
    aCarpeDiem = new System.String[] {
 "TS_CarpeDiem", CTranslator.Translate("WndAddOffice" + "_" + "5385BAC6", "Carpe Diem: Izvoz in uvoz podatkov")
};
    this.m_aModules.Add((System.Object)aCarpeDiem);
    System.String[] aImportInventoryMobile;
    aImportInventoryMobile = new System.String[] {
 "TS_ImportInventoryMobile", CTranslator.Translate("WndAddOffice" + "_" + "5328934B", "TS Mobile: Uvoz inventure iz dlančnika")
};
    this.m_aModules.Add((System.Object)aImportInventoryMobile);
    System.String[] aItemsImages;
    aItemsImages = new System.String[] {
 "TS_ItemsImages", CTranslator.Translate("WndAddOffice" + "_" + "4FFEF9C2", "Slike artiklov na blagajni")
};
    this.m_aModules.Add((System.Object)aItemsImages);
    System.String[] aAccessControl;
    aAccessControl = new System.String[] {
 "TS_AccessControl", CTranslator.Translate("WndAddOffice" + "_" + "506BFE7B", "Kontrola pristopa")
};
    this.m_aModules.Add((System.Object)aAccessControl);
    System.String[] aFlatRateRedemption;
    aFlatRateRedemption = new System.String[] {
 "TS_FlatRateRedemption", CTranslator.Translate("WndAddOffice" + "_" + "5193588F", "Odkupni blok")
};
    this.m_aModules.Add((System.Object)aFlatRateRedemption);
    System.String[] aPriceLists;
    aPriceLists = new System.String[] {
 "TS_PriceLists", CTranslator.Translate("WndAddOffice" + "_" + "5374EBDD", "Posebni ceniki")
};
    this.m_aModules.Add((System.Object)aPriceLists);
    System.String[] aReminder;
    aReminder = new System.String[] {
 "TS_Reminder", CTranslator.Translate("WndAddOffice" + "_" + "54864619", "Opomin")
};
    this.m_aModules.Add((System.Object)aReminder);
    System.String[] aValueExpressions;
    aValueExpressions = new System.String[] {
 "TS_ValueExpressions", CTranslator.Translate("WndAddOffice" + "_" + "4FCF1BA0", "Uvoz tečajnice v cenik")
};
    this.m_aModules.Add((System.Object)aValueExpressions);
    System.String[] aPriceActions;
    aPriceActions = new System.String[] {
 "TS_PriceActions", CTranslator.Translate("WndAddOffice" + "_" + "4F980106", "Cenovne akcije")
};
    this.m_aModules.Add((System.Object)aPriceActions);
    System.String[] aSalesFees;
    aSalesFees = new System.String[] {
 "TS_SalesFees", CTranslator.Translate("WndAddOffice" + "_" + "4F98012E", "Provizije po prometu")
};
    this.m_aModules.Add((System.Object)aSalesFees);
    System.String[] aTDr;
    aTDr = new System.String[] {
 "TS_TDr", CTranslator.Translate("WndAddOffice" + "_" + "4F967892", "Knjiga TDr")
};
    this.m_aModules.Add((System.Object)aTDr);
    System.String[] aTSt;
    aTSt = new System.String[] {
 "TS_TSt", CTranslator.Translate("WndAddOffice" + "_" + "4F967895", "Knjiga TSt")
};
    this.m_aModules.Add((System.Object)aTSt);
    System.String[] aBookReceipts;
    aBookReceipts = new System.String[] {
 "TS_BookReceipts", CTranslator.Translate("WndAddOffice" + "_" + "4F97FF69", "Knjiga izdanih računov")
};
    this.m_aModules.Add((System.Object)aBookReceipts);
    System.String[] aUsersItemsData;
    aUsersItemsData = new System.String[] {
 "TS_UsersItemsData", CTranslator.Translate("WndAddOffice" + "_" + "4FCF278C", "Cenik storitev po uporabnikih")
};
    this.m_aModules.Add((System.Object)aUsersItemsData);
    System.String[] aLoginLogout;
    aLoginLogout = new System.String[] {
 "TS_LoginLogout", CTranslator.Translate("WndAddOffice" + "_" + "4FFEFA6A", "Pregled prijav in odjav uporabnikov")
};
    this.m_aModules.Add((System.Object)aLoginLogout);
    System.String[] aDocForward;
    aDocForward = new System.String[] {
 "TS_DocForward", CTranslator.Translate("WndAddOffice" + "_" + "50167DFA", "Povezava na DocForward")
};
    this.m_aModules.Add((System.Object)aDocForward);
    System.String[] aSubscriptionItems;
    aSubscriptionItems = new System.String[] {
 "TS_SubscriptionItems", CTranslator.Translate("WndAddOffice" + "_" + "50167DFD", "Naročniški artikli")
};
    this.m_aModules.Add((System.Object)aSubscriptionItems);
    System.String[] aBuyerStats;
    aBuyerStats = new System.String[] {
 "TS_BuyerStats", CTranslator.Translate("WndAddOffice" + "_" + "4FFD9FE8", "Statistika kupcev")
};
    this.m_aModules.Add((System.Object)aBuyerStats);
    this.m_pModules = new System.Collections.Hashtable();
    // Creates one checkbox per list entry, puts it into its pModules[key] cell and registers it in
    // the hashtable. A key listed twice would overwrite the earlier hashtable entry.
    for(System.Int32 iModule = 0; iModule < this.m_aModules.Count; iModule++) {
     System.String[] aModule;
     aModule = this.m_aModules[iModule] as System.String[];
     System.String sModule;
     sModule = aModule[0];
     System.String sModuleTitle;
     sModuleTitle = aModule[1];
     CCheckBox pModule;
     pModule = new CCheckBox();
     ((System.Windows.Forms.ButtonBase)pModule).Text = sModuleTitle;
     this.m_pLayout["pModules[" + sModule + "]"].Controls.Add((System.Windows.Forms.Control)pModule);
     this.m_pModules[(System.Object)sModule] = (System.Object)pModule;
    }
    // The company, region and language combos start empty and are filled by the Initialize methods
    // that OnLoad calls.
    this.m_pCompany = new CComboBox();
    this.m_pLayout["iCompany"].Controls.Add((System.Windows.Forms.Control)this.m_pCompany);
    this.m_pRegion = new CComboBox();
    this.m_pLayout["iRegion"].Controls.Add((System.Windows.Forms.Control)this.m_pRegion);
    this.m_pTitle = new CTextBox(typeof(System.String));
    this.m_pLayout["sTitle"].Controls.Add((System.Windows.Forms.Control)this.m_pTitle);
    this.m_pWholeSale = new CCheckBox();
    this.m_pLayout["bWholeSale"].Controls.Add((System.Windows.Forms.Control)this.m_pWholeSale);
    this.m_pDocumentCity = new CTextBox(typeof(System.String));
    this.m_pDocumentCity.m_bCapsLock = false;
    this.m_pLayout["sDocumentCity"].Controls.Add((System.Windows.Forms.Control)this.m_pDocumentCity);
    this.m_pLanguage = new CComboBox();
    this.m_pLayout["sLanguage"].Controls.Add((System.Windows.Forms.Control)this.m_pLanguage);
    // The two multiline header boxes sit side by side under the column captions: sHeaderNormal
    // under the A4 printer caption and sHeaderRaw under the receipt printer caption. Both scroll
    // vertically.
    this.m_pHeaderNormal = new CTextBox(typeof(System.String));
    ((System.Windows.Forms.TextBox)this.m_pHeaderNormal).Multiline = true;
    this.m_pHeaderNormal.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
    this.m_pHeaderNormal.m_bCapsLock = false;
    this.m_pHeaderNormal.m_bSelectAll = false;
    this.m_pLayout["sHeaderNormal"].Controls.Add((System.Windows.Forms.Control)this.m_pHeaderNormal);
    this.m_pHeaderRaw = new CTextBox(typeof(System.String));
    ((System.Windows.Forms.TextBox)this.m_pHeaderRaw).Multiline = true;
    this.m_pHeaderRaw.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
    this.m_pHeaderRaw.m_bCapsLock = false;
    this.m_pHeaderRaw.m_bSelectAll = false;
    this.m_pLayout["sHeaderRaw"].Controls.Add((System.Windows.Forms.Control)this.m_pHeaderRaw);
    this.m_pBankAccount = new CTextBox(typeof(System.String));
    this.m_pBankAccount.m_bNecessary = true;
    this.m_pLayout["sBankAccount"].Controls.Add((System.Windows.Forms.Control)this.m_pBankAccount);
    // A change in the account calls RefreshBankBic through OnValueChanged, which may fill the BIC
    // box from the account.
    this.m_pBankAccount.ValueChanged += new System.EventHandler(this.OnValueChanged);
    this.m_pBankBic = new CTextBox(typeof(System.String));
    this.m_pBankBic.m_bNecessary = true;
    this.m_pLayout["sBankBic"].Controls.Add((System.Windows.Forms.Control)this.m_pBankBic);
    this.m_pDisplayBankAccount = new CCheckBox();
    // Ticking or clearing this box re-runs InitializeScreen, which shows or hides the account and
    // BIC rows.
    this.m_pDisplayBankAccount.ValueChanged += new System.EventHandler(this.OnValueChanged);
    this.m_pLayout["pDisplayBankAccount"].Controls.Add((System.Windows.Forms.Control)this.m_pDisplayBankAccount);
    // bDone is set both here and in the catch handler. It stays false only if the catch handler
    // itself throws, and only then does the finally block dispose the half-built form.
    bDone = true;
    return;
   }
   catch(System.Exception pException) {
    System.String sMessage;
    // Every handler in this class uses the same report: the exception message, its stack trace and
    // the current call stack are passed to CDebug.Debug, Write, SendMail and Show. The method then
    // returns normally.
    sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sMessage);
    CDebug.Write(sMessage);
    CDebug.SendMail("Debug report", sMessage);
    CDebug.Show(sMessage, CDebug.Error);
    bDone = true;
    return;
   }
  }
  finally {
   if (!bDone) {
    base.Dispose(true);
   }
  }
 }

 private void DisposeCleanup () {
 }

 /// <summary>
 /// Lazily creates the shared window on first access and then always returns the stored one.
 /// </summary>
 public static CWndAddOffice Instance {
  get {
   try {
    if (CWndAddOffice.m_pInstance == null) {
     CWndAddOffice.m_pInstance = new CWndAddOffice();
    }
   }
   catch(System.Exception pException) {
    System.String sMessage;
    sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sMessage);
    CDebug.Write(sMessage);
    CDebug.SendMail("Debug report", sMessage);
    CDebug.Show(sMessage, CDebug.Error);
   }
   // The constructor catches its own exceptions, so this returns m_pInstance even when building
   // the layout failed partway.
   return CWndAddOffice.m_pInstance;
  }

 }

 /// <summary>
 /// Rebuilds the document-language combo from the server's GetLanguages answer. The items keep
 /// language codes as values, and a placeholder with a null value goes first.
 /// </summary>
 public void InitializeLanguages () {
  try {
   this.m_pLanguage.Items.Clear();
   CCommunicationDocument pRequest;
   pRequest = new CCommunicationDocument();
   pRequest["Packet"].AppendChild((System.Xml.XmlNode)pRequest.CreateElement("GetLanguages"));
   CCommunicationDocument pResponse;
   pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
   System.Xml.XmlElement pElement;
   pElement = (System.Object)pResponse["Packet"].FirstChild as System.Xml.XmlElement;
   while (pElement != null) {
    // Only Language children of the response Packet become items. Other element names are skipped.
    if (pElement.Name == "Language") {
     System.String sLanguage;
     sLanguage = CXml.XmlToObj(typeof(System.String), pElement.Attributes["sLanguage"].Value) as System.String;
     System.String sTitleApplication;
     sTitleApplication = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
     System.String sTitleNative;
     sTitleNative = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
     System.String sTitleEnglish;
     sTitleEnglish = CManager.GetLanguageTitle(sLanguage, "EN", false);
     // The title is picked in order: the application-language title, then the English title, then
     // the bare code. For code DE, with application title A and native title N, the result is "A
     // (N)". If A is empty and the English title is E, it is "E (N)". If both are empty, it is "DE
     // (N)".
     System.String sTitle;
     sTitle = sLanguage;
     if (sTitleApplication != null && !sTitleApplication.Equals("")) {
      sTitle = sTitleApplication;
     }
     else {
      if (sTitleEnglish != null && !sTitleEnglish.Equals("")) {
       sTitle = sTitleEnglish;
      }
     }
     // The native name is added in brackets only for languages other than the application
     // language. The application language's own entry shows one name only.
     if (sTitleNative != null && !sTitleNative.Equals("") && sLanguage != CManager.ApplicationLanguage) {
      sTitle += " (" + sTitleNative + ")";
     }
     this.m_pLanguage.Items.Add((System.Object)new CComboBoxItem(sLanguage, sTitle));
    }
    pElement = (System.Object)pElement.NextSibling as System.Xml.XmlElement;
   }
   // Setting Sorted to true sorts the current items once by their display text. Turning it off
   // again keeps the placeholder inserted next at index 0 instead of sorting it among the
   // languages.
   this.m_pLanguage.Sorted = true;
   this.m_pLanguage.Sorted = false;
   this.m_pLanguage.Items.Insert(0, (System.Object)new CComboBoxItem(null, CTranslator.Translate("WndAddOffice" + "_" + "5074B3AB", "Izberite jezik dokumentov")));
   ((System.Windows.Forms.ComboBox)this.m_pLanguage).SelectedIndex = 0;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Fills the BIC box from the account through CManager.BankAccountToBicCode, the only caller shown
 /// being OnValueChanged when the account changes.
 /// </summary>
 public void RefreshBankBic () {
  try {
   System.String sBankAccount;
   sBankAccount = this.m_pBankAccount.m_pValue as System.String;
   // An empty account leaves the BIC box as it is.
   if (sBankAccount == null || sBankAccount.Equals("")) {
    return;
   }
   System.String sBic;
   sBic = CManager.BankAccountToBicCode(sBankAccount);
   if (sBic == null || sBic.Equals("")) {
    // Case by case: if the lookup finds nothing and the account does not start with SI56, the
    // typed BIC is kept. If the account starts with SI56 and the lookup finds nothing, the code
    // falls through and writes that empty result, clearing the box. If a code is found, it
    // replaces the box value.
    if (!sBankAccount.StartsWith("SI56")) {
     return;
    }
   }
   System.String sCurrentBic;
   sCurrentBic = this.m_pBankBic.m_pValue as System.String;
   // The write is skipped when the box already holds the looked-up code.
   if (sBic == sCurrentBic) {
    return;
   }
   this.m_pBankBic.m_pValue = sBic;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Puts the cursor on the company combo and, for anyone but the service user, warns that some
 /// office data can only be changed by that user.
 /// </summary>
 public void OnShown (System.Object pSender, System.EventArgs pArgs) {
  try {
   this.m_pCompany.Focus();
   // A missing session counts as a non-service user, the same rule InitializeScreen uses to
   // disable fields.
   if (CManager.m_pSession == null || !CManager.m_pSession.m_bServiceUser) {
    CDebug.Show(CTranslator.Translate("WndAddOffice" + "_" + "54AF9026", "Pozor ! Dodajanje oz. spreminjanje nekaterih podatkov poslovalnice lahko opravite samo s servisnim uporabnikom."), CDebug.Error);
   }
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Routes value changes by sender. The packet and the bank-account checkbox both refresh the
 /// screen state, and the account field refreshes the BIC.
 /// </summary>
 public void OnValueChanged (System.Object pSender, System.EventArgs pArgs) {
  try {
   if (pSender == (System.Object)this.m_pModulesPacket) {
    this.InitializeScreen();
   }
   if (pSender == (System.Object)this.m_pBankAccount) {
    this.RefreshBankBic();
   }
   if (pSender == (System.Object)this.m_pDisplayBankAccount) {
    this.InitializeScreen();
   }
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Keeps the scrolling row as tall as the content whenever the inner container's total height
 /// changes, using the same steps as the constructor.
 /// </summary>
 public void OnTotalHeightChanged (System.Object pSender, System.EventArgs pArgs) {
  try {
   // Only the pContainer panel is acted on. Events from any other sender are ignored.
   if (pSender == (System.Object)this.m_pLayout["pContainer"].m_pPanel) {
    System.Int32 iTotalHeight;
    iTotalHeight = (this.m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
    System.Decimal dHeight;
    dHeight = new System.Decimal(iTotalHeight);
    this.m_pLayout["pMainContainer"].m_iHeight = dHeight;
    (this.m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
   }
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// When disposing, the cleanup hook runs first, and the finally block ensures the base form is
 /// disposed even if the hook throws.
 /// </summary>
 protected override void Dispose (System.Boolean bDisposing) {
  if (bDisposing) {
   try {
    this.DisposeCleanup();
   }
   finally {
    base.Dispose(true);
   }
  }
  else {
   base.Dispose(false);
  }
 }

 /// <summary>
 /// Fills the company combo from GetCompanies, sorted by title, with the "choose" placeholder first.
 /// </summary>
 public void InitializeCompanies () {
  try {
   this.m_pCompany.Items.Clear();
   CCommunicationDocument pRequest = new CCommunicationDocument();
   pRequest["Packet"].AppendChild((System.Xml.XmlNode)pRequest.CreateElement("GetCompanies"));
   CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
   for (System.Xml.XmlElement pElement = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
    if (pElement.Name != "Company") {
     continue;
    }
    // Each item's value is the boxed Int32 from iCompany and its text is sTitle. Submit relies on
    // the placeholder inserted below having a null value.
    this.m_pCompany.Items.Add((System.Object)new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pElement.GetAttribute("iCompany")), CXml.XmlToObj(typeof(System.String), pElement.GetAttribute("sTitle")) as System.String));
   }
   // Same one-time sort as the language combo, so the placeholder can then stay first.
   this.m_pCompany.Sorted = true;
   this.m_pCompany.Sorted = false;
   this.m_pCompany.Items.Insert(0, (System.Object)new CComboBoxItem(null, CTranslator.Translate("WndAddOffice" + "_" + "COMPANYCHOOSE", "Izberite podjetje")));
   ((System.Windows.Forms.ComboBox)this.m_pCompany).SelectedIndex = 0;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Fills the region combo from GetRegions, sorted by title; the placeholder (no region) is first.
 /// </summary>
 public void InitializeRegions () {
  try {
   this.m_pRegion.Items.Clear();
   CCommunicationDocument pRequest = new CCommunicationDocument();
   pRequest["Packet"].AppendChild((System.Xml.XmlNode)pRequest.CreateElement("GetRegions"));
   CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
   for (System.Xml.XmlElement pElement = pResponse["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement) {
    if (pElement.Name != "Region") {
     continue;
    }
    // Region items carry the boxed Int32 iRegion as their value. Submit sends the selected value
    // without checking it, so the null placeholder is passed on as it is.
    this.m_pRegion.Items.Add((System.Object)new CComboBoxItem(CXml.XmlToObj(typeof(System.Int32), pElement.GetAttribute("iRegion")), CXml.XmlToObj(typeof(System.String), pElement.GetAttribute("sTitle")) as System.String));
   }
   this.m_pRegion.Sorted = true;
   this.m_pRegion.Sorted = false;
   this.m_pRegion.Items.Insert(0, (System.Object)new CComboBoxItem(null, CTranslator.Translate("WndAddOffice" + "_" + "REGIONCHOOSE", "Izberite regijo")));
   ((System.Windows.Forms.ComboBox)this.m_pRegion).SelectedIndex = 0;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Resets the shared window and, in edit mode (m_iOffice not null), fills it from the server's
 /// Office element (GetOffices{iOffice}).
 /// </summary>
 public void OnLoad (System.Object pSender, System.EventArgs pArgs) {
  try {
   // The three combos are rebuilt from the server each time this runs, before the office values
   // below are assigned to them.
   this.InitializeCompanies();
   this.InitializeRegions();
   this.InitializeLanguages();
   // Every field and checkbox is cleared so values from an earlier office or an earlier add do not
   // carry over.
   this.m_pTitle.m_pValue = null;
   this.m_pWholeSale.Checked = false;
   this.m_pDocumentCity.m_pValue = null;
   this.m_pHeaderNormal.m_pValue = null;
   this.m_pHeaderRaw.m_pValue = null;
   this.m_pDisplayBankAccount.Checked = false;
   this.m_pBankAccount.m_pValue = null;
   this.m_pBankBic.m_pValue = null;
   this.m_pModulesPacket.m_pValue = null;
   foreach (System.Collections.DictionaryEntry pEntry in this.m_pModules) {
    (pEntry.Value as CCheckBox).Checked = false;
   }

   // Edit mode only. In add mode, the cleared fields are left for the user to fill in.
   if (this.m_iOffice != null) {
    CCommunicationDocument pRequest = new CCommunicationDocument();
    pRequest["Packet"].AppendChild((System.Xml.XmlNode)pRequest.CreateElement("GetOffices"));
    pRequest["Packet"]["GetOffices"].SetAttribute("iOffice", CXml.ObjToXml(this.m_iOffice));
    CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
    // Both a null response and a response without an Office element end up in the "not found"
    // branch.
    System.Xml.XmlElement pOffice = pResponse == null ? null : pResponse["Packet"]["Office"];
    if (pOffice == null) {
     CDebug.Show(CTranslator.Translate("WndAddOffice" + "_" + "OFFICENOTFOUND", "Poslovalnica ne obstaja."), CDebug.Error);
     // Closes the window with Cancel. Returning here skips InitializeScreen.
     this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
     return;
    }
    // Each attribute of the Office element is converted with CXml.XmlToObj into the type its field
    // expects: Int32 for ids, Boolean for flags and String for texts.
    this.m_pCompany.m_pValue = CXml.XmlToObj(typeof(System.Int32), pOffice.GetAttribute("iCompany"));
    this.m_pRegion.m_pValue = CXml.XmlToObj(typeof(System.Int32), pOffice.GetAttribute("iRegion"));
    this.m_pLanguage.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sLanguage")) as System.String;
    this.m_pTitle.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sTitle")) as System.String;
    this.m_pWholeSale.m_pValue = CXml.XmlToObj(typeof(System.Boolean), pOffice.GetAttribute("bWholeSale"));
    this.m_pDocumentCity.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sDocumentCity")) as System.String;
    this.m_pHeaderNormal.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sHeaderNormal")) as System.String;
    this.m_pHeaderRaw.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sHeaderRaw")) as System.String;
    // The bank checkbox is set from bDisplayBankAccount, and InitializeScreen at the end shows or
    // hides the account rows to match.
    this.m_pDisplayBankAccount.m_pValue = CXml.XmlToObj(typeof(System.Boolean), pOffice.GetAttribute("bDisplayBankAccount"));
    this.m_pBankAccount.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sBankAccount")) as System.String;
    // Set after the account, so the lookup the account triggers does not replace the stored BIC.
    this.m_pBankBic.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sBankBic")) as System.String;
    this.m_pModulesPacket.m_pValue = CXml.XmlToObj(typeof(System.String), pOffice.GetAttribute("sModulesPacket")) as System.String;
    // The modules stored with the office are the service user's selection. Whether a module works is
    // decided by the licence alone (CCommon.HasModule), never by this list.
    System.Xml.XmlElement pModules = pOffice["Modules"];
    // Only keys found in m_pModules get ticked, and unknown module names from the server are
    // ignored. A missing Modules element leaves every box cleared, as reset above.
    if (pModules != null) {
     for (System.Xml.XmlElement pModule = pModules.FirstChild as System.Xml.XmlElement; pModule != null; pModule = pModule.NextSibling as System.Xml.XmlElement) {
      CCheckBox pCheckBox = this.m_pModules[pModule.GetAttribute("sModule")] as CCheckBox;
      if (pCheckBox != null) {
       pCheckBox.Checked = true;
      }
     }
    }
   }
   // Runs last, so enabled states and the visibility of the bank rows reflect the loaded or reset
   // values.
   this.InitializeScreen();
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Shows the office's own bank account rows only while "TRR je različen" is ticked, and lets only
 /// the service user change the company, the packet and the modules.
 /// </summary>
 public void InitializeScreen () {
  try {
   // Service-user status decides whether the company, the packet and every module checkbox can be
   // edited. A missing session counts as not a service user.
   System.Boolean bServiceUser = CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser;
   this.m_pCompany.Enabled = bServiceUser;
   this.m_pModulesPacket.Enabled = bServiceUser;
   foreach (System.Collections.DictionaryEntry pEntry in this.m_pModules) {
    (pEntry.Value as CCheckBox).Enabled = bServiceUser;
   }
   System.Boolean bDisplayBankAccount = this.m_pDisplayBankAccount.Checked;
   // The account and BIC rows follow the checkbox. Their values are kept while the rows are
   // hidden, and Submit decides whether to send them.
   this.m_pLayout["pBankAccount"].m_bVisible = bDisplayBankAccount;
   this.m_pLayout["pBankBic"].m_bVisible = bDisplayBankAccount;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// F12 ("potrdi", also through the shortcut button) saves, Escape cancels.
 /// </summary>
 public void OnKeyDown (System.Object pSender, System.Windows.Forms.KeyEventArgs pArgs) {
  try {
   // Keys other than F12 and Escape are left unhandled.
   switch (pArgs.KeyCode) {
   case System.Windows.Forms.Keys.F12:
    this.Submit();
    pArgs.Handled = true;
    break;
   case System.Windows.Forms.Keys.Escape:
    // Setting DialogResult on a modal form closes it. Nothing is saved.
    this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    pArgs.Handled = true;
    break;
   }
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }

 /// <summary>
 /// Saves the office: AddOffice in add mode, UpdateOffice in edit mode. The own bank account is sent
 /// only while it is switched on. On success m_iOffice holds the saved office and the window closes
 /// with OK; on any failure it stays open.
 /// </summary>
 public void Submit () {
  try {
   // The company placeholder has a null value, so choosing no company stops the save here.
   if (this.m_pCompany.m_pValue == null) {
    CDebug.Show(CTranslator.Translate("WndAddOffice" + "_" + "COMPANYEMPTY", "Podjetje ni izbrano."), CDebug.Error);
    this.m_pCompany.Focus();
    return;
   }
   // The title is trimmed, and the trimmed text is both checked and sent. A title of only spaces
   // counts as empty.
   System.String sTitle = this.m_pTitle.m_pValue as System.String;
   if (sTitle != null) {
    sTitle = sTitle.Trim();
   }
   if (sTitle == null || sTitle.Equals("")) {
    CDebug.Show(CTranslator.Translate("WndAddOffice" + "_" + "TITLEEMPTY", "Naziv poslovalnice ni vnešen."), CDebug.Error);
    this.m_pTitle.Focus();
    return;
   }
   System.Boolean bDisplayBankAccount = this.m_pDisplayBankAccount.Checked;
   System.String sBankAccount = this.m_pBankAccount.m_pValue as System.String;
   // The account is required only while the own-account box is ticked. The trimmed value is only
   // used for the check; the untrimmed value is what gets sent.
   if (bDisplayBankAccount && (sBankAccount == null || sBankAccount.Trim().Equals(""))) {
    CDebug.Show(CTranslator.Translate("WndAddOffice" + "_" + "BANKACCOUNTEMPTY", "TRR ni vnešen."), CDebug.Error);
    this.m_pBankAccount.Focus();
    return;
   }

   // The element name is also the command. UpdateOffice additionally carries iOffice so the server
   // knows which office to change.
   System.String sCommand = (this.m_iOffice == null) ? "AddOffice" : "UpdateOffice";
   CCommunicationDocument pRequest = new CCommunicationDocument();
   System.Xml.XmlElement pOffice = pRequest.CreateElement(sCommand);
   pRequest["Packet"].AppendChild((System.Xml.XmlNode)pOffice);
   if (this.m_iOffice != null) {
    pOffice.SetAttribute("iOffice", CXml.ObjToXml(this.m_iOffice));
   }
   pOffice.SetAttribute("iCompany", CXml.ObjToXml(this.m_pCompany.m_pValue));
   // The region and language are not validated, so their placeholders' null values are passed to
   // CXml.ObjToXml as they are.
   pOffice.SetAttribute("iRegion", CXml.ObjToXml(this.m_pRegion.m_pValue));
   pOffice.SetAttribute("sLanguage", CXml.ObjToXml(this.m_pLanguage.m_pValue));
   pOffice.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
   pOffice.SetAttribute("bWholeSale", CXml.ObjToXml(this.m_pWholeSale.Checked));
   pOffice.SetAttribute("sDocumentCity", CXml.ObjToXml(this.m_pDocumentCity.m_pValue));
   pOffice.SetAttribute("sHeaderNormal", CXml.ObjToXml(this.m_pHeaderNormal.m_pValue));
   pOffice.SetAttribute("sHeaderRaw", CXml.ObjToXml(this.m_pHeaderRaw.m_pValue));
   pOffice.SetAttribute("bDisplayBankAccount", CXml.ObjToXml(bDisplayBankAccount));
   // With the box cleared, the account and BIC are sent as null, whatever the hidden boxes still
   // hold.
   pOffice.SetAttribute("sBankAccount", CXml.ObjToXml(bDisplayBankAccount ? sBankAccount : null));
   pOffice.SetAttribute("sBankBic", CXml.ObjToXml(bDisplayBankAccount ? this.m_pBankBic.m_pValue : null));
   pOffice.SetAttribute("sModulesPacket", CXml.ObjToXml(this.m_pModulesPacket.m_pValue));
   System.Xml.XmlElement pModules = pRequest.CreateElement("Modules");
   pOffice.AppendChild((System.Xml.XmlNode)pModules);
   // Walks m_aModules rather than the hashtable, so Module elements always follow the fixed list
   // order. Hashtable enumeration order is not defined.
   for (System.Int32 iModule = 0; iModule < this.m_aModules.Count; iModule++) {
    System.String sModule = (this.m_aModules[iModule] as System.String[])[0];
    if (!(this.m_pModules[sModule] as CCheckBox).Checked) {
     continue;
    }
    System.Xml.XmlElement pModule = pRequest.CreateElement("Module");
    pModule.SetAttribute("sModule", sModule);
    pModules.AppendChild((System.Xml.XmlNode)pModule);
   }

   CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
   // Send has already reported the failure; the entered values stay for another try.
   if (pResponse == null) {
    return;
   }
   // In add mode, the id of the new office is read back from the returned Office element. In edit
   // mode, m_iOffice is kept.
   System.Xml.XmlElement pStored = pResponse["Packet"]["Office"];
   if (pStored != null && this.m_iOffice == null) {
    this.m_iOffice = CXml.XmlToObj(typeof(System.Int32), pStored.GetAttribute("iOffice")) as System.ValueType;
   }
   // The window closes with OK even if the response had no Office element. In add mode, m_iOffice
   // then stays null.
   this.DialogResult = System.Windows.Forms.DialogResult.OK;
  }
  catch(System.Exception pException) {
   System.String sMessage;
   sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
   CDebug.Debug(sMessage);
   CDebug.Write(sMessage);
   CDebug.SendMail("Debug report", sMessage);
   CDebug.Show(sMessage, CDebug.Error);
  }
 }
}
