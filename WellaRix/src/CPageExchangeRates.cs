/*
 * Shows exchange rates on a tab page that is created once and shared. InitializePage sets the date
 * to today, asks the server for the list of rate pairs, fills m_pExchangeRate from the reply and
 * prints the grid. Changes to the rate, date, range or period checkbox arrive through
 * OnValueChanged, which either reprints or empties the grid. Each handler catches its own
 * exceptions and reports them through CDebug.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml; 

partial class CPageExchangeRates : CPage
{
	public static CPageExchangeRates m_pInstance = null;

	public CPanel m_pLayout;

	public CDataGridView m_pDataGrid;

	public CDateTimePicker m_pDate;
	public CComboBox m_pExchangeRate;
	
	public CCheckBox m_pPeriodDate; 
	public CDateTimePicker m_pFromDate;
	public CDateTimePicker m_pToDate;
	
	public CButton m_pRefreshValues;

	public Hashtable m_pRefresh = new Hashtable(); 

	public enum PrintType
	{
		DataGrid = 1
	}
	
	public ArrayList m_aTypes;
	
	public static string m_sLastError;

	/// <summary>
	/// Creates the page on first access; if construction throws, the error is reported, null is
	/// returned and the next access tries again.
	/// </summary>
	public static CPageExchangeRates Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageExchangeRates();
				}
			}
			catch (Exception ex)
			{
				// Joins the exception's message and stack with the current call stack, then logs,
				// writes, mails and shows it; every catch here uses this same report.
				string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

				CDebug.Debug(sMessage); 

				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}
		
	public override void InitializePage()
	{
		try
		{
			// Today's date is assigned while m_bEventsDisabled is set, and the flag is cleared
			// right after so later user changes still reach the handlers.
			m_pDate.m_bEventsDisabled = true;
			m_pDate.Value = DateTime.Now;
			m_pDate.m_bEventsDisabled = false;

			// Initialise the screen controls
			InitializeScreen(); 

			// Send request 
			CCommunicationDocument pOutDocument = new CCommunicationDocument();
			pOutDocument["Packet"].AppendChild(pOutDocument.CreateElement("GetExchangeRates"));
			// Blocks until the reply arrives, using the manager's configured timeouts; the reply's
			// Packet element holds one child per rate pair.
			CCommunicationDocument pInDocument = CManager.Send(CManager.m_pSession, pOutDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			
			// Parse document and populate the exchange rate list 
			m_pExchangeRate.Items.Clear(); 

			// A child that is not an XmlElement makes the cast yield null and ends the loop;
			// elements with other names are skipped.
			for (XmlElement pChildCategory = pInDocument["Packet"].FirstChild as XmlElement; pChildCategory != null; pChildCategory = pChildCategory.NextSibling as XmlElement)
			{
				if (pChildCategory.Name != "ExchangeRate") { continue; }

				XmlElement pXmlExchangeRate = pChildCategory as XmlElement; 

				string sRate = CXml.XmlToObj(typeof(string), pXmlExchangeRate.Attributes["sRate"].Value) as string;

				// A rate such as "EUR:USD" splits into EUR and USD and is listed as "EUR => USD",
				// with the raw string kept as the item's value; a rate with no colon throws on
				// asSplited[1] and the catch ends the whole initialisation.
				String[] asSplited = sRate.Split(new char[] {':'}); 

				m_pExchangeRate.Items.Add(new CComboBoxItem(sRate, String.Format("{0} => {1}", asSplited[0], asSplited[1])));
			}
			
			// Turning sorting on and straight off sorts the loaded items once, so the entry
			// inserted next stays at index 0.
			m_pExchangeRate.Sorted = true; 
			m_pExchangeRate.Sorted = false;

			m_pExchangeRate.Items.Insert(0, new CComboBoxItem(null, CTranslator.Translate("PageExchangeRates" + "_" + "52D96736", "Vse tečajnice")));
			m_pExchangeRate.SelectedIndex = 0;

			Print(); // Print exchange rates
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void InitializeButtons()
	{
		try
		{
			base.InitializeButtons();
			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	public void OnKeyDown(object sender, KeyEventArgs pKeyEventArgs)
	{
		try
		{
			if (pKeyEventArgs.Handled) { return; }
			// Only the page currently selected in its parent reacts, so keys pressed while another
			// page is shown are ignored.
			if (m_pParent == null || m_pParent.SelectedPage != this) { return; }

			switch (pKeyEventArgs.KeyCode)
			{
				case Keys.F1:
				{
					Add();
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F2:
				{
					UpdateValues(); 
					pKeyEventArgs.Handled = true;
					break;
				}
				case Keys.F5:
				{
					// F5 reloads the list and grid but leaves the event unhandled, so other
					// listeners still see it.
					InitializePage(); 
					break;
				}
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnDoubleClick(object sender, EventArgs pEventArgs)
	{
		try
		{
			// Double-clicking the grid takes the same editing path as F2.
			if (sender == m_pDataGrid)
			{
				UpdateValues(); 
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(object sender, EventArgs args)
	{
		try
		{
			if (sender == m_pExchangeRate)
			{
				// Every filter control follows one rule: in period mode the grid is only emptied,
				// in single-date mode it is reprinted at once.
				if (m_pPeriodDate.Checked)
				{
					m_pDataGrid.Rows.Clear();
				}
				else
				{
					Print();
				}
			}
			
			if (sender == m_pDate)
			{
				if (m_pPeriodDate.Checked)
				{
					m_pDataGrid.Rows.Clear();
				}
				else
				{
					Print();
				}
			}

			if (sender == m_pFromDate)
			{
				if (m_pPeriodDate.Checked)
				{
					m_pDataGrid.Rows.Clear();
				}
				else
				{
					Print();
				}
			}
			
			if (sender == m_pToDate)
			{
				if (m_pPeriodDate.Checked)
				{
					m_pDataGrid.Rows.Clear();
				}
				else
				{
					Print();
				}
			}
			
			if (sender == m_pPeriodDate)
			{
				InitializeScreen();

				if (m_pPeriodDate.Checked)
				{
					m_pDataGrid.Rows.Clear(); 
				}
				else
				{
					Print();
				}
			}
		}
		catch (Exception ex) 
		{
			string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sMessage); 

			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	static public bool StaticRefresh(CExchangeRates.Type pType, TSession pSession, DateTime pDate)
	{
		// Forwards with a null fourth argument; U1 marshalling makes the bool a one-byte value
		// across interop.
		return StaticRefresh(pType, pSession, pDate, (string)null); 
	}
	
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] System.Boolean dispose) 
	{
		if (dispose == true)
		{
			base.Dispose(true); // Get rid of managed resources. 
		}
		else
		{
			base.Dispose(false);
		}
	}
}
