/*
 * Keeps the KS Prestige connection settings in the Options/KSPrestige element of COptions and lets
 * the user edit and test them. The constructor lays the page out from a table markup string and
 * drops each control into the cell whose id it names. It wires every editable control to
 * OnValueChanged and the test button to OnSubmit. Each edit writes all the settings back and saves
 * them, while InitializePage does the reverse with events muted so that loading does not save.
 * InitializeScreen runs after both and shows the settings row only while the enabled box is
 * checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

partial class CPageKSPrestige : CPage
{
    /// <summary>
    /// Holds the page object that Instance returns and that the other members of this class work
    /// with.
    /// </summary>
    public static CPageKSPrestige m_pInstance;
    public CPanel m_pLayout;
    public CCheckBox m_pEnabled;
    public CTextBox m_pAddress;
    public CTextBox m_pApplication;
    public CTextBox m_pCashierUsername;
    public CTextBox m_pCashierPassword;
    public CTextBox m_pCashierNumber;
    public CButton m_pTestConnection;
    public CCheckBox m_pPrintTitleAndRegisterNumber;


    /// <summary>
    /// The finally block disposes the object only when m_pInstance is still null, which happens
    /// when an exception stops the constructor before this object registers itself.
    /// </summary>
    public CPageKSPrestige()
        : base()
    {
        try
        {
            // A second construction stops here before any layout, so only the first object owns
            // the controls; m_pInstance stays set, so the finally block does not dispose that
            // second object.
            if (m_pInstance != null)
                return;

            m_pInstance = this;

            this.BackColor = Color.White;

            this.Text = "KS Prestige";

            m_pLayout = new CPanel();
            // The ids in this markup are the keys the lines below pass to m_pLayout to find each
            // cell, so a renamed id must be renamed there too. The inner table sits in the row
            // with id pSettingsContainer, which InitializeScreen shows or hides as a whole. The
            // enabled row stays outside that row, so it can always be toggled.
            m_pLayout.Initialize("<table><tr height=\"22px\"><td width=\"140px\">" + CTranslator.Translate("PageKSPrestige" + "_" + "4FFEE574", "Vklopljen") + "</td><td width=\"200px\" id=\"bEnabled\"></td></tr><tr height=\"*\" id=\"pSettingsContainer\"><td width=\"*\"><table><tr height=\"22px\"><td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "4BD0C5FD", "Naslov")) + "</td><td width=\"200px\" id=\"sAddress\"></td></tr><tr height=\"22px\"><td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "4BD0C600", "Aplikacija")) + "</td><td width=\"200px\" id=\"pApplication\"></td></tr><tr height=\"22px\"><td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "4BD0C603", "Uporabniško ime blag.")) + "</td><td width=\"200px\" id=\"sCashierUsername\"></td></tr><tr height=\"22px\"><td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "4BD0C607", "Geslo blag.")) + "</td><td width=\"200px\" id=\"sCashierPassword\"></td></tr><tr height=\"22px\"><td width=\"140px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "4BD0C60A", "Št. blagajne")) + "</td><td width=\"200px\" id=\"iCashierNumber\"></td></tr><tr height=\"24px\"><td width=\"140px\"></td><td width=\"100px\" id=\"pTestConnection\"></td></tr><tr height=\"20px\"></tr><tr height=\"22px\"><td width=\"320px\">" + CXml.Escape(CTranslator.Translate("PageKSPrestige" + "_" + "561F9AF7", "Izpisuj podatke lastnika dobroimetja na dokumentih")) + "</td><td width=\"260px\" id=\"pPrintTitleAndRegisterNumber\"></td></tr></table></td></tr></table>");
            this.Controls.Add(m_pLayout);

            m_pEnabled = new CCheckBox();
            m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
            // Every editable control is hooked to the same handler, which saves all settings at
            // once whichever one changed.
            m_pEnabled.ValueChanged += OnValueChanged;

            m_pAddress = new CTextBox(typeof(string));
            m_pAddress.ValueChanged += OnValueChanged;
            m_pAddress.m_bCapsLock = false;
            m_pLayout["sAddress"].Controls.Add(m_pAddress);

            m_pApplication = new CTextBox(typeof(string));
            m_pApplication.m_bCapsLock = false;
            m_pLayout["pApplication"].Controls.Add(m_pApplication);
            m_pApplication.ValueChanged += OnValueChanged;

            m_pCashierUsername = new CTextBox(typeof(string));
            m_pCashierUsername.ValueChanged += OnValueChanged;
            m_pCashierUsername.m_bCapsLock = false;
            m_pLayout["sCashierUsername"].Controls.Add(m_pCashierUsername);

            m_pCashierPassword = new CTextBox(typeof(string));
            m_pCashierPassword.ValueChanged += OnValueChanged;
            m_pCashierPassword.m_bCapsLock = false;
            m_pLayout["sCashierPassword"].Controls.Add(m_pCashierPassword);

            // Built for int, so InitializePage fills it with XmlToObj(typeof(int)) and OnSubmit
            // reads its value back as int?.
            m_pCashierNumber = new CTextBox(typeof(int));
            m_pCashierNumber.ValueChanged += OnValueChanged;
            m_pLayout["iCashierNumber"].Controls.Add(m_pCashierNumber);

            // The test button raises Submit rather than ValueChanged, so pressing it saves nothing
            // and only reaches OnSubmit.
            m_pTestConnection = new CButton();
            m_pTestConnection.Text = CTranslator.Translate("PageKSPrestige" + "_" + "4C6D19C1", "Test povezave");
            m_pTestConnection.Submit += OnSubmit;
            m_pLayout["pTestConnection"].Controls.Add(m_pTestConnection);

            m_pPrintTitleAndRegisterNumber = new CCheckBox();
            m_pPrintTitleAndRegisterNumber.ValueChanged += OnValueChanged;
            m_pLayout["pPrintTitleAndRegisterNumber"].Controls.Add(m_pPrintTitleAndRegisterNumber);
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
        finally { if (m_pInstance == null) { Dispose(); } }
    }

    /// <summary>
    /// Runs from Dispose(true) ahead of base.Dispose, with any exception reported by the catch
    /// rather than passed on.
    /// </summary>
    private void Cleanup()
    {
        try
        {
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Builds the page on first use; the constructor stores itself in m_pInstance, so the local is
    /// not needed afterwards, and a constructor that fails before registering leaves this getter
    /// returning null.
    /// </summary>
    public static CPageKSPrestige Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    CPageKSPrestige pInstance = new CPageKSPrestige();
                }
            }
            catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
            return m_pInstance;
        }
    }

    /// <summary>
    /// On any change, all seven attributes are rewritten from the controls, not just the one that
    /// changed; the options are then saved and the visibility refreshed. The sender test ignores
    /// events from any other control.
    /// </summary>
    public void OnValueChanged(object _sender, EventArgs _data)
    {
        try
        {
            if (_sender == m_pEnabled || _sender == m_pAddress || _sender == m_pApplication || _sender == m_pCashierUsername || _sender == m_pCashierPassword || _sender == m_pCashierNumber || _sender == m_pPrintTitleAndRegisterNumber)
            {
                XmlElement pKSPrestigeLocal = COptions.m_pOptions["Options"]["KSPrestige"];
                // Each value goes through CXml.ObjToXml, the counterpart of the CXml.XmlToObj
                // calls in InitializePage, so these attribute names must match the ones read
                // there.
                pKSPrestigeLocal.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
                pKSPrestigeLocal.SetAttribute("sAddress", CXml.ObjToXml(m_pAddress.m_pValue));
                pKSPrestigeLocal.SetAttribute("sApplication", CXml.ObjToXml(m_pApplication.m_pValue));
                pKSPrestigeLocal.SetAttribute("sCashierUsername", CXml.ObjToXml(m_pCashierUsername.m_pValue));
                pKSPrestigeLocal.SetAttribute("sCashierPassword", CXml.ObjToXml(m_pCashierPassword.m_pValue));
                pKSPrestigeLocal.SetAttribute("iCashierNumber", CXml.ObjToXml(m_pCashierNumber.m_pValue));
                pKSPrestigeLocal.SetAttribute("bPrintTitleAndRegisterNumber", CXml.ObjToXml(m_pPrintTitleAndRegisterNumber.m_pValue));

                COptions.SaveOptions();

                // Refreshes visibility at once, so unchecking the enabled box hides the settings
                // row without reloading the page.
                InitializeScreen();
            }
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    public void OnSelectionChanged(object _sender, EventArgs _data)
    {
        try
        {
        }
        catch(Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// The stored settings (Options/KSPrestige) in the controls, without saving them again.
    /// </summary>
    public override void InitializePage()
    {
        try
        {
            XmlElement pOptions = COptions.m_pOptions["Options"]["KSPrestige"];
            // Events are muted around each assignment. Otherwise the first assignment would fire
            // OnValueChanged, which would write the not-yet-loaded values of the other controls
            // back to the options and save them.
            m_pEnabled.m_bEventsDisabled = true;
            // XmlElement.GetAttribute gives an empty string for a missing attribute. The as bool?
            // == true test turns any result that is not a boolean true, null included, into false,
            // so the box stays unchecked when the setting is absent.
            m_pEnabled.Checked = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled")) as bool? == true;
            m_pEnabled.m_bEventsDisabled = false;
            m_pAddress.m_bEventsDisabled = true;
            m_pAddress.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sAddress")) as string;
            m_pAddress.m_bEventsDisabled = false;
            m_pApplication.m_bEventsDisabled = true;
            m_pApplication.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sApplication")) as string;
            m_pApplication.m_bEventsDisabled = false;
            m_pCashierUsername.m_bEventsDisabled = true;
            m_pCashierUsername.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sCashierUsername")) as string;
            m_pCashierUsername.m_bEventsDisabled = false;
            m_pCashierPassword.m_bEventsDisabled = true;
            m_pCashierPassword.m_pValue = CXml.XmlToObj(typeof(string), pOptions.GetAttribute("sCashierPassword")) as string;
            m_pCashierPassword.m_bEventsDisabled = false;
            m_pCashierNumber.m_bEventsDisabled = true;
            m_pCashierNumber.m_pValue = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iCashierNumber"));
            m_pCashierNumber.m_bEventsDisabled = false;
            m_pPrintTitleAndRegisterNumber.m_bEventsDisabled = true;
            m_pPrintTitleAndRegisterNumber.Checked = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bPrintTitleAndRegisterNumber")) as bool? == true;
            m_pPrintTitleAndRegisterNumber.m_bEventsDisabled = false;
            // Visibility is set here because the muted events kept OnValueChanged, and with it
            // InitializeScreen, from running.
            InitializeScreen();
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// The settings show only while KS Prestige is on.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // Hides the whole pSettingsContainer row of the markup, including the test button and
            // the print option.
            m_pLayout["pSettingsContainer"].m_bVisible = m_pEnabled.Checked;
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Test povezave: the item groups (VrsteArtiklov) are asked for with the cashier's settings;
    /// the groups KS Prestige gives are listed, an unreachable service is reported by ItemGroups.
    /// </summary>
    public void OnSubmit(object _sender, EventArgs _data)
    {
        try
        {
            if (_sender == m_pTestConnection)
            {
                // When the box holds no int, the as cast gives null and the ?? 0 below sends
                // cashier number 0.
                int? iCashierNumber = m_pCashierNumber.m_pValue as int?;
                // The values come from the controls on screen, passed in the order address,
                // application, user name, password, number.
                XmlElement pItemGroups = CKSPrestige.ItemGroups(m_pAddress.m_pValue as string, m_pApplication.m_pValue as string, m_pCashierUsername.m_pValue as string, m_pCashierPassword.m_pValue as string, iCashierNumber ?? 0);
                if (pItemGroups == null)
                {
                    return;
                }
                System.Text.StringBuilder pText = new System.Text.StringBuilder(CTranslator.Translate("PageKSPrestige" + "_" + "TESTOK", "Test povezave je uspel."));
                pText.AppendLine();
                // ChildNodes can also hold text or comment nodes; the as cast and the null check
                // skip anything that is not an element.
                foreach (XmlNode pNode in pItemGroups.ChildNodes)
                {
                    XmlElement pGroup = pNode as XmlElement;
                    if (pGroup != null)
                    {
                        // Each group becomes one line of its sItemGroup and sTitle joined by a
                        // space; a missing attribute adds an empty string, so a group with only
                        // sTitle "A" shows as " A".
                        pText.AppendLine(pGroup.GetAttribute("sItemGroup") + " " + pGroup.GetAttribute("sTitle"));
                    }
                }
                CDebug.Show(pText.ToString(), CDebug.Notice);
            }
        }
        catch (Exception ex) { string program_stack_trace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(program_stack_trace); CDebug.Write(program_stack_trace); CDebug.SendMail("Debug report", program_stack_trace); CDebug.Show(program_stack_trace, CDebug.Error); }
    }

    /// <summary>
    /// Cleanup runs in the try so that base.Dispose(true) still runs in the finally if it throws;
    /// with _disposing false only the base class is disposed.
    /// </summary>
    protected override void Dispose(bool _disposing)
    {
        if (_disposing)
        {
            try
            {
                Cleanup();
            }
            finally { base.Dispose(true); }
        }
        else
            base.Dispose(false);
    }
}
