using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Web;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Management;

partial class CPagePrinters : CPage
{
	public static CPagePrinters		m_pInstance;
	public CPanel					m_pLayout;
	public CDataGridView			m_pDataGrid;
	public CCheckBox				m_pEnabled;
	public CComboBox				m_pType;
	public CButton					m_pImport;
	public CButton					m_pTest;
	public CButton					m_pAsciiTable;
	public CButton					m_pTestCashdrawer;
	public CCheckBox				m_pPDFCreator;
	public CComboBox				m_pPDFCreatorVersion;
	public CComboBox				m_pHtmlPrintMethod;
	public CCheckBox				m_pLog;
	public CTextBox					m_pTringCommandsFolder;
	public CButton					m_pTringCommandsFolderSearch;
	public CPictureBox				m_pPreview;
	public CComboBox				m_pBaudRate;
	public CComboBox				m_pDataBits;
	public CComboBox				m_pParity;
	public CComboBox				m_pHandshake;
	public CComboBox				m_pStopBits;
	public CCommunicationDocument	m_pROffices;
	public CComboBox				m_pRawWidth;
	public CComboBox				m_pDpi;
	public CTextBox					m_pLogoMaxWidth;
	public Hashtable				m_pSystemPrinters = new Hashtable();
	public CButton					m_pPDFCreatorInstall;
	public string					m_sDownloadFile;

	void Destroy()
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public static CPagePrinters Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPagePrinters();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void InitializePrinters()
    {
        try
		{
            CManager.Instance.InitializePrinters();
            CWndManager.Instance.m_pPageCashier.InitializePrinters();
            CWndPrintPreview.Instance.InitializePrinters();
		}
		catch(Exception ex)
		{
            string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void TestCashdrawer(CHtmlPrinter pPrinter)
	{
		try
		{
			if (pPrinter == null)
			{
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B8FD9", "Tiskalnik ni nastavljen."), CDebug.Error);
				return;
			}
			else
			if(pPrinter.m_iType == HtmlPrinterType.Raw)
			{
                StringBuilder sb = new StringBuilder();

                sb.Append("<cashdrawer>");

                CHtmlPrinters.Instance.m_pPrinters[pPrinter.m_sTitle].Print(sb, null, "TS Prestige Test Cashdrawer", 1, 0, 0, 0, 0, null);
			}
			else
			{
				CDebug.Show(CTranslator.Translate("PagePrinters_4E4B900B", "Test tega tipa tiskalnika ni podprt."), CDebug.Error);
				return;
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void OnSubmit(object Sender, EventArgs e)
	{
		try
		{
			if (m_pParent == null || m_pParent.SelectedPage != this)
			{
				return ;
			}

			if (Sender == m_pPDFCreatorInstall)
			{
				if (!CDebug.Question(CTranslator.Translate("PagePrinters_56768DC1", "Ali želite namestiti PDF Creator?"), CDebug.Warning, false))
				{
					return;
				}

				CWndProgress.Show(0);
				CWndProgress.SetDescription(CTranslator.Translate("PagePrinters_5676B488", "Poteka prenos datoteke."));

				string sUrl = "http://downloads.example/PDFCreator.exe";
				
				WebClient pWebClient = new WebClient();
				pWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
				pWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadFileCompleted);
				
				m_sDownloadFile = String.Format(
                    "{0}/PDFCreator.exe",
                    CManager.m_sAppFolder + "/data/" + "/downloads/"
				);

				if (File.Exists(m_sDownloadFile))
				{
					File.Delete(m_sDownloadFile);
				}

				try
				{
					pWebClient.DownloadFileAsync(new Uri(sUrl), m_sDownloadFile);
				}
				catch(Exception ex1)
				{
					CDebug.Show(
                        CTranslator.Translate("PagePrinters_5676B477", "Napaka pri prenosu datoteke.")+"\r\n\r\n"+
                        CTranslator.Translate("PagePrinters_5676B47A", "Opis napake")+": "+ex1.Message,
                    CDebug.Error
                    );

					return;
				}
			}
			
			if (Sender == m_pTringCommandsFolderSearch)
			{
				if (m_pType.m_pValue == null)
				{
					return;
				}

				FolderBrowserDialog pDialog = new FolderBrowserDialog();
				pDialog.Description = CTranslator.Translate("PagePrinters_4E7A457D", "Izberite ukazno mapo tiskalnika (XMLPutanjaKomandi).");
				string sPath = "C:\\tring\\xml";

				if (CDirectory.Exists(sPath))
				{
					pDialog.SelectedPath = sPath;
				}
				
				if (pDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}

				m_pTringCommandsFolder.Text = pDialog.SelectedPath;
			}
			if (Sender == m_pTest
			||	Sender == m_pAsciiTable)
			{
				string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
				
				if (CHtmlPrinters.Instance.m_pPrinters.ContainsKey(sTitle))
				{
					CHtmlPrinter pPrinter = CHtmlPrinters.Instance.m_pPrinters[sTitle];
					bool bAsciiTable = (Sender == m_pAsciiTable) ? true : false;
					bool bProductTest = (Sender == m_pTest) ? true : false;
				    Test(pPrinter, bAsciiTable, bProductTest);
				}
			}
			if (Sender == m_pTestCashdrawer)
			{
				string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;
				
				if (CHtmlPrinters.Instance.m_pPrinters.ContainsKey(sTitle))
				{
					CHtmlPrinter pPrinter = CHtmlPrinters.Instance.m_pPrinters[sTitle];
				    TestCashdrawer(pPrinter);
				}
			}

			if (Sender == m_pImport)
			{
				OpenFileDialog pDialog = new OpenFileDialog();
				string sPath = CManager.m_sAppFolder + "/packets/printers/";
				sPath = new DirectoryInfo(CDirectory.ReplaceSlashes(sPath, true)).FullName;

				if (CDirectory.Exists(sPath))
				{
					pDialog.InitialDirectory = sPath;
				}

				if(pDialog.ShowDialog() == DialogResult.OK)
				{
					string sXml;
					try
					{
						StreamReader pReader = new StreamReader(pDialog.FileName, System.Text.Encoding.UTF8);
						sXml = pReader.ReadToEnd();
						pReader.Close();
					}
					catch(Exception ex)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D1B", "Ni mogoče odpreti datoteke.")+" ["+ex.Message+"]", CDebug.Error);
						return;
					}
					
					XmlDocument pXmlDocument = new XmlDocument();
					pXmlDocument.XmlResolver = null;
					try
					{
						pXmlDocument.LoadXml(sXml);
					}
					catch(Exception ex)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D21", "Napaka v XML datoteki.")+" ["+ex.Message+"]", CDebug.Error);
						return ;
					}

					if (pXmlDocument["Printer"] == null)
					{
						CDebug.Show(CTranslator.Translate("PagePrinters_4BBF2D25", "Napaka v XML datoteki. Ne najdem postavke Printer."), CDebug.Error);
						return ;
					}

					if (m_pDataGrid.CurrentRow != null)
					{
						string sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as string;

						for (XmlElement pXmlPrinter = COptions.m_pOptions["Options"]["Printers"].FirstChild as XmlElement; pXmlPrinter != null; pXmlPrinter = pXmlPrinter.NextSibling as XmlElement)
						{
							if (pXmlPrinter.Name != "Printer")
							{
								continue;
							}

							XmlElement pPrinter = pXmlPrinter;

							if (CXml.XmlToObj(typeof(string), pPrinter.Attributes["sTitle"].Value) as string != sTitle)
							{
								continue;
							}

							while(true)
							{
								if (pPrinter.ChildNodes.Count <= 0)
								{
									break;
								}

								pPrinter.RemoveChild(pPrinter.FirstChild);
							}
                            
                            string sFilename = new FileInfo(pDialog.FileName).Name;
							
							pPrinter.SetAttribute("sType", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("sType")));
							pPrinter.SetAttribute("sNotice", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("sNotice")));
							pPrinter.SetAttribute("sFilename", CXml.ObjToXml(sFilename));

							if (!(CXml.XmlToObj(typeof(int), pPrinter.GetAttribute("iDpi")) is int))
							{
								pPrinter.SetAttribute("iDpi", CXml.ObjToXml(pXmlDocument["Printer"].GetAttribute("iDpi")));
							}

							pPrinter.InnerXml = pXmlDocument["Printer"].InnerXml;

							COptions.SaveOptions();
							SelectPrinter();

                            InitializePrinters();
						}
					}
				}
			}

			base.OnSubmit(Sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnSelectionChanged(object Sender, EventArgs e)
	{
		try
		{
			if (Sender == m_pDataGrid)
			{
				SelectPrinter();
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		try
		{
			CWndProgress.SetProgress(e.ProgressPercentage);
		}
		catch(Exception ex)
		{
			string sError = ex.Message+"("+ex.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				Destroy();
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
