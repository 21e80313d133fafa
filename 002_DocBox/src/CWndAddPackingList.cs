using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Web;
using System.Net.Sockets;
using System.Xml;
using System.Runtime.InteropServices;

partial class CWndAddPackingList : CWindow
{
	/// <summary>
	/// The one shared window, created by Instance and reused. OnClosing clears its per-use state.
	/// </summary>
	public static CWndAddPackingList m_pInstance;

	/// <summary>
	/// Boxed partner id. Null means no partner is selected.
	/// </summary>
	public ValueType m_iPartner;

	public class TDocument
	{
		public Int32 m_iComputer;

		public Int32 m_iSequence;

	}

	public List<TDocument> m_aDocuments;

	public string m_sLanguage;

	public CComboBox m_pCompany;

	public CComboBox m_pOffice;

	public CTextBox m_pPartnerSearch;

	public CDateTimePicker m_pFromDate;

	public CDateTimePicker m_pToDate;


	public CDateTimePicker m_pCreated;

	public CPaymentTerm m_pPaymentTerm;

	public CComboBox m_pPayment;

	public CPanel m_pLayout;

	public Hashtable m_pOffices;

	public XmlElement m_pXmlPartner;

	public ContextMenuStrip m_pMenu;

	public CTextBox m_pOrderNumber;

	public CButton m_pSubmit;

	public CTextBox m_pNotice;

	public CButton m_pImportNotice;

	public Hashtable m_pPredefinedDocuments;

	public Hashtable m_pCompanies;


	public CButton m_pImportOrderNumber;

	public bool m_bInitializeDataGridDisabled;

	public CDataGridView m_pDocuments;

	public CDataGridView m_pItems;

	public CCommunicationDocument m_pRPayments;

	public CButton m_pLinkAll;

	public CButton m_pUnLinkAll;

	public CButton m_pSearch;

	private void Destroy()
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	public static CWndAddPackingList Instance
	{
		get
		{
			string sDebug;
			
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CWndAddPackingList();
				}
			}
			catch (Exception pException)
			{
				sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sDebug);
				CDebug.Write(sDebug);
				CDebug.SendMail("Debug report", sDebug);
				CDebug.Show(sDebug, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void InitializeDataGrid()
	{
		string sDebug;

		try
		{
			InitializeDataGrid(true);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <summary>
	/// Reloads the partner named by m_iPartner and refreshes everything that depends on it. The
	/// labels are cleared first, so a failed lookup leaves them empty.
	/// </summary>
	public void InitializePartner()
	{
		string sDebug;
		
		try
		{
			// Change events are suppressed so that writing the search box from code is not handled
			// as user input.
			m_pPartnerSearch.m_bEventsDisabled = true;
		
			m_pPartnerSearch.m_pValue = null;

			m_pPartnerSearch.m_bEventsDisabled = false;

			((Label)m_pLayout["pPartner[Id]"].Label).Text = "";
			((Label)m_pLayout["pPartner[Address]"].Label).Text = "";

			if (m_iPartner != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();

				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));

				pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(m_iPartner));

				CCommunicationDocument pResponse = CManager.Send(
				CManager.m_pSession,
				pRequest,
				CManager.m_iTimeoutConnection,
				CManager.m_iTimeoutSendHeaderAndContent,
				CManager.m_iTimeoutReceiveOneBuffer,
				true,
				false,
				true,
				false
				
				) as CCommunicationDocument;

				XmlElement pXmlPartner = pResponse["Packet"]["Partner"];

				if (pXmlPartner != null)
				{
					// All four attributes must be present. A missing one throws here and is caught
					// below, which also skips the refreshes that follow.
					string sAddress = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sAddress"].Value) as string;
					string sCity = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sCity"].Value) as string;
					string sId = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sId"].Value) as string;
					string sTitle = CXml.XmlToObj(typeof(string), pXmlPartner.Attributes["sTitle"].Value) as string;

					m_pPartnerSearch.m_bEventsDisabled = true;

					m_pPartnerSearch.m_pValue = sTitle;

					m_pPartnerSearch.m_bEventsDisabled = false;
					
					((Label)m_pLayout["pPartner[Id]"].Label).Text = sId;
					((Label)m_pLayout["pPartner[Address]"].Label).Text = sAddress + ", " + sCity;
				}
				else
				{
					CDebug.Show(CTranslator.Translate("WndAddPackingList_" + "54D21A41", "Partner ne obstaja."), CDebug.Error);

					// A partner the server does not return is dropped, and m_pXmlPartner is set to
					// null below.
					m_iPartner = null;
				}

				m_pXmlPartner = pXmlPartner;
			}
			else
			{
				m_pXmlPartner = null;
			}

			// These run only after m_iPartner and m_pXmlPartner are settled, including when the
			// lookup has just cleared them.
			InitializePaymentTerm();

			InitializeDataGrid();

			InitializeScreen();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void UnLinkAll()
	{
		string sDebug;
		
		try
		{
			// Moving the current cell off a bCollect cell ends its edit first, so a pending check
			// there cannot overwrite the cleared value.
			if (m_pDocuments.CurrentCell != null && m_pDocuments.CurrentCell.ColumnIndex == m_pDocuments.Columns["bCollect"].Index)
			{
				m_pDocuments.CurrentCell = m_pDocuments["pCreated", m_pDocuments.CurrentCell.RowIndex];
			}

			// Events stay off during the bulk change, so per-row handlers do not run. Items are
			// rebuilt once afterwards.
			m_pDocuments.m_bEventsDisabled = true;

			for (Int32 i = 0; i < m_pDocuments.Rows.Count; i++)
			{
				m_pDocuments.Rows[i].Cells["bCollect"].Value = false;
			}

			m_pDocuments.m_bEventsDisabled = false;

			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void InitializeItems()
	{
		string sDebug;
		
		try
		{
			InitializeItems(true);
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnClosing(object oSender, CancelEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// The instance is reused, so partner, documents and language are cleared for the next
			// opening.
			m_iPartner = null;

			m_aDocuments = null;

			m_sLanguage = null;

			// The pending cell edit is ended before the rows are removed. The items grid is then
			// rebuilt from the now empty document list.
			m_pDocuments.EndEdit();

			m_pDocuments.Rows.Clear();

			InitializeItems();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnDoubleClick(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			if (oSender == m_pDocuments)
			{
				PrintDocument();
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnResize(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			bool bMaximized = WindowState == FormWindowState.Maximized;

			COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
			// The maximized flag is always stored. Width and height are stored only in the normal
			// state, so the remembered size is not replaced by the maximized one. Options are
			// saved on every resize event.
			if (!bMaximized)
			{
				COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("iWidth", CXml.ObjToXml(Width));
				COptions.m_pOptions["Options"]["WndAddPackingList"].SetAttribute("iHeight", CXml.ObjToXml(Height));
			}
			
			COptions.SaveOptions();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	public void OnColumnHeaderMouseClick(object oSender, DataGridViewCellMouseEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			if (oSender == m_pItems)
			{
				// Each sortable column has a second key as a tie-breaker: items with equal sCipher
				// are ordered by pCreated. Clicks on other headers do nothing.
				if (pArguments.ColumnIndex == m_pItems.Columns["sCipher"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("sCipher", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
				else if (pArguments.ColumnIndex == m_pItems.Columns["sTitle"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("sTitle", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
				else if (pArguments.ColumnIndex == m_pItems.Columns["pCreated"].Index)
				{
					CDataGridViewComparer pComparer = new CDataGridViewComparer();

					pComparer.m_aColumns.Add(new CComparer.Column("pCreated", CComparer.Default));
					pComparer.m_aColumns.Add(new CComparer.Column("sCipher", CComparer.Default));
					
					m_pItems.Sort(pComparer);
				}
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	/// <summary>
	/// Explicit disposal runs Destroy, then base disposal even if Destroy throws. The finalizer
	/// path skips Destroy.
	/// </summary>
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bManual)
	{
		if (bManual)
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
