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

    public class Target {
        public CDataGridView m_pDataGrid;
        public System.ValueType m_iItem;
        public CTextBox m_pItemSearch;
        public CTextBox m_pAmount;
        public CLabel m_pUnit;
        public System.ValueType m_iLinkedDocumentItem;
        public System.ValueType m_iLinkedItem;
        public ContextMenuStrip m_pMenu;
    }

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

    public enum TargetType {
        SpentOther = 3,
        SpentByItems = 2,
        Made = 1,
        Unknown = -1
    }

    public static CWndAddPacket m_pInstance;
    public ValueType m_iComputer = null;
    public ValueType m_iSequence = null;
    /// <summary>
    /// readonly fixes only the dictionary reference, not its contents. OnLoad and the focus
    /// handlers expect entries for Made, SpentByItems and SpentOther.
    /// </summary>
    public readonly Dictionary<CWndAddPacket.TargetType, CWndAddPacket.Target> m_pTargets = new Dictionary<TargetType, Target>();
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
    public ContextMenuStrip m_pMenu;
    public CComboBox m_pPacketType;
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
            CCommunicationDocument pOut = new CCommunicationDocument();
            pOut["Packet"].AppendChild(pOut.CreateElement("DeleteDocument"));
            pOut["Packet"]["DeleteDocument"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            pOut["Packet"]["DeleteDocument"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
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
    public void OnLoad(Object pSender, EventArgs pArguments) {
        try {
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
            decimal iSumSpent = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 1) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumSpent, "N4");
            decimal iSumMade = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumMade, "N4");
            decimal iSumTotal = 0;
            ((Label)this.m_pLayout[("pSumAmountTotal[" + 2) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iSumTotal, "N4");
            decimal iDifference = 0;
            ((Label)this.m_pLayout[("pSumAmount[" + 3) + "]"].Label).Text = CCommon.PRICE_ROUNDSTR(iDifference, "N4");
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
            this.InitializeCompanies();
            this.InitializeOffices();
            this.InitializeSourceStorages();
            this.InitializeTargetStorages();
            this.InitializeDocument();
            this.InitializeMenu();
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
}
