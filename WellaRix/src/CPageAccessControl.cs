/*
 * Shows and stores the settings for connecting to two external access-control systems. For each
 * system the page holds an on/off switch, an address and a flag for logging the communication,
 * kept as attributes of that system's element under Options/AccessControl in the shared COptions
 * document. InitializePage loads the controls from those options with events off. Any later change
 * by the user goes through OnValueChanged, which writes that system's three values back and saves
 * the options at once. A system's address and log row stays hidden until its switch is on, and
 * flipping a switch reloads the controls so the row appears or disappears. One page object is
 * shared through Instance.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO.Ports;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

internal partial class CPageAccessControl : CPage
{
    /// <summary>
    /// The one page object, set by the first constructor that runs and handed out by Instance.
    /// </summary>
    public static CPageAccessControl m_pInstance;

    /// <summary>
    /// Grid of cells built from the table markup in the constructor; each control is placed into
    /// the cell with the matching id.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// The first system's switch, address box and log flag; the next three fields are the same for
    /// the second system.
    /// </summary>
    public CCheckBox m_pGantner;
    public CTextBox m_pGantnerAddress;
    public CCheckBox m_pGantnerLog;
    public CCheckBox m_pMetra;
    public CTextBox m_pMetraAddress;
    public CCheckBox m_pMetraLog;

    /// <summary>
    /// Builds the page on first use and returns the same object afterwards. A construction error is
    /// reported through CDebug, and the getter then returns whatever m_pInstance holds, which may
    /// still be null.
    /// </summary>
    public static CPageAccessControl Instance
    {
        get
        {
            try
            {
                // The constructor registers itself in m_pInstance, so this assignment and the one
                // inside the constructor name the same object.
                if (m_pInstance == null) m_pInstance = new CPageAccessControl();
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
    /// Builds the layout and the six controls once and wires every control to OnValueChanged. The
    /// controls start empty; their values come only from InitializeSettings.
    /// </summary>
    public CPageAccessControl()
    {
        bool bReturn = false;
        try
        {
            // A second construction leaves at once and builds nothing, so all controls belong to
            // the first object only.
            if (m_pInstance != null)
            {
                bReturn = true;
                return;
            }
            // Set before any control exists, so a constructor that fails later still leaves this
            // partly built page as the instance.
            m_pInstance = this;

            BackColor = Color.White;
            Text = CTranslator.Translate("PageAccessControl_" + "506C0F5E", "Kontrola pristopa");

            m_pLayout = new CPanel();
            // Each system gets a 22px switch row and a 48px settings row holding two 22px lines
            // for the address and the log flag. The settings rows are named pGantnerSettings and
            // pMetraSettings. They start with display: none, and InitializeSettings shows or hides
            // them.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\">" +
                            "<table>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\" id=\"pGantner\"></td>" +
                                "</tr>" +
                                "<tr height=\"48px\" id=\"pGantnerSettings\" style=\"display: none\">" +
                                    "<td width=\"*\" style=\"padding-left: 20px\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "506C0F75", "Naslov")) + "</td>" +
                                                "<td width=\"160px\" id=\"pGantnerAddress\"></td>" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "506C116D", "Npr.")) + " 192.168.0.1:33061" + "</td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "51A8EEF5", "Logiranje komunikacije")) + "</td>" +
                                                "<td width=\"160px\" id=\"pGantnerLog\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"*\" id=\"pMetra\"></td>" +
                                "</tr>" +
                                "<tr height=\"48px\" id=\"pMetraSettings\" style=\"display: none\">" +
                                    "<td width=\"*\" style=\"padding-left: 20px\">" +
                                        "<table>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "506C0F75", "Naslov")) + "</td>" +
                                                "<td width=\"160px\" id=\"pMetraAddress\"></td>" +
                                                "<td width=\"*\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "506C116D", "Npr.")) + " 192.168.0.1:6771" + "</td>" +
                                            "</tr>" +
                                            "<tr height=\"22px\">" +
                                                "<td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageAccessControl_" + "51A8EF07", "Logiranje komunikacije")) + "</td>" +
                                                "<td width=\"160px\" id=\"pMetraLog\"></td>" +
                                            "</tr>" +
                                        "</table>" +
                                    "</td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>"
            );
            // The layout is added before the controls are placed, so m_pLayout[...] finds the
            // cells declared in the markup.
            Controls.Add(m_pLayout);

            m_pGantner = new CCheckBox();
            m_pGantner.Text = CTranslator.Translate("PageAccessControl_" + "506C10D0", "Povezava na Gantner");
            m_pLayout["pGantner"].Controls.Add(m_pGantner);
            // All six controls share one handler, which works out the system from the sender.
            m_pGantner.ValueChanged += new EventHandler(OnValueChanged);

            m_pGantnerAddress = new CTextBox(typeof(string));
            m_pGantnerAddress.m_bCapsLock = false;
            m_pLayout["pGantnerAddress"].Controls.Add(m_pGantnerAddress);
            m_pGantnerAddress.ValueChanged += new EventHandler(OnValueChanged);

            m_pGantnerLog = new CCheckBox();
            m_pLayout["pGantnerLog"].Controls.Add(m_pGantnerLog);
            m_pGantnerLog.ValueChanged += new EventHandler(OnValueChanged);

            m_pMetra = new CCheckBox();
            m_pMetra.Text = CTranslator.Translate("PageAccessControl_" + "516552A5", "Povezava na Metra");
            m_pLayout["pMetra"].Controls.Add(m_pMetra);
            m_pMetra.ValueChanged += new EventHandler(OnValueChanged);

            m_pMetraAddress = new CTextBox(typeof(string));
            m_pMetraAddress.m_bCapsLock = false;
            m_pLayout["pMetraAddress"].Controls.Add(m_pMetraAddress);
            m_pMetraAddress.ValueChanged += new EventHandler(OnValueChanged);

            m_pMetraLog = new CCheckBox();
            m_pLayout["pMetraLog"].Controls.Add(m_pMetraLog);
            m_pMetraLog.ValueChanged += new EventHandler(OnValueChanged);

            bReturn = true;
            return;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            bReturn = true;
            return;
        }
        finally
        {
            // bReturn is set on every normal path and in the catch block. Dispose therefore runs
            // only if an exception escapes the catch block itself.
            if (!bReturn) Dispose(true);
        }
    }

    /// <summary>
    /// Runs each time the page is initialized, so the controls always show what is stored in the
    /// options at that moment.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            InitializeSettings();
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
    /// Fills each system's switch, address and log flag from Options/AccessControl and shows the
    /// address and log row of a system only while its connection is switched on. Events stay off
    /// while the controls are filled, so loading saves nothing.
    /// </summary>
    public void InitializeSettings()
    {
        try
        {
            // Both systems are loaded before one PerformLayout, so the rows shown or hidden for
            // either are laid out together.
            InitializeSettings(COptions.m_pOptions["Options"]["AccessControl"]["Gantner"], m_pGantner, m_pGantnerAddress, m_pGantnerLog, "pGantnerSettings");
            InitializeSettings(COptions.m_pOptions["Options"]["AccessControl"]["Metra"], m_pMetra, m_pMetraAddress, m_pMetraLog, "pMetraSettings");
            m_pLayout.PerformLayout();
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
    /// pOptions is one system's element; sSettings is the id of that system's hidden settings row.
    /// </summary>
    private void InitializeSettings(System.Xml.XmlElement pOptions, CCheckBox pEnabled, CTextBox pAddress, CCheckBox pLog, string sSettings)
    {
        // A missing or unreadable attribute can give null here, and the lines below treat null as
        // false. For example, an element with no bLog attribute shows the log flag unchecked.
        object bEnabled = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled"));
        object bLog = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bLog"));

        // With events off, filling the controls does not call OnValueChanged. Without this,
        // loading would write the options back and save them, and a changed switch would call
        // InitializeSettings again.
        pEnabled.m_bEventsDisabled = true;
        pAddress.m_bEventsDisabled = true;
        pLog.m_bEventsDisabled = true;
        try
        {
            pEnabled.Checked = bEnabled != null && (bool)bEnabled;
            // Read as a string; a result that is not a string becomes null.
            pAddress.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sAddress")) as string;
            pLog.m_pValue = bLog != null && (bool)bLog;
        }
        finally
        {
            pEnabled.m_bEventsDisabled = false;
            pAddress.m_bEventsDisabled = false;
            pLog.m_bEventsDisabled = false;
        }

        // The settings row follows the switch value just loaded. For example, bEnabled="true"
        // shows the address and log row, and a missing bEnabled hides it.
        m_pLayout[sSettings].m_bVisible = pEnabled.Checked;
    }

    /// <summary>
    /// Saves straight away on every change; there is no separate confirm step for this page.
    /// </summary>
    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // The sender decides which system is written. Only that system's attribute set
            // changes, and all three of its values are written together, whichever control
            // changed.
            if (pSender == m_pGantner || pSender == m_pGantnerAddress || pSender == m_pGantnerLog)
            {
                COptions.m_pOptions["Options"]["AccessControl"]["Gantner"].SetAttribute("bEnabled", CXml.ObjToXml(CXml.ObjToXml(m_pGantner.Checked)));
                COptions.m_pOptions["Options"]["AccessControl"]["Gantner"].SetAttribute("sAddress", CXml.ObjToXml(CXml.ObjToXml(m_pGantnerAddress.m_pValue)));
                COptions.m_pOptions["Options"]["AccessControl"]["Gantner"].SetAttribute("bLog", CXml.ObjToXml(CXml.ObjToXml(m_pGantnerLog.m_pValue)));
                // Writes the whole options document after each edit, so typing an address saves
                // once for every ValueChanged the box raises.
                COptions.SaveOptions();

                // Only the switch changes what is shown. Reloading both systems re-reads what was
                // just saved and shows or hides the settings row; events stay off during the
                // reload, so it does not come back here.
                if (pSender == m_pGantner) InitializeSettings();
            }
            if (pSender == m_pMetra || pSender == m_pMetraAddress || pSender == m_pMetraLog)
            {
                COptions.m_pOptions["Options"]["AccessControl"]["Metra"].SetAttribute("bEnabled", CXml.ObjToXml(CXml.ObjToXml(m_pMetra.Checked)));
                COptions.m_pOptions["Options"]["AccessControl"]["Metra"].SetAttribute("sAddress", CXml.ObjToXml(CXml.ObjToXml(m_pMetraAddress.m_pValue)));
                COptions.m_pOptions["Options"]["AccessControl"]["Metra"].SetAttribute("bLog", CXml.ObjToXml(CXml.ObjToXml(m_pMetraLog.m_pValue)));
                COptions.SaveOptions();

                if (pSender == m_pMetra) InitializeSettings();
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

    /// <summary>
    /// Adds nothing to the base behaviour apart from reporting an exception through CDebug.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            base.OnSubmit(pSender, pEventArgs);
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

    public void OnSelectionChanged(object pSender, EventArgs pEventArgs)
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
    /// The page holds no resources of its own to free; both paths only pass on to the base class.
    /// </summary>
    protected override void Dispose(bool pManaged)
    {
        if (pManaged)
        {
            try
            {
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else base.Dispose(false);
    }
}
