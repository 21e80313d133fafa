/*
 * Adds or edits one entry of the payment registry in a modal window that is shared through
 * m_pInstance. The constructor builds a table of labelled input rows and a shortcut bar. OnLoad
 * fills the lists, resets every field, and sends one request for companies, cashiers, offices and,
 * when m_iPayment is set, the payment itself. InitializeScreen then shows or hides the rows that
 * depend on modules, and OnValueChanged the rows that depend on the payment type. Submit validates
 * the input, sends AddPayment or UpdatePayment, stores the returned key in m_iPayment and closes
 * with OK; Escape closes with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

// Class ki predstavlja okno za vnos/urejanje plačila v šifrantu plačil.
partial class CWndAddPayment : CWindow
{
    // Reference na objekte.
    public static CWndAddPayment m_pInstance;

    // Identifikator plačila.
    public ValueType m_iPayment;

    // Identifikator regije.
    public ValueType m_iRegion;
    
	// Reference na objekte.
    public CPanel m_pLayout;
    /// <summary>
    /// The cipher and title boxes set m_bCapsLock. Submit trims the title but sends the cipher as
    /// entered.
    /// </summary>
    public CTextBox m_pCipher;
    public CTextBox m_pTitle;
    /// <summary>
    /// Typed as decimal. Submit refuses text that produced no value instead of sending it.
    /// </summary>
    public CTextBox m_pValue;
    /// <summary>
    /// Holds the payment type key. Its value decides which type-dependent rows are visible and
    /// which of their values Submit keeps.
    /// </summary>
    public CComboBox m_pType;
    /// <summary>
    /// Card kind, shown only for type key 7. Its first item has a null key and is the default.
    /// </summary>
    public CComboBox m_pEftCompany;
    /// <summary>
    /// Number of copies, with items keyed 1 to 5.
    /// </summary>
    public CComboBox m_pNumCopies;
    public CCheckBox m_pDefault;
    public CCheckBox m_pShowCurrency;
    public CCheckBox m_pCashDrawer;
    /// <summary>
    /// Position, with items keyed 1 to 30.
    /// </summary>
    public CComboBox m_pSort;
    /// <summary>
    /// Its m_iPaymentTerm value is loaded in OnLoad and sent only for type key 7's neighbour in the
    /// list, type key 6.
    /// </summary>
    public CPaymentTerm m_pPaymentTerm;
    /// <summary>
    /// Sits in a row the layout hides and that has no id, so nothing here can toggle it; its value
    /// is still loaded and sent.
    /// </summary>
    public CTextBox m_pAccount;
    public CCheckBox m_pCashierVisible;
    /// <summary>
    /// Holds the two buttons returned by AddShortcutButton: cancel first, submit second.
    /// </summary>
    public ArrayList m_aShortcuts;
    /// <summary>
    /// Filled in OnLoad with a blank null entry followed by 1 to 20. Its row is visible only when
    /// InitializeScreen finds the matching module.
    /// </summary>
    public CComboBox m_pQuorionId;
    /// <summary>
    /// m_pRCompanies, m_pRCashiers and m_pROffices all point to the one reply document from OnLoad.
    /// InitializeScreen passes the first two to the module checks.
    /// </summary>
    public CCommunicationDocument m_pRCompanies;
    public CCommunicationDocument m_pRCashiers;
    public CCommunicationDocument m_pROffices;
    /// <summary>
    /// Sent as true only when its row is visible and the box is checked.
    /// </summary>
    public CCheckBox m_pRequestCostCenterInput;

    // Konstruktor razreda.
    public CWndAddPayment()
    {
        bool bDispose = false;
        try
        {
            // Če instanca obstaja vrni preko nje.
            if (CWndAddPayment.m_pInstance != null)
            {
                // A second construction returns here with no controls built and leaves the
                // existing window as the shared one, so callers should use Instance.
                bDispose = true;
                return;
            }

            // Nastavi lastnosti instance.
            CWndAddPayment.m_pInstance = this;

            // Nastavi privzeto vrednost parametrov.
            this.m_iPayment = null;

            this.Size = new Size(600, 400);
            this.Text = CTranslator.Translate("WndAddPayment_" + "4BBF1E18", "Urejanje plačila");

            // Dodaj osluševalce dogodkov.
            this.Closed += new EventHandler(this.OnWindowClose);
            // Load fills and resets the form, Shown then moves the focus to the title, and KeyDown
            // handles the F12 and Escape shortcuts.
            this.Load += new EventHandler(this.OnLoad);
            this.Shown += new EventHandler(this.OnShown);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);

            this.m_pLayout = new CPanel();
            // The outer table has a body row holding a two-column label and input table, then a
            // 30px status row whose pShortcuts cell receives the button bar. Rows styled display:
            // none start hidden and are switched through m_bVisible by their row id. Each input
            // cell id is the key used below to place its control, so ids and lookups must match.
            // Labels go through CXml.Escape because the translated text is placed inside markup.
            this.m_pLayout.Initialize(
                "<table>" +
                "<tr height=\"*\">" +
                "<td width=\"*\" style=\"padding: 1px\">" + 
                "<table cellpadding=\"0\" cellspacing=\"1px\">" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEAA", "Tip")) + "</td>" +
                "<td width=\"250px\" id=\"iType\"></td>" +
                "</tr>" +
                "<tr height=\"21px\" id=\"pEftCompany\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEAE", "Vrsta bančne kartice")) + "</td>" +
                "<td width=\"250px\" id=\"iEftCompany\"></td>" +
                "</tr>" +
                "<tr height=\"20px\" id=\"pDefaultContainer\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4D1915BF", "Osnovno gotovinsko plačilo")) + "</td>" +
                "<td width=\"50px\" id=\"bDefault\"></td>" +
                "</tr>" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEA3", "Naziv")) + "</td>" +
                "<td width=\"250px\" id=\"sTitle\"></td>" +
                "</tr>" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "53CE649A", "Šifra")) + "</td>" +
                "<td width=\"70px\" id=\"sCipher\"></td>" +
                "</tr>" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEA7", "Vrednost")) + "</td>" +
                "<td width=\"70px\" id=\"iValue\"></td>" +
                "</tr>" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEBA", "Zaporedje v blagajni")) + "</td>" +
                "<td width=\"40px\" id=\"iSort\"></td>" +
                "</tr>" +
                "<tr height=\"20px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEB4", "Prikaži preračun")) + "</td>" +
                "<td width=\"250px\" id=\"bShowCurrency\"></td>" +
                "</tr>" +
                "<tr height=\"21px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEB1", "Št. kopij računa")) + "</td>" +
                "<td width=\"40px\" id=\"iNumCopies\"></td>" +
                "</tr>" +
                "<tr height=\"20px\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEB7", "Odpri predal")) + "</td>" +
                "<td width=\"250px\" id=\"bCashDrawer\"></td>" +
                "</tr>" +
                "<tr height=\"21px\" id=\"pPaymentTermContainer\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4C0EAFAE", "Privzeti rok plačila")) + "</td>" +
                "<td width=\"80px\" id=\"iPaymentTerm\"></td>" +
                "</tr>" +
                "<tr height=\"21px\" id=\"pCashierVisibleContainer\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4C766056", "Prikazuj v blagajni")) + "</td>" +
                "<td width=\"250px\" id=\"bCashierVisible\"></td>" +
                "</tr>" +
                "<tr height=\"20px\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "4BD0CEBD", "TODO: Konto knjiženja")) + "</td>" +
                "<td width=\"250px\" id=\"sAccount\"></td>" +
                "</tr>" +
                "<tr height=\"21px\" id=\"iQuorionIdContainer\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "530F1B3D", "Id na Quorion blagajni")) + "</td>" +
                "<td width=\"100px\" id=\"iQuorionId\"></td>" +
                "</tr>" +
                "<tr height=\"27px\" id=\"pRequestCostCenterInputContainer\" style=\"display: none\">" +
                "<td width=\"170px\">" + CXml.Escape(CTranslator.Translate("WndAddPayment_" + "56B1E01F", "Zahtevaj vnos stroškovnega mesta")) + "</td>" +
                "<td width=\"100px\" id=\"bRequestCostCenterInput\"></td>" +
                "</tr>" +
                "</table>" +
                "</td>" +
                "</tr>" +
                "<tr height=\"30px\" id=\"pStatus\">" +
                "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" + // Vodoravna linija, nad opisom gumbov.
                "<table bgcolor=\"#808080\">" + // Tabela gumbov.
                "<tr height=\"*\">" + // Vrstica gumbov.
                "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" + // Vsebnik gumbov.
                "</tr>" +
                "</table>" +
                "</td>" +
                "</tr>" +
                "</table>");

            // Nastavi vsebnike na okno.
            this.Controls.Add(this.m_pLayout);

            // Button bar with a flexible left cell and a fixed 200px right cell.
            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" + // Tabela gumbov.
                "<tr height=\"*\">" + // Vrstica gumbov.
                "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                "</tr>" +
                "</table>");

            // The bar is placed in the pShortcuts cell of the status row.
            this.m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // Right-to-left flow keeps the right-hand button against the window's right edge.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // Dodaj gumb za preklic vnosa plačila.
            this.m_aShortcuts = new ArrayList();
            // Cancel on Escape goes on the left and submit on F12 on the right; OnKeyDown handles
            // the same two keys.
            this.m_aShortcuts.Add(this.AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddPayment_" + "CANCELLOWER", "prekliči")));

            // Dodaj gumb za sprejem vnosa plačila.
            this.m_aShortcuts.Add(this.AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddPayment_" + "SUBMITLOWER", "potrdi")));

            // Šifra plačila.
            this.m_pCipher = new CTextBox(typeof(string));
            this.m_pCipher.m_bCapsLock = true;
            this.m_pLayout["sCipher"].Controls.Add(this.m_pCipher);

            // Naziv plačila.
            this.m_pTitle = new CTextBox(typeof(string));
            this.m_pTitle.m_bCapsLock = true;
            this.m_pLayout["sTitle"].Controls.Add(this.m_pTitle);

            // Vrednost plačila.
            this.m_pValue = new CTextBox(typeof(decimal));
            this.m_pLayout["iValue"].Controls.Add(this.m_pValue);

            // Tip plačila.
            this.m_pType = new CComboBox();
            this.m_pLayout["iType"].Controls.Add(this.m_pType);
            // ValueChanged on the type combo drives the row visibility. OnLoad sets
            // m_bEventsDisabled while it refills this list.
            this.m_pType.ValueChanged += new EventHandler(this.OnValueChanged);

            // Vrsta bančne kartice.
            this.m_pEftCompany = new CComboBox();
            this.m_pLayout["iEftCompany"].Controls.Add(this.m_pEftCompany);
            // The null-keyed first item stands for any card kind and is selected below. Whatever
            // is chosen, Submit sends null for every type other than 7.
            this.m_pEftCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddPayment_" + "4BD0D5B4", "Poljubna vrsta kartice")));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(1, "Diners"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(2, "Karanta"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(3, "Activa"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(4, "Visa"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(5, "MasterCard"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(6, "American Express"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(7, "Maestro"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(8, "BA"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(9, "Centurion"));
            this.m_pEftCompany.Items.Add(new CComboBoxItem(11, "V PAY"));
            this.m_pEftCompany.SelectedIndex = 0;

            // Število kopij računa.
            this.m_pNumCopies = new CComboBox();
            this.m_pLayout["iNumCopies"].Controls.Add(this.m_pNumCopies);
            // Each item is keyed by its own number, so index 0 means one copy, which is also
            // OnLoad's fallback when iNumCopies is missing.
            for (int i = 1; i <= 5; i++)
                this.m_pNumCopies.Items.Add(new CComboBoxItem(i, i.ToString()));
            this.m_pNumCopies.SelectedIndex = 0;

            // Osnovno gotovinsko plačilo.
            this.m_pDefault = new CCheckBox();
            this.m_pLayout["bDefault"].Controls.Add(this.m_pDefault);

            // Prikaz v blagajni.
            this.m_pCashierVisible = new CCheckBox();
            this.m_pLayout["bCashierVisible"].Controls.Add(this.m_pCashierVisible);

            // Prikaži preračun v blagajni.
            this.m_pShowCurrency = new CCheckBox();
            this.m_pLayout["bShowCurrency"].Controls.Add(this.m_pShowCurrency);

            // Odpiranje blagajniškega predala.
            this.m_pCashDrawer = new CCheckBox();
            this.m_pLayout["bCashDrawer"].Controls.Add(this.m_pCashDrawer);

            // Zaporedje v blagajni.
            this.m_pSort = new CComboBox();
            this.m_pLayout["iSort"].Controls.Add(this.m_pSort);
            // Keyed the same way as the copies list. Position 1 is both the default and OnLoad's
            // fallback when iSort is missing.
            for (int i = 1; i <= 30; i++)
                this.m_pSort.Items.Add(new CComboBoxItem(i, i.ToString()));
            this.m_pSort.SelectedIndex = 0;

            // Privzeti rok plačila.
            this.m_pPaymentTerm = new CPaymentTerm();
            this.m_pLayout["iPaymentTerm"].Controls.Add(this.m_pPaymentTerm);

            // Konto knjiženja.
            this.m_pAccount = new CTextBox(typeof(string));
            this.m_pLayout["sAccount"].Controls.Add(this.m_pAccount);

			// Quorion kasica
			this.m_pQuorionId = new CComboBox();
            // Left empty here; OnLoad refills this combo each time it runs.
            this.m_pLayout["iQuorionId"].Controls.Add(this.m_pQuorionId);
            
            // Zahtevaj vnos stroškovnega mesta
			this.m_pRequestCostCenterInput = new CCheckBox();
            // Its row starts hidden and is shown only by InitializeScreen.
            this.m_pLayout["bRequestCostCenterInput"].Controls.Add(this.m_pRequestCostCenterInput);

            bDispose = true;
        }
        catch (Exception e)
        {
            // Each catch in this class puts the exception message, its own trace and the current
            // call stack into one report. The report is logged, written, mailed and shown, and the
            // exception is swallowed so that the handler returns normally.
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);

            bDispose = true;
        }
        finally
        {
            if (!bDispose)
                base.Dispose(true);
        }
    }

    // Destruktor razreda.
    private void Destroy()
    {
        try
        {
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda vrne/ustvari instanco (singleton).
    public static CWndAddPayment Instance
    {
        get
        {
            try
            {
                // Built on first access and reused for every showing. This getter resets nothing,
                // so m_iPayment and m_iRegion keep whatever the last caller or Submit left in
                // them.
                if (CWndAddPayment.m_pInstance == null)
                    CWndAddPayment.m_pInstance = new CWndAddPayment();
            }
            catch (Exception e)
            {
                string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            // Vrni instanco.
            return CWndAddPayment.m_pInstance;
        }
    }
    // Metoda nastavi vidnost vnosnih polj glede na razpoložljive module.
    public void InitializeScreen()
    {
        try
        {
            bool bQuorionIdVisible = false;
            // The module check uses the cashiers reply stored by OnLoad, so InitializeScreen is
            // only meaningful after that request has run.
            if (CCommon.HaveModule("TS_ExportCashiers_Quorion", this.m_pRCashiers))
                bQuorionIdVisible = true;

            // Hiding the row also changes what Submit sends: it reads m_bVisible back and sends
            // null for a hidden till id.
            this.m_pLayout["iQuorionIdContainer"].m_bVisible = bQuorionIdVisible;

            // Vnos stroškovnega mesta prikaži le, če je na voljo modul Navision.
            bool bRequestCostCenterInput = false;
            // The cost-centre row follows the same kind of check, this time against the companies
            // reply.
            if (CCommon.HaveModule("TS_Navision", this.m_pRCompanies))
                bRequestCostCenterInput = true;

            // When this row is hidden, Submit sends false for the flag whatever the checkbox
            // shows.
            this.m_pLayout["pRequestCostCenterInputContainer"].m_bVisible = bRequestCostCenterInput;
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnWindowClose.
    public void OnWindowClose(object oSender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnShown.
    public void OnShown(object oSender, EventArgs e)
    {
        try
        {
            // The focus goes to the title, which is the first field Submit checks.
            this.m_pTitle.Focus();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnLoad.
    // Fills the type list, reads the companies, cashiers and offices for the module checks, and in
    // edit mode (m_iPayment set) the payment itself (GetPayments iPayment).
    public void OnLoad(object oSender, EventArgs e)
    {
        try
        {
            // Events are off while the list is rebuilt, so clearing and adding items does not run
            // OnValueChanged on a half-filled list. Visibility is applied once at the end of
            // OnLoad.
            this.m_pType.m_bEventsDisabled = true;
            this.m_pType.Items.Clear();
            // Items are added in display order but keyed by type number, so list position and key
            // differ: index 0 is key 0, while index 3 is key 1. Selecting index 0 makes key 0 the
            // starting type.
            this.m_pType.Items.Add(new CComboBoxItem(0, CTranslator.Translate("WndAddPayment_" + "4EBBDDFD", "Gotovina")));
            this.m_pType.Items.Add(new CComboBoxItem(2, CTranslator.Translate("WndAddPayment_" + "4EBBDDF9", "Bon")));
            this.m_pType.Items.Add(new CComboBoxItem(7, CTranslator.Translate("WndAddPayment_" + "4EBBDDF6", "Bančna kartica")));
            this.m_pType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddPayment_" + "4EBBDDF2", "Bančni terminal (EFT)")));
            this.m_pType.Items.Add(new CComboBoxItem(5, CTranslator.Translate("WndAddPayment_" + "4EBBDDEE", "Moneta")));
            this.m_pType.Items.Add(new CComboBoxItem(6, CTranslator.Translate("WndAddPayment_" + "4EBBDDEB", "Odloženo plačilo")));
            this.m_pType.Items.Add(new CComboBoxItem(8, "KS Prestige"));
            this.m_pType.Items.Add(new CComboBoxItem(9, "Loyalt.e system"));
            this.m_pType.Items.Add(new CComboBoxItem(11, "Relax Prestige"));
            this.m_pType.Items.Add(new CComboBoxItem(10, CTranslator.Translate("WndAddPayment_" + "4EBBDDE3", "Nedoločen tip plačila")));
            this.m_pType.Items.Add(new CComboBoxItem(12, CTranslator.Translate("WndAddPayment_" + "4EBBDDDF", "Plačilo na recepcijo")));
            this.m_pType.Items.Add(new CComboBoxItem(14, CTranslator.Translate("WndAddPayment_" + "500958C5", "Dobavnica")));
            this.m_pType.SelectedIndex = 0;
            this.m_pType.m_bEventsDisabled = false;

            // Quorion till payment ids.
            this.m_pQuorionId.Items.Clear();
            // The null-keyed blank entry comes first so that a payment can have no till id; it is
            // the default.
            this.m_pQuorionId.Items.Add(new CComboBoxItem(null, ""));
            for (int i = 1; i <= 20; i++)
                this.m_pQuorionId.Items.Add(new CComboBoxItem(i, i.ToString()));
            this.m_pQuorionId.SelectedIndex = 0;

            // Privzete vrednosti.
            this.m_pTitle.m_pValue = null;
            // All fields are reset before the request, so with m_iPayment null the window shows a
            // blank payment rather than values from an earlier showing. m_pCashierVisible starts
            // checked, matching the true fallback used when a payment is read.
            this.m_pCipher.m_pValue = null;
            this.m_pValue.m_pValue = null;
            this.m_pAccount.m_pValue = null;
            this.m_pEftCompany.SelectedIndex = 0;
            this.m_pNumCopies.SelectedIndex = 0;
            this.m_pSort.SelectedIndex = 0;
            this.m_pDefault.Checked = false;
            this.m_pShowCurrency.Checked = false;
            this.m_pCashDrawer.Checked = false;
            this.m_pCashierVisible.Checked = true;
            this.m_pRequestCostCenterInput.Checked = false;
            this.m_pPaymentTerm.m_iPaymentTerm = null;

            // One packet carries every request: GetCompanies, GetCashiers, GetOffices and, for an
            // edit, GetPayments narrowed by iPayment.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            if (this.m_iPayment != null)
            {
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPayments"));
                pRequest["Packet"]["GetPayments"].SetAttribute("iPayment", CXml.ObjToXml(this.m_iPayment));
            }
            // If no reply comes back, all three reply fields become null and the reset defaults
            // stay on screen.
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // The module checks read these replies; each request is answered in the one packet.
            this.m_pRCompanies = pReply;
            this.m_pRCashiers = pReply;
            this.m_pROffices = pReply;

            // Payment data is read only for an edit, and only the first Payment child of Packet is
            // used.
            System.Xml.XmlNode pPayment = (pReply == null || this.m_iPayment == null) ? null : pReply.SelectSingleNode("Packet/Payment");
            if (pPayment != null)
            {
                // Defaults fill in missing attributes: type 0, copies 1, position 1,
                // cashier-visible true, the other flags false and the texts empty.
                this.m_pType.m_pValue = CXml.GetAttribute(pPayment, "iType", 0);
                this.m_pTitle.m_pValue = CXml.GetAttribute(pPayment, "sTitle", "");
                this.m_pCipher.m_pValue = CXml.GetAttribute(pPayment, "sCipher", "");
                // Optional numbers are read as raw text. Missing or empty text becomes null, and
                // anything else is converted by CXml.XmlToObj. For example, an empty iEftCompany
                // gives null, the key of the first card-kind item.
                string sValue = CXml.GetAttribute(pPayment, "iValue");
                this.m_pValue.m_pValue = (sValue == null || sValue.Equals("")) ? null : CXml.XmlToObj(typeof(decimal), sValue);
                string sEftCompany = CXml.GetAttribute(pPayment, "iEftCompany");
                this.m_pEftCompany.m_pValue = (sEftCompany == null || sEftCompany.Equals("")) ? null : CXml.XmlToObj(typeof(int), sEftCompany);
                this.m_pNumCopies.m_pValue = CXml.GetAttribute(pPayment, "iNumCopies", 1);
                this.m_pSort.m_pValue = CXml.GetAttribute(pPayment, "iSort", 1);
                string sQuorionId = CXml.GetAttribute(pPayment, "iQuorionId");
                this.m_pQuorionId.m_pValue = (sQuorionId == null || sQuorionId.Equals("")) ? null : CXml.XmlToObj(typeof(int), sQuorionId);
                this.m_pDefault.Checked = CXml.GetAttribute(pPayment, "bDefault", false);
                this.m_pShowCurrency.Checked = CXml.GetAttribute(pPayment, "bShowCurrency", false);
                this.m_pCashDrawer.Checked = CXml.GetAttribute(pPayment, "bCashDrawer", false);
                this.m_pCashierVisible.Checked = CXml.GetAttribute(pPayment, "bCashierVisible", true);
                this.m_pRequestCostCenterInput.Checked = CXml.GetAttribute(pPayment, "bRequestCostCenterInput", false);
                this.m_pAccount.m_pValue = CXml.GetAttribute(pPayment, "sAccount", "");
                string sPaymentTerm = CXml.GetAttribute(pPayment, "iPaymentTerm");
                // The converted term is cast to ValueType so that it matches the type of
                // m_iPaymentTerm.
                this.m_pPaymentTerm.m_iPaymentTerm = (sPaymentTerm == null || sPaymentTerm.Equals("")) ? null : (ValueType)CXml.XmlToObj(typeof(int), sPaymentTerm);
            }

            // The module rows are set first, then the type rows, both from the values just loaded.
            // Calling OnValueChanged directly covers the case where setting m_pType.m_pValue above
            // raised no event.
            this.InitializeScreen();
            this.OnValueChanged(this.m_pType, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnValueChanged.
    // The rows that belong to one payment type only follow the type: card kind for bank cards,
    // the default-cash flag for cash, the default term for deferred payments.
    public void OnValueChanged(object oSender, EventArgs e)
    {
        try
        {
            if (oSender == this.m_pType)
            {
                // A type value that is not an int, such as null when nothing is selected, becomes
                // -1 and hides all three rows. Example: key 7 shows only the card-kind row, key 0
                // only the default-cash row, and key 6 only the term row.
                int iType = this.m_pType.m_pValue is int ? (int)this.m_pType.m_pValue : -1;
                this.m_pLayout["pEftCompany"].m_bVisible = iType == 7;
                this.m_pLayout["pDefaultContainer"].m_bVisible = iType == 0;
                this.m_pLayout["pPaymentTermContainer"].m_bVisible = iType == 6;
            }
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnKeyDown.
    public void OnKeyDown(object oSender, KeyEventArgs e)
    {
        try
        {
            // The shortcut buttons reach this handler as Escape ("prekliči") and F12 ("potrdi").
            switch (e.KeyCode)
            {
                // F12 runs the same validation as the submit button, and Submit closes the window
                // only on success.
                case Keys.F12:
                    this.Submit();
                    e.Handled = true;
                    break;
                case Keys.Escape:
                    // Setting DialogResult on a modal form closes it, and ShowDialog then returns
                    // Cancel.
                    this.DialogResult = DialogResult.Cancel;
                    e.Handled = true;
                    break;
            }
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda shrani plačilo.
    // AddPayment without m_iPayment, UpdatePayment with it; on success m_iPayment holds the saved
    // key and the dialog closes with OK, on any failure it stays open.
    public void Submit()
    {
        try
        {
            // The title is trimmed before the check, so a title of only spaces counts as empty,
            // and the trimmed text is what gets sent.
            string sTitle = this.m_pTitle.m_pValue as string;
            if (sTitle != null)
                sTitle = sTitle.Trim();
            if (sTitle == null || sTitle.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddPayment_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
                this.m_pTitle.Focus();
                return;
            }
            // Guards the cast further down: a type value that is not an int is refused with a
            // message instead of throwing.
            if (!(this.m_pType.m_pValue is int))
            {
                CDebug.Show(CTranslator.Translate("WndAddPayment_" + "TYPEEMPTY", "Tip plačila ni izbran."), CDebug.Error);
                this.m_pType.Focus();
                return;
            }
            // Text in the box with no resulting value means the entry could not be read as a
            // decimal, for example "abc". An empty box passes, and no value is sent.
            if (this.m_pValue.Text.Trim().Length > 0 && this.m_pValue.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddPayment_" + "VALUEWRONG", "Vrednost ni pravilna."), CDebug.Error);
                this.m_pValue.Focus();
                return;
            }
            int iType = (int)this.m_pType.m_pValue;
            // m_iPayment chooses the command: null adds a payment, while a key updates that
            // payment.
            string sCommand = (this.m_iPayment == null) ? "AddPayment" : "UpdatePayment";

            CCommunicationDocument pRequest = new CCommunicationDocument();
            System.Xml.XmlElement pCommand = pRequest.CreateElement(sCommand);
            pRequest["Packet"].AppendChild(pCommand);
            // iPayment and iRegion become attributes only when set. Every other field is always
            // written, with null values passed through CXml.ObjToXml.
            if (this.m_iPayment != null)
                pCommand.SetAttribute("iPayment", CXml.ObjToXml(this.m_iPayment));
            if (this.m_iRegion != null)
                pCommand.SetAttribute("iRegion", CXml.ObjToXml(this.m_iRegion));
            pCommand.SetAttribute("iType", CXml.ObjToXml(iType));
            pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            pCommand.SetAttribute("sCipher", CXml.ObjToXml(this.m_pCipher.m_pValue));
            pCommand.SetAttribute("iValue", CXml.ObjToXml(this.m_pValue.m_pValue));
            pCommand.SetAttribute("iSort", CXml.ObjToXml(this.m_pSort.m_pValue));
            pCommand.SetAttribute("iNumCopies", CXml.ObjToXml(this.m_pNumCopies.m_pValue));
            pCommand.SetAttribute("bShowCurrency", CXml.ObjToXml(this.m_pShowCurrency.Checked));
            pCommand.SetAttribute("bCashDrawer", CXml.ObjToXml(this.m_pCashDrawer.Checked));
            pCommand.SetAttribute("bCashierVisible", CXml.ObjToXml(this.m_pCashierVisible.Checked));
            // Values of rows hidden for this type are not kept.
            pCommand.SetAttribute("iEftCompany", CXml.ObjToXml(iType == 7 ? this.m_pEftCompany.m_pValue : null));
            // Example: a cash payment (type 0) that still has a card kind chosen from an earlier
            // type switch sends null for iEftCompany, its default-cash checkbox as it stands, and
            // null for iPaymentTerm.
            pCommand.SetAttribute("bDefault", CXml.ObjToXml(iType == 0 && this.m_pDefault.Checked));
            pCommand.SetAttribute("iPaymentTerm", CXml.ObjToXml(iType == 6 ? this.m_pPaymentTerm.m_iPaymentTerm : null));
            pCommand.SetAttribute("sAccount", CXml.ObjToXml(this.m_pAccount.m_pValue));
            // The till id and the cost-centre flag follow the row visibility set by
            // InitializeScreen, so without the module they are sent as null and false.
            pCommand.SetAttribute("iQuorionId", CXml.ObjToXml(this.m_pLayout["iQuorionIdContainer"].m_bVisible ? this.m_pQuorionId.m_pValue : null));
            pCommand.SetAttribute("bRequestCostCenterInput", CXml.ObjToXml(this.m_pLayout["pRequestCostCenterInputContainer"].m_bVisible && this.m_pRequestCostCenterInput.Checked));

            // The reply is converted with an as-cast, so a result of any other type also counts as
            // no reply.
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure; the entered values stay for another try.
            if (pReply == null)
                return;

            // A Payment element whose iPayment differs from the -1 fallback replaces the key.
            // Without one, m_iPayment stays as it was, which is null after an add. The shared
            // window keeps this key, so the next showing opens as an edit unless the caller clears
            // m_iPayment first.
            if (pReply["Packet"]["Payment"] != null)
            {
                int iPayment = CXml.GetAttribute(pReply["Packet"]["Payment"], "iPayment", -1);
                if (iPayment != -1)
                    this.m_iPayment = iPayment;
            }
            // OK is set whenever a reply came back, even one without a Payment element.
            this.DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravanava dogodek dispose okna.
    protected override void Dispose(bool disposing)
    {
        // Destroy runs first, and the base disposal follows in the finally block, so it happens
        // even if Destroy throws.
        if (disposing)
        {
            try
            {
                this.Destroy();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }
}
