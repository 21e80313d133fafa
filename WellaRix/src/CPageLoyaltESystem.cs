#define WITH_DEBUG_TO_MAIL

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

/**
 * @brief stran LoyaltESystem
 */
partial class CPageLoyaltESystem : CPage
{
	/**
	 * @brief hranjenje zadnje kreirane instance tega razreda
	 */
	public static CPageLoyaltESystem m_pInstance = null;

	/**
	 * @brief kontejner vseh kontrol našega vprašanja
	 */
	public CPanel m_pLayout = null;

    /**
	 * @brief Vklopljen LoyaltESystem
	 */
	public CCheckBox m_pEnabled = null;
    
    /**
	 * @brief Naziv detektorja čitalcev
	 */
    public CComboBox m_pReaderName = null;

    /**
	 * @brief Koda projekta
	 */
    public CTextBox m_pProjectCode = null;

    /**
	 * @brief Geslo projekta
	 */
    public CTextBox m_pProjectPassword = null;

    /**
	 * @brief Aktivacijska koda registrirane trgovine Loy
	 */
    public CTextBox m_pActivationCode = null;

	/**
	 * @brief Local Terminal ali serijska številka.
	 */
    public CTextBox m_pTerminal = null;

	/**
	 * @brief Izvaja se log podatkov v diagnostic log
	 */
	public CCheckBox m_pLog = null;

	/**
	 * @brief Ploskovni čitalec.
	 */
    public CCheckBox m_pSmartCard = null;

	/**
	 * @brief Način vnosa: barkodni čitalec.
	 */
    public CCheckBox m_pBarcode = null;

	/**
	 * @brief Ročni vnos.
	 */
    public CCheckBox m_pCardNumber = null;

	/**
	 * @brief Pri tiskanju dokumenta natisni tudi stanje dobroimetja.
	 */
    public CCheckBox m_pPrintCredit = null;

	/**
	 * @brief Ob prijavi stranke ne dodaji bonitet za proizvode v kategoriji z nastavljenim popustom.
	 */
    public CCheckBox m_pDisableSendDiscountItems = null;

	/**
	 * @brief konstruktor
	 */
	public CPageLoyaltESystem()
	{
		try
		{
			// ce instanca obstaja se vrnemo
			if (m_pInstance != null)
			{
				return;
			}

			// nastavi globalno instanco
			m_pInstance = this;

			// nastavitve forme
			BackColor = Color.White;

            // Title.
            Text = "Loyalt.e system";
        
			// inicializacija spremenljivk
			m_pLayout = new CPanel();

            // inicializacija spremenljivk
			m_pLayout.Initialize(
				@"<table>"+
				@"<tr height=""22px"">"+
					@"<td width=""260px"">"+CTranslator.Translate("PageLoyaltESystem"+"_"+"4FFEE575", "Vklopljen")+@"</td>"+
					@"<td width=""200px"" id=""bEnabled""></td>"+
				@"</tr>"+
                @"<tr height=""*"" id=""pSettingsContainer"">"+
					@"<td width=""*"">"+
					    @"<table>"+
    						@"<tr height=""22px"">"+
								@"<td width=""260px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"4C851E5F", "Project code"))+@"</td>"+
								@"<td width=""80px"" id=""pProjectCode""></td>"+
							@"</tr>"+
                            @"<tr height=""22px"">"+
							    @"<td width=""260px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"4DBFADDF", "Project password"))+@"</td>"+
							    @"<td width=""200px"" id=""pProjectPassword""></td>"+
						    @"</tr>"+
                            @"<tr height=""22px"">"+
							    @"<td width=""260px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"4DBFADE2", "Serijska številka / Id terminala"))+@"</td>"+
							    @"<td width=""80px"" id=""pTerminal""></td>"+
						    @"</tr>"+
						    @"<tr height=""22px"">"+
							    @"<td width=""260px"">"+CTranslator.Translate("PageLoyaltESystem"+"_"+"502117F1", "Aktivacijska koda")+@"</td>"+
							    @"<td width=""360px"" id=""pActivationCode""></td>"+
						    @"</tr>"+
                            @"<tr height=""22px"">"+
							    @"<td width=""260px"">"+CTranslator.Translate("PageLoyaltESystem"+"_"+"5034F3DE", "Način identifikacije")+@"</td>"+
							    @"<td width=""100px"" id=""pSmartCard""></td>"+
							    @"<td width=""260px"" id=""pReaderName""></td>"+
						    @"</tr>"+
							@"<tr height=""22px"">"+
								@"<td width=""260px""></td>"+
							    @"<td width=""200px"" id=""pCardNumber""></td>"+
						    @"</tr>"+
						    @"<tr height=""22px"">"+
							    @"<td width=""260px""></td>"+
							    @"<td width=""100px"" id=""pBarcode""></td>"+
						    @"</tr>"+
						    @"<tr height=""22px"">"+
								@"<td width=""260px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"50755C27", "Izpisuj stanje dobroimetja na dokumentih"))+@"</td>"+
							    @"<td width=""260px"" id=""pPrintCredit""></td>"+
						    @"</tr>"+
							@"<tr height=""22px"">"+
								@"<td width=""340px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"54AD243A", "Ne dodajaj bonitet za postavke, ki imajo nastavljen popust"))+@"</td>"+
							    @"<td width=""260px"" id=""pDisableSendDiscountItems""></td>"+
						    @"</tr>"+
						    @"<tr height=""22px"">"+
								@"<td width=""260px"">"+CXml.Escape(CTranslator.Translate("PageLoyaltESystem"+"_"+"4CDD1ACF", "Logiranje komunikacije"))+@"</td>"+
							    @"<td width=""260px"" id=""pLog""></td>"+
						    @"</tr>"+
						@"</table>"+
					@"</td>"+
				@"</tr>"+
			@"</table>"
			);

			// dodajanje panela
			Controls.Add(m_pLayout);

            // Vklopljen LoyaltESystem
			m_pEnabled = new CCheckBox();
			m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
			m_pEnabled.ValueChanged += new EventHandler(OnValueChanged);

            // Project Code.
            m_pProjectCode = new CTextBox(typeof(string));
            m_pLayout["pProjectCode"].Controls.Add(m_pProjectCode);
            m_pProjectCode.Enabled = true;
            m_pProjectCode.m_bCapsLock = false;
            m_pProjectCode.ValueChanged += new EventHandler(OnValueChanged);

            // Project Password.
            m_pProjectPassword = new CTextBox(typeof(string));
            m_pLayout["pProjectPassword"].Controls.Add(m_pProjectPassword);
            m_pProjectPassword.Enabled = true;
            m_pProjectPassword.m_bCapsLock = false;
            m_pProjectPassword.ValueChanged += new EventHandler(OnValueChanged);
            	
			// Aktivacjska koda.
            m_pActivationCode = new CTextBox(typeof(string));
            m_pLayout["pActivationCode"].Controls.Add(m_pActivationCode);
            m_pActivationCode.Enabled = true;
            m_pActivationCode.m_bCapsLock = false;
            m_pActivationCode.ValueChanged += new EventHandler(OnValueChanged);

			// Serijska številka/Terminal ID
            m_pTerminal = new CTextBox(typeof(string));
            m_pLayout["pTerminal"].Controls.Add(m_pTerminal);
            m_pTerminal.Enabled = true;
            m_pTerminal.m_bCapsLock = false;
            m_pTerminal.ValueChanged += new EventHandler(OnValueChanged);

            // Log
			m_pLog = new CCheckBox();
			m_pLayout["pLog"].Controls.Add(m_pLog);
			m_pLog.ValueChanged += new EventHandler(OnValueChanged);

			// Smart Card
			m_pSmartCard = new CCheckBox();
			m_pLayout["pSmartCard"].Controls.Add(m_pSmartCard);
			m_pSmartCard.Text = "Smart Card";
			m_pSmartCard.ValueChanged += new EventHandler(OnValueChanged);

			// Ročni vnos
			m_pCardNumber = new CCheckBox();
			m_pLayout["pCardNumber"].Controls.Add(m_pCardNumber);
			m_pCardNumber.Text = CTranslator.Translate(
                    "PageLoyaltESystem"+"_"+"50755CE8", "Ročni vnos številke kartice");
			m_pCardNumber.ValueChanged += new EventHandler(OnValueChanged);

			// Barcode
			m_pBarcode = new CCheckBox();
			m_pLayout["pBarcode"].Controls.Add(m_pBarcode);
			m_pBarcode.Text = CTranslator.Translate(
                    "PageLoyaltESystem"+"_"+"50755CD9", "Barkoda");
			m_pBarcode.ValueChanged += new EventHandler(OnValueChanged);

			// Print credit.
			m_pPrintCredit = new CCheckBox();
			m_pLayout["pPrintCredit"].Controls.Add(m_pPrintCredit);
			m_pPrintCredit.ValueChanged += new EventHandler(OnValueChanged);

			// Disable bonitete
			m_pDisableSendDiscountItems = new CCheckBox();
			m_pLayout["pDisableSendDiscountItems"].Controls.Add(m_pDisableSendDiscountItems);
			m_pDisableSendDiscountItems.ValueChanged += new EventHandler(OnValueChanged);

            // Detektor čitalcev
            m_pReaderName = new CComboBox();
            m_pLayout["pReaderName"].Controls.Add(m_pReaderName);
            m_pReaderName.ValueChanged += new EventHandler(OnValueChanged);

		}
		catch (Exception pException)
		{
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
		}
	} // CPageLoyaltESystem()

    /**
	 * @brief Vrni instanco CPageLoyaltESystem
	 */
	public static CPageLoyaltESystem Instance
	{
		get
		{
		    try 
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageLoyaltESystem();
                }				
            } 
            catch (Exception pException) 
            {
                string sDebug;
			    sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			    CDebug.Debug(sDebug);
                CDebug.Write(sDebug);
            #if WITH_DEBUG_TO_MAIL
			    CDebug.SendMail("Debug report", sDebug);			
            #endif // #if WITH_DEBUG_TO_MAIL
			    CDebug.Show(sDebug, CDebug.Error);
            }

            return m_pInstance;
        }
	} // CPageLoyaltESystem

    /**
	 * @brief sprostitev virov
	 */
	protected override void Dispose(bool disposing)
	{
		if (disposing == true)
		{
			try
			{
			}
			finally
			{
				base.Dispose(disposing);
			}

			return;
		}

		base.Dispose(disposing);
	} //Dispose

    // --------------------------------- FUNCTION -----------------------------

	/**
	 * @brief nalaganje nastavitev iz Options/LoyaltESystem (čitalci kartic iz CLoyaltESystem.ListReaders); med nalaganjem se nič ne zapiše
	 */
	public override void InitializePage()
	{
        string sDebug;

        try
        {
			XmlElement pLoyaltESystem = COptions.m_pOptions["Options"]["LoyaltESystem"];
			string sReaderName = CXml.XmlToObj(typeof(string), pLoyaltESystem.GetAttribute("sReaderName")) as string;

			m_pReaderName.m_bEventsDisabled = true;
			m_pReaderName.Items.Clear();
			foreach (string sReader in CLoyaltESystem.ListReaders())
			{
				m_pReaderName.Items.Add(new CComboBoxItem(sReader, sReader));
			}
			if ((sReaderName != null) && (Array.IndexOf(CLoyaltESystem.ListReaders(), sReaderName) < 0))
			{
				m_pReaderName.Items.Add(new CComboBoxItem(sReaderName, sReaderName));
			}
			m_pReaderName.m_pValue = sReaderName;
			m_pReaderName.m_bEventsDisabled = false;

			CCheckBox[] apCheckBoxes = new CCheckBox[] { m_pEnabled, m_pLog, m_pSmartCard, m_pCardNumber, m_pBarcode, m_pPrintCredit, m_pDisableSendDiscountItems };
			string[] asCheckBoxes = new string[] { "bEnabled", "bLog", "bSmartCard", "bCardNumber", "bBarcode", "bPrintCredit", "bDisableSendDiscountItems" };
			for (int i = 0; i < apCheckBoxes.Length; i++)
			{
				apCheckBoxes[i].m_bEventsDisabled = true;
				apCheckBoxes[i].Checked = CXml.XmlToObj(typeof(bool), pLoyaltESystem.GetAttribute(asCheckBoxes[i])) as bool? == true;
				apCheckBoxes[i].m_bEventsDisabled = false;
			}

			CTextBox[] apTextBoxes = new CTextBox[] { m_pProjectCode, m_pProjectPassword, m_pActivationCode, m_pTerminal };
			string[] asTextBoxes = new string[] { "sProjectCode", "sProjectPassword", "sActivationCode", "sTerminal" };
			for (int i = 0; i < apTextBoxes.Length; i++)
			{
				apTextBoxes[i].m_bEventsDisabled = true;
				apTextBoxes[i].m_pValue = CXml.XmlToObj(typeof(string), pLoyaltESystem.GetAttribute(asTextBoxes[i])) as string;
				apTextBoxes[i].m_bEventsDisabled = false;
			}

			InitializeScreen();
        }
        catch (Exception pException)
        {
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // InitializePage

	/**
	 * @brief nastavitve so vidne, ko je LoyaltESystem vklopljen, čitalec ob ploskovnem čitalcu; ikonice (gumbi kartice) in čitalec blagajne se osvežijo
	 */
	public void InitializeScreen()
	{
        string sDebug;

        try
        {
			m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
			m_pReaderName.Enabled = m_pSmartCard.Checked;

			if (CWndManager.Instance.m_pPageCashier != null)
			{
				CWndManager.Instance.m_pPageCashier.InitializeLoyaltESystem();
			}
        }
        catch (Exception pException)
        {
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // InitializeScreen

	/**
	 * @brief Sprememba vrednosti nastavitev
	 */	
	public void OnValueChanged(object oSrc, EventArgs oEvent)
	{
        string sDebug;

        try 
        {
			// Če je sproženi dogodek spremeba vrednosti v enem izmed polj nastavitev.
			if ((oSrc == (object)m_pEnabled) || (oSrc == m_pReaderName) || (oSrc == m_pProjectCode) || 
                (oSrc == (object)m_pProjectPassword) || (oSrc == m_pActivationCode) || (oSrc == m_pTerminal) || 
				(oSrc == m_pLog) || (oSrc == m_pSmartCard) || (oSrc == m_pCardNumber) || (oSrc == m_pBarcode) ||
				(oSrc == m_pPrintCredit) || (oSrc == m_pDisableSendDiscountItems))
			{
				// Zapiši v XML.
				XmlElement pLoyaltESystem = COptions.m_pOptions["Options"]["LoyaltESystem"]; 
				pLoyaltESystem.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
				pLoyaltESystem.SetAttribute("sReaderName", CXml.ObjToXml(m_pReaderName.m_pValue));
				pLoyaltESystem.SetAttribute("sProjectCode", CXml.ObjToXml(m_pProjectCode.m_pValue));
				pLoyaltESystem.SetAttribute("sProjectPassword", CXml.ObjToXml(m_pProjectPassword.m_pValue));
				pLoyaltESystem.SetAttribute("sActivationCode", CXml.ObjToXml(m_pActivationCode.m_pValue));
				pLoyaltESystem.SetAttribute("sTerminal", CXml.ObjToXml(m_pTerminal.m_pValue));
				pLoyaltESystem.SetAttribute("bLog", CXml.ObjToXml(m_pLog.Checked));
				pLoyaltESystem.SetAttribute("bSmartCard", CXml.ObjToXml(m_pSmartCard.Checked));
                pLoyaltESystem.SetAttribute("bCardNumber", CXml.ObjToXml(m_pCardNumber.Checked));
                pLoyaltESystem.SetAttribute("bBarcode", CXml.ObjToXml(m_pBarcode.Checked));
                pLoyaltESystem.SetAttribute("bPrintCredit", CXml.ObjToXml(m_pPrintCredit.Checked));
                pLoyaltESystem.SetAttribute("bDisableSendDiscountItems", CXml.ObjToXml(m_pDisableSendDiscountItems.Checked));

				// Shrani na datoteko
				COptions.SaveOptions();

				// inicializacija ikonice
				InitializeScreen();
			}
        }
        catch (Exception pException)
        {
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        } 
	} // void OnValueChanged(object sender, EventArgs e)


    /**
	 * @brief submit
	 */
    public override void OnSubmit(object oSrc, EventArgs oEvent)
    {
        string sDebug;

        try 
        {

        }
        catch (Exception pException)
        {
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // OnSubmit

} // class CPageLoyaltESystem
