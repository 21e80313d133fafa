/*
 * Shows one form for editing how the workstation connects to its server: the service or proxy
 * address, an alternate address, a proxy key, and the workstation's username and password. The
 * constructor builds the layout and controls, and the static m_pInstance lets every caller share
 * that one window. OnLoad fills the fields from the Manager element of COptions.m_pOptions.
 * Toggling the proxy check box calls InitializeScreen, which swaps the visible rows and the
 * address label. F12 checks the required fields, writes them back to the same element, saves the
 * options and closes with OK, while Escape closes with Abort.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.JScript;

/**
 * Nastavitve za prijavo na strežnik
 */

class CWndLoginOptions : CWindow
{
	/// <summary>
	/// The shared window. The constructor sets it, and Instance creates it only when it is still
	/// null.
	/// </summary>
	public static CWndLoginOptions m_pInstance;

	public ValueType m_iService;

	/// <summary>
	/// Root panel built from the table markup. Cells and rows are reached by their id through its
	/// indexer.
	/// </summary>
	public CPanel m_pLayout;
	public CCheckBox m_pProxy;
	public CTextBox m_pServiceAddress;
	public CTextBox m_pAlternateServiceAddress;
	public CTextBox m_pUsername;
	public CTextBox m_pPassword;
	public CTextBox m_pProxyAppKey;

	/**
	 * Konstruktor
	 */

	public CWndLoginOptions()
	{
		FlowLayoutPanel pFlowLayoutPanel;
		CPanel pPanel;
		FlowLayoutPanel pFlowLayoutPanel1;
		string sException;

		try
		{
			// Any construction after the first returns here with no controls built, so callers
			// should go through Instance rather than new.
			if(m_pInstance != null)
			{
				return;
			}

			// Set before the controls are built, so Instance hands out this object even if
			// building fails partway and the catch below swallows the error.
			m_pInstance = this;

			Size = new Size(760, 260);
			Text = CTranslator.Translate("WndLoginOptions_4C76F6B2", "Nastavitve prijave");

			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);

			KeyDown += new KeyEventHandler(OnKeyDown);

			// Panel

			m_pLayout = new CPanel();

			// Cells with an id receive controls further down, or have their label text set by
			// InitializeScreen. The rows pAlternateServiceAddressContainer and
			// pProxyAppKeyContainer are the ones InitializeScreen hides or shows, depending on the
			// proxy check box.
			m_pLayout.Initialize("" +
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\">" +
							"<table>" +
								"<tr height=\"22px\">" +
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndLoginOptions_554763B6", "Uporabi proxy")) + "</td>" +
									"<td width=\"260px\" id=\"pProxy\"/>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"150px\" id=\"pServiceAddressTitle\"/>" +
									"<td width=\"260px\" id=\"sServiceAddress\"/>" +
									"<td width=\"*\" style=\"padding-left: 5px\">" +
										String.Format(CXml.Escape(CTranslator.Translate("WndLoginOptions_4C76FE2E", "(npr. {0})")), "http://127.0.0.1:20000") +
									"</td>" +
								"</tr>" +
								"<tr height=\"56px\" id=\"pAlternateServiceAddressContainer\">" +
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndLoginOptions_4E8AE1A1", "Alternativni naslov servisa")) + "</td>" +
									"<td width=\"260px\" id=\"sAlternateServiceAddress\"/>" +
									"<td width=\"*\" style=\"padding-left: 5px\">" +
										CXml.Escape(CTranslator.Translate("WndLoginOptions_4E8AE203", "Alternativni naslov vpišite samo za premične računalnike (npr. laptop), ki bodo dostopali iz lokalne mreže z lokalnim IP naslovom in preko interneta z zunanjim IP naslovom. Sicer pustite vrednost prazno.")) +
									"</td>" +
								"</tr>" +
								"<tr height=\"26px\" id=\"pProxyAppKeyContainer\">" +
									"<td width=\"150px\">Ključ za proxy</td>" +
									"<td width=\"260px\" id=\"pProxyAppKey\"/>" +
								"</tr>" +
								"<tr height=\"5px\">" +
									"<td/>" +
								"</tr>" +
								"<tr height=\"5px\">" +
									"<td/>" +
								"</tr>" +
								"<tr height=\"22px\">" +
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndLoginOptions_4D34C121", "Up. ime delovne postaje")) + "</td>" +
									"<td width=\"100px\" id=\"sUsername\"/>" +
								"</tr>" +
								"<tr height=\"26px\">" +
									"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndLoginOptions_4D34C129", "Geslo delovne postaje")) + "</td>" +
									"<td width=\"100px\" id=\"sPassword\"/>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
					"<tr height=\"30px\" id=\"pStatus\">" +
						"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
							"<table bgcolor=\"#808080\">" +
								"<tr height=\"*\">" +
									"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"/>" +
								"</tr>" +
							"</table>" +
						"</td>" +
					"</tr>" +
				"</table>"
			);

			// Must be added to the form before the nested panels and fields are placed into its
			// cells below.
			Controls.Add(m_pLayout);

			// Prečilce

			pPanel = new CPanel();

			// Splits the grey shortcut bar into a left cell that takes the remaining width and a
			// 200px right cell, then goes into the pShortcuts cell of the main layout.
			pPanel.Initialize("" +
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"/>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"/>" +
					"</tr>" +
				"</table>"
			);

			m_pLayout["pShortcuts"].Controls.Add(pPanel);

			// Levi prečilci

			pFlowLayoutPanel1 = new FlowLayoutPanel();
			pFlowLayoutPanel1.Dock = DockStyle.Fill;

			pPanel["pShortcutsLeft"].Controls.Add(pFlowLayoutPanel1);

			// Desni prečilci

			pFlowLayoutPanel = new FlowLayoutPanel();
			pFlowLayoutPanel.Dock = DockStyle.Fill;
			// Right-to-left flow puts the confirm button against the right edge of the bar, and
			// any further buttons stack leftwards from it.
			pFlowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;

			pPanel["pShortcutsRight"].Controls.Add(pFlowLayoutPanel);

			// Ukazi

			AddShortcutButton(pFlowLayoutPanel, Keys.F12, CTranslator.Translate("WndLoginOptions_SUBMITLOWER", "potrdi"));

			// Uporabi proxy

			m_pProxy = new CCheckBox();
			m_pLayout["pProxy"].Controls.Add(m_pProxy);

			// Every change of the check box goes through OnValueChanged to InitializeScreen, which
			// relabels and reflows the layout.
			m_pProxy.ValueChanged += new EventHandler(OnValueChanged);

			// Ključ za proxy

			m_pProxyAppKey = new CTextBox(typeof(string));
			// Lower casing turns typed characters into lower case, so the key is saved in lower
			// case.
			m_pProxyAppKey.CharacterCasing = CharacterCasing.Lower;
			m_pLayout["pProxyAppKey"].Controls.Add(m_pProxyAppKey);

			// Naslov servisa

			m_pServiceAddress = new CTextBox(typeof(string));
			m_pServiceAddress.CharacterCasing = CharacterCasing.Lower;
			m_pLayout["sServiceAddress"].Controls.Add(m_pServiceAddress);

			// Naslov servisa (alternativni)

			m_pAlternateServiceAddress = new CTextBox(typeof(string));
			m_pAlternateServiceAddress.CharacterCasing = CharacterCasing.Lower;
			m_pLayout["sAlternateServiceAddress"].Controls.Add(m_pAlternateServiceAddress);

			// Uporabniško ime delovne postaje

			m_pUsername = new CTextBox(typeof(string));
			m_pUsername.CharacterCasing = CharacterCasing.Lower;
			m_pUsername.m_bNecessary = true;

			m_pLayout["sUsername"].Controls.Add(m_pUsername);

			// Geslo delovne postaje

			m_pPassword = new CTextBox(typeof(string));
			m_pPassword.PasswordChar = '•';
			// Lower casing applies here as well, so a password typed with capitals is stored and
			// sent in lower case.
			m_pPassword.CharacterCasing = CharacterCasing.Lower;
			m_pPassword.Font = new Font("Arial", 16, FontStyle.Bold, GraphicsUnit.Pixel);
			m_pUsername.m_bNecessary = true;

			m_pLayout["sPassword"].Controls.Add(m_pPassword);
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

	private void OnDestroy()
	{
		string sException;

		try
		{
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
	 * Vrne instanco okna
	 *
	 * @return Instanca okna
	 */

	public static CWndLoginOptions Instance
	{
		// Creates the window lazily on first access, and afterwards always returns the same
		// object.
		get
		{
			string sException;

			try
			{
				if(m_pInstance == null)
				{
					m_pInstance = new CWndLoginOptions();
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

			return m_pInstance;
		}
	}

	/**
	 * Inicializira zaslon in ponastavi vrednosti
	 */

	public void InitializeScreen()
	{
		string sException;

		try
		{
			// With a proxy, the key row shows and the address row is labelled as the proxy server.
			// Without one, the key row hides and the alternate address row shows again. The two
			// states always toggle these rows in opposite directions.
			if(m_pProxy.Checked == true)
			{
				m_pLayout["pProxyAppKeyContainer"].m_bVisible = true;

				(m_pLayout["pServiceAddressTitle"].Label as Label).Text = CXml.Escape(CTranslator.Translate("WndLoginOptions_55476432", "Naslov proxy strežnika"));

				// Alternativnega naslova ni omogočeno nastaviti pri uporabi proxyja

				m_pLayout["pAlternateServiceAddressContainer"].m_bVisible = false;
			}

			else
			{
				m_pLayout["pProxyAppKeyContainer"].m_bVisible = false;

				(m_pLayout["pServiceAddressTitle"].Label as Label).Text = CXml.Escape(CTranslator.Translate("WndLoginOptions_4C76F6BD", "Naslov servisa"));

				m_pLayout["pAlternateServiceAddressContainer"].m_bVisible = true;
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
	}

	/**
	 * Obravnava dogodek pritiska na tipko
	 *
	 * @param pA Pošiljatelj dogodka
	 * @param pE Dogodek pritiska na tipko
	 */

	public void OnKeyDown(Object pA, KeyEventArgs pE)
	{
		string sException;

		try
		{
			switch(pE.KeyCode)
			{
				case Keys.Escape:

				// On a modal form, setting DialogResult closes it, so Escape discards the edits
				// without writing any options.
				DialogResult = DialogResult.Abort;

				// Objekt obdelan, v kolikor se ostali ne bi zgodilo, se klièe tudi OnDefaultKeyDown

				pE.Handled = true;

				break;

				case Keys.F12:

				// A missing address, or a missing key when a proxy is used, shows an error and
				// returns before Handled is set. The form stays open, and nothing is written.
				if(m_pServiceAddress.m_pValue == null || m_pServiceAddress.m_pValue.Equals(""))
				{
					CDebug.Show(CTranslator.Translate("WndLoginOptions_4C7708CB", "Naslov servisa ni podan."), CDebug.Error);

					return;
				}

				if(m_pProxy.Checked == true)
				{
					// Pri nastavljenem proxyju mora biti podan ključ

					if(m_pProxyAppKey.m_pValue == null || m_pProxyAppKey.m_pValue.Equals(""))
					{
						CDebug.Show("Ključ za proxy ni podan.", CDebug.Error);

						return;
					}
				}

				// Writes to the same Manager element that OnLoad reads and that CWndCashier.Login
				// reads for the service address, username and password.
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sServiceAddress", CXml.ObjToXml(CXml.ObjToXml(m_pServiceAddress.m_pValue)));

				// Only one of the two optional values is kept. With a proxy, the alternate address
				// is cleared. Without one, the proxy key is cleared, and OnLoad then sees an empty
				// key and leaves the proxy unchecked.
				if(m_pProxy.Checked == true)
				{
					COptions.m_pOptions["Options"]["Manager"].SetAttribute("sProxyAppKey", CXml.ObjToXml(m_pProxyAppKey.m_pValue));
					COptions.m_pOptions["Options"]["Manager"].SetAttribute("sAlternateServiceAddress", CXml.ObjToXml(CXml.ObjToXml(null)));
				}

				else
				{
					COptions.m_pOptions["Options"]["Manager"].SetAttribute("sProxyAppKey", CXml.ObjToXml(null));
					COptions.m_pOptions["Options"]["Manager"].SetAttribute("sAlternateServiceAddress", CXml.ObjToXml(CXml.ObjToXml(m_pAlternateServiceAddress.m_pValue)));
				}

				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sUsername", CXml.ObjToXml(CXml.ObjToXml(m_pUsername.m_pValue)));
				COptions.m_pOptions["Options"]["Manager"].SetAttribute("sPassword", CXml.ObjToXml(CXml.ObjToXml(m_pPassword.m_pValue)));

				// The options are persisted before the form closes with OK, so a caller that sees
				// OK can rely on the saved values.
				COptions.SaveOptions();

				DialogResult = DialogResult.OK;

				// Objekt obdelan, v kolikor se ostali ne bi zgodilo, se klièe tudi OnDefaultKeyDown

				pE.Handled = true;

				break;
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
	}

	/**
	 * Obravnava dogodek nalaganja zaslona
	 *
	 * @param pA Pošiljatelj dogodka
	 * @param pE Dogodek
	 */

	public void OnLoad(Object pA, EventArgs pE)
	{
		string sException;
		string sProxyAppKey;

		try
		{
			// Pridobi nastavljene vrednosti

			m_pServiceAddress.m_pValue = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sServiceAddress")) as string;
			m_pAlternateServiceAddress.m_pValue = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sAlternateServiceAddress")) as string;
			m_pUsername.m_pValue = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sUsername")) as string;
			m_pPassword.m_pValue = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sPassword")) as string;

			// Whether a proxy is used is not stored on its own; it is derived from the key. For
			// example, a stored key "abc" checks the box, while a missing or empty key leaves it
			// unchecked.
			sProxyAppKey = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sProxyAppKey")) as string;

			m_pProxyAppKey.m_pValue = sProxyAppKey;

			if(sProxyAppKey != null && sProxyAppKey.Equals("") == false)
			{
				m_pProxy.Checked = true;
			}

			else
			{
				m_pProxy.Checked = false;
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
	}

	public void OnShown(Object pA, EventArgs pE)
	{
		string sException;

		try
		{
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

	public void OnValueChanged(Object pSender, EventArgs e)
	{
		string sException;

		try
		{
			// Proxy

			if(pSender == m_pProxy)
			{
				// Only the proxy check box affects the layout, so changes from any other sender
				// are ignored.
				InitializeScreen();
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
	}

	/**
	 * Sprošèa objekt
	 */

	protected override void Dispose(bool bDisposing)
	{
		// On an explicit dispose, OnDestroy runs first, and the finally still releases the base
		// form if OnDestroy throws. The finalizer path skips OnDestroy and only releases the base.
		if(bDisposing == true)
		{
			try
			{
				OnDestroy();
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
