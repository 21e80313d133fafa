/*
 * Builds and runs a modal form for creating or editing one company, shared through a single static
 * instance. The constructor turns a table markup into a CPanel and fills its named cells with text
 * boxes, combo boxes, module check boxes and a pair of text boxes for each document text. On every
 * Load the form clears its fields, reloads countries from the server and, when m_iCompany holds an
 * id, fetches that company and copies it into the controls. Value-change handlers fill the BIC and
 * the city from lookups, and a new logo stays in fields until Submit. Submit stores a new logo
 * under a key made from its SHA1 hash, sends AddCompany or UpdateCompany with the texts and
 * checked modules, and closes with OK.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Drawing;
using System.Drawing.Drawing2D; //	LinearGradientBrush
using System.Diagnostics;   //  Debug.WriteLine
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

/// <summary>
/// Zaslon za urejanje podatkov o podjetju
/// </summary>
class CWndAddCompany : CWindow
{
	/// <summary>
	/// Shranjena oblika za tukaj definiran razred
	/// </summary>
	public static CWndAddCompany m_pInstance = null;

	/// <summary>
	/// Privzeta identifikacija podjetja
	/// </summary>
	public ValueType m_iCompany = null;

	/// <summary>
	/// Navodila
	/// </summary>
	public readonly List<string[]> m_aQuotes;

	/// <summary>
	/// Gui (CPanel)
	/// </summary>
	public CPanel m_pLayout = null;

	/// <summary>
	/// Naziv podjetja (CTextBox)
	/// </summary>
	public CTextBox m_pTitle = null;

	/// <summary>
	/// TRR (CTextBox)
	/// </summary>
	public CTextBox m_pBankAccount = null;

	/// <summary>
	/// Matična številka (CTextBox)
	/// </summary>
	public CTextBox m_pRegisterNumber = null;

	/// <summary>
	/// Naslov (CTextBox)
	/// </summary>
	public CTextBox m_pAddress = null;

	/// <summary>
	/// Kraj (CTextBox)
	/// </summary>
	public CTextBox m_pCity = null;

	/// <summary>
	/// Pošta (CTextBox)
	/// </summary>
	public CTextBox m_pPost = null;

	/// <summary>
	/// SWIFT-BIC koda banke (CTextBox)
	/// </summary>
	public CTextBox m_pBankBic = null;

	/// <summary>
	/// Davčna številka (CTextBox)
	/// </summary>
	public CTextBox m_pId = null;

	/// <summary>
	/// Status (CComboBox)
	/// </summary>
	public CComboBox m_pStatus = null;

	/// <summary>
	/// Država (CComboBox)
	/// </summary>
	public CComboBox m_pCountry = null;

	/// <summary>
	/// Citati (Dictionary<string, Dictionary<string, CTextBox>>)
	/// </summary>
	public readonly Dictionary<string, Dictionary<string, CTextBox>> m_pQuotes;

	/// <summary>
	/// Orodna navodila (ToolTip)
	/// </summary>
	public ToolTip m_pToolTip = null;

    /// <summary>
    /// Plus icon beside the country list. Its Submit event opens the country dialog in add mode and
    /// then selects the new country. Its layout cell is hidden for users who are not service users.
    /// </summary>
    public CPictureBox m_pAddCountry = null;

	/// <summary>
	/// Zaokroževanje neto zneskov postavk (decimalna mesta)
	/// </summary>
	public CComboBox m_pRoundTotalNett = null;

	/// <summary>
	/// Logotip (CPictureBox)
	/// </summary>
	public CPictureBox m_pLogo = null;

	/// <summary>
	/// Logo image data
	/// </summary>
	public byte[] m_aLogoData = null;

	/// <summary>
	/// Logo image title
	/// </summary>
	public string m_sLogoTitle = null;

	/// <summary>
	/// Logo image extension
	/// </summary>
	public string m_sLogoExtension = null;

	/// <summary>
	/// Base64 key of the previous logo
	/// </summary>
	public string m_sLogoKey = null;

	/// <summary>
	/// Changed?
	/// </summary>
	public bool m_bLogoChanged = false;

	/// <summary>
	/// Nastavi logo (CButton)
	/// </summary>
	public CButton m_pSetLogo = null;

	/// <summary>
	/// Odstrani logo (CButton)
	/// </summary>
	public CButton m_pRemoveLogo = null;

	/// <summary>
	/// Supported modules
	/// </summary>
	public ArrayList m_aModules = null;

	/// <summary>
	/// Gui modules (Hashtable)
	/// </summary>
	public Hashtable m_pModules = null;

	/// <summary>
	/// Inicializiraj razred
	/// </summary>
	public CWndAddCompany()
	{
		//	Privzete vrednosti
		m_aQuotes = new List<string[]>();
		// Both quote collections are created before the singleton check. Each m_aQuotes entry is
		// {key, heading, default for the left box, default for the right box}. m_pQuotes maps that
		// key to exactly two boxes, "Normal" (under the A4 heading) and "Raw" (under the
		// receipt-printer heading), which OnLoad, InitializeScreen and Submit index directly.
		m_pQuotes = new Dictionary<string, Dictionary<string, CTextBox>>();

		//	Shrani oblikovano okno za atomatske poizvedbe
		try
		{
			//	Objekt je ze definiran
			if (m_pInstance != null)
				return;

			//	Shrani oblikovano okno za atomatske poizvedbe
			m_pInstance = this;

			//	Zahteven zaslon
			this.Size = new Size(780, 580);
			this.Text = CTranslator.Translate("WndAddCompany" + "_" + "4BBF1DD2", "Urejanje podatkov o podjetju");

			//	Nastavitev dogodkov
			this.Load += new EventHandler(this.OnLoad);
			// When shown, the form focuses the title box and warns a user who is not a service
			// user.
			this.Shown += new EventHandler(this.OnShown);
			// OnKeyDown maps F12 to Submit and Escape to Cancel.
			this.KeyDown += new KeyEventHandler(this.OnKeyDown);

			//	Citati
			m_aQuotes.Add(new string[] { "Header", CTranslator.Translate("WndAddCompany" + "_" + "4D2F1471", "GLAVA PODJETJA VSEH DOKUMENTOV"), "<b>$COMPANYTITLE</b>\r\n$COMPANYADDRESS\r\n$COMPANYPOST $COMPANYCITY\r\nID za DDV: $COMPANYCOUNTRY$COMPANYID", "<center><b>$COMPANYTITLE</b>\r\n$COMPANYADDRESS\r\n$COMPANYPOST $COMPANYCITY\r\nID za DDV: $COMPANYCOUNTRY$COMPANYID</center>" });
			// A null default leaves that box empty for a new company, so the Footer starts empty
			// in both columns.
			m_aQuotes.Add(new string[] { "Footer", CTranslator.Translate("WndAddCompany" + "_" + "4D2F146B", "NOGA PODJETJA DOKUMENTOV ZA STRANKE"), null, null });

            // Only the receipt-printer column gets the thanks line, so the A4 box of this entry
            // starts empty.
            m_aQuotes.Add(new string[] { "ReceiptNormalPayment", CTranslator.Translate("WndAddCompany" + "_" + "4D2F233C", "RAČUN - TAKOJŠNJE PLAČILO"), null, CTranslator.Translate("WndAddCompany" + "_" + "4BD16F2D", "  *** Zahvaljujemo se vam za nakup ***") });
            m_aQuotes.Add(new string[] { "ReceiptDeferredPaymentWithoutPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2340", "RAČUN - ODLOŽENO PLAČILO - PLAČAN"), null, null });
            // $REF and $BA are stored exactly as typed. This form never replaces them; it only
            // edits the texts that contain them.
            m_aQuotes.Add(new string[] { "ReceiptDeferredPaymentWithPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4F4765F7", "RAČUN - ODLOŽENO PLAČILO - NEPLAČAN"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006A9", "Prosimo, da se pri plačilu sklicujete na referenco: <b>$REF</b>\r\nPlačilo izvedite na transakcijski račun: <b>$BA</b>"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006AA", "Referenca za plač.: <b>$REF</b>\r\nTRR: <b>$BA</b>") });
            m_aQuotes.Add(new string[] { "ReceiptNegative", CTranslator.Translate("WndAddCompany" + "_" + "5270ED2A", "RAČUN Z NEGATIVNIM ZNESKOM (DOBROPIS)"), null, null });
            m_aQuotes.Add(new string[] { "PackingList", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2347", "DOBAVNICA"), null, null });
            m_aQuotes.Add(new string[] { "Proforma", CTranslator.Translate("WndAddCompany" + "_" + "4D2F234A", "PREDRAČUN"), CTranslator.Translate("WndAddCompany" + "_" + "4D307627", "Prosimo, da se pri plačilu sklicujete na referenco: <b>$REF</b>\r\nPlačilo izvedite na transakcijski račun: <b>$BA</b>"), CTranslator.Translate("WndAddCompany" + "_" + "4D307628", "Referenca za plač.: <b>$REF</b>\r\nTRR: <b>$BA</b>") });
            // The receipt-printer version repeats the A4 sentence with explicit line breaks and
            // trailing blank lines, while the A4 version is one long line.
            m_aQuotes.Add(new string[] { "Redemption", CTranslator.Translate("WndAddCompany" + "_" + "4D2F234E", "ODKUP BLAGA"), CTranslator.Translate("WndAddCompany" + "_" + "4D2E215B", "S podpisom potrjujem verodostojnost podatkov, strinjam se z izplačanim zneskom ter jamčim, da prodano blago ni bilo pridobljeno na nezakonit način.\r\n\r\nPodpis prodajalca oz. zakonitega zastopnika:"), CTranslator.Translate("WndAddCompany" + "_" + "4D2E213A", "S podpisom potrjujem verodostojnost\r\npodatkov, strinjam se z izplačanim\r\nzneskom ter jamčim, da prodano blago ni\r\nbilo pridobljeno na nezakonit način.\r\n\r\nPodpis prodajalca oz. zakonitega\r\nzastopnika:\r\n\r\n") });
            m_aQuotes.Add(new string[] { "ReverseAcceptance", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2352", "REVERZ - PREVZEM TUJEGA BLAGA"), CTranslator.Translate("WndAddCompany" + "_" + "4D302DAD", "S podpisom potrjujem verodostojnost podatkov in jamčim, da oddano blago ni bilo pridobljeno na nezakonit način.\r\n\r\nPodpis lastnika oz. zakonitega zastopnika:"), CTranslator.Translate("WndAddCompany" + "_" + "4D302DB0", "S podpisom potrjujem verodostojnost\r\npodatkov in jamčim, da oddano blago ni\r\nbilo pridobljeno na nezakonit način.\r\n\r\nPodpis lastnika oz. zakonitega\r\nzastopnika:\r\n\r\n") });
            m_aQuotes.Add(new string[] { "ReverseGiveBack", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2356", "REVERZ - VRAČILO TUJEGA BLAGA"), CTranslator.Translate("WndAddCompany" + "_" + "4D34DFF5", "S podpisom potrjujem, da mi je bilo navedeno blago vrnjeno.\r\n\r\nPodpis prejemnika:"), CTranslator.Translate("WndAddCompany" + "_" + "4D34E006", "S podpisom potrjujem, da mi je\r\nbilo navedeno blago vrnjeno.\r\n\r\nPodpis prejemnika:\r\n\r\n") });
            m_aQuotes.Add(new string[] { "ReverseGive", CTranslator.Translate("WndAddCompany" + "_" + "4D2F235A", "REVERZ - IZDAJA LASTNEGA BLAGA"), CTranslator.Translate("WndAddCompany" + "_" + "4D302FA2", "S podpisom potrjujem, da sem prejel navedeno blago in ga bom vrnil lastniku v roku 30 dni od datuma izdaje.\r\n\r\nPodpis prejemnika:"), CTranslator.Translate("WndAddCompany" + "_" + "4D302FA3", "S podpisom potrjujem, da sem prejel\r\nnavedeno blago in ga bom vrnil lastniku\r\nv roku 30 dni od datuma izdaje.\r\n\r\nPodpis prejemnika:\r\n\r\n") });
            m_aQuotes.Add(new string[] { "ReverseGetBack", CTranslator.Translate("WndAddCompany" + "_" + "4D2F235E", "REVERZ - PREJEM LASTNEGA BLAGA"), CTranslator.Translate("WndAddCompany" + "_" + "4D303065", "S podpisom potrjujem, da sem navedeno blago vrnil lastniku.\r\n\r\nPodpis vračnika:"), CTranslator.Translate("WndAddCompany" + "_" + "4D303067", "S podpisom potrjujem, da sem navedeno\r\nblago vrnil lastniku.\r\n\r\nPodpis vračnika:\r\n\r\n") });
            m_aQuotes.Add(new string[] { "PackingListsNormalPayment", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2362", "FAKTURA DOBAVNIC - TAKOJŠNJE PLAČILO"), null, null });
            m_aQuotes.Add(new string[] { "PackingListsDeferredPaymentWithoutPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4D2F2366", "FAKTURA DOBAVNIC - ODLOŽENO PLAČILO - PLAČANA"), null, null });
            m_aQuotes.Add(new string[] { "PackingListsDeferredPaymentWithPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4D2F236A", "FAKTURA DOBAVNIC - ODLOŽENO PLAČILO - NEPLAČANA"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006B9", "Prosimo, da se pri plačilu sklicujete na referenco: <b>$REF</b>\r\nPlačilo izvedite na transakcijski račun: <b>$BA</b>"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006BA", "Referenca za plač.: <b>$REF</b>\r\nTRR: <b>$BA</b>") });
            m_aQuotes.Add(new string[] { "PackingListsNegative", CTranslator.Translate("WndAddCompany" + "_" + "52D709A5", "FAKTURA DOBAVNIC Z NEGATIVNIM ZNESKOM (DOBROPIS)"), null, null });
            // This reuses the translation key of the immediate-payment receipt, so both default
            // texts always translate the same way.
            m_aQuotes.Add(new string[] { "PayInNormalPayment", CTranslator.Translate("WndAddCompany" + "_" + "4E524B49", "POTRDILO O VPLAČILU - TAKOJŠNJE PLAČILO"), null, CTranslator.Translate("WndAddCompany" + "_" + "4BD16F2D", "  *** Zahvaljujemo se vam za nakup ***") });
            m_aQuotes.Add(new string[] { "PayInDeferredPaymentWithoutPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4E524B52", "POTRDILO O VPLAČILU - ODLOŽENO PLAČILO - PLAČANO"), null, null });
            // This shares both translation keys with the unpaid deferred-payment receipt, so the
            // two entries start with identical texts.
            m_aQuotes.Add(new string[] { "PayInDeferredPaymentWithPaymentTerm", CTranslator.Translate("WndAddCompany" + "_" + "4F4765FE", "POTRDILO O VPLAČILU - ODLOŽENO PLAČILO - NEPLAČANO"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006A9", "Prosimo, da se pri plačilu sklicujete na referenco: <b>$REF</b>\r\nPlačilo izvedite na transakcijski račun: <b>$BA</b>"), CTranslator.Translate("WndAddCompany" + "_" + "4D3006AA", "Referenca za plač.: <b>$REF</b>\r\nTRR: <b>$BA</b>") });
            // The reminder has only an A4 default, and its receipt-printer box starts empty.
            m_aQuotes.Add(new string[] { "Reminder", CTranslator.Translate("WndAddCompany" + "_" + "5486AD5B", "OPOMIN"), CTranslator.Translate("WndAddCompany" + "_" + "5486AE94", "Prosimo vas, da takoj poravnate navedeni znesek na transakcijski račun $BA.\r\nV primeru, da ste odprte postavke že poravnali, smatrajte ta opomin kot brezpredmeten."), null });

			//	Ustvari izgled
			m_pLayout = new CPanel();
			// Every id written into this markup is later looked up with m_pLayout[...], for
			// example sTitle, pModules[key] and pQuote[key][Normal], so an id must not be renamed
			// on only one side. The last module row is marked display: none. The three
			// DBG-labelled modules and TS_GisPrestigeStock therefore get check boxes there that
			// are not visible, yet their state is still loaded and saved.
			StringBuilder pLayout = new StringBuilder();

            // Podrobnosti
			pLayout.Append(  "<table>"
                            //  Zasedaj skoraj celotno povrsino
                            + "<tr height=\"*\"><td width=\"*\">"
                            + "<table id=\"pMainOwner\" style=\"overflow-y: auto;\">"
                            + "<tr height=\"0px\" id=\"pMainContainer\">" // spremenljiva visina poslovje na vrstici, kjer je zapisana visina (razred se sproti spreminja na 'm_iTotalHeight')
							+ "<td width=\"*\">"
							+ "<table id=\"pContainer\">"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "4BD0D10F", "Naziv podjetja")) + "</td><td width=\"220px\" id=\"sTitle\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "4BD0D111", "Status")) + "</td><td width=\"220px\" id=\"iStatus\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "4D24DD49", "Država")) + "</td><td width=\"200px\" id=\"sCountry\"></td><td width=\"20px\" id=\"pAddCountry\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\" valign=\"absmiddle\" >" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "51C2BB3D", "Davčna št.")) + "</td><td width=\"25px\" valign=\"absmiddle\" id=\"sIdPrefix\"></td><td width=\"100px\" id=\"sId\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\" valign=\"absmiddle\" >" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "5692D099", "Matična št.")) + "</td><td width=\"100px\" id=\"sRegisterNumber\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "549B2E72", "Naslov")) + "</td><td width=\"220px\" id=\"sAddress\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "54CABAA5", "Poštna št.")) + "</td><td width=\"50px\" id=\"sPost\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "549B2E9C", "Kraj")) + "</td><td width=\"220px\" id=\"sCity\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "4D300901", "TRR")) + "</td><td width=\"220px\" id=\"sBankAccount\"></td></tr>"
							+ "<tr height=\"22px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "5452398E", "SWIFT-BIC koda banke")) + "</td><td width=\"80px\" id=\"sBankBic\"></td></tr>"
							+ "<tr height=\"100px\"><td width=\"160px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "56D033DA", "Logotip")) + "</td><td id=\"pLogo\" width=\"200px\" style=\"border: 1px solid gray\"></td><td width=\"*\" style=\"padding-left: 1px\"><table><tr height=\"34px\" id=\"pSetLogoContainer\"><td width=\"80px\" id=\"pSetLogo\"></td></tr><tr height=\"34px\" id=\"pRemoveLogoContainer\"><td width=\"80px\" id=\"pRemoveLogo\"></td></tr></table></td></tr>"
							+ "<tr height=\"10px\"><td></td></tr>"
							+ "<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "503770D0", "Podpora funkcionalnosti na podjetju")) + "</td></tr>"
							+ "<tr height=\"20px\"><td width=\"210px\" id=\"pModules[TS_Rps]\"></td><td width=\"255px\" id=\"pModules[TS_InternetImages]\"></td><td width=\"245px\" id=\"pModules[TS_UpdatePackingListItems]\"></td></tr>"
							+ "<tr height=\"20px\"><td width=\"210px\" id=\"pModules[TS_AccountingReceipts]\"></td><td width=\"255px\" id=\"pModules[TS_InternetItemsData]\"></td><td width=\"245px\" id=\"pModules[TS_Deferred]\"></td></tr>"
							+ "<tr height=\"20px\"><td width=\"210px\" id=\"pModules[TS_ExchangeRates]\"></td><td width=\"255px\" id=\"pModules[TS_InternetStock]\"></td><td width=\"245px\" id=\"pModules[TS_DocBox]\"></td></tr>"
							+ "<tr height=\"20px\"><td width=\"210px\" id=\"pModules[TS_XigniteMetals]\"></td><td width=\"255px\" id=\"pModules[TS_UpdateDocumentUser]\"></td><td width=\"245px\" id=\"pModules[TS_DocBox_Ujp]\"></td></tr>"
							+ "<tr height=\"20px\"><td width=\"210px\" id=\"pModules[TS_CentralBanks]\"></td><td width=\"255px\" id=\"pModules[TS_Navision]\"></td><td width=\"255px\" id=\"pModules[TS_DocBox_UjpNet]\"></td></tr>"
							+ "<tr height=\"20px\" style=\"display: none\"><td width=\"210px\" id=\"pModules[TS_DocBox_HalcomFile]\"></td><td width=\"255px\" id=\"pModules[TS_DocBox_PanteonFile]\"></td><td width=\"245px\" id=\"pModules[TS_DocBox_PanteonRacFile]\"></td><td width=\"255px\" id=\"pModules[TS_GisPrestigeStock]\"></td></tr>"
							+ "<tr height=\"10px\"><td></td></tr>"
							+ "<tr height=\"22px\"><td width=\"140px\" style=\"font-weight: bold\">" + CTranslator.Translate("WndAddCompany" + "_" + "55924E1F", "Ostale nastavitve") + "</td></tr>"
							+ "<tr height=\"22px\"><td width=\"250px\" valign=\"absmiddle\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "55924E51", "Zaokrožuj davke in neto zneske postavk na")) + "</td><td width=\"40px\" id=\"pRoundTotalNett\"></td><td width=\"160px\" valign=\"absmiddle\" style=\"padding-left: 5px\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "55924ED2", "decimalna mesta")) + ".</td></tr>"
							+ "<tr height=\"10px\"><td></td></tr>"
							+ "<tr height=\"22px\"><td width=\"140px\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "549811BF", "Napisi na dokumentih")) + "</td></tr>"
							+ "<tr height=\"20px\"><td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndAddCompany" + "_" + "54C25821", "Opozorilo: Če besedilo vsebuje ukaz <br>, bo samodejno vklopljen HTML način.")) + "</td></tr>"
							+ "<tr height=\"20px\"><td width=\"350px\" align=\"center\" style=\"font-weight: bold\">" + CTranslator.Translate("WndAddCompany" + "_" + "4D2F16E0", "A4 tiskalnik") + "</td><td width=\"350px\" align=\"center\" style=\"font-weight: bold; padding-left: 5px;\">" + CTranslator.Translate("WndAddCompany" + "_" + "4D2F16F7", "Paragonski tiskalnik") + "</td></tr>"); // A4, Thermo...
			// Each quote adds a bold heading row and a 100px row of two half-width cells. The left
			// cell takes the Normal box and the right cell takes the Raw box, lined up under the
			// A4 and receipt-printer headings appended just before.
			for (int i = 0; i < m_aQuotes.Count; i++)
			{
				string sKey = m_aQuotes[i][0];
				string sDescription = m_aQuotes[i][1];
				pLayout.Append("<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" + sDescription + "</td></tr><tr height=\"100px\"><td width=\"50%\" id=\"pQuote[" + sKey + "][Normal]\"></td><td width=\"50%\" id=\"pQuote[" + sKey + "][Raw]\" style=\"padding-left: 5px;\"></td></tr>");
			}
			// This closes the scrolling area and adds a grey 30px status row whose pShortcuts cell
			// holds the button bar. Because the rows above have height "*", the scrolling area
			// takes whatever height remains.
			pLayout.Append("</table></td></tr></table></td></tr><tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
			// Controls can only be placed into cells after Initialize has parsed the markup.
			m_pLayout.Initialize(pLayout.ToString());
			this.Controls.Add(m_pLayout);

			//	Na spremembe visine poravnaj panel
			int iMainContainerTotalHeight = (m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
            // The pMainContainer row is declared 0px high. Here it takes the total height of the
            // content, so that the owner marked overflow-y: auto can size itself and scroll.
            // OnTotalHeightChanged repeats the same two steps each time the content height
            // changes.
            m_pLayout["pMainContainer"].m_iHeight = iMainContainerTotalHeight;
            (m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel(); // nastavi visino in pomikanje navpično kje 'overflow-y: auto;'
			(m_pLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(this.OnTotalHeightChanged);

			//	Gumbi
			CPanel pShortcuts = new CPanel();
			// The bar has a stretching left cell and a fixed 200px right cell, each filled by its
			// own FlowLayoutPanel.
			pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// Right-to-left flow keeps the buttons of the right cell aligned to the right edge.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// Only the confirm button is added. Escape has no button and works only through
			// OnKeyDown.
			AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddCompany" + "_" + "SUBMITLOWER", "potrdi"));

			//	Polja
			m_aModules = new ArrayList();
			// Each module is {key, label}. The key must equal the pModules[key] cell id in the
			// markup and the sModule value that OnLoad reads and Submit writes.
			m_aModules.Add(new string[] { "TS_Rps", CTranslator.Translate("WndAddCompany" + "_" + "4FFEF9DE", "Povezava na RPS") });
			m_aModules.Add(new string[] { "TS_ExchangeRates", CTranslator.Translate("WndAddCompany" + "_" + "5005DCC8", "Tečajnica") });
			m_aModules.Add(new string[] { "TS_AccountingReceipts", CTranslator.Translate("WndAddCompany" + "_" + "50379625", "Izvoz izdanih faktur v računovodstvo") });
			m_aModules.Add(new string[] { "TS_Navision", CTranslator.Translate("WndAddCompany" + "_" + "56A8D3D7", "Izvoz in uvoz podatkov Navision") });
			m_aModules.Add(new string[] { "TS_InternetImages", CTranslator.Translate("WndAddCompany" + "_" + "50379626", "Izvoz slik artiklov na internet") });
			m_aModules.Add(new string[] { "TS_InternetItemsData", CTranslator.Translate("WndAddCompany" + "_" + "50379628", "Izvoz cenika artiklov na internet") });
			m_aModules.Add(new string[] { "TS_InternetStock", CTranslator.Translate("WndAddCompany" + "_" + "50379629", "Izvoz zalog artiklov na internet") });
            m_aModules.Add(new string[] { "TS_GisPrestigeStock", CTranslator.Translate("WndAddCompany" + "_" + "5379BC1C", "Povezava na Gis Prestige: Info zaloga") });
            m_aModules.Add(new string[] { "TS_UpdateDocumentUser", CTranslator.Translate("WndAddCompany" + "_" + "53B5200A", "Možnost spremembe uporabnika dokumenta") });
            m_aModules.Add(new string[] { "TS_Deferred", CTranslator.Translate("WndAddCompany" + "_" + "5418277F", "Pregled odloženih plačil") });
            m_aModules.Add(new string[] { "TS_UpdatePackingListItems", CTranslator.Translate("WndAddCompany" + "_" + "53CF9F6F", "Možnost spremembe količine na dobavnici") });
			m_aModules.Add(new string[] { "TS_XigniteMetals", CTranslator.Translate("WndAddCompany" + "_" + "5037962B", "Uvoz v tečajnico iz XigniteMetals") });
            m_aModules.Add(new string[] { "TS_CentralBanks", CTranslator.Translate("WndAddCompany" + "_" + "5037962C", "Uvoz v tečajnico iz centralnih bank") });
            m_aModules.Add(new string[] { "TS_DocBox", CTranslator.Translate("WndAddCompany" + "_" + "549A8C40", "e-Dokumenti: Dostop do strežnika") });
            m_aModules.Add(new string[] { "TS_DocBox_Ujp", CTranslator.Translate("WndAddCompany" + "_" + "5460CBC6", "e-Dokumenti: Pošiljanje e-Računa na UJP") });
            m_aModules.Add(new string[] { "TS_DocBox_UjpNet", CTranslator.Translate("WndAddCompany" + "_" + "56B27571", "e-Dokumenti: Pošiljanje e-Računa na UJPnet") });
            // These DBG-labelled entries sit in the hidden module row.
            m_aModules.Add(new string[] { "TS_DocBox_PanteonFile", "DBG: " + CTranslator.Translate("WndAddCompany" + "_" + "54AEA43E", "e-Dokumenti: Izvoz za Panteon (e-SLOG)") });
            m_aModules.Add(new string[] { "TS_DocBox_PanteonRacFile", "DBG: " + CTranslator.Translate("WndAddCompany" + "_" + "54AEA43D", "e-Dokumenti: Izvoz za Panteon (RAC)") });
            m_aModules.Add(new string[] { "TS_DocBox_HalcomFile", "DBG: " + CTranslator.Translate("WndAddCompany" + "_" + "54AE999F", "e-Dokumenti: Izvoz za Halcom") });
			// This maps each module key to its check box. A Hashtable returns null for a key it
			// lacks, which the "as CCheckBox" null checks in OnLoad and InitializeModules rely on
			// to ignore unknown module names.
			m_pModules = new Hashtable();
			for (int i = 0; i < m_aModules.Count; i++)
			{
				string[] aModule = m_aModules[i] as string[];
				string sKey = aModule[0];
				string sTitle = aModule[1];
				CCheckBox pCheckBox = new CCheckBox();
				pCheckBox.Text = sTitle;
				m_pLayout["pModules[" + sKey + "]"].Controls.Add(pCheckBox);
				m_pModules[sKey] = pCheckBox;
			}
			// m_bNecessary is set on every basic text box, but Submit itself checks only the
			// title, status and country.
			m_pTitle = new CTextBox(typeof(string));
			m_pTitle.m_bNecessary = true;
			m_pLayout["sTitle"].Controls.Add(m_pTitle);
			// The tax number box has no change handler. The country code shown in front of it
			// comes from the sIdPrefix label, which OnValueChanged and OnLoad update.
			m_pId = new CTextBox(typeof(string));
			m_pId.m_bNecessary = true;
			m_pLayout["sId"].Controls.Add(m_pId);
			m_pRegisterNumber = new CTextBox(typeof(string));
			m_pRegisterNumber.m_bNecessary = true;
			m_pLayout["sRegisterNumber"].Controls.Add(m_pRegisterNumber);
			// OnValueChanged acts only on the bank account, post and country controls. Events from
			// the register number, address and city pass through it without effect.
			m_pRegisterNumber.ValueChanged += new EventHandler(this.OnValueChanged);
			m_pAddress = new CTextBox(typeof(string));
			m_pAddress.m_bNecessary = true;
			m_pLayout["sAddress"].Controls.Add(m_pAddress);
			m_pAddress.ValueChanged += new EventHandler(this.OnValueChanged);
			m_pCity = new CTextBox(typeof(string));
			m_pCity.m_bNecessary = true;
			m_pLayout["sCity"].Controls.Add(m_pCity);
			m_pCity.ValueChanged += new EventHandler(this.OnValueChanged);
			m_pPost = new CTextBox(typeof(string));
			m_pPost.m_bNecessary = true;
			m_pLayout["sPost"].Controls.Add(m_pPost);
			m_pPost.ValueChanged += new EventHandler(this.OnValueChanged);
			m_pBankAccount = new CTextBox(typeof(string));
			m_pBankAccount.m_bNecessary = true;
			m_pLayout["sBankAccount"].Controls.Add(m_pBankAccount);
			// A change of the account runs RefreshBankBic, which may overwrite the BIC box.
			m_pBankAccount.ValueChanged += new EventHandler(this.OnValueChanged);
			m_pBankBic = new CTextBox(typeof(string));
			m_pBankBic.m_bNecessary = true;
			// The BIC box has no handler, so a manual BIC stays until the account changes again.
			m_pLayout["sBankBic"].Controls.Add(m_pBankBic);

			//	Orodna navodila
			m_pToolTip = new ToolTip();

            // Add Pictureboxes:
            m_pAddCountry = new CPictureBox();
            m_pAddCountry.Submit += new EventHandler(this.OnSubmit);
            // The icon is read from an embedded base64 resource rather than from a file.
            m_pAddCountry.Image = CImage.FromStream(CResources.GetBase64Resource("add.png.b64", "RCDATA"));
            m_pLayout["pAddCountry"].Controls.Add(m_pAddCountry);
            m_pToolTip.SetToolTip(m_pAddCountry, CTranslator.Translate("WndAddCompany" + "_" + "4E087F0F", "Dodaj državo"));

			//	Logotip
			m_pLogo = new CPictureBox();
			m_pLayout["pLogo"].Controls.Add(m_pLogo);
			// A click on the logo box goes to OnSubmit, which treats it like the set-logo button.
			m_pLogo.Submit += new EventHandler(this.OnSubmit);
			// The picture fills its 200px bordered cell, and SetLogo and OnLoad switch it to Zoom
			// so the whole image fits.
			m_pLogo.Dock = DockStyle.Fill;

			m_pSetLogo = new CButton();
			m_pSetLogo.Text = CTranslator.Translate("WndAddCompany" + "_" + "56D03402", "Nastavi logotip");
			m_pSetLogo.Submit += new EventHandler(this.OnSubmit);
			m_pLayout["pSetLogo"].Controls.Add(m_pSetLogo);

			m_pRemoveLogo = new CButton();
			m_pRemoveLogo.Text = CTranslator.Translate("WndAddCompany" + "_" + "56D0340E", "Odstrani logotip");
			m_pRemoveLogo.Submit += new EventHandler(this.OnSubmit);
			m_pLayout["pRemoveLogo"].Controls.Add(m_pRemoveLogo);

			//	Navodila
			for (int i = 0; i < m_aQuotes.Count; i++)
			{
				string sKey = m_aQuotes[i][0];
				// Each key gets one fresh inner dictionary with exactly the entries "Normal" and
				// "Raw".
				m_pQuotes[sKey] = new Dictionary<string, CTextBox>();

				CTextBox pText;

				//	Normal
				pText  = new CTextBox(typeof(string));
				// The text boxes are multiline with a vertical scroll bar so that long texts with
				// line breaks can be edited in the 100px row.
				pText.Multiline = true;
				pText.ScrollBars = ScrollBars.Vertical;
				pText.m_bCapsLock = false;
				pText.m_bSelectAll = false;
				m_pQuotes[sKey]["Normal"] = pText;
				m_pLayout["pQuote[" + sKey + "][Normal]"].Controls.Add(pText);

				//	Raw
				pText  = new CTextBox(typeof(string));
				pText.Multiline = true;
				pText.ScrollBars = ScrollBars.Vertical;
				pText.m_bCapsLock = false;
				pText.m_bSelectAll = false;
				m_pQuotes[sKey]["Raw"] = pText;
				m_pLayout["pQuote[" + sKey + "][Raw]"].Controls.Add(pText);
			}

			//	Status
			m_pStatus = new CComboBox();
			m_pLayout["iStatus"].Controls.Add(m_pStatus);
			m_pStatus.ValueChanged += new EventHandler(this.OnValueChanged);
			// The placeholder carries a null value, which Submit treats as no status chosen. The
			// other values are the iStatus numbers exchanged with the server.
			m_pStatus.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCompany" + "_" + "4BD0D512", "Izberite status podjetja")));
			m_pStatus.Items.Add(new CComboBoxItem(0, CTranslator.Translate("WndAddCompany" + "_" + "4BD0D514", "Ni DDV zavezanec")));
			m_pStatus.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddCompany" + "_" + "4BD0D517", "DDV zavezanec")));
			m_pStatus.Items.Add(new CComboBoxItem(2, CTranslator.Translate("WndAddCompany" + "_" + "4BD0D519", "Pavšalist")));
            m_pStatus.Items.Add(new CComboBoxItem(4, CTranslator.Translate("WndAddCompany" + "_" + "4BD0D51C", "Mali DDV zavezanec")));

			//	Države
			m_pCountry = new CComboBox();
			// The list stays empty here and is filled by InitializeCountries on each Load.
			m_pLayout["sCountry"].Controls.Add(m_pCountry);
			m_pCountry.ValueChanged += new EventHandler(this.OnValueChanged);

			//	RoundTotalNett
			m_pRoundTotalNett = new CComboBox();
			// Only 2 and 4 decimal places can be chosen, and OnLoad starts every company at 2.
			m_pRoundTotalNett.Items.Add(new CComboBoxItem(2, "2"));
			m_pRoundTotalNett.Items.Add(new CComboBoxItem(4, "4"));
			m_pLayout["pRoundTotalNett"].Controls.Add(m_pRoundTotalNett);
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			// Every method of the class ends in this same handler. An exception is logged,
			// written, mailed and shown instead of propagating, and whatever the method had
			// already changed stays changed.
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Razveljavi objekt
	/// </summary>
	/// <param name="bDisposing">Za sprostitev zaseženih virov</param>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
	{
		//	Na uničenju objekta
		if (bDisposing)
		{
			// The finally makes base.Dispose(true) run even if code placed in the try throws.
			try
			{
			}
			finally
			{
				//	Uničenje zapisov staršev
				base.Dispose(true);
			}
		}
		else
		{
			// Finalizer path: only the base class is called, with false.
			base.Dispose(false);
		}
	}

	/// <summary>
	/// Shranjena oblika za tukaj definiran razred
	/// </summary>
	public static CWndAddCompany Instance
	{
		get
		{
			try
			{
				// The constructor already assigns m_pInstance, so the first window built in any
				// way becomes the shared one. Every later call returns that same object.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddCompany();
				}
			}
			catch (Exception exc)
			{
				//	Izpis in shrani zaplate v podatkovno bazo
				string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sReport);
				CDebug.Write(sReport);
				CDebug.SendMail("Debug report", sReport);
				CDebug.Show(sReport, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <summary>
	/// Rebuilds the country list from the server. It sends GetCountries, adds one item per Country
	/// child with the code as value and sTitle as text, sorts the list and puts a null-valued
	/// placeholder first and selected. It runs at the start of each Load and again after a country
	/// is added.
	/// </summary>
	public void InitializeCountries()
	{
		try
		{
			//	Odstrani elemente
			m_pCountry.Items.Clear();

			CCommunicationDocument pDocumentToSend = new CCommunicationDocument();
			pDocumentToSend["Packet"].AppendChild(pDocumentToSend.CreateElement("GetCountries"));
			// If the server returns no document, the Packet lookup below throws and the catch
			// handler reports it, leaving the list emptied.
			CCommunicationDocument pDocumentReceived = CManager.Send(CManager.m_pSession, pDocumentToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Only element children are walked, and any child not named Country is skipped.
			for (XmlElement pElementCountry = pDocumentReceived["Packet"].FirstChild as XmlElement; pElementCountry != (XmlElement)null; pElementCountry = pElementCountry.NextSibling as XmlElement)
			{
				//	Preveri vrsto
				if (pElementCountry.Name != "Country")
					continue;
				string sCountry = CXml.XmlToObj(typeof(string), pElementCountry.Attributes["sCountry"].Value) as string;
				string sTitle = CXml.XmlToObj(typeof(string), pElementCountry.Attributes["sTitle"].Value) as string;
				m_pCountry.Items.Add(new CComboBoxItem(sCountry, sTitle));
			}
			// Sorting is switched on and off again, so the loaded countries are ordered once and
			// the placeholder inserted next stays at the top.
			m_pCountry.Sorted = true;
			m_pCountry.Sorted = false;
			m_pCountry.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("WndAddCompany" + "_" + "4D24DDFA", "Izberite državo")));
			// Selecting the placeholder gives m_pValue null, so Submit rejects the form until a
			// country is chosen.
			m_pCountry.SelectedIndex = 0;
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the BIC box from the account through CManager.BankAccountToBicCode. An empty account
	/// does nothing. If the lookup gives no code, the old BIC is kept unless the account starts
	/// with SI56. For such an account the empty result is written and clears the old BIC. For
	/// example, when an SI56 account whose bank the lookup does not know replaces a known one, the
	/// BIC of the previous bank is removed.
	/// </summary>
	public void RefreshBankBic()
	{
		try
		{
			//	Preveri ce je mozno avtomatsko nastaviti swift bic kodo
			string sBankAccount = m_pBankAccount.m_pValue as string;
			if (sBankAccount == null || sBankAccount.Equals(""))
				return;

			//	Pridobi swift bic kodo na trr
			string sBankBic = CManager.BankAccountToBicCode(sBankAccount);
			if (sBankBic == null || sBankBic.Equals(""))
			{
				//	SEPA
				if (!sBankAccount.StartsWith("SI56"))
					return;
			}

			//	Preveri ali je kaj spremenjeno
			string sBankBic_ = m_pBankBic.m_pValue as string;
			// The string comparison is by content, so a code that is already shown is not written
			// again.
			if (sBankBic == sBankBic_)
				return;

			//	Nastavi novo swift bic kodo
			m_pBankBic.m_pValue = sBankBic;
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Osveži kraj glede na post in državo
	/// </summary>
	public void RefreshCity()
	{
		// The city is looked up only when both a country code and a post number are present. An
		// empty value from either control ends the method without touching the city.
		try
		{
			//	Proveri ce je mozno avtomatsko nastaviti mesto
			string sCountry = m_pCountry.m_pValue as string;
			if (sCountry == null || sCountry.Equals(""))
				return;
			string sPost = m_pPost.m_pValue as string;
			if (sPost == null || sPost.Equals(""))
				return;

			//	Pridobi kraj
			string sCity = CManager.PostNumberToCity(sCountry, sPost);
			// A null result leaves the city as it is.
			if (sCity == null)
				return;

			//	Vrnjene podatkci so nezadovoljivi
			if (sCity == "" && sCountry != "SI")
                return;
			//	Preveri ali je kaj spremenjeno
			string sCity_ = m_pCity.m_pValue as string;
			// The lookup result is written only when it differs from the current city.
			if (sCity == sCity_)
				return;


            //	Nastavi novo vrednost v okne
            m_pCity.m_pValue = sCity;
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Na spremembo podpornega uporabnika inicializiraj zaslon
	/// </summary>
	public void InitializeScreen()
	{
		// Sets which controls can be edited and which logo button is shown. It is called at the
		// end of OnLoad, after a logo is chosen and after a logo is removed. Only a session
		// flagged as service user may edit the identity fields and the Header texts. The bank
		// fields, the other texts, the rounding and the logo stay editable for everyone.
		try
		{
			//	Podporni uporabnik omogoca urejanje nekaterih podatkov!
			bool bServiceUser = false;

			//	Preveri ali je podporni uporabnik
			if (CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser == true)
				bServiceUser = true;	//	-> urejanje definiranih modulov

			//	Omogocanje urejanja tekstovnih polj
			m_pTitle.Enabled = bServiceUser;
			m_pStatus.Enabled = bServiceUser;
			m_pCountry.Enabled = bServiceUser;
			m_pCity.Enabled = bServiceUser;
			m_pPost.Enabled = bServiceUser;
			m_pRegisterNumber.Enabled = bServiceUser;
			m_pAddress.Enabled = bServiceUser;
            // The add-country icon is hidden through its layout cell rather than disabled.
            m_pLayout["pAddCountry"].m_bVisible = bServiceUser;
            
			m_pId.Enabled = bServiceUser;
			// Of all the document texts, only the Header pair is locked for users who are not
			// service users.
			m_pQuotes["Header"]["Raw"].Enabled = bServiceUser;
			m_pQuotes["Header"]["Normal"].Enabled = bServiceUser;
			
			// A stored key or freshly chosen data counts as having a logo. The form then shows
			// only the remove button, and otherwise only the set button, so exactly one of the two
			// is visible.
			if (m_sLogoKey == null && m_aLogoData == null)
			{
				m_pLayout["pSetLogoContainer"].m_bVisible = true;
				m_pLayout["pRemoveLogoContainer"].m_bVisible = false;
			}
			else
			{
				m_pLayout["pSetLogoContainer"].m_bVisible = false;
				m_pLayout["pRemoveLogoContainer"].m_bVisible = true;
			}
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Na spremembo podpornega uporabnika inicializiraj module
	/// </summary>
	public void InitializeModules()
	{
		// Enables every module check box only for a service user, then forces the always-on
		// modules checked and disabled for everyone. The forcing pass must come after the enable
		// loop, or the loop would re-enable those boxes. It is called after OnLoad has restored
		// the stored selection, so TS_Rps is checked even for a company stored without it, and
		// Submit therefore always sends it.
		try
		{
			//	Podporni uporabnik omogoca urejanje posameznih modulov
			bool bServiceUser = false;

			//	Preveri ali je podporni uporabnik
			if (CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser == true)
				bServiceUser = true;	//	-> urejanje definiranih modulov

			//	Za vsak modul nastavi checkbox
			foreach (DictionaryEntry pDictionaryEntry in m_pModules)
			{
				(pDictionaryEntry.Value as CCheckBox).Enabled = bServiceUser;
			}

			//	Modul ki mora biti vedno aktiven
			ArrayList aEternalModules = new ArrayList();
			aEternalModules.Add("TS_Rps");
			for (int i = 0; i < aEternalModules.Count; i++)
			{
				//	Pridobi podatke
				string sKey = aEternalModules[i] as string;
				// A key without a check box gives null from the Hashtable and is skipped.
				CCheckBox pCheckBox = m_pModules[sKey] as CCheckBox;
				if (pCheckBox == null)
					continue;
				
				//	Nastavi tako da ni mozno spreminjati
				pCheckBox.Checked = true;
				pCheckBox.Enabled = false;
			}
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Izvedi po prikazu okna
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public void OnShown(object pSender, EventArgs pArgs)
	{
		try
		{
			// The title gets focus first, even when it is disabled for this user.
			m_pTitle.Focus();

			//	Preveri ali je uporabnik servisni
			if (!(CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser == true))
			{
				// The warning appears each time the form is shown to a user who is not a service
				// user, before any editing.
				CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "5497FB5D", "Pozor ! Dodajanje oz. spreminjanje nekaterih podatkov podjetja lahko opravite samo s servisnim uporabnikom."), CDebug.Error);
			}
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Če se je spremenila višina panela se tudi višina okna spremeni
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public void OnTotalHeightChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			// Only height changes of the pContainer panel matter, and the check is by reference
			// against the panel object.
			if (pSender == (m_pLayout["pContainer"].m_pPanel))
			{
				// These are the same two steps as in the constructor: copy the content height into
				// the pMainContainer row, then reposition the scrolling owner.
				int iMainContainerTotalHeight = (m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
                m_pLayout["pMainContainer"].m_iHeight = iMainContainerTotalHeight;
                (m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel(); // nastavi visino in pomikanje navpično kje 'overflow-y: auto;'
			}
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Napolni okno: m_iCompany null pomeni novo podjetje, sicer se podatki preberejo s strežnika
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public void OnLoad(object pSender, EventArgs pArgs)
	{
		// Order matters here. Countries are reloaded first so a stored country can be matched
		// against the list. Every field is then cleared so nothing from a previous company
		// remains, and the company is fetched and copied in. InitializeScreen runs after the logo
		// fields are known and InitializeModules after the module boxes are restored.
		try
		{
			//	The one shared window is reused, so every field is reset first
			InitializeCountries();
			m_pTitle.m_pValue = null;
			m_pStatus.m_pValue = null;
			m_pId.m_pValue = null;
			m_pRegisterNumber.m_pValue = null;
			m_pAddress.m_pValue = null;
			m_pPost.m_pValue = null;
			m_pCity.m_pValue = null;
			m_pBankAccount.m_pValue = null;
			m_pBankBic.m_pValue = null;
			// New companies start with rounding to 2 decimal places.
			m_pRoundTotalNett.m_pValue = 2;
			m_aLogoData = null;
			m_sLogoTitle = null;
			m_sLogoExtension = null;
			m_sLogoKey = null;
			m_bLogoChanged = false;
			m_pLogo.Image = null;
			// All module boxes are cleared before the stored selection is applied.
			foreach (DictionaryEntry pDictionaryEntry in m_pModules)
				(pDictionaryEntry.Value as CCheckBox).Checked = false;

			// pCompany stays null for a new company, which selects the defaults for every field
			// and text below.
			XmlElement pCompany = null;
			if (m_iCompany != null)
			{
				CCommunicationDocument pDocumentToSend = new CCommunicationDocument();
				pDocumentToSend["Packet"].AppendChild(pDocumentToSend.CreateElement("GetCompanies"));
				// The GetCompanies request is narrowed to the one company through its iCompany
				// attribute.
				pDocumentToSend["Packet"]["GetCompanies"].SetAttribute("iCompany", CXml.ObjToXml(m_iCompany));
				CCommunicationDocument pDocumentReceived = CManager.Send(CManager.m_pSession, pDocumentToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				if (pDocumentReceived != null)
					pCompany = pDocumentReceived["Packet"]["Company"];
				//	Podjetje ne obstaja vec
				if (pCompany == null)
				{
					// When the server has no such company, the dialog ends with Cancel before any
					// field is filled.
					CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "COMPANYNOTFOUND", "Podjetje ne obstaja."), CDebug.Error);
					DialogResult = DialogResult.Cancel;
					return;
				}
			}

			if (pCompany != null)
			{
				m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sTitle")) as string;
				// The status is read as an int so that it matches the int values of the status
				// items.
				m_pStatus.m_pValue = CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iStatus"));
				// A stored country that the registry does not list (any more) is still offered, so
				// saving the company keeps it.
				string sCountry = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sCountry")) as string;
				if (sCountry != null && !sCountry.Equals(""))
				{
					m_pCountry.m_pValue = sCountry;
					// Reading the value back shows whether the list had an item with that code. If
					// it did not, an item is added with the registry title, or with the code
					// itself when the registry has no title, and the code is selected again. For
					// example, a stored "XX" missing from the list becomes an item ("XX", "XX")
					// and stays selected.
					if (m_pCountry.m_pValue as string != sCountry)
					{
						string sCountryTitle = CManager.GetCountryTitle(sCountry, CManager.RegistryLanguage, true);
						m_pCountry.Items.Add(new CComboBoxItem(sCountry, sCountryTitle == null || sCountryTitle.Equals("") ? sCountry : sCountryTitle));
						m_pCountry.m_pValue = sCountry;
					}
				}
				m_pId.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sId")) as string;
				m_pRegisterNumber.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sRegisterNumber")) as string;
				m_pAddress.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sAddress")) as string;
				m_pPost.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sPost")) as string;
				m_pCity.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sCity")) as string;
				m_pBankAccount.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sBankAccount")) as string;
				// The stored BIC is set after the account, so the lookup the account triggers does not
				// replace it.
				m_pBankBic.m_pValue = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sBankBic")) as string;
				// A value that XmlToObj turns into null falls back to 2, the same default as a new
				// company.
				object iRoundTotalNett = CXml.XmlToObj(typeof(int), pCompany.GetAttribute("iRoundTotalNett"));
				m_pRoundTotalNett.m_pValue = iRoundTotalNett == null ? 2 : iRoundTotalNett;

				//	Logotip
				m_sLogoKey = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sLogo")) as string;
				// An empty stored key counts as no logo. InitializeScreen then shows the set
				// button and Submit sends null.
				if (m_sLogoKey != null && m_sLogoKey.Equals(""))
					m_sLogoKey = null;
				m_sLogoTitle = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sLogoTitle")) as string;
				// The title and extension are kept even without a key, but Submit sends them only
				// together with a key.
				m_sLogoExtension = CXml.XmlToObj(typeof(string), pCompany.GetAttribute("sLogoExtension")) as string;
				if (m_sLogoKey != null)
				{
					// The picture is fetched by the stored key, and m_aLogoData stays null, so an
					// unchanged logo is never uploaded again.
					m_pLogo.Image = CManager.GetImageFromData(m_sLogoKey);
					m_pLogo.SizeMode = PictureBoxSizeMode.Zoom;
				}

				//	Moduli: the selection stored with the company. Whether a module works is decided by
				//	the licence alone (CCommon.HasModule), never by this list.
				XmlElement pModules = pCompany["Modules"];
				if (pModules != null)
					for (XmlElement pModule = pModules.FirstChild as XmlElement; pModule != null; pModule = pModule.NextSibling as XmlElement)
					{
						// Module names that have no check box on this form are ignored.
						CCheckBox pCheckBox = m_pModules[pModule.GetAttribute("sModule")] as CCheckBox;
						if (pCheckBox != null)
							pCheckBox.Checked = true;
					}
			}
			// The label in front of the tax number shows the selected country code, or nothing
			// when no country is selected.
			m_pLayout["sIdPrefix"].Label.Text = m_pCountry.m_pValue as string;

			//	Citati: a new company, and a stored one that has never had texts, start from the defaults
			XmlElement pQuotes = pCompany == null ? null : pCompany["Quotes"];
			for (int i = 0; i < m_aQuotes.Count; i++)
			{
				string sKey = m_aQuotes[i][0];
				// Without a Quotes element, which is the case for every new company, each pair of
				// boxes gets the defaults from m_aQuotes.
				if (pQuotes == null)
				{
					m_pQuotes[sKey]["Normal"].m_pValue = m_aQuotes[i][2];
					m_pQuotes[sKey]["Raw"].m_pValue = m_aQuotes[i][3];
					continue;
				}
				// Once a Quotes element exists, a key missing from it leaves both boxes empty
				// instead of taking the defaults. For example, stored Quotes without a Reminder
				// child give empty Reminder boxes.
				XmlElement pQuote = pQuotes[sKey];
				m_pQuotes[sKey]["Normal"].m_pValue = pQuote == null ? null : CXml.XmlToObj(typeof(string), pQuote.GetAttribute("sNormal")) as string;
				m_pQuotes[sKey]["Raw"].m_pValue = pQuote == null ? null : CXml.XmlToObj(typeof(string), pQuote.GetAttribute("sRaw")) as string;
			}

			// Both calls read state set above: the logo fields and the restored module boxes.
			InitializeScreen();
			InitializeModules();
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Tipke okna: F12 shrani, Escape prekliče
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		try
		{
			//	The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit
			switch (pArgs.KeyCode)
			{
				case Keys.F12:
					// The form stays open unless Submit succeeds, because only a successful Submit
					// sets DialogResult to OK.
					Submit();
					// Handled stops the key from being processed further once it has been acted
					// on.
					pArgs.Handled = true;
					break;

				case Keys.Escape:
					// Setting DialogResult ends the modal dialog with Cancel and discards all
					// edits, including a chosen but unsaved logo.
					DialogResult = DialogResult.Cancel;
					pArgs.Handled = true;
					break;
			}
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Sprememba vrednosti polja
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			//	TRR -> SWIFT-BIC
			if (pSender == m_pBankAccount)
				RefreshBankBic();

			//	Pošta ali država -> kraj
			if (pSender == m_pPost || pSender == m_pCountry)
				RefreshCity();

			//	Država je predpona davčne številke (ID za DDV)
			if (pSender == m_pCountry)
				m_pLayout["sIdPrefix"].Label.Text = m_pCountry.m_pValue as string;
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Gumbi okna: dodaj državo, logotip; bližnjice gredo naprej v CWindow.OnSubmit
	/// </summary>
	/// <param name="pSender">Pošiljatelj dogodka</param>
	/// <param name="pArgs">Argumenti dogodka</param>
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			//	Dodaj državo: the registry's own dialog in add mode, then the new country is chosen
			if (pSender == m_pAddCountry)
			{
				// After OK the shared country dialog holds the code that was added.
				CWndAddCountry.Instance.m_sCountry = null;
				if (CWndAddCountry.Instance.ShowDialog(this) == DialogResult.OK)
				{
					// Reloading resets the selection to the placeholder, so the new code must be
					// selected after the reload.
					InitializeCountries();
					m_pCountry.m_pValue = CWndAddCountry.Instance.m_sCountry;
				}
				// On Cancel nothing changes on this form.
				return;
			}

			//	Nastavi logotip (also a click on the empty logo box)
			if (pSender == m_pSetLogo || pSender == m_pLogo)
			{
				SetLogo();
				return;
			}

			//	Odstrani logotip
			if (pSender == m_pRemoveLogo)
			{
				// Removal sets m_bLogoChanged but leaves no data. Submit then skips the upload and
				// sends null for sLogo, which clears the company logo. Like every change here, it
				// takes effect only when the form is confirmed.
				m_aLogoData = null;
				m_sLogoTitle = null;
				m_sLogoExtension = null;
				m_sLogoKey = null;
				m_bLogoChanged = true;
				m_pLogo.Image = null;
				// This swaps the visible logo button back to the set button.
				InitializeScreen();
				return;
			}

			// Every other sender, including the shortcut buttons, goes to CWindow.OnSubmit.
			base.OnSubmit(pSender, pArgs);
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Izbira slike logotipa; shrani se šele ob potrditvi okna
	/// </summary>
	public void SetLogo()
	{
		try
		{
			// Only the extensions listed in the filter are offered, but the file content is
			// checked below anyway.
			OpenFileDialog pDialog = new OpenFileDialog();
			pDialog.Filter = CTranslator.Translate("WndAddCompany" + "_" + "LOGOFILTER", "Slike") + " (*.png;*.jpg;*.jpeg;*.gif;*.bmp)|*.png;*.jpg;*.jpeg;*.gif;*.bmp";
			// Cancelling the file dialog leaves the current logo untouched.
			if (pDialog.ShowDialog(this) != DialogResult.OK)
				return;

			// The whole file is read into memory. These bytes are both displayed and, at Submit,
			// uploaded.
			byte[] aData = System.IO.File.ReadAllBytes(pDialog.FileName);
			Image pImage;
			try
			{
				// The MemoryStream is not closed because an image created from a stream needs that
				// stream for as long as the image is used. The stream wraps the same bytes that
				// m_aLogoData keeps.
				pImage = Image.FromStream(new System.IO.MemoryStream(aData));
			}
			catch (Exception)
			{
				// A file that does not decode as an image shows a message and keeps the previous
				// logo.
				CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "LOGOINVALID", "Izbrana datoteka ni slika."), CDebug.Error);
				return;
			}

			m_aLogoData = aData;
			m_sLogoTitle = System.IO.Path.GetFileNameWithoutExtension(pDialog.FileName);
			// The extension is stored without its dot and in lower case. For example, "Logo.JPEG"
			// gives the title "Logo" and the extension "jpeg", and the extension later ends the
			// storage key.
			m_sLogoExtension = System.IO.Path.GetExtension(pDialog.FileName).TrimStart('.').ToLowerInvariant();
			// Nothing reaches the server yet, since only the flag and the fields record the new
			// logo.
			m_bLogoChanged = true;
			m_pLogo.Image = pImage;
			m_pLogo.SizeMode = PictureBoxSizeMode.Zoom;
			// This swaps the visible logo button to the remove button.
			InitializeScreen();
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}

	/// <summary>
	/// Shrani podjetje: AddCompany za novo, UpdateCompany za obstoječe. Novi logotip se prej shrani
	/// kot podatek (SetData) s ključem iz njegove vsebine. Ob uspehu m_iCompany hrani shranjeno
	/// podjetje in okno se zapre z OK; ob napaki ostane odprto.
	/// </summary>
	public void Submit()
	{
		// Validation runs in field order (title, status, country), and the first failure shows a
		// message, focuses that field and leaves the form open. The title is trimmed before the
		// check and before sending, so "  ABC  " is saved as "ABC" and a title of only spaces is
		// rejected.
		try
		{
			string sTitle = m_pTitle.m_pValue as string;
			if (sTitle != null)
				sTitle = sTitle.Trim();
			if (sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "TITLEEMPTY", "Naziv podjetja ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}
			// The status placeholder carries a null value, so this check catches a status that was
			// never chosen.
			if (m_pStatus.m_pValue == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "STATUSEMPTY", "Status podjetja ni izbran."), CDebug.Error);
				m_pStatus.Focus();
				return;
			}
			string sCountry = m_pCountry.m_pValue as string;
			// The country placeholder also has a null value, and an empty code is rejected the
			// same way.
			if (sCountry == null || sCountry.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddCompany" + "_" + "COUNTRYEMPTY", "Država ni izbrana."), CDebug.Error);
				m_pCountry.Focus();
				return;
			}

			//	Logotip: stored once under a key made from its content, so the key names the picture
			if (m_bLogoChanged && m_aLogoData != null)
			{
				byte[] aHash;
				using (SHA1 pSha1 = SHA1.Create())
					aHash = pSha1.ComputeHash(m_aLogoData);
				// SHA1 yields 20 bytes, and Base64 encodes them as 28 characters ending in one
				// "=". Trimming leaves 27 characters, and "+" and "/" are replaced by "-" and "_".
				// For example, a PNG gets a key of the form "Logo." plus 27 characters plus
				// ".png". Identical image bytes always give the same key.
				string sLogoKey = "Logo." + Convert.ToBase64String(aHash).TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + m_sLogoExtension;

				CCommunicationDocument pDataToSend = new CCommunicationDocument();
				pDataToSend["Packet"].AppendChild(pDataToSend.CreateElement("SetData"));
				pDataToSend["Packet"]["SetData"].SetAttribute("sKey", CXml.ObjToXml(sLogoKey));
				pDataToSend["Packet"]["SetData"].SetAttribute("aValue", CXml.ObjToXml(m_aLogoData));
				CCommunicationDocument pDataReceived = CManager.Send(CManager.m_pSession, pDataToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// If the upload fails, the company is not sent. m_bLogoChanged stays true, so the
				// next Submit tries the upload again.
				if (pDataReceived == null)
					return;
				m_sLogoKey = sLogoKey;
				m_aLogoData = null;
				// After a successful upload only the key is kept. If sending the company fails
				// next, another Submit does not upload the picture again.
				m_bLogoChanged = false;
			}

			// A null m_iCompany means a new company. Only an update carries iCompany, so the
			// server can tell which record to change.
			string sCommand = (m_iCompany == null) ? "AddCompany" : "UpdateCompany";
			CCommunicationDocument pDocumentToSend = new CCommunicationDocument();
			XmlElement pCompany = pDocumentToSend.CreateElement(sCommand);
			pDocumentToSend["Packet"].AppendChild(pCompany);
			if (m_iCompany != null)
				pCompany.SetAttribute("iCompany", CXml.ObjToXml(m_iCompany));
			pCompany.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			pCompany.SetAttribute("iStatus", CXml.ObjToXml(m_pStatus.m_pValue));
			pCompany.SetAttribute("sCountry", CXml.ObjToXml(sCountry));
			pCompany.SetAttribute("sId", CXml.ObjToXml(m_pId.m_pValue));
			pCompany.SetAttribute("sRegisterNumber", CXml.ObjToXml(m_pRegisterNumber.m_pValue));
			pCompany.SetAttribute("sAddress", CXml.ObjToXml(m_pAddress.m_pValue));
			pCompany.SetAttribute("sPost", CXml.ObjToXml(m_pPost.m_pValue));
			pCompany.SetAttribute("sCity", CXml.ObjToXml(m_pCity.m_pValue));
			pCompany.SetAttribute("sBankAccount", CXml.ObjToXml(m_pBankAccount.m_pValue));
			pCompany.SetAttribute("sBankBic", CXml.ObjToXml(m_pBankBic.m_pValue));
			pCompany.SetAttribute("iRoundTotalNett", CXml.ObjToXml(m_pRoundTotalNett.m_pValue));
			pCompany.SetAttribute("sLogo", CXml.ObjToXml(m_sLogoKey));
			// The title and extension are sent only together with a key, so removing the logo
			// clears all three values.
			pCompany.SetAttribute("sLogoTitle", CXml.ObjToXml(m_sLogoKey == null ? null : m_sLogoTitle));
			pCompany.SetAttribute("sLogoExtension", CXml.ObjToXml(m_sLogoKey == null ? null : m_sLogoExtension));

			//	Citati, one element per text as CDocument.Quotes reads them
			XmlElement pQuotes = pDocumentToSend.CreateElement("Quotes");
			// Each text becomes a child element named after its key. All keys are plain letter
			// names and therefore valid XML element names.
			pCompany.AppendChild(pQuotes);
			for (int i = 0; i < m_aQuotes.Count; i++)
			{
				string sKey = m_aQuotes[i][0];
				XmlElement pQuote = pDocumentToSend.CreateElement(sKey);
				// Empty boxes are sent as well, so a text cleared by the user replaces the stored
				// one.
				pQuote.SetAttribute("sNormal", CXml.ObjToXml(m_pQuotes[sKey]["Normal"].m_pValue));
				pQuote.SetAttribute("sRaw", CXml.ObjToXml(m_pQuotes[sKey]["Raw"].m_pValue));
				pQuotes.AppendChild(pQuote);
			}

			//	Moduli, in the order of m_aModules
			XmlElement pModules = pDocumentToSend.CreateElement("Modules");
			pCompany.AppendChild(pModules);
			// Only checked modules are written, one Module element each, in list order. Because
			// InitializeModules keeps TS_Rps checked, it is always among them, and checked boxes
			// in the hidden row are included too.
			for (int i = 0; i < m_aModules.Count; i++)
			{
				string sKey = (m_aModules[i] as string[])[0];
				if (!(m_pModules[sKey] as CCheckBox).Checked)
					continue;
				XmlElement pModule = pDocumentToSend.CreateElement("Module");
				pModule.SetAttribute("sModule", sKey);
				pModules.AppendChild(pModule);
			}

			// The whole company, with its texts and modules, goes to the server in one packet.
			CCommunicationDocument pDocumentReceived = CManager.Send(CManager.m_pSession, pDocumentToSend, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			//	Send has already reported the failure; the entered values stay for another try
			if (pDocumentReceived == null)
				return;

			XmlElement pStored = pDocumentReceived["Packet"]["Company"];
			if (pStored != null && m_iCompany == null)
				m_iCompany = CXml.XmlToObj(typeof(int), pStored.GetAttribute("iCompany")) as ValueType;
			// OK closes the modal dialog only after the server has accepted the company.
			DialogResult = DialogResult.OK;
		}
		catch (Exception exc)
		{
			//	Izpis in shrani zaplate v podatkovno bazo
			string sReport = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
			CDebug.Show(sReport, CDebug.Error);
		}
	}
}
