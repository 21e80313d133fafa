/*
 * Builds and runs the e-mail settings page. It is a singleton page whose constructor lays out its
 * controls from an HTML-like table string, and whose handlers keep the Options XML document in
 * step with those controls. InitializePage copies the Options/SendMail attributes into the
 * controls with events suppressed, rebuilds the template grid from Options/MailTemplates, and then
 * calls InitializeScreen to show or hide the SMTP rows. Every edit of a settings control goes
 * through OnValueChanged, which rewrites all SendMail attributes and saves the options at once.
 * Template edits from F1, F2, F4 and the subject and body buttons change the grid first, and then
 * SaveTemplates replaces the stored list with the grid's rows.
 */
using System;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.ServiceProcess;

using System.Web.Services;
using System.Management;
using System.Security;
using System.Drawing;
using System.Xml.XPath;
using System.Diagnostics;

/// <summary>
/// Manages e-mail settings and mail templates.
/// </summary>
class CPageEmailSettings : CPage
{
	/// <summary>
	/// Set by the constructor on its first run and returned by Instance. While it is set, any later
	/// constructor call returns before creating a single control.
	/// </summary>
	public static CPageEmailSettings m_pInstance;

	/// <summary>
	/// Panel built from the table markup. Its indexer returns the cell or row with a given id,
	/// which is how controls are placed into slots and how rows are toggled.
	/// </summary>
	public CPanel m_pLayout;
    /// <summary>
    /// Its value decides which rows InitializeScreen shows.
    /// </summary>
    public CComboBox m_pClientType;
	public CTextBox m_pUsername;
	public CTextBox m_pPassword;
    public CTextBox m_pAddress;
    public CCheckBox m_pSsl;
    /// <summary>
    /// Typed as int, so InitializePage converts the stored iMailPort text to an int for it.
    /// </summary>
    public CTextBox m_pPort;
    public CTextBox m_pDomain;
    public CTextBox m_pFrom;
    public CTextBox m_pSender;
	/// <summary>
	/// Read-only grid with the columns sTitle, sSubject and sBody. Its row order is the order in
	/// which SaveTemplates writes the templates.
	/// </summary>
	public CDataGridView m_pTemplates;
    
    /// <summary>
    /// These three buttons have no shortcut key. OnSubmit tells them apart by comparing the sender
    /// with these references.
    /// </summary>
    public CButton m_pSubject;
    public CButton m_pBody;
    public CButton m_pTest;
    public CButton m_pImportGmail;

	/// <summary>
	/// Default constructor.
	/// </summary>
	public CPageEmailSettings()
	{
		try
		{
			// If an instance already exists, a second construction returns here. That object then
			// has no layout, no controls and no key handler.
			if (m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;

			this.BackColor = Color.White;
			Text = CTranslator.Translate("PageEmailSettings" + "_" + "55E3F83A", "E-mail");
			// The key handler is attached to the window manager, not to the page. OnKeyDown
			// therefore sees keys meant for every page and must filter them itself.
			CWndManager.Instance.KeyDown += OnKeyDown;

			m_pLayout = new CPanel();
			StringBuilder sXml2 = new StringBuilder();
			// Each id in the markup is a slot that the code below fills or toggles. The ids ending
			// in Container name whole rows for InitializeScreen, and pDescription is the hint cell
			// beside the port.
			sXml2.Append
			(
                "<table>" +
                "<tr height=\"22px\">" +
                    "<td width=\"200px\">Vrsta e-mail odjemalca</td>" +
                    "<td width=\"180px\" id=\"pClientType\"></td>" +
                "</tr>" +

                "<tr height=\"5px\"></tr>" +
                
                "<tr height=\"34px\" id=\"pTitleContainer\">" +
					"<td width=\"200px\" style=\"font-weight: bold;\" valign=\"absmiddle\">" + CXml.Escape(CTranslator.Translate("PageEmailSettings" + "_" + "55E3F8B9", "Nastavitve SMTP strežnika")) + "</td>" +
                    "<td width=\"100px\" id=\"pImportGmail\"></td>" +
                "</tr>" +
                
                "<tr height=\"5px\"></tr>" +

                "<tr height=\"27px\" id=\"pAddressContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E3F928", "Naslov strežnika") + "</td>" +
					"<td width=\"180px\" id=\"pAddress\"></td>" +
				"</tr>" +

                "<tr height=\"27px\" id=\"pSslContainer\">" +
                    "<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E4189C", "Uporabi varno SSL povezavo") + "</td>" +
                    "<td width=\"80px\" id=\"pSsl\"></td>" +
                "</tr>" +

				"<tr height=\"27px\" id=\"pPortContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E3F937", "Port strežnika") + "</td>" +
					"<td width=\"80px\" id=\"pPort\"></td>" +
                    "<td width=\"*\" id=\"pDescription\" style=\"padding-top: 3px; padding-left: 5px\"></td>" +
				"</tr>" +

                "<tr height=\"27px\" id=\"pSenderContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E4120F", "Naziv pošiljatelja") + "</td>" +
					"<td width=\"180px\" id=\"pSender\"></td>" +
				"</tr>" +

                "<tr height=\"27px\" id=\"pFromContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E408AD", "E-mail pošiljatelja") + "</td>" +
					"<td width=\"180px\" id=\"pFrom\"></td>" +
				"</tr>" +
                
				"<tr height=\"27px\" id=\"pUsernameContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "54525501", "Uporabniško ime") + "</td>" +
					"<td width=\"180px\" id=\"pUsername\"></td>" +
				"</tr>" +

				"<tr height=\"27px\" id=\"pDomainContainer\" style=\"display: none\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "55E40B83", "Domena") + "</td>" +
					"<td width=\"180px\" id=\"pDomain\"></td>" +
				"</tr>" +

				"<tr height=\"27px\" id=\"pPasswordContainer\">" +
					"<td width=\"200px\">" + CTranslator.Translate("PageEmailSettings" + "_" + "54525512", "Geslo") + "</td>" +
					"<td width=\"180px\" id=\"pPassword\"></td>" +
				"</tr>" +

                "<tr height=\"27px\">" +
					"<td width=\"*\" style=\"font-weight: bold; padding-top: 10px;\">" + CXml.Escape(CTranslator.Translate("PageEmailSettings" + "_" + "55E4280B", "Predloge")) + "</td>" +
				"</tr>" +
                
                "<tr height=\"*\">" +
					"<td width=\"*\" id=\"pTemplates\"></td>" +
				"</tr>" +

                "</table>"
			);

			// Initialize must run before any m_pLayout[id] lookup below, because those ids exist
			// only after the markup is parsed.
			m_pLayout.Initialize(sXml2.ToString());
			Controls.Add(m_pLayout);

			CPanel pPanel = new CPanel();
			pPanel.Initialize
			(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcuts\"></td>" +
					"</tr>" +
				"</table>"
			);

			// The base page shows this gray bar. Its pShortcuts cell receives a flow panel that
			// holds the buttons.
			m_pShortcutsContainer = pPanel;

			FlowLayoutPanel ctrlPanel = new FlowLayoutPanel();
			ctrlPanel.Dock = DockStyle.Fill;
			pPanel["pShortcuts"].Controls.Add(ctrlPanel);

			// These buttons carry F1, F2 and F4, the keys that OnKeyDown handles as add, edit and
			// delete.
			CWndManager.Instance.AddShortcutButton(ctrlPanel, Keys.F1, CTranslator.Translate("PageEmailSettings" + "_" + "ADDLOWER", "dodaj"));
			CWndManager.Instance.AddShortcutButton(ctrlPanel, Keys.F2, CTranslator.Translate("PageEmailSettings" + "_" + "UPDATELOWER", "popravi"));
			CWndManager.Instance.AddShortcutButton(ctrlPanel, Keys.F4, CTranslator.Translate("PageEmailSettings" + "_" + "55E431A5", "briši"));
            m_pSubject = CWndManager.Instance.AddShortcutButton(ctrlPanel, null, CTranslator.Translate("PageEmailSettings" + "_" + "55E435D6", "uredi zadevo"));
            m_pBody = CWndManager.Instance.AddShortcutButton(ctrlPanel, null, CTranslator.Translate("PageEmailSettings" + "_" + "55E435E2", "uredi sporočilo"));
			m_pTest = CWndManager.Instance.AddShortcutButton(ctrlPanel, null, CTranslator.Translate("PageEmailSettings" + "_" + "56C70775", "pošlji testni\r\ne-mail"));

            // Item values 1 and 2 are what gets stored as iClientType, and InitializeScreen
            // compares the value against 2.
            m_pClientType = new CComboBox();
            m_pClientType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageEmailSettings" + "_" + "55E3F996", "Privzeti zunanji odjemalec")));
            m_pClientType.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageEmailSettings" + "_" + "55E3F999", "Interni odjemalec")));
            m_pClientType.ValueChanged += OnValueChanged;
            m_pLayout["pClientType"].Controls.Add(m_pClientType);

			// Each control goes into its matching layout cell and is wired to OnValueChanged,
			// which saves all settings whenever any one of them changes.
			m_pUsername = new CTextBox(typeof(string));
			m_pUsername.m_bCapsLock = false;
			m_pLayout["pUsername"].Controls.Add(m_pUsername);
			m_pUsername.ValueChanged += OnValueChanged;

			m_pPassword = new CTextBox(typeof(string));
			m_pLayout["pPassword"].Controls.Add(m_pPassword);
			m_pPassword.m_bCapsLock = false;
			m_pPassword.PasswordChar = '•';
			m_pPassword.Font = new Font("Arial", 16f, FontStyle.Bold, GraphicsUnit.Pixel);
			m_pPassword.ValueChanged += OnValueChanged;

			m_pAddress = new CTextBox(typeof(string));
			m_pAddress.m_bCapsLock = false;
			m_pLayout["pAddress"].Controls.Add(m_pAddress);
			m_pAddress.ValueChanged += OnValueChanged;

			// Created with typeof(int), so its m_pType makes InitializePage read the port as a
			// number rather than as text.
			m_pPort = new CTextBox(typeof(int));
			m_pLayout["pPort"].Controls.Add(m_pPort);
			m_pPort.ValueChanged += OnValueChanged;

            m_pSsl = new CCheckBox();
            m_pLayout["pSsl"].Controls.Add(m_pSsl);
            m_pSsl.ValueChanged += OnValueChanged;

			m_pDomain = new CTextBox(typeof(string));
			m_pDomain.m_bCapsLock = false;
			m_pLayout["pDomain"].Controls.Add(m_pDomain);
			m_pDomain.ValueChanged += OnValueChanged;

			m_pFrom = new CTextBox(typeof(string));
			m_pFrom.m_bCapsLock = false;
			m_pLayout["pFrom"].Controls.Add(m_pFrom);
			m_pFrom.ValueChanged += OnValueChanged;

            m_pSender = new CTextBox(typeof(string));
            m_pSender.m_bCapsLock = false;
            m_pLayout["pSender"].Controls.Add(m_pSender);
            m_pSender.ValueChanged += OnValueChanged;

            m_pImportGmail = new CButton();
            m_pImportGmail.Text = CTranslator.Translate("PageEmailSettings" + "_" + "56C718AB", "Uvozi nastavitve za Gmail");
            m_pLayout["pImportGmail"].Controls.Add(m_pImportGmail);
            // Handled by OnSubmit, which fills in the server address, the SSL box and the port.
            m_pImportGmail.Submit += OnSubmit;

            // Users cannot add, delete or edit rows directly. Rows change only through the key and
            // button handlers, which then call SaveTemplates.
            m_pTemplates = new CDataGridView();
            m_pTemplates.AllowUserToAddRows = false;
            m_pTemplates.AllowUserToDeleteRows = false;
            m_pTemplates.AllowUserToResizeRows = false;
            m_pTemplates.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            m_pTemplates.ReadOnly = true;
            m_pTemplates.DoubleClick += OnDoubleClick;
            m_pLayout["pTemplates"].Controls.Add(m_pTemplates);

            // The column names are the keys used for Cells[...] in every handler, and they match
            // the MailTemplate attribute names.
            CDataGridViewTextBoxColumn cColumn1 = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageEmailSettings" + "_" + "4BBF262F", "Naziv"), typeof(string));
            cColumn1.Width = 160;
            cColumn1.m_bSortable = false;
            m_pTemplates.Columns.Add(cColumn1);

            CDataGridViewTextBoxColumn cColumn2 = new CDataGridViewTextBoxColumn("sSubject", CTranslator.Translate("PageEmailSettings" + "_" + "55E42EC1", "Zadeva"), typeof(string));
            cColumn2.Width = 240;
            cColumn2.m_bSortable = false;
            m_pTemplates.Columns.Add(cColumn2);

            CDataGridViewTextBoxColumn cColumn3 = new CDataGridViewTextBoxColumn("sBody", CTranslator.Translate("PageEmailSettings" + "_" + "55E42EC3", "Sporočilo"), typeof(string));
            // The body column fills the remaining width and wraps its text. Rows grow to fit it
            // because of AutoSizeRowsMode.AllCells.
            cColumn3.m_bFill = true;
            cColumn3.m_bSortable = false;
            cColumn3.m_bMultiLine = true;
            m_pTemplates.Columns.Add(cColumn3);
		}
		catch (Exception e)
		{
			// The report joins the exception's own trace with the current call stack, then logs
			// it, mails it and shows it. The same block closes every method here, so no exception
			// propagates out of these methods.
			string sErr = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Singleton.
	/// </summary>
	public static CPageEmailSettings Instance
	{
		get
		{
			try
			{
				// Builds the page on first access. The constructor already stores itself in
				// m_pInstance, so this assignment repeats what the constructor did.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageEmailSettings();
				}
			}
			catch (Exception e)
			{
				string sErr = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
                CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}
			// The constructor stores itself before building the layout and catches its own errors,
			// so a failure during layout still leaves a partly built page to return here.
			return m_pInstance;
		}
	}
    
    /// <summary>
    /// Fills the form from Options/SendMail and the template grid from Options/MailTemplates.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            // If Options has no SendMail element, cNode is null and the first GetAttribute throws;
            // the catch then reports the error and the grid is not refilled. A missing attribute
            // reads as an empty string, which XmlToObj then converts.
            XmlElement cNode = COptions.m_pOptions["Options"]["SendMail"];

            // Filling the controls is not a change of the user, so it is not stored back.
            m_pClientType.m_bEventsDisabled = true;
            // XmlToObj turns the stored text into an int, giving the value 1 or 2 that
            // InitializeScreen tests.
            m_pClientType.m_pValue = CXml.XmlToObj(typeof(int), cNode.GetAttribute("iClientType"));
            m_pClientType.m_bEventsDisabled = false;

            // The two arrays are parallel: index i pairs a box with its attribute. For example,
            // index 6 pairs m_pPort with iMailPort and converts the text using m_pPort's int type.
            // A new field must be added to both arrays at the same position.
            CTextBox[] aBoxes = new CTextBox[] { m_pUsername, m_pPassword, m_pAddress, m_pDomain, m_pFrom, m_pSender, m_pPort };
            string[] aAttributes = new string[] { "sMailUsername", "sMailPassword", "sMailServer", "sMailDomain", "sMailFrom", "sMailSender", "iMailPort" };
            for (int i=0; i<aBoxes.Length; i++)
            {
                // Events are suppressed for each box during loading. Otherwise OnValueChanged
                // would write the half-loaded form back and save it after every box.
                aBoxes[i].m_bEventsDisabled = true;
                aBoxes[i].m_pValue = CXml.XmlToObj(aBoxes[i].m_pType, cNode.GetAttribute(aAttributes[i]));
                aBoxes[i].m_bEventsDisabled = false;
            }

            m_pSsl.m_bEventsDisabled = true;
            // Checked becomes true only when the converted value equals boolean true. A missing or
            // unreadable bMailSsl leaves the box unchecked.
            m_pSsl.Checked = true.Equals(CXml.XmlToObj(typeof(bool), cNode.GetAttribute("bMailSsl")));
            m_pSsl.m_bEventsDisabled = false;

            // Clearing first makes a repeat call replace the rows rather than add to them.
            m_pTemplates.Rows.Clear();
            for (XmlElement cElm = COptions.m_pOptions["Options"]["MailTemplates"].FirstChild as XmlElement; cElm != null; cElm = cElm.NextSibling as XmlElement)
            {
                // Other child elements are skipped here. SaveTemplates removes every child,
                // however, so they do not survive the next template save.
                if (cElm.Name != "MailTemplate")
                {
                    continue;
                }

                int iRow = m_pTemplates.Rows.Add();
                DataGridViewRow cRow = m_pTemplates.Rows[iRow];
                // The "as string" cast leaves a cell null whenever XmlToObj does not return a
                // string.
                cRow.Cells["sTitle"].Value = CXml.XmlToObj(typeof(string), cElm.GetAttribute("sTitle")) as string;
                cRow.Cells["sSubject"].Value = CXml.XmlToObj(typeof(string), cElm.GetAttribute("sSubject")) as string;
                cRow.Cells["sBody"].Value = CXml.XmlToObj(typeof(string), cElm.GetAttribute("sBody")) as string;
            }

            // This runs after the values are set, because row visibility and the port hint read
            // the client type and the SSL box, whose change events were suppressed above.
            InitializeScreen();
        }
        catch (Exception e)
        {
            string sErr = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sErr);
            CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
            CDebug.Show(sErr, CDebug.Error);
        }
    }

    /// <summary>
    /// The SMTP settings are shown only for the internal client (the default external client
    /// sends through its own settings); beside the port the usual port for the SSL choice.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // Equals on a boxed int matches only an int 2. With the value 2 every SMTP row is
            // shown; with 1 or null they are all hidden.
            bool bInternal = (2).Equals(m_pClientType.m_pValue);

            // The domain row is not in this list, so it keeps the display: none it has in the
            // markup.
            m_pLayout["pTitleContainer"].m_bVisible = bInternal;
            m_pLayout["pAddressContainer"].m_bVisible = bInternal;
            m_pLayout["pSslContainer"].m_bVisible = bInternal;
            m_pLayout["pPortContainer"].m_bVisible = bInternal;
            m_pLayout["pSenderContainer"].m_bVisible = bInternal;
            m_pLayout["pFromContainer"].m_bVisible = bInternal;
            m_pLayout["pUsernameContainer"].m_bVisible = bInternal;
            m_pLayout["pPasswordContainer"].m_bVisible = bInternal;

            // The hint follows the SSL box, not the port value. It therefore changes when SSL is
            // toggled even if the port is left as it is.
            m_pLayout["pDescription"].Label.Text = m_pSsl.Checked
                ? CTranslator.Translate("PageEmailSettings" + "_" + "PORTSSL", "običajno 587 (SSL)")
                : CTranslator.Translate("PageEmailSettings" + "_" + "PORT", "običajno 25");
        }
        catch (Exception e)
        {
            string sErr = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sErr);
            CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
            CDebug.Show(sErr, CDebug.Error);
        }
    }

    /// <summary>
    /// Save mail templates.
    /// </summary>
    public void SaveTemplates()
    {
        try
        {
            // Removes the first child until none remain, which clears every node under
            // MailTemplates, not just the MailTemplate elements.
            while (true)
            {
                if (COptions.m_pOptions["Options"]["MailTemplates"].FirstChild == null)
                {
                    break;
                }

                COptions.m_pOptions["Options"]["MailTemplates"].RemoveChild
                (
                    COptions.m_pOptions["Options"]["MailTemplates"].FirstChild
                );
            }
            
            // Rows are written in grid order, so three rows produce three MailTemplate elements in
            // that order. A subject or body that F1 left null is passed to ObjToXml as null.
            for (int i=0; i<m_pTemplates.Rows.Count; i++)
            {
                DataGridViewRow cRow = m_pTemplates.Rows[i];

                string sTitle = cRow.Cells["sTitle"].Value as string;
                string sSubject = cRow.Cells["sSubject"].Value as string;
                string sBody = cRow.Cells["sBody"].Value as string;

                XmlElement cElm = COptions.m_pOptions.CreateElement("MailTemplate");
                cElm.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
                cElm.SetAttribute("sSubject", CXml.ObjToXml(sSubject));
                cElm.SetAttribute("sBody", CXml.ObjToXml(sBody));

                COptions.m_pOptions["Options"]["MailTemplates"].AppendChild(cElm);
            }

            // Saving happens once, after the whole list is rebuilt, rather than once per row.
            COptions.SaveOptions();
        }
        catch (Exception e)
        {
            string sErr = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sErr);
            CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
            CDebug.Show(sErr, CDebug.Error);
        }
    }

	/// <summary>
	/// Save mail server options.
	/// </summary>
	public void OnValueChanged(object sender, EventArgs e)
	{
		try
		{
            // Only the settings controls lead to a save. Any other sender falls through with no
            // effect.
            if
            (
                sender == m_pClientType ||
                sender == m_pUsername ||
				sender == m_pPassword ||
                sender == m_pAddress ||
                sender == m_pPort ||
                sender == m_pSsl ||
                sender == m_pDomain ||
                sender == m_pFrom ||
                sender == m_pSender
			)
            {
                // All nine attributes are rewritten from the current controls on every change. The
                // stored node therefore mirrors the whole form rather than only the field that
                // changed, which is why loading must keep events disabled.
                XmlElement cNode = COptions.m_pOptions["Options"]["SendMail"];
                cNode.SetAttribute("iClientType", CXml.ObjToXml(m_pClientType.m_pValue));
                cNode.SetAttribute("sMailUsername", CXml.ObjToXml(m_pUsername.m_pValue));
                cNode.SetAttribute("sMailPassword", CXml.ObjToXml(m_pPassword.m_pValue));
                cNode.SetAttribute("sMailServer", CXml.ObjToXml(m_pAddress.m_pValue));
                cNode.SetAttribute("sMailDomain", CXml.ObjToXml(m_pDomain.m_pValue));
                cNode.SetAttribute("sMailFrom", CXml.ObjToXml(m_pFrom.m_pValue));
                cNode.SetAttribute("sMailSender", CXml.ObjToXml(m_pSender.m_pValue));
                cNode.SetAttribute("iMailPort", CXml.ObjToXml(m_pPort.m_pValue));
                // SSL is read through m_pValue here, while InitializePage sets Checked. The stored
                // text is whatever ObjToXml makes of that value.
                cNode.SetAttribute("bMailSsl", CXml.ObjToXml(m_pSsl.m_pValue));

				// Every change that raises ValueChanged on a settings control saves the options
				// file.
				COptions.SaveOptions();

                // Only the client type and the SSL box affect visibility or the port hint, so only
                // they refresh the screen.
                if
                (
                    sender == m_pClientType ||
                    sender == m_pSsl
                )
                {
                    InitializeScreen();
                }
			}
		}
		catch (Exception e2)
		{
			string sErr = e2.Message + "(" + e2.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}
    
    /// <summary>
    /// Called when submit is pressed.
    /// </summary>
    public override void OnSubmit(object sender, EventArgs e)
    {
        try
        {
            // No explicit save happens in this branch. The new values reach Options only through
            // OnValueChanged, if the controls raise ValueChanged for these assignments.
            if (sender == m_pImportGmail)
            {
                m_pAddress.m_pValue = "smtp.gmail.com";
                m_pSsl.Checked = true;
                m_pPort.m_pValue = 587;
            }

            // The sender checks are separate if statements, but each button reference matches only
            // one of them.
            if (sender == m_pTest)
            {
                CManager.SendMail
                (
                    null,
                    CTranslator.Translate("PageEmailSettings" + "_" + "56C715CA", "Test"),
                    CTranslator.Translate("PageEmailSettings" + "_" + "56C715C8", "Testno sporočilo"),
                    null,
                    "Test"
                );
            }
            
            // The edit acts on the grid's current row. With no row selected, it shows an error and
            // stops.
            if (sender == m_pSubject)
            {
                DataGridViewRow cTemplate = m_pTemplates.CurrentRow;
                if (cTemplate == null)
                {
                    CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E4343E", "Predloga ni izbrana."), CDebug.Error);
                    return;
                }

                // The input dialog is a single shared instance, so it is reset with SetDefaults
                // before each use and then configured for this edit.
                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_bEnterSubmit = true;
                CWndInput.Instance.m_pType = typeof(string);
                CWndInput.Instance.m_bMultiLine = false;
                CWndInput.Instance.m_pValue = cTemplate.Cells["sSubject"].Value as string;
                CWndInput.Instance.m_sDescription = CTranslator.Translate("PageEmailSettings" + "_" + "55E4362D", "Vnesite zadevo.");
                CWndInput.Instance.m_bCapsLock = false;

                // Cancel leaves the cell and the stored templates unchanged. On OK the new subject
                // is written, even when empty, and all templates are saved.
                if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
                {
                    string sSubject = CWndInput.Instance.m_pValue as string;
                    cTemplate.Cells["sSubject"].Value = sSubject;
                    SaveTemplates();
                }
            }

            if (sender == m_pBody)
            {
                DataGridViewRow cTemplate = m_pTemplates.CurrentRow;
                if (cTemplate == null)
                {
                    CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E4343E", "Predloga ni izbrana."), CDebug.Error);
                    return;
                }

                CWndInput.Instance.SetDefaults();
                CWndInput.Instance.m_bEnterSubmit = true;
                CWndInput.Instance.m_pType = typeof(string);
                CWndInput.Instance.m_bMultiLine = true;
                CWndInput.Instance.m_pValue = cTemplate.Cells["sBody"].Value as string;
                // This later false overrides the true set above, so the multi-line body dialog
                // opens with Enter submit off.
                CWndInput.Instance.m_bEnterSubmit = false;
                CWndInput.Instance.m_sDescription = CTranslator.Translate("PageEmailSettings" + "_" + "55E6D173", "Vnesite sporočilo.");
                CWndInput.Instance.m_bCapsLock = false;

                if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
                {
                    string sBody = CWndInput.Instance.m_pValue as string;
                    cTemplate.Cells["sBody"].Value = sBody;
                    SaveTemplates();
                }
            }
        }
        catch (Exception e2)
        {
            string sErr = e2.Message + "(" + e2.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sErr);
            CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
            CDebug.Show(sErr, CDebug.Error);
        }
    }
    
    /// <summary>
    /// On double-click.
    /// </summary>
    public void OnDoubleClick(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception e2)
        {
            string sErr = e2.Message + "(" + e2.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sErr);
            CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
            CDebug.Show(sErr, CDebug.Error);
        }
    }

	/// <summary>
	/// Add, edit or delete a mail template.
	/// </summary>
	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			// Because the handler sits on the window manager, it ignores keys that are already
			// handled, keys while the page has no parent, and keys while another page is selected.
			if (e.Handled == true || m_pParent == null || m_pParent.SelectedPage != this)
			{
				return;
			}

			switch (e.KeyCode)
			{
                // Add.
				case Keys.F1:
					// Marking the key handled stops other handlers from acting on it, even if the
					// dialog is then cancelled.
					e.Handled = true;

					CWndInput.Instance.SetDefaults();
					CWndInput.Instance.m_bEnterSubmit = true;
					CWndInput.Instance.m_pType = typeof(string);
					CWndInput.Instance.m_bMultiLine = false;
					CWndInput.Instance.m_pValue = null;
					CWndInput.Instance.m_sDescription = CTranslator.Translate("PageEmailSettings" + "_" + "55E4322F", "Vnesite naziv predloge.");
					CWndInput.Instance.m_bCapsLock = false;

					if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
					{
						string sValue1 = CWndInput.Instance.m_pValue as string;
						// A null or empty title stops here. Otherwise a row is added with only a
						// title, and its subject and body stay null until edited. Titles are not
						// compared with existing ones, so duplicate titles are accepted.
						if (sValue1 == null || sValue1.Equals(""))
						{
                            CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E4323A", "Naziv predloge ni vpisan."), CDebug.Error);
							return;
						}

                        int iRow1 = m_pTemplates.Rows.Add();
                        DataGridViewRow cRow1 = m_pTemplates.Rows[iRow1];
                        cRow1.Cells["sTitle"].Value = sValue1;
                        SaveTemplates();
					}
					break;
                
					// Edit.
				case Keys.F2:
					e.Handled = true;
                    // Edit and delete act on the current row, which is null when the grid has no
                    // rows.
                    DataGridViewRow cTemplate = m_pTemplates.CurrentRow;
                    if (cTemplate == null)
                    {
                        CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E4343E", "Predloga ni izbrana."), CDebug.Error);
                        return;
                    }

					CWndInput.Instance.SetDefaults();
					CWndInput.Instance.m_bEnterSubmit = true;
					CWndInput.Instance.m_pType = typeof(string);
					CWndInput.Instance.m_bMultiLine = false;
                    CWndInput.Instance.m_pValue = cTemplate.Cells["sTitle"].Value as string;
    				CWndInput.Instance.m_sDescription = CTranslator.Translate("PageEmailSettings" + "_" + "55E4322F", "Vnesite naziv predloge.");
					CWndInput.Instance.m_bCapsLock = false;

					if (CWndInput.Instance.ShowDialog() == DialogResult.OK)
					{
						string sValue2 = CWndInput.Instance.m_pValue as string;
						// An empty new title is rejected and the old title is kept.
						if (sValue2 == null || sValue2.Equals(""))
						{
							CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E43456", "Naziv predloge ni vpisan."), CDebug.Error);
							return;
						}
                        
                        cTemplate.Cells["sTitle"].Value = sValue2;
                        SaveTemplates();
					}
					break;

					// Delete.
				case Keys.F4:
					e.Handled = true;
                    DataGridViewRow cTemplate2 = m_pTemplates.CurrentRow;
                    if (cTemplate2 == null)
                    {
                        CDebug.Show(CTranslator.Translate("PageEmailSettings" + "_" + "55E4343E", "Predloga ni izbrana."), CDebug.Error);
                        return;
                    }

                    // Deletion proceeds only after confirmation. Declining returns and leaves the
                    // row intact.
                    if (!CDebug.Question(CTranslator.Translate("PageEmailSettings" + "_" + "55E4348F", "Ali ste prepričani, da želite izbrisati predlogo?"), CDebug.Warning, false))
                    {
                        return;
                    }

                    // The row is removed from the grid before SaveTemplates rewrites the stored
                    // list from the rows that remain.
                    m_pTemplates.Rows.Remove(cTemplate2);
                    SaveTemplates();
					break;
			}
		}
		catch (Exception e2)
		{
			string sErr = e2.Message + "(" + e2.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
            CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}
}
