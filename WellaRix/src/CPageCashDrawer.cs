/*
 * A settings page that stores how the cash drawer is opened, as one of the four
 * COptions.CashDrawerType values plus a printer name, a program path and its arguments, in
 * Options/CashDrawer. The constructor builds the layout and sends every setting control to one
 * change handler. InitializePage copies the stored values into the controls with their events held
 * off, then InitializeScreen shows only the rows that the chosen type uses. After that each user
 * change rewrites the whole section and saves the options at once, and the test button calls
 * CManager.CashDrawer. One instance is kept in a static field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

internal partial class CPageCashDrawer : CPage
{
    /// <summary>
    /// Builds the page once: the layout, the radio buttons in their flow panel, the printer list,
    /// the program path with its select button, the arguments box and the test button. No stored
    /// value is loaded here; InitializePage fills the controls from the options each time the page
    /// is selected.
    /// </summary>
    public CPageCashDrawer() : base()
    {
        try
        {
            // A second construction returns before anything is built, so only the object stored in
            // m_pInstance carries the controls.
            if (m_pInstance != null)
            {
                return;
            }

            // Stored before the controls are made, so a call to Instance during the build finds
            // this object instead of starting another one.
            m_pInstance = this;

            this.BackColor = Color.White;

            this.Text = CTranslator.Translate("PageCashDrawer_4EF4AEDB", "Predalnik");

            m_pLayout = new CPanel();
            // Each id in the markup names a cell that the code below reaches through
            // m_pLayout[id]. The three ids ending in Container mark whole rows, which
            // InitializeScreen shows or hides. Translated labels go through CXml.Escape because
            // they become XML text, where a bare & or < in a translation would break the markup.
            m_pLayout.Initialize(
                "<table>" +
                "  <tr height=\"22px\">" +
                "    <td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageCashDrawer_4EF4A8FE", "Za odpiranje predalnika za denar uporabljaj")) + "</td>" +
                "  </tr>" +
                "  <tr height=\"*\">" +
                "    <td width=\"200px\" id=\"pSettings\"></td>" +
                "    <td width=\"*\">" +
                "      <table>" +
                "        <tr height=\"22px\" id=\"pSpecificPrinterNameContainer\"><td width=\"200px\">" + CXml.Escape(CTranslator.Translate("PageCashDrawer_4EF4ADD0", "Tiskalnik, ki krmili predalnik")) + "</td><td width=\"200px\" id=\"pSpecificPrinterName\"></td></tr>" +
                "        <tr height=\"22px\" id=\"pExternalApplicationFileContainer\"><td width=\"240px\">" + CXml.Escape(CTranslator.Translate("PageCashDrawer_4EF4AE09", "Zunanja aplikacija za krmiljenje predalnika")) + "</td><td width=\"300px\" id=\"pExternalApplicationFile\"></td><td width=\"60px\" id=\"pExternalApplicationSelect\" style=\"padding-left: 1px\"></td></tr>" +
                "        <tr height=\"22px\" id=\"pExternalApplicationArgumentsContainer\"><td width=\"240px\">" + CXml.Escape(CTranslator.Translate("PageCashDrawer_4EF4AE2F", "Argumenti zunanje aplikacije pri zagonu")) + "</td><td width=\"200px\" id=\"pExternalApplicationArguments\"></td></tr>" +
                "      </table>" +
                "    </td>" +
                "  </tr>" +

                "  <tr height=\"5px\">" +
                "    <td width=\"*\"></td>" +
                "  </tr>" +

                "  <tr height=\"24px\">" +
                "    <td width=\"100px\" id=\"pTest\"></td>" +
                "  </tr>" +
                "</table>");
            this.Controls.Add(m_pLayout);

            // The four radio buttons sit in one FlowLayoutPanel inside the pSettings cell. With
            // AutoSize on and no docking, each takes the size of its own label, and the panel
            // places them one after another.
            m_pSettings = new FlowLayoutPanel();
            m_pLayout["pSettings"].Controls.Add(m_pSettings);

            m_pDisabled = new CRadioButton();
            m_pDisabled.Text = CTranslator.Translate("PageCashDrawer_50031A36", "Ne odpiraj predalnika");
            m_pDisabled.AutoSize = true;
            m_pDisabled.Dock = DockStyle.None;
            m_pSettings.Controls.Add(m_pDisabled);
            // Every control that holds a setting raises the same OnValueChanged, which tells them
            // apart by reference and rewrites the whole Options/CashDrawer section.
            m_pDisabled.ValueChanged += OnValueChanged;

            m_pCashierPrinter = new CRadioButton();
            m_pCashierPrinter.Text = CTranslator.Translate("PageCashDrawer_4EF4A920", "Trenutni tiskalnik v blagajni");
            m_pCashierPrinter.AutoSize = true;
            m_pCashierPrinter.Dock = DockStyle.None;
            m_pSettings.Controls.Add(m_pCashierPrinter);
            m_pCashierPrinter.ValueChanged += OnValueChanged;

            m_pSpecificPrinter = new CRadioButton();
            m_pSpecificPrinter.Text = CTranslator.Translate("PageCashDrawer_4EF4A943", "Določen tiskalnik");
            m_pSpecificPrinter.AutoSize = true;
            m_pSpecificPrinter.Dock = DockStyle.None;
            m_pSettings.Controls.Add(m_pSpecificPrinter);
            m_pSpecificPrinter.ValueChanged += OnValueChanged;

            // The printer list is left empty here. InitializePage clears and refills it on every
            // call, so the list follows the printers known at that moment.
            m_pSpecificPrinterName = new CComboBox();
            m_pLayout["pSpecificPrinterName"].Controls.Add(m_pSpecificPrinterName);
            m_pSpecificPrinterName.ValueChanged += OnValueChanged;

            m_pExternalApplication = new CRadioButton();
            m_pExternalApplication.Text = CTranslator.Translate("PageCashDrawer_4EF4A967", "Zaženi zunanjo aplikacijo");
            m_pExternalApplication.AutoSize = true;
            m_pExternalApplication.Dock = DockStyle.None;
            m_pSettings.Controls.Add(m_pExternalApplication);
            m_pExternalApplication.ValueChanged += OnValueChanged;

            // The path box is read-only, so a path is set only by the select button's file dialog
            // in OnSubmit, which assigns m_pValue.
            m_pExternalApplicationFile = new CTextBox(typeof(string));
            m_pExternalApplicationFile.ReadOnly = true;
            m_pExternalApplicationFile.ValueChanged += OnValueChanged;
            m_pExternalApplicationFile.m_bCapsLock = false;
            m_pLayout["pExternalApplicationFile"].Controls.Add(m_pExternalApplicationFile);

            m_pExternalApplicationSelect = new CButton();
            // Both buttons share OnSubmit, which tells the select button from the test button by
            // reference.
            m_pExternalApplicationSelect.Submit += OnSubmit;
            m_pExternalApplicationSelect.Text = CTranslator.Translate("PageCashDrawer_4EF4AC62", "Določi");
            m_pLayout["pExternalApplicationSelect"].Controls.Add(m_pExternalApplicationSelect);

            m_pExternalApplicationArguments = new CTextBox(typeof(string));
            m_pLayout["pExternalApplicationArguments"].Controls.Add(m_pExternalApplicationArguments);
            m_pExternalApplicationArguments.m_bCapsLock = false;
            m_pExternalApplicationArguments.ValueChanged += OnValueChanged;

            m_pTest = new CButton();
            m_pTest.Text = CTranslator.Translate("PageCashDrawer_4EF4A9AB", "Test predalnika");
            m_pTest.Submit += OnSubmit;
            m_pLayout["pTest"].Controls.Add(m_pTest);
        }
        catch (Exception pException)
        {
            // Every method of the page ends with this same handler. The exception's message, its
            // stack trace and the current call stack are joined into one text and passed to
            // CDebug.Debug, CDebug.Write and CDebug.SendMail, and shown by CDebug.Show as an
            // error. The exception is not rethrown, so the caller goes on as if the method had
            // returned.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The try block is empty, so a call does nothing. Dispose(true) calls it before the base class
    /// disposes.
    /// </summary>
    void ReleaseResources()
    {
        try
        {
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

    /// <summary>
    /// Creates the page on first use and returns the same object afterwards. The constructor
    /// catches its own errors, so this catch only sees what escapes it, such as a failure in the
    /// base constructor. In that case m_pInstance stays null and null is returned.
    /// </summary>
    public static CPageCashDrawer Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null) m_pInstance = new CPageCashDrawer();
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

    /// <summary>
    /// Loads the page from Options/CashDrawer each time it is selected: the receipt printers for
    /// the printer list, the drawer type and the values. Nothing is written while the controls are
    /// set.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // Options/CashDrawer must exist. Without it the indexer gives null, the first
            // GetAttribute throws, and the catch below reports the error, leaving the controls as
            // they were.
            XmlElement pCashDrawer = COptions.m_pOptions["Options"]["CashDrawer"];

            // When XmlToObj gives no int, the as int? yields null and the type falls back to
            // Disabled.
            int iType = (CXml.XmlToObj(typeof(int), pCashDrawer.GetAttribute("iType")) as int?) ?? (int)COptions.CashDrawerType.Disabled;
            string sSpecificPrinterName = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sSpecificPrinterName")) as string;

            // Only a receipt printer takes the drawer's bytes, so the list holds the raw printers.
            m_pSpecificPrinterName.m_bEventsDisabled = true;
            // The list is cleared and rebuilt on each call. Its events are held off so that
            // neither the clearing nor the assignment of the stored name reaches OnValueChanged,
            // which would save the half-filled list's value over the stored printer name.
            m_pSpecificPrinterName.Items.Clear();
            // The first item carries a null value and stands for no printer chosen. A null stored
            // name selects it.
            m_pSpecificPrinterName.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageCashDrawer_PRINTER", "Izberite tiskalnik")));
            foreach (System.Collections.Generic.KeyValuePair<string, CHtmlPrinter> pPrinter in CHtmlPrinters.Instance.m_pPrinters)
            {
                if (pPrinter.Value.m_iType == HtmlPrinterType.Raw)
                {
                    m_pSpecificPrinterName.Items.Add(new CComboBoxItem(pPrinter.Value.m_sTitle, pPrinter.Value.m_sTitle));
                }
            }
            // The value is set only after the items are in, so the stored name can match one of
            // them.
            m_pSpecificPrinterName.m_pValue = sSpecificPrinterName;
            m_pSpecificPrinterName.m_bEventsDisabled = false;

            // All four radio buttons are set with their events held off, and events return only
            // after the last one is set, so OnValueChanged never stores an in-between state. A
            // stored type outside the four values leaves all four unchecked. InitializeScreen then
            // hides both optional groups and keeps the test button enabled.
            m_pDisabled.m_bEventsDisabled = true;
            m_pCashierPrinter.m_bEventsDisabled = true;
            m_pSpecificPrinter.m_bEventsDisabled = true;
            m_pExternalApplication.m_bEventsDisabled = true;
            m_pDisabled.Checked = iType == (int)COptions.CashDrawerType.Disabled;
            m_pCashierPrinter.Checked = iType == (int)COptions.CashDrawerType.Cashier;
            m_pSpecificPrinter.Checked = iType == (int)COptions.CashDrawerType.Specific;
            m_pExternalApplication.Checked = iType == (int)COptions.CashDrawerType.External;
            m_pDisabled.m_bEventsDisabled = false;
            m_pCashierPrinter.m_bEventsDisabled = false;
            m_pSpecificPrinter.m_bEventsDisabled = false;
            m_pExternalApplication.m_bEventsDisabled = false;

            // The path and the arguments load the same way: events are off around each assignment,
            // so loading saves nothing.
            m_pExternalApplicationFile.m_bEventsDisabled = true;
            m_pExternalApplicationFile.m_pValue = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sExternalApplicationFile")) as string;
            m_pExternalApplicationFile.m_bEventsDisabled = false;

            m_pExternalApplicationArguments.m_bEventsDisabled = true;
            m_pExternalApplicationArguments.m_pValue = CXml.XmlToObj(typeof(string), pCashDrawer.GetAttribute("sExternalApplicationArguments")) as string;
            m_pExternalApplicationArguments.m_bEventsDisabled = false;

            // Runs last because it reads the Checked states set above.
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

    /// <summary>
    /// Shows only the fields of the chosen drawer type: the printer list for a specific printer,
    /// the program and its arguments for an external application.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // Each optional row follows its radio button. With Specific checked, only the printer
            // row shows. With External checked, the program and argument rows show. With Disabled
            // or Cashier checked, none of them shows.
            m_pLayout["pSpecificPrinterNameContainer"].m_bVisible = m_pSpecificPrinter.Checked;
            m_pLayout["pExternalApplicationFileContainer"].m_bVisible = m_pExternalApplication.Checked;
            m_pLayout["pExternalApplicationArgumentsContainer"].m_bVisible = m_pExternalApplication.Checked;
            // The test is offered for every type but Disabled, including when no button is
            // checked.
            m_pTest.Enabled = !m_pDisabled.Checked;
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

    public void OnValueChanged(object pSource, EventArgs pArgs)
    {
        try
        {
            // Only the seven setting controls lead to a save. Any other source passing through
            // this handler changes nothing.
            if (object.ReferenceEquals(pSource, m_pDisabled) == true ||
                object.ReferenceEquals(pSource, m_pCashierPrinter) == true ||
                object.ReferenceEquals(pSource, m_pSpecificPrinter) == true ||
                object.ReferenceEquals(pSource, m_pSpecificPrinterName) == true ||
                object.ReferenceEquals(pSource, m_pExternalApplication) == true ||
                object.ReferenceEquals(pSource, m_pExternalApplicationFile) == true ||
                object.ReferenceEquals(pSource, m_pExternalApplicationArguments) == true)
            {
                XmlElement pCashDrawer = COptions.m_pOptions["Options"]["CashDrawer"];

                // -1 stays when no radio button is checked, and is stored as it is.
                int iType = -1;

                if (m_pDisabled.Checked == true) iType = (int)COptions.CashDrawerType.Disabled;
                else if (m_pCashierPrinter.Checked == true) iType = (int)COptions.CashDrawerType.Cashier;
                else if (m_pSpecificPrinter.Checked == true) iType = (int)COptions.CashDrawerType.Specific;
                else if (m_pExternalApplication.Checked == true) iType = (int)COptions.CashDrawerType.External;

                // All four attributes are rewritten on every change, not only the one that
                // changed, so the section always mirrors the whole page. The printer name, program
                // and arguments are kept even while the chosen type does not use them, so
                // switching back to that type finds them again.
                pCashDrawer.SetAttribute("iType", CXml.ObjToXml(iType));
                pCashDrawer.SetAttribute("sSpecificPrinterName", CXml.ObjToXml(m_pSpecificPrinterName.m_pValue));

                pCashDrawer.SetAttribute("sExternalApplicationFile", CXml.ObjToXml(m_pExternalApplicationFile.m_pValue));
                pCashDrawer.SetAttribute("sExternalApplicationArguments", CXml.ObjToXml(m_pExternalApplicationArguments.m_pValue));

                // The options are saved on each change; the page has no separate apply step.
                COptions.SaveOptions();

                // Only a change of type alters which rows show. Edits of the name, path or
                // arguments leave the layout as it is.
                if (object.ReferenceEquals(pSource, m_pDisabled) == true ||
                    object.ReferenceEquals(pSource, m_pCashierPrinter) == true ||
                    object.ReferenceEquals(pSource, m_pSpecificPrinter) == true ||
                    object.ReferenceEquals(pSource, m_pExternalApplication) == true)
                {
                    InitializeScreen();
                }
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

    public override void OnSubmit(object pSource, EventArgs pArgs)
    {
        try
        {
            // Choosing a program opens a single-file dialog. If the dialog is cancelled, the
            // method returns at once, before base.OnSubmit.
            if (object.ReferenceEquals(pSource, m_pExternalApplicationSelect) == true)
            {
                OpenFileDialog pDialog = new OpenFileDialog();
                pDialog.Title = CTranslator.Translate("PageCashDrawer_4EF4B0AF", "Izberite zunanjo datoteko, ki krmili odpiranje predalnika");
                pDialog.Multiselect = false;

                if (pDialog.ShowDialog() != DialogResult.OK) return;

                // The chosen path goes into the read-only box. Nothing here writes
                // Options/CashDrawer, so storing the path rests on the box's ValueChanged reaching
                // OnValueChanged.
                m_pExternalApplicationFile.m_pValue = pDialog.FileName;
            }

            if (object.ReferenceEquals(pSource, m_pTest) == true)
            {
                // Each setting is saved as it changes, so there is no pending edit on the page to
                // apply before the test, and CManager.CashDrawer(true) is called directly.
                CManager.CashDrawer(true);
            }

            // The base class sees every submit except one cancelled in the file dialog.
            base.OnSubmit(pSource, pArgs);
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

    /// <summary>
    /// The try block is empty, so a call does nothing.
    /// </summary>
    public void OnSelectionChanged(object pSource, EventArgs pArgs)
    {
        try
        {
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

    /// <summary>
    /// ReleaseResources runs only on an explicit dispose, and the finally makes sure the base class
    /// is disposed even if it throws. On the finalizer path only the base class is called.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        if (Disposing == true)
        {
            try
            {
                ReleaseResources();
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
        else
        {
            base.Dispose(Disposing);
        }
    }

    /// <summary>
    /// Set by the first constructor run and returned by Instance.
    /// </summary>
    public static CPageCashDrawer m_pInstance;
    /// <summary>
    /// The page's layout; its cells are reached by the ids in the markup.
    /// </summary>
    public CPanel m_pLayout;

    /// <summary>
    /// Controls built once by the constructor. The four radio buttons choose the type; the combo
    /// box, the two text boxes and the two buttons carry that type's values and actions.
    /// </summary>
    public FlowLayoutPanel m_pSettings;
    public CRadioButton m_pDisabled;
    public CRadioButton m_pCashierPrinter;
    public CRadioButton m_pSpecificPrinter;
    public CComboBox m_pSpecificPrinterName;
    public CRadioButton m_pExternalApplication;
    public CTextBox m_pExternalApplicationFile;
    public CButton m_pExternalApplicationSelect;
    public CTextBox m_pExternalApplicationArguments;
    public CButton m_pTest;
}
