/*
 * A modal Windows Forms dialog for writing an e-mail and sending it over SMTP, with up to ten
 * recipient rows, a subject, a body and a list of attached files. Callers get the single window
 * through Instance, queue addresses with AddRecipientTo and files with AddAttachment, then call
 * SendMailPopup. SendMailPopup checks and stores the SMTP settings, fills the subject and body,
 * and shows the dialog. On load, OnLoad copies the queued data into the controls. F12 runs Submit
 * and closes the dialog with OK only when sending succeeds, and Escape closes it with Abort.
 * Closing always calls Reset, so the queues and settings must be filled again before the next
 * SendMailPopup.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Web.Mail;
using System.Net;
using System.Net.Mail;
using System.Text;

internal partial class CWndSendMail : CWindow
{
	/// <summary>
	/// Connection and sender data for one send, passed in through SendMailPopup and read by Submit.
	/// </summary>
	public class TSmtpSettings
	{
		/// <summary>
		/// Address that Submit puts in the From header.
		/// </summary>
		public string m_sFrom;
		/// <summary>
		/// Host name of the SMTP server, given to SmtpClient together with m_iPort.
		/// </summary>
		public string m_sAddress;
		/// <summary>
		/// Used only when m_sUsername is also set; a non-empty domain selects the three-part
		/// NetworkCredential.
		/// </summary>
		public string m_sDomain;
		/// <summary>
		/// Must hold a boxed int, because Submit unboxes it with (int); SendMailPopup only rejects
		/// null.
		/// </summary>
		public System.ValueType m_iPort;
		public bool m_bSsl;
		public string m_sUsername;
		public string m_sPassword;
		/// <summary>
		/// Display name paired with m_sFrom in the From address; SendMailPopup refuses to open the
		/// dialog when it is empty.
		/// </summary>
		public string m_sSender;
	}

	/// <summary>
	/// A recipient queued by AddRecipientTo before the window shows; OnLoad copies entry n into
	/// recipient row n.
	/// </summary>
	public class TRecipientSettings
	{
		/// <summary>
		/// One of To, Cc or Bcc.
		/// </summary>
		public int m_iType;
		public string m_sRecipient;
	}

	/// <summary>
	/// The two controls of one visible recipient row: the type selector and the address box.
	/// </summary>
	public class TRecipient
	{
		public CComboBox m_pType;
		public CTextBox m_pRecipient;
	}

	/// <summary>
	/// Both the number of recipient rows built and the limit that AddRecipientTo enforces, so every
	/// queued recipient has a row in OnLoad.
	/// </summary>
	public const int MAX_RECIPIENTS = 10;

	/// <summary>
	/// Item values of each row's type combo box; Submit compares the selected value against Cc and
	/// Bcc and treats anything else as To.
	/// </summary>
	public const int To = 0;
	public const int Cc = 1;
	public const int Bcc = 2;

	/// <summary>
	/// The window that Instance returns; the constructor sets it before building the controls.
	/// </summary>
	public static CWndSendMail m_pInstance;

	public CPanel m_pLayout;

	public TSmtpSettings m_pSmtpSettings;

	/// <summary>
	/// Full paths of the files to attach, as strings; OnLoad lists them and Submit attaches them.
	/// </summary>
	public ArrayList m_aAttachments;
	/// <summary>
	/// Queued TRecipientSettings objects, at most MAX_RECIPIENTS of them.
	/// </summary>
	public ArrayList m_aRecipients;

	public CLabel m_pFrom;
	/// <summary>
	/// Maps row index 0..MAX_RECIPIENTS-1 (boxed int keys) to that row's TRecipient; every loop in
	/// the class looks rows up by these keys.
	/// </summary>
	public Hashtable m_pRecipients;
	public CTextBox m_pBody;
	public CTextBox m_pSubject;
	public ListView m_pFiles;

	public CWndSendMail()
	{
		string sError;

		try
		{
			// Only the first object builds the window; Instance hands out that one.
			if (m_pInstance != null) return;

			m_pInstance = this;

			m_aAttachments = new ArrayList();
			m_aRecipients = new ArrayList();
			m_pRecipients = new Hashtable();
			m_pSmtpSettings = new TSmtpSettings();

			base.Text = CTranslator.Translate("WndSendMail"+"_"+"TITLE", "Pošlji e-mail");
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.Sizable;

			// The size and state that OnResize stored last time (OnResize is attached below, so
			// this does not store them again).
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["WndSendMail"];
			object iWidth = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iWidth"));
			object iHeight = CXml.XmlToObj(typeof(int), pOptions.GetAttribute("iHeight"));
			object bMaximized = CXml.XmlToObj(typeof(bool), pOptions.GetAttribute("bMaximized"));
			// Either size falls back on its own when it is missing from the options, e.g. only
			// iWidth=900 stored gives a 900x500 window.
			Size = new Size(iWidth == null ? 700 : (int)iWidth, iHeight == null ? 500 : (int)iHeight);
			if (true.Equals(bMaximized)) WindowState = FormWindowState.Maximized;

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);
			Closing += new CancelEventHandler(OnClosing);
			Resize += new EventHandler(OnResize);
			KeyPreview = true;

			// pHeader holds the sender, one row per recipient and the subject; InitializeScreen
			// sets its height to 50 (sender, subject and spacing) plus 22 per recipient row shown.
			System.Text.StringBuilder pHeader = new System.Text.StringBuilder();
			pHeader.Append
			(
				"<table>" +
					"<tr height=\"22px\">" +
						"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndSendMail"+"_"+"FROM", "Pošiljatelj")) + "</td>" +
						"<td width=\"*\" id=\"pFrom\"></td>" +
					"</tr>"
			);
			for (int iRecipient = 0; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
			{
				pHeader.Append
				(
					"<tr height=\"22px\" id=\"pRecipientContainer["+iRecipient+"]\">" +
						"<td width=\"100px\" id=\"pRecipientType["+iRecipient+"]\"></td>" +
						"<td width=\"*\" id=\"pRecipient["+iRecipient+"]\"></td>" +
					"</tr>"
				);
			}
			pHeader.Append
			(
					"<tr height=\"22px\">" +
						"<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndSendMail"+"_"+"SUBJECT", "Zadeva")) + "</td>" +
						"<td width=\"*\" id=\"pSubject\"></td>" +
					"</tr>" +
				"</table>"
			);

			m_pLayout = new CPanel();
			// Cells are later found by their id through m_pLayout["id"]. The header row starts at
			// 116px, which is 50 plus 22 for each of three rows. The body cell fills the remaining
			// height beside a 200px attachment list, and a 30px grey bar at the bottom holds the
			// shortcut buttons.
			m_pLayout.Initialize
			(
				"<table>" +
					"<tr height=\"116px\" id=\"pHeader\">" +
						"<td width=\"*\" style=\"padding: 3px\">" + pHeader.ToString() + "</td>" +
					"</tr>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pBody\" style=\"padding: 3px\"></td>" +
						"<td width=\"200px\" id=\"pFiles\" style=\"padding: 3px\"></td>" +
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
			Controls.Add(m_pLayout);

			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize
			(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>"
			);
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pLeft = new FlowLayoutPanel();
			pLeft.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pLeft);

			FlowLayoutPanel pRight = new FlowLayoutPanel();
			pRight.Dock = DockStyle.Fill;
			// Right-to-left flow keeps the send button against the right edge.
			pRight.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pRight);

			// Escape and F12 are the keys OnKeyDown handles.
			AddShortcutButton(pLeft, Keys.Escape, CTranslator.Translate("WndSendMail"+"_"+"CANCELLOWER", "prekliči"));
			AddShortcutButton(pRight, Keys.F12, CTranslator.Translate("WndSendMail"+"_"+"SENDLOWER", "pošlji"));

			m_pFrom = new CLabel();
			m_pFrom.Dock = DockStyle.Fill;
			m_pLayout["pFrom"].Controls.Add(m_pFrom);

			for (int iRecipient = 0; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
			{
				TRecipient pRecipient = new TRecipient();

				pRecipient.m_pType = new CComboBox();
				pRecipient.m_pType.Items.Add(new CComboBoxItem(CWndSendMail.To, CTranslator.Translate("WndSendMail"+"_"+"TO", "Za")));
				pRecipient.m_pType.Items.Add(new CComboBoxItem(CWndSendMail.Cc, CTranslator.Translate("WndSendMail"+"_"+"CC", "Kp")));
				pRecipient.m_pType.Items.Add(new CComboBoxItem(CWndSendMail.Bcc, CTranslator.Translate("WndSendMail"+"_"+"BCC", "Skp")));
				// Every row starts as a To recipient; OnLoad or the user may change it.
				pRecipient.m_pType.m_pValue = CWndSendMail.To;
				m_pLayout["pRecipientType["+iRecipient+"]"].Controls.Add(pRecipient.m_pType);

				pRecipient.m_pRecipient = new CTextBox(typeof(string));
				// E-mail addresses are typed as they are, without forced capitals.
				pRecipient.m_pRecipient.m_bCapsLock = false;
				// Typing an address may reveal the next row, through OnValueChanged and
				// InitializeScreen.
				pRecipient.m_pRecipient.ValueChanged += new EventHandler(OnValueChanged);
				m_pLayout["pRecipient["+iRecipient+"]"].Controls.Add(pRecipient.m_pRecipient);

				// The boxed int key lets the later m_pRecipients[iRecipient] lookups find this
				// row.
				m_pRecipients[iRecipient] = pRecipient;
			}

			m_pSubject = new CTextBox(typeof(string));
			m_pSubject.m_bCapsLock = false;
			m_pLayout["pSubject"].Controls.Add(m_pSubject);

			m_pBody = new CTextBox(typeof(string));
			m_pBody.m_bCapsLock = false;
			m_pBody.Multiline = true;
			m_pBody.AcceptsReturn = true;
			m_pBody.ScrollBars = ScrollBars.Vertical;
			m_pBody.Dock = DockStyle.Fill;
			m_pLayout["pBody"].Controls.Add(m_pBody);

			// Attachments: name and size (OnLoad), opened with a double click.
			m_pFiles = new ListView();
			m_pFiles.Dock = DockStyle.Fill;
			m_pFiles.View = View.Details;
			m_pFiles.FullRowSelect = true;
			m_pFiles.MultiSelect = false;
			m_pFiles.Columns.Add(CTranslator.Translate("WndSendMail"+"_"+"ATTACHMENT", "Priponka"), 120);
			m_pFiles.Columns.Add(CTranslator.Translate("WndSendMail"+"_"+"SIZE", "Velikost"), 70, HorizontalAlignment.Right);
			m_pFiles.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pFiles"].Controls.Add(m_pFiles);
		}

		catch (Exception pError) {
			// Any exception is reported through CDebug: it is logged, written, mailed as a debug
			// report and shown to the user. The constructor then returns with whatever controls
			// were built so far. The other methods repeat this same handler.
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	private void fv()
	{
		string sError;

		try
		{
		}
		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public static CWndSendMail Instance
	{
		get
		{
			string sError;

			try
			{
				// The first access builds the window. Every later access returns the same object,
				// including after it was closed, because closing only resets its contents.
				if (m_pInstance == null) { m_pInstance = new CWndSendMail(); }
			}

			catch (Exception pError) {
				sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }

			return m_pInstance;
		}
	}

	public void AddAttachment(string sFile)
	{
		string sError;

		try
		{
			m_aAttachments.Add(sFile);
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void AddRecipientTo(string sTo)
	{
		string sError;

		try
		{
			// With ten entries already queued, the eleventh call shows an error and adds nothing.
			if (m_aRecipients.Count >= CWndSendMail.MAX_RECIPIENTS)
			{
				CDebug.Show(CTranslator.Translate("WndSendMail"+"_"+"55E3F018", "Doseženo je največje število prejemnikov."), CDebug.Error);
				return;
			}

			TRecipientSettings pRecipient;

			pRecipient = new TRecipientSettings();
			pRecipient.m_iType = CWndSendMail.To;
			pRecipient.m_sRecipient = sTo;

			m_aRecipients.Add(pRecipient);
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public bool SendMailPopup(TSmtpSettings pSmtpSettings, string sSubject, string sBody)
	{
		string sError;

		try
		{
			// The sender name, from address, server address and port are required. The username,
			// password, domain and SSL flag may stay unset.
			if ((pSmtpSettings == null) || (pSmtpSettings.m_sSender == null) || pSmtpSettings.m_sSender.Equals("") || (pSmtpSettings.m_sFrom == null) || pSmtpSettings.m_sFrom.Equals("") || (pSmtpSettings.m_sAddress == null) || pSmtpSettings.m_sAddress.Equals("") || (pSmtpSettings.m_iPort == null))
			{
				CDebug.Show(CTranslator.Translate("WndSendMail"+"_"+"55E3F6C9", "Manjkajo nastavitve za pošiljanje e-mailov. Preverite Nastavitve/E-mail."), CDebug.Error);
				return false;
			}

			// Stored before ShowDialog so that OnLoad and Submit read these settings.
			m_pSmtpSettings = pSmtpSettings;
			m_pBody.m_pValue = sBody;
			m_pSubject.m_pValue = sSubject;

			// Only OnKeyDown sets OK, and only after Submit returned true. Escape, closing the
			// window and a failed send all end in false.
			if (this.ShowDialog() == DialogResult.OK) return true;
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }

		return false;
	}

	/// <summary>
	/// Sends the message through the SMTP server of m_pSmtpSettings to the recipients of the
	/// filled rows, with the attachments; false (after a message to the user) when there is no
	/// recipient, an address is wrong or the server does not take the message.
	/// </summary>
	public bool Submit()
	{
		string sError;

		try
		{
			System.Net.Mail.MailMessage pMail;
			int iRecipient;
			int iRecipients;

			pMail = new System.Net.Mail.MailMessage();
			// The finally also runs on the early returns for a bad or missing recipient, so the
			// message is disposed on every path.
			try
			{
				pMail.From = new MailAddress(m_pSmtpSettings.m_sFrom, m_pSmtpSettings.m_sSender, Encoding.UTF8);

				iRecipients = 0;
				for (iRecipient = 0; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
				{
					TRecipient pRecipient;
					string sRecipient;
					MailAddress pAddress;

					// Every row is scanned, including hidden ones. An address left in a row that
					// InitializeScreen has hidden is still sent.
					pRecipient = m_pRecipients[iRecipient] as TRecipient;
					sRecipient = pRecipient.m_pRecipient.m_pValue as string;
					// Blank and whitespace-only rows are skipped without counting as recipients.
					if ((sRecipient == null) || sRecipient.Trim().Equals("")) continue;

					// One malformed address stops the whole send and names the offending text.
					// Rows already added are discarded with the message.
					try { pAddress = new MailAddress(sRecipient.Trim()); }
					catch (FormatException)
					{
						CDebug.Show(CTranslator.Translate("WndSendMail"+"_"+"BADRECIPIENT", "Napačen e-mail naslov prejemnika")+": "+sRecipient, CDebug.Error);
						return false;
					}

					// int.Equals(object) is true only for a boxed int of the same value; a null or
					// other selected value falls through to To.
					if (CWndSendMail.Cc.Equals(pRecipient.m_pType.m_pValue)) pMail.CC.Add(pAddress);
					else if (CWndSendMail.Bcc.Equals(pRecipient.m_pType.m_pValue)) pMail.Bcc.Add(pAddress);
					else pMail.To.Add(pAddress);
					iRecipients++;
				}

				if (iRecipients == 0)
				{
					CDebug.Show(CTranslator.Translate("WndSendMail"+"_"+"NORECIPIENT", "Prejemnik ni vpisan."), CDebug.Error);
					return false;
				}

				// A null subject or body is sent as an empty string.
				pMail.Subject = m_pSubject.m_pValue as string == null ? "" : m_pSubject.m_pValue as string;
				pMail.Body = m_pBody.m_pValue as string == null ? "" : m_pBody.m_pValue as string;
				pMail.SubjectEncoding = Encoding.UTF8;
				pMail.BodyEncoding = Encoding.UTF8;

				for (int iFile = 0; iFile < m_aAttachments.Count; iFile++)
				{
					// A missing or unreadable file throws here. The outer catch reports it, hides
					// the progress window and returns false.
					pMail.Attachments.Add(new System.Net.Mail.Attachment(m_aAttachments[iFile] as string));
				}

				SmtpClient pClient;

				// Throws if m_iPort does not hold a boxed int.
				pClient = new SmtpClient(m_pSmtpSettings.m_sAddress, (int)m_pSmtpSettings.m_iPort);
				pClient.EnableSsl = m_pSmtpSettings.m_bSsl;
				// Credentials only when a username is set; the domain form only with a domain, as
				// for CDebug's reports.
				if ((m_pSmtpSettings.m_sUsername != null) && !m_pSmtpSettings.m_sUsername.Equals(""))
				{
					if ((m_pSmtpSettings.m_sDomain != null) && !m_pSmtpSettings.m_sDomain.Equals("")) pClient.Credentials = new NetworkCredential(m_pSmtpSettings.m_sUsername, m_pSmtpSettings.m_sPassword, m_pSmtpSettings.m_sDomain);
					else pClient.Credentials = new NetworkCredential(m_pSmtpSettings.m_sUsername, m_pSmtpSettings.m_sPassword);
				}

				// The progress window is hidden on each of the three exits: success,
				// SmtpException, and any other exception at the end of the method.
				CWndProgress.Show(0);
				CWndProgress.SetDescription(CTranslator.Translate("WndSendMail"+"_"+"SENDING", "Poteka pošiljanje e-maila ..."));
				try
				{
					pClient.Send(pMail);
				}
				catch (SmtpException pSmtpError)
				{
					// Refused by the server or no server: the user is told why, and the window
					// stays open to correct the recipients or the settings.
					string sDescription;

					sDescription = pSmtpError.Message;
					if (pSmtpError.InnerException != null) sDescription += " ("+pSmtpError.InnerException.Message+")";
					CWndProgress.Hide();
					CDebug.Show(CTranslator.Translate("WndSendMail"+"_"+"SENDERROR", "Napaka pri pošiljanju e-maila.")+"\r\n\r\n"+CTranslator.Translate("WndSendMail"+"_"+"ERRORDESCRIPTION", "Opis napake")+": "+sDescription, CDebug.Error);
					return false;
				}
				CWndProgress.Hide();
			}
			finally
			{
				// Releases the attachment files.
				pMail.Dispose();
			}

			// Reached only after Send returned without an exception.
			return true;
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }

		CWndProgress.Hide();
		return false;
	}

	public void InitializeScreen()
	{
		int iRecipient;
		string sError;

		try
		{
			decimal iHeight;

			iRecipient = 0;
			// The 50 covers the sender row, the subject row and spacing. Each visible recipient
			// row adds 22: with rows 0 and 1 filled, rows 0, 1 and 2 show, so 50+3*22 = 116.
			iHeight = 50;
			for (; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
			{
				bool bRecipientContainerVisible;

				bRecipientContainerVisible = false;

				if (iRecipient == 0) { bRecipientContainerVisible = true; }
				else
				{
					TRecipient pRecipient;

					// A row after the first is shown when the row directly above it holds text,
					// whether or not that row above is itself shown.
					pRecipient = m_pRecipients[iRecipient - 1] as TRecipient;
					if (!(pRecipient.m_pRecipient.m_pValue as string == null) && !(pRecipient.m_pRecipient.m_pValue as string).Equals("")) { bRecipientContainerVisible = true; }
				}

				if (bRecipientContainerVisible) { iHeight += 22; }

				// Hiding a row does not clear it; its text stays in the control.
				m_pLayout["pRecipientContainer"+"["+iRecipient+"]"].m_bVisible = bRecipientContainerVisible;
			}

			m_pLayout["pHeader"].m_iHeight = iHeight;
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void Reset()
	{
		int iRecipient;
		string sError;

		try
		{
			// Empties the list, queues and fields so the next SendMailPopup starts clean. The
			// rows' text boxes are cleared below.
			m_pFiles.Items.Clear();
			m_aAttachments.Clear();
			m_aRecipients.Clear();

			m_pFrom.Text = null;
			m_pBody.m_pValue = null;
			m_pSubject.m_pValue = null;

			// A fresh, empty settings object, so settings from the previous send are not kept.
			m_pSmtpSettings = new TSmtpSettings();

			for (iRecipient = 0; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
			{
				TRecipient pRecipient;

				pRecipient = m_pRecipients[iRecipient] as TRecipient;
				// Each row goes back to To and an empty address, matching the constructor's
				// defaults.
				pRecipient.m_pType.m_pValue = CWndSendMail.To;
				pRecipient.m_pRecipient.m_pValue = null;
			}
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnKeyDown(object a, KeyEventArgs b)
	{
		string sError;

		try
		{
			switch (b.KeyCode)
			{
				case Keys.Escape:
					// Setting DialogResult on a modal form closes it; Abort makes SendMailPopup
					// return false.
					this.DialogResult = DialogResult.Abort;
					b.Handled = true;
					break;

				case Keys.F12:
					// On a failed send DialogResult is left alone, so the dialog stays open for
					// corrections.
					if (Submit()) this.DialogResult = DialogResult.OK;
					b.Handled = true;
					break;
			}
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnLoad(object a, EventArgs b)
	{
		int iRecipient;
		string sError;

		try
		{
			m_pFrom.Text = m_pSmtpSettings.m_sFrom;

			// Queue entry n goes to row n, so queued recipients fill rows 0, 1, 2, … in order.
			for (iRecipient = 0; iRecipient < m_aRecipients.Count; iRecipient++)
			{
				TRecipient pRecipient;
				TRecipientSettings pRecipientSettings;

				pRecipient = m_pRecipients[iRecipient] as TRecipient;
				pRecipientSettings = m_aRecipients[iRecipient] as TRecipientSettings;

				pRecipient.m_pRecipient.m_pValue = pRecipientSettings.m_sRecipient;
				pRecipient.m_pType.m_pValue = pRecipientSettings.m_iType;
			}

			ImageList pImageList;
			int iFile;

			// A new image list for this load, keyed by file extension.
			pImageList = new ImageList();
			pImageList.ColorDepth = ColorDepth.Depth32Bit;
			pImageList.ImageSize = new Size(16, 16);
			m_pFiles.LargeImageList = pImageList;
			m_pFiles.SmallImageList = pImageList;
			m_pFiles.BeginUpdate();

			for (iFile = 0; iFile < m_aAttachments.Count; iFile++)
			{
				string sFile;
				FileInfo pFile;
				ListViewItem pItemTemporary;
				decimal iKB;
				decimal iSize;
				string sExtension;

				sFile = m_aAttachments[iFile] as string;
				pFile = new FileInfo(sFile);
				pItemTemporary = new ListViewItem(pFile.Name);
				iKB = new Decimal(1024);
				iSize = new Decimal(pFile.Length);
				// Size in KB with two decimals in the current culture's format, e.g. 1536 bytes
				// gives 1536/1024 = 1.50 KB.
				pItemTemporary.SubItems.Add((iSize / iKB).ToString("N2")+" KB");
				pItemTemporary.Tag = sFile;

				// Lower-casing makes ".PDF" and ".pdf" share one cached icon. The icon of the
				// first file with an extension is used for all later files with that extension.
				sExtension = pFile.Extension.ToLower();
				if (!pImageList.Images.ContainsKey(sExtension))
				{
					Icon IconObject = null;
					SHFILEINFO shinfo;

					try
					{
						IntPtr iReturn;

						shinfo = new SHFILEINFO();
						// Asks the shell for the icon of this file; any failure falls back to the
						// WinLogo icon below.
						iReturn = Module1.SHGetFileInfo(pFile.FullName, 0, shinfo, (uint)Marshal.SizeOf(shinfo), 0x100);
						IconObject = Icon.FromHandle(shinfo.hIcon);
					}

					catch (Exception E)
					{
						CDebug.Debug("CWndDocBox::OnShown: Unable to extract icon for specified extension. Using Windows default WinLogo icon. ["+E.Message+"]");
						IconObject = SystemIcons.WinLogo;
					}

					pImageList.Images.Add(sExtension, IconObject);
				}

				pItemTemporary.ImageKey = sExtension;
				m_pFiles.Items.Add(pItemTemporary);
			}

			m_pFiles.EndUpdate();

			// Runs after the rows are filled, so that each filled queued recipient also reveals
			// the next row.
			InitializeScreen();
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnShown(object a, EventArgs b)
	{
		string sError;

		try
		{
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnClosing(object a, CancelEventArgs b)
	{
		string sError;

		try
		{
			// Runs on every close, whether by Escape, a successful send or the window's close
			// button.
			Reset();
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnValueChanged(object a, EventArgs b)
	{
		int iRecipient;
		string sError;

		try
		{
			for (iRecipient = 0; iRecipient < CWndSendMail.MAX_RECIPIENTS; iRecipient++)
			{
				TRecipient pRecipient;

				pRecipient = m_pRecipients[iRecipient] as TRecipient;
				// Only changes in the recipient address boxes redraw the rows; the loop stops at
				// the matching row.
				if (a == pRecipient.m_pRecipient) { InitializeScreen(); break; }
			}
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnDoubleClick(object a, EventArgs b)
	{
		string sError;

		try
		{
			if (a == m_pFiles)
			{
				// Acts only when exactly one attachment is selected.
				if (m_pFiles.SelectedItems.Count != 1) return;

				string sFile;
				ListViewItem pItemTemporary;

				pItemTemporary = m_pFiles.SelectedItems[0];
				sFile = pItemTemporary.Tag as string;

				CWndProgress.Show(0);
				CWndProgress.SetDescription(CTranslator.Translate("WndSendMail"+"_"+"55E43CC8", "Poteka odpiranje priponke ..."));
				// Opens the attachment's file path with the program the system associates with it.
				Process.Start(sFile);
				CWndProgress.Hide();
			}
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	public void OnResize(object a, EventArgs b)
	{
		string sError;

		try
		{
			bool bMaximized;

			// The maximized flag is stored on every resize.
			bMaximized = WindowState == FormWindowState.Maximized;
			COptions.m_pOptions["Options"]["WndSendMail"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
			// Width and height are stored only when the window is not maximized, so the normal
			// size survives maximizing.
			if (!bMaximized)
			{
				COptions.m_pOptions["Options"]["WndSendMail"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
				COptions.m_pOptions["Options"]["WndSendMail"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
			}
			// Writes the options out on each Resize event.
			COptions.SaveOptions();
		}

		catch (Exception pError) {
			sError = pError.Message+"("+pError.StackTrace+")\n\nSTACK TRACE: \n"+System.Environment.StackTrace; CDebug.Debug(sError); CDebug.Write(sError); CDebug.SendMail("Debug report", sError); CDebug.Show(sError, CDebug.Error); }
	}

	protected override void Dispose(bool a)
	{
		// base.Dispose(true) sits in a finally, so it runs even if fv throws.
		if (a) try { fv(); } finally { base.Dispose(true); } else base.Dispose(false);
	}
}
