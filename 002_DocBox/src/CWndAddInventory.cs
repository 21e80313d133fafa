using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddInventory: CWindow
{
	/// <summary>
	/// Single shared window. OnLoad resets its state each time it is shown.
	/// </summary>
	public static CWndAddInventory m_pInstance;

	// Public variables

	public ValueType m_iComputer;
	/// <summary>
	/// Like m_iComputer above, this is held as ValueType, so it may be null or a boxed number.
	/// </summary>
	public ValueType m_iSequence;
	public CCommunicationDocument m_pRStock;
	public Hashtable m_pRegistryItems;
	public XmlElement m_pXmlDocument;
	public Hashtable m_pDocumentItems;

	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CDateTimePicker m_pCreated;
	public CComboBox m_pInventoryType;
	public CTextBox m_pCreatedTimeHour;
	public CTextBox m_pCreatedTimeMinute;
	public CTextBox m_pCreatedTimeSecond;
	public CButton m_pInitializeItems;
	public CButton m_pStockToZero;
	public CButton m_pStockToCurrent;
	public CButton m_pPrintItems;
	public CComboBox m_pImportType;
	public CCheckBox m_pAllItems;
	public CButton m_pImport;
	public CDataGridView m_pDataGrid;
	public CPanel m_pLayout;
	
	public CTextBox m_pNotice;

	public ContextMenuStrip m_pMenu;

	public Hashtable m_pOffices;

	/// <summary>
	/// Values start at 1. Printer opens a preview, and the other types go straight to the
	/// four-argument Print.
	/// </summary>
	public enum PrintType
	{
		DataGrid = 1,
		Printer = 2,
		ExportCSV = 3,
		ExportTXT = 4,
	};

	// Release resources
	
	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Instance

	public static CWndAddInventory Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddInventory();
				}
			}
			catch (Exception e)
			{
				string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	// Print

	public void Print(PrintType pPrintType, bool bFetchData, bool bReloadExistingInventory)
	{
		try
		{
			// The preview dialog calls PrintCallBack later with these two flags in this order, and
			// this method returns without printing itself. Other types build their output at once,
			// starting from a null line builder.
			if (pPrintType == PrintType.Printer)
			{
				object[] aArgs = new object[] { bFetchData, bReloadExistingInventory };
				CWndPrintPreview.CallBack pDelegate = new CWndPrintPreview.CallBack(PrintCallBack);

				CWndPrintPreview.Instance.SetCallBack(pDelegate, aArgs);
				CCommon.SetPrintPreviewDefaults(null, 1, null, null);
				CWndPrintPreview.Instance.ShowDialog();
				return;
			}

			StringBuilder pLine = null;
			Print(pPrintType, bFetchData, bReloadExistingInventory, ref pLine);
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Import nippon denso call back

	public static StringBuilder ImportNipponDensoCallBack(object pData)
	{
		try
		{
			// pData must be an object[] with the document builder at 0 and the line builder at 1.
			// Any other shape throws, is reported, and null is returned.
			object[] aArgs = pData as object[];

			StringBuilder pDocumentBuilder = aArgs[0] as StringBuilder;
			StringBuilder pLine = aArgs[1] as StringBuilder;

			// With a printer whose m_iType is non-zero the whole document is returned, otherwise
			// only the line.
			if (CWndPrintPreview.Instance.GetPrinter() != null && (int)CWndPrintPreview.Instance.GetPrinter().m_iType != 0)
			{
				return pDocumentBuilder;
			}

			return pLine;
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		return null;
	}

	// On key down

	public void OnKeyDown(object pSender,KeyEventArgs pKeyEventArgs)
	{
		try
		{
			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.F5:
				{
					this.SelectItem();
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.Escape:
				{
					// Escape closes with OK, the same result F12 gives after a successful save.
					DialogResult = DialogResult.OK;
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F12:
				{
					// The window stays open when UpdateDocument returns false.
					if (this.UpdateDocument())
					{
						DialogResult = DialogResult.OK;
					}
					pKeyEventArgs.Handled = true;
					break;
				}
				default:
				{
					break;
				}
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On load

	public void OnLoad(object pSender,EventArgs pEventArgs)
	{
		// The window is reused, so every load clears the selections, grid, items and XML document
		// before refilling the combos. Companies come first, then offices, then storages, each
		// following the one above.
		try
		{
			// Initialize import types

			InitializeImportTypes();

			// Resets

			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_pStorage.m_pValue = null;
			m_pDataGrid.Rows.Clear();
			m_pCreated.Value = DateTime.Now;
			m_pDocumentItems = new Hashtable();
			m_pRStock = new CCommunicationDocument();
			m_pXmlDocument = null;
			m_pAllItems.m_pValue = false;

			// Notice

			m_pNotice.m_pValue = null;

			// Inventory type

			m_pInventoryType.m_pValue = 1;

			// Created time

			m_pCreatedTimeHour.m_pValue = DateTime.Now.Hour;
			m_pCreatedTimeMinute.m_pValue = DateTime.Now.Minute;
			m_pCreatedTimeSecond.m_pValue = DateTime.Now.Second;

			// Initialize companies

			InitializeCompanies();

			// Initialize offices

			InitializeOffices();

			// Initialize storages

			InitializeStorages();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On value changed

	public void OnValueChanged(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// Company

			if (pSender == m_pCompany)
			{
				InitializeOffices();
				InitializeScreen();
			}

			// Offices

			if (pSender == m_pOffice)
			{
				// Import types are rebuilt on an office change as well as on load.
				InitializeStorages();
				InitializeScreen();
				InitializeImportTypes();
			}

			// Storages

			if (pSender == m_pStorage)
			{
				InitializeScreen();
			}

			// Inventory type

			if (pSender == m_pInventoryType)
			{
				InitializeScreen();
			}
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// On resize

	public void OnResize(object pSender,EventArgs pEventArgs)
	{
		try
		{
			// The maximized flag is always saved but the size only when not maximized, so the
			// restored size is kept rather than the screen size. Options are written on every
			// resize event.
			bool bIsMaximized = WindowState == FormWindowState.Maximized;

			COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("bMaximized",CXml.ObjToXml(bIsMaximized));

			if (bIsMaximized == false)
			{
				COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("iWidth",CXml.ObjToXml(this.Width));
				COptions.m_pOptions["Options"]["WndAddInventory"].SetAttribute("iHeight",CXml.ObjToXml(this.Height));
			}

			COptions.SaveOptions();
		}
		catch (Exception e)
		{
			string sError = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	// Dispose object

	protected override void Dispose(bool bDispose)
	{
		// ReleaseResources runs inside try so that base disposal happens even if it throws.
		if (bDispose)
		{
			try
			{
				ReleaseResources();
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
