/*
 * Shows a modal dialog that reads one weight from a serial scale through a CBalance. A caller
 * fills the public settings fields on the shared Instance and calls ShowDialog; OnLoad resets the
 * dialog and starts CBalance.GetWeight with those fields, and CBalance reports back through its
 * Response event. OnResponse moves each report onto the window's thread with Invoke, where
 * ProcessResponse logs the message and, on Successful or Aborted, sets DialogResult to close the
 * dialog. Escape and the manual-entry button stop the read with Die, and the button also sets
 * m_bCustomAmount.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

internal class CWndBalance : CWindow
{
	/// <summary>
	/// A single dialog reused by every caller, so its fields keep their values between showings
	/// until they are set again.
	/// </summary>
	static public CWndBalance m_pInstance;

	/// <summary>
	/// Copied to CBalance.m_bSimulator in OnLoad, before the read starts.
	/// </summary>
	public bool m_bSimulator;

	/// <summary>
	/// Settings for one read; OnLoad passes them to GetWeight unchanged, so they must be set before
	/// ShowDialog.
	/// </summary>
	public BalanceType m_iType;
	public BalanceFormat m_iFormat;
	public String m_sPortName;
	public Int32 m_iBaudRate;
	public Int32 m_iDataBits;
	public Parity m_pParity;
	public Handshake m_pHandshake;
	public StopBits m_pStopBits;

	/// <summary>
	/// These may be null and are passed to GetWeight as given.
	/// </summary>
	public ValueType m_iMinWeight;
	public ValueType m_iMaxWeight;
	public ValueType m_iRound;

	/// <summary>
	/// Reset to false in OnLoad and set only by the manual-entry button.
	/// </summary>
	public Boolean m_bCustomAmount;
	public CButton m_pCustomAmount;

	public Boolean m_bLog;

	/// <summary>
	/// Set only on a Successful response; after any other result it still holds an earlier read, so
	/// it is meaningful only after DialogResult.OK.
	/// </summary>
	public BalanceEventArgs m_pResponse;

	public CPanel m_pLayout;
	public CBalance m_pBalance;

	/// <summary>
	/// The last message appended to m_pMessages; OnLoad does not clear it, so a first message equal
	/// to the last one of the previous showing is not shown again.
	/// </summary>
	public String m_sLastMessage;
	public CTextBox m_pMessages;

	/// <summary>
	/// Builds the layout once; the CBalance is created here and its Response handler stays attached
	/// for the life of the dialog.
	/// </summary>
	public CWndBalance()
		: base()
	{
		bool bOnException = true;

		try
		{
			this.Size = new Size(335, 280);
			this.Text = CTranslator.Translate("WndBalance_4BBF1E5F", "Branje teže artikla iz tehtnice");
			this.Load += new EventHandler(this.OnLoad);
			this.Shown += new EventHandler(this.OnShown);
			// No title-bar buttons; in this file the dialog closes only when ProcessResponse sets
			// DialogResult.
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.ControlBox = false;
			this.KeyDown += new KeyEventHandler(this.OnKeyDown);
			{
				this.m_pBalance = new CBalance();
				this.m_pBalance.Response += new BalanceEventHandler(this.OnResponse);
			}

			// layout
			this.m_pLayout = new CPanel();
			this.m_pLayout.Initialize(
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
				"</table>"
			);
			this.Controls.Add(this.m_pLayout);

			// messages
			this.m_pMessages = new CTextBox(typeof(String));
			this.m_pMessages.ReadOnly = true;
			this.m_pMessages.Multiline = true;
			this.m_pMessages.ScrollBars = ScrollBars.Vertical;
			this.m_pMessages.BackColor = Color.White;
			this.m_pLayout["pMessages"].Controls.Add(this.m_pMessages);

			// shortcuts panel
			CPanel pShortcuts;
			pShortcuts = new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" id=\"pShortcuts\"></td>" +
						"</tr>" +
				"</table>"
			);
			this.m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			// flow panel
			FlowLayoutPanel pPanel;
			pPanel = new FlowLayoutPanel();
			pPanel.Dock = DockStyle.Fill;
			pShortcuts["pShortcuts"].Controls.Add(pPanel);
			{
				this.AddShortcutButton(pPanel, Keys.Escape, CTranslator.Translate("WndBalance_CANCELLOWER", "prekliči"));
				// The manual-entry button has no key; its reference is kept so OnLoad can hide it
				// and OnSubmit can recognise it.
				this.m_pCustomAmount = this.AddShortcutButton(pPanel, null, CTranslator.Translate("WndBalance_4D6E5BBD", "ročni vnos"));
			}

			bOnException = false;
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
			bOnException = false;
		}
		finally
		{
			// As on the page, this disposes only when the error report itself throws.
			if (bOnException) this.Dispose(true);
		}
	}

	private void DisposeUnmanagedResources()
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public static CWndBalance Instance
	{
		get
		{
			try
			{
				if (CWndBalance.m_pInstance == null)
				{
					CWndBalance.m_pInstance = new CWndBalance();
				}
			}
			catch (Exception pException)
			{
				string sException = pException.Message + "(" + pException.StackTrace + ")";
				sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sException);
				CDebug.Write(sException);
				CDebug.SendMail("Debug report", sException);
				CDebug.Show(sException, CDebug.Error);
			}
			return (CWndBalance.m_pInstance);
		}
	}

	public void OnKeyDown(object pSerder, KeyEventArgs pArgs)
	{
		try
		{
			switch (pArgs.KeyCode)
			{
				case Keys.Escape:
				{
					// Escape only tells CBalance to stop; this handler does not set DialogResult.
					this.m_pBalance.Die();
					pArgs.Handled = true;
				}
				break;
			}
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnLoad(object pSerder, EventArgs pArgs)
	{
		try
		{
			// Cleared on each showing because the instance is reused.
			this.m_bCustomAmount = false;
			this.m_pMessages.m_pValue = null;

			// init manual weighing
			CManager pManager;
			pManager = CManager.Instance;
			// The manual-entry button is shown only to sessions whose m_bAdmin is true.
			if (CManager.m_pSession.m_bAdmin == true)
				this.m_pCustomAmount.Visible = true;
			else
				this.m_pCustomAmount.Visible = false;

			// connect to balance
			this.m_pBalance.m_bSimulator = this.m_bSimulator;
			// Load runs before the window first appears, so the read starts while the dialog opens
			// and every field must already be set.
			this.m_pBalance.GetWeight(this.m_iType, this.m_sPortName, this.m_iBaudRate, this.m_iDataBits, this.m_pParity, this.m_pHandshake, this.m_pStopBits, this.m_iFormat, this.m_iMinWeight, this.m_iMaxWeight, this.m_iRound, this.m_bLog);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnShown(object pSender, EventArgs pArgs)
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public void OnResponse(Object pSender, BalanceEventArgs pArgs)
	{
		try
		{
			Object[] aArgs = new Object[1];
			aArgs[0] = pArgs;
			// Invoke runs ProcessResponse on the thread that created the window and waits for it
			// to finish, so a Response raised on another thread can still touch the controls and
			// DialogResult.
			this.Invoke(new ProcessResponseDelegate(this.ProcessResponse), aArgs);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			// custom amount
			if (pSender == this.m_pCustomAmount)
			{
				// The flag is set before Die, so it is already true when the read stops.
				this.m_bCustomAmount = true;
				this.m_pBalance.Die();
			}

			// default
			base.OnSubmit(pSender, pArgs);
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	public delegate void ProcessResponseDelegate(BalanceEventArgs pArgs);

	public void ProcessResponse(BalanceEventArgs pArgs)
	{
		try
		{
			// Consecutive identical messages are appended once, so a repeated status report adds
			// no new line.
			if (pArgs.m_sMessage != this.m_sLastMessage)
			{
				this.m_pMessages.AppendText(pArgs.m_sMessage + "\r\n");
				this.m_sLastMessage = pArgs.m_sMessage;
			}
			// Only Successful and Aborted end the dialog; any other status leaves the message
			// shown and keeps waiting.
			switch (pArgs.m_iStatus)
			{
				case BalanceStatus.Successful:
				{
					this.m_pResponse = pArgs;
					// Setting DialogResult on a modal form closes it and makes ShowDialog return
					// OK to the caller.
					this.DialogResult = DialogResult.OK;
				}
				break;
				case BalanceStatus.Aborted:
				{
					this.DialogResult = DialogResult.Abort;
				}
				break;
			}
		}
		catch (Exception pException)
		{
			string sException = pException.Message + "(" + pException.StackTrace + ")";
			sException += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sException);
			CDebug.Write(sException);
			CDebug.SendMail("Debug report", sException);
			CDebug.Show(sException, CDebug.Error);
		}
	}

	/// <summary>
	/// The disposing path runs DisposeUnmanagedResources and then, even if that throws, the base
	/// dispose; the finalizer path calls base.Dispose(false) only.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				this.DisposeUnmanagedResources();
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
