/*
 * Edits the exchange-rate source settings stored under Options/ExchangeRates. InitializeSource
 * asks the server for its exchange-rate lists with GetExchangeRates and binds them, after a
 * leading empty choice, as the choices of the grid's iExchangeRate combo column. It then loads the
 * stored user name. InitializeScreen fills one grid row per rate of the source chosen in m_pSource
 * and checks stored targets against that bound table, so it must run after InitializeSource. The
 * two handlers write each user change straight into the settings XML and save it, while
 * m_bEventsDisabled keeps them from storing the page's own fills.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// The settings live in Options/ExchangeRates (CPageExchangeRates.GetSettings), read by
/// CPageExchangeRates.StaticRefresh: attribute sXigniteMetalsUsername, and one
/// Source{iType, bEnabled} per source with Rate{sSourceRate, iExchangeRate} children naming the
/// server list that receives each source rate.
/// </summary>
partial class CPageExchangeRatesSettings {
  // Set while the page fills its controls, so the fill is not stored back as a user change.
  public bool m_bEventsDisabled = false;

  ////////////////////////////////////////////////////////////////////////////////
  // Loads the server's lists into the target column (null = no target) and the user name.
  public void InitializeSource() { try {
    // The flag goes up before any control is touched, and the finally below always lowers it, even
    // when the request or a lookup throws, so later user edits still reach the handlers.
    m_bEventsDisabled = true;
    try {
      DataTable pTable = new DataTable();
      pTable.Columns.Add("iExchangeRate", typeof(int));
      pTable.Columns.Add("sTitle", typeof(string));
      // The first choice has a DBNull id and an empty title and means no target;
      // OnCellValueChanged turns it into the removal of the stored Rate element.
      pTable.Rows.Add(DBNull.Value, "");

      CCommunicationDocument pOutDocument = new CCommunicationDocument();
      pOutDocument["Packet"].AppendChild(pOutDocument.CreateElement("GetExchangeRates"));
      // When Send gives no reply the table keeps only the empty choice, so every row can only show
      // no target.
      CCommunicationDocument pInDocument = CManager.Send(CManager.m_pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
      if(pInDocument != null) {
        for(XmlElement pElement = pInDocument["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement) {
          if(pElement.Name != "ExchangeRate") continue;
          object pExchangeRate = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iExchangeRate"));
          string sRate = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sRate")) as string;
          // Lists whose id or rate text does not convert are skipped and never offered as a
          // target.
          if(pExchangeRate == null || sRate == null) continue;
          string[] asSplited = sRate.Split(new char[] {':'});
          // The rate text is split at colons and the first two parts are joined by an arrow, so
          // A:B is shown as "A => B"; text without a colon is shown unchanged.
          pTable.Rows.Add(pExchangeRate, asSplited.Length > 1 ? String.Format("{0} => {1}", asSplited[0], asSplited[1]) : sRate);
        }
      }

      DataGridViewComboBoxColumn pTarget = m_pDataGrid.Columns["iExchangeRate"] as DataGridViewComboBoxColumn;
      // Rows are removed before the new list is bound, so no existing cell holds a value the new
      // list lacks.
      m_pDataGrid.Rows.Clear();
      pTarget.DataSource = pTable;
      pTarget.ValueMember = "iExchangeRate";
      pTarget.DisplayMember = "sTitle";

      // With false the settings can come back null, and the user name box is then cleared.
      XmlElement pSettings = CPageExchangeRates.GetSettings(false);
      m_pXigniteMetalsUsername.m_pValue = pSettings == null ? null : CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sXigniteMetalsUsername")) as string;
    }
    finally {
      m_bEventsDisabled = false;
    }
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // Shows the settings of the chosen source: nothing but the source combo when none is chosen;
  // the user name only for XigniteMetals.
  public void InitializeScreen() { try {
    m_bEventsDisabled = true;
    try {
      // The chosen source is a Hashtable with iType and aRates; null means nothing is chosen, and
      // every setting below is hidden.
      Hashtable pItem = m_pSource.m_pValue as Hashtable;
      m_pDataGrid.Rows.Clear();
      m_pLayout["pEnabled"].m_bVisible = pItem != null;
      m_pLayout["pDataGridContainer"].m_bVisible = pItem != null;
      m_pLayout["pXigniteMetalsUsernameContainer"].m_bVisible = pItem != null && (CExchangeRates.Type)pItem["iType"] == CExchangeRates.Type.XigniteMetals;
      if(pItem == null) return;

      XmlElement pSettings = CPageExchangeRates.GetSettings(false);
      XmlElement pSource = pSettings == null ? null : CPageExchangeRates.GetSourceSettings(pSettings, (CExchangeRates.Type)pItem["iType"], false);

      // A source never configured counts as enabled, as it does for the refresh.
      m_pEnabled.Checked = pSource == null || !pSource.HasAttribute("bEnabled") || true.Equals(CXml.XmlToObj(typeof(bool), pSource.GetAttribute("bEnabled")));

      // This is the table that InitializeSource bound; it is used below to drop stored targets the
      // server no longer lists.
      DataTable pTable = (m_pDataGrid.Columns["iExchangeRate"] as DataGridViewComboBoxColumn).DataSource as DataTable;
      // Each aRates entry is a string array holding the rate key first and its title second, which
      // fill the sSourceRate and sSourceRateTitle cells.
      ArrayList aRates = pItem["aRates"] as ArrayList;
      for(int i = 0; i < aRates.Count; i++) {
        string[] aRate = aRates[i] as string[];
        object pTarget = null;
        if(pSource != null) {
          for(XmlElement pRate = pSource.FirstChild as XmlElement; pRate != null; pRate = pRate.NextSibling as XmlElement) {
            // The first Rate element whose sSourceRate equals the row's key supplies the target;
            // later elements with the same key are not read.
            if(pRate.Name == "Rate" && CXml.XmlToObj(typeof(string), pRate.GetAttribute("sSourceRate")) as string == aRate[0]) {
              pTarget = CXml.XmlToObj(typeof(int), pRate.GetAttribute("iExchangeRate"));
              break;
            }
          }
        }
        // A stored target that is no longer on the server is shown as none.
        if(pTarget != null && (pTable == null || pTable.Select("iExchangeRate = " + ((int)pTarget).ToString(System.Globalization.CultureInfo.InvariantCulture)).Length == 0)) pTarget = null;
        int iRow = m_pDataGrid.Rows.Add();
        m_pDataGrid.Rows[iRow].Cells["sSourceRate"].Value = aRate[0];
        m_pDataGrid.Rows[iRow].Cells["sSourceRateTitle"].Value = aRate[1];
        // DBNull selects the empty first choice of the target column.
        m_pDataGrid.Rows[iRow].Cells["iExchangeRate"].Value = pTarget == null ? (object)DBNull.Value : pTarget;
      }
    }
    finally {
      m_bEventsDisabled = false;
    }
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // OnValueChanged: source choice, enable flag and Xignite user name.
  public void OnValueChanged(object a, EventArgs b) { try {
    // Events raised while InitializeSource or InitializeScreen fill the controls are dropped here,
    // so fills are never saved as changes.
    if(m_bEventsDisabled) return;

    if(a == m_pSource) {
      // A grid edit that is still open is committed before InitializeScreen clears the rows and
      // refills them for the new source.
      m_pDataGrid.EndEdit();
      InitializeScreen();
      return;
    }

    if(a == m_pEnabled) {
      Hashtable pItem = m_pSource.m_pValue as Hashtable;
      if(pItem == null) return;
      // Write paths pass true to both lookups and use the result without a null check.
      XmlElement pSource = CPageExchangeRates.GetSourceSettings(CPageExchangeRates.GetSettings(true), (CExchangeRates.Type)pItem["iType"], true);
      pSource.SetAttribute("bEnabled", CXml.ObjToXml(m_pEnabled.Checked));
      // Every change is saved at once; the page has no separate save step.
      COptions.SaveOptions();
    }

    // bEnabled and the user name are tested with separate ifs; each sender matches only its own
    // branch.
    if(a == m_pXigniteMetalsUsername) {
      XmlElement pSettings = CPageExchangeRates.GetSettings(true);
      pSettings.SetAttribute("sXigniteMetalsUsername", CXml.ObjToXml(m_pXigniteMetalsUsername.m_pValue as string));
      COptions.SaveOptions();
    }
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }

  ////////////////////////////////////////////////////////////////////////////////
  // OnCellValueChanged: stores the target list of a source rate (removed when none).
  public void OnCellValueChanged(object a, DataGridViewCellEventArgs b) { try {
    if(m_bEventsDisabled) return;
    // An index of -1 stands for a header cell, which carries no target.
    if(b.RowIndex < 0 || b.ColumnIndex < 0) return;
    if(m_pDataGrid.Columns[b.ColumnIndex].Name != "iExchangeRate") return;

    Hashtable pItem = m_pSource.m_pValue as Hashtable;
    if(pItem == null) return;

    string sSourceRate = m_pDataGrid.Rows[b.RowIndex].Cells["sSourceRate"].Value as string;
    object pTarget = m_pDataGrid.Rows[b.RowIndex].Cells["iExchangeRate"].Value;
    // The empty first choice carries DBNull, which is handled as no target.
    if(pTarget == DBNull.Value) pTarget = null;

    XmlElement pSource = CPageExchangeRates.GetSourceSettings(CPageExchangeRates.GetSettings(true), (CExchangeRates.Type)pItem["iType"], true);
    XmlElement pRate = null;
    // The lookup matches the one in InitializeScreen: the first Rate child with a matching
    // sSourceRate.
    for(XmlElement pChild = pSource.FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement) {
      if(pChild.Name == "Rate" && CXml.XmlToObj(typeof(string), pChild.GetAttribute("sSourceRate")) as string == sSourceRate) { pRate = pChild; break; }
    }
    if(pTarget == null) {
      // Choosing no target removes the element, so the stored settings only hold rates that have a
      // target.
      if(pRate != null) pSource.RemoveChild(pRate);
    }
    else {
      if(pRate == null) {
        // A Rate element is appended the first time a rate gets a target; its sSourceRate is
        // written only then.
        pRate = pSource.OwnerDocument.CreateElement("Rate");
        pSource.AppendChild(pRate);
        pRate.SetAttribute("sSourceRate", CXml.ObjToXml(sSourceRate));
      }
      // The cell holds the boxed int of the iExchangeRate column, which Convert.ToInt32 turns into
      // the stored number.
      pRate.SetAttribute("iExchangeRate", CXml.ObjToXml(Convert.ToInt32(pTarget)));
    }
    COptions.SaveOptions();
  } catch(Exception e) { string sDebug = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sDebug); CDebug.Write(sDebug); CDebug.SendMail("Debug report", sDebug); CDebug.Show(sDebug, CDebug.Error); } }
}
