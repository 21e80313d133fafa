#define WITH_DEBUG_TO_MAIL

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

partial class CPageLogins : CPage
{
	/**
	 * @brief hranjenje zadnje kreirane instance tega razreda
	 */
	public static CPageLogins m_pInstance = null;

	/**
	 * @brief kontejner vseh kontrol posameznega liste
	 */
	public CPanel m_pLayout = null;

	/**
	 * @brief mreža urejevalnik vrstic
	 */
	public CDataGridView m_pDataGrid = null;

	/**
	 * @brief uporabnik, ki ga urejamo
	 */
	public ValueType m_iUser = null;

	/**
	 * @brief trenutni naziv uporabnika
	 */
	public string m_sUserTitle;

	/**
	 * @brief kontrola za izbiro uporabnika za katerega urejamo rolo
	 */
	public CTextBox m_pUserSearch = null;

	/**
	 * @brief datum od
	 */
	public CDateTimePicker m_pFromDate = null;

	/**
	 * @brief datum do
	 */
	public CDateTimePicker m_pToDate = null;

	/**
	 * @brief gumb osveži
	 */
	public CButton m_pRefresh = null;

	/**
	 * @brief hranilnik vrstic datagrida
	 */
	public Hashtable m_pDataGridRows = new Hashtable();
    
    /**
	 * @brief Polož za vnos dovoljenega časa za logout 
	 */
    public CComboBox m_pAllowedLogoutTime = null;

	/**
	 * @brief sprostitev virov
	 */
	protected override void Dispose(bool disposing)
	{
		if (disposing == true)
		{
			try
			{
			}
			finally
			{
				base.Dispose(disposing);
			}

			return;
		}

		base.Dispose(disposing);
	} //Dispose


    /**
	 * @brief Statusi dnevnika prijave.
	 */
    public enum LogStatus : sbyte
    {
        LoggedOut = 0,                   /** < Revizijska sled - Odjava. */
        LoggedIn = 1,                    /** < Revizijska sled - Prijava. */
        AllowedLogoutTime = 2            /** < Revizijska sled - Dovoljen čas za odjavo */
    }

    /**
	 * @brief Časovna os za zapise dnevnika prijave.
	 */
    public class TLog
    {
        public DateTime m_pLogin;           /** < Datum in čas prijave. */
        public DateTime m_pLogout;          /** < Datum in čas odjave. */
        public LogStatus m_iStatus;         /** < Označuje trenutni status. */
    };

    /**
	 * @brief API za dostop do zadnje kreirane instance tega razreda
	 */
	public static CPageLogins Instance
	{
		get
		{
		    try 
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageLogins();
                }				
            } 
            catch (Exception pException) 
            {
                string sDebug;
			    sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			    CDebug.Debug(sDebug);
                CDebug.Write(sDebug);
            #if WITH_DEBUG_TO_MAIL
			    CDebug.SendMail("Debug report", sDebug);			
            #endif // #if WITH_DEBUG_TO_MAIL
			    CDebug.Show(sDebug, CDebug.Error);
            }

            return m_pInstance;
        }
	}

	/**
	 * @brief konstruktor
	 */
	public CPageLogins()
	{
		try
		{
			BackColor = Color.White;
			Text = CTranslator.Translate("PageLogins" + "_" + "TITLE", "Prijave");

			// razporeditev kontrol: uporabnik, datum od, datum do, osveži in mreža dni
			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
				"<tr height=\"22px\">" +
					"<td width=\"80px\">" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "USER", "Uporabnik")) + "</td>" +
					"<td width=\"200px\" id=\"pUserSearch\"></td>" +
					"<td width=\"70px\" style=\"padding-left: 10px\">" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "FROMDATE", "Datum od")) + "</td>" +
					"<td width=\"110px\" id=\"pFromDate\"></td>" +
					"<td width=\"70px\" style=\"padding-left: 10px\">" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "TODATE", "Datum do")) + "</td>" +
					"<td width=\"110px\" id=\"pToDate\"></td>" +
					"<td width=\"85px\" id=\"pRefresh\" style=\"padding-left: 5px\"></td>" +
					"<td width=\"*\"></td>" +
				"</tr>" +
				"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\" style=\"padding-top: 10px\"></td></tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			// izbira uporabnika (Enter odpre seznam uporabnikov)
			m_pUserSearch = new CTextBox(typeof(String));
			m_pUserSearch.m_bSelectAll = true;
			m_pUserSearch.KeyDown += new KeyEventHandler(OnKeyDown);
			m_pLayout["pUserSearch"].Controls.Add(m_pUserSearch);

			m_pFromDate = new CDateTimePicker();
			m_pFromDate.Value = DateTime.Now;
			m_pLayout["pFromDate"].Controls.Add(m_pFromDate);

			m_pToDate = new CDateTimePicker();
			m_pToDate.Value = DateTime.Now;
			m_pLayout["pToDate"].Controls.Add(m_pToDate);

			m_pRefresh = new CButton();
			m_pRefresh.Text = CTranslator.Translate("PageLogins" + "_" + "REFRESH", "Osveži");
			m_pLayout["pRefresh"].Controls.Add(m_pRefresh);
			m_pRefresh.Submit += new EventHandler(OnSubmit);

			// mreža: en dan v vrstici, prijave kot časovna os dneva
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pDataGrid.CurrentCellChanged += new EventHandler(OnCurrentCellChanged);
			m_pDataGrid.CellPainting += new DataGridViewCellPaintingEventHandler(OnCellPainting);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("pDate", CTranslator.Translate("PageLogins" + "_" + "DATE", "Datum"), typeof(DateTime), "dd.MM.yyyy");
				cColumn.Width = 100;
				m_pDataGrid.Columns.Add(cColumn);
			}
			{
				CDataGridViewTextBoxColumn cColumn = new CDataGridViewTextBoxColumn("pLogins", CTranslator.Translate("PageLogins" + "_" + "LOGINS", "Tarča ure"), typeof(string), null);
				cColumn.CellTemplate = new CDataGridViewLoginsCell();
				cColumn.Width = 480;
				cColumn.m_bFill = true;
				m_pDataGrid.Columns.Add(cColumn);
			}
		}
		catch (Exception pException)
		{
			string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
		#if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);
		#endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
		}
	} // CPageLogins()

    /**
	 * @brief inicializacija strani
	 */
	public override void InitializePage()
	{
	   try 
       {
            // inicializacija uporabnika
            m_iUser = null;
            InitializeUser();

            m_pFromDate.m_bEventsDisabled = true;
            m_pToDate.m_bEventsDisabled = true;
            m_pFromDate.m_bEventsDisabled = false;
            m_pToDate.m_bEventsDisabled = false;

            // pobriši prejšni rezultat zadnjega iskanja
			m_pDataGrid.Rows.Clear();			
       } 
       catch (Exception pException) 
       {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
       }
	} // void InitializePage()

	/**
	 * @brief metoda ki se izvede v izvornem threadu ob zaključku inicializacije orodne vrstice gumbov
	 */
	public override void InitializeButtons()
	{
        try 
        {
            base.InitializeButtons();
		    // prikaži gumb za tiskanje
		    CWndManager.Instance.m_pToolbarButtons.Controls["Print"].Show();
        } 
        catch (Exception pException) 
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void InitializeButtons()

    /**
	 * @brief inicializacija trenutnega uporabnika
	 */
	public void InitializeUser()
	{
	    try 
        {
            // ponastavi polji za izbiro uporabnika
            m_pUserSearch.m_bEventsDisabled = true;
            m_pUserSearch.m_pValue = null;
            m_pUserSearch.m_bEventsDisabled = false;
            m_sUserTitle = null;

            if (m_iUser != null)
            {
                CCommunicationDocument pSendDocument = new CCommunicationDocument();

                pSendDocument["Packet"].AppendChild(pSendDocument.CreateElement("GetUsers"));
                pSendDocument["Packet"]["GetUsers"].SetAttribute("iUser", CXml.ObjToXml(m_iUser));

                // pošlji in preveri rezultat			   			
                CCommunicationDocument pResultDocument = CManager.Send(CManager.m_pSession, pSendDocument,
                    CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                    true, false, true, false) as CCommunicationDocument;

                XmlElement pUser = pResultDocument["Packet"]["User"];

                // naziv izbranega uporabnika polji
                m_pUserSearch.m_bEventsDisabled = true;
                m_pUserSearch.m_pValue = CXml.XmlToObj(typeof(string), pUser.Attributes["sTitle"].Value)as string;
                m_pUserSearch.m_bEventsDisabled = false;
                m_sUserTitle = CXml.XmlToObj(typeof(string), pUser.Attributes["sTitle"].Value)as string;
            }

            // pobriši prejšni rezultat zadnjega iskanja
			m_pDataGrid.Rows.Clear(); 
        } 
        catch (Exception pException) 
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void InitializeUser()

    /**
	 * @brief Tip tiskanja.
	 */
    public enum PrintType
    {
        DataGrid = 1,      /** < Tiskanje v datagrid. */
        Printer  = 2,      /** < Tiskalnik. */
        ExportCSV = 3,     /** < Izvoz v CVS datoteko. */
        ExportTXT = 4      /** < Izvo v TXT datoteko. */
    };


	/**
	 * @brief tiskanje vrstic
	 * @param pType tip tiskanja
	 */
	public void Print(PrintType pType, bool bFetchData)
	{
        try 
        {
            CWndProgress.Show(1000);

			CCommunicationDocument pDocument = null;
			if (bFetchData == false)
			{
			    pDocument = new CCommunicationDocument();
			}
			else
			{    
                // preveri izbrane uporabnike
                if (m_iUser == null)
                {
                    CWndProgress.Hide();
                    CDebug.Show(CTranslator.Translate(
                        "PageLogins" + "_" + "516D0401", "Uporabnik ni izbran."),
                        CDebug.Error);
                    return;
                }
			 
                // Pripravi sporočilo
				CCommunicationDocument pSendDocument = new CCommunicationDocument();

                pSendDocument["Packet"].AppendChild(pSendDocument.CreateElement("GetLog"));

                // Uporabnik
                pSendDocument["Packet"]["GetLog"].SetAttribute("iUser", CXml.ObjToXml(m_iUser));

                // Datum od
                DateTime pFromDate = new DateTime(m_pFromDate.Value.Year, m_pFromDate.Value.Month, m_pFromDate.Value.Day,
                    0, 0, 0);
                pSendDocument["Packet"]["GetLog"].SetAttribute("pFromDate", CXml.ObjToXml(pFromDate));

                // Datum do
                DateTime pToDate = new DateTime(m_pToDate.Value.Year, m_pToDate.Value.Month, m_pToDate.Value.Day,
                    23, 59, 59);
                pSendDocument["Packet"]["GetLog"].SetAttribute("pToDate", CXml.ObjToXml(pToDate));


				// pošlji in preveri rezultat	
				pDocument = CManager.Send(CManager.m_pSession, pSendDocument,
                    CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                    true, false, true, false) as CCommunicationDocument;

			}

            if (pType == PrintType.Printer)
			{
                // setaj povratni klic tiskanja
				// thread v custom printing
				// object je ref kateri potuje v povratnem klicu
				object[] vData = new object[]
				{
					pDocument
				};
				CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintCallBack), vData);

				// setaj privzete nastavitve
				CCommon.SetPrintPreviewDefaults(null,
					1, null, null);

                // Pokaži predogled
				CWndPrintPreview.Instance.ShowDialog();
			}
			else 
			{
				StringBuilder sbText = null;
				Print(pType, pDocument, ref sbText);
				CWndProgress.Hide();
			}
        } 
        catch (Exception pException)
        {
            CWndProgress.Hide();
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void Print(PrintType pType, bool bFetchData)

	/**
	 * @brief izbira uporabnika: Enter v polju uporabnika odpre seznam uporabnikov
	 * @param oSrc element nad katerim se je zgodil dogodek
	 * @param oEvent argumenti tipke
	 */
	public void OnKeyDown(object oSrc, KeyEventArgs oEvent)
	{
		try
		{
			if (oSrc == (object)m_pUserSearch && oEvent.KeyCode == Keys.Enter)
			{
				oEvent.Handled = true;
				CWndUsers.Instance.m_iUser = m_iUser;
				if (CWndUsers.Instance.ShowDialog() == DialogResult.OK)
				{
					m_iUser = CWndUsers.Instance.m_iUser;
					InitializeUser();
				}
			}
		}
		catch (Exception pException)
		{
			string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
		#if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);
		#endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
		}
	} // void OnKeyDown(object oSrc, KeyEventArgs oEvent)

	/**
	 * @brief izpis zapisov dnevnika (Packet/Log) v mrežo ali v predogled tiskanja
	 * @param pType tip tiskanja
	 * @param pDocument odgovor na GetLog
	 * @param sbText izpis za tiskalnik (HTML)
	 */
	public void Print(PrintType pType, CCommunicationDocument pDocument, ref StringBuilder sbText)
	{
		try
		{
			// zapisi po dnevih prijave
			SortedList aDays = new SortedList();
			if (pDocument != null && pDocument["Packet"] != null)
			{
				foreach (XmlNode pNode in pDocument["Packet"].ChildNodes)
				{
					XmlElement pLog = pNode as XmlElement;
					if (pLog == null || pLog.Name != "Log")
						continue;

					TLog pEntry = new TLog();
					pEntry.m_pLogin = (DateTime)CXml.XmlToObj(typeof(DateTime), pLog.GetAttribute("pLogin"));
					// brez odjave je zapis le trenutek prijave
					object pLogout = pLog.GetAttribute("pLogout") == "" ? null : CXml.XmlToObj(typeof(DateTime), pLog.GetAttribute("pLogout"));
					pEntry.m_pLogout = pLogout == null ? pEntry.m_pLogin : (DateTime)pLogout;
					object pStatus = CXml.XmlToObj(typeof(int), pLog.GetAttribute("iStatus"));
					pEntry.m_iStatus = pStatus == null ? LogStatus.LoggedIn : (LogStatus)(sbyte)(int)pStatus;

					DateTime pDay = pEntry.m_pLogin.Date;
					if (aDays[pDay] == null)
						aDays[pDay] = new System.Collections.Generic.List<TLog>();
					(aDays[pDay] as System.Collections.Generic.List<TLog>).Add(pEntry);
				}
			}

			if (pType == PrintType.DataGrid)
			{
				m_pDataGrid.Rows.Clear();
				m_pDataGridRows.Clear();
				foreach (DictionaryEntry pDay in aDays)
				{
					int iRow = m_pDataGrid.Rows.Add();
					DataGridViewRow pRow = m_pDataGrid.Rows[iRow];
					pRow.Cells["pDate"].Value = pDay.Key;
					(pRow.Cells["pLogins"] as CDataGridViewLoginsCell).m_aLogs = pDay.Value as System.Collections.Generic.List<TLog>;
					m_pDataGridRows[pDay.Key] = pRow;
				}
				return;
			}

			// tiskanje: glava z uporabnikom in obdobjem, nato zapisi po dnevih
			sbText = new StringBuilder();
			sbText.Append("<h1>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "TITLE", "Prijave")) + "</h1>");
			sbText.Append("<p>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "USER", "Uporabnik")) + ": " + CXml.Escape(m_sUserTitle ?? "") + "<br/>" +
				CXml.Escape(m_pFromDate.Value.ToString("dd.MM.yyyy") + " - " + m_pToDate.Value.ToString("dd.MM.yyyy")) + "</p>");
			sbText.Append("<table width=\"100%\"><tr>" +
				"<th>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "DATE", "Datum")) + "</th>" +
				"<th>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "LOGIN", "Prijava")) + "</th>" +
				"<th>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "LOGOUT", "Odjava")) + "</th>" +
				"<th>" + CXml.Escape(CTranslator.Translate("PageLogins" + "_" + "STATUS", "Status")) + "</th></tr>");
			foreach (DictionaryEntry pDay in aDays)
			{
				foreach (TLog pEntry in pDay.Value as System.Collections.Generic.List<TLog>)
				{
					string sStatus;
					if (pEntry.m_iStatus == LogStatus.LoggedIn)
						sStatus = CTranslator.Translate("PageLogins" + "_" + "LOGGEDIN", "Prijavljen");
					else if (pEntry.m_iStatus == LogStatus.AllowedLogoutTime)
						sStatus = CTranslator.Translate("PageLogins" + "_" + "ALLOWEDLOGOUTTIME", "Dovoljen čas za odjavo");
					else
						sStatus = CTranslator.Translate("PageLogins" + "_" + "LOGGEDOUT", "Odjavljen");
					sbText.Append("<tr><td>" + ((DateTime)pDay.Key).ToString("dd.MM.yyyy") + "</td>" +
						"<td>" + pEntry.m_pLogin.ToString("HH:mm:ss") + "</td>" +
						"<td>" + pEntry.m_pLogout.ToString("HH:mm:ss") + "</td>" +
						"<td>" + CXml.Escape(sStatus) + "</td></tr>");
				}
			}
			sbText.Append("</table>");
		}
		catch (Exception pException)
		{
			string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
		#if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);
		#endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
		}
	} // void Print(PrintType pType, CCommunicationDocument pDocument, ref StringBuilder sbText)

	/**
	 * @brief thread za tiskanje v preview
	 * @param pData objekt, ki ga ta funkcija sprejme je prenos okolja
	 */
	public static StringBuilder PrintCallBack(object pData)
	{
	   try 
	   {
    		object[] vData = pData as object[];

    		CCommunicationDocument pDocument = vData[0] as CCommunicationDocument;

    		StringBuilder sbText = null;
    		Instance.Print(PrintType.Printer, pDocument, ref sbText);

        	return sbText;
       } 
       catch (Exception pException) 
       {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }

        return null;
	} // StringBuilder PrintCallBack(object pData)

	/**
	 * @brief klik na submit gumb
	 * @param osrc element nad katerim se je zgodil klik
	 * @param oEvent generičen objekt dogodka
	 */
	public void OnSubmit(object oSrc, MenuEventArgs oEvent)
	{
        try 
        {
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void OnSubmit()

    /**
     * @brief klik na submit gumb
     * @param oSrc element nad katerim se je zgodil klik
     * @param oEvent generičen objekt dogodka
     */
    public override void OnSubmit(object oSrc, EventArgs oEvent)
    {
        try 
        {
            if (m_pParent==null || m_pParent.SelectedPage!=this)
                return;

            if (oSrc==(object)CWndManager.Instance.m_pToolbarButtons.Controls["Print"])
            {
				Print(PrintType.Printer, true);
            }
		    
		    // osveži gumb
		    if (oSrc==(object)m_pRefresh)
		    {
				Print(PrintType.DataGrid, true);
			}				

	        base.OnSubmit(oSrc, oEvent);
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
    }// void OnSubmit(object oSrc, EventArgs oEvent)

	/**
	 * @brief ko se dvokliknemo na vrstico
	 * @param osrc element nad katerim se je zgodil klik
	 * @param oEvent generičen objekt dogodka
	 */
	public void OnDoubleClick(object oSrc, EventArgs oEvent)
	{
        try 
        {
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void OnDoubleClick(object oSrc, EventArgs oEvent)
  

	/**
	 * @brief ko se pojavi opozorilo da se forma zapre
	 * @param osrc element nad katerim se je zgodil klik
	 * @param oEvent generičen objekt dogodka
	 */
	public void OnOpening(object oSrc, CancelEventArgs oEvent)
	{
        try 
        {
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void OnOpening(object oSrc, CancelEventArgs oEvent)
  

	/**
	 * @brief ko se spremeni trenutna celica
	 * @param osrc element nad katerim se je zgodil klik
	 * @param oEvent generičen objekt dogodka
	 */
	public void OnCurrentCellChanged(object oSrc, EventArgs oEvent)
	{
        try 
        {
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void OnCurrentCellChanged(object oSrc, EventArgs oEvent)
    
    /**
     * @brief Izris tabele s tarčasom ure.
     */
	public void OnCellPainting(object oSrc, DataGridViewCellPaintingEventArgs oEvent)
	{
        try 
        {
            // Header tabele
            if( oEvent.RowIndex == -1 && m_pDataGrid.Rows.Count > 0 )
            {
                Graphics pGraphics = oEvent.Graphics;

                // privzeti izris celice pred izrisom oznak ur
                oEvent.Paint(oEvent.ClipBounds, DataGridViewPaintParts.All);

                // Stolpec "Tarča ure"
                int iColumn =  m_pDataGrid.Columns["pLogins"].Index;
                Rectangle pCellBounds = m_pDataGrid.GetCellDisplayRectangle(iColumn, -1, true);

                // Hour tics bar 24h
                for (int i = 0; i <= 24; ++i)
                {
                    int iLeft = pCellBounds.Width * (i * 60 * 60) / (24 * 60 * 60);;
                    if (i == 24) --iLeft;

                    // Pen and color
                    Pen pPen = new Pen( ColorTranslator.FromHtml("#808080") );
                    pPen.DashStyle = DashStyle.Dot;

                    int ii = i;
                    string text = ii.ToString();
                    if (i == 24) text = "0";

                    int lr = 0;
                    if (i == 0) lr = 2;
                    else lr = 0;

                    int lt = 0;
                    if (i == 24) lt = -3;
                    else lt = 0;

                    int dl = 0;
                    if (text.Length == 2) dl = -3;
                    else dl = 0;

                    Point pTextPoint = new Point(pCellBounds.Left + iLeft - 4 + lr + lt + dl, pCellBounds.Height - 16); ;
                    PointF pTextPointF = (PointF)pTextPoint;

                    Color pTextColor = Color.Black;
                    pGraphics.DrawString(text, new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Pixel),
                        new SolidBrush(pTextColor), pTextPointF);
                }
                
                // celica je v celoti izrisana
                oEvent.Handled = true; 
            }
        } 
        catch (Exception pException)
        {
            string sDebug;
			sDebug = pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
        #if WITH_DEBUG_TO_MAIL
			CDebug.SendMail("Debug report", sDebug);			
        #endif // #if WITH_DEBUG_TO_MAIL
			CDebug.Show(sDebug, CDebug.Error);
        }
	} // void OnCellPainting(object oSrc, DataGridViewCellPaintingEventArgs oEvent)



} // class CPageLogins
