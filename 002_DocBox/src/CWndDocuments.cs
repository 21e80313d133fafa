using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

//
// This window displays all documents.
//
partial class CWndDocuments : CWindow
{
    /// <summary>
    /// Shared instance, created lazily by Instance.
    /// </summary>
    public static CWndDocuments m_pInstance;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public Timer m_pTimer;
    public CButton m_pSelectAll;
    public CButton m_pUnselectAll;
    public CButton m_pSubmit;
    public CButton m_pCustomInput;
    public CTextBox m_pInput;
    public CDateTimePicker m_pFromDate;
    public CDateTimePicker m_pToDate;
    public CDateTimePicker m_pDate;
    public CTextBox m_pPartnerSearch;
    public ValueType m_iDocumentType;
    /// <summary>
    /// Readonly, so it is cleared on close and never replaced. Callers fill it again before each
    /// use.
    /// </summary>
    public readonly List<int> m_aDocumentTypes;
    public ValueType m_iPartner;
    public bool m_bDisallowMultipleDocuments;
    public bool m_bPeriod;
    public bool m_bAllowCustomInput;
    public List<TDocument> m_aDocuments;
    public ContextMenuStrip m_pMenu;
    /// <summary>
    /// One picked document. A row from the list has m_iComputer and m_iSequence set. A typed number
    /// leaves both null and has only m_sDocument.
    /// </summary>
    public class TDocument
    {
        public TDocument()
        {
        }
        public ValueType m_iComputer;
        public ValueType m_iSequence;
        public string m_sDocument;
    }

    /* ********************************************************************** */
    /* DISPOSE METHODS                                                        */
    /* ********************************************************************** */

    void Dispose()
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            try
            {
                Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        else
        {
            base.Dispose(disposing);
        }
    }

    /* ********************************************************************** */
    /* INITIALIZE METHODS                                                     */
    /* ********************************************************************** */

    public static CWndDocuments Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CWndDocuments();
            }
            catch (Exception pException)
            {
                string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /* ********************************************************************** */
    /* PUBLIC METHODS                                                         */
    /* ********************************************************************** */

    // This method gets called when the window opens.
    //
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            InitializeScreen();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // This method gets called when the window got displayed.
    //
    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // Hides the progress window once this one is on screen.
            CWndProgress.Hide();

            m_pInput.Focus();
            // Puts the cursor after any text already in the input.
            m_pInput.SelectionStart = m_pInput.Text.Length;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // This method gets called when the time interval elapses.
    //
    public void OnTick(object pSender, EventArgs pArgs)
    {
        try
        {
            // Disabled only after the load succeeds. If InitializeDataGrid throws, the timer stays
            // on and tries again on the next tick.
            InitializeDataGrid();
            m_pTimer.Enabled = false;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnSubmit(object pSender, MenuEventArgs pArgs)
    {
        try
        {
            CToolStripMenuItem pItem = pArgs.m_pItem;

            if (pItem.Name == "DisplayInternalNotice")
            {
                // Stores the opposite of the item's current Checked state: checked writes false,
                // unchecked writes true.
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("bDisplayInternalNotice", CXml.ObjToXml(((byte)(pItem.Checked ? 0 : 1)) == 1));
                COptions.SaveOptions();

                // Rebuilds the screen and the grid so the new setting takes effect right away.
                InitializeScreen();
                InitializeDataGrid();
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            // The branches are independent. Unless a branch returns, base.OnSubmit runs
            // afterwards.
            if (pSender == m_pSubmit)
                Submit();

            if (pSender == m_pCustomInput)
            {
                if (!m_bAllowCustomInput)
                    return;

                // CWndInput is shared, so it is reset and then set up for a single-line string
                // with no caps lock.
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_bEnterSubmit = true;
                CWndInput.Instance.m_pType = typeof(string);
                CWndInput.Instance.m_bMultiLine = false;
                CWndInput.Instance.m_pValue = null;
                CWndInput.Instance.m_bCapsLock = false;
                CWndInput.Instance.m_sDescription = CTranslator.Translate("WndDocuments" + "_" + "53A88E02", "Vnesite številko dokumenta");

                if (CWndInput.Instance.ShowDialog() != DialogResult.OK)
                    return;

                string sNumber = CWndInput.Instance.m_pValue as string;
                // Only non-empty input is trimmed. For example, " 123 " becomes "123", and "   "
                // becomes "" and is rejected below.
                if ((sNumber != null) && !sNumber.Equals(""))
                    sNumber = sNumber.Trim();

                if ((sNumber == null) || sNumber.Equals(""))
                {
                    CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "53A88E29", "Napačen vnos."), CDebug.Error);
                    return;
                }

                // Replaces any earlier selection with exactly this one typed document.
                m_aDocuments = new List<TDocument>();
                TDocument pDocument = new TDocument();
                pDocument.m_iComputer = null;
                pDocument.m_iSequence = null;
                pDocument.m_sDocument = sNumber;
                m_aDocuments.Add(pDocument);

                DialogResult = DialogResult.OK;
            }

            if ((pSender == m_pSelectAll) || (pSender == m_pUnselectAll))
            {
				if (m_pDataGrid.Rows.Count == 0)
				{
					CDebug.Show(CTranslator.Translate("WndDocuments" + "_" + "535A6B61", "Ni dokumentov."), CDebug.Error);
					return;
				}

				// Moving the current cell off the bCollect column ends any edit there, so the
				// checkbox editor cannot override the values written below.
				if ((m_pDataGrid.CurrentCell != null) && (m_pDataGrid.CurrentCell.ColumnIndex == m_pDataGrid.Columns["bCollect"].Index))
					m_pDataGrid.CurrentCell = m_pDataGrid["sDocument", m_pDataGrid.CurrentCell.RowIndex];

                bool bCollect = false;
                if (pSender == m_pSelectAll)
                    bCollect = true;
                else if (pSender == m_pUnselectAll)
                    bCollect = false;

                // Sets every row, not only the visible or filtered ones.
                for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
                {
                    DataGridViewRow pRow = m_pDataGrid.Rows[i];
                    pRow.Cells["bCollect"].Value = bCollect;
                }
            }

            base.OnSubmit(pSender, pArgs);
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // This method gets called when the window is closing.
    //
    public void OnClosing(object pSender, System.ComponentModel.CancelEventArgs pArgs)
    {
        try
        {
            // Resets the caller's options to their defaults when closing. Callers of the shared
            // instance have to set them again before each show.
            m_bDisallowMultipleDocuments = false;
            m_bPeriod = true;
            m_bAllowCustomInput = false;
            m_aDocumentTypes.Clear();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // This method gets called when the window resized.
    //
    public void OnResize(object pSender, EventArgs pArgs)
    {
        try
        {
            bool bMaximized = WindowState == FormWindowState.Maximized;
            COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

            // The size is saved only when not maximized, so the stored size stays the normal
            // window size to restore to.
            if (!bMaximized)
            {
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
                COptions.m_pOptions["Options"]["WndDocuments"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
            }

            COptions.SaveOptions();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
