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
    public CTextBox m_pCipher;
    public CTextBox m_pTitle;
    public CTextBox m_pValue;
    public CComboBox m_pType;
    public CComboBox m_pEftCompany;
    public CComboBox m_pNumCopies;
    public CCheckBox m_pDefault;
    public CCheckBox m_pShowCurrency;
    public CCheckBox m_pCashDrawer;
    public CComboBox m_pSort;
    public CPaymentTerm m_pPaymentTerm;
    public CTextBox m_pAccount;
    public CCheckBox m_pCashierVisible;
    public ArrayList m_aShortcuts;
    public CComboBox m_pQuorionId;
    public CCommunicationDocument m_pRCompanies;
    public CCommunicationDocument m_pRCashiers;
    public CCommunicationDocument m_pROffices;
    public CCheckBox m_pRequestCostCenterInput;

    // Konstruktor razreda.
    public CWndAddPayment()
    {
        // bDispose is set to true on every exit this constructor reaches, including the early
        // return and the catch. The finally block disposes the base window only if an exit skipped
        // that.
        bool bDispose = false;
        try
        {
            // Če instanca obstaja vrni preko nje.
            if (CWndAddPayment.m_pInstance != null)
            {
                // A second construction returns at once, so only the first object becomes
                // m_pInstance and receives the layout and controls. Any later object stays an
                // empty window.
                bDispose = true;
                return;
            }

            // Nastavi lastnosti instance.
            CWndAddPayment.m_pInstance = this;

            // Nastavi privzeto vrednost parametrov.
            this.m_iPayment = null;

            // The instance is registered before any control is built, so if a later step throws,
            // Instance still returns this partly built window.
            this.Size = new Size(600, 400);
            // Translation keys are the prefix plus an id, so "WndAddPayment_" + "4BBF1E18" gives
            // "WndAddPayment_4BBF1E18". The Slovenian text goes in as the second argument.
            this.Text = CTranslator.Translate("WndAddPayment_" + "4BBF1E18", "Urejanje plačila");

            // Dodaj osluševalce dogodkov.
            this.Closed += new EventHandler(this.OnWindowClose);
            this.Load += new EventHandler(this.OnLoad);
            this.Shown += new EventHandler(this.OnShown);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);

            this.m_pLayout = new CPanel();
            // Each id in this markup is looked up later through m_pLayout[...], so renaming an id
            // here means renaming the matching lookup too. Rows with display: none start hidden;
            // InitializeScreen switches only iQuorionIdContainer and
            // pRequestCostCenterInputContainer through m_bVisible.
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

            CPanel pShortcutsContainer = new CPanel();
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" + // Tabela gumbov.
                "<tr height=\"*\">" + // Vrstica gumbov.
                "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                "</tr>" +
                "</table>");

            // The inner panel splits the status bar into a flexible left cell and a fixed 200px
            // right cell.
            this.m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // RightToLeft flow keeps the confirm button against the right edge of the 200px cell.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcutsContainer["pShortcutsRight"].Controls.Add(pShortcutsRight);

            // Dodaj gumb za preklic vnosa plačila.
            this.m_aShortcuts = new ArrayList();
            // m_aShortcuts keeps the buttons in the order added: index 0 is cancel on Escape,
            // index 1 is confirm on F12.
            this.m_aShortcuts.Add(this.AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddPayment_" + "CANCELLOWER", "prekliči")));

            // Dodaj gumb za sprejem vnosa plačila.
            this.m_aShortcuts.Add(this.AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddPayment_" + "SUBMITLOWER", "potrdi")));

            // Šifra plačila.
            this.m_pCipher = new CTextBox(typeof(string));
            // Code and title both set m_bCapsLock; the value and account boxes leave it unset.
            this.m_pCipher.m_bCapsLock = true;
            this.m_pLayout["sCipher"].Controls.Add(this.m_pCipher);

            // Naziv plačila.
            this.m_pTitle = new CTextBox(typeof(string));
            this.m_pTitle.m_bCapsLock = true;
            this.m_pLayout["sTitle"].Controls.Add(this.m_pTitle);

            // Vrednost plačila.
            this.m_pValue = new CTextBox(typeof(decimal));
            // The value box is typed as decimal, unlike the string boxes for code and title.
            this.m_pLayout["iValue"].Controls.Add(this.m_pValue);

            // Tip plačila.
            this.m_pType = new CComboBox();
            this.m_pLayout["iType"].Controls.Add(this.m_pType);
            // Changes of the type combo go to OnValueChanged; this constructor adds no items to
            // it.
            this.m_pType.ValueChanged += new EventHandler(this.OnValueChanged);

            // Vrsta bančne kartice.
            this.m_pEftCompany = new CComboBox();
            this.m_pLayout["iEftCompany"].Controls.Add(this.m_pEftCompany);
            // The first item carries null as its value and stands for any card brand. Item values
            // are stored ids, not list positions: they run 1 to 9 and then 11, so the last item,
            // at index 10, has value 11.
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
            // Index 0 selects the null any-card item.
            this.m_pEftCompany.SelectedIndex = 0;

            // Število kopij računa.
            this.m_pNumCopies = new CComboBox();
            this.m_pLayout["iNumCopies"].Controls.Add(this.m_pNumCopies);
            // Copies run 1 to 5 and each value equals its text. SelectedIndex k holds value k + 1,
            // so index 0 means one copy.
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
            // Till order offers 1 to 30; as with copies, index 0 holds value 1 and index 29 holds
            // 30.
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
            // The Quorion id combo gets no items here, and its row stays hidden unless
            // InitializeScreen finds the module.
            this.m_pLayout["iQuorionId"].Controls.Add(this.m_pQuorionId);
            
            // Zahtevaj vnos stroškovnega mesta
			this.m_pRequestCostCenterInput = new CCheckBox();
            this.m_pLayout["bRequestCostCenterInput"].Controls.Add(this.m_pRequestCostCenterInput);

            bDispose = true;
        }
        catch (Exception e)
        {
            // Every handler in this class builds the same report: the exception message, its stack
            // trace, then the current stack. It passes the report to CDebug.Debug, Write, SendMail
            // and Show, then swallows the exception, so the caller carries on with whatever state
            // was built.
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
                // Creation is lazy and happens on first access. Because the constructor catches
                // its own errors, this returns whatever it registered, even a partly built window.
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
            // The module checks read m_pRCashiers and m_pRCompanies, which this class never
            // assigns, so the caller must set them before calling.
            if (CCommon.HaveModule("TS_ExportCashiers_Quorion", this.m_pRCashiers))
                bQuorionIdVisible = true;

            this.m_pLayout["iQuorionIdContainer"].m_bVisible = bQuorionIdVisible;

            // Vnos stroškovnega mesta prikaži le, če je na voljo modul Navision.
            bool bRequestCostCenterInput = false;
            if (CCommon.HaveModule("TS_Navision", this.m_pRCompanies))
                bRequestCostCenterInput = true;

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
            // Focus is set in Shown rather than Load because a control takes focus only once the
            // window is visible. The title box gets it, not the type combo in the first row.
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

    // Metoda obravanava dogodek dispose okna.
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                // Destroy runs inside try, so base.Dispose(true) still runs if it throws.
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
