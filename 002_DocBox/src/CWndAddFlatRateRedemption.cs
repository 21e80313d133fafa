using System;
using System.Collections;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;

partial class CWndAddFlatRateRedemption : CWindow
{
	/// <summary>
	/// One shared window is reused for every add and update, so OnLoad must reset all state each
	/// time it opens.
	/// </summary>
	public static CWndAddFlatRateRedemption m_pInstance;
	public ValueType m_iComputer;
	public ValueType m_iSequence;
	public ValueType m_iSourceComputer;
	public ValueType m_iSourceSequence;
	public CPanel m_pLayout;
	public ContextMenuStrip m_pMenu;
	public Hashtable m_pMenuElements;
	public CCommunicationDocument m_pRStorages;
	public Hashtable m_pCompanies;
	public ValueType m_iDocumentItem;
	public ValueType m_iItem;
	public ValueType m_iPartner;
	public XmlElement m_pXmlPartner;
	public CTextBox m_pPartnerSearch;
	public CComboBox m_pCompany;
	public CComboBox m_pOffice;
	public CComboBox m_pStorage;
	public CTextBox m_pOrderNumber;
	public CDateTimePicker m_pCreated;
	public CTextBox m_pItemSearch;
	public CTextBox m_pAmount;
	public CComboBox m_pOutputTaxPercent;
	public CTextBox m_pOutputTaxValue;
	public CTextBox m_pOutputTaxTotal;
	public CTextBox m_pOriginalValueNett;
	public CTextBox m_pOriginalTotalNett;
	public CTextBox m_pDiscount;
	public CTextBox m_pDiscountValue;
	public CTextBox m_pDiscountTotal;
	public CTextBox m_pValueNett;
	public CTextBox m_pTotalNett;
	public CTextBox m_pDocumentOutputTaxTotal;
	public CTextBox m_pDocumentTotalNett;
	public CTextBox m_pDocumentTotal;
	public CDataGridView m_pDataGrid;
	public CDataGridViewComparer m_pComparer;
	public Hashtable m_pOffices;
	public CTextBox m_pNotice;

	public static CWndAddFlatRateRedemption Instance
	{
		get
		{
			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CWndAddFlatRateRedemption();
				}
			}
			catch(Exception ex)
			{
				string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report", sError);
				CDebug.Show(sError, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void InitializeScreen()
	{
		try
		{
			// ---- Document has no items
			if(m_pDataGrid.Rows.Count == 0)
			{
				if(m_iComputer == null && m_iSequence == null)
				{
					m_pCompany.Enabled = true;
					m_pOffice.Enabled = true;
				}
				else
				{
					m_pCompany.Enabled = false;
					m_pOffice.Enabled = false;
				}

				m_pStorage.Enabled = true;
			}
			// ---- Document has items
			else
			{
				m_pCompany.Enabled = false;
				m_pOffice.Enabled = false;
				m_pStorage.Enabled = false;
			}

			// Items can be searched only after both a supplier and a storage are chosen.
			if(m_iPartner == null || m_pStorage.m_pValue == null)
			{
				m_pItemSearch.Enabled = false;
			}
			else
			{
				m_pItemSearch.Enabled = true;
			}
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public bool UpdateDocument()
	{
		try
		{
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}

		// Always delegates to the two-argument overload with both arguments null.
		return UpdateDocument(null, null);
	}

	public void OnLoad(object sender, EventArgs e)
	{
		try
		{
			// ---- Comparer
			m_pComparer = null;

			// ---- Data
			m_pCompany.m_pValue = null;
			m_pOffice.m_pValue = null;
			m_pStorage.m_pValue = null;

			m_pPartnerSearch.m_bEventsDisabled = true;
			m_pPartnerSearch.m_pValue = null;
			m_pPartnerSearch.m_bEventsDisabled = false;

			// ---- Invoice Item
			m_iPartner = null;
			m_iItem = null;

			m_pItemSearch.m_bEventsDisabled = true;
			m_pItemSearch.m_pValue = null;
			m_pItemSearch.m_bEventsDisabled = false;

			// ---- Price invoice
			m_pDataGrid.Rows.Clear();

			m_pOrderNumber.m_pValue = null;
			// A new document defaults to the current date and time.
			m_pCreated.Value = DateTime.Now;

			m_pNotice.m_pValue = null;



			// ----
			InitializeCompanies();

			InitializeOffices();
			InitializeStorages();

			// Taxes are loaded before InitializeItem runs.
			InitializeTaxes();
			
			// ---- Item
			InitializeItem();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public override void OnSubmit(object sender, EventArgs e)
	{
		try
		{
			base.OnSubmit(sender, e);
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	public void OnResize(object sender, EventArgs e)
	{
		try
		{
			// The maximized flag is always stored. Width and height are stored only when the
			// window is not maximized, so the restored size is not overwritten by the maximized
			// size.
			bool bMaximized = (this.WindowState == FormWindowState.Maximized);

			COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));

			if(bMaximized == false)
			{
				COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
				COptions.m_pOptions["Options"]["WndAddFlatRateRedemption"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
			}

			// Options are written out on every resize event.
			COptions.SaveOptions();
		}
		catch(Exception ex)
		{
			string sError = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing == true)
		{
			try
			{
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
