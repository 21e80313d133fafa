/*
 * Builds a cash-register grid page with a shortcut bar above it holding one button. The grid has a
 * hidden integer id column, a read-only title column and two editable check columns. The first
 * constructor run stores the page in the static m_pInstance, and Instance hands that object out,
 * building it on first access. The constructor, Instance, InitializeButtons and OnDispose catch
 * any exception and report the message and both stack traces through CDebug instead of letting it
 * escape.
 */
using System;
using System.IO.Ports;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.JScript;
using System.Management;
using System.Timers;
using System.Drawing;

class CPageExportCashiers : CPage
{
    /// <summary>
    /// Set by the first constructor run, and read and lazily filled by Instance.
    /// </summary>
    public static CPageExportCashiers m_pInstance;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CButton m_pProcessTransactions;

    public CPageExportCashiers()
        : base()
    {
        try
        {
            // Only the first page built lays itself out; a later construction returns here and
            // leaves its own fields null.
            if (m_pInstance != null)
            {
                return;
            }

            m_pInstance = this;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PageExportCashiers" + "_" + "53068F65", "Zunanja blagajna");

            this.m_pLayout = new CPanel();
            // Each td id, here pDataGrid, names a cell that the layout indexer returns so controls
            // can be added to it.
            this.m_pLayout.Initialize("<table><tr height=\"*\"><td id=\"pDataGrid\" width=\"*\"></td></tr></table>");
            this.Controls.Add(this.m_pLayout);

            // m_pShortcutsContainer is not declared in this class; it gets a single filling cell,
            // and the flow panel in that cell holds the shortcut buttons.
            this.m_pShortcutsContainer = new CPanel();
            this.m_pShortcutsContainer.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");

            System.Windows.Forms.FlowLayoutPanel pShortcuts = new System.Windows.Forms.FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            this.m_pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // AddShortcutButton gets null as its second argument.
            this.m_pProcessTransactions = CWndManager.Instance.AddShortcutButton(pShortcuts, null, CTranslator.Translate("PageExportCashiers" + "_" + "5307DF3C", "zaženi prenos"));

            this.m_pDataGrid = new CDataGridView();
            this.m_pDataGrid.AllowUserToAddRows = false;
            this.m_pDataGrid.AllowUserToDeleteRows = false;
            this.m_pDataGrid.AllowUserToResizeRows = false;
            // The grid as a whole stays editable so the two check columns can be ticked, while the
            // title column sets ReadOnly on itself.
            this.m_pDataGrid.ReadOnly = false;
            this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
            {
                // The register id is carried in every row but not shown.
                CDataGridViewTextBoxColumn iCashier = new CDataGridViewTextBoxColumn("iCashier", "iCashier", typeof(Int32), null);
                iCashier.Visible = false;

                this.m_pDataGrid.Columns.Add(iCashier);
            }
            {
                CDataGridViewTextBoxColumn sTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageExportCashiers" + "_" + "53068F84", "Blagajna"), typeof(string), null);
                sTitle.Width = 160;
                sTitle.ReadOnly = true;

                this.m_pDataGrid.Columns.Add(sTitle);
            }
            {
                CDataGridViewCheckBoxColumn bExportRegistry = new CDataGridViewCheckBoxColumn("bExportRegistry", CTranslator.Translate("PageExportCashiers" + "_" + "5307DEB6", "Izvoz šifrantov"));
                bExportRegistry.Width = 100;
                bExportRegistry.ReadOnly = false;

                this.m_pDataGrid.Columns.Add(bExportRegistry);
            }
            {
                CDataGridViewCheckBoxColumn bImportDocuments = new CDataGridViewCheckBoxColumn("bImportDocuments", CTranslator.Translate("PageExportCashiers" + "_" + "5307DED1", "Uvoz dokumentov"));
                bImportDocuments.Width = 100;
                bImportDocuments.ReadOnly = false;

                this.m_pDataGrid.Columns.Add(bImportDocuments);
            }
        }
        catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); }
    }

    #region Methods

    /// <summary>
    /// Calls the constructor only while m_pInstance is null, so every later call returns the same
    /// page.
    /// </summary>
    public static CPageExportCashiers Instance { get { try { if (CPageExportCashiers.m_pInstance == null) CPageExportCashiers.m_pInstance = new CPageExportCashiers(); } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } return CPageExportCashiers.m_pInstance; } }

    public override void InitializeButtons() { try { base.InitializeButtons(); } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } }

    #endregion
    #region Overrides

    /// <summary>
    /// OnDispose runs inside try, so base.Dispose(true) in the finally block still runs if it
    /// throws. The finalizer path skips OnDispose.
    /// </summary>
    protected override void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                OnDispose();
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

    private void OnDispose() { try {  } catch (Exception exc) { string sStackTrace = exc.Message + "(" + exc.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace; CDebug.Debug(sStackTrace); CDebug.Write(sStackTrace); CDebug.SendMail("Debug report", sStackTrace); CDebug.Show(sStackTrace, CDebug.Error); } }

    #endregion
}
