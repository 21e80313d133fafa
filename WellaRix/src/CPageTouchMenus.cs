/*
 * Shows the touch keyboards from the server as a tree and lets the user add, edit and delete them.
 * InitializeTouchMenus() clears the tree and calls the recursive InitializeTouchMenus, which
 * fetches all keyboards once into m_pRTouchMenus, adds the root keyboards and walks their keys.
 * Sub-menu keys become nested keyboard nodes, and when the two checkboxes allow it, article keys
 * become article nodes with per-office price nodes below. Each node carries a TTouchMenu holding
 * either its keyboard id or its article id, and Delete, Update and SelectTouchMenu read it. The
 * toolbar, F1, F2, a double click and the checkboxes lead to changes, and each of these, like
 * InitializePage, sets m_pRTouchMenus to null before rebuilding so the keyboards are fetched
 * again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


using System.Management;

using System.Diagnostics;

using System.ServiceProcess;

using System.Security;

using System.Data;
using System.Xml;


using System.Runtime.InteropServices;

using Microsoft.Win32;

internal partial class CPageTouchMenus : CPage
{
    ///<summary>CPageTouchMenus.m_pInstance</summary>
    public static CPageTouchMenus m_pInstance = null;

    ///<summary>CPageTouchMenus.m_pLayout</summary>
    public CPanel m_pLayout = null;

    ///<summary>CPageTouchMenus.m_pTreeView</summary>
    public CTreeView m_pTreeView = null;
    
    ///<summary>CPageTouchMenus.m_pDisplayItems</summary>
    public CCheckBox m_pDisplayItems = null;

    ///<summary>CPageTouchMenus.m_pDisplayItemsData</summary>
    public CCheckBox m_pDisplayItemsData = null;

    ///<summary>CPageTouchMenus.m_pRTouchMenus</summary>
    public CCommunicationDocument m_pRTouchMenus = null;
    
    /// <summary>
    /// CPageTouchMenus<br />
    /// </summary>
    public CPageTouchMenus()
    {
        try
        {
            //
            // Singleton
            //
            if (m_pInstance != null)
            {
                // A second construction returns here before any control is built or any handler is
                // hooked, so only the instance held in m_pInstance is usable.
                return;
            }
            m_pInstance = this;
            
            //
            // This
            //
            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageTouchMenus" + "_" + "4BBF1DAD", "Touch tipk.");
            // The handler is on the window manager's KeyDown rather than on this page, so
            // OnKeyDown also receives keys while other pages are shown and has to check which page
            // is selected.
            CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);
            
            //
            // Layout
            //
            this.m_pLayout = new CPanel();
            // The left column is 220 pixels wide and holds the two labelled checkbox rows of 22
            // pixels each. The right column takes the remaining width for the tree. The ids name
            // the cells that the checkboxes and the tree are added to below.
            this.m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"220px\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTouchMenus" + "_" + "4E3940BD", "Prikazuj artikle")) + "</td>" +
                                                "<td width=\"20px\" id=\"pDisplayItems\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageTouchMenus" + "_" + "4EEB040F", "Prikazuj cene po poslovalnicah")) + "</td>" +
                                                "<td width=\"20px\" id=\"pDisplayItemsData\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\" id=\"pTreeView\"></td>" +
                    "</tr>" +
                "</table>"
            );
            this.Controls.Add(this.m_pLayout);
            //
            // Checkboxes
            //
            this.m_pDisplayItems = new CCheckBox();
            // Both checkboxes share OnValueChanged, which tells them apart by sender.
            this.m_pDisplayItems.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pLayout["pDisplayItems"].Controls.Add(this.m_pDisplayItems);

            this.m_pDisplayItemsData = new CCheckBox();
            this.m_pDisplayItemsData.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pLayout["pDisplayItemsData"].Controls.Add(this.m_pDisplayItemsData);
            //
            // CTreeView
            //
            this.m_pTreeView = new CTreeView();
            // A left double click leads to Update, which works on the tree's selected node.
            this.m_pTreeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.OnNodeMouseDoubleClick);
            this.m_pLayout["pTreeView"].Controls.Add(this.m_pTreeView);
            
            //
            // Shortcuts
            //
            CPanel pShortcuts = new CPanel();
            // A grey panel wraps a flow panel that receives the shortcut buttons.
            pShortcuts.Initialize(
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcuts\"></td>" +
                    "</tr>" +
                "</table>"
            );
            // The strip is kept in m_pShortcutsContainer and is not added to this page's own
            // controls here.
            this.m_pShortcutsContainer = pShortcuts;
            FlowLayoutPanel pShortcutsPanel = new FlowLayoutPanel();
            pShortcutsPanel.Dock = DockStyle.Fill;
            pShortcuts["pShortcuts"].Controls.Add((Control)pShortcutsPanel);
            // F1 and F2 here are the same keys OnKeyDown handles: F1 runs Add and F2 runs Update.
            CButton pShortcutUpdate = CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F1, CTranslator.Translate("PageTouchMenus" + "_" + "4D7F42DF", "nova tipkovnica"));
            pShortcutUpdate.Width = 110;
            CButton pShortcutAdd = CWndManager.Instance.AddShortcutButton(pShortcutsPanel, Keys.F2, CTranslator.Translate("PageTouchMenus" + "_" + "4D7F42EA", "urejanje tipkovnice"));
            pShortcutAdd.Width = 110;
        }
        catch (Exception pException)
        {
            // Each catch block in the page builds the same report: the exception message and its
            // stack trace, followed by the current call stack. The report is passed to the four
            // CDebug calls, and the method then returns normally instead of rethrowing.
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.ReleaseResources<br />
    /// </summary>
    private void ReleaseResources()
    {
        // There is nothing to release yet, but Dispose still calls this before base.Dispose.
        try
        {
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.Instance<br />
    /// </summary>
    public static CPageTouchMenus Instance
    {
        get
        {
            try
            {
                //
                // Create new
                //
                if (m_pInstance == null)
                {
                    // Created lazily on first access. The constructor catches its own exceptions,
                    // so this getter returns whatever the constructor stored.
                    m_pInstance = new CPageTouchMenus();
                }
            }
            catch (Exception pException)
            {
                string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sReport);
                CDebug.Write(sReport);
                CDebug.SendMail("Debug report", sReport);
                CDebug.Show(sReport, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// CPageTouchMenus.InitializeButtons<br />
    /// </summary>
    public override void InitializeButtons()
    {
        try
        {
            // The base call runs first. Then the three toolbar buttons this page answers to in
            // OnSubmit are shown, looked up by name in the window manager's shared toolbar.
            base.InitializeButtons();
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.InitializeTouchMenus<br />
    /// </summary>
    public void InitializeTouchMenus()
    {
        try
        {
            CWndProgress.Show(1000);
            
            // The tree is hidden while it is cleared and rebuilt. Its scroll position is saved
            // before and restored after, so a refresh after an edit keeps the view close to where
            // it was.
            this.m_pTreeView.SaveScrollBarPosition();
            this.m_pTreeView.Visible = false;
            this.m_pTreeView.Nodes.Clear();
            
            // A null parent, a null keyboard and depth 0 start at the top level, and
            // m_pRTouchMenus is fetched here if a caller cleared it. The recursive method catches
            // its own exceptions, so after a failure there the lines below still run.
            this.InitializeTouchMenus(null, null, 0);
            
            // Sorting is switched on only after all nodes exist, and ExpandAll opens every level,
            // including article and price nodes.
            this.m_pTreeView.Sorted = true;
            this.m_pTreeView.ExpandAll();
            this.m_pTreeView.Visible = true;
            this.m_pTreeView.LoadScrollBarPosition();
            
            CWndProgress.Hide();
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.InitializePage<br />
    /// Shows the two display options as saved and loads the tree.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            base.InitializePage();

            // The PageTouchMenus element is created when it is missing. OnValueChanged writes its
            // attributes without checking, so this has to run before either checkbox can change.
            if (COptions.m_pOptions["Options"]["PageTouchMenus"] == null)
            {
                COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("PageTouchMenus"));
            }
            XmlElement pXmlOptions = COptions.m_pOptions["Options"]["PageTouchMenus"];

            // Set with events off, so restoring the saved state neither saves nor reloads again.
            this.m_pDisplayItems.m_bEventsDisabled = true;
            this.m_pDisplayItems.Checked = CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bDisplayItems")) as bool? == true;
            this.m_pDisplayItems.m_bEventsDisabled = false;
            this.m_pDisplayItemsData.m_bEventsDisabled = true;
            // The price option is restored only when the article option is on, because price nodes
            // hang under article nodes. For example, saved bDisplayItems false with
            // bDisplayItemsData true leaves both unchecked.
            this.m_pDisplayItemsData.Checked = this.m_pDisplayItems.Checked && CXml.XmlToObj(typeof(bool), pXmlOptions.GetAttribute("bDisplayItemsData")) as bool? == true;
            this.m_pDisplayItemsData.m_bEventsDisabled = false;

            // Clearing the cache makes every showing of the page fetch the keyboards fresh from
            // the server.
            this.m_pRTouchMenus = null;
            this.InitializeTouchMenus();
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.InitializeTouchMenus<br />
    /// Fills pParentNode with the keys of pXmlTouchMenu: a sub-menu key becomes a keyboard node
    /// filled the same way, an article key an article node (only with "Prikazuj artikle"), under
    /// which its prices per office stand (with "Prikazuj cene po poslovalnicah"). With no keyboard
    /// the top level is filled with the root keyboards. iLevel counts the sub-menus passed, so a
    /// keyboard that opens one of its own parents ends the branch instead of looping.
    /// </summary>
    public void InitializeTouchMenus(CTreeNode pParentNode, XmlElement pXmlTouchMenu, int iLevel)
    {
        try
        {
            // m_pRTouchMenus holds the whole GetTouchKeyboards reply for one rebuild: the top call
            // fetches it, and the recursive calls and FindTouchMenu reuse it. A null reply leaves
            // the tree empty and the cache null, so the next rebuild asks again.
            if (this.m_pRTouchMenus == null)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTouchKeyboards"));
                this.m_pRTouchMenus = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (this.m_pRTouchMenus == null)
                {
                    return;
                }
            }
            // This is a depth cap. The root keyboards are at depth 0 and each sub-menu key adds
            // one. If A opens B and B opens A, nodes keep nesting A, B, A and so on until the node
            // at depth 21, which is created but left without keys.
            if (iLevel > 20)
            {
                return;
            }

            // A null parent means the tree's own top-level collection.
            TreeNodeCollection pNodes = (pParentNode == null) ? this.m_pTreeView.Nodes : pParentNode.Nodes;

            if (pXmlTouchMenu == null)
            {
                // Only TouchKeyboard elements whose bRoot reads true start the tree. Other
                // keyboards appear only where a sub-menu key points at them, once for each such
                // key.
                for (XmlElement pXmlRoot = this.m_pRTouchMenus["Packet"].FirstChild as XmlElement; pXmlRoot != null; pXmlRoot = pXmlRoot.NextSibling as XmlElement)
                {
                    if (pXmlRoot.Name != "TouchKeyboard" || CXml.XmlToObj(typeof(bool), pXmlRoot.GetAttribute("bRoot")) as bool? != true)
                    {
                        continue;
                    }
                    pNodes.Add(this.CreateTouchMenuNode(pXmlRoot, iLevel));
                }
                return;
            }

            // Keys are read in document order, but the sort switched on in InitializeTouchMenus()
            // afterwards orders the siblings by their text.
            for (XmlElement pXmlKey = pXmlTouchMenu.FirstChild as XmlElement; pXmlKey != null; pXmlKey = pXmlKey.NextSibling as XmlElement)
            {
                if (pXmlKey.Name != "Key")
                {
                    continue;
                }
                // A missing or unreadable key type leaves iKeyType null. Such a key, like any type
                // other than sub-menu or article, adds no node.
                ValueType iKeyType = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iKeyType")) as ValueType;
                if (iKeyType != null && (int)iKeyType == CTouchMenu.KeyType.SubMenu)
                {
                    // The target keyboard is looked up by the key's iTouchKeyboard id, and a key
                    // naming an id absent from the reply adds nothing.
                    XmlElement pXmlSubMenu = this.FindTouchMenu(CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iTouchKeyboard")) as ValueType);
                    if (pXmlSubMenu != null)
                    {
                        pNodes.Add(this.CreateTouchMenuNode(pXmlSubMenu, iLevel + 1));
                    }
                }
                else if (iKeyType != null && (int)iKeyType == CTouchMenu.KeyType.Item && this.m_pDisplayItems.Checked)
                {
                    // This branch is reached only with m_pDisplayItems checked; otherwise article
                    // keys are skipped without any request. A key without a readable article id is
                    // skipped as well.
                    ValueType iItem = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iItem")) as ValueType;
                    if (iItem == null)
                    {
                        continue;
                    }
                    // Each article key costs one GetItems round trip, and with prices shown also
                    // one GetItemsData request and one GetOffices request per price row. For
                    // example, a keyboard with 3 article keys, each priced in 2 offices, sends 3 +
                    // 3 + 6 = 12 requests while the tree is built.
                    CCommunicationDocument pRequest = new CCommunicationDocument();
                    pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
                    pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(iItem));
                    pRequest["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
                    pRequest["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
                    CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                    // An article the server does not return is left out instead of being shown
                    // without a title.
                    if (pResponse == null || pResponse["Packet"]["Item"] == null)
                    {
                        continue;
                    }
                    XmlElement pXmlItem = pResponse["Packet"]["Item"];
                    // The text is the code and the title joined by a space, then trimmed. "A1" and
                    // "Cola" give "A1 Cola"; with no code, the leading space is trimmed away,
                    // leaving "Cola".
                    string sTitle = (CXml.XmlToObj(typeof(string), pXmlItem.GetAttribute("sCipher")) as string) + " " + (CXml.XmlToObj(typeof(string), pXmlItem.GetAttribute("sTitle")) as string);
                    CTreeNode pItemNode = new CTreeNode("Item" + CXml.ObjToXml(iItem), sTitle.Trim());
                    // Article nodes carry only m_iItem, so Delete refuses them and Update opens
                    // the article dialog for them.
                    TTouchMenu pTouchMenu = new TTouchMenu();
                    pTouchMenu.m_iItem = (int)iItem;
                    pItemNode.m_pData = pTouchMenu;
                    pNodes.Add(pItemNode);

                    if (this.m_pDisplayItemsData.Checked)
                    {
                        // InitializeItemsData has no catch of its own. A failure there is reported
                        // by this method's catch, and the remaining keys of this keyboard are not
                        // added.
                        this.InitializeItemsData(pItemNode, iItem);
                    }
                }
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.CreateTouchMenuNode<br />
    /// A keyboard node (title, its TTouchMenu) already filled with its keys.
    /// </summary>
    private CTreeNode CreateTouchMenuNode(XmlElement pXmlTouchMenu, int iLevel)
    {
        // The id is unboxed to int, so a keyboard without a readable iTouchKeyboard throws here,
        // and the exception reaches the catch of the calling InitializeTouchMenus.
        ValueType iTouchMenu = CXml.XmlToObj(typeof(int), pXmlTouchMenu.GetAttribute("iTouchKeyboard")) as ValueType;
        CTreeNode pNode = new CTreeNode("TouchMenu" + CXml.ObjToXml(iTouchMenu), CXml.XmlToObj(typeof(string), pXmlTouchMenu.GetAttribute("sTitle")) as string);
        TTouchMenu pTouchMenu = new TTouchMenu();
        pTouchMenu.m_iTouchMenu = (int)iTouchMenu;
        pNode.m_pData = pTouchMenu;
        // The node is filled before the caller attaches it, so the whole branch under a keyboard
        // is built depth-first.
        this.InitializeTouchMenus(pNode, pXmlTouchMenu, iLevel);
        return pNode;
    }

    /// <summary>
    /// CPageTouchMenus.FindTouchMenu<br />
    /// The keyboard with this id in the loaded keyboards, or null.
    /// </summary>
    private XmlElement FindTouchMenu(ValueType iTouchMenu)
    {
        // This reads m_pRTouchMenus, so it is only reached from InitializeTouchMenus after the
        // reply has been fetched.
        if (iTouchMenu == null)
        {
            return null;
        }
        for (XmlElement pXmlTouchMenu = this.m_pRTouchMenus["Packet"].FirstChild as XmlElement; pXmlTouchMenu != null; pXmlTouchMenu = pXmlTouchMenu.NextSibling as XmlElement)
        {
            // Equals compares boxed values, so both ids must have been read as int to match. The
            // first keyboard carrying the id is returned.
            if (pXmlTouchMenu.Name == "TouchKeyboard" && iTouchMenu.Equals(CXml.XmlToObj(typeof(int), pXmlTouchMenu.GetAttribute("iTouchKeyboard"))))
            {
                return pXmlTouchMenu;
            }
        }
        return null;
    }

    /// <summary>
    /// CPageTouchMenus.InitializeItemsData<br />
    /// Under an article node, one node per office price of the article: "office: price".
    /// </summary>
    private void InitializeItemsData(CTreeNode pItemNode, ValueType iItem)
    {
        // One GetItemsData request returns all the ItemData rows of the article; a null reply adds
        // no price nodes.
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItemsData"));
        pRequest["Packet"]["GetItemsData"].SetAttribute("iItem", CXml.ObjToXml(iItem));
        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        if (pResponse == null)
        {
            return;
        }
        for (XmlElement pXmlData = pResponse["Packet"].FirstChild as XmlElement; pXmlData != null; pXmlData = pXmlData.NextSibling as XmlElement)
        {
            if (pXmlData.Name != "ItemData")
            {
                continue;
            }
            // The raw iOffice text is the fallback label. It is replaced by the office's sTitle
            // when GetOffices answers with an Office element.
            string sOffice = pXmlData.GetAttribute("iOffice");
            CCommunicationDocument pOfficeRequest = new CCommunicationDocument();
            pOfficeRequest["Packet"].AppendChild(pOfficeRequest.CreateElement("GetOffices"));
            pOfficeRequest["Packet"]["GetOffices"].SetAttribute("iOffice", sOffice);
            CCommunicationDocument pOfficeResponse = CManager.Send(CManager.m_pSession, pOfficeRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if (pOfficeResponse != null && pOfficeResponse["Packet"]["Office"] != null)
            {
                sOffice = CXml.XmlToObj(typeof(string), pOfficeResponse["Packet"]["Office"].GetAttribute("sTitle")) as string;
            }
            // Prices print with two decimals in the current culture. For example, 1234.5 shows as
            // "Office 1: 1,234.50" under an English culture, and a missing price leaves just
            // "Office 1: ".
            ValueType iPrice = CXml.XmlToObj(typeof(decimal), pXmlData.GetAttribute("iPrice")) as ValueType;
            CTreeNode pDataNode = new CTreeNode("ItemData", sOffice + ": " + (iPrice == null ? "" : ((decimal)iPrice).ToString("N2")));
            TTouchMenu pTouchMenu = new TTouchMenu();
            // Price nodes carry the article id too, so Update on a price row edits its article.
            pTouchMenu.m_iItem = (int)iItem;
            pDataNode.m_pData = pTouchMenu;
            pItemNode.Nodes.Add(pDataNode);
        }
    }

    /// <summary>
    /// CPageTouchMenus.Delete<br />
    /// Deletes the selected keyboard after confirmation; article nodes are no keyboards.
    /// </summary>
    public void Delete()
    {
        try
        {
            // Article and price nodes have no keyboard id, so they get the same not-selected error
            // as an empty selection.
            if (this.m_pTreeView.SelectedNode == null ||
                ((this.m_pTreeView.SelectedNode as CTreeNode).m_pData as TTouchMenu).m_iTouchMenu == null)
            {
                CDebug.Show(CTranslator.Translate("PageTouchMenus" + "_" + "4BBF2D75", "Tipkovnica ni izbrana."), CDebug.Error);
                return;
            }
            int iTouchMenu = (int)((this.m_pTreeView.SelectedNode as CTreeNode).m_pData as TTouchMenu).m_iTouchMenu;

            // Nothing is sent unless the user confirms.
            if (!CDebug.Question(CTranslator.Translate("PageTouchMenus" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati tipkovnico?"), CDebug.Warning, false))
            {
                return;
            }

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("DeleteTouchKeyboard"));
            pRequest["Packet"]["DeleteTouchKeyboard"].SetAttribute("iTouchKeyboard", CXml.ObjToXml(iTouchMenu));
            // A null reply ends here with the tree unchanged; only a reply leads to the refetch
            // and rebuild.
            if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
            {
                return;
            }

            this.m_pRTouchMenus = null;
            this.InitializeTouchMenus();
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.SelectTouchMenu<br />
    /// </summary>
    public void SelectTouchMenu(int iTouchMenu, CTreeNode pTreeNode)
    {
        try
        {
            // Searches depth-first, starting from the children of pTreeNode or from the top level
            // when it is null, for the node whose keyboard id equals iTouchMenu. That node is
            // selected and the tree is focused.
            TreeNodeCollection pTreeNodes = null;
            if (pTreeNode == null)
            {
                pTreeNodes = this.m_pTreeView.Nodes;
            }
            else
            {
                pTreeNodes = pTreeNode.Nodes;
            }
            for (int n = 0; n < pTreeNodes.Count; n++)
            {
                CTreeNode pNode = pTreeNodes[n] as CTreeNode;
                TTouchMenu pTouchMenu = pNode.m_pData as TTouchMenu;
                // Article and price nodes have m_iTouchMenu null and never match.
                if (pTouchMenu.m_iTouchMenu != null && (int)pTouchMenu.m_iTouchMenu == iTouchMenu)
                {
                    this.m_pTreeView.SelectedNode = pNode;
                    this.m_pTreeView.Select();
                    return;
                }
                if (pNode != null)
                {
                    this.SelectTouchMenu(iTouchMenu, pNode);
                }
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.Add<br />
    /// </summary>
    public void Add()
    {
        try
        {
            // CWndAddTouchMenu is a shared instance, so its fields are reset before each showing:
            // no id, no parent and root set ask for a new root keyboard.
            CWndAddTouchMenu.Instance.m_iTouchMenu = null;
            CWndAddTouchMenu.Instance.m_bRoot = true;
            CWndAddTouchMenu.Instance.m_pParent = null;
            if (CWndAddTouchMenu.Instance.ShowDialog() == DialogResult.OK)
            {
                this.m_pRTouchMenus = null;
                this.InitializeTouchMenus();
                // After OK, the dialog's m_iTouchMenu is cast to int to select the new keyboard in
                // the rebuilt tree, so it must be set by then.
                this.SelectTouchMenu((int)CWndAddTouchMenu.Instance.m_iTouchMenu, null);
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.Update<br />
    /// </summary>
    public void Update()
    {
        try
        {
            if (this.m_pTreeView.SelectedNode == null)
            {
                CDebug.Show(CTranslator.Translate("PageTouchMenus" + "_" + "4BBF2D75", "Tipkovnica ni izbrana."), CDebug.Error);
                return;
            }
            // Any node reaching this line needs a TTouchMenu in m_pData, since both its fields are
            // read below.
            TTouchMenu pTouchMenu = (this.m_pTreeView.SelectedNode as CTreeNode).m_pData as TTouchMenu;
            if (pTouchMenu.m_iTouchMenu != null)
            {
                int iTouchMenu = (int)pTouchMenu.m_iTouchMenu;
                
                CWndAddTouchMenu.Instance.m_iTouchMenu = (int)iTouchMenu;
                // Keyboard nodes open the same dialog as Add, but with the keyboard's id set and
                // m_bRoot null.
                CWndAddTouchMenu.Instance.m_bRoot = null;
                if (CWndAddTouchMenu.Instance.ShowDialog() == DialogResult.OK)
                {
                    this.m_pRTouchMenus = null;
                    this.InitializeTouchMenus();
                    this.SelectTouchMenu((int)iTouchMenu, null);
                }
            }
            else if (pTouchMenu.m_iItem != null)
            {
                // Article and price nodes open the article dialog for their article.
                CWndAddItem.Instance.m_iItem = pTouchMenu.m_iItem;
                if (CWndAddItem.Instance.ShowDialog() == DialogResult.OK)
                {
                    this.m_pRTouchMenus = null;
                    this.InitializeTouchMenus();
                    this.SelectTouchMenu((int)pTouchMenu.m_iItem, null);
                }
                return;
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.OnKeyDown<br />
    /// </summary>
    public void OnKeyDown(Object pSender, KeyEventArgs e)
    {
        try
        {
            // A key is acted on only if no earlier handler took it and only while this page is its
            // parent's selected page.
            if (e.Handled == true ||
                this.m_pParent == null ||
                this.m_pParent.SelectedPage != this)
            {
                return;
            }

            // F1 and F2 mark the key handled so later handlers skip it.
            switch (e.KeyCode)
            {
                case Keys.F1:
                    this.Add();
                    e.Handled = true;
                    break;

                case Keys.F2:
                    this.Update();
                    e.Handled = true;
                    break;
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.OnSubmit<br />
    /// </summary>
    public override void OnSubmit(Object pSender, EventArgs pEventArgs)
    {
        try
        {
            // The toolbar is shared between pages, so clicks count only while this page is shown.
            // The sender is compared with each named button, and base.OnSubmit runs afterwards.
            if (this.m_pParent == null || this.m_pParent.SelectedPage != this)
            {
                return;
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
            {
                this.Add();
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
            {
                this.Delete();
            }
            if (pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
            {
                this.Update();
            }
            base.OnSubmit(pSender, pEventArgs);
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.OnNodeMouseDoubleClick<br />
    /// </summary>
    public void OnNodeMouseDoubleClick(Object pSender, TreeNodeMouseClickEventArgs e)
    {
        try
        {
            // Only left double clicks on this tree lead to Update.
            if (pSender == this.m_pTreeView && e.Button == MouseButtons.Left)
            {
                this.Update();
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }
    
    /// <summary>
    /// CPageTouchMenus.OnValueChanged<br />
    /// </summary>
    public void OnValueChanged(Object pSender, EventArgs e)
    {
        try
        {
            if (pSender == this.m_pDisplayItems)
            {
                // Each change is written to the options and saved through COptions.SaveOptions at
                // once, then the tree is rebuilt from a fresh fetch. Unchecking articles leaves
                // the price box as it is, but prices stay hidden because price nodes are only
                // built under article nodes.
                COptions.m_pOptions["Options"]["PageTouchMenus"].SetAttribute("bDisplayItems", CXml.ObjToXml(this.m_pDisplayItems.Checked));
                COptions.SaveOptions();
                this.m_pRTouchMenus = null;
                this.InitializeTouchMenus();
            }
            if (pSender == this.m_pDisplayItemsData)
            {
                // Prices need articles. Checking the price box while articles are off is undone
                // with events disabled, so this handler is not entered again. An error is then
                // shown, and the false value is what gets saved below.
                if (this.m_pDisplayItemsData.Checked && !this.m_pDisplayItems.Checked)
                {
                    this.m_pDisplayItemsData.m_bEventsDisabled = true;
                    this.m_pDisplayItemsData.Checked = false;
                    this.m_pDisplayItemsData.m_bEventsDisabled = false;
                    CDebug.Show(CTranslator.Translate("PageTouchMenus" + "_" + "4EEB04B1", "Za prikaz cen po poslovalnicah mora biti vklopljen tudi Prikazuj artikle."), CDebug.Error);
                }
                COptions.m_pOptions["Options"]["PageTouchMenus"].SetAttribute("bDisplayItemsData", CXml.ObjToXml(this.m_pDisplayItemsData.Checked));
                COptions.SaveOptions();
                this.m_pRTouchMenus = null;
                this.InitializeTouchMenus();
            }
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// CPageTouchMenus.Dispose<br />
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // With disposing true, ReleaseResources runs and base.Dispose(true) follows even if it
        // throws. The other path only calls base.Dispose(false).
        if (disposing)
        {
            try
            {
                this.ReleaseResources();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }

    /// <summary>
    /// CPageTouchMenus.TTouchMenu<br />
    /// </summary>
    public class TTouchMenu
    {
        ///<summary>CPageTouchMenus.TTouchMenu.m_iItem</summary>
        public int? m_iItem = null;

        ///<summary>CPageTouchMenus.TTouchMenu.m_iTouchMenu</summary>
        public int? m_iTouchMenu = null;
    }
}
