/*
 * Shows and saves the settings of the Carpe Diem link: a main on/off switch, and for each storage
 * whether it is enabled, its cipher in Carpe Diem and the supplier used for its goods receipts.
 * All values live in the options document under Options/CarpeDiem, and every edit is written back
 * and saved at once. InitializePage reads the main switch and asks the server for companies,
 * offices and storages to fill the grid. Selecting a grid row runs InitializeStorage, which finds
 * the matching Storage element and, through InitializePartner, turns its iPartner into a supplier
 * title. User edits arrive in OnValueChanged, while Enter in the supplier box goes through
 * OnKeyDown to the partner chooser.
 */
using System;
using System.Drawing;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;

partial class CPageCarpeDiem : CPage
{
  public static CPageCarpeDiem m_pInstance;
  public CPanel m_pLayout;

  public CCheckBox m_pEnabled;
  public CCommunicationDocument m_pROffices;

  public CDataGridView m_pStorages;
  public CCheckBox m_pStorageEnabled;
  public CTextBox m_pStorageCipher;
  public CTextBox m_pPartnerSearch;

  public ValueType m_iPartner;

  public CPageCarpeDiem()
  {
    // bLockDispose is set true on every path that completes the try or the catch, and the finally
    // disposes the base only when neither completed.
    bool bLockDispose = false;

    try
    {
      // A second construction returns at once, so m_pInstance keeps pointing at the first page and
      // this object gets no layout or controls.
      if (m_pInstance != null)
      {
        bLockDispose = true;
        return;
      }

      m_pInstance = this;
      this.BackColor = Color.White;
      this.Text = CTranslator.Translate("PageCarpeDiem_53870F73", "Carpe Diem");

      // The handler hangs on the window manager, so it receives keys meant for every page;
      // OnKeyDown checks that this page is the selected one before acting.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

      m_pLayout = new CPanel();
      // Cells with an id are looked up later through m_pLayout["id"] to host the controls.
      // pStoragesSettings starts hidden and follows the main switch, and the cipher and supplier
      // rows start hidden and follow the storage's own switch.
      m_pLayout.Initialize(
        @"<table>
          <tr height=""22px"">
            <td width=""130px"">" + CTranslator.Translate(@"PageCarpeDiem_4FFEE575", "Vklopljen") + @"</td>
            <td width=""20px"" id=""bEnabled""/>
          </tr>
          <tr height=""*"" id=""pSettingsContainer"">
            <td width=""*"">
              <table>
                <tr height=""*"" id=""pStoragesContainer"">
                  <td width=""*"">
                    <table>
                      <tr height=""22px"">
                        <td width=""*"" style=""font-weight: bold"">" + CXml.Escape(CTranslator.Translate(@"PageCarpeDiem_53871059", "Skladišča za uvoze in izvoze podatkov")) + @"</td>
                      </tr>
                      <tr height=""*"" id=""pStoragesSettings"" style=""display: none"">
                        <td width=""540px"" id=""pStorages"">
                        </td>
                        <td width=""20px"" />
                        <td width=""*"">
                          <table>
                            <tr height=""22px"">
                              <td width=""220px"">" + CTranslator.Translate(@"PageCarpeDiem_53871080", "Vklopljen") + @"</td>
                              <td width=""20px"" id=""pStorageEnabled""/>
                            </tr>
                            <tr height=""22px"" style=""display: none"" id=""pStorageCipherContainer"">
                              <td width=""220px"">" + CTranslator.Translate(@"PageCarpeDiem_53871B6E", "Šifra skladišča v Carpe Diem") + @"</td>
                              <td width=""80px"" id=""pStorageCipher""/>
                            </tr>
                            <tr height=""22px"" style=""display: none"" id=""pPartnerSearchContainer"">
                              <td width=""220px"">" + CTranslator.Translate(@"PageCarpeDiem_53875EDE", "Dobavitelj za prevzemni list") + @"</td>
                              <td width=""220px"" id=""pPartnerSearch""/>
                            </tr>
                          </table>
                        </td>
                      </tr>
                    </table>
                  </td>
                </tr>
              </table>
            </td>
          </tr>
        </table>");
      this.Controls.Add(m_pLayout);

      m_pEnabled = new CCheckBox();
      m_pLayout["bEnabled"].Controls.Add(m_pEnabled);
      m_pEnabled.ValueChanged += new EventHandler(this.OnValueChanged);

      m_pStorageEnabled = new CCheckBox();
      m_pStorageEnabled.ValueChanged += new EventHandler(this.OnValueChanged);
      m_pLayout["pStorageEnabled"].Controls.Add(m_pStorageEnabled);

      m_pStorageCipher = new CTextBox(typeof(string));
      m_pStorageCipher.ValueChanged += new EventHandler(this.OnValueChanged);
      m_pLayout["pStorageCipher"].Controls.Add(m_pStorageCipher);

      m_pPartnerSearch = new CTextBox(typeof(string));
      m_pPartnerSearch.ValueChanged += new EventHandler(this.OnValueChanged);
      m_pPartnerSearch.m_bSelectAll = true;
      m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);

      // The grid is read-only and only its selection matters: SelectionChanged drives
      // InitializeStorage.
      m_pStorages = new CDataGridView();
      m_pStorages.AllowUserToAddRows = false;
      m_pStorages.AllowUserToDeleteRows = false;
      m_pStorages.AllowUserToResizeRows = false;
      m_pStorages.ReadOnly = true;
      m_pStorages.SelectionChanged += new EventHandler(this.OnSelectionChanged);
      m_pLayout["pStorages"].Controls.Add(m_pStorages);

      CDataGridViewTextBoxColumn pCol;
      
      // The hidden iStorage column holds the key that is matched, as XML text, against the
      // iStorage attribute of the Storage elements in the options; the visible columns hold titles
      // only.
      pCol = new CDataGridViewTextBoxColumn("iStorage", "iStorage", typeof(int), null);
      pCol.Visible = false;
      m_pStorages.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("sCompanyTitle", CTranslator.Translate(@"PageCarpeDiem_5387148D", "Podjetje"), typeof(string), null);
      pCol.Width = 180;
      pCol.ReadOnly = true;
      m_pStorages.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("sOfficeTitle", CTranslator.Translate(@"PageCarpeDiem_5387138D", "Poslovalnica"), typeof(string), null);
      pCol.Width = 180;
      pCol.ReadOnly = true;
      m_pStorages.Columns.Add(pCol);

      pCol = new CDataGridViewTextBoxColumn("sStorageTitle", CTranslator.Translate(@"PageCarpeDiem_53871398", "Skladišče"), typeof(string), null);
      pCol.m_bFill = true;
      pCol.ReadOnly = true;
      m_pStorages.Columns.Add(pCol);

      bLockDispose = true;
    }
    catch (Exception e)
    {
      // The error text combines the message, the exception's stack trace and the current stack. It
      // is logged, mailed and shown, and it is not rethrown, so a failure here can leave a partly
      // built page registered in m_pInstance.
      string sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);

      bLockDispose = true;
    }
    finally
    {
      if (!bLockDispose)
      {
        base.Dispose(true);
      }
    }
  }

  private void Cleanup()
  {
    string sError;

    try
    {

    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Creates the page lazily on first use. After a failure the error is reported and whatever
  /// m_pInstance holds is returned, which may be null.
  /// </summary>
  public static CPageCarpeDiem Instance
  {
    get
    {
      string sError;

      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CPageCarpeDiem();
        }
      }
      catch (Exception e)
      {
        sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

        CDebug.Debug(sError);
        CDebug.Write(sError);
        CDebug.SendMail("Debug report", sError);
        CDebug.Show(sError, CDebug.Error);
      }

      return m_pInstance;
    }
  }
  public void InitializePartner()
  {
    string sError;

    try
    {
      // The box is emptied first, so it stays empty when m_iPartner is null or the server no
      // longer knows the supplier.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      if (m_iPartner != null)
      {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
        // m_iPartner is sent as XML text; the response is expected to carry a Partner element
        // directly under Packet.
        pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        XmlElement pPartner = pResponse["Packet"]["Partner"];
        if (pPartner == null)
        {
          // An unknown supplier is dropped from the page here, and the options lose it only when
          // the storage is saved next.
          m_iPartner = null;
        }
        else
        {
          string sTitle = CXml.XmlToObj(typeof(string), pPartner.Attributes["sTitle"].Value) as string;

          m_pPartnerSearch.m_bEventsDisabled = true;
          m_pPartnerSearch.m_pValue = sTitle;
          m_pPartnerSearch.m_bEventsDisabled = false;
        }
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public override void OnSubmit(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {

    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  public void OnSelectionChanged(object pSender, EventArgs e)
  {
    string sError;

    try
    {
      // Only the storages grid is wired to this handler; other senders are ignored.
      if (pSender == m_pStorages)
      {
        this.InitializeStorage();
      }
    }
    catch (Exception pError)
    {
      sError = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the settings of Options/CarpeDiem: bEnabled, and the storages (with their company and
  /// office titles, asked from the server into m_pROffices) whose Storages/Storage settings are
  /// edited beside the grid.
  /// </summary>
  public override void InitializePage()
  {
    string sError;

    try
    {
      // The Options/CarpeDiem element must exist. When bEnabled does not parse to a bool, the ??
      // false leaves the switch unchecked.
      XmlElement pOptions = COptions.m_pOptions["Options"]["CarpeDiem"];
      m_pEnabled.m_bEventsDisabled = true;
      m_pEnabled.Checked = (CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bEnabled")) as bool?) ?? false;
      m_pEnabled.m_bEventsDisabled = false;

      // A single request carries three commands, and the response lists Company, Office and
      // Storage elements side by side under Packet.
      CCommunicationDocument pRequest = new CCommunicationDocument();
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
      pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
      m_pROffices = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

      // The handler is detached while rows are cleared and added, so the rebuild does not rerun
      // InitializeStorage for each row change; it runs once at the end.
      m_pStorages.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
      m_pStorages.Rows.Clear();
      if (m_pROffices != null)
      {
        // The maps are keyed by the id text as it appears in the XML: company id to title, office
        // id to title, and office id to its company id.
        System.Collections.Hashtable pCompanies = new System.Collections.Hashtable();
        System.Collections.Hashtable pOffices = new System.Collections.Hashtable();
        System.Collections.Hashtable pOfficesCompanies = new System.Collections.Hashtable();
        foreach (XmlNode pNode in m_pROffices["Packet"].ChildNodes)
        {
          XmlElement pElement = pNode as XmlElement;
          if (pElement == null)
          {
            continue;
          }
          if (pElement.Name == "Company")
          {
            pCompanies[pElement.GetAttribute("iCompany")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
          }
          else if (pElement.Name == "Office")
          {
            pOffices[pElement.GetAttribute("iOffice")] = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string;
            pOfficesCompanies[pElement.GetAttribute("iOffice")] = pElement.GetAttribute("iCompany");
          }
        }
        // The second pass runs after the maps are complete, so the order of Storage elements
        // relative to Office and Company elements in the response does not matter.
        foreach (XmlNode pNode in m_pROffices["Packet"].ChildNodes)
        {
          XmlElement pElement = pNode as XmlElement;
          if (pElement == null || pElement.Name != "Storage")
          {
            continue;
          }
          string sOffice = pElement.GetAttribute("iOffice");
          string sCompany = pElement.GetAttribute("iCompany");
          // A storage without its own iCompany takes its office's company. For example, Storage
          // iOffice="3" iCompany="" with Office iOffice="3" iCompany="1" shows the title of
          // company 1. Ids missing from a map give null and an empty cell.
          if (sCompany == "" && pOfficesCompanies[sOffice] != null)
          {
            sCompany = pOfficesCompanies[sOffice] as string;
          }
          m_pStorages.Rows.Add(CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStorage")), pCompanies[sCompany] as string, pOffices[sOffice] as string, CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string);
        }
      }
      m_pStorages.SelectionChanged += new EventHandler(this.OnSelectionChanged);

      // The per-storage panel is visible only while the link as a whole is enabled.
      m_pLayout["pStoragesSettings"].m_bVisible = m_pEnabled.Checked;
      // Runs even when the grid is empty, so the editors are reset to no storage.
      this.InitializeStorage();
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Shows the settings of the selected storage (Options/CarpeDiem/Storages/Storage with its
  /// iStorage): enabled, its cipher in Carpe Diem and the supplier of its goods receipts. The cipher
  /// and supplier rows show only for an enabled storage.
  /// </summary>
  public void InitializeStorage()
  {
    string sError;

    try
    {
      XmlElement pStorage = null;
      // With no current row, pStorage stays null, so the editors show unchecked and empty values,
      // and the checkbox is disabled below.
      if (m_pStorages.CurrentRow != null)
      {
        string sStorage = CXml.ObjToXml(m_pStorages.CurrentRow.Cells["iStorage"].Value);
        // The Storages element must exist under CarpeDiem. The loop does not stop at the first
        // hit, so with duplicate iStorage values the last element wins, the same as in
        // OnValueChanged.
        foreach (XmlNode pNode in COptions.m_pOptions["Options"]["CarpeDiem"]["Storages"].ChildNodes)
        {
          if (pNode is XmlElement && pNode.Name == "Storage" && (pNode as XmlElement).GetAttribute("iStorage") == sStorage)
          {
            pStorage = pNode as XmlElement;
          }
        }
      }

      m_pStorageEnabled.m_bEventsDisabled = true;
      m_pStorageEnabled.Checked = pStorage != null && ((CXml.XmlToObj(typeof(bool), pStorage.GetAttribute("bEnabled")) as bool?) ?? false);
      m_pStorageEnabled.m_bEventsDisabled = false;
      m_pStorageEnabled.Enabled = m_pStorages.CurrentRow != null;

      m_pStorageCipher.m_bEventsDisabled = true;
      m_pStorageCipher.m_pValue = pStorage == null ? null : CXml.XmlToObj(typeof(string), pStorage.GetAttribute("sCipher"));
      m_pStorageCipher.m_bEventsDisabled = false;

      // A missing or unparsable iPartner yields null, and InitializePartner then leaves the
      // supplier box empty.
      m_iPartner = pStorage == null ? null : CXml.XmlToObj(typeof(int), pStorage.GetAttribute("iPartner")) as ValueType;
      this.InitializePartner();

      // The cipher and supplier rows show only while the selected storage is enabled.
      m_pLayout["pStorageCipherContainer"].m_bVisible = m_pStorageEnabled.Checked;
      m_pLayout["pPartnerSearchContainer"].m_bVisible = m_pStorageEnabled.Checked;
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Saves every change at once in the options file: bEnabled of the link, and the selected
  /// storage's bEnabled, sCipher and iPartner (an emptied supplier box clears the supplier).
  /// </summary>
  public void OnValueChanged(object pSender, EventArgs pArgs)
  {
    string sError;

    try
    {
      if (pSender == m_pEnabled)
      {
        // The main switch is saved on its own and returns, because the storage attributes below do
        // not depend on it.
        COptions.m_pOptions["Options"]["CarpeDiem"].SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
        COptions.SaveOptions();
        m_pLayout["pStoragesSettings"].m_bVisible = m_pEnabled.Checked;
        return;
      }

      // Non-empty text typed in the supplier box is only a search. Only emptying the box falls
      // through to the save below, where m_iPartner is cleared.
      if (pSender == m_pPartnerSearch && m_pPartnerSearch.m_pValue != null && !m_pPartnerSearch.m_pValue.Equals(""))
      {
        // typed text is only the search; Enter (OnKeyDown) chooses the supplier
        return;
      }

      // With no storage selected, nothing is saved.
      if ((pSender == m_pStorageEnabled || pSender == m_pStorageCipher || pSender == m_pPartnerSearch) && m_pStorages.CurrentRow != null)
      {
        if (pSender == m_pPartnerSearch)
        {
          m_iPartner = null;
        }
        string sStorage = CXml.ObjToXml(m_pStorages.CurrentRow.Cells["iStorage"].Value);
        XmlElement pStorages = COptions.m_pOptions["Options"]["CarpeDiem"]["Storages"];
        XmlElement pStorage = null;
        foreach (XmlNode pNode in pStorages.ChildNodes)
        {
          if (pNode is XmlElement && pNode.Name == "Storage" && (pNode as XmlElement).GetAttribute("iStorage") == sStorage)
          {
            pStorage = pNode as XmlElement;
          }
        }
        // A storage with no element yet gets a new one. For example, checking the box on storage 5
        // appends <Storage iStorage="5"> and then writes all three attributes.
        if (pStorage == null)
        {
          pStorage = COptions.m_pOptions.CreateElement("Storage");
          pStorage.SetAttribute("iStorage", sStorage);
          pStorages.AppendChild(pStorage);
        }
        // All three attributes are rewritten from the editors on every change, so an element saved
        // here always carries bEnabled, sCipher and iPartner.
        pStorage.SetAttribute("bEnabled", CXml.ObjToXml(m_pStorageEnabled.Checked));
        pStorage.SetAttribute("sCipher", CXml.ObjToXml(m_pStorageCipher.m_pValue));
        pStorage.SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
        COptions.SaveOptions();

        m_pLayout["pStorageCipherContainer"].m_bVisible = m_pStorageEnabled.Checked;
        m_pLayout["pPartnerSearchContainer"].m_bVisible = m_pStorageEnabled.Checked;
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Enter in the supplier box chooses the supplier in CWndPartners, searched by the typed text,
  /// and saves it with the selected storage. Only while this page is the one shown.
  /// </summary>
  public void OnKeyDown(object pSender, KeyEventArgs pArgs)
  {
    string sError;

    try
    {
      // This handler sees keys for every page, so it acts only when the key is not yet handled and
      // this page is the one selected in its parent.
      if (pArgs.Handled || m_pParent == null || m_pParent.SelectedPage != this)
      {
        return;
      }

      if (pArgs.KeyCode == Keys.Return && m_pPartnerSearch.Focused && m_pStorages.CurrentRow != null)
      {
        // The key is marked handled before the dialog opens, so other handlers that check Handled
        // skip it.
        pArgs.Handled = true;
        CWndPartners pPartners = CWndPartners.Instance;
        // The typed text is handed to the chooser as its starting search.
        pPartners.m_pInput.m_bEventsDisabled = true;
        pPartners.m_pInput.m_pValue = m_pPartnerSearch.m_pValue;
        pPartners.m_pInput.m_bEventsDisabled = false;
        // A cancelled chooser leaves the previous supplier in both the page and the options.
        if (pPartners.ShowDialog() != DialogResult.OK)
        {
          return;
        }
        m_iPartner = pPartners.m_iPartner;
        // InitializePartner fills in the title and may reset m_iPartner to null when the server
        // does not return the partner; that value is the one stored below.
        this.InitializePartner();
        string sStorage = CXml.ObjToXml(m_pStorages.CurrentRow.Cells["iStorage"].Value);
        // Only an existing Storage element is updated here, and none is created. For a storage
        // never saved through OnValueChanged, the choice is shown but not stored.
        foreach (XmlNode pNode in COptions.m_pOptions["Options"]["CarpeDiem"]["Storages"].ChildNodes)
        {
          if (pNode is XmlElement && pNode.Name == "Storage" && (pNode as XmlElement).GetAttribute("iStorage") == sStorage)
          {
            (pNode as XmlElement).SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));
          }
        }
        COptions.SaveOptions();
      }
    }
    catch (Exception e)
    {
      sError = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report", sError);
      CDebug.Show(sError, CDebug.Error);
    }
  }

  /// <summary>
  /// Cleanup runs first, and the base disposal sits in a finally so that it still happens if
  /// Cleanup throws.
  /// </summary>
  protected override void Dispose(bool bDisposing)
  {
    if (bDisposing)
    {
      try
      {
        this.Cleanup();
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
}
