/*
 * Runs the production order window, which keeps a header of company, places, date and time, type
 * and notice, and three lists of items, each a Target with entry fields and a read-only grid. The
 * constructor builds a markup layout in a CPanel, places the header controls, and creates one
 * Target for each of Made, SpentByItems and SpentOther in m_pTargets. Each time OnLoad runs it
 * clears the window, refills the company, office and storage combos from server requests and, when
 * m_iComputer and m_iSequence are set, loads that stored document. Keys drive the editing: Return
 * chooses an item, F3 adds the entered item as a row, F4 removes a row, F5 replaces the products
 * through a normatives dialog, and F12 sends AddDocument or UpdateDocument. After each change to
 * the products, InitializeScreen rebuilds the spent-by-normatives grid from the product rows' Tag
 * XML and refreshes the sum labels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

internal partial class CWndAddPacket : CWindow {
    /// <summary>
    /// A document is identified by the computer and sequence pair, the same pair DeleteDocument
    /// sends.
    /// </summary>
    public class TDocument {
        /// <summary>
        /// Held as ValueType so that null can mean not set.
        /// </summary>
        public System.ValueType m_iComputer;
        public System.ValueType m_iSequence;
        public TDocument(System.ValueType iComputer, System.ValueType iSequence) {
            try {
                m_iComputer = iComputer;
                m_iSequence = iSequence;
            } catch(Exception pException) {
                // Every handler in this class reports errors this way: the exception's own trace
                // plus the current call stack, passed to all four CDebug outputs. The exception is
                // not rethrown, so callers carry on as if the call succeeded.
                string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }
        }
        public TDocument() {
            try {
            } catch(Exception pException) {
                string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Groups the controls of one list: the search box and amount box where an item is entered, the
    /// unit label, the read-only grid that holds the list's rows, and m_iItem, the item chosen for
    /// entry. The constructor creates one instance per TargetType and stores it in m_pTargets, and
    /// every handler reaches the controls through that dictionary.
    /// </summary>
    public class Target {
        public CDataGridView m_pDataGrid;
        /// <summary>
        /// Set by InitializeItem only when GetItem found the item, and reset to null by
        /// OnValueChanged when the search text changes. FinishItem reads it to decide which target
        /// the current entry belongs to.
        /// </summary>
        public System.ValueType m_iItem;
        public CTextBox m_pItemSearch;
        public CTextBox m_pAmount;
        public CLabel m_pUnit;
        public System.ValueType m_iLinkedDocumentItem;
        public System.ValueType m_iLinkedItem;
        /// <summary>
        /// All three targets refer to the same window-wide context menu as m_pMenu.
        /// </summary>
        public ContextMenuStrip m_pMenu;
    }

    /// <summary>
    /// Pairs a product row's item XML, with its Normative children, with that row's amount.
    /// InitializeScreen builds one for each product row that has a Tag and multiplies every
    /// normative by m_iAmount.
    /// </summary>
    public class TNormative {
        public System.Xml.XmlElement m_pXmlItem;
        public decimal m_iAmount;
    }

    public class THeader {
        public System.ValueType m_iCompany;
        public System.ValueType m_iOffice;
        public System.ValueType m_pCreated;
        public System.ValueType m_iStorage;
        public System.ValueType m_iSourceComputer;
        public System.ValueType m_iSourceSequence;
    }

    public class TItem {
        public System.ValueType m_iItem;
        public System.ValueType m_iAmount;
    }

    /// <summary>
    /// The numbers form the suffix of the layout cell ids, so Made uses pItemSearch[1],
    /// SpentByItems pItemSearch[2] and SpentOther pItemSearch[3]. They are also written as the
    /// iTargetType attribute of each saved Item and read back from it.
    /// </summary>
    public enum TargetType {
        SpentOther = 3,
        SpentByItems = 2,
        Made = 1,
        Unknown = -1
    }

    /// <summary>
    /// Shared by the Instance getter and the constructor. The first constructor run stores its
    /// window here, and a later constructor call finds it set and leaves its own object unbuilt.
    /// </summary>
    public static CWndAddPacket m_pInstance;
    /// <summary>
    /// Null in either key field means a new document: InitializeDocument then loads nothing and
    /// UpdateDocument sends AddDocument. After a successful save UpdateDocument stores the key
    /// returned in the response's Document element, so the next F12 sends UpdateDocument.
    /// </summary>
    public ValueType m_iComputer = null;
    public ValueType m_iSequence = null;
    /// <summary>
    /// readonly fixes only the dictionary reference, not its contents. OnLoad and the focus
    /// handlers expect entries for Made, SpentByItems and SpentOther.
    /// </summary>
    public readonly Dictionary<CWndAddPacket.TargetType, CWndAddPacket.Target> m_pTargets = new Dictionary<TargetType, Target>();
    /// <summary>
    /// Built from the markup string in the constructor. Its indexer finds cells by their id, and
    /// the sum labels are reached through the Label of those cells.
    /// </summary>
    public CPanel m_pLayout;
    public CComboBox m_pCompany;
    public CComboBox m_pSourceOffice;
    public CComboBox m_pSourceStorage;
    public CComboBox m_pTargetOffice;
    public CComboBox m_pTargetStorage;
    public CDateTimePicker m_pCreated;
    public CButton m_pImportSaleByNormatives;
    public CButton m_pImportErrorsByNormatives;
    public CCheckBox m_pImportSaleByNormativesPeriod;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    public CTextBox m_pNotice;
    /// <summary>
    /// InitializeMenu adds the DeleteItem entry to this menu, and OnSubmit reacts to it.
    /// </summary>
    public ContextMenuStrip m_pMenu;
    /// <summary>
    /// Holds one item, with value 1, which OnLoad selects.
    /// </summary>
    public CComboBox m_pPacketType;
    /// <summary>
    /// The time part of the creation moment is typed into these three integer boxes, and
    /// UpdateDocument adds them to the picker's date.
    /// </summary>
    public CTextBox m_pCreatedTimeHour;
    public CTextBox m_pCreatedTimeMinute;
    public CTextBox m_pCreatedTimeSecond;

    public static CWndAddPacket Instance {
        get {
            try {
                // Created on first access, and later accesses return the same window.
                if(m_pInstance == null) {
                    m_pInstance = new CWndAddPacket();
                }
            } catch(Exception pException) {
                string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }
            // If construction throws, the error is reported and null is returned. The next access
            // tries to construct again.
            return m_pInstance;
        }
    }
    /// <summary>
    /// Sends a Packet holding one DeleteDocument element with the iComputer and iSequence pair.
    /// Failures are reported, not thrown, so the caller cannot tell whether the deletion happened.
    /// </summary>
    public static void DeleteDocument(int iComputer, int iSequence) {
        try {
            // A new CCommunicationDocument already has a Packet root. The DeleteDocument element
            // is appended first, so the indexer on the next lines finds it by name when the
            // attributes are set.
            CCommunicationDocument pOut = new CCommunicationDocument();
            pOut["Packet"].AppendChild(pOut.CreateElement("DeleteDocument"));
            pOut["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            pOut["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
            // The response is not read, so the method has no result to pass back.
            CManager.Send(CManager.m_pSession, pOut, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false);
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Brings the window back to an empty order each time Load fires. The entry fields and grids
    /// are emptied first, so InitializeDocument adds a stored document's rows to empty grids. The
    /// combos are then refilled company first, because each later list is filtered by the value
    /// above it, and InitializeScreen comes last to recompute the derived rows and sums.
    /// </summary>
    public void OnLoad(Object pSender, EventArgs pArguments) {
        try {
            // Clears the SpentOther entry through InitializeItem. With a null id, GetItem sends no
            // request.
            this.InitializeSpentItem(null);
            // Fields are cleared here so each load starts from empty values.
            this.m_pNotice.m_pValue = null;
            this.m_pCompany.m_pValue = null;
            this.m_pSourceOffice.m_pValue = null;
            this.m_pSourceStorage.m_pValue = null;
            this.m_pTargetOffice.m_pValue = null;
            this.m_pTargetStorage.m_pValue = null;
            // Local time, not UTC.
            DateTime dNow = System.DateTime.Now;
            this.m_pCreated.Value = dNow;
            this.m_pImportSaleByNormativesPeriod.Checked = false;
            // The four sum labels are set to zero here, and InitializeScreen writes the real sums
            // after any document has loaded. The ids pSumAmount[1] to pSumAmount[3] exist for all
            // three columns, and pSumAmountTotal[2] exists only in the SpentByItems column.
            decimal iSumSpent = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 1) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumSpent, "N4");
            decimal iSumMade = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumMade, "N4");
            decimal iSumTotal = 0;
            ((Label)this.m_pLayout[("pSumAmountTotal[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumTotal, "N4");
            decimal iDifference = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 3) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iDifference, "N4");
            // 1 is the value of the only item the constructor puts into m_pPacketType.
            this.m_pPacketType.m_pValue = 1;
            // All three targets must already be in m_pTargets. A missing key throws, and the catch
            // then skips every later step, including the Initialize calls below.
            this.m_pTargets[CWndAddPacket.TargetType.Made].m_pDataGrid.Rows.Clear();
            this.m_pTargets[CWndAddPacket.TargetType.Made].m_iItem = null;
            this.m_pTargets[CWndAddPacket.TargetType.Made].m_pItemSearch.m_pValue = null;
            this.m_pTargets[CWndAddPacket.TargetType.Made].m_pAmount.m_pValue = null;
            ((Label)this.m_pTargets[CWndAddPacket.TargetType.Made].m_pUnit).Text = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pDataGrid.Rows.Clear();
            this.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_iItem = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pItemSearch.m_pValue = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pAmount.m_pValue = null;
            ((Label)this.m_pTargets[CWndAddPacket.TargetType.SpentByItems].m_pUnit).Text = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentOther].m_pDataGrid.Rows.Clear();
            this.m_pTargets[CWndAddPacket.TargetType.SpentOther].m_iItem = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentOther].m_pItemSearch.m_pValue = null;
            this.m_pTargets[CWndAddPacket.TargetType.SpentOther].m_pAmount.m_pValue = null;
            ((Label)this.m_pTargets[CWndAddPacket.TargetType.SpentOther].m_pUnit).Text = null;
            // With the company just cleared, InitializeOffices and both storage fills send no
            // request and leave their lists empty until a company is chosen or InitializeDocument
            // sets one.
            this.InitializeCompanies();
            this.InitializeOffices();
            this.InitializeSourceStorages();
            this.InitializeTargetStorages();
            // Runs only when both key fields are set, and repeats the office and storage fills
            // itself once it knows the company.
            this.InitializeDocument();
            this.InitializeMenu();
            // Any SpentByItems rows that InitializeDocument read from the document are cleared
            // here and rebuilt from the product rows' normatives, so the grid shows values
            // computed now rather than the stored ones.
            this.InitializeScreen();
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public void OnShown(Object pSender, EventArgs pArguments) {
        try {
            // Clearing all three grids means no row appears selected when the window opens.
            this.m_pTargets[TargetType.Made].m_pDataGrid.ClearSelection();
            this.m_pTargets[TargetType.SpentByItems].m_pDataGrid.ClearSelection();
            this.m_pTargets[TargetType.SpentOther].m_pDataGrid.ClearSelection();
            // Focus goes to the first empty field among company, source office and source storage.
            // If all three are set, focus stays where it is.
            if(this.m_pCompany.m_pValue == null) {
                this.m_pCompany.Focus();
            } else if(this.m_pSourceOffice.m_pValue == null) {
                this.m_pSourceOffice.Focus();
            } else if(this.m_pSourceStorage.m_pValue == null) {
                this.m_pSourceStorage.Focus();
            }
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public void OnDoubleClick(Object pSender, EventArgs pArguments) {
        try {
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Attached to each grid's LostFocus in the constructor, so a row shows as selected only while
    /// its grid has focus. ClearSelection does not change CurrentRow, which DeleteItem reads.
    /// </summary>
    public void OnLostFocus(Object pSender, EventArgs pArguments) {
        try {
            // Senders are compared by reference, so only the grid that lost focus has its
            // selection cleared.
            if(pSender == (Object)this.m_pTargets[TargetType.Made].m_pDataGrid) {
                this.m_pTargets[TargetType.Made].m_pDataGrid.ClearSelection();
            } else if(pSender == (Object)this.m_pTargets[TargetType.SpentByItems].m_pDataGrid) {
                this.m_pTargets[TargetType.SpentByItems].m_pDataGrid.ClearSelection();
            } else if(pSender == (Object)this.m_pTargets[TargetType.SpentOther].m_pDataGrid) {
                this.m_pTargets[TargetType.SpentOther].m_pDataGrid.ClearSelection();
            }
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public void OnOpening(Object pSender, System.ComponentModel.CancelEventArgs pArguments) {
        try {
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Writes the window state and, when not maximized, the size into the options document under
    /// Options/WndAddPacket. The constructor reads the same three attributes back, and it creates
    /// the element when it is missing, so once the window is built these lookups find it.
    /// </summary>
    public void OnResize(Object pSender, EventArgs pArguments) {
        try {
            bool bMaximized = (this.WindowState == FormWindowState.Maximized ? true : false);
            // If the Options/WndAddPacket element is missing, the XmlNode indexer returns null and
            // this line throws. The catch reports it and nothing is saved.
            COptions.m_pOptions["Options"]["WndAddPacket"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
            // Width and height are stored only while not maximized. This keeps the saved size as
            // the restored size, and maximizing does not overwrite it.
            if(!bMaximized) {
                COptions.m_pOptions["Options"]["WndAddPacket"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
                COptions.m_pOptions["Options"]["WndAddPacket"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
            }
            // Options are saved every time this handler runs, so each resize event writes them.
            COptions.SaveOptions();
            return;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// ReleaseResources runs only on explicit disposal, and the finally makes base.Dispose(true)
    /// run even if ReleaseResources throws. Disposal from the finalizer goes straight to the base.
    /// </summary>
    protected override void Dispose(bool bDisposing) {
        if(bDisposing) {
            try {
                ReleaseResources();
            } finally {
                base.Dispose(true);
            }
        } else {
            base.Dispose(false);
        }
    }
    private void ReleaseResources() {
        try {
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The production order window: the header (company, source office and storage where the
    /// materials are spent and the products made, target office and storage, date and time,
    /// type, notice) and the three lists of m_pTargets: the products made, the materials spent by
    /// the products' normatives (worked out from the products) and the other items spent.
    /// </summary>
    public CWndAddPacket() {
        // Decides whether the finally disposes the form. The early return and the catch both set
        // it to true, so base.Dispose(true) runs only when neither the try nor the catch
        // completes, for example when the error reporting itself throws.
        bool bBuilt = false;
        try {
            // A second construction returns at once; the window in use stays m_pInstance.
            if(m_pInstance != null) {
                bBuilt = true;
                return;
            }
            // Stored before the rest of the build, so the Instance getter and any later
            // constructor call see this window.
            m_pInstance = this;

            // The default size, replaced by the saved width and height when both attributes are
            // present.
            this.Size = new System.Drawing.Size(900, 640);
            this.Text = CTranslator.Translate("WndAddPacket_TITLE", "Proizvodni nalog");
            // Options/WndAddPacket is created here when missing, so OnResize later writes into an
            // element that exists.
            XmlElement pOptions = COptions.m_pOptions["Options"]["WndAddPacket"];
            if(pOptions == null) {
                pOptions = COptions.m_pOptions.CreateElement("WndAddPacket");
                COptions.m_pOptions["Options"].AppendChild(pOptions);
            }
            // An empty attribute means nothing was saved. Both must be present: a saved width
            // without a height leaves the 900 by 640 default.
            if(pOptions.GetAttribute("iWidth") != "" && pOptions.GetAttribute("iHeight") != "") {
                this.Size = new System.Drawing.Size((int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth")), (int)CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight")));
            }
            // The window opens maximized only when bMaximized is present and parses to true.
            if(pOptions.GetAttribute("bMaximized") != "" && (bool)CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized"))) {
                this.WindowState = FormWindowState.Maximized;
            }
            // OnLoad and OnShown do the setup for each display. OnKeyDown handles Return, F3, F4,
            // F5, F12 and Escape.
            this.Load += new EventHandler(OnLoad);
            this.Shown += new EventHandler(OnShown);
            this.KeyDown += new KeyEventHandler(OnKeyDown);

            // Markup for a fixed 110px bold label cell, reused for every header label so that the
            // input cells line up.
            string sLabel = "<td width=\"110px\" style=\"font-size: 11px; font-weight: bold; padding-right: 10px;\">";
            string sTargets = "";
            // Builds one bordered column per target: a title row, an entry row of search, amount
            // and unit cells, the grid cell and a sum row. For SpentByItems (2) the ids become
            // pItemSearch[2], pAmount[2], pUnit[2], pDataGrid[2] and pSumAmount[2], and only that
            // column gets the extra pSumAmountTotal[2] row.
            foreach(TargetType iType in new TargetType[] { TargetType.Made, TargetType.SpentByItems, TargetType.SpentOther }) {
                int i = (int)iType;
                // Translated titles pass through CXml.Escape because they are placed inside the
                // markup string.
                string sTitle = iType == TargetType.Made ? CTranslator.Translate("WndAddPacket_MADE", "Proizvedeno") : iType == TargetType.SpentByItems ? CTranslator.Translate("WndAddPacket_SPENTBYITEMS", "Porabljeno po normativih") : CTranslator.Translate("WndAddPacket_SPENTOTHER", "Ostala poraba");
                sTargets +=
                    "<td width=\"33%\" style=\"border: 1px solid #808080\">" +
                        "<table cellspacing=\"2px\">" +
                            "<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold;\">" + CXml.Escape(sTitle) + "</td></tr>" +
                            "<tr height=\"22px\">" +
                                "<td width=\"*\" id=\"pItemSearch[" + i + "]\"></td>" +
                                "<td width=\"70px\" id=\"pAmount[" + i + "]\"></td>" +
                                "<td width=\"40px\" id=\"pUnit[" + i + "]\"></td>" +
                            "</tr>" +
                            "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid[" + i + "]\"></td></tr>" +
                            "<tr height=\"20px\">" +
                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndAddPacket_SUMAMOUNT", "Skupaj količina")) + "</td>" +
                                "<td width=\"100px\" id=\"pSumAmount[" + i + "]\"></td>" +
                            "</tr>" +
                            (iType == TargetType.SpentByItems ?
                            "<tr height=\"20px\">" +
                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("WndAddPacket_SUMAMOUNTTOTAL", "Skupaj porabljeno")) + "</td>" +
                                "<td width=\"100px\" id=\"pSumAmountTotal[" + i + "]\"></td>" +
                            "</tr>" : "") +
                        "</table>" +
                    "</td>";
            }
            // The markup has a row of three header boxes (the places, the date, time, type and
            // notice, and the import controls) above the three target columns, with a shortcut bar
            // at the bottom. Each cell with an id becomes a container that the following lines
            // fill with controls.
            m_pLayout = new CPanel();
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" style=\"padding: 2px\">" +
                            "<table cellpadding=\"2px\" cellspacing=\"2px\">" +
                                "<tr height=\"120px\">" +
                                    "<td width=\"34%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_COMPANY", "Podjetje")) + "</td><td width=\"*\" id=\"pCompany\"></td></tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_OFFICE", "Poslovalnica")) + "</td><td width=\"*\" id=\"pSourceOffice\"></td></tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_STORAGE", "Skladišče")) + "</td><td width=\"*\" id=\"pSourceStorage\"></td></tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_TARGETOFFICE", "Ciljna poslovalnica")) + "</td><td width=\"*\" id=\"pTargetOffice\"></td></tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_TARGETSTORAGE", "Ciljno skladišče")) + "</td><td width=\"*\" id=\"pTargetStorage\"></td></tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "<td width=\"33%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_DATE", "Datum")) + "</td><td width=\"*\" id=\"pCreated\"></td></tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_TIME", "Ura")) + "</td>" +
                                                "<td width=\"40px\" id=\"pCreatedTimeHour\"></td><td width=\"40px\" id=\"pCreatedTimeMinute\"></td><td width=\"40px\" id=\"pCreatedTimeSecond\"></td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_TYPE", "Vrsta")) + "</td><td width=\"*\" id=\"pPacketType\"></td></tr>" +
                                            "<tr height=\"*\">" + sLabel + CXml.Escape(CTranslator.Translate("WndAddPacket_NOTICE", "Opombe")) + "</td><td width=\"*\" id=\"pNotice\"></td></tr>" +
                                        "</table>" +
                                    "</td>" +
                                    "<td width=\"33%\" style=\"border: 1px solid #808080\" bgcolor=\"#FCD1C0\">" +
                                        "<table>" +
                                            "<tr height=\"24px\"><td width=\"*\" id=\"pImportSaleByNormatives\"></td></tr>" +
                                            "<tr height=\"24px\"><td width=\"*\" id=\"pImportErrorsByNormatives\"></td></tr>" +
                                            "<tr height=\"22px\"><td width=\"*\" id=\"pImportSaleByNormativesPeriod\"></td></tr>" +
                                            "<tr height=\"22px\"><td width=\"50%\" id=\"pFromDate\"></td><td width=\"50%\" id=\"pToDate\"></td></tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"*\">" + sTargets + "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"30px\">" +
                        "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcuts\"></td>" +
                    "</tr>" +
                "</table>");
            this.Controls.Add(m_pLayout);

            // The shortcut buttons are laid out left to right in the bottom bar. AddShortcutButton
            // receives each key and its caption, and only the F12 button has m_bSelectable set.
            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
            AddShortcutButton(pShortcuts, Keys.F3, CTranslator.Translate("WndAddPacket_FINISHITEM", "zaključi art."));
            AddShortcutButton(pShortcuts, Keys.F4, CTranslator.Translate("WndAddPacket_DELETEITEM", "briši art."));
            AddShortcutButton(pShortcuts, Keys.F5, CTranslator.Translate("WndAddPacket_NORMATIVES", "proizvodi"));
            AddShortcutButton(pShortcuts, Keys.F12, CTranslator.Translate("WndAddPacket_CONFIRM", "potrdi")).m_bSelectable = true;

            // Company, source office and target office report changes to OnValueChanged, which
            // refills the lists that depend on them. The two storage combos get no handler because
            // no other list is filtered by them.
            m_pCompany = new CComboBox();
            m_pLayout["pCompany"].Controls.Add(m_pCompany);
            m_pCompany.ValueChanged += new EventHandler(OnValueChanged);
            m_pSourceOffice = new CComboBox();
            m_pLayout["pSourceOffice"].Controls.Add(m_pSourceOffice);
            m_pSourceOffice.ValueChanged += new EventHandler(OnValueChanged);
            m_pSourceStorage = new CComboBox();
            m_pLayout["pSourceStorage"].Controls.Add(m_pSourceStorage);
            m_pTargetOffice = new CComboBox();
            m_pLayout["pTargetOffice"].Controls.Add(m_pTargetOffice);
            m_pTargetOffice.ValueChanged += new EventHandler(OnValueChanged);
            m_pTargetStorage = new CComboBox();
            m_pLayout["pTargetStorage"].Controls.Add(m_pTargetStorage);
            m_pCreated = new CDateTimePicker();
            m_pLayout["pCreated"].Controls.Add(m_pCreated);
            // Typed as int so that UpdateDocument can test m_pValue with "is int". Any other
            // content counts as 0 there.
            m_pCreatedTimeHour = new CTextBox(typeof(int));
            m_pLayout["pCreatedTimeHour"].Controls.Add(m_pCreatedTimeHour);
            m_pCreatedTimeMinute = new CTextBox(typeof(int));
            m_pLayout["pCreatedTimeMinute"].Controls.Add(m_pCreatedTimeMinute);
            m_pCreatedTimeSecond = new CTextBox(typeof(int));
            m_pLayout["pCreatedTimeSecond"].Controls.Add(m_pCreatedTimeSecond);
            m_pPacketType = new CComboBox();
            m_pPacketType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddPacket_TYPEPRODUCTION", "Proizvodnja")));
            m_pLayout["pPacketType"].Controls.Add(m_pPacketType);
            // Multiline notice, sent as sNotice. InitializeDocument turns an empty attribute back
            // into null.
            m_pNotice = new CTextBox(typeof(string));
            m_pNotice.Multiline = true;
            m_pNotice.Height = 40;
            m_pLayout["pNotice"].Controls.Add(m_pNotice);
            // Importing the sale or the errors of a period by the normatives of the items sold is
            // not part of this window's build; the buttons are shown disabled.
            m_pImportSaleByNormatives = new CButton();
            m_pImportSaleByNormatives.Text = CTranslator.Translate("WndAddPacket_IMPORTSALE", "Uvozi prodajo po normativih");
            m_pImportSaleByNormatives.Enabled = false;
            m_pLayout["pImportSaleByNormatives"].Controls.Add(m_pImportSaleByNormatives);
            m_pImportErrorsByNormatives = new CButton();
            m_pImportErrorsByNormatives.Text = CTranslator.Translate("WndAddPacket_IMPORTERRORS", "Uvozi napake po normativih");
            m_pImportErrorsByNormatives.Enabled = false;
            m_pLayout["pImportErrorsByNormatives"].Controls.Add(m_pImportErrorsByNormatives);
            m_pImportSaleByNormativesPeriod = new CCheckBox();
            m_pImportSaleByNormativesPeriod.Text = CTranslator.Translate("WndAddPacket_PERIOD", "Obdobje");
            m_pImportSaleByNormativesPeriod.Enabled = false;
            m_pLayout["pImportSaleByNormativesPeriod"].Controls.Add(m_pImportSaleByNormativesPeriod);
            m_pFromDate = new CDateTimePicker();
            m_pFromDate.Enabled = false;
            m_pLayout["pFromDate"].Controls.Add(m_pFromDate);
            m_pToDate = new CDateTimePicker();
            m_pToDate.Enabled = false;
            m_pLayout["pToDate"].Controls.Add(m_pToDate);

            // A single menu is created here and given to all three grids in the loop below.
            m_pMenu = new ContextMenuStrip();
            m_pMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);

            // Creates and registers the three targets. m_pTargets gets its entries only here, and
            // OnLoad and the other handlers rely on them.
            foreach(TargetType iType in new TargetType[] { TargetType.Made, TargetType.SpentByItems, TargetType.SpentOther }) {
                int i = (int)iType;
                Target pTarget = new Target();
                pTarget.m_pDataGrid = new CDataGridView();
                pTarget.m_pDataGrid.Dock = DockStyle.Fill;
                pTarget.m_pDataGrid.AllowUserToAddRows = false;
                pTarget.m_pDataGrid.AllowUserToDeleteRows = false;
                pTarget.m_pDataGrid.AllowUserToResizeRows = false;
                // The grids are read-only, and the user cannot add or delete rows in them
                // directly. Rows change only through FinishItem, DeleteItem, InitializeNormatives,
                // InitializeDocument and InitializeScreen.
                pTarget.m_pDataGrid.ReadOnly = true;
                pTarget.m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
                pTarget.m_pDataGrid.LostFocus += new EventHandler(OnLostFocus);
                pTarget.m_pDataGrid.ContextMenuStrip = m_pMenu;
                pTarget.m_pMenu = m_pMenu;
                m_pLayout["pDataGrid[" + i + "]"].Controls.Add(pTarget.m_pDataGrid);
                // The column order iItem, sCipher, sTitle, iAmount, sUnit must match the
                // positional Rows.Add calls elsewhere, which pass their values in that order. The
                // hidden iItem column holds the item id that InitializeScreen matches and
                // UpdateDocument sends.
                CDataGridViewTextBoxColumn pColumnItem = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
                pColumnItem.Visible = false;
                pTarget.m_pDataGrid.Columns.Add(pColumnItem);
                CDataGridViewTextBoxColumn pColumnCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("WndAddPacket_CIPHER", "Šifra"), typeof(string), null);
                pColumnCipher.m_bMarked = true;
                pColumnCipher.Width = 70;
                pTarget.m_pDataGrid.Columns.Add(pColumnCipher);
                pTarget.m_pDataGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddPacket_ITEM", "Artikel"), typeof(string), null));
                // A decimal column formatted N4. SumAmount and InitializeScreen add only cells
                // that hold a decimal.
                CDataGridViewTextBoxColumn pColumnAmount = new CDataGridViewTextBoxColumn("iAmount", CTranslator.Translate("WndAddPacket_AMOUNT", "Količina"), typeof(decimal), "N4");
                pColumnAmount.Width = 70;
                pTarget.m_pDataGrid.Columns.Add(pColumnAmount);
                CDataGridViewTextBoxColumn pColumnUnit = new CDataGridViewTextBoxColumn("sUnit", CTranslator.Translate("WndAddPacket_UNIT", "Enota"), typeof(string), null);
                pColumnUnit.Width = 40;
                pTarget.m_pDataGrid.Columns.Add(pColumnUnit);
                // When this box's text changes, OnValueChanged drops the chosen item, and Return
                // in this box opens the item selector.
                pTarget.m_pItemSearch = new CTextBox(typeof(string));
                pTarget.m_pItemSearch.m_bSelectAll = true;
                pTarget.m_pItemSearch.ValueChanged += new EventHandler(OnValueChanged);
                m_pLayout["pItemSearch[" + i + "]"].Controls.Add(pTarget.m_pItemSearch);
                // The amount entry is typed decimal, and FinishItem checks for a decimal before
                // accepting it.
                pTarget.m_pAmount = new CTextBox(typeof(decimal));
                pTarget.m_pAmount.m_sFormat = "N4";
                m_pLayout["pAmount[" + i + "]"].Controls.Add(pTarget.m_pAmount);
                pTarget.m_pUnit = new CLabel();
                m_pLayout["pUnit[" + i + "]"].Controls.Add(pTarget.m_pUnit);
                // The materials spent by normatives follow from the products; they are not entered.
                if(iType == TargetType.SpentByItems) {
                    pTarget.m_pItemSearch.Enabled = false;
                    pTarget.m_pAmount.Enabled = false;
                }
                m_pTargets[iType] = pTarget;
            }
            bBuilt = true;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            bBuilt = true;
        } finally {
            if(!bBuilt) {
                base.Dispose(true);
            }
        }
    }
    /// <summary>
    /// Refills a combo with the sRow elements of an sCommand response, each entry valued by the int
    /// in attribute sKey and labelled by sTitle. When sFilter is given but pFilter is null, no
    /// request is sent and the combo stays empty. Otherwise the filter value is sent as attribute
    /// sFilter, for example GetOffices with iCompany.
    /// </summary>
    private void FillComboBox(CComboBox pComboBox, string sCommand, string sRow, string sKey, string sFilter, object pFilter) {
        try {
            object pPrevious = pComboBox.m_pValue;
            bool bEventsDisabled = pComboBox.m_bEventsDisabled;
            // Events stay off while the list is rebuilt and the earlier value is put back, so
            // clearing the items does not send ValueChanged to OnValueChanged and start further
            // refills. The caller's own setting of the flag is restored at the end.
            pComboBox.m_bEventsDisabled = true;
            pComboBox.Items.Clear();
            if(sFilter == null || pFilter != null) {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement(sCommand));
                if(sFilter != null) {
                    pRequest["Packet"][sCommand].SetAttribute(sFilter, CXml.ObjToXml(pFilter));
                }
                CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if(pResponse != null) {
                    foreach(XmlNode pNode in pResponse["Packet"].ChildNodes) {
                        // Text nodes and elements with other names in the response are skipped.
                        if(pNode is XmlElement && pNode.Name == sRow) {
                            pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), ((XmlElement)pNode).GetAttribute(sKey)), ((XmlElement)pNode).GetAttribute("sTitle")));
                        }
                    }
                }
            }
            pComboBox.m_pValue = pPrevious;
            pComboBox.m_bEventsDisabled = bEventsDisabled;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The companies (GetCompanies).
    /// </summary>
    public void InitializeCompanies() {
        try {
            FillComboBox(m_pCompany, "GetCompanies", "Company", "iCompany", null, null);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The offices of the chosen company, for the source and the target office.
    /// </summary>
    public void InitializeOffices() {
        try {
            // Both office lists use the same company filter, so with no company chosen both stay
            // empty.
            FillComboBox(m_pSourceOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue);
            FillComboBox(m_pTargetOffice, "GetOffices", "Office", "iOffice", "iCompany", m_pCompany.m_pValue);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The storages of the source office.
    /// </summary>
    public void InitializeSourceStorages() {
        try {
            FillComboBox(m_pSourceStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pSourceOffice.m_pValue);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The storages of the target office.
    /// </summary>
    public void InitializeTargetStorages() {
        try {
            FillComboBox(m_pTargetStorage, "GetStorages", "Storage", "iStorage", "iOffice", m_pTargetOffice.m_pValue);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The item (GetItems) with its Normative children, or null.
    /// </summary>
    private static XmlElement GetItem(ValueType iItem) {
        try {
            // A null id returns null without a request, and InitializeItem relies on this to clear
            // a target.
            if(iItem == null) {
                return null;
            }
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetItems"));
            pRequest["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(iItem));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Takes the first Item child of Packet, and a response without one yields null.
            return pResponse == null ? null : pResponse["Packet"]["Item"];
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            return null;
        }
    }
    /// <summary>
    /// Sets the item of a target's entry fields: its title in the search box, its unit, and the
    /// item kept in the search box's Tag until F3 puts it into the list. Null clears them.
    /// </summary>
    private void InitializeItem(Target pTarget, ValueType iItem) {
        try {
            XmlElement pItem = GetItem(iItem);
            // m_iItem is set only when the lookup found the item, so an id with no server record
            // leaves the target with no chosen item.
            pTarget.m_iItem = pItem == null ? null : iItem;
            pTarget.m_pItemSearch.Tag = pItem;
            // Events are off while the title is written, because a ValueChanged from this text
            // would reach OnValueChanged and set m_iItem back to null.
            pTarget.m_pItemSearch.m_bEventsDisabled = true;
            pTarget.m_pItemSearch.m_pValue = pItem == null ? null : pItem.GetAttribute("sTitle");
            pTarget.m_pItemSearch.m_bEventsDisabled = false;
            ((Label)pTarget.m_pUnit).Text = pItem == null ? null : pItem.GetAttribute("sUnit");
            // The amount is cleared only when the item is cleared, so choosing a different item
            // keeps an amount already typed.
            if(pItem == null) {
                pTarget.m_pAmount.m_pValue = null;
            }
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The other spent item (SpentOther) of the entry fields; null clears it.
    /// </summary>
    public void InitializeSpentItem(ValueType iItem) {
        try {
            InitializeItem(m_pTargets[TargetType.SpentOther], iItem);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Reads the production order m_iComputer/m_iSequence (GetDocuments) into the header and the
    /// three lists (its Item children by iTargetType). A new order starts with the workstation's
    /// company, office and storage.
    /// </summary>
    public void InitializeDocument() {
        try {
            if(m_iComputer == null || m_iSequence == null) {
                return;
            }
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetDocuments"));
            pRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
            pRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            if(pResponse == null || pResponse["Packet"]["Document"] == null) {
                return;
            }
            XmlElement pDocument = pResponse["Packet"]["Document"];
            // The company is set before InitializeOffices so that the fill uses the stored
            // company, and each office before its storage fill. Otherwise the lists would be built
            // for the earlier values and could lack the stored office or storage ids.
            m_pCompany.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iCompany"));
            InitializeOffices();
            m_pSourceOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iOffice"));
            m_pTargetOffice.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetOffice"));
            InitializeSourceStorages();
            InitializeTargetStorages();
            m_pSourceStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iStorage"));
            m_pTargetStorage.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iTargetStorage"));
            // The picker gets the full value and the three boxes get its hour, minute and second,
            // which UpdateDocument joins again.
            if(pDocument.GetAttribute("pCreated") != "") {
                DateTime pCreated = (DateTime)CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
                m_pCreated.Value = pCreated;
                m_pCreatedTimeHour.m_pValue = pCreated.Hour;
                m_pCreatedTimeMinute.m_pValue = pCreated.Minute;
                m_pCreatedTimeSecond.m_pValue = pCreated.Second;
            }
            if(pDocument.GetAttribute("iPacketType") != "") {
                m_pPacketType.m_pValue = CXml.XmlToObj(typeof(int), pDocument.GetAttribute("iPacketType"));
            }
            // An empty sNotice becomes null, the same value OnLoad sets when it clears the notice.
            m_pNotice.m_pValue = pDocument.GetAttribute("sNotice") == "" ? null : pDocument.GetAttribute("sNotice");
            foreach(XmlNode pNode in pDocument.ChildNodes) {
                XmlElement pItem = pNode as XmlElement;
                // Only Item elements with an iTargetType are read. A type that has no target, such
                // as -1, is skipped just below.
                if(pItem == null || pItem.Name != "Item" || pItem.GetAttribute("iTargetType") == "") {
                    continue;
                }
                // The int is cast to the enum without a range check, and the ContainsKey test that
                // follows filters out unknown values.
                TargetType iType = (TargetType)(int)CXml.XmlToObj(typeof(int), pItem.GetAttribute("iTargetType"));
                if(!m_pTargets.ContainsKey(iType)) {
                    continue;
                }
                ValueType iItem = CXml.XmlToObj(typeof(int), pItem.GetAttribute("iItem")) as ValueType;
                // The values follow the grid's column order. Rows.Add returns the new row's index,
                // which is used to fetch the row.
                DataGridViewRow pRow = m_pTargets[iType].m_pDataGrid.Rows[m_pTargets[iType].m_pDataGrid.Rows.Add(iItem, pItem.GetAttribute("sCipher"), pItem.GetAttribute("sTitle"), CXml.XmlToObj(typeof(decimal), pItem.GetAttribute("iAmount")), pItem.GetAttribute("sUnit"))];
                // A product keeps its item with the normatives, from which the spent materials follow.
                if(iType == TargetType.Made) {
                    // Each product row sends one GetItems request here, so that InitializeScreen
                    // has the normatives in the row's Tag.
                    pRow.Tag = GetItem(iItem);
                }
            }
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// The lists' context menu: deleting the current row of an entered list.
    /// </summary>
    public void InitializeMenu() {
        try {
            // OnLoad calls this on every load, so the entry is added only the first time.
            if(m_pMenu.Items["DeleteItem"] != null) {
                return;
            }
            CToolStripMenuItem pMenuItem_DeleteItem = new CToolStripMenuItem();
            pMenuItem_DeleteItem.Name = "DeleteItem";
            pMenuItem_DeleteItem.Text = CTranslator.Translate("WndAddPacket_DELETEITEMMENU", "Briši artikel");
            // OnSubmit finds this item again by its Name and compares it with the sender.
            pMenuItem_DeleteItem.Submit += new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pMenuItem_DeleteItem);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Works out the materials spent by the products' normatives (amount × normative, summed by
    /// material) and shows the sums of the three lists.
    /// </summary>
    public void InitializeScreen() {
        try {
            List<TNormative> aNormatives = new List<TNormative>();
            // A product row without item XML in its Tag adds nothing. A non-decimal amount counts
            // as 0, so such a row multiplies its normatives to zero.
            foreach(DataGridViewRow pRow in m_pTargets[TargetType.Made].m_pDataGrid.Rows) {
                TNormative pNormative = new TNormative();
                pNormative.m_pXmlItem = pRow.Tag as XmlElement;
                pNormative.m_iAmount = pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0;
                if(pNormative.m_pXmlItem != null) {
                    aNormatives.Add(pNormative);
                }
            }
            CDataGridView pSpent = m_pTargets[TargetType.SpentByItems].m_pDataGrid;
            // SpentByItems is cleared and rebuilt in full on each call, so its rows follow the
            // current products.
            pSpent.Rows.Clear();
            foreach(TNormative pNormative in aNormatives) {
                foreach(XmlNode pNode in pNormative.m_pXmlItem.ChildNodes) {
                    XmlElement pMaterial = pNode as XmlElement;
                    // Normatives without iItem or iAmount are ignored.
                    if(pMaterial == null || pMaterial.Name != "Normative" || pMaterial.GetAttribute("iItem") == "" || pMaterial.GetAttribute("iAmount") == "") {
                        continue;
                    }
                    object iItem = CXml.XmlToObj(typeof(int), pMaterial.GetAttribute("iItem"));
                    // Worked example: 4 units of a product whose normative lists material 7 at
                    // 0.25 give 4 × 0.25 = 1.0. A second product of 2 units listing material 7 at
                    // 0.5 adds another 1.0, so the single row for material 7 ends at 2.0.
                    decimal iAmount = pNormative.m_iAmount * (decimal)CXml.XmlToObj(typeof(decimal), pMaterial.GetAttribute("iAmount"));
                    DataGridViewRow pFound = null;
                    // Linear search by the boxed int in iItem. Equals compares values, so the same
                    // material from different products merges into one row, and the loop keeps the
                    // last match it finds.
                    foreach(DataGridViewRow pRow in pSpent.Rows) {
                        if(iItem.Equals(pRow.Cells["iItem"].Value)) {
                            pFound = pRow;
                        }
                    }
                    if(pFound == null) {
                        pSpent.Rows.Add(iItem, pMaterial.GetAttribute("sCipher"), pMaterial.GetAttribute("sTitle"), iAmount, pMaterial.GetAttribute("sUnit"));
                    } else {
                        // The cell holds a decimal because this method itself put one there.
                        pFound.Cells["iAmount"].Value = (decimal)pFound.Cells["iAmount"].Value + iAmount;
                    }
                }
            }
            // The SpentByItems total label shows the spent-by-normatives sum plus the other spent
            // items, so 2.0 and 0.5 show as 2.5000 in N4.
            decimal iSumMade = SumAmount(TargetType.Made);
            decimal iSumSpent = SumAmount(TargetType.SpentByItems);
            decimal iSumOther = SumAmount(TargetType.SpentOther);
            ((Label)this.m_pLayout[("pSumAmount[" + 1) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumMade, "N4");
            ((Label)this.m_pLayout[("pSumAmount[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumSpent, "N4");
            ((Label)this.m_pLayout[("pSumAmountTotal[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumSpent + iSumOther, "N4");
            ((Label)this.m_pLayout[("pSumAmount[" + 3) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumOther, "N4");
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// Adds the decimal amounts of all rows in one target's grid and skips cells holding anything
    /// else. Amounts in different units are added as plain numbers. The method has no handler of
    /// its own, so an exception goes to the catch of the calling InitializeScreen.
    /// </summary>
    private decimal SumAmount(TargetType iType) {
        decimal iSum = 0;
        foreach(DataGridViewRow pRow in m_pTargets[iType].m_pDataGrid.Rows) {
            if(pRow.Cells["iAmount"].Value is decimal) {
                iSum += (decimal)pRow.Cells["iAmount"].Value;
            }
        }
        return iSum;
    }
    /// <summary>
    /// Chooses the item of a target in CWndItems, searched by the text typed in its search box.
    /// </summary>
    public void AddItem(Target pTarget) {
        try {
            // CWndItems is the shared selector window. It is given the source office and the
            // current search text, with its events off while the text is copied in.
            CWndItems pItems = CWndItems.Instance;
            pItems.m_iOffice = m_pSourceOffice.m_pValue as ValueType;
            pItems.m_pInput.m_bEventsDisabled = true;
            pItems.m_pInput.m_pValue = pTarget.m_pItemSearch.m_pValue;
            pItems.m_pInput.m_bEventsDisabled = false;
            // Cancelling, or closing with no current row, clears the target's item and amount.
            if(pItems.ShowDialog() != DialogResult.OK || pItems.m_pDataGrid.CurrentRow == null) {
                InitializeItem(pTarget, null);
                return;
            }
            InitializeItem(pTarget, pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType);
            // Focus moves to the amount only when GetItem found the chosen id.
            if(pTarget.m_iItem != null) {
                pTarget.m_pAmount.Focus();
            }
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// F3: the chosen product (or else the chosen other spent item) with its amount becomes a row
    /// of its list; a product's normatives then add to the spent materials.
    /// </summary>
    public void FinishItem() {
        try {
            // The Made entry is used whenever it holds a chosen item; otherwise the entry comes
            // from SpentOther. If neither holds one, the error message is shown and focus goes to
            // Made's search box.
            Target pTarget = m_pTargets[TargetType.Made].m_iItem != null ? m_pTargets[TargetType.Made] : m_pTargets[TargetType.SpentOther];
            XmlElement pItem = pTarget.m_pItemSearch.Tag as XmlElement;
            if(pTarget.m_iItem == null || pItem == null) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                m_pTargets[TargetType.Made].m_pItemSearch.Focus();
                return;
            }
            // The amount must be a positive decimal, so 0 or an empty box is refused and focus
            // returns to the amount.
            if(!(pTarget.m_pAmount.m_pValue is decimal) || (decimal)pTarget.m_pAmount.m_pValue <= 0) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_AMOUNTEMPTY", "Količina ni vnesena."), CDebug.Error);
                pTarget.m_pAmount.Focus();
                return;
            }
            DataGridViewRow pRow = pTarget.m_pDataGrid.Rows[pTarget.m_pDataGrid.Rows.Add(pTarget.m_iItem, pItem.GetAttribute("sCipher"), pItem.GetAttribute("sTitle"), pTarget.m_pAmount.m_pValue, pItem.GetAttribute("sUnit"))];
            // The Tag keeps the item XML with its normatives, and InitializeScreen reads it to
            // compute SpentByItems.
            pRow.Tag = pItem;
            // The entry is cleared after the row is added so the next item can be typed straight
            // away, and InitializeScreen then recomputes the derived rows and sums.
            InitializeItem(pTarget, null);
            InitializeScreen();
            pTarget.m_pItemSearch.Focus();
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// F5: the products are entered in the touch-style CWndNormatives (touch keys of the source
    /// office's touch keyboards); on OK they replace the products made, and the materials of
    /// their normatives follow.
    /// </summary>
    public void InitializeNormatives() {
        try {
            CWndNormatives pNormatives = CWndNormatives.Instance;
            pNormatives.m_iOffice = m_pSourceOffice.m_pValue as ValueType;
            pNormatives.m_aNormatives = new List<CWndNormatives.TNormative>();
            // The current products go to the dialog as item and amount pairs, with a non-decimal
            // amount passed as 0. The (int) cast requires each product row's iItem cell to hold an
            // int.
            foreach(DataGridViewRow pRow in m_pTargets[TargetType.Made].m_pDataGrid.Rows) {
                CWndNormatives.TNormative pNormative = new CWndNormatives.TNormative();
                pNormative.m_iItem = (int)pRow.Cells["iItem"].Value;
                pNormative.m_iAmount = pRow.Cells["iAmount"].Value is decimal ? (decimal)pRow.Cells["iAmount"].Value : 0;
                pNormatives.m_aNormatives.Add(pNormative);
            }
            // Any result other than OK leaves the products as they were.
            if(pNormatives.ShowDialog() != DialogResult.OK) {
                return;
            }
            CDataGridView pMade = m_pTargets[TargetType.Made].m_pDataGrid;
            // The dialog's list replaces the products rather than adding to them, and items that
            // GetItem cannot find are dropped.
            pMade.Rows.Clear();
            foreach(CWndNormatives.TNormative pNormative in pNormatives.m_aNormatives) {
                XmlElement pItem = GetItem(pNormative.m_iItem);
                if(pItem == null) {
                    continue;
                }
                pMade.Rows[pMade.Rows.Add(pNormative.m_iItem, pItem.GetAttribute("sCipher"), pItem.GetAttribute("sTitle"), pNormative.m_iAmount, pItem.GetAttribute("sUnit"))].Tag = pItem;
            }
            InitializeScreen();
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// F4 / Briši artikel: the current row of the products (or else of the other spent items)
    /// leaves the order.
    /// </summary>
    public void DeleteItem() {
        try {
            // The products grid is used whenever it has a current row, and the SpentOther grid
            // only when it has none. SpentByItems rows are not removed here, because
            // InitializeScreen rebuilds them.
            CDataGridView pGrid = m_pTargets[TargetType.Made].m_pDataGrid.CurrentRow != null ? m_pTargets[TargetType.Made].m_pDataGrid : m_pTargets[TargetType.SpentOther].m_pDataGrid;
            if(pGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                return;
            }
            pGrid.Rows.Remove(pGrid.CurrentRow);
            InitializeScreen();
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    /// <summary>
    /// F12: stores the order as a finished document of type 12 (AddDocument, or UpdateDocument with
    /// its key) with the rows of the three lists as Item children marked by iTargetType (1 made,
    /// 2 spent by normatives, 3 other spent). On success the window closes with OK.
    /// </summary>
    public void UpdateDocument() {
        try {
            // The checks run in order and stop at the first failure, focusing the field concerned:
            // company, source office, source storage, then at least one product row.
            if(m_pCompany.m_pValue == null) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_COMPANYNOTSELECTED", "Podjetje ni izbrano."), CDebug.Error);
                m_pCompany.Focus();
                return;
            }
            if(m_pSourceOffice.m_pValue == null) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_OFFICENOTSELECTED", "Poslovalnica ni izbrana."), CDebug.Error);
                m_pSourceOffice.Focus();
                return;
            }
            if(m_pSourceStorage.m_pValue == null) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
                m_pSourceStorage.Focus();
                return;
            }
            if(m_pTargets[TargetType.Made].m_pDataGrid.Rows.Count == 0) {
                CDebug.Show(CTranslator.Translate("WndAddPacket_NOPRODUCTS", "Ni proizvodov."), CDebug.Error);
                m_pTargets[TargetType.Made].m_pItemSearch.Focus();
                return;
            }
            // Worked example: the picker's date at midnight plus hour 14, minute 5 and second 0
            // gives 14:05:00 that day. A box that does not hold an int counts as 0, and an hour of
            // 25 rolls over into the next day through AddHours.
            DateTime pCreated = m_pCreated.Value.Date.AddHours(m_pCreatedTimeHour.m_pValue is int ? (int)m_pCreatedTimeHour.m_pValue : 0).AddMinutes(m_pCreatedTimeMinute.m_pValue is int ? (int)m_pCreatedTimeMinute.m_pValue : 0).AddSeconds(m_pCreatedTimeSecond.m_pValue is int ? (int)m_pCreatedTimeSecond.m_pValue : 0);
            // A missing value in either key field means a new document.
            bool bAdd = m_iComputer == null || m_iSequence == null;
            CCommunicationDocument pRequest = new CCommunicationDocument();
            XmlElement pDocument = pRequest.CreateElement(bAdd ? "AddDocument" : "UpdateDocument");
            pRequest["Packet"].AppendChild(pDocument);
            if(!bAdd) {
                pDocument.SetAttribute("iComputer", CXml.ObjToXml(m_iComputer));
                pDocument.SetAttribute("iSequence", CXml.ObjToXml(m_iSequence));
            }
            // The fixed values 12 and 3, and bBooked false, are sent with every save.
            pDocument.SetAttribute("iType", CXml.ObjToXml(12));
            pDocument.SetAttribute("iStatus", CXml.ObjToXml(3));
            pDocument.SetAttribute("iCompany", CXml.ObjToXml(m_pCompany.m_pValue));
            pDocument.SetAttribute("iOffice", CXml.ObjToXml(m_pSourceOffice.m_pValue));
            pDocument.SetAttribute("iStorage", CXml.ObjToXml(m_pSourceStorage.m_pValue));
            pDocument.SetAttribute("iTargetOffice", CXml.ObjToXml(m_pTargetOffice.m_pValue));
            pDocument.SetAttribute("iTargetStorage", CXml.ObjToXml(m_pTargetStorage.m_pValue));
            pDocument.SetAttribute("pCreated", CXml.ObjToXml(pCreated));
            // iYear is taken from the combined creation time, not from the clock.
            pDocument.SetAttribute("iYear", CXml.ObjToXml(pCreated.Year));
            pDocument.SetAttribute("iPacketType", CXml.ObjToXml(m_pPacketType.m_pValue));
            pDocument.SetAttribute("sNotice", CXml.ObjToXml(m_pNotice.m_pValue));
            pDocument.SetAttribute("bBooked", CXml.ObjToXml(false));
            // Rows are sent in the order Made, SpentByItems, SpentOther, each as an Item carrying
            // its target number, so that InitializeDocument can place it back in its list.
            foreach(TargetType iType in new TargetType[] { TargetType.Made, TargetType.SpentByItems, TargetType.SpentOther }) {
                foreach(DataGridViewRow pRow in m_pTargets[iType].m_pDataGrid.Rows) {
                    XmlElement pItem = pRequest.CreateElement("Item");
                    pItem.SetAttribute("iTargetType", CXml.ObjToXml((int)iType));
                    pItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
                    pItem.SetAttribute("sCipher", CXml.ObjToXml(pRow.Cells["sCipher"].Value));
                    pItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
                    pItem.SetAttribute("sUnit", CXml.ObjToXml(pRow.Cells["sUnit"].Value));
                    pItem.SetAttribute("iAmount", CXml.ObjToXml(pRow.Cells["iAmount"].Value));
                    pDocument.AppendChild(pItem);
                }
            }
            CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Send has already reported a refused request; the window stays open with the entries.
            if(pResponse == null) {
                return;
            }
            // When the response carries a Document, its key replaces m_iComputer and m_iSequence,
            // so a later save from this window sends UpdateDocument for the same record.
            if(pResponse["Packet"]["Document"] != null) {
                m_iComputer = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iComputer")) as ValueType;
                m_iSequence = CXml.XmlToObj(typeof(int), pResponse["Packet"]["Document"].GetAttribute("iSequence")) as ValueType;
            }
            // Setting DialogResult on a form shown with ShowDialog closes it and returns OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public void OnValueChanged(Object pSender, EventArgs pArguments) {
        try {
            // Changing the company refills both office lists and both storage lists. An office
            // change refills only its own storage list.
            if(pSender == (Object)m_pCompany) {
                InitializeOffices();
                InitializeSourceStorages();
                InitializeTargetStorages();
            } else if(pSender == (Object)m_pSourceOffice) {
                InitializeSourceStorages();
            } else if(pSender == (Object)m_pTargetOffice) {
                InitializeTargetStorages();
            }
            // A changed text in an item search box no longer names the chosen item (Return looks it up).
            foreach(Target pTarget in m_pTargets.Values) {
                if(pSender == (Object)pTarget.m_pItemSearch) {
                    pTarget.m_iItem = null;
                }
            }
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public void OnKeyDown(Object pSender, KeyEventArgs pArguments) {
        try {
            // Keys not listed here pass through unhandled.
            switch(pArguments.KeyCode) {
                case Keys.Return:
                    // Return in an item search box opens the item selector with its text.
                    foreach(Target pTarget in m_pTargets.Values) {
                        // ActiveControl is compared by reference with each search box, and at most
                        // one of them can match.
                        if(ActiveControl == pTarget.m_pItemSearch) {
                            AddItem(pTarget);
                            pArguments.Handled = true;
                        }
                    }
                    break;
                case Keys.F3:
                    FinishItem();
                    pArguments.Handled = true;
                    break;
                case Keys.F4:
                    DeleteItem();
                    pArguments.Handled = true;
                    break;
                case Keys.F5:
                    InitializeNormatives();
                    pArguments.Handled = true;
                    break;
                case Keys.F12:
                    UpdateDocument();
                    pArguments.Handled = true;
                    break;
                case Keys.Escape:
                    // Escape closes a modally shown window with Cancel and sends nothing to the
                    // server.
                    this.DialogResult = DialogResult.Cancel;
                    pArguments.Handled = true;
                    break;
            }
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    public override void OnSubmit(object pSender, EventArgs pArguments) {
        try {
            // Only the DeleteItem entry is handled here. The base handler then runs for every
            // submitted menu item.
            if(pSender == (object)m_pMenu.Items["DeleteItem"]) {
                DeleteItem();
            }
            base.OnSubmit(pSender, pArguments);
        } catch(Exception pException) {
            string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
}
