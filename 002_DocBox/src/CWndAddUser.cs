using System;
using System.Collections;
using System.Drawing;


using System.Windows.Forms;

internal partial class CWndAddUser : CWindow
{
    public static CWndAddUser m_pInstance = null;

    public ValueType m_iUser;

    public CPanel m_pLayout;

    public CTextBox m_pUsername;
    public CTextBox m_pPassword;
    public CTextBox m_pCipher;
    public CTextBox m_pTitle;

    public CTreeView m_pPermissions;
    public CTreeNode m_pAdmin;
    public CTreeNode m_pMenuAccess;
    public CTreeNode m_pOwnDocumentsOnly;
    public CTreeNode m_pTodaysDocumentsOnly;
    public CTreeNode m_pTodaysReceiptsOnly;
    public CTreeNode m_pSpecificOffices;

    public bool m_bEventsDisabled = false;

    public Hashtable m_pCashiers = null;

    public CComboBox m_pQuorionId = null;
    public CCommunicationDocument m_pRCashiers = null;

    public CPictureBox m_pSignature = null;
    public byte[] m_aSignatureData = null;
    public string m_sSignatureTitle = null;
    public string m_sSignatureExtension = null;
    public string m_sSignatureKey = null;
    public bool m_bSignatureChanged = false;
    public CButton m_pSetSignature = null;
    public CButton m_pRemoveSignature = null;

    public CCheckBox m_pFursAllowCreateReceipt = null;
    public CTextBox m_pFursOperatorTaxNumber = null;
    public CCheckBox m_pFursForeignOperator = null;

    public CTreeNode m_pTSMobile = null;
    public CTreeNode m_pTSMobileDisplayCashiers = null;
    public CTreeNode m_pTSMobileDisplaySettings = null;
    public CTreeNode m_pTSMobileDisplayDocuments = null;
    public CTreeNode m_pTSMobileDisallowPrintAgain = null;
    public CTreeNode m_pTSMobileDisallowPrintFinalize = null;
    public CTreeNode m_pTSMobileDisallowInfoFinalize = null;
    public CTreeNode m_pTSMobileDisallowFinalize = null;
    public CTreeNode m_pTSMobileDisallowChangeDocumentDates = null;
    public CTreeNode m_pTSMobileDisallowStorno = null;

    public static CWndAddUser Instance
    {
        get
        {
            try
            {
                if(m_pInstance == null)
                {
                    m_pInstance = new CWndAddUser();
                }
            }
            catch(Exception x)
            {
                // The report joins the exception's own trace with the current stack, so it also
                // shows where Instance was called from.
                string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sEx);
                CDebug.Write(sEx);

                CDebug.SendMail("Debug report", sEx);
                CDebug.Show(sEx, CDebug.Error);
            }
            // If construction fails, the failure is reported and whatever m_pInstance holds at
            // that point is still returned.
            return m_pInstance;
        }
    }
    
    public CWndAddUser()
    {
        bool bCatch = false;
        try
        {
            // A second construction returns here before any control is built, so the shared window
            // must be reached through Instance.
            if(m_pInstance != null)
            {
                bCatch = true;
                return;
            }
            // m_pInstance is set before any control is built. If a later step throws, the
            // constructor's own catch still leaves this object registered as the shared window.
            m_pInstance = this;

            Size = new Size(780, 580);
            Text = CTranslator.Translate("WndAddUser" + "_" + "4BBF1E56", "Urejanje uporabnika");
            Load += new EventHandler(OnLoad);

            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);

            m_iUser = null;

            m_pLayout = new CPanel();
            // The id attributes in this markup are the keys used later with m_pLayout[...].
            // Renaming one without also renaming its lookup breaks that lookup.
            m_pLayout.Initialize("<table><tr height=\"*\"><td valign=\"top\" width=\"*\" style=\"padding: 1px\"><table cellpadding=\"0\" cellspacing=\"1px\"><tr height=\"20px\"><td width=\"170px\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "USERNAME", "Uporabniško ime")) + "</td><td width=\"250px\" id=\"sUsername\"></td></tr><tr height=\"26px\"><td width=\"170px\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "PASSWORD", "Geslo")) + "</td><td width=\"250px\" id=\"sPassword\"></td></tr><tr height=\"26px\"><td width=\"170px\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "CIPHER", "Šifra")) + "</td><td id=\"sCipher\" width=\"250px\"></td><td width=\"*\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "4EDF5932", "Priporočen vnos številčne šifre")) + "</td></tr><tr height=\"20px\"><td width=\"170px\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "4BD0CDA3", "Naziv")) + "</td><td id=\"sTitle\" width=\"250px\"></td></tr>"
                + "<tr height=\"21px\" id=\"iQuorionIdContainer\" style=\"display: none\"><td width=\"170px\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "530F53C0", "Id na Quorion blagajni")) + "</td><td width=\"100px\" id=\"iQuorionId\"></td></tr><tr height=\"*\"><td width=\"170px\">" + 
                CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "4BD0CDA6", "Pravice")) + "</td><td id=\"sPermissions\" width=\"*\"></td></tr>"
                + "<tr height=\"100px\"><td width=\"170px\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "5485CEFB", "Podpis za dokumente")) + "</td><td id=\"pSignature\" width=\"200px\" style=\"border: 1px solid gray\"></td>"
                    + "<td width=\"*\" style=\"padding-left: 1px\"><table><tr height=\"34px\" id=\"pSetSignatureContainer\"><td width=\"80px\" id=\"pSetSignature\"></td></tr>"
                    + "<tr height=\"34px\" id=\"pRemoveSignatureContainer\"><td width=\"80px\" id=\"pRemoveSignature\"></td></tr></table></td></tr>"
                + "<tr height=\"20px\" id=\"pFursTitleContainer\"><td width=\"*\" style=\"font-weight: bold\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "565ED7D8", "Podatki za potrebe davčnega potrjevanja računov")) + "</td></tr>"
                + "<tr height=\"20px\" id=\"pFursAllowCreateReceiptContainer\"><td width=\"250px\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "565ED8B9", "Uporabnik lahko izdaja račune")) + "</td><td width=\"20px\" id=\"pFursAllowCreateReceipt\"></td></tr>"
                + "<tr height=\"20px\" id=\"pFursForeignOperatorContainer\"><td width=\"250px\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "565ED942", "Uporabnik nima slovenske davčne številke")) + "</td><td id=\"pFursForeignOperator\" width=\"20px\"></td></tr>"
                + "<tr height=\"20px\" id=\"pFursOperatorTaxNumberContainer\"><td width=\"250px\">" + 
                    CXml.Escape(CTranslator.Translate("WndAddUser" + "_" + "565ED832", "Davčna številka uporabnika")) + "</td><td id=\"pFursOperatorTaxNumber\" width=\"100px\"></td></tr>"
                + "</table></td></tr>" + 
                "<tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\"><table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr></table></td></tr></table>");
            Controls.Add(m_pLayout);

            CPanel pShortcuts = new CPanel();
            pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>");
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

            FlowLayoutPanel pLeft = new FlowLayoutPanel();
            pLeft.Dock = DockStyle.Fill;
            pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);
            FlowLayoutPanel pRight = new FlowLayoutPanel();
            pRight.Dock = DockStyle.Fill;
            // Right-to-left flow keeps the submit shortcut against the right edge of the status
            // bar.
            pRight.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            pShortcuts["pShortcutsRight"].Controls.Add(pRight);

            // Escape goes on the left and F12 on the right.
            AddShortcutButton(pLeft, Keys.Escape, CTranslator.Translate("WndAddUser" + "_" + "CANCELLOWER", "prekliči"));
            AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddUser" + "_" + "SUBMITLOWER", "potrdi"));

            m_pUsername = new CTextBox(typeof(string));
            // Lower casing converts typed letters as they are entered, so the username never holds
            // upper-case letters.
            m_pUsername.CharacterCasing = CharacterCasing.Lower;
            m_pUsername.m_bNecessary = true;
            m_pLayout["sUsername"].Controls.Add(m_pUsername);

            m_pPassword = new CTextBox(typeof(string));
            m_pPassword.PasswordChar = '•';
            // The password is also forced to lower case, so the Caps Lock state does not change
            // what is stored.
            m_pPassword.CharacterCasing = CharacterCasing.Lower;
            // The font size is given in pixels, not points.
            m_pPassword.Font = new System.Drawing.Font("Arial", 16.0f, FontStyle.Bold, GraphicsUnit.Pixel);
            m_pPassword.m_bNecessary = true;
            m_pLayout["sPassword"].Controls.Add(m_pPassword);

            m_pCipher = new CTextBox(typeof(string));
            m_pCipher.PasswordChar = '•';
            // The cipher field is masked and lower-cased the same way as the password.
            m_pCipher.CharacterCasing = CharacterCasing.Lower;
            m_pCipher.Font = new System.Drawing.Font("Arial", 16.0f, FontStyle.Bold, GraphicsUnit.Pixel);
            m_pCipher.m_bNecessary = true;
            m_pLayout["sCipher"].Controls.Add(m_pCipher);

            m_pTitle = new CTextBox(typeof(string));
            m_pTitle.m_bNecessary = true;
            m_pLayout["sTitle"].Controls.Add(m_pTitle);

            m_pQuorionId = new CComboBox();
            m_pLayout["iQuorionId"].Controls.Add(m_pQuorionId);

            m_pSignature = new CPictureBox();
            m_pLayout["pSignature"].Controls.Add(m_pSignature);
            // The picture box, the set button and the remove button all share the single OnSubmit
            // handler.
            m_pSignature.Submit += new EventHandler(OnSubmit);
            m_pSignature.Dock = DockStyle.Fill;

            m_pSetSignature = new CButton();
            m_pSetSignature.Text = CTranslator.Translate("WndAddUser" + "_" + "5485D33D", "Nastavi podpis");
            m_pSetSignature.Submit += new EventHandler(OnSubmit);
            m_pLayout["pSetSignature"].Controls.Add(m_pSetSignature);

            m_pRemoveSignature = new CButton();
            m_pRemoveSignature.Text = CTranslator.Translate("WndAddUser" + "_" + "5485D363", "Odstrani podpis");
            m_pRemoveSignature.Submit += new EventHandler(OnSubmit);
            m_pLayout["pRemoveSignature"].Controls.Add(m_pRemoveSignature);

            m_pFursAllowCreateReceipt = new CCheckBox();
            // Both FURS checkboxes use OnValueChanged so that dependent rows show or hide as soon
            // as the value changes.
            m_pFursAllowCreateReceipt.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pFursAllowCreateReceipt"].Controls.Add(m_pFursAllowCreateReceipt);

            m_pFursOperatorTaxNumber = new CTextBox(typeof(string));
            m_pLayout["pFursOperatorTaxNumber"].Controls.Add(m_pFursOperatorTaxNumber);

            m_pFursForeignOperator = new CCheckBox();
            m_pFursForeignOperator.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pFursForeignOperator"].Controls.Add(m_pFursForeignOperator);

            m_pPermissions = new CTreeView();
            // Checkboxes on the tree make AfterCheck fire, and OnAfterCheck relies on that event.
            m_pPermissions.CheckBoxes = true;
            m_pPermissions.AfterCheck += new TreeViewEventHandler(OnAfterCheck);
            m_pLayout["sPermissions"].Controls.Add(m_pPermissions);

            // Only Admin goes into the tree here. All other top-level nodes are attached by
            // InitializePermissions, which controls their order and visibility.
            m_pAdmin = new CTreeNode("Admin", CTranslator.Translate("WndAddUser" + "_" + "4BCE4B19", "Administratorski dostop"));
            m_pPermissions.Nodes.Add(m_pAdmin);

            m_pMenuAccess = new CTreeNode("Menu", CTranslator.Translate("WndAddUser" + "_" + "4BC5B706", "Dostop do menijev"));

            // The child nodes appear under TS Mobile in the order they are added below.
            m_pTSMobile = new CTreeNode("TSMobile", CTranslator.Translate("WndAddUser" + "_" + "4F8C76C5", "TS Mobile dostop"));
            m_pTSMobileDisplayCashiers = new CTreeNode("TSMobileDisplayCashiers", CTranslator.Translate("WndAddUser" + "_" + "4F8C793B", "Dostop do blagajne"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisplayCashiers);
            m_pTSMobileDisplaySettings = new CTreeNode("TSMobileDisplaySettings", CTranslator.Translate("WndAddUser" + "_" + "4F8C794A", "Dostop do nastavitev"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisplaySettings);
            m_pTSMobileDisplayDocuments = new CTreeNode("TSMobileDisplayDocuments", CTranslator.Translate("WndAddUser" + "_" + "53BD2917", "Dostop do pregleda dokumentov"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisplayDocuments);
            m_pTSMobileDisallowPrintAgain = new CTreeNode("TSMobileDisallowPrintAgain", CTranslator.Translate("WndAddUser" + "_" + "4F8C796A", "Onemogoči ponovni tisk"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowPrintAgain);
            m_pTSMobileDisallowStorno = new CTreeNode("TSMobileDisallowStorno", CTranslator.Translate("WndAddUser" + "_" + "533441F3", "Onemogoči storno"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowStorno);
            m_pTSMobileDisallowInfoFinalize = new CTreeNode("TSMobileDisallowInfoFinalize", CTranslator.Translate("WndAddUser" + "_" + "5527976C", "Onemogoči info zaključek"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowInfoFinalize);
            m_pTSMobileDisallowFinalize = new CTreeNode("TSMobileDisallowFinalize", CTranslator.Translate("WndAddUser" + "_" + "55278576", "Onemogoči zaključek"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowFinalize);
            m_pTSMobileDisallowPrintFinalize = new CTreeNode("TSMobileDisallowPrintFinalize", CTranslator.Translate("WndAddUser" + "_" + "4F8C7977", "Onemogoči tisk zaključka"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowPrintFinalize);
            m_pTSMobileDisallowChangeDocumentDates = new CTreeNode("TSMobileDisallowChangeDocumentDates", CTranslator.Translate("WndAddUser" + "_" + "4F8D46F4", "Onemogoči spremembo datuma računa"));
            m_pTSMobile.Nodes.Add(m_pTSMobileDisallowChangeDocumentDates);

            m_pOwnDocumentsOnly = new CTreeNode("OwnDocumentsOnly", CTranslator.Translate("WndAddUser" + "_" + "4E5CAD2C", "Uporabnik vidi samo dokumente, ki jih je izdal sam"));
            m_pTodaysDocumentsOnly = new CTreeNode("TodaysDocumentsOnly", CTranslator.Translate("WndAddUser" + "_" + "4E899250", "Uporabnik vidi samo dokumente, izdane na današnji dan"));
            m_pTodaysReceiptsOnly = new CTreeNode("TodaysReceiptsOnly", CTranslator.Translate("WndAddUser" + "_" + "54F85EE7", "Uporabnik ne vidi računov, izdanih na pretekle dneve"));
            // The remaining nodes here are created once and reused on every rebuild of the tree.
            m_pSpecificOffices = new CTreeNode("SpecificOffices", CTranslator.Translate("WndAddUser" + "_" + "4E5CD8A4", "Uporabnik vidi samo dokumente izdane na določenih poslovalnicah"));

            bCatch = true;
        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
            bCatch = true;
        }
        finally
        {
            // bCatch is set on every path that reaches the end of the try or the catch. The
            // dispose below runs only if the catch block itself throws.
            if (!bCatch)
                base.Dispose(true);
        }
    }

    private void Cleanup()
    {
        try
        {

        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    public void InitializeScreen()
    {
        try
        {
            bool bIdVisible = false;
            // The Quorion id row starts hidden in the layout markup and is shown only when this
            // module is present for m_pRCashiers.
            if(CCommon.HaveModule("TS_ExportCashiers_Quorion", m_pRCashiers))
            {
                bIdVisible = true;
            }

            m_pLayout["iQuorionIdContainer"].m_bVisible = bIdVisible;

            // A stored key or loaded data both count as an existing signature. Only one of the two
            // buttons is ever visible.
            if(m_sSignatureKey == null && m_aSignatureData == null)
            {
                m_pLayout["pSetSignatureContainer"].m_bVisible = true;
                m_pLayout["pRemoveSignatureContainer"].m_bVisible = false;
            }
            else
            {
                m_pLayout["pSetSignatureContainer"].m_bVisible = false;
                m_pLayout["pRemoveSignatureContainer"].m_bVisible = true;
            }
            
            // The tax number row needs both conditions. With receipts allowed and no foreign
            // operator, both rows show. With receipts allowed and a foreign operator, only the
            // foreign operator row shows. With receipts not allowed, neither row shows. The FURS
            // title row is not toggled here.
            if(m_pFursAllowCreateReceipt.Checked)
            {
                m_pLayout["pFursForeignOperatorContainer"].m_bVisible = true;
                if(m_pFursForeignOperator.Checked)
                {
                    m_pLayout["pFursOperatorTaxNumberContainer"].m_bVisible = false;
                }
                else
                {
                    m_pLayout["pFursOperatorTaxNumberContainer"].m_bVisible = true;
                }
            }
            else
            {
                m_pLayout["pFursOperatorTaxNumberContainer"].m_bVisible = false;
                m_pLayout["pFursForeignOperatorContainer"].m_bVisible = false;
            }

        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    public void InitializePermissions()
    {
        try
        {
            // The same node objects are removed and added again, so their Checked state survives
            // each rebuild. A node hidden while Admin is checked comes back with its earlier check
            // when Admin is cleared.
            m_pPermissions.Nodes.Clear();

            m_pPermissions.Nodes.Add(m_pAdmin);
            // While Admin is checked, only the Admin node stays in the tree. The return keeps
            // every other permission, including the TS Mobile branch, out of view.
            if(m_pAdmin.Checked)
                return;

            m_pPermissions.Nodes.Add(m_pSpecificOffices);

            m_pPermissions.Nodes.Add(m_pOwnDocumentsOnly);
            m_pPermissions.Nodes.Add(m_pTodaysDocumentsOnly);
            m_pPermissions.Nodes.Add(m_pTodaysReceiptsOnly);

            m_pPermissions.Nodes.Add(m_pMenuAccess);

            // The TS Mobile branch is added only when the TS_Mobile module is present for
            // m_pCashiers. Its child nodes keep their checks even while the branch is absent.
            if (CCommon.HaveModule("TS_Mobile", m_pCashiers))
            {
                m_pPermissions.Nodes.Add(m_pTSMobile);
            }
        }
        catch (Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sEx);
            CDebug.Write(sEx);

            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // The username field takes focus once the window is first shown.
            m_pUsername.Focus();
        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    public void OnAfterCheck(object pSender, TreeViewEventArgs pArgs)
    {
        try
        {
            // While this flag is set, check changes go through without the warning or the tree
            // rebuild.
            if (m_bEventsDisabled)
                return;

            TreeNode pNode = pArgs.Node;
            // The warning is shown only when the node becomes checked. Clearing it shows nothing.
            if (pNode == m_pOwnDocumentsOnly && m_pOwnDocumentsOnly.Checked)
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "4E5E24E4", "Pozor ! Uporabnik, ki vidi samo dokumente, ki jih je izdal sam, ne bo več mogel delati zaključka blagajne. Lahko bo naredil le info zaključek, kjer bo videl samo svoj promet. Pravi zaključek blagajne bo moral naknadno narediti uporabnik, ki te pravice nima omejene."), CDebug.Warning);
            }
            // Admin triggers a rebuild whether it was checked or cleared. This rebuild runs from
            // inside the tree's own AfterCheck handler.
            if (pNode == m_pAdmin)
            {
                InitializePermissions();
            }
        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try
        {
            // Both checkboxes rerun the whole of InitializeScreen, so the Quorion row and the
            // signature buttons are also recomputed on each toggle.
            if(pSender == m_pFursAllowCreateReceipt)
            {
                InitializeScreen();
            }
            if(pSender == m_pFursForeignOperator)
            {
                InitializeScreen();
            }
        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
            CDebug.Debug(sEx);
            CDebug.Write(sEx);
            
            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
    }

    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                // Cleanup runs inside try/finally so the base dispose still happens if Cleanup
                // throws.
                Cleanup();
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
