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
  /// <summary>
  /// Only one page object is meant to exist. Instance hands it out, and later constructions return
  /// early without building anything.
  /// </summary>
  public static CPageCarpeDiem m_pInstance;
  public CPanel m_pLayout;

  public CCheckBox m_pEnabled;
  public CCommunicationDocument m_pROffices;

  public CDataGridView m_pStorages;
  public CCheckBox m_pStorageEnabled;
  public CTextBox m_pStorageCipher;
  public CTextBox m_pPartnerSearch;

  /// <summary>
  /// Boxed partner key. Null means no default supplier is set for goods receipts.
  /// </summary>
  public ValueType m_iPartner;

  /// <summary>
  /// bLockDispose is set on every path that finishes, including the early return and the catch. So
  /// the finally disposes the page only if the error reporting in the catch throws.
  /// </summary>
  public CPageCarpeDiem()
  {
    bool bLockDispose = false;

    try
    {
      // A second construction leaves this object empty, and the first page stays the shared one.
      if (m_pInstance != null)
      {
        bLockDispose = true;
        return;
      }

      // The instance is published before any control is built. If a later step throws, the catch
      // swallows it and this partly built page remains the shared instance.
      m_pInstance = this;
      this.BackColor = Color.White;
      this.Text = CTranslator.Translate("PageCarpeDiem_53870F73", "Carpe Diem");

      // The window manager raises KeyDown for every page, so each handler has to check that its
      // own page is the one shown.
      CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

      m_pLayout = new CPanel();
      // The ids used with m_pLayout[...] below must match this markup. The storage settings row
      // and the cipher and supplier rows start hidden.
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

      m_pStorages = new CDataGridView();
      m_pStorages.AllowUserToAddRows = false;
      m_pStorages.AllowUserToDeleteRows = false;
      m_pStorages.AllowUserToResizeRows = false;
      m_pStorages.ReadOnly = true;
      m_pStorages.SelectionChanged += new EventHandler(this.OnSelectionChanged);
      m_pLayout["pStorages"].Controls.Add(m_pStorages);

      CDataGridViewTextBoxColumn pCol;
      
      // The hidden storage key carries the identity of the selected row. Only the titles are
      // shown.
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
  /// Creates the page on first use. After a constructor error the returned instance may be null or
  /// partly built.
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
  /// <summary>
  /// Shows the title of the partner in m_iPartner in the supplier box, asking the server for it by
  /// key. If the server returns no Partner element, m_iPartner is reset to null and the box stays
  /// empty.
  /// </summary>
  public void InitializePartner()
  {
    string sError;

    try
    {
      // Events are off so that clearing the box does not reach OnValueChanged as a user edit.
      m_pPartnerSearch.m_bEventsDisabled = true;
      m_pPartnerSearch.m_pValue = null;
      m_pPartnerSearch.m_bEventsDisabled = false;

      if (m_iPartner != null)
      {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
        pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

        CCommunicationDocument pResponse = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        XmlElement pPartner = pResponse["Packet"]["Partner"];
        if (pPartner == null)
        {
          m_iPartner = null;
        }
        else
        {
          // A Partner element without an sTitle attribute throws here and is reported by the catch
          // below.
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

  /// <summary>
  /// Every storage selection change reloads that storage's settings.
  /// </summary>
  public void OnSelectionChanged(object pSender, EventArgs e)
  {
    string sError;

    try
    {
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
  /// Cleanup runs first, and the finally still reaches the base dispose if Cleanup throws.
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
