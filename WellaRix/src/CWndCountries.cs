/*
 * A modal country picker that shows a two-column grid (hidden code, visible title) filtered by the
 * text in a search box. Rows come from a local Countries.xml packet, which is read once per
 * instance into m_aCountries with titles localized to the manager language. When m_bRegistry is
 * set, they come instead from a GetCountries query sent through CManager on every rebuild. Each
 * change to the input restarts a 300 ms timer whose tick rebuilds the grid. Load fills the grid
 * behind a progress window, Shown hides it and focuses the input, and form keys drive navigation,
 * submit and cancel. Closing clears m_bRegistry, so a later showing falls back to the local list
 * unless it is set again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;

internal class CWndCountries : CWindow {

	/// <summary>
	/// One window per caller-chosen key, created lazily by get_Instance and kept in this dictionary
	/// for reuse.
	/// </summary>
	public static readonly Dictionary<object, CWndCountries> m_pInstances = new Dictionary<object, CWndCountries>();
	/// <summary>
	/// Lazily creates one shared window on first access and returns the same one afterwards; if
	/// creation throws, the failure is reported and whatever m_pInstance holds is returned, null on
	/// a first failure.
	/// </summary>
	public static CWndCountries Instance {
		get {
			try {
				if (m_pInstance == null) {
					m_pInstance = new CWndCountries();
				}
			} catch (Exception pException) {
				// This reporting block recurs in most members: the message and both stack traces
				// go through CDebug's debug, write, mail and show calls, and execution then
				// continues with the member's fallback result.
				string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <summary>
	/// The key must be usable as a Dictionary key, so not null. If construction throws, the key is
	/// never added and the lookup on the return line throws KeyNotFoundException to the caller.
	/// </summary>
	public static CWndCountries get_Instance(object pKey) {
		try {
			if (!m_pInstances.ContainsKey(pKey)) {
				m_pInstances[pKey] = new CWndCountries();
			}
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		return m_pInstances[pKey];
	}

	/// <summary>
	/// Ne pripisuj vrednosti lastnosti m_pInstance ker metoda Show in ne ShowDialog verjetno nista sinhronizirani.
	//  Spremenljivka je namenjena omejitvi instanciranja na eno samo.
	//  Obstojijo tudi spremenljivke m_pInstances ki omogočajo svojo instanco za izbrano okno ali pa null.
	/// </summary>
	public static CWndCountries m_pInstance;

	/// <summary>
	/// Selects the row source for InitializeDataGrid: true queries the server each time, false uses
	/// the cached local file. OnClosing resets it, so callers set it before each showing.
	/// </summary>
	public bool m_bRegistry = false;
	public ValueType m_sCountry = null;
	public CTextBox m_pInput;
	public CPanel m_pLayout;
	public CDataGridView m_pDataGrid;
	public Hashtable m_pStorages;
	public CTouchKeyboard m_pTouchKeyboard;
	public ArrayList m_aShortcuts;
	public ContextMenuStrip m_pMenu;

	public Image m_pOfficesStock;
	/// <summary>
	/// Debounce timer for the search box; OnValueChanged restarts it and OnTick stops it after one
	/// rebuild.
	/// </summary>
	public Timer m_pTimer;
	/// <summary>
	/// Cache of Hashtables with "sCountry" and "sTitle" keys, filled from the local file only while
	/// it is null. After the first load, a changed file or language option is not picked up by this
	/// instance.
	/// </summary>
	public ArrayList m_aCountries;

	public CWndCountries() {
		bool bInitializationSuccess = false;
		try {
			Size = new Size(780, 580);
			Text = CTranslator.Translate("WndCountries_502CE8BE", "Izberite državo");
			Load += OnLoad;
			Shown += OnShown;
			KeyDown += OnKeyDown;
			Closing += OnClosing;

			m_pLayout = new CPanel();
			// Cells are addressed later by their id through the panel indexer. The grid cell takes
			// the remaining height, the touch keyboard row starts hidden with display none, and
			// the grey status row hosts the shortcut buttons.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td id=\"pDataGrid\" width=\"*\"></td>" +
					"</tr>" +
					"<tr height=\"5px\"></tr>" +
					"<tr height=\"25px\">" +
						"<td id=\"pLabelInput\" width=\"120px\">" + CXml.Escape(CTranslator.Translate("WndCountries_4BD0CD42", "Iskalni niz")) + ":</td>" +
						"<td id=\"pInput\" width=\"120px\"></td>" +
					"</tr>" +
					"<tr height=\"40%\" id=\"pTouchKeyboardContainer\" style=\"display: none\">" +
						"<td width=\"*\" id=\"pTouchKeyboard\"></td>" +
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

			// The left cell flows left to right for the cancel shortcut; the 200px right cell
			// flows right to left, so the green submit button sits against the right edge.
			CPanel pShortcuts = new CPanel();
			pShortcuts.Initialize(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>"
			);
			m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

			FlowLayoutPanel pFlowLayoutPanel1 = new FlowLayoutPanel();
			pFlowLayoutPanel1.Dock = DockStyle.Fill;
			pShortcuts["pShortcutsLeft"].Controls.Add(pFlowLayoutPanel1);
			FlowLayoutPanel pFlowLayoutPanel2 = new FlowLayoutPanel();
			pFlowLayoutPanel2.Dock = DockStyle.Fill;
			pFlowLayoutPanel2.FlowDirection = FlowDirection.RightToLeft;
			pShortcuts["pShortcutsRight"].Controls.Add(pFlowLayoutPanel2);
			m_aShortcuts = new ArrayList();
			m_aShortcuts.Add(AddShortcutButton(pFlowLayoutPanel1, Keys.Escape, CTranslator.Translate("WndCountries_CANCELLOWER", "prekliči")));
			CButton pButton = AddShortcutButton(pFlowLayoutPanel2, Keys.Enter, CTranslator.Translate("WndCountries_SUBMITLOWER", "potrdi"));
			pButton.BackColor = ColorTranslator.FromHtml("#16D535");
			pButton.m_pBorderColor = ColorTranslator.FromHtml("#565656");
			m_aShortcuts.Add(pButton);

			m_pTimer = new Timer();
			// 300 ms is the pause after the last edit before the grid is refiltered.
			m_pTimer.Interval = 300;
			m_pTimer.Tick += OnTick;

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.Dock = DockStyle.Fill;
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			m_pDataGrid.DoubleClick += OnDoubleClick;
			m_pDataGrid.ContextMenuStrip = m_pMenu;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
			// The hidden sCountry column carries each row's code. InitializeDataGrid passes cell
			// values as {code, title}, so this column order must match that array.
			CDataGridViewTextBoxColumn pColumnIdCountry = new CDataGridViewTextBoxColumn("sCountry", "sCountry", typeof(string), null);
			pColumnIdCountry.Visible = false;
			m_pDataGrid.Columns.Add(pColumnIdCountry);
			CDataGridViewTextBoxColumn pColumn1 = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndCountries_502CEC23", "Država"), typeof(string), null);
			pColumn1.m_bFill = true;
			pColumn1.m_bSortable = true;
			m_pDataGrid.Columns.Add(pColumn1);

			// The input is typed as string; its m_pValue is the filter read by InitializeDataGrid.
			m_pInput = new CTextBox(typeof(string));
			m_pInput.ValueChanged += OnValueChanged;
			m_pLayout["pInput"].Controls.Add(m_pInput);

			// The keyboard is created only when the manager has touch keyboard configuration; its
			// layout row stays hidden as declared in the table.
			if (CManager.Instance.m_pTouchKeyboard != null) {
				m_pTouchKeyboard = new CTouchKeyboard(CManager.Instance.m_pTouchKeyboard["TouchKeyboard"]);
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
			bInitializationSuccess = true;
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
			bInitializationSuccess = true;
		} finally {
			if (!bInitializationSuccess) {
				base.Dispose(true);
			}
		}
	}

	private void gt() { // the virtual destructor
		try {
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Returns Abort without showing when the window is already visible, since Form.ShowDialog
	/// throws on a visible form and the shared instance can be requested more than once. Errors
	/// also yield Abort.
	/// </summary>
	public new DialogResult ShowDialog() {
		try {
			if (this.Visible) {
				return DialogResult.Abort;
			}
			return base.ShowDialog();
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		return DialogResult.Abort;
	}

	/// <summary>
	/// Fills the grid view items.
	/// </summary>
	public void InitializeDataGrid() {
		try {
			// The local file is parsed only in file mode and only while the cache is empty.
			if (!m_bRegistry) {
				if (m_aCountries == null) {
					m_aCountries = new ArrayList();
					// A missing file leaves an empty cache, so the grid stays empty and is never
					// retried for this instance.
					if (File.Exists(CManager.m_sAppFolder + "/packets/Countries.xml")) {
						// Parse errors are swallowed; countries added before the failure stay
						// cached, and because the list is now non-null the file is not read again.
						try {
							XmlDocument pDocument = new XmlDocument();
							pDocument.Load(CManager.m_sAppFolder + "/packets/Countries.xml");
							// Expects a Countries root with Country children carrying sAlpha2 and
							// sTitle, each optionally holding Language children with their own
							// sAlpha2 and sTitle.
							XmlElement pElement1 = pDocument["Countries"].FirstChild as XmlElement;
							while (pElement1 != null) { // Ni v načinu povezave.
								if (pElement1.Name == "Country") {
									XmlElement pCountry = pElement1;
									string sIdCountry = CXml.XmlToObj(typeof(string), pCountry.Attributes["sAlpha2"].Value) as string;
									string sTitle = CXml.XmlToObj(typeof(string), pCountry.Attributes["sTitle"].Value) as string;
									XmlElement pElement2 = pCountry.FirstChild as XmlElement;
									while (pElement2 != null) {
										if (pElement2.Name == "Language") {
											XmlElement pLanguage = pElement2;
											string sLanguage = CXml.XmlToObj(typeof(string), pLanguage.Attributes["sAlpha2"].Value) as string;
											// A Language whose sAlpha2 equals the manager's
											// sLanguage option replaces the default title; e.g.
											// with sLanguage "en" and a child sAlpha2="en"
											// sTitle="B", the row shows "B". If several match, the
											// last wins.
											if (sLanguage == CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as string) {
												sTitle = CXml.XmlToObj(typeof(string), pLanguage.Attributes["sTitle"].Value) as string;
											}
										}
										pElement2 = pElement2.NextSibling as XmlElement;
									}
									Hashtable pHashtable = new Hashtable();
									pHashtable["sCountry"] = sIdCountry;
									pHashtable["sTitle"] = sTitle;
									m_aCountries.Add(pHashtable);
								}
								pElement1 = pElement1.NextSibling as XmlElement;
							}
						} catch (Exception) {
						}
					}
				}
			}

			// Clearing first makes every call a full rebuild rather than an append, which is what
			// lets OnTick refilter.
			m_pDataGrid.Rows.Clear(); // Previous rows

			List<DataGridViewRow> aRows = new List<DataGridViewRow>();
			// OnLoad guarantees a non-null string before the first call. The match is a
			// case-insensitive substring test, so an empty filter keeps every country.
			string sFilter = m_pInput.m_pValue as string;

			// Registry mode has no cache: each rebuild, including every typing pause, sends a new
			// query and waits for the answer within the manager's timeouts.
			if (m_bRegistry) {
				CCommunicationDocument pQuery = new CCommunicationDocument();
				pQuery["Packet"].AppendChild(pQuery.CreateElement("GetCountries"));
				CCommunicationDocument pAnswer = CManager.Send(CManager.m_pSession, pQuery, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				XmlElement pElement = pAnswer["Packet"].FirstChild as XmlElement;
				while (pElement != null) {
					if (pElement.Name == "Country") {
						XmlElement pCountry = pElement;
						// The server answer names the code attribute sCountry, unlike the local
						// file's sAlpha2. Titles are shown as received, while local titles are
						// upper-cased below.
						string sIdCountry = CXml.XmlToObj(typeof(string), pCountry.Attributes["sCountry"].Value) as string;
						string sTitle = CXml.XmlToObj(typeof(string), pCountry.Attributes["sTitle"].Value) as string;

						bool bFound = false;
						if (sTitle.ToLower().Contains(sFilter.ToLower())) {
							bFound = true;
						}
						if (bFound) {
							DataGridViewRow pRow = new DataGridViewRow();
							pRow.CreateCells(m_pDataGrid, new object[] { sIdCountry, sTitle });
							aRows.Add(pRow);
						}
					}
					pElement = pElement.NextSibling as XmlElement;
				}
			} else {
				for (int iCountry = 0; iCountry < m_aCountries.Count; iCountry++) {
					Hashtable pHashtable = m_aCountries[iCountry] as Hashtable;
					string sIdCountry = pHashtable["sCountry"] as string;
					string sTitle = pHashtable["sTitle"] as string;
					bool bFound = false;
					if (sTitle.ToLower().Contains(sFilter.ToLower())) {
						bFound = true;
					}
					if (!bFound) {
						continue;
					}
					DataGridViewRow pRow = new DataGridViewRow();
					// Local titles are displayed upper-cased; the filter comparison above still
					// used the original casing through ToLower.
					pRow.CreateCells(m_pDataGrid, new object[] { sIdCountry, sTitle.ToUpper() });
					aRows.Add(pRow);
				}
			}
			m_pDataGrid.Rows.AddRange(aRows.ToArray()); // Creating the rows at once cause about 10 times faster initialization than alone.
			// Sorting by the visible title puts rows in alphabetical order regardless of source
			// order, so Home and End in OnKeyDown reach the alphabetically first and last rows.
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], ListSortDirection.Ascending);
			// Selecting the top row lets Enter submit the best match at once; an empty grid leaves
			// no current row, which Submit rejects.
			if (m_pDataGrid.Rows.Count > 0) {
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", 0];
			}
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Checks fields and stores them. Shut down the form and continue the program execution. 
	/// </summary>
	public void Submit() {
		try {
			// No current row means the filter matched nothing or the grid is empty; the user gets
			// an error and the dialog stays open.
			if (m_pDataGrid.CurrentRow == null) {
				CDebug.Show(CTranslator.Translate("WndCountries_502CE8F0", "Država ni izbrana."), CDebug.Error);
				return;
			}
			// Setting DialogResult on a modal form closes it; the chosen code remains in the
			// current row's hidden sCountry cell.
			DialogResult = DialogResult.OK;
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the list before the window shows (the progress window covers a slow registry), keeping
	/// the search text of the previous showing.
	/// </summary>
	public void OnLoad(Object pSnder, EventArgs pArguments) {
		try {
			// The progress window covers the grid fill, which may include a server round trip;
			// OnShown hides it.
			CWndProgress.Show(1000);
			// Stops a tick left pending from a previous showing so it cannot rebuild the grid
			// again right after load.
			m_pTimer.Enabled = false;
			// On first showing the input has no value, and InitializeDataGrid needs a string to
			// filter with; later showings keep the previous search text.
			if (m_pInput.m_pValue == null) {
				m_pInput.m_pValue = "";
			}
			InitializeDataGrid();
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnShown(Object pSnder, EventArgs pArguments) {
		try {
			CWndProgress.Hide(); // This form do initialization before showing, so we hide progress explicitly.
			// Focus stays in the input so typing filters immediately, while OnKeyDown forwards
			// navigation keys to the grid.
			m_pInput.Focus();
			m_pInput.SelectionStart = m_pInput.Text.Length; // Kursor na koncu. Sedaj se da takoj ko se odpre tipkati iskalni niz.
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnValueChanged(Object pSnder, EventArgs pArguments) {
		try {
			// Disabling then enabling restarts the countdown, so a burst of keystrokes produces
			// one rebuild 300 ms after the last; while hidden, nothing is scheduled.
			if (Visible) {
				m_pTimer.Enabled = false;
				m_pTimer.Enabled = true;
			}
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnKeyDown(Object pSnder, KeyEventArgs pArguments) {
		try {
			switch ((int)pArguments.KeyCode) {
				case (int)Keys.Escape: /// Cancel.
					// Abort closes the modal dialog; Submit's OK is the only accepting result.
					DialogResult = DialogResult.Abort;
					pArguments.Handled = true;
					break;
				case (int)Keys.Enter: /// Submit.
					// Pumps messages until a pending tick has rebuilt the grid, so Enter submits
					// from the list matching the text just typed rather than the stale one.
					while (m_pTimer.Enabled) {
						Application.DoEvents();
					}
					Submit();
					pArguments.Handled = true;
					break;
				case (int)Keys.Up:
				case (int)Keys.Down:
				case (int)Keys.PageUp:
				case (int)Keys.PageDown:
					// Lets the user move the selection with arrow and page keys while focus
					// remains in the search box.
					m_pDataGrid.ForceOnKeyDown(pArguments); // Transfers this event to data grid.
					pArguments.Handled = true;
					break;
				case (int)Keys.Home:
					if (m_pDataGrid.Rows.Count > 0) {
						m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", 0];
					}
					pArguments.Handled = true;
					break;
				case (int)Keys.End:
					if (m_pDataGrid.Rows.Count > 0) {
						m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", m_pDataGrid.Rows.Count - 1];
					}
					pArguments.Handled = true;
					break;
			}
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnDoubleClick(object pSnder, EventArgs pArguments) {
		try {
			// Only double-clicks raised by the grid itself submit the current row.
			if (pSnder == m_pDataGrid) { /// Uporabnik je uporabil dvojni klik na podatkovno mrežo.
				Submit(); /// Okno za shranjevanje bo zaprto ali pa bo na uporabniku.
			}
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public override void OnSubmit(Object pSnder, EventArgs pArguments) {
		try {
			// Adds only this class's error reporting around the base handling.
			base.OnSubmit(pSnder, pArguments);
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnTick(Object pSnder, EventArgs pArguments) {
		try {
			// One-shot: the grid is rebuilt once and the timer stopped until the next edit
			// restarts it.
			InitializeDataGrid();
			m_pTimer.Enabled = false;
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnClosing(Object pSnder, CancelEventArgs pArguments) {
		try {
			// Resetting here makes file mode the default for the next showing of a reused
			// instance.
			m_bRegistry = false;
		} catch (Exception pException) {
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	protected override void Dispose(bool bDispose) {
		if (bDispose) {
			/// Izvedba virtualnega destruktorja.
			try {
				// The finally ensures the base disposal runs even if gt throws.
				gt(); /// Virtual destructor implementation.
			} finally {
				base.Dispose(true);
			}
		} else {
			base.Dispose(false);
		}
	}
}
