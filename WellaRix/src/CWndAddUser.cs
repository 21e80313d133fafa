/*
 * Builds and runs a dialog that adds a new user or edits an existing one: login fields, a
 * permissions tree, a signature image and the m_pFurs receipt fields. The constructor builds every
 * control once inside a markup-driven CPanel, and callers reach the one shared window through
 * Instance. OnLoad then resets every field and fetches cashiers, offices and, when m_iUser is set,
 * the stored user from the server. InitializePermissions rebuilds the visible tree from reused
 * node objects, and InitializeScreen shows or hides layout rows; both rerun when Admin, the
 * m_pFurs checkboxes or the signature change. Submit validates the fields, checks them for
 * uniqueness against all users, uploads a newly picked signature, and sends AddUser or UpdateUser,
 * setting the OK result only when the server answers.
 */
using System;
using System.Collections;
using System.Drawing;


using System.Windows.Forms;

internal partial class CWndAddUser : CWindow
{
    /// <summary>
    /// Holds the one shared window. The constructor stores the first object built here, and
    /// Instance creates a new one only while this is null.
    /// </summary>
    public static CWndAddUser m_pInstance = null;

    /// <summary>
    /// Null means the dialog adds a new user. A value makes OnLoad fetch that user and makes Submit
    /// send UpdateUser with it. After a successful save, Submit stores here the id from the
    /// server's reply, so the id of a new user can be read once the dialog is done.
    /// </summary>
    public ValueType m_iUser;

    /// <summary>
    /// Layout panel whose cells are looked up by the id attributes in its markup. Controls are
    /// placed into those cells, and rows are shown or hidden through their m_bVisible.
    /// </summary>
    public CPanel m_pLayout;

    /// <summary>
    /// These are the four required text fields, which Submit reads back through m_pValue as
    /// strings.
    /// </summary>
    public CTextBox m_pUsername;
    public CTextBox m_pPassword;
    public CTextBox m_pCipher;
    public CTextBox m_pTitle;

    /// <summary>
    /// Shows the permission nodes. Only the nodes that InitializePermissions adds are visible, but
    /// every node field below keeps its Checked state whether or not it is in the tree.
    /// </summary>
    public CTreeView m_pPermissions;
    public CTreeNode m_pAdmin;
    /// <summary>
    /// OnLoad rebuilds its children from the main menu: one node per menu group and one per item
    /// under it, each with its menu key in m_pData.
    /// </summary>
    public CTreeNode m_pMenuAccess;
    public CTreeNode m_pOwnDocumentsOnly;
    public CTreeNode m_pTodaysDocumentsOnly;
    public CTreeNode m_pTodaysReceiptsOnly;
    /// <summary>
    /// OnLoad rebuilds its children: one node per office returned by GetOffices, with the office id
    /// as an int in m_pData.
    /// </summary>
    public CTreeNode m_pSpecificOffices;

    /// <summary>
    /// OnLoad sets this while it fills fields and checks nodes, so OnAfterCheck ignores those
    /// changes. The finally in OnLoad always clears it again.
    /// </summary>
    public bool m_bEventsDisabled = false;

    /// <summary>
    /// Cashier elements from the GetCashiers reply, keyed by the text of their iCashier attribute;
    /// a later element with the same key replaces the earlier one. InitializePermissions and Submit
    /// pass this table to HaveModule.
    /// </summary>
    public Hashtable m_pCashiers = null;

    public CComboBox m_pQuorionId = null;
    /// <summary>
    /// The whole GetCashiers reply, or null if the request failed. InitializeScreen passes it to
    /// HaveModule to decide the iQuorionId row.
    /// </summary>
    public CCommunicationDocument m_pRCashiers = null;

    public CPictureBox m_pSignature = null;
    /// <summary>
    /// Bytes of a file chosen with the set button. A signature loaded from the server fills only
    /// m_sSignatureKey and the image, never this array.
    /// </summary>
    public byte[] m_aSignatureData = null;
    public string m_sSignatureTitle = null;
    public string m_sSignatureExtension = null;
    /// <summary>
    /// Server data key of the stored signature. Null means there is none: the user has no
    /// signature, it was removed, or a newly picked one has not been uploaded yet.
    /// </summary>
    public string m_sSignatureKey = null;
    /// <summary>
    /// Set by the set and remove buttons. Submit uploads the bytes only when this is set, and
    /// clears it after a successful save.
    /// </summary>
    public bool m_bSignatureChanged = false;
    public CButton m_pSetSignature = null;
    public CButton m_pRemoveSignature = null;

    public CCheckBox m_pFursAllowCreateReceipt = null;
    public CTextBox m_pFursOperatorTaxNumber = null;
    public CCheckBox m_pFursForeignOperator = null;

    /// <summary>
    /// Parent of the mobile permissions. It enters the tree only through InitializePermissions, and
    /// each of its children is stored as a separate b&lt;Name&gt; attribute.
    /// </summary>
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
                // The constructor already stores the new object in m_pInstance, so the assignment
                // here writes the same reference again.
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

                // The same report goes to the debug output, the log, a mail and an error box, in
                // that order; every handler in this class follows this pattern.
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
    
    /// <summary>
    /// Builds every control once. Field values are reset in OnLoad, not here, so the constructor
    /// only sets up layout, events and the fixed tree nodes.
    /// </summary>
    public CWndAddUser()
    {
        // bCatch records that the constructor reached a handled end; the finally disposes the
        // window only when it is still false.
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
            // Fields and server data are read in OnLoad, which is attached to Load here, not in
            // the constructor.
            Load += new EventHandler(OnLoad);

            Shown += new EventHandler(OnShown);
            KeyDown += new KeyEventHandler(OnKeyDown);

            // The window starts in add mode until m_iUser is given a value.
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

            // A second panel splits the status row into a left cell and a right cell, each holding
            // a flow panel for shortcut buttons.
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
            // The keys passed to AddShortcutButton are the same keys that OnKeyDown handles.
            AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndAddUser" + "_" + "SUBMITLOWER", "potrdi"));

            // The string type given here matches how Submit reads the value back, as m_pValue cast
            // to string.
            m_pUsername = new CTextBox(typeof(string));
            // Lower casing converts typed letters as they are entered, so the username never holds
            // upper-case letters.
            m_pUsername.CharacterCasing = CharacterCasing.Lower;
            // m_bNecessary marks the field as required, and Submit also checks each of the four
            // text fields for an empty value itself.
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

            // The cipher is a second login key, and Submit checks it for uniqueness with an exact
            // comparison.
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

            // OnLoad fills its items, and its row stays hidden until InitializeScreen finds the
            // module.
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

            // The tax number is required, and sent, only when receipts are allowed and the
            // operator is not foreign; see Submit.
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

            // Menu access is created outside the tree; OnLoad fills its children from the main
            // menu.
            m_pMenuAccess = new CTreeNode("Menu", CTranslator.Translate("WndAddUser" + "_" + "4BC5B706", "Dostop do menijev"));

            // The child nodes appear under TS Mobile in the order they are added below.
            m_pTSMobile = new CTreeNode("TSMobile", CTranslator.Translate("WndAddUser" + "_" + "4F8C76C5", "TS Mobile dostop"));
            // The first argument of each node is its Name, which OnLoad and Submit read and write
            // as the attribute b<Name>, so renaming a node changes the attribute it uses.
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

            // These three restriction nodes and SpecificOffices are stored as bOwnDocumentsOnly,
            // bTodaysDocumentsOnly, bTodaysReceiptsOnly and bSpecificOffices.
            m_pOwnDocumentsOnly = new CTreeNode("OwnDocumentsOnly", CTranslator.Translate("WndAddUser" + "_" + "4E5CAD2C", "Uporabnik vidi samo dokumente, ki jih je izdal sam"));
            m_pTodaysDocumentsOnly = new CTreeNode("TodaysDocumentsOnly", CTranslator.Translate("WndAddUser" + "_" + "4E899250", "Uporabnik vidi samo dokumente, izdane na današnji dan"));
            m_pTodaysReceiptsOnly = new CTreeNode("TodaysReceiptsOnly", CTranslator.Translate("WndAddUser" + "_" + "54F85EE7", "Uporabnik ne vidi računov, izdanih na pretekle dneve"));
            // The remaining nodes here are created once and reused on every rebuild of the tree.
            m_pSpecificOffices = new CTreeNode("SpecificOffices", CTranslator.Translate("WndAddUser" + "_" + "4E5CD8A4", "Uporabnik vidi samo dokumente izdane na določenih poslovalnicah"));

            // Reaching this point marks a normal end, so the finally does not dispose the new
            // window.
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

    /// <summary>
    /// Called only from Dispose(true), before the base window is disposed.
    /// </summary>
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

    /// <summary>
    /// Recomputes which layout rows are visible from the current state. It reads m_pRCashiers, the
    /// signature fields and the two m_pFurs checkboxes, so OnLoad must fetch the cashiers before
    /// the first call. It runs again after each change to these.
    /// </summary>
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

    /// <summary>
    /// Rebuilds the top level of the tree from the reused node fields. m_pCashiers must already be
    /// filled by OnLoad for the module check.
    /// </summary>
    public void InitializePermissions()
    {
        try
        {
            // The same node objects are removed and added again, so their Checked state survives
            // each rebuild. A node hidden while Admin is checked comes back with its earlier check
            // when Admin is cleared.
            m_pPermissions.Nodes.Clear();

            // Admin is always the first node, and it is the only one shown while it is checked.
            m_pPermissions.Nodes.Add(m_pAdmin);
            // While Admin is checked, only the Admin node stays in the tree. The return keeps
            // every other permission, including the TS Mobile branch, out of view.
            if(m_pAdmin.Checked)
                return;

            // Users see the nodes in the order they are added: offices, the three restrictions,
            // menu access, then the mobile branch.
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

    /// <summary>
    /// Handles check changes in the tree, including changes made from code while events are
    /// enabled. A check here does not spread to children or parents; Submit later writes a child
    /// only when both it and its parent are checked.
    /// </summary>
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
                // The warning is only a notice, and the check stays set after it is shown.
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

    /// <summary>
    /// pSender tells which checkbox changed; any other sender does nothing.
    /// </summary>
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

    /// <summary>
    /// Fills the dialog: the cashiers (for the module checks), the Quorion ids, the menu and office
    /// branches of the permissions tree, and, in edit mode (m_iUser set), the stored user.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            // Both flags are cleared again in the finally, so an early return or an exception
            // still turns check handling back on.
            m_bEventsDisabled = true;
            m_pPermissions.m_bEventsDisabled = true;

            // Each load starts from empty values; in edit mode the code below overwrites them from
            // the server's user record.
            m_pUsername.m_pValue = null;
            m_pPassword.m_pValue = null;
            m_pCipher.m_pValue = null;
            m_pTitle.m_pValue = null;
            m_pFursAllowCreateReceipt.m_pValue = false;
            m_pFursForeignOperator.m_pValue = false;
            m_pFursOperatorTaxNumber.m_pValue = null;
            m_pSignature.Image = null;
            m_aSignatureData = null;
            m_sSignatureTitle = null;
            m_sSignatureExtension = null;
            m_sSignatureKey = null;
            m_bSignatureChanged = false;

            // cashiers

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
            // Every request in this class passes the same trailing arguments to Send. A null
            // reply, or a reply that is not a CCommunicationDocument, leaves m_pRCashiers null and
            // the cashier table empty.
            m_pRCashiers = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            m_pCashiers = new Hashtable();
            if (m_pRCashiers != null)
                for (System.Xml.XmlElement pCashier = m_pRCashiers["Packet"].FirstChild as System.Xml.XmlElement; pCashier != null; pCashier = pCashier.NextSibling as System.Xml.XmlElement)
                    if (pCashier.Name == "Cashier")
                        m_pCashiers[pCashier.GetAttribute("iCashier")] = pCashier;

            // Quorion ids: none, or one of the register's operator numbers

            m_pQuorionId.Items.Clear();
            // The first item has a null value, which is what gets sent as iQuorionId when no
            // number is chosen. Items 1 to 99 follow, 100 items in all, and index 0 selects the
            // empty one.
            m_pQuorionId.Items.Add(new CComboBoxItem(null, ""));
            for (int i = 1; i <= 99; i++)
                m_pQuorionId.Items.Add(new CComboBoxItem(i, i.ToString()));
            m_pQuorionId.SelectedIndex = 0;

            // permissions: every node unchecked, the menu and office branches rebuilt

            foreach (CTreeNode pNode in new CTreeNode[] { m_pAdmin, m_pMenuAccess, m_pOwnDocumentsOnly, m_pTodaysDocumentsOnly, m_pTodaysReceiptsOnly, m_pSpecificOffices, m_pTSMobile })
                UncheckAll(pNode);

            // Clearing before the rebuild drops the nodes of the previous load, so menu checks
            // from another user never carry over.
            m_pMenuAccess.Nodes.Clear();
            // The main menu is read from CWndManager, so that window must exist. Items that are
            // not menu items, and the Program group, are skipped.
            foreach (ToolStripItem pGroupItem in CWndManager.Instance.m_pMenu.Items)
            {
                ToolStripMenuItem pGroup = pGroupItem as ToolStripMenuItem;
                if (pGroup == null || pGroup.Name == "Program")
                    continue;
                CTreeNode pGroupNode = new CTreeNode(pGroup.Name, pGroup.Text);
                foreach (ToolStripItem pItem in pGroup.DropDownItems)
                {
                    if (!(pItem is ToolStripMenuItem))
                        continue;
                    // An item's key is the group name, a dot and the item text: group Sales with
                    // item Invoices gives Sales.Invoices. Items are keyed by their text, not by
                    // their Name.
                    CTreeNode pItemNode = new CTreeNode(pGroup.Name + "." + pItem.Text, pItem.Text);
                    pItemNode.m_pData = pGroup.Name + "." + pItem.Text;
                    pGroupNode.Nodes.Add(pItemNode);
                }
                // A group's key is just the group name, so groups and items share one key space in
                // the Menu elements.
                pGroupNode.m_pData = pGroup.Name;
                m_pMenuAccess.Nodes.Add(pGroupNode);
            }

            // Office nodes are rebuilt the same way from GetOffices; a failed request leaves the
            // branch with no children.
            m_pSpecificOffices.Nodes.Clear();
            pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
            CCommunicationDocument pOffices = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pOffices != null)
                for (System.Xml.XmlElement pOffice = pOffices["Packet"].FirstChild as System.Xml.XmlElement; pOffice != null; pOffice = pOffice.NextSibling as System.Xml.XmlElement)
                {
                    if (pOffice.Name != "Office")
                        continue;
                    CTreeNode pNode = new CTreeNode("Office" + pOffice.GetAttribute("iOffice"), pOffice.GetAttribute("sTitle"));
                    // m_pData holds the id as an int, so Submit can write it back and the load
                    // below can compare it with Equals.
                    pNode.m_pData = CXml.XmlToObj(typeof(int), pOffice.GetAttribute("iOffice"));
                    m_pSpecificOffices.Nodes.Add(pNode);
                }

            // user

            if (m_iUser != null)
            {
                // Edit mode asks only for this user by iUser and reads the User element of the
                // reply.
                pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUsers"));
                pRequest["Packet"]["GetUsers"].SetAttribute("iUser", CXml.ObjToXml(m_iUser));
                CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                System.Xml.XmlElement pUser = pResult == null ? null : pResult["Packet"]["User"];
                if (pUser == null)
                {
                    // A missing user sets the result to Abort. The return skips
                    // InitializePermissions and InitializeScreen, but the finally still turns
                    // events back on.
                    CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "USERNOTFOUND", "Uporabnik ne obstaja."), CDebug.Error);
                    DialogResult = DialogResult.Abort;
                    return;
                }

                // The text fields take the stored values unchanged; the password and the cipher
                // appear masked.
                m_pUsername.m_pValue = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sUsername"));
                m_pPassword.m_pValue = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sPassword"));
                m_pCipher.m_pValue = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sCipher"));
                m_pTitle.m_pValue = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sTitle"));
                m_pQuorionId.m_pValue = CXml.XmlToObj(typeof(int), pUser.GetAttribute("iQuorionId"));
                // A flag is true only when its attribute equals the text CXml writes for true; a
                // missing attribute or any other value reads as false.
                m_pFursAllowCreateReceipt.m_pValue = pUser.GetAttribute("bFursAllowCreateReceipt") == CXml.ObjToXml(true);
                m_pFursForeignOperator.m_pValue = pUser.GetAttribute("bFursForeignOperator") == CXml.ObjToXml(true);
                m_pFursOperatorTaxNumber.m_pValue = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sFursOperatorTaxNumber"));

                // Each permission node is a b<Name> attribute of the user.
                foreach (CTreeNode pNode in new CTreeNode[] { m_pAdmin, m_pMenuAccess, m_pOwnDocumentsOnly, m_pTodaysDocumentsOnly, m_pTodaysReceiptsOnly, m_pSpecificOffices, m_pTSMobile })
                {
                    pNode.Checked = pUser.GetAttribute("b" + pNode.Name) == CXml.ObjToXml(true);
                    // Only the mobile branch stores its children as b<Name> attributes; menu and
                    // office children come from the child elements read next.
                    foreach (TreeNode pChild in pNode.Nodes)
                        if (pNode == m_pTSMobile)
                            pChild.Checked = pUser.GetAttribute("b" + pChild.Name) == CXml.ObjToXml(true);
                }

                // The allowed menus and offices are Menu and Office child elements.
                for (System.Xml.XmlElement pChild = pUser.FirstChild as System.Xml.XmlElement; pChild != null; pChild = pChild.NextSibling as System.Xml.XmlElement)
                {
                    if (pChild.Name == "Menu")
                    {
                        // sMenu is matched against both group keys and item keys, so one Menu
                        // element checks either a whole group node or a single item.
                        string sMenu = pChild.GetAttribute("sMenu");
                        foreach (TreeNode pGroupNode in m_pMenuAccess.Nodes)
                        {
                            if ((pGroupNode as CTreeNode).m_pData as string == sMenu)
                                pGroupNode.Checked = true;
                            foreach (TreeNode pItemNode in pGroupNode.Nodes)
                                if ((pItemNode as CTreeNode).m_pData as string == sMenu)
                                    pItemNode.Checked = true;
                        }
                    }
                    if (pChild.Name == "Office")
                    {
                        // A null id checks nothing. A non-null id checks the office node whose
                        // m_pData equals it.
                        object iOffice = CXml.XmlToObj(typeof(int), pChild.GetAttribute("iOffice"));
                        foreach (TreeNode pOfficeNode in m_pSpecificOffices.Nodes)
                            if (iOffice != null && iOffice.Equals((pOfficeNode as CTreeNode).m_pData))
                                pOfficeNode.Checked = true;
                    }
                }

                // GetAttribute returns an empty string for a missing attribute. Turning that into
                // null lets InitializeScreen treat it as no signature.
                m_sSignatureKey = pUser.GetAttribute("sSignatureKey");
                if (m_sSignatureKey == "")
                    m_sSignatureKey = null;
                m_sSignatureTitle = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sSignatureTitle")) as string;
                m_sSignatureExtension = CXml.XmlToObj(typeof(string), pUser.GetAttribute("sSignatureExtension")) as string;
                if (m_sSignatureKey != null)
                {
                    // The image is fetched by its key. If the bytes are missing or are not an
                    // image, the picture stays empty but the key is kept, so the remove button
                    // still shows.
                    byte[] aData = CManager.GetData(m_sSignatureKey);
                    if (aData != null)
                    {
                        try
                        {
                            // Zoom scales the image to fit the box and keeps its proportions.
                            m_pSignature.Image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(aData));
                            m_pSignature.SizeMode = PictureBoxSizeMode.Zoom;
                        }
                        catch (Exception)
                        {
                            m_pSignature.Image = null;
                        }
                    }
                }
            }

            // The tree and the rows are built only after every check is set, because
            // InitializePermissions reads Admin and InitializeScreen reads the checkboxes and the
            // signature.
            InitializePermissions();
            InitializeScreen();
        }
        catch(Exception x)
        {
            string sEx = x.Message + "(" + x.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sEx);
            CDebug.Write(sEx);

            CDebug.SendMail("Debug report", sEx);
            CDebug.Show(sEx, CDebug.Error);
        }
        finally
        {
            m_bEventsDisabled = false;
            m_pPermissions.m_bEventsDisabled = false;
        }
    }

    /// <summary>
    /// Clears a node and then, depth first, all of its descendants. Each change raises AfterCheck;
    /// OnLoad calls this with events disabled, so neither a rebuild nor a warning follows.
    /// </summary>
    private void UncheckAll(TreeNode pNode)
    {
        pNode.Checked = false;
        foreach (TreeNode pChild in pNode.Nodes)
            UncheckAll(pChild);
    }

    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            // The "potrdi" and "prekliči" shortcut buttons reach this handler through CWindow.OnSubmit.
            switch (pArgs.KeyCode)
            {
                // F12 only starts Submit; the result becomes OK only if Submit finishes the save.
                case Keys.F12:
                    Submit();
                    pArgs.Handled = true;
                    break;
                case Keys.Escape:
                    // Cancel sends nothing, so every edit is dropped, including a signature that
                    // was picked but not saved.
                    DialogResult = DialogResult.Cancel;
                    pArgs.Handled = true;
                    break;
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

    /// <summary>
    /// Shared Submit handler for the picture box and both signature buttons. It changes only the
    /// local signature state, and nothing reaches the server until Submit runs.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            if (pSender == m_pSetSignature)
            {
                // using disposes the file dialog when the block ends, whether or not a file was
                // chosen.
                using (OpenFileDialog pDialog = new OpenFileDialog())
                {
                    pDialog.Filter = CTranslator.Translate("WndAddUser" + "_" + "SIGNATUREFILTER", "Slike") + " (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
                    if (pDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // The whole file is read into memory, and Submit later uploads these
                        // bytes, not the path.
                        byte[] aData = System.IO.File.ReadAllBytes(pDialog.FileName);
                        // Only files that load as an image are taken.
                        System.Drawing.Image pImage = System.Drawing.Image.FromStream(new System.IO.MemoryStream(aData));
                        m_pSignature.Image = pImage;
                        m_pSignature.SizeMode = PictureBoxSizeMode.Zoom;
                        m_aSignatureData = aData;
                        // The title and the extension come from the file name: for Sign.PNG the
                        // title is Sign and the extension is png.
                        m_sSignatureTitle = System.IO.Path.GetFileNameWithoutExtension(pDialog.FileName);
                        m_sSignatureExtension = System.IO.Path.GetExtension(pDialog.FileName).TrimStart('.').ToLowerInvariant();
                        m_bSignatureChanged = true;
                        // Running InitializeScreen again swaps the set button for the remove
                        // button now that data is present.
                        InitializeScreen();
                    }
                }
            }
            // Removing also clears the key, so Submit sends no signature key, and with no data
            // left nothing is uploaded.
            if (pSender == m_pRemoveSignature)
            {
                m_pSignature.Image = null;
                m_aSignatureData = null;
                m_sSignatureTitle = null;
                m_sSignatureExtension = null;
                m_sSignatureKey = null;
                m_bSignatureChanged = true;
                InitializeScreen();
            }

            // Every sender then goes on to the base handler, including the picture box and the
            // buttons handled above.
            base.OnSubmit(pSender, pArgs);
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

    /// <summary>
    /// Checks the fields and sends AddUser (m_iUser null) or UpdateUser. On success m_iUser holds
    /// the saved user's id and the dialog closes with OK; on any failure it stays open.
    /// </summary>
    public void Submit()
    {
        try
        {
            string sUsername = m_pUsername.m_pValue as string;
            string sPassword = m_pPassword.m_pValue as string;
            string sCipher = m_pCipher.m_pValue as string;
            string sTitle = m_pTitle.m_pValue as string;
            // Username and title are trimmed before the checks and the save; password and cipher
            // are used exactly as typed.
            if (sUsername != null) sUsername = sUsername.Trim();
            if (sTitle != null) sTitle = sTitle.Trim();

            // The checks run in field order and stop at the first empty field, which then gets the
            // focus.
            if (sUsername == null || sUsername.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "USERNAMEEMPTY", "Uporabniško ime ni vnešeno."), CDebug.Error);
                m_pUsername.Focus();
                return;
            }
            if (sPassword == null || sPassword.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "PASSWORDEMPTY", "Geslo ni vnešeno."), CDebug.Error);
                m_pPassword.Focus();
                return;
            }
            if (sCipher == null || sCipher.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "CIPHEREMPTY", "Šifra ni vnešena."), CDebug.Error);
                m_pCipher.Focus();
                return;
            }
            if (sTitle == null || sTitle.Equals(""))
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
                m_pTitle.Focus();
                return;
            }
            string sTaxNumber = m_pFursOperatorTaxNumber.m_pValue as string;
            if (sTaxNumber != null) sTaxNumber = sTaxNumber.Trim();
            // This is the same case in which InitializeScreen shows the tax number row: receipts
            // allowed and the operator not foreign.
            if (m_pFursAllowCreateReceipt.Checked && !m_pFursForeignOperator.Checked && (sTaxNumber == null || sTaxNumber.Equals("")))
            {
                CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "TAXNUMBEREMPTY", "Davčna številka uporabnika ni vnešena."), CDebug.Error);
                m_pFursOperatorTaxNumber.Focus();
                return;
            }

            // The username and the cipher each belong to one user only.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetUsers"));
            // All users are fetched, and if this request fails Submit stops without saving
            // anything.
            CCommunicationDocument pUsers = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pUsers == null)
                return;
            for (System.Xml.XmlElement pUser = pUsers["Packet"].FirstChild as System.Xml.XmlElement; pUser != null; pUser = pUser.NextSibling as System.Xml.XmlElement)
            {
                if (pUser.Name != "User")
                    continue;
                // In edit mode the user's own record is skipped by comparing iUser texts, so a
                // user may keep the same name and cipher.
                if (m_iUser != null && pUser.GetAttribute("iUser") == CXml.ObjToXml(m_iUser))
                    continue;
                // Usernames clash regardless of case, so Shop1 and shop1 count as the same name;
                // ciphers clash only on an exact match.
                if (string.Equals(pUser.GetAttribute("sUsername"), sUsername, StringComparison.OrdinalIgnoreCase))
                {
                    CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "USERNAMEEXISTS", "Uporabniško ime že obstaja."), CDebug.Error);
                    m_pUsername.Focus();
                    return;
                }
                if (pUser.GetAttribute("sCipher") == sCipher)
                {
                    CDebug.Show(CTranslator.Translate("WndAddUser" + "_" + "CIPHEREXISTS", "Šifra že obstaja."), CDebug.Error);
                    m_pCipher.Focus();
                    return;
                }
            }

            // A new or replaced signature is stored as data first; the user keeps its key.
            if (m_bSignatureChanged && m_aSignatureData != null)
            {
                // Each upload uses a fresh key: the prefix plus a GUID written as 32 hex digits
                // with no hyphens, so a new signature never overwrites stored data. If the upload
                // fails, the save stops and m_sSignatureKey keeps its earlier value.
                string sKey = "UserSignature." + Guid.NewGuid().ToString("N");
                pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("SetData"));
                pRequest["Packet"]["SetData"].SetAttribute("sKey", CXml.ObjToXml(sKey));
                pRequest["Packet"]["SetData"].SetAttribute("aValue", CXml.ObjToXml(m_aSignatureData));
                if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
                    return;
                m_sSignatureKey = sKey;
            }

            string sCommand = (m_iUser == null) ? "AddUser" : "UpdateUser";
            pRequest = new CCommunicationDocument();
            System.Xml.XmlElement pCommand = pRequest.CreateElement(sCommand);
            pRequest["Packet"].AppendChild(pCommand);
            if (m_iUser != null)
                pCommand.SetAttribute("iUser", CXml.ObjToXml(m_iUser));
            pCommand.SetAttribute("sUsername", CXml.ObjToXml(sUsername));
            pCommand.SetAttribute("sPassword", CXml.ObjToXml(sPassword));
            pCommand.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
            pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
            // When the empty first item is selected, its null value is passed to ObjToXml
            // unchanged.
            pCommand.SetAttribute("iQuorionId", CXml.ObjToXml(m_pQuorionId.m_pValue));
            pCommand.SetAttribute("bFursAllowCreateReceipt", CXml.ObjToXml(m_pFursAllowCreateReceipt.Checked));
            pCommand.SetAttribute("bFursForeignOperator", CXml.ObjToXml(m_pFursForeignOperator.Checked));
            // The tax number is dropped whenever it is not required, even if text was typed; a
            // foreign operator, for example, is saved with a null number.
            pCommand.SetAttribute("sFursOperatorTaxNumber", CXml.ObjToXml(m_pFursAllowCreateReceipt.Checked && !m_pFursForeignOperator.Checked ? sTaxNumber : null));
            pCommand.SetAttribute("sSignatureKey", CXml.ObjToXml(m_sSignatureKey));
            // Title and extension are sent only when a key exists, so a removed signature leaves
            // no stale name or file type.
            pCommand.SetAttribute("sSignatureTitle", CXml.ObjToXml(m_sSignatureKey == null ? null : m_sSignatureTitle));
            pCommand.SetAttribute("sSignatureExtension", CXml.ObjToXml(m_sSignatureKey == null ? null : m_sSignatureExtension));

            // An administrator has every permission, so the other nodes are stored cleared.
            bool bAdmin = m_pAdmin.Checked;
            pCommand.SetAttribute("bAdmin", CXml.ObjToXml(bAdmin));
            // The mobile flag needs Admin cleared, the node checked and the module present for
            // m_pCashiers. If any of these fails, the flag and every mobile child are stored as
            // false.
            bool bTSMobile = !bAdmin && m_pTSMobile.Checked && CCommon.HaveModule("TS_Mobile", m_pCashiers);
            foreach (CTreeNode pNode in new CTreeNode[] { m_pMenuAccess, m_pOwnDocumentsOnly, m_pTodaysDocumentsOnly, m_pTodaysReceiptsOnly, m_pSpecificOffices })
                pCommand.SetAttribute("b" + pNode.Name, CXml.ObjToXml(!bAdmin && pNode.Checked));
            pCommand.SetAttribute("b" + m_pTSMobile.Name, CXml.ObjToXml(bTSMobile));
            foreach (TreeNode pChild in m_pTSMobile.Nodes)
                pCommand.SetAttribute("b" + pChild.Name, CXml.ObjToXml(bTSMobile && pChild.Checked));

            // Menu elements are written only when menu access is checked, and item entries only
            // under a checked group, so an item checked under an unchecked group is not saved.
            if (!bAdmin && m_pMenuAccess.Checked)
                foreach (TreeNode pGroupNode in m_pMenuAccess.Nodes)
                {
                    if (!pGroupNode.Checked)
                        continue;
                    System.Xml.XmlElement pMenu = pRequest.CreateElement("Menu");
                    pMenu.SetAttribute("sMenu", CXml.ObjToXml((pGroupNode as CTreeNode).m_pData as string));
                    pCommand.AppendChild(pMenu);
                    foreach (TreeNode pItemNode in pGroupNode.Nodes)
                    {
                        if (!pItemNode.Checked)
                            continue;
                        pMenu = pRequest.CreateElement("Menu");
                        pMenu.SetAttribute("sMenu", CXml.ObjToXml((pItemNode as CTreeNode).m_pData as string));
                        pCommand.AppendChild(pMenu);
                    }
                }
            // Office elements likewise need SpecificOffices checked, and each one carries the
            // office id from m_pData.
            if (!bAdmin && m_pSpecificOffices.Checked)
                foreach (TreeNode pOfficeNode in m_pSpecificOffices.Nodes)
                {
                    if (!pOfficeNode.Checked)
                        continue;
                    System.Xml.XmlElement pOffice = pRequest.CreateElement("Office");
                    pOffice.SetAttribute("iOffice", CXml.ObjToXml((pOfficeNode as CTreeNode).m_pData));
                    pCommand.AppendChild(pOffice);
                }

            CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported the failure; the entered values stay for another try.
            if (pResult == null)
                return;

            // If the reply holds a User element with a non-empty iUser, that id replaces m_iUser.
            System.Xml.XmlElement pSaved = pResult["Packet"]["User"];
            if (pSaved != null && pSaved.GetAttribute("iUser") != "")
                m_iUser = CXml.XmlToObj(typeof(int), pSaved.GetAttribute("iUser")) as ValueType;
            // Clearing the flag stops a later Submit from this window from uploading the same
            // signature again.
            m_bSignatureChanged = false;
            DialogResult = DialogResult.OK;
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
        // true means an explicit dispose, which also runs Cleanup; false goes straight to the base
        // dispose.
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
