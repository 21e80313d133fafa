/*
 * A modal window that charges an amount (m_iTotal) to a guest of a room. The caller sets the
 * reception type, the room in m_sInput and the amount, and the window lists that room's guests so
 * one can be picked and charged. OnLoad calls Connect, which opens the reception database for the
 * RECEPTION_HIS_UNIKUM type. OnShown then calls InitializeDataGrid, which fills the list from that
 * database or, for RECEPTION_HIS_ROS, by exchanging text files with the reception while OnTick
 * polls for the answer and OnShown waits. Enter or a double click runs Submit, which writes the
 * charge, leaves the guest in m_sId and m_sTitle and sets DialogResult to OK; Escape, a failed
 * connection or an empty room set Abort. One window is kept in m_pInstance and reused, so OnLoad
 * and OnClosing reset the state of each showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

partial class CWndReception : CWindow
{
	/// <summary>
	/// Values m_iType may hold, compared after unboxing it to int; any other value makes Connect
	/// report an unknown type.
	/// </summary>
	private const int RECEPTION_HIS_UNIKUM = 1;
	private const int RECEPTION_HIS_ROS = 2;

	/// <summary>
	/// The one shared window, stored by the first constructor run and returned by Instance.
	/// </summary>
	public static CWndReception m_pInstance;
	/// <summary>
	/// Boxed reception type; null means no type was given, which Connect and OnShown report. The
	/// (int) casts need a boxed int, otherwise they throw and the method's catch reports it.
	/// </summary>
	public System.ValueType m_iType;
	public decimal m_iTotal;
	public CPageCashier m_pPageCashier;
	/// <summary>
	/// Room whose guests are listed and charged; OnShown shows a message and stops when it is null
	/// or empty.
	/// </summary>
	public String m_sInput;
	/// <summary>
	/// When set, Submit records the chosen guest without writing a charge; OnClosing clears it, so
	/// it holds for one showing.
	/// </summary>
	public bool m_bTest;
	
	/// <summary>
	/// Guest chosen by a successful Submit; OnLoad clears it, so after Abort both fields stay null.
	/// </summary>
	public String m_sId;
	public String m_sTitle;
	
	public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
	public CTouchKeyboard m_pTouchKeyboard;
	public System.Collections.ArrayList m_aShortcuts;
	public System.Windows.Forms.Timer m_pTimer;
	/// <summary>
	/// When the RECEPTION_HIS_ROS guest request was written; OnTick measures its 3000 ms wait from
	/// here.
	/// </summary>
	public DateTime m_pStartTime;
	/// <summary>
	/// Open reception connection, set only by a successful Connect and closed by OnClosing.
	/// </summary>
	public CDatabase m_pDatabase;

    public CWndReception()
	{
		try
		{
			// Only the first construction builds the window; a later one returns before any
			// control exists, and Instance keeps handing out the first.
			if(m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;
			m_bTest = false;

            this.Text = CTranslator.Translate("WndReception" + "_" + "4EBBE76A", "Recepcija");
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.Sizable;
            Load += new System.EventHandler(this.OnLoad);
            Shown += new System.EventHandler(this.OnShown);
            Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            Resize += new EventHandler(this.OnResize);
            // Lets the form see key presses before the grid, so Enter, Escape and the paging keys
            // reach OnKeyDown.
            this.KeyPreview = true;
			
			this.Size = new System.Drawing.Size(780, 570);

			m_pLayout = new CPanel();
			// The markup gives the guest grid all the height left after a 40% touch keyboard row,
			// hidden until OnLoad finds a keyboard, and a 30px status row holding the shortcut
			// buttons.
			m_pLayout.Initialize("<table>"
				+ "<tr height=\"*\">"
					+ "<td id=\"pDataGrid\" width=\"*\">"
					+ "</td>"
				+ "</tr>"
                + "<tr height=\"40%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">"
					+ "<td width=\"*\" id=\"pTouchKeyboard\">"
					+ "</td>"
				+ "</tr>"
				+ "<tr height=\"30px\" id=\"pStatus\">"
					+ "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
					    + "<table bgcolor=\"#808080\">"
						    + "<tr height=\"*\">"
							    + "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">"
							    + "</td>"
						    + "</tr>"
					    + "</table>"
                    + "</td>"
				+ "</tr>"
			+ "</table>");
			this.Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			// Splits the status row into a stretching left cell and a 200px right cell.
			pShortcuts.Initialize("<table bgcolor=\"#808080\">" 
				+ "<tr height=\"*\">" 
					+ "<td width=\"*\" id=\"pShortcutsLeft\">" 
					+ "</td>" 
					+ "<td width=\"200px\" id=\"pShortcutsRight\">" 
					+ "</td>" 
				+ "</tr>" 
			+ "</table>"); 
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

            System.Windows.Forms.FlowLayoutPanel pShortcutsLeft = new System.Windows.Forms.FlowLayoutPanel(); 
			pShortcutsLeft.Dock = DockStyle.Fill; 
            pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft); 

            System.Windows.Forms.FlowLayoutPanel pShortcutsRight = new System.Windows.Forms.FlowLayoutPanel(); 
			pShortcutsRight.Dock = DockStyle.Fill; 
            // Right to left, so the confirm button sits at the right edge.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft; 
			pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
			
			// Escape (cancel) goes left and Return (confirm) goes right, coloured green; both
			// buttons are kept in m_aShortcuts.
			m_aShortcuts = new System.Collections.ArrayList();
			m_aShortcuts.Add(AddShortcutButton(pShortcutsLeft, System.Windows.Forms.Keys.Escape, CTranslator.Translate("WndReception" + "_" + "CANCELLOWER", "prekliči")));
			CButton pButton = AddShortcutButton(pShortcutsRight, System.Windows.Forms.Keys.Return, CTranslator.Translate("WndReception" + "_" + "SUBMITLOWER", "potrdi"));
			pButton.BackColor = System.Drawing.ColorTranslator.FromHtml("#16D535");
			pButton.m_pBorderColor = System.Drawing.ColorTranslator.FromHtml("#565656");
			m_aShortcuts.Add(pButton);

            m_pDataGrid = new CDataGridView();
            m_pDataGrid.Dock = DockStyle.Fill;
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = false;
            m_pDataGrid.AllowUserToResizeRows = false;
            // Rows come only from InitializeDataGrid and OnTick; a row is picked with the keys or
            // a double click.
            m_pDataGrid.ReadOnly = true;
            m_pDataGrid.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // Submit, OnKeyDown and the sorts look cells up by the names sId and sTitle, and
            // CreateCells fills the columns in this order.
            CDataGridViewTextBoxColumn pIdColumn = new CDataGridViewTextBoxColumn("sId", "Id", typeof(String), null);
			pIdColumn.m_bMarked = true;
			pIdColumn.Width = 100;
			m_pDataGrid.Columns.Add(pIdColumn);

            CDataGridViewTextBoxColumn pTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndReception" + "_" + "4BBF2756", "Naziv"), typeof(String), null);
			pTitleColumn.m_bFill = true;
			m_pDataGrid.Columns.Add(pTitleColumn);
			
			m_pTimer = new System.Windows.Forms.Timer();
			// Polling step for the RECEPTION_HIS_ROS answer file: InitializeDataGrid starts the
			// timer and OnTick or OnClosing stops it.
			m_pTimer.Interval = 50;
			m_pTimer.Tick += new System.EventHandler(this.OnTick);

			// The touch keyboard is added only when the manager has a keyboard configuration.
			if(CManager.Instance.m_pTouchKeyboard != null)
			{
				m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
		}
		catch(Exception pError)
		{
			// The outer catch of each method here reports the same way: the message with the
			// exception's stack and the current stack is logged, written, mailed and shown, and
			// the method ends without rethrowing.
			String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Called by Dispose(true) before the base class disposes the form.
    /// </summary>
    private void Destroy()
    {
        try
        {
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public static CWndReception Instance
    {
        get
        {
            try
            {
                // Built on first use; the constructor stores itself in m_pInstance, so later reads
                // return that same window.
                if (m_pInstance == null)
                {
                    m_pInstance = new CWndReception();
                }
            }
            catch (Exception pError)
            {
                String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Returns true when the window may go on: for RECEPTION_HIS_UNIKUM after a Microsoft SQL
    /// connection built from the options opens, and for RECEPTION_HIS_ROS at once, since that type
    /// exchanges files in InitializeDataGrid and Submit. Each false result has already shown an
    /// error.
    /// </summary>
    public bool Connect()
	{
		try
		{
			if(m_iType == null)
			{
				CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4F4B8D0F", "Tip recepcije ni določen."), CDebug.Error);
				return false;
			}
			else if((int)m_iType == RECEPTION_HIS_UNIKUM)
			{
				//parse xml
				String sCostCenter = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sCostCenter")) as String;
				
				String sDbDriver = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sDbDriver")) as String;
				String sDbAddress = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sDbAddress")) as String;
				String sDbUsername = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sDbUsername")) as String;
				String sDbPassword = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sDbPassword")) as String;
				String sDbDatabase = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sDbDatabase")) as String;

				// Driver, address, username, database and cost center must be non-empty; the
				// password is not checked, so an empty one is passed on. The cost center is only
				// checked here, and Submit reads it again.
				if(sDbDriver == null || sDbDriver.Equals("") || sDbAddress == null || sDbAddress.Equals("") || sDbUsername == null || sDbUsername.Equals("") || sDbDatabase == null || sDbDatabase.Equals("") || sCostCenter == null || sCostCenter.Equals(""))
				{
                    CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EBBECFE", "Nastavitve za His Unikum niso nastavljene."), CDebug.Error);
					return false;
				}
				
				CDatabase.DatabaseInfo pInfo = new CDatabase.DatabaseInfo();
				pInfo.m_iType = CDatabase.Database.MicrosoftSQL;
				pInfo.m_sDriver = sDbDriver;
				pInfo.m_sAddress = sDbAddress;
				pInfo.m_sDatabase = sDbDatabase;
				pInfo.m_sUsername = sDbUsername;
				pInfo.m_sPassword = sDbPassword;
				
				CDatabase pDatabase = new CDatabase(pInfo);
				
				//connect
				if(!pDatabase.Connect())
				{
                    // The database's last error is appended so the cause is shown with the
                    // message.
                    CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EC12781", "Napaka pri povezavi na bazo podatkov.") + "\r\n\r\n" + pDatabase.m_sLastError, CDebug.Error);
					return false;
				}
				
				// Stored only after a successful connect, so InitializeDataGrid can use null to
				// mean there is no open connection.
				m_pDatabase = pDatabase;
				return true;
			}
			else if((int)m_iType == RECEPTION_HIS_ROS)
			{
				return true;
			}
            else
            {
                CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4F4B8D4A", "Neznan tip recepcije."), CDebug.Error);
                return false;
            }
		}
		catch(Exception pError)
		{
			String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);	 
		}
		
		// Reached only after a caught exception.
		return false;
    }

    /// <summary>
    /// Each showing starts with an empty list and no guest chosen, and connects to the reception
    /// (Connect reports what is missing or why the database can't be reached, then the window
    /// closes with Abort).
    /// </summary>
    public void OnLoad(Object source, EventArgs e)
    {
        try
        {
			m_sId = null;
			m_sTitle = null;
			m_pTimer.Stop();
			m_pDataGrid.Rows.Clear();
			// The keyboard row is shown only when the constructor created a keyboard.
			m_pLayout["pTouchKeyboardContainer"].m_bVisible = m_pTouchKeyboard != null;

			if(!Connect())
			{
				// Abort becomes the dialog's result, so the caller sees that no guest was charged.
				DialogResult = DialogResult.Abort;
			}
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The guests of the room m_sInput. His Unikum: read from the reception database ("Gostje":
    /// "Id", "Naziv" of the guests staying in "Soba"). ROS: the room is written to the KDOJE (who
    /// is) file and the timer waits for the reception's VSOBI (in room) file (OnTick).
    /// </summary>
    public void InitializeDataGrid()
    {
        try
        {
			// Cleared first so that calling this again does not add the guests twice.
			m_pDataGrid.Rows.Clear();

			if((int)m_iType == RECEPTION_HIS_UNIKUM)
			{
				// No connection means Connect failed, and it has already reported why.
				if(m_pDatabase == null)
				{
					return;
				}

				CDbQuery pQuery = new CDbQuery(m_pDatabase);
				// The room is bound to the ? placeholder as a parameter, not joined into the SQL
				// text.
				pQuery.AddParameter("@Soba", m_sInput);
				// Alert.Never is passed, and the failure is shown here together with the
				// database's last error.
				if(!pQuery.Query("SELECT " + CDatabase.QuoteColumn(m_pDatabase, "Id") + ", " + CDatabase.QuoteColumn(m_pDatabase, "Naziv") + " FROM " + CDatabase.QuoteTable(m_pDatabase, "Gostje") + " WHERE " + CDatabase.QuoteColumn(m_pDatabase, "Soba") + " = ?", CDatabase.Alert.Never))
				{
                    CDebug.Show(CTranslator.Translate("WndReception" + "_" + "READERROR", "Napaka pri branju gostov iz baze podatkov.") + "\r\n\r\n" + m_pDatabase.m_sLastError, CDebug.Error);
					return;
				}

				// Rows are collected in a list, added with one AddRange and sorted by title, so
				// the grid is filled in one step.
				List<DataGridViewRow> aGuests = new List<DataGridViewRow>();
				while(pQuery.Fetch())
				{
                    DataGridViewRow pRow = new DataGridViewRow();
                    // Id is converted to text because the sId column holds strings.
                    pRow.CreateCells(m_pDataGrid, Convert.ToString(pQuery.Value("Id", typeof(String))), pQuery.Value("Naziv", typeof(String)) as String);
                    aGuests.Add(pRow);
				}
				pQuery.Close();

				m_pDataGrid.Rows.AddRange(aGuests.ToArray());
				m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
			}
			else if((int)m_iType == RECEPTION_HIS_ROS)
			{
				// Both paths come from the RECEPTION_HIS_ROS options; OnTick reads the same two
				// settings.
				String sWhoisFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sWhoisFile")) as String;
				String sInRoomFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sInRoomFile")) as String;

				// An answer left from an earlier request is not this room's.
				if(File.Exists(sInRoomFile))
				{
					File.Delete(sInRoomFile);
				}

				// The request is the room followed by CR LF, written in code page 852; the answer
				// is read back in the same code page.
				File.WriteAllText(sWhoisFile, m_sInput + "\r\n", Encoding.GetEncoding(852));

				// Started after the write, so OnTick's 3000 ms wait counts from the moment the
				// request exists. The method returns at once, and OnShown waits for the timer to
				// stop.
				m_pStartTime = DateTime.Now;
				m_pTimer.Start();
			}
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The guest chosen in the list (m_sId, m_sTitle) is charged m_iTotal, unless the window only
    /// tests the connection (m_bTest). His Unikum: a row in the reception database's
    /// "Bremenitve" (guest, room, cost center, amount, time). ROS: the VPISI (write in) file with
    /// the guest, room, cost center and amount, confirmed by the reception's VPISOK file within
    /// 3 seconds. The window closes with OK once the charge is written.
    /// </summary>
    public void Submit()
    {
        try
        {
			// With no current row (empty grid), Enter or a double click does nothing.
			if(m_pDataGrid.CurrentRow == null)
			{
				return;
			}

			// Cells are read as strings; InitializeDataGrid converted the database ids to text.
			String sId = m_pDataGrid.CurrentRow.Cells["sId"].Value as String;
			String sTitle = m_pDataGrid.CurrentRow.Cells["sTitle"].Value as String;

			if(!m_bTest)
			{
				if((int)m_iType == RECEPTION_HIS_UNIKUM)
				{
					String sCostCenter = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["HisUnikum"].GetAttribute("sCostCenter")) as String;

					CDbQuery pQuery = new CDbQuery(m_pDatabase);
					// Five parameters fill the five ? placeholders in column order: guest, room,
					// cost center, amount and the current time.
					pQuery.AddParameter("@Gost", sId);
					pQuery.AddParameter("@Soba", m_sInput);
					pQuery.AddParameter("@StroskovnoMesto", sCostCenter);
					pQuery.AddParameter("@Znesek", m_iTotal);
					pQuery.AddParameter("@Datum", DateTime.Now);
					if(!pQuery.Query("INSERT INTO " + CDatabase.QuoteTable(m_pDatabase, "Bremenitve") + " (" + CDatabase.QuoteColumn(m_pDatabase, "Gost") + ", " + CDatabase.QuoteColumn(m_pDatabase, "Soba") + ", " + CDatabase.QuoteColumn(m_pDatabase, "StroskovnoMesto") + ", " + CDatabase.QuoteColumn(m_pDatabase, "Znesek") + ", " + CDatabase.QuoteColumn(m_pDatabase, "Datum") + ") VALUES (?, ?, ?, ?, ?)", CDatabase.Alert.Never))
					{
						// On failure the window stays open with its selection, so the user can try
						// again.
						CDebug.Show(CTranslator.Translate("WndReception" + "_" + "CHARGEERROR", "Bremenitev sobe ni uspela.") + "\r\n\r\n" + m_pDatabase.m_sLastError, CDebug.Error);
						return;
					}
				}
				else if((int)m_iType == RECEPTION_HIS_ROS)
				{
					String sCostCenter = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sCostCenter")) as String;
					String sSubmitFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sSubmitFile")) as String;
					String sSubmitedFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sSubmitedFile")) as String;

					// A confirmation left from an earlier charge is removed first, so only one
					// written after this request counts.
					if(File.Exists(sSubmitedFile))
					{
						File.Delete(sSubmitedFile);
					}
					// Four lines, each ended by CR LF: guest id, the title column's text, cost
					// center, and the amount as CXml.ObjToXml renders it.
					File.WriteAllText(sSubmitFile, sId + "\r\n" + sTitle + "\r\n" + sCostCenter + "\r\n" + CXml.ObjToXml(m_iTotal) + "\r\n", Encoding.GetEncoding(852));

					// Waits up to 3000 ms and checks every 10 ms, with DoEvents keeping the window
					// responsive; a confirmation arriving at 1200 ms ends the loop after about 120
					// checks.
					DateTime pTimeout = DateTime.Now.AddMilliseconds(3000);
					while(!File.Exists(sSubmitedFile) && DateTime.Now < pTimeout)
					{
						Thread.Sleep(10);
						Application.DoEvents();
					}

					// No confirmation came: the request file is withdrawn, a failed delete is only
					// logged, and the window stays open for another try.
					if(!File.Exists(sSubmitedFile))
					{
						try
						{
							File.Delete(sSubmitFile);
						}
						catch (Exception pDeleteError)
						{
							CDebug.Debug(pDeleteError.Message);
						}
						MessageBox.Show(CTranslator.Translate("WndReception" + "_" + "4EBBF428", "Čas za zahtevko je potekel. Prosim, poskusite znova."), "Napaka");
						return;
					}

					try
					{
						// The confirmation is used up, so the next charge waits for a new one.
						File.Delete(sSubmitedFile);
					}
					catch (Exception pDeleteError)
					{
						CDebug.Debug(pDeleteError.Message);
					}
				}
			}

			// Reached once the charge is written, or straight away in test mode; the caller reads
			// these values after OK.
			m_sId = sId;
			m_sTitle = sTitle;
			DialogResult = DialogResult.OK;
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs once the window is visible, so the progress window and any error appear over it. It
    /// checks the inputs, fills the list, and sets Abort when the room has no guests.
    /// </summary>
    public void OnShown(Object source, EventArgs e)
    {
        try
        {
			if(m_iType == null)
			{
                CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EBBEAAD", "Vrsta recepcije ni podana."), CDebug.Error);
				DialogResult = DialogResult.Abort;
				return;
			}

			if(m_sInput == null || m_sInput.Equals(""))
			{
                CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EE8C02E", "Soba ni podana."), CDebug.Error);
				// With no room only the message is shown; DialogResult is left unchanged here.
				return;
			}

			CWndProgress.Show(1000);
			// DoEvents lets the progress window paint before the query or the file exchange
			// starts.
			Application.DoEvents();
			
			InitializeDataGrid();

            // For RECEPTION_HIS_ROS, InitializeDataGrid only starts the timer. This loop pumps
            // messages so OnTick can run, and it ends when OnTick stops the timer on an answer or
            // after its 3000 ms timeout.
            if ((int)m_iType == RECEPTION_HIS_ROS)
            {
                while (m_pTimer.Enabled)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
            }

			CWndProgress.Hide();
			
			// Checked after the wait, so rows from the file answer are counted; a timeout or a
			// failed read also leaves zero rows and leads to Abort.
			if(m_pDataGrid.Rows.Count == 0)
			{
                CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EF1DE99", "V sobi ni gostov."), CDebug.Error);
				DialogResult = DialogResult.Abort;
			}
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnValueChanged(Object source, EventArgs e)
    {
        try
        {
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

	public void OnKeyDown(Object source, KeyEventArgs e)
	{
		try
		{
			// Keys not listed here are left unhandled and go on to the focused control.
			switch(e.KeyCode)
			{
				case Keys.Escape:
					DialogResult = DialogResult.Abort;
					e.Handled = true;
					break;
				
				case Keys.Return:
					Submit();
					e.Handled = true;
					break;
				
				// Paging and arrow keys are handed to the grid through ForceOnKeyDown and then
				// marked handled.
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Up:
				case Keys.Down:
					m_pDataGrid.ForceOnKeyDown(e);
					e.Handled = true;
					break;
				
				// Home and End move to the sId cell of the first or last row in the sorted order;
				// on an empty grid they do nothing.
				case Keys.Home:
					if(m_pDataGrid.Rows.Count > 0)
					{
						m_pDataGrid.CurrentCell = m_pDataGrid["sId", 0];
					}
					e.Handled = true;
					break;
				
				case Keys.End:
					if(m_pDataGrid.Rows.Count > 0)
					{
						m_pDataGrid.CurrentCell = m_pDataGrid["sId", m_pDataGrid.Rows.Count - 1];
					}
					e.Handled = true;
					break;
			}
		}
		catch(Exception pError)
		{
			String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
    public void OnDoubleClick(Object source, EventArgs e)
    {
        try
        {
			// Only a double click on the grid submits, using the row that is current after the
			// click.
			if(source == m_pDataGrid)
			{
				Submit();
			}
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
	
    public void OnResize(System.Object source, EventArgs e)
    {
        try
        {
        }
        catch (System.Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Timer handler for the RECEPTION_HIS_ROS wait: on each 50 ms tick it either reads the answer
    /// file into the grid or, once 3000 ms have passed, gives up.
    /// </summary>
    public void OnTick(Object source, EventArgs e)
    {
        try
        {
			if(source == m_pTimer)
			{
				if(m_iType == null)
				{
					// With no type there is nothing to wait for, so polling stops.
					m_pTimer.Stop();
				}
				else if((int)m_iType == RECEPTION_HIS_ROS)
				{
					String sWhoisFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sWhoisFile")) as String;
					String sInRoomFile = CXml.XmlToObj(typeof(String), COptions.m_pOptions["Options"]["Reception"]["Ros"].GetAttribute("sInRoomFile")) as String;
					
					if(File.Exists(sInRoomFile))
					{
						// Stopping before the read means this file is handled once, and OnShown's
						// wait loop ends after this tick.
						m_pTimer.Stop();

						List<DataGridViewRow> aGuests = new List<DataGridViewRow>();
						
                        FileStream pStream = null;
                        StreamReader pReader = null;
                        try
						{
							//open
							String sLine = null;
                            pStream = new FileStream(sInRoomFile, FileMode.Open, FileAccess.Read);
                            pReader = new StreamReader(pStream, Encoding.GetEncoding(852));
							
							//read lines
							while(true)
							{
								// The answer is read in pairs of lines: the first fills the Id
								// column and the second the title column. If the file ends after a
								// first line, the second ReadLine returns null and that row has no
								// title.
								sLine = pReader.ReadLine();
								if(sLine == null)
								{
									break;
								}
								
								//guest
								String sGuest = sLine;
								
								//room
								String sRoom = pReader.ReadLine();
								
								//add
                                DataGridViewRow pRow = new DataGridViewRow();
                                pRow.CreateCells(m_pDataGrid, sGuest, sRoom);
                                aGuests.Add(pRow);
							}
                        }
                        catch (Exception pError)
                        {
                            // A read error keeps the rows already read and shows a message asking
                            // the user to retry.
                            CDebug.Show(CTranslator.Translate("WndReception" + "_" + "4EBBF4C1", "Napaka v komunikaciji. Prosim, poskusite znova."), CDebug.Error);
                            CDebug.Debug(pError.Message);
                        }

                        try
                        {
                            // Close failures are ignored, including the case where opening failed
                            // and pReader or pStream is still null.
                            pReader.Close();
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            pStream.Close();
                        }
                        catch (Exception)
                        {
                        }
						
						//add new data
						m_pDataGrid.Rows.AddRange(aGuests.ToArray());
						
						// Sorted by title, the same as the database path.
						m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
						
						//remove in-room file
                        try
                        {
                            // The answer is removed once it has been read; a failed delete is only
                            // logged.
                            File.Delete(sInRoomFile);
                        }
                        catch (Exception pDeleteError)
						{
                            CDebug.Debug(pDeleteError.Message);
						}
					}
					else
					{
						//timeout
						DateTime pTimeout = m_pStartTime.AddMilliseconds(3000);
						if(DateTime.Now > pTimeout)
						{
							m_pTimer.Stop();
							
							//remove whois file
							if(File.Exists(sWhoisFile))
							{
							    try
							    {
                                    File.Delete(sWhoisFile);
							    }
							    catch (Exception pDeleteError)
							    {
                                    CDebug.Debug(pDeleteError.Message);
							    }
							}
							
                            MessageBox.Show(CTranslator.Translate("WndReception" + "_" + "4EBBF428", "Čas za zahtevko je potekel. Prosim, poskusite znova."), "Napaka");
						}
					}
				}
			}
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnClosing(Object source, CancelEventArgs e)
    {
        try
        {
			// Test mode lasts one showing, so the caller must set it again each time.
			m_bTest = false;
			
			// The connection is closed and dropped, so the next showing's Connect opens a new one.
			if(m_pDatabase != null)
			{
				m_pDatabase.Close();
				m_pDatabase = null;
			}
			
			// Ends any file poll still running when the window closes.
			m_pTimer.Stop();
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public override void OnSubmit(Object source, EventArgs e)
    {
        try
        {
			// Passes the event on to CWindow's handler; the charge itself is made by Submit.
			base.OnSubmit(source, e);
        }
        catch (Exception pError)
        {
            String sMessage = pError.Message + "(" + pError.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
	
	protected override void Dispose(bool bDisposing)
	{
		// Destroy runs only for an explicit dispose; the finally makes base.Dispose(true) run even
		// if Destroy throws.
		if(bDisposing)
		{
			try
			{
                // Dispose managed resources
                this.Destroy();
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
