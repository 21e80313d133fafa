using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;

internal partial class CPageDocuments : CPage
{
public static CPageDocuments m_pInstance;
    
public bool m_bRefreshOnPageSelected;
public CPanel m_pLayout;
public bool m_bSummarize;
public CDataGridView m_pDataGrid;
public System.Collections.Hashtable m_pCompanies;
public System.Collections.Hashtable m_pOffices;
public System.Collections.Hashtable m_pStorages;
public System.Collections.Hashtable m_pCashiers;
public System.Windows.Forms.ContextMenuStrip m_pMenu;
public CComboBox m_pCompany;
public CComboBox m_pOffice;
public CComboBox m_pCashier;
public CComboBox m_pType;
public CComboBox m_pDateColumn;
public CDateTimePicker m_pDate;
public CDateTimePicker m_pFromDate;
public CDateTimePicker m_pToDate;
public CComboBox m_pPaymentType;
public CComboBox m_pPartnerStatus;
public readonly Dictionary<int, CCheckBox> m_pPartnerStatuses;
public CComboBox m_pPartnerCountry;
public readonly Dictionary<int, CCheckBox> m_pPartnerCountries;
public CComboBox m_pGroupByDate;
public CCheckBox m_pSeperateTaxable;
public CCheckBox m_pSeperatePartners;
public CTextBox m_pPartnerSearch;
public ValueType m_iPartner;
public CCheckBox m_pPeriodDate;
public CButton m_pRefresh;
public CComboBox m_pExportType;
public CButton m_pExport;
public CCheckBox m_pHideStorno;
public CCheckBox m_pHideNonBooked;
public System.Collections.ArrayList m_aLanguages;
public bool m_bPrintDisabled;

// Stran možnih dokumentov
public enum UsableDocuments
{
  Normal = 1,
  Storno = 2,
  Booked = 4,
  NonBooked = 8,
  All = 1 + 2 + 4 + 8
}

/// <summary>
/// Each value picks where Print sends the list: the grid, the printer, or a TXT or CSV export.
/// </summary>
public enum PrintType
{
  Printer = 2,
  DataGrid = 1,
  ExportTXT = 4,
  ExportCSV = 3
}

private void Release()
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public static CPageDocuments Instance
{
  get
  {
    // B1 - Objekt lahko še ne obstaja
    try
    {
      // The instance is created on first access and kept in a static field; the check has no lock,
      // so it relies on being called only from the UI thread.
      if(m_pInstance == null)
      {
        m_pInstance = new CPageDocuments();
      }
    }
    catch(Exception pException)
    {
      string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
      CDebug.Debug(sFatalExceptionMessage);
      CDebug.Write(sFatalExceptionMessage);
      CDebug.SendMail("Debug report", sFatalExceptionMessage);
      CDebug.Show(sFatalExceptionMessage, CDebug.Error);
    }

    // B1 - Vrnemo instanco strani
    return m_pInstance;
  }
}

public override void InitializeButtons()
{
  try
  {
    base.InitializeButtons();
    // The Print toolbar button is shown only after the base setup, so that the base call cannot
    // hide it again for this page.
    CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void InitializePaymentTypes()
{
  try
  {
    m_pPaymentType.Items.Clear();
    m_pPaymentType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocuments" + "_" + "4BD05552", "Vsa plačila")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Card, CTranslator.Translate("PageDocuments" + "_" + "4BD0D44B", "Bančna kartica")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Terminal, CTranslator.Translate("PageDocuments" + "_" + "4BD0D44E", "Bančni terminal")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Cash, CTranslator.Translate("PageDocuments" + "_" + "4BD0D450", "Gotovinsko plačilo")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Bon, CTranslator.Translate("PageDocuments" + "_" + "4C1044B3", "Bon")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Prestige, "KS Prestige"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.MercuryV2, "Loyalt.e system"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.Money, "Moneta"));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.UseLater, CTranslator.Translate("PageDocuments" + "_" + "4BD0D45E", "Odloženo plačilo")));
    m_pPaymentType.Items.Add(new CComboBoxItem(PaymentType.PrestigeRelax, "Relax Prestige"));
    // Index 0 is the "all payments" item whose value is null, so by default no payment type filter
    // is applied.
    m_pPaymentType.SelectedIndex = 0;
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void InitializeGroupByDate()
{
  try
  {
    m_pGroupByDate.Items.Clear();
    m_pGroupByDate.Items.Add(new CComboBoxItem(null, CTranslator.Translate("PageDocuments" + "_" + "4BD05562", "Ne združuj")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(1, CTranslator.Translate("PageDocuments" + "_" + "4BD0D465", "Po dnevih")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(2, CTranslator.Translate("PageDocuments" + "_" + "4BD0D467", "Po mesecih")));
    m_pGroupByDate.Items.Add(new CComboBoxItem(3, CTranslator.Translate("PageDocuments" + "_" + "4BD0D46A", "Po letih")));
    // Index 0 is the "do not group" item with a null value; the other items use 1 for days, 2 for
    // months and 3 for years.
    m_pGroupByDate.SelectedIndex = 0;
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OpenCashier(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pPacket;
  CPageCashier.TDocument pDocument;
  List<CPageCashier.TDocument> aDocuments;

  try
  {
    // B1 - Pridobimo dokument
    pPacket = CDocument.GetDocument(iComputer, iSequence);

    // Unlike the export methods, this check does not test the reply itself for null; a null reply
    // throws here and is reported by the general handler instead of the "does not exist" message.
    if(pPacket["Packet"]["Document"] == null)
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5C84", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Izberemo stran z blagajno
    CWndManager.Instance.SelectPage(CWndManager.Instance.m_pPageCashier);

    // B1 - Polnimo razpredelnico z dokumeti
    aDocuments = new List<CPageCashier.TDocument>();
    pDocument = new CPageCashier.TDocument();
    pDocument.m_iComputer = iComputer;
    pDocument.m_iSequence = iSequence;
    aDocuments.Add(pDocument);
    CWndManager.Instance.m_pPageCashier.LoadDocuments(aDocuments, null, null);
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void ExportXml(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  SaveFileDialog pDialog;

  try
  {
    // B1 - Pridobimo dokument
    pDocument = CDocument.GetDocument(iComputer, iSequence);

    // Both a null reply and a reply without a Document element end in the same "does not exist"
    // message, and no dialog is shown.
    if((pDocument == null) || (pDocument["Packet"]["Document"] == null))
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5BBC", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Odstranimo atribute paketa
    pDocument["Packet"].RemoveAllAttributes();

    // B1 - Pripravimo dialog
    pDialog = new SaveFileDialog();
    pDialog.FileName = "document";
    pDialog.Title = CTranslator.Translate("PageDocuments" + "_" + "4BD05596", "Izberite mapo, kamor bo izvoz shranjen");
    pDialog.DefaultExt = "xml";
    pDialog.Filter = "XML " + CTranslator.Translate("PageDocuments" + "_" + "FILESSMALL", "datoteke") + " (*.xml)|*.xml";

    // B1 - Prikažemo dialog
    if(pDialog.ShowDialog() == DialogResult.OK)
    {
      // B2 - Shranimo Xml dokument
      try
      {
        pDocument.Save(pDialog.FileName);
      }
      catch(Exception pException)
      {
        CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
      }
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void GetArchive(int iComputer, int iSequence)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  CCommunicationDocument pPacket;

  try
  {
    // B1 - Prikažemo čakalnik
    CWndProgress.Show(1000);

    // B1 - Pripravimo pakete
    pPacket = new CCommunicationDocument();
    pPacket["Packet"].AppendChild(pPacket.CreateElement("GetArchive"));

    // B1 - Tabela pr. dok.
    System.Xml.XmlElement pDocumentsKeySearch = (System.Xml.XmlElement)pPacket.CreateElement("KeySearch");
    pDocumentsKeySearch.SetAttribute("sKeySearch", CXml.ObjToXml("TDocuments" + "." + iComputer + "." + iSequence));
    pPacket["Packet"]["GetArchive"].AppendChild(pDocumentsKeySearch);

    // B1 - Tabela artiklov dok.
    System.Xml.XmlElement pItemsKeySearch = (System.Xml.XmlElement)pPacket.CreateElement("KeySearch");
    pItemsKeySearch.SetAttribute("sKeySearch", CXml.ObjToXml("TDocumentsItems" + "." + iComputer + "." + iSequence + "." + "*"));
    pPacket["Packet"]["GetArchive"].AppendChild(pItemsKeySearch);

    // B1 - Prejmemo odgovor
    pDocument = CManager.Send(CManager.m_pSession, pPacket, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

    // B1 - Datotečna pot
    string sFilePath = CManager.m_sAppFolder + "/data/" + "/temp/" + "/" + Path.GetRandomFileName();

    // B1 - Shranimo na disk
    pDocument.Save(sFilePath);

    // B1 - Skrijemo čakalnik
    CWndProgress.Hide();

    // B1 - Notepad
    System.Diagnostics.Process pNotepad = new System.Diagnostics.Process();
    pNotepad.StartInfo.FileName = "notepad.exe";
    pNotepad.StartInfo.Arguments = sFilePath;
    pNotepad.Start();
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void ExportCsv(int iComputer, int iSequence, int iType)
{

  // A - Lokalne spremenljivke
  CCommunicationDocument pDocument;
  SaveFileDialog pDialog;

  try
  {
    // B1 - Pridobimo dokument
    pDocument = CDocument.GetDocument(iComputer, iSequence);

    if((pDocument == null) || (pDocument["Packet"]["Document"] == null))
    {
      CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "51DE5BBC", "Dokument ne obstaja."), CDebug.Error);
      return;
    }

    // B1 - Pripravimo csv string
    StringBuilder pDocumentCsv = new StringBuilder();
    // The printer object is never attached to a device; it only makes GetDocumentString produce
    // the document text in CSV form into the StringBuilder.
    CHtmlPrinter pFakePrinter = new CHtmlPrinter(HtmlPrinterType.Csv, "Fake CSV Printer");
    CDocument.GetDocumentString(pDocument, null, pFakePrinter, pDocumentCsv);

    // B1 - Izvoz v datoteko
    if(iType == 1)
    {
      // B2 - Pripravimo dialog
      pDialog = new SaveFileDialog();
      pDialog.FileName = "document";
      pDialog.Title = CTranslator.Translate("PageDocuments" + "_" + "4BD05596", "Izberite mapo, kamor bo izvoz shranjen");
      pDialog.DefaultExt = "txt";
      pDialog.Filter = "TXT " + CTranslator.Translate("PageDocuments" + "_" + "FILESSMALL", "datoteke") + " (*.txt)|*.txt";
      
      // B2 - Prikažemo dialog
      if(pDialog.ShowDialog() == DialogResult.OK)
      {
        // B3 - Shranimo datoteko
        try
        {
          // The second argument false makes the writer replace an existing file rather than append
          // to it.
          TextWriter pWriter = new StreamWriter(pDialog.FileName, false);
          pWriter.Write(pDocumentCsv.ToString());
          pWriter.Close();
        }
        catch(Exception pException)
        {
          CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "4BBF2C0C", "Napaka pri zapisovanju datoteke na izbrano lokacijo.") + " [" + pException.Message + "]", CDebug.Error);
        }
      }
    }
    // B1 - Izvoz v odložišče kot tekst
    else if(iType == 2)
    {
      Clipboard.SetText(pDocumentCsv.ToString());
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public override void OnSubmit(object pSender, EventArgs pEvent)
{
  try
  {
    // B1 - Če ni stran aktivna
    if((m_pParent == null) || (m_pParent.SelectedPage != this))
    {
      return;
    }

    // B1 - Pritisnjena je bila ikona tiskanje
    if(pSender == CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
    {
      // B2 - Prikažemo reporter
      Print(PrintType.Printer, true);
    }

    // B1 - Osveževanje
    if(pSender == m_pRefresh)
    {
      Print(PrintType.DataGrid, true);
    }

    // B1 - Izvoz
    if(pSender == m_pExport)
    {
      // B2 - Če izvozna vrsta ni izbrana
      if(m_pExportType.m_pValue == null)
      {
        CDebug.Show(CTranslator.Translate("PageDocuments" + "_" + "EXPORTTYPENOTSELECTED", "Tip izvoza ni izbran."), CDebug.Error);
        return;
      }

      // B2 - Osvežimo datoteko
      Print((PrintType)m_pExportType.m_pValue, true);
    }

    // B1 - Delegiramo v razred CPage
    base.OnSubmit(pSender, pEvent);
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnLostFocus(Object pSender, EventArgs pEvent)
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnPageRemoved(Object pSender, EventArgs pEvent)
{
  try
  {
    // Only the rows are cleared; the table and its columns stay bound to the grid, so a later
    // refresh can fill the same table again.
    if(m_pDataGrid.DataSource != null)
    {
      (m_pDataGrid.DataSource as DataTable).Rows.Clear();
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnSelectionChanged(Object pSender, EventArgs pEvent)
{
  try
  {
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

public void OnPageSelected(Object pSender, EventArgs pEvent)
{
  try
  {
    // B1 - Osveževanje ob izboru strani
    if(m_bRefreshOnPageSelected)
    {
      Print(PrintType.DataGrid, true);
    }
  }
  catch(Exception pException)
  {
    string sFatalExceptionMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
    CDebug.Debug(sFatalExceptionMessage);
    CDebug.Write(sFatalExceptionMessage);
    CDebug.SendMail("Debug report", sFatalExceptionMessage);
    CDebug.Show(sFatalExceptionMessage, CDebug.Error);
  }
}

protected override void Dispose(bool disposing)
{
  // Release is called only on explicit disposal; the finally block makes sure base.Dispose(true)
  // still runs even if Release throws.
  if(disposing)
  {
    try
    {
      // B1 - Sprostimo vire
      Release();
    }
    finally
    {
      // B1 - Končamo z delom
      base.Dispose(true);
    }
  }

  else
  {
    base.Dispose(false);
  }
}
}
