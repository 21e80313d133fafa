/*
 * Runs one payment-card terminal transaction in a fixed dialog window. The caller sets the public
 * fields (terminal type, serial port settings or network address, transaction type, amount and id)
 * before the window loads. OnLoad then starts the transaction on CEft. CEft reports progress
 * through its Response event; OnResponse marshals each report onto the window's thread with
 * Invoke, and ProcessResponse logs the report and sets DialogResult when a final status arrives.
 * PrintCallBack separately turns receipt text into markup for an HTML or a raw printer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;


internal class CWndEft : CWindow
{
	/// <summary>
	/// The singleton is set by the constructor, which returns early if one already exists, so
	/// Instance keeps returning the first window.
	/// </summary>
	public static CWndEft m_pInstance;

	/// <summary>
	/// Selects the path in OnLoad. The serial port fields are used only for Hypercom. m_sAddress,
	/// m_iPaperWidth and m_sLanguage are used only for Xenta.
	/// </summary>
	public EftType m_pType;
	public string m_sPortName = null;
	public int m_iBaudRate = 0;
	public int m_iDataBits = 0;
	public System.IO.Ports.Parity m_pParity = 0;
	public System.IO.Ports.Handshake m_pHandshake = 0;
	public System.IO.Ports.StopBits m_pStopBits = 0;
	/// <summary>
	/// For Hypercom, this decides which of the amount or the transaction id OnLoad overrides.
	/// </summary>
	public EftTransactionType m_iTransactionType = 0;
	public Decimal m_iAmount = 0;
	public int m_iTransactionId = 0;
	public Boolean m_bLogging = false;
	public Boolean m_bSimulator = false;
	public int m_iTerminalId = 0;
	public int m_iSourceId = 0;
	public int m_iCashierId = 0;
	public int m_iPaperWidth;
	public string m_sAddress = null;
	public string m_sLanguage;

	public static CWndEft Instance
    {
        get
        {
            try
            {
                if(m_pInstance != null) return m_pInstance;

                m_pInstance = new CWndEft();
            }
            catch(Exception eE)
            {
                string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
								CDebug.Debug(sMessage);
								CDebug.Write(sMessage);
								CDebug.SendMail("Debug report", sMessage);
								CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance; 
        }
    }

	public CPanel m_pLayout;

	/// <summary>
	/// The last response received, kept after ProcessResponse so the caller can read it once the
	/// dialog closes.
	/// </summary>
	public EftEventArgs.Response m_pResponse;
	public CEft m_pEft;

	public CTextBox m_pMessages;

	/// <summary>
	/// Static, so it is shared by all windows. It is reset to 1 each time a window is constructed
	/// and advanced by each Hypercom transaction.
	/// </summary>
	public static int m_iSequentialNumber;

	public CWndEft()
	{
		Boolean wRelease = false;
		try
		{
			if(m_pInstance != null)
			{
				wRelease = true;
				return;
			}
			m_pInstance = this;

			//---------------------------------------------------------------------------
			Size = new Size(335, 280);
			Text = CTranslator.Translate("WndEft_4BBF1E61", "EFT plačilo");

			Load += OnLoad;
			Shown += OnShown;
			this.KeyDown += OnKeyDown;

			FormBorderStyle = FormBorderStyle.FixedDialog;
			// The window has no control box. Cancelling goes through the Escape key and the Escape
			// shortcut button.
			ControlBox = false;

			//---------------------------------------------------------------------------
			m_pEft = new CEft();
			// Subscribed once here. Every report CEft raises goes through OnResponse.
			m_pEft.Response += OnResponse;

			// Defaults only. OnLoad sends whatever values the caller leaves in these fields.
			m_iAmount = -1;
			m_iSequentialNumber = 1;
			m_iTerminalId = 0;
			m_iPaperWidth = 40;
			m_sLanguage = "en";
			m_iSourceId = 0;
			m_iCashierId = 1;

			m_pLayout = new CPanel();
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pMessages\"></td>" +
					"</tr>" +

					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);
			//---------------------------------------------------------------------------
				m_pMessages = new CTextBox(typeof(string));
				m_pMessages.ReadOnly = true;
				m_pMessages.Multiline = true;
				m_pMessages.ScrollBars = ScrollBars.Vertical;
				m_pMessages.BackColor = Color.White;
				m_pLayout["pMessages"].Controls.Add(m_pMessages);

				//-----------------------------------------------------------------------
				CPanel pShortcuts = new CPanel();
				pShortcuts.Initialize("<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcuts\"></td></tr></table>");
				m_pLayout["pShortcuts"].Controls.Add(pShortcuts);
				
				FlowLayoutPanel pShortcutsFlow = new FlowLayoutPanel();
				pShortcutsFlow.Dock = DockStyle.Fill;
				pShortcuts["pShortcuts"].Controls.Add(pShortcutsFlow);

				// Adds a shortcut button bound to Escape, labelled with the translated cancel
				// text.
				AddShortcutButton(pShortcutsFlow, Keys.Escape, CTranslator.Translate("WndEft_CANCELLOWER", "prekliči"));
			//---------------------------------------------------------------------------
			wRelease = true;
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			wRelease = true;
		}
		finally
		{
			if(wRelease == false)
			{
				base.Dispose(true);
			}
		}

	}

	/// <summary>
	/// Called from Dispose(true) before the base is disposed. Its try block is empty.
	/// </summary>
	private void DisposeHook()
	{
		try
		{
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
	}
	
	public void OnResponse(Object sender, EftEventArgs e)
	{
		try
		{
			// Invoke runs ProcessResponse on the window's thread and blocks until it finishes. If
			// the window has no handle, Invoke throws, and the catch reports the error.
			this.Invoke(new ProcessResponseDelegate(ProcessResponse), new object[] { e.m_pResponse });
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Has the same signature as ProcessResponse, so Invoke can call it.
	/// </summary>
	public delegate void ProcessResponseDelegate(EftEventArgs.Response pResponse);

    public void OnLoad(Object sender, EventArgs e)
    {
		try
		{
			// Clears the message log before each transaction.
			m_pMessages.m_pValue = null;

			// The simulator flag is passed to CEft before the transaction starts.
			m_pEft.m_bSimulator = m_bSimulator;

			// For Hypercom, a Sale forces the transaction id to 0 and a Void forces the amount to
			// 0, so only the relevant value is sent.
			if(m_pType == EftType.Hypercom)
			{
				if(m_iTransactionType == EftTransactionType.Sale)
				{
					m_iTransactionId = 0;
				}
				else if(m_iTransactionType == EftTransactionType.Void)
				{
					m_iAmount = 0;
				}
				
				// The post-increment sends the current number and advances the counter. After
				// construction, the first transaction sends 1 and the next sends 2.
				int iSequentialNumber = m_iSequentialNumber++;
				
				m_pEft.Transaction
				(
					EftType.Hypercom, m_sPortName, m_iBaudRate, m_iDataBits, m_pParity, m_pHandshake, m_pStopBits,
					iSequentialNumber, m_iTransactionType, m_iTransactionId, m_iAmount, EftCurrency.EUR,
					EftPrinterFlag.PrintReceipt, m_bLogging, m_iTerminalId, m_iSourceId, m_iCashierId
				);
			}
			else if(m_pType == EftType.Xenta)
			{
				// Xenta takes an address, paper width and language, and no sequential number or
				// serial port settings.
				m_pEft.Transaction
				(
					EftType.Xenta, m_sAddress, m_iTransactionType, m_iTransactionId, m_iAmount, EftCurrency.EUR,
					m_bLogging, m_iTerminalId, m_iPaperWidth, m_sLanguage
				);
			}
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnShown(Object sender, EventArgs e)
    {
		try
		{
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
    }

    public void OnKeyDown(Object sender, KeyEventArgs e) 
    {
		try
		{
			Keys wKeyCode = e.KeyCode;

			switch(wKeyCode)
			{
				case Keys.Escape:
				{
					// Asks CEft to stop. No DialogResult is set here; the window closes only when
					// ProcessResponse receives a final status.
					m_pEft.Die();
					e.Handled = true;
					break;
				}
			}
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
    }

	/// <summary>
	/// Expects pData to be an object[] whose first element is the receipt text. The printer type
	/// comes from the print preview's printer and defaults to Html when there is none.
	/// </summary>
	public static StringBuilder PrintCallBack(object pData)
    {
		string sMessage;
		try
		{
			object[] pArguments = pData as object[];
			
			string sData = pArguments[0] as string;
			
			HtmlPrinterType iPreviewType = HtmlPrinterType.Html;
			if(CWndPrintPreview.Instance.GetPrinter() != null) iPreviewType = CWndPrintPreview.Instance.GetPrinter().m_iType;
			
			if(iPreviewType == HtmlPrinterType.Html)
			{
				StringBuilder eV = new StringBuilder();
				// Drops CR characters and turns each LF into <br>. For example, "A\r\nB" becomes
				// "A<br>B".
				eV.Append(sData.Replace("\r", "").Replace("\n", "<br>"));

				return eV;
			}
			else if(iPreviewType == HtmlPrinterType.Raw)
			{
				StringBuilder eV = new StringBuilder();
				eV.Append("<init>");
				eV.Append("<charset>");
				eV.Append("<offset>");
				eV.Append("<linespace>");
				// After the setup tags, each line break becomes <cr><lf>, and the text ends with a
				// form feed and cut. For example, "A\r\nB" gives
				// "<init><charset><offset><linespace>A<cr><lf>B<formfeed><cut>".
				eV.Append(sData.Replace("\r", "").Replace("\n", "<cr><lf>"));
				eV.Append("<formfeed><cut>");

				return eV;
			}
		}
		catch(Exception eE)
		{
			sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}

		// Reached for any other printer type, or after an exception such as pData not being an
		// object[].
		return null;
	}

	public void ProcessResponse(EftEventArgs.Response pResponse)
	{
		try
		{
			m_pResponse = pResponse;

			// Every report is appended, including intermediate progress messages.
			m_pMessages.AppendText(m_pResponse.m_sMessage + "\r\n");

			// Only Successful and Aborted set DialogResult, which closes a modal form. Any other
			// status leaves the window open to wait for further reports.
			switch(m_pResponse.m_iStatus)
			{
				case EftStatus.Successful:
				{
					DialogResult = DialogResult.OK;
					break;
				}
				case EftStatus.Aborted:
				{
					DialogResult = DialogResult.Abort;
					break;
				}
			}
		}
		catch(Exception eE)
		{
			string sMessage = eE.Message + "(" + eE.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// DisposeHook runs inside try, so the base disposal in finally still happens if the hook
	/// throws.
	/// </summary>
	protected override void Dispose(Boolean bDispose)
	{
		if(bDispose)
		{
			try
			{
				DisposeHook();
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
