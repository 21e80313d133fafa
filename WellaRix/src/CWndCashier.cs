using System;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Management;

partial class CWndCashier
{
	private int m_iLastComputer;
	private int m_iLastSequence;

	public CWndCashier()
	{
		string sException;

		try
		{
		}

		catch(Exception pException)
		{
			// Every handler in this file builds its report from the exception's own trace plus the
			// current call stack. It then logs, writes, mails and shows that report and never
			// rethrows, so callers only ever see false, null or nothing.
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/**
	 * Configures debugging
	 *
	 * \param bDebug Use debugging
	 * \param bVerbose Be verbose (debug network)
	 * \param bDebugToFile Save debugging information to file
	 */

	public void Debug(bool bDebug, bool bVerbose, bool bDebugToFile)
	{
		string sException;

		try
		{
			// The verbose switch is set on the request class itself, so it affects every network
			// request, not only those made through this window.
			CHttpWebRequest.m_bDebug = bVerbose;
			CDebug.m_bDebugToFile = bDebugToFile;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/**
	 * Login user
	 *
	 * \param sUsername Username
	 * \param sPassword Password
	 * \param bSwitchUser Switch previous user
	 * \return True if login successful
	 */

	public bool Login(string sUsername, string sPassword, bool bSwitchUser)
	{
		TSession pSession;
		string sException;
		string sServiceAddress;
		string sWorkstationUsername;
		string sWorkstationPassword;

		try
		{
			// The service address and workstation credentials come from the Manager options saved
			// by the login-options window. The caller supplies only the cashier's own user name
			// and password.
			sServiceAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as string;
			sWorkstationUsername = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as string;
			sWorkstationPassword = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as string;

			pSession = CManager.CreateSession(sServiceAddress, sWorkstationUsername, sWorkstationPassword, sUsername, sPassword, true);

			// A session that could not be created yields false here without any report from this
			// method.
			if(pSession == null)
			{
				return false;
			}

			// The label is changed only after the manager accepts the login. It shows the title of
			// CManager.m_pSession, not of the local pSession.
			if(CManager.Instance.Login(pSession, bSwitchUser) == true)
			{
				(CWndManager.Instance.m_pLayout["pUsername"].Label as Label).Text = CManager.m_pSession.m_sTitle;

				return true;
			}
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Logout user
	 *
	 * \param sUsername Username
	 * \return True if logout successful
	 */

	public bool Logout(string sUsername)
	{
		string sException;

		try
		{
			// An unknown user name is not an error: nothing is logged out and true is still
			// returned.
			if(CManager.m_pSessions.ContainsKey(sUsername) == true)
			{
				CManager.Instance.Logout(CManager.m_pSessions[sUsername] as TSession);
			}

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Opens a document
	 *
	 * \param iCashier Cashier
	 * \param iDocumentType Document type
	 * \return True if open document successful
	 */

	public bool OpenDocument(int iCashier, int iDocumentType)
	{
		CPageCashier pPageCashier;
		string sException;

		try
		{
			// Each cashier operation here returns false without a report unless the manager is in
			// the Running state.
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			// The cashier page is brought to the front before the document is opened on it.
			CWndManager.Instance.SelectPage((CPage) pPageCashier);

			if(pPageCashier.OpenDocument(iCashier, iDocumentType, true, true) == false)
			{
				return false;
			}

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Sets document notice
	 *
	 * \param sNotice Notice
	 * \return True if operation successful
	 */

	public bool SetNotice(string sNotice)
	{
		CPageCashier pPageCashier;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			if(pPageCashier == null)
			{
				return false;
			}

			// The notice is stored on the page before UpdateNotice is called.
			pPageCashier.m_sNotice = sNotice;

			pPageCashier.UpdateNotice();

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Sets document partner
	 *
	 * \param bUseDiscount Use partner's discount
	 * \param iPartner Partner
	 * \return True if operation successful
	 */

	public bool SelectPartner(bool bUseDiscount, ValueType iPartner)
	{
		CPageCashier pPageCashier;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			if(pPageCashier == null)
			{
				return false;
			}

			// iPartner is boxed, so null can be passed through unchanged.
			pPageCashier.SelectPartner(bUseDiscount, iPartner, null);

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Adds an item to a document
	 *
	 * \param pXmlItem Item{iItem, iAmount, bReadOnly, iOriginalValue, iDiscount, iValue, iUser}
	 * \return True if the operation was successful
	 */

	public bool AddItem(XmlElement pXmlItem)
	{
		CPageCashier pPageCashier;
		DataGridViewRow pRow;
		ValueType iItem;
		ValueType iOriginalValue;
		ValueType iDiscount;
		ValueType iValue;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			if(pPageCashier == null || pXmlItem == null)
			{
				return false;
			}

			iItem = CXml.XmlToObj(typeof(int), pXmlItem.GetAttribute("iItem")) as ValueType;

			if(iItem == null)
			{
				return false;
			}

			// The page puts the item (and the normatives sold with it) into the basket's trailing
			// empty row; an unknown item leaves the row empty, with the reason shown by the page.
			pRow = pPageCashier.AddItem(iItem, CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iAmount")) as ValueType);

			if(pRow == null || pRow.Cells["iItem"].Value == null)
			{
				return false;
			}

			// A read-only row keeps its item and amount: the cashier can't change them.
			if(CXml.XmlToObj(typeof(bool), pXmlItem.GetAttribute("bReadOnly")) as bool? == true)
			{
				pRow.Cells["sCipher"].ReadOnly = true;
				pRow.Cells["iAmount"].ReadOnly = true;
			}

			// Given prices replace the item's: the original (retail) price, the special discount in
			// percent, or the price with the discount, which sets the discount that gives it.
			iOriginalValue = CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iOriginalValue")) as ValueType;
			iDiscount = CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iDiscount")) as ValueType;
			iValue = CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iValue")) as ValueType;

			if(iOriginalValue != null)
			{
				pRow.Cells["iOriginalValue"].Value = (decimal) iOriginalValue;
			}

			if(iDiscount != null)
			{
				pRow.Cells["iDiscount"].Value = (decimal) iDiscount == 0m ? null : (object) (decimal) iDiscount;
			}

			if(iValue != null)
			{
				if(!(pRow.Cells["iOriginalValue"].Value is decimal) || (decimal) pRow.Cells["iOriginalValue"].Value == 0m)
				{
					pRow.Cells["iOriginalValue"].Value = (decimal) iValue;
					pRow.Cells["iDiscount"].Value = null;
				}
				else
				{
					decimal iNewDiscount = (1m - (decimal) iValue / (decimal) pRow.Cells["iOriginalValue"].Value) * 100m;

					pRow.Cells["iDiscount"].Value = iNewDiscount == 0m ? null : (object) iNewDiscount;
				}
			}

			pPageCashier.CalculateRow(pRow);
			pPageCashier.CalculateTotal();

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Adds an item to a document.
	 *
	 * \param iItem Item
	 * \param iAmount Amount
	 * \param bReadOnly Read-only
	 * \param iOriginalValue Original value
	 * \param iDiscount Special discount
	 * \param iValue Value
	 * \param iUser User id
	 * \return True if the operation was successful
	 */

	public bool AddItem(int iItem, decimal iAmount, bool bReadOnly, ValueType iOriginalValue, ValueType iDiscount, ValueType iValue, ValueType iUser)
	{
		XmlElement pXmlElement;
		XmlDocument pXmlDocument;
		string sException;

		try
		{
			pXmlDocument = new XmlDocument();

			// All arguments travel as attributes of a single Item element, each named after its
			// parameter, and are handed to the XML overload.
			pXmlDocument.AppendChild(pXmlDocument.CreateElement("Item"));

			pXmlElement = pXmlDocument["Item"];
			pXmlElement.SetAttribute("iItem", CXml.ObjToXml(iItem));
			pXmlElement.SetAttribute("iAmount", CXml.ObjToXml(iAmount));
			pXmlElement.SetAttribute("bReadOnly", CXml.ObjToXml(bReadOnly));
			pXmlElement.SetAttribute("iOriginalValue", CXml.ObjToXml(iOriginalValue));
			pXmlElement.SetAttribute("iDiscount", CXml.ObjToXml(iDiscount));
			pXmlElement.SetAttribute("iValue", CXml.ObjToXml(iValue));
			pXmlElement.SetAttribute("iUser", CXml.ObjToXml(iUser));

			return AddItem(pXmlElement);
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Adds an item to a document
	 *
	 * \param iItem Item
	 * \param iAmount Amount
	 * \param bReadOnly Read-only
	 * \param iOriginalValue Original value
	 * \param iDiscount Special discount
	 * \param iValue Value
	 * \return True if the operation was successful
	 */

	public bool AddItem(int iItem, decimal iAmount, bool bReadOnly, ValueType iOriginalValue, ValueType iDiscount, ValueType iValue)
	{
		// The user is passed as null.
		return AddItem(iItem, iAmount, bReadOnly, iOriginalValue, iDiscount, iValue, null);
	}

	/**
	 * Adds an item to a document
	 *
	 * \param iItem Item
	 * \param iAmount Amount
	 * \param bReadOnly Read-only
	 * \return True if the operation was successful
	 */

	public bool AddItem(int iItem, decimal iAmount, bool bReadOnly)
	{
		// Original value, discount, value and user are all passed as null.
		return AddItem(iItem, iAmount, bReadOnly, null, null, null);
	}

	/**
	 * Shows a dialog
	 *
	 * \param iWidth Width
	 * \param iHeight Height
	 * \param sTitle Title
	 * \return Result array
	 */

	public int[] ShowDialog(int iWidth, int iHeight, string sTitle)
	{
		// The last two arguments are passed as null.
		return ShowDialog(iWidth, iHeight, sTitle, null, null);
	}

	/**
	 * Shows the cash register to the user as a dialog
	 *
	 * \param iWidth Width
	 * \param iHeight Height
	 * \param sTitle Title
	 * \param iLeft Left edge on the screen (null: centred)
	 * \param iTop Top edge on the screen (null: centred)
	 * \return Array (computer, sequence) of the stored document, null if the dialog was closed
	 * without one
	 */

	public int[] ShowDialog(int iWidth, int iHeight, string sTitle, ValueType iLeft, ValueType iTop)
	{
		CWndManager pWndManager;
		CPageCashier pPageCashier;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return null;
			}

			pWndManager = CWndManager.Instance;
			pPageCashier = pWndManager.m_pPageCashier;

			if(pPageCashier == null)
			{
				return null;
			}

			// A form that is on the screen can't be shown modally, so the main window is hidden
			// first; it is shown again only by the next dialog.
			if(pWndManager.Visible == true)
			{
				pWndManager.Hide();
			}

			pWndManager.WindowState = FormWindowState.Normal;
			pWndManager.Size = new System.Drawing.Size(iWidth, iHeight);
			pWndManager.Text = sTitle;

			if(iLeft != null && iTop != null)
			{
				pWndManager.StartPosition = FormStartPosition.Manual;
				pWndManager.Location = new System.Drawing.Point(Convert.ToInt32(iLeft), Convert.ToInt32(iTop));
			}
			else
			{
				pWndManager.StartPosition = FormStartPosition.CenterScreen;
			}

			pWndManager.SelectPage((CPage) pPageCashier);

			m_iLastComputer = -1;
			m_iLastSequence = -1;

			// The stored document ends the dialog (OnDocumentAdded). Closing the dialog hands control
			// back to the calling program, which ends the program itself (Die), so the window's
			// closing must not end it meanwhile.
			pPageCashier.DocumentAdded += new CPageCashier.DocumentEventHandler(OnDocumentAdded);
			pWndManager.FormClosed -= new FormClosedEventHandler(pWndManager.OnClosed);

			// Mono's ShowDialog disables every open form, this hidden one among them, so once its
			// modal loop runs the window is enabled again and the cursor put into the basket's entry
			// row (selected while hidden): it takes the user's keys and clicks.
			pWndManager.BeginInvoke(new MethodInvoker(delegate { pWndManager.Enabled = true; pPageCashier.LastRow(); }));

			try
			{
				if(pWndManager.ShowDialog() != DialogResult.OK)
				{
					return null;
				}
			}
			finally
			{
				pWndManager.FormClosed += new FormClosedEventHandler(pWndManager.OnClosed);
				pPageCashier.DocumentAdded -= new CPageCashier.DocumentEventHandler(OnDocumentAdded);
			}

			return new int[]{m_iLastComputer, m_iLastSequence};
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return null;
	}

	/**
	 * Clean up
	 */

	public void Die()
	{
		try
		{
			// Exceptions during shutdown are swallowed without any report, so Die never throws to
			// its caller.
			CManager.Die(false);
		}
		catch(Exception)
		{
		}
	}

	/**
	 * Makes a storno clone of a specified invoice
	 *
	 * \param iComputer Computer id
	 * \param iSequence Sequence
	 * \return Array (computer, sequence) if successful
	 */

	public int[] Storno(int iComputer, int iSequence)
	{
		// Both results stay 0 unless CPageDocuments.Storno reports success, in which case an array
		// is returned. Otherwise the result is null.
		int iNewComputer = 0;
		int iNewSequence = 0;
		string sException;

		try
		{
			if(CPageDocuments.Storno(iComputer, iSequence, null, ref iNewSequence, ref iNewComputer) == true)
			{
				// Element 0 is the new computer and element 1 is the new sequence.
				return new int[]{iNewComputer, iNewSequence};
			}
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return null;
	}

	/**
	 * DEPRECATED, use SetRelaxPrestigeCustomer instead
	 *
	 * \param iCustomer1 Customer id
	 * \param iCustomer2 Alternate customer id
	 * \param sCipher Customer folder string
	 * \param sTitle Title/name
	 * \param sAddress Address
	 * \param sPost Post number
	 * \param sCity City
	 * \param sCountry Country id
	 * \param sCountryTitle Country name (title)
	 * \return True if operation successful
	 */

	public bool SetCustomer(ValueType iCustomer1, ValueType iCustomer2, string sCipher, string sTitle, string sAddress, string sPost, string sCity, string sCountry, string sCountryTitle)
	{
		// A warning is logged on every call, then all arguments are forwarded unchanged.
		CDebug.Debug("CWndCashier::SetCustomer: Warning ! Deprecated call to SetCustomer function. Call function SetRelaxPrestigeCustomer.");

		return SetRelaxPrestigeCustomer(iCustomer1, iCustomer2, sCipher, sTitle, sAddress, sPost, sCity, sCountry, sCountryTitle);
	}

	/**
	 * Sets Relax/Prestige customer
	 *
	 * \param iCustomer1 Customer id
	 * \param iCustomer2 Alternate customer id
	 * \param sCipher Customer folder string
	 * \param sTitle Title/name
	 * \param sAddress Address
	 * \param sPost Post number
	 * \param sCity City
	 * \param sCountry Country id
	 * \param sCountryTitle Country name (title)
	 * \return True if operation successful
	 */

	public bool SetRelaxPrestigeCustomer(ValueType iCustomer1, ValueType iCustomer2, string sCipher, string sTitle, string sAddress, string sPost, string sCity, string sCountry, string sCountryTitle)
	{
		CPageCashier pPageCashier;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			if(pPageCashier == null)
			{
				return false;
			}

			// Values are only stored on the page; nothing is checked or redrawn here. Null
			// arguments overwrite whatever was set before.
			pPageCashier.m_iRelaxPrestigeCustomer1 = iCustomer1;
			pPageCashier.m_iRelaxPrestigeCustomer2 = iCustomer2;
			pPageCashier.m_sRelaxPrestigeCustomerCipher = sCipher;
			pPageCashier.m_sRelaxPrestigeCustomerTitle = sTitle;
			pPageCashier.m_sRelaxPrestigeCustomerAddress = sAddress;
			pPageCashier.m_sRelaxPrestigeCustomerPost = sPost;
			pPageCashier.m_sRelaxPrestigeCustomerCity = sCity;
			pPageCashier.m_sRelaxPrestigeCustomerCountry = sCountry;
			pPageCashier.m_sRelaxPrestigeCustomerCountryTitle = sCountryTitle;

			return true;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	/**
	 * Displays Relax/Prestige customer's credit
	 *
	 * \return True if operation successful
	 */

	public bool DisplayRelaxPrestigeCustomersCredit()
	{
		CPageCashier pPageCashier;
		string sException;

		try
		{
			if(CManager.m_iStatus != CManager.Status.Running)
			{
				return false;
			}

			pPageCashier = CWndManager.Instance.m_pPageCashier;

			if(pPageCashier == null)
			{
				return false;
			}

			// The page's own result is passed through unchanged.
			return pPageCashier.DisplayRelaxPrestigeCustomersCredit();
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}

		return false;
	}

	private void OnDocumentAdded(Object pSender, CPageCashier.DocumentEventArgs pE)
	{
		string sException;

		try
		{
			// Both values are reset to -1 first, so an event without a computer or sequence cannot
			// leave the previous document's key behind.
			m_iLastComputer = -1;
			m_iLastSequence = -1;

			if(pE.m_iComputer != null && pE.m_iSequence != null)
			{
				m_iLastComputer = (int) pE.m_iComputer;
				m_iLastSequence = (int) pE.m_iSequence;
			}

			// Setting DialogResult on a form shown modally closes that form.
			CWndManager.Instance.DialogResult = DialogResult.OK;
		}

		catch(Exception pException)
		{
			sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}
}
