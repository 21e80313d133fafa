/*
 * Runs one transfer from an inventory scanner over a serial port and shows the scanner's messages
 * as they arrive. The constructor builds a message log and a status bar with an Escape shortcut,
 * creates the scanner and subscribes to its Response event once. OnLoad reads the serial settings
 * from the options and starts a scanner transaction. Each response goes through Invoke into
 * ProcessResponse, which logs it, collects Ok and Error responses in m_aBuffer, and closes the
 * window by setting DialogResult when a barcode is read, a barcode read fails or the transfer
 * ends. OnLoad passes m_iType unchanged to the scanner, and this class never assigns it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;

internal partial class CWndImportInventory : CWindow
{
    /// <summary>
    /// Matches ProcessResponse so OnResponse can hand it to Invoke.
    /// </summary>
    public delegate void ProcessResponseDelegate(InventoryScannerEventArgs pResponse);

    /// <summary>
    /// The shared window. Only the Instance getter fills it; the constructor does not register
    /// itself here.
    /// </summary>
    public static CWndImportInventory m_pInstance = null;

    /*** STRUCTURE ***/
    public InventoryScannerEventArgs m_pResponse = null;
    /// <summary>
    /// Created once per window and reused for every transfer that window starts, so its Response
    /// subscription is made only once.
    /// </summary>
    public CInventoryScanner m_pInventoryScanner = null;
    /// <summary>
    /// The transfer type that OnLoad passes to Transaction.
    /// </summary>
    public InventoryScannerType m_iType;
    /// <summary>
    /// Holds the Ok and Error responses of the current transfer. It is replaced by an empty list
    /// when a new transfer starts and when a barcode read fails.
    /// </summary>
    public ArrayList m_aBuffer = null;
    /// <summary>
    /// Set by each OnLoad to the shared COptions document, from which the serial settings are read.
    /// </summary>
    public XmlDocument m_pOptions = null;

    /*** CONTROLLS ***/
    public CPanel m_pLayout;
    /// <summary>
    /// Read-only log; ProcessResponse appends each response message followed by CRLF.
    /// </summary>
    public CTextBox m_pMessages;

    /*** BUILDER AND DESTRUCTOR ***/
    public CWndImportInventory()
    {
        // r is set true both on success and after an exception has been reported. The finally
        // block therefore disposes the window only if the catch block itself fails before setting
        // it.
        bool r = false;
        try
        {
            this.Size = new Size(335, 280);
            this.Text = CTranslator.Translate("WndImportInventory" + "_" + "4BBF1E63", "Uvoz stanja");
            this.Load += new EventHandler(this.OnLoad);
            this.Shown += new EventHandler(this.OnShown);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);
            // There is no title-bar close button: the window closes when the transfer ends, and
            // Escape stops the import.
            this.ControlBox = false;

            // The list exists from construction, so ProcessResponse can add to it even before the
            // first OnLoad.
            m_aBuffer = new ArrayList();
            m_pInventoryScanner = new CInventoryScanner();
            // The handler receives responses from the scanner and marshals them to the window's
            // thread.
            m_pInventoryScanner.Response += new InventoryScannerEventHandler(this.OnResponse);

            this.m_pLayout = new CPanel();
            // The cells are found later by their id: "pMessages" holds the log and "pShortcuts"
            // holds the status bar. The "*" row takes all height left over after the 30px status
            // row.
            this.m_pLayout.Initialize(@"<table>
									<tr height=""*"">
										<td width=""*"" id=""pMessages""></td>
									</tr>
									<tr  height=""30px"" id=""pStatus"">
										<td width=""*"" bgcolor=""#808080"" style=""padding: 2px"">
											<table bgcolor=""#808080"">
												<tr height=""*"">
													<td width=""*"" style=""padding-left: 5px; padding-right: 5px; font-size: 15px;"" id=""pShortcuts""></td>
												</tr>
											</table>
										</td>
									</tr>
								  </table>");
            this.Controls.Add(this.m_pLayout);

            m_pMessages = new CTextBox(typeof(string));
            m_pMessages.ReadOnly = true;
            m_pMessages.Multiline = true;
            m_pMessages.ScrollBars = ScrollBars.Vertical;
            m_pMessages.BackColor = Color.White;
            m_pLayout["pMessages"].Controls.Add(m_pMessages);

            // A nested panel fills the status cell and hosts the flow panel that carries the
            // shortcut button.
            CPanel pStatusContainer = new CPanel();
            pStatusContainer.Initialize(@"<table bgcolor=""#808080"">
											  <tr height=""*"">
												<td width=""*"" id=""pShortcuts""></td>
											  </tr>
										  </table>");
            m_pLayout["pShortcuts"].Controls.Add(pStatusContainer);

            FlowLayoutPanel pStatusLeft = new FlowLayoutPanel();
            pStatusLeft.Dock = DockStyle.Fill;
            pStatusContainer["pShortcuts"].Controls.Add(pStatusLeft);

            // One shortcut is shown, for Escape, which is the only key OnKeyDown acts on.
            AddShortcutButton(pStatusLeft, Keys.Escape, CTranslator.Translate("WndImportInventory" + "_" + "CANCELLOWER", "prekliči"));
            r = true;
        }
        catch (Exception pException)
        {
            // Every handler in this file reports errors the same way: it joins the exception
            // message and stack with the current stack, then logs, mails and shows the text.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            r = true;
        }
        finally
        {
            if (r == false)
            {
                this.Dispose();
            }
        }
    }
    /// <summary>
    /// Called from Dispose(true) before the base class releases the window.
    /// </summary>
    private void Destroy()
    {
        string sMessage;
        try
        {
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /*** METHODS ***/
    public static CWndImportInventory Instance
    {
        get
        {
            string sMessage;
            try
            {
                // Created on first use. The constructor reports its own errors, so this getter
                // still returns the object it built.
                if (m_pInstance == null)
                {
                    m_pInstance = new CWndImportInventory();
                }
            }
            catch (Exception pException)
            {
                sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }
    public void OnKeyDown(object pSender, KeyEventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            switch (pEventArgs.KeyCode)
            {
                case Keys.Escape:
                    // This handler only stops the scanner: a scanner that no longer runs answers
                    // Aborted, which closes the window.
                    m_pInventoryScanner.Die();
                    pEventArgs.Handled = true;
                    break;
            }
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    /// <summary>
    /// Shown again after a barcode closed the window, the transfer under way goes on. Otherwise a
    /// new transfer starts: the scanner is reached over the serial port set in the options
    /// (Options/WndAddInventory: sPortName, iBaudRate, iDataBits, iParity, iHandshake, iStopBits,
    /// bLog; 9600 8N1 without handshake when not set). A port that cannot be opened comes back
    /// from the scanner as an Error response.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            // m_pResponse keeps the last response. If the window was closed by
            // BarcodeReadSuccessful, its buffer, log and running transaction are left alone. Any
            // other last status, or none, starts a new transfer.
            if (m_pResponse != null && m_pResponse.m_iStatus == InventoryScannerStatus.BarcodeReadSuccessful)
            {
                return;
            }

            // Clearing the last response, the buffer and the log first keeps results of an earlier
            // transfer out of this one.
            m_pResponse = null;
            m_aBuffer = new ArrayList();
            m_pMessages.Text = "";

            m_pOptions = COptions.m_pOptions;
            // If the options have no Options/WndAddInventory element, the indexer yields null and
            // GetAttribute throws. The catch below reports it, and no transaction starts.
            XmlElement pSettings = m_pOptions["Options"]["WndAddInventory"];
            string sPortName = CXml.XmlToObj(typeof(string), pSettings.GetAttribute("sPortName")) as string;
            object pValue = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iBaudRate"));
            // A value that does not convert to an int greater than zero falls back to 9600. For
            // example, "0" gives 9600 and "19200" stays 19200.
            int iBaudRate = pValue is int && (int)pValue > 0 ? (int)pValue : 9600;
            pValue = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iDataBits"));
            // Only 5 to 8 data bits are kept: 7 stays 7, while 9 or a missing value becomes 8.
            int iDataBits = pValue is int && (int)pValue >= 5 && (int)pValue <= 8 ? (int)pValue : 8;
            pValue = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iParity"));
            // Parity and handshake take any converted int as their enum value. Only a value that
            // does not convert to an int falls back to None.
            System.IO.Ports.Parity pParity = pValue is int ? (System.IO.Ports.Parity)(int)pValue : System.IO.Ports.Parity.None;
            pValue = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iHandshake"));
            System.IO.Ports.Handshake pHandshake = pValue is int ? (System.IO.Ports.Handshake)(int)pValue : System.IO.Ports.Handshake.None;
            pValue = CXml.XmlToObj(typeof(int), pSettings.GetAttribute("iStopBits"));
            // StopBits.None is 0, so 0 and negative values fall back to One. 1 gives One, 2 gives
            // Two and 3 gives OnePointFive.
            System.IO.Ports.StopBits pStopBits = pValue is int && (int)pValue > 0 ? (System.IO.Ports.StopBits)(int)pValue : System.IO.Ports.StopBits.One;
            // Logging is on only when the attribute converts to the boolean true. A missing or
            // unconvertible attribute leaves it off.
            bool bLog = true.Equals(CXml.XmlToObj(typeof(bool), pSettings.GetAttribute("bLog")));

            // The scanner's answers, including a port that fails to open, come back through the
            // Response event wired in the constructor.
            m_pInventoryScanner.Transaction(m_iType, sPortName, iBaudRate, iDataBits, pParity, pHandshake, pStopBits, bLog);
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnShown(object pSender, EventArgs pEventArgs)
    {
        string sMessage;
        try
        {

        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void OnResponse(object pSender, InventoryScannerEventArgs pEventArgs)
    {
        string sMessage;
        try
        {
            // Invoke runs ProcessResponse on the window's thread and blocks the caller until it
            // returns. If the window has no handle yet, Invoke throws, and the exception is
            // reported below.
            this.Invoke(new ProcessResponseDelegate(ProcessResponse), pEventArgs);
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    public void ProcessResponse(InventoryScannerEventArgs pResponse)
    {
        string sMessage;
        try
        {
            // Kept so that the next OnLoad can tell whether the window was closed by a barcode.
            m_pResponse = pResponse;
			m_pMessages.AppendText(pResponse.m_sMessage + "\r\n");
			switch (pResponse.m_iStatus)
			{
				// Setting DialogResult closes a modally shown window. The buffer and m_pResponse
				// stay as they are, so showing the window again lets the same transfer go on.
				case InventoryScannerStatus.BarcodeReadSuccessful:
					this.DialogResult = DialogResult.OK;
					break;
				// A failed barcode drops everything collected so far. Because its status is not
				// BarcodeReadSuccessful, the next OnLoad starts over.
				case InventoryScannerStatus.BarcodeReadError:
					m_aBuffer = new ArrayList();
					this.DialogResult = DialogResult.Abort;
					break;
				case InventoryScannerStatus.Successful:
				case InventoryScannerStatus.Aborted:
					// The transfer has ended (EOT, or Escape once the scanner stopped): the window
					// closes and the caller takes the counts read.
					this.DialogResult = pResponse.m_iStatus == InventoryScannerStatus.Successful ? DialogResult.OK : DialogResult.Cancel;
					break;
				case InventoryScannerStatus.Error:
				// Error and Ok responses are collected.
				case InventoryScannerStatus.Ok:
					// Statuses not named in this switch are only logged.
					m_aBuffer.Add(pResponse);
					break;
			}
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    /// <summary>
    /// Destroy runs first, and the finally block still lets the base class dispose if Destroy
    /// throws.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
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
