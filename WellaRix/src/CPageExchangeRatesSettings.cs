/*
 * Builds a settings page where the user picks an exchange-rate source, turns fetching from it on
 * or off, chooses a target rate for each of the source's rates in a grid, and enters a username.
 * The constructor first defines a fixed list of four sources, each a Hashtable holding a type, a
 * title and its rate pairs. It then builds a markup-driven layout, places the controls into its
 * named cells and fills the source combo box from that list. The combo box, the checkbox and the
 * username box all report changes to OnValueChanged, and the grid reports to OnCellValueChanged.
 * InitializePage runs InitializeSource and then InitializeScreen, and OnPageRemoved commits any
 * pending grid edit. Apart from Dispose, each member wraps its body in the same handler, which
 * reports the exception through CDebug instead of letting it propagate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

partial class CPageExchangeRatesSettings : CPage {
  /// <summary>
  /// Holds the shared page. The first constructor run assigns it directly, so a page created with
  /// new also becomes the shared one, not only a page created through Instance.
  /// </summary>
  public static CPageExchangeRatesSettings m_pInstance = null;

  /// <summary>
  /// Creates the page lazily on first access. The constructor sets m_pInstance before it builds
  /// anything and catches its own exceptions, so a failure during setup still leaves a partly built
  /// page stored here. This catch therefore only sees failures outside the constructor body.
  /// </summary>
  public static CPageExchangeRatesSettings Instance {
    get { try { if(m_pInstance == null) m_pInstance = new CPageExchangeRatesSettings(); } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } return m_pInstance; }
  }
  ////////////////////////////////////////////////////////////////////////////////
  // PRIVATE MEMBERS
  private void MakeLocal(object a, EventArgs b) { try 
  {

  
  } 
  catch(Exception e) 
  {
    // Builds the report from the exception message, the exception's own stack trace and the
    // current call stack from Environment.StackTrace, then passes it to the four CDebug calls. The
    // exception is not rethrown, so the caller carries on. The same handler repeats in the other
    // members.
    string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error);
  } }
  ////////////////////////////////////////////////////////////////////////////////
  // PUBLIC MEMBERS

  ////////////////////////////////////////////////////////////////////////////////
  // PROTECTED MEMBERS
  protected override void Dispose(bool a) { if(a == true) {
  // MakeLocal runs inside try so that base.Dispose(true) still runs in finally if it throws. When
  // a is false, only the base disposal runs.
  try { MakeLocal(null, null); } finally { base.Dispose(true); }} else base.Dispose(false);
  }
  /// <summary>
  /// Container built from the markup string. Its string indexer returns the cell control with a
  /// given id, and every child control below is added to one of those cells.
  /// </summary>
  public CPanel m_pLayout;
  /// <summary>
  /// Source list. Each entry is a Hashtable with "iType" (a CExchangeRates.Type), "sTitle" (display
  /// text) and "aRates" (an ArrayList of two-element string arrays: a key such as "EUR:USD" and a
  /// label such as "EUR =&gt; USD"). Entry i appears as combo item i + 1, because item 0 is the
  /// prompt.
  /// </summary>
  public ArrayList m_aSources;
  /// <summary>
  /// Source selector. Item 0 carries null data as a prompt, and every later item carries its source
  /// Hashtable as data.
  /// </summary>
  public CComboBox m_pSource;
  public CCheckBox m_pEnabled;
  /// <summary>
  /// Has three columns: a hidden rate key, a read-only title and an editable target combo column.
  /// </summary>
  public CDataGridView m_pDataGrid;
  public CTextBox m_pXigniteMetalsUsername;
  ////////////////////////////////////////////////////////////////////////////////
  // CONSTRUCTOR
  public CPageExchangeRatesSettings() { 
  try {

    // A second construction returns here before creating any control. That object stays without
    // layout, sources or grid, while m_pInstance keeps pointing at the first page.
    if (m_pInstance != null) return;
    m_pInstance = this;
    
    // Initialize
    BackColor = Color.White;
    // Translate receives a key built from the page name and an id, plus the Slovene text as the
    // default.
    Text = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4EB29DB7", "Tečajnica");
    PageRemoved += new EventHandler(OnPageRemoved);

    // Layout and items
    m_pLayout = new CPanel();
    // The first inner row (22px) holds pSource (200px) and pEnabled. The second row (35px) holds
    // the username label and the pXigniteMetalsUsername cell, and the last row fills the rest with
    // pDataGrid. The translated label goes through CXml.Escape because characters such as < or &
    // in it would otherwise break the markup. Initialize must run before any m_pLayout[id] lookup
    // below.
    StringBuilder pBuilder = new StringBuilder("");  pBuilder.Append("<table><tr height=\"*\"><td width=\"*\" id=\"pContentContainer\"><table><tr height=\"22px\"><td width=\"200px\" id=\"pSource\"></td><td width=\"*\" id=\"pEnabled\" style=\"padding-left: 5px\"></td></tr><tr height=\"35px\" id=\"pXigniteMetalsUsernameContainer\"><td width=\"180px\" style=\"padding-top: 15px; padding-left: 20px\">" + CXml.Escape(CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4FDF5AC9", "Uporabniško ime")) + "</td><td width=\"160px\" style=\"padding-top: 15px;\" id=\"pXigniteMetalsUsername\"></td></tr><tr height=\"*\" id=\"pDataGridContainer\"><td width=\"340px\" id=\"pDataGrid\" style=\"padding-top: 15px; padding-left: 20px\"></td></tr></table></td></tr></table>"); m_pLayout.Initialize(pBuilder.ToString());
    Controls.Add(m_pLayout);

    // Sources
    m_aSources = new ArrayList();

    // Central Bank of Slovenia
    {
      // Each source is built in its own braced block, so every block can reuse the name pItem.
      Hashtable pItem = new Hashtable();
      // The type value tells CExchangeRates which source this entry stands for.
      pItem["iType"] = CExchangeRates.Type.CentralBankSlovenia;
      pItem["sTitle"] = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4EB3C8B1", "Centralna Banka Slovenije");
      pItem["aRates"] = new ArrayList();
      {string[] sRate0 = new string[] {"EUR:USD", "EUR => USD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:JPY", "EUR => JPY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:BGN", "EUR => BGN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CZK", "EUR => CZK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:DKK", "EUR => DKK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:GBP", "EUR => GBP"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HUF", "EUR => HUF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:LTL", "EUR => LTL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:LVL", "EUR => LVL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:PLN", "EUR => PLN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:RON", "EUR => RON"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:SEK", "EUR => SEK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CHF", "EUR => CHF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:NOK", "EUR => NOK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HRK", "EUR => HRK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:RUB", "EUR => RUB"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:TRY", "EUR => TRY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:AUD", "EUR => AUD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:BRL", "EUR => BRL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CAD", "EUR => CAD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CNY", "EUR => CNY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HKD", "EUR => HKD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:IDR", "EUR => IDR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:ILS", "EUR => ILS"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:INR", "EUR => INR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:KRW", "EUR => KRW"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:MXN", "EUR => MXN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:MYR", "EUR => MYR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:NZD", "EUR => NZD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:PHP", "EUR => PHP"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:SGD", "EUR => SGD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:THB", "EUR => THB"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:ZAR", "EUR => ZAR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      // The order of appending fixes the combo positions: Central Bank of Slovenia 1, CBBH 2,
      // XigniteMetals 3, ECB 4.
      m_aSources.Add(pItem);
    }

    // CBBH
    {
      // The CBBH pairs use BAM as the base currency, giving 17 pairs.
      Hashtable pItem = new Hashtable();
      pItem["iType"] = CExchangeRates.Type.CentralBankBosnia;
      pItem["sTitle"] = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C3137", "Centralna Banka Bosne in Hercegovine");
      pItem["aRates"] = new ArrayList();
      {string[] sRate0 = new string[] {"BAM:EUR", "BAM => EUR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:AUD", "BAM => AUD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:CAD", "BAM => CAD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:HRK", "BAM => HRK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:CZK", "BAM => CZK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:DKK", "BAM => DKK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:HUF", "BAM => HUF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:JPY", "BAM => JPY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:LTL", "BAM => LTL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:NOK", "BAM => NOK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:SEK", "BAM => SEK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:CHF", "BAM => CHF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:TRY", "BAM => TRY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:GBP", "BAM => GBP"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:USD", "BAM => USD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:RUB", "BAM => RUB"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"BAM:RSD", "BAM => RSD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      m_aSources.Add(pItem);
    }

    // XigniteMetals
    {
      Hashtable pItem = new Hashtable();
      pItem["iType"] = CExchangeRates.Type.XigniteMetals;
      // Unlike the other three titles, this one does not go through CTranslator, so it reads the
      // same in every language.
      pItem["sTitle"] = "XigniteMetals";
      pItem["aRates"] = new ArrayList();
      {string[] sRate0 = new string[] {"XAU:EUR", "XAU => EUR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"XPD:EUR", "XPD => EUR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"XPT:EUR", "XPT => EUR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"XAG:EUR", "XAG => EUR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      m_aSources.Add(pItem);
    }

    // ECB
    {
      Hashtable pItem = new Hashtable();
      // The ECB list repeats the Central Bank of Slovenia's 33 EUR pairs in the same order.
      pItem["iType"] = CExchangeRates.Type.CentralBankEurope;
      pItem["sTitle"] = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C316E", "Evropska centralna banka");
      pItem["aRates"] = new ArrayList();
      {string[] sRate0 = new string[] {"EUR:USD", "EUR => USD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:JPY", "EUR => JPY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:BGN", "EUR => BGN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CZK", "EUR => CZK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:DKK", "EUR => DKK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:GBP", "EUR => GBP"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HUF", "EUR => HUF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:LTL", "EUR => LTL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:LVL", "EUR => LVL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:PLN", "EUR => PLN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:RON", "EUR => RON"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:SEK", "EUR => SEK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CHF", "EUR => CHF"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:NOK", "EUR => NOK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HRK", "EUR => HRK"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:RUB", "EUR => RUB"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:TRY", "EUR => TRY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:AUD", "EUR => AUD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:BRL", "EUR => BRL"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CAD", "EUR => CAD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:CNY", "EUR => CNY"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:HKD", "EUR => HKD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:IDR", "EUR => IDR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:ILS", "EUR => ILS"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:INR", "EUR => INR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:KRW", "EUR => KRW"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:MXN", "EUR => MXN"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:MYR", "EUR => MYR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:NZD", "EUR => NZD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:PHP", "EUR => PHP"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:SGD", "EUR => SGD"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:THB", "EUR => THB"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      {string[] sRate0 = new string[] {"EUR:ZAR", "EUR => ZAR"}; (pItem["aRates"] as ArrayList).Add(sRate0);};
      m_aSources.Add(pItem);
    }

    // Settings
    m_pEnabled = new CCheckBox();
    m_pLayout["pEnabled"].Controls.Add(m_pEnabled);
    m_pEnabled.Text = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C5CB5", "Vklopi črpanje podatkov iz te baze");
    // OnValueChanged is shared by the checkbox, the source combo box and the username box, so one
    // handler reacts to all three.
    m_pEnabled.ValueChanged += new EventHandler(OnValueChanged);
    
    
    // DataGrid
    m_pDataGrid = new CDataGridView();
    m_pDataGrid.Dock = DockStyle.Fill;
    // Users cannot add, delete or resize rows, so only code changes the set of rows.
    m_pDataGrid.AllowUserToAddRows = false;
    m_pDataGrid.AllowUserToDeleteRows = false;
    m_pDataGrid.AllowUserToResizeRows = false;
    // The grid as a whole stays editable. The title column is made read-only below, which leaves
    // the target combo column as the only visible column the user can edit.
    m_pDataGrid.ReadOnly = false;
    // In DataGridView, CellValueChanged fires when an edit is committed, not on every keystroke or
    // dropdown move. OnPageRemoved relies on this.
    m_pDataGrid.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
    m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
    
    // This hidden column holds each row's rate key. Its name and header are the same string
    // because it is never shown.
    CDataGridViewTextBoxColumn pId = new CDataGridViewTextBoxColumn("sSourceRate", "sSourceRate", typeof(string), null); pId.Visible = false;
    m_pDataGrid.Columns.Add(pId);
    
    // The title column is named sSourceRateTitle, pairing it with the hidden sSourceRate key
    // column.
    CDataGridViewTextBoxColumn pSourceTitle = new CDataGridViewTextBoxColumn("sSourceRateTitle", CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C26CB", "Izvorna tečajnica"), typeof(string), null); pSourceTitle.Visible = true;;
    pSourceTitle.ReadOnly = true;
    pSourceTitle.m_bFill = true;
    m_pDataGrid.Columns.Add(pSourceTitle);

    // A standard WinForms combo column. No Items are added to it here.
    DataGridViewComboBoxColumn pTargetPrice = new DataGridViewComboBoxColumn();
    // iExchangeRate is the name code uses to look up this column.
    pTargetPrice.Name = "iExchangeRate";
    pTargetPrice.HeaderText = CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C26F9", "Ciljna tečajnica");
    pTargetPrice.Width = 160;
    pTargetPrice.ReadOnly = false;
    m_pDataGrid.Columns.Add(pTargetPrice);
    
    
    
    // Sources
    m_pSource = new CComboBox();
    m_pLayout["pSource"].Controls.Add(m_pSource);
    // The prompt item has null data, so selecting it selects no source.
    m_pSource.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageExchangeRatesSettings" + "_" + "4F7C5BA6", "Izberite izvorno bazo podatkov")));
    for(int i = 0; i < m_aSources.Count; i++) 
    {
      Hashtable pItem = m_aSources[i] as Hashtable;
      string sLevel = pItem["sTitle"] as string;
      m_pSource.Items.Add(new CComboBoxItem(pItem, sLevel));
    }
    // Selects the prompt. ValueChanged is subscribed on the next line, so this assignment happens
    // before the handler is attached.
    m_pSource.SelectedIndex = 0;
    m_pSource.ValueChanged += new EventHandler(OnValueChanged);

    // The text box is typed to string. It sits in the layout row between the source controls and
    // the grid.
    m_pXigniteMetalsUsername = new CTextBox(typeof(string));
    m_pXigniteMetalsUsername.m_bCapsLock = false;
    m_pLayout["pXigniteMetalsUsername"].Controls.Add(m_pXigniteMetalsUsername);
    // This box also reports to OnValueChanged, so editing the username goes through the same
    // handler as changing the source or the checkbox.
    m_pXigniteMetalsUsername.ValueChanged += new EventHandler(OnValueChanged);

  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // Initialize page
  public override void InitializePage() { try {
    // InitializeSource runs before InitializeScreen, and this order is kept on every call.
    InitializeSource();
    InitializeScreen();
    
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }
  
  ////////////////////////////////////////////////////////////////////////////////
  // On submit
  public override void OnSubmit(object a, EventArgs b) { try {
    // Only passes the submit on to the base page.
    base.OnSubmit(a, b);
    
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // OnSelectionChanged
  public void OnSelectionChanged(object a, EventArgs b) { try {
    
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // OnPageRemoved
  public void OnPageRemoved(object a, EventArgs b) { try {
    // EndEdit commits the cell being edited. A target chosen in the combo box but not yet
    // committed then raises CellValueChanged before the page goes away.
    m_pDataGrid.EndEdit();
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

}
