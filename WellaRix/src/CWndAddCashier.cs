/*
 * Builds and runs a modal form that creates or edits one cash register: its company, office, type,
 * title, IDs, flags, storages, touch keyboard and supported modules. The constructor lays the form
 * out from table markup in a CPanel, drops each control into the cell with the matching id, and
 * the static Instance keeps one shared window. OnLoad asks the server through CManager.Send for
 * the companies and, for an edited register, the register itself, then fills the controls in a
 * fixed order: company, InitializeOffices, the register's storages, office, then storages list,
 * touch keyboards and modules. Later user choices run the same chain through OnValueChanged, and
 * the type choice shows one module group through InitializeScreen. Submit checks the fields,
 * checks the ID against the office's other registers, sends AddCashier or UpdateCashier and closes
 * with OK. Every handler catches its own exceptions and reports them through CDebug.
 */
#pragma warning disable 108
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

partial class CWndAddCashier : CWindow
{
	/// <summary>
	/// Builds every control once; m_iCashier is left null here, so the form opens as a new register
	/// unless the caller sets m_iCashier before the form loads.
	/// </summary>
	public CWndAddCashier()
	{
		try
		{
			// When a shared window already exists, this object gets no controls at all; Instance
			// is the path that reuses the existing window.
			if (m_pInstance != null)
				return;

			// The instance is registered before any control is built, so Instance hands out this
			// object even if a later step throws and is only reported by the catch below.
			m_pInstance = this;

			// Fixed outer size of the form in pixels; content taller than the form scrolls inside
			// the pMainOwner table.
			Size = new System.Drawing.Size(780, 580);

			Text = CTranslator.Translate("WndAddCashier_4BBF1DCA", "Urejanje podatkov o blagajni");

			// OnLoad reads m_iCashier, so the caller must set it before the form is shown; Shown
			// only moves focus, and KeyDown maps F12 and Escape.
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);

			m_iCashier = null;

			// ========================================================================

			m_pLayout = new CPanel();
			
			// Each cell that the code below fills carries an id, and every m_pLayout["id"] lookup
			// must match one of them exactly. Rows marked "display: none" start hidden: the
			// sequence error row and the three module groups are switched on later through
			// m_bVisible. The pModules[...] cells carry the module names of m_aModules, and the
			// last row holds the status bar with the shortcut buttons.
			m_pLayout.Initialize(
				"<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\">" +
							"<table id=\"pMainOwner\" style=\"overflow-y: auto;\">" +
								"<tr height=\"100px\" id=\"pMainContainer\">" +
									"<td width=\"*\">" +
										"<table id=\"pContainer\">" +
											"<tr height=\"22px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_COMPANY", "Podjetje")) + "</td>" +
												"<td width=\"250px\" id=\"iCompany\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_OFFICE", "Poslovalnica")) + "</td>" +
												"<td width=\"250px\" id=\"iOffice\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_541AC921", "Vrsta blagajne")) + "</td>" +
												"<td width=\"250px\" id=\"pType\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4BD0D136", "Naziv blagajne")) + "</td>" +
												"<td width=\"250px\" id=\"sTitle\"></td>" +
											"</tr>" +
											"<tr height=\"22px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4BD0D139", "ID")) + "</td>" +
												"<td width=\"80px\" id=\"sId\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pNavisionId\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_56A942A0", "ID za izvoz v Navision")) + "</td>" +
												"<td width=\"80px\" id=\"sNavisionId\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pDiscountsContainer\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4BD0D13B", "Omogoči popuste")) + "</td>" +
												"<td width=\"250px\" id=\"bDiscounts\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pInvoiceContainer\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4BD0D13E", "Blagajna za fakturiranje")) + "</td>" +
												"<td width=\"250px\" id=\"bInvoice\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" style=\"display: none\" id=\"pAllowSequenceError\">" +
												"<td width=\"350px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4E244CD3", "Omogoči izdajo dokumentov v nepravilnem vrstem redu")) + "</td>" +
												"<td width=\"160px\" id=\"bAllowSequenceError\"></td>" +
											"</tr>" +
											"<tr height=\"22px\" id=\"pTouchKeyboardContainer\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4BD0D141", "Touch tipkovnica")) + "</td>" +
												"<td width=\"250px\" id=\"pTouchKeyboard\"></td>" +
											"</tr>" +
											"<tr height=\"100px\">" +
												"<td width=\"150px\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_STORAGES", "Skladišča")) + "</td>" +
												"<td width=\"*\" id=\"pStorages\"></td>" +
												"<td width=\"300px\" valign=\"top\">" +
													"<table cellpadding=\"0\" cellspacing=\"2px\">" +
														"<tr height=\"22px\">" +
															"<td width=\"70px\" id=\"pStoragesAdd\"></td>" +
															"<td width=\"200px\" id=\"pStoragesList\"></td>" +
														"</tr>" +
														"<tr height=\"22px\">" +
															"<td width=\"70px\" id=\"pStoragesDelete\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"10px\">" +
												"<td></td>" +
											"</tr>" +
											"<tr height=\"20px\" id=\"pModulesTitleContainer\">" +
												"<td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndAddCashier_4F966D80", "Podpora funkcionalnosti na blagajni")) + "</td>" +
											"</tr>" +
											"<tr height=\"150px\" id=\"pNormalCashierModulesContainer\" style=\"display: none\">" +
												"<td width=\"240px\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_TouchMenu]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_CashBalance]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_BarcodeScanner]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_PackingList]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Proforma]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Prepayment]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Order]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
												"<td width=\"240px\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_ComissionPackingList]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Reverse]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_PayIn]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Redemption]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Eft]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_BalanceReadWeight]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Reception]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
												"<td width=\"240px\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_LotaltESystem]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_TringPartner]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_KsPrestige]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Tickets]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_Moneta]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_RelaxPrestige]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\" style=\"display: none\">" +
															"<td width=\"*\" id=\"pModules[TS_ExportCashiers_Quorion]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"210px\" id=\"pMobileCashierModulesContainer\" style=\"display: none\">" +
												"<td width=\"240px\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileCashBalance]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileTouchMenu]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileBarcodeScanner]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobilePackingList]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileOrder]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileGiveBack]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileTables]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileBalanceReadWeight]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileTransportPersons]\"></td>" +
														"</tr>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_MobileComissionPackingList]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
											"<tr height=\"30px\" id=\"pExternalCashierModulesContainer\" style=\"display: none\">" +
												"<td width=\"240px\">" +
													"<table>" +
														"<tr height=\"20px\">" +
															"<td width=\"*\" id=\"pModules[TS_GisPrestigeImportDocuments]\"></td>" +
														"</tr>" +
													"</table>" +
												"</td>" +
											"</tr>" +
										"</table>" +
									"</td>" +
								"</tr>" +
							"</table>" +
						"</td>" +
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

			// The panel must be on the form before its row heights are set from the measured
			// content below.
			Controls.Add(m_pLayout);

			// The inner table's total height becomes the height of the pMainContainer row, so the
			// pMainOwner table, marked overflow-y: auto, has content to scroll when it is taller
			// than the form; PositionPanel then lays the owner out again with that height.
			// OnTotalHeightChanged repeats these three steps whenever the inner panel reports a
			// new total height.
			int i = (m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

			m_pLayout["pMainContainer"].m_iHeight = i;

			(m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();

			(m_pLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged +=
				new EventHandler(OnTotalHeightChanged);

			// ========================================================================

			CPanel pStatus = new CPanel();

			// A second panel splits the status bar into a wide left cell for the cancel shortcut
			// and a 200px right cell for the submit shortcut.
			pStatus.Initialize(
				"<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
						"<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
					"</tr>" +
				"</table>");

			// The split panel sits inside the pShortcuts cell of the main layout's last row.
			m_pLayout["pShortcuts"].Controls.Add(pStatus);

			// The left flow keeps the default direction, so the cancel button sits at the left
			// edge.
			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pStatus["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			// RightToLeft makes the submit button keep to the right edge of the bar.
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pStatus["pShortcutsRight"].Controls.Add(pShortcutsRight);

			// ========================================================================

			AddShortcutButton(
				pShortcutsLeft,
				Keys.Escape,
				CTranslator.Translate("WndAddCashier_CANCELLOWER", "prekliči"));

			// The key given here is the one OnKeyDown handles: F12 runs Submit and Escape cancels
			// the form.
			AddShortcutButton(
				pShortcutsRight,
				Keys.F12,
				CTranslator.Translate("WndAddCashier_SUBMITLOWER", "potrdi"));

			// ========================================================================

			m_aModules = new ArrayList();
			// Each entry is {module name, label}. The name must match a pModules[name] cell in the
			// layout and is the sModule value written to and read from Module elements; the order
			// of this list is the order in which Submit writes Module elements, not the order on
			// screen. Labels may share a translation key, as the two weight-reading entries do.
			m_aModules.Add(new string[] { "TS_Eft", CTranslator.Translate("WndAddCashier_4F9678A8", "Povezava na bančni EFT terminal") });
			m_aModules.Add(new string[] { "TS_TouchMenu", CTranslator.Translate("WndAddCashier_4F9678AF", "Izbira izdelkov preko Touch tipkovnice") });
			m_aModules.Add(new string[] { "TS_MobileTouchMenu", CTranslator.Translate("WndAddCashier_54DCB513", "Izbira izdelkov preko Touch tipkovnice") });
			m_aModules.Add(new string[] { "TS_BalanceReadWeight", CTranslator.Translate("WndAddCashier_4F968548", "Branje teže iz tehtnice") });
			m_aModules.Add(new string[] { "TS_MobileBalanceReadWeight", CTranslator.Translate("WndAddCashier_4F968548", "Branje teže iz tehtnice") });
			m_aModules.Add(new string[] { "TS_Reception", CTranslator.Translate("WndAddCashier_4F980035", "Povezava na recepcijo") });
			m_aModules.Add(new string[] { "TS_LotaltESystem", CTranslator.Translate("WndAddCashier_4F980063", "Povezava na LoyaltESystem") });
			m_aModules.Add(new string[] { "TS_CashBalance", CTranslator.Translate("WndAddCashier_4F98008A", "Blagajniški dnevnik") });
			m_aModules.Add(new string[] { "TS_MobileCashBalance", CTranslator.Translate("WndAddCashier_54E3AEA9", "Blagajniški dnevnik (vnos iz ozadja)") });
			m_aModules.Add(new string[] { "TS_TringPartner", CTranslator.Translate("WndAddCashier_4F980396", "Povezava na fiskalni tiskalnik Tring Partner") });
			m_aModules.Add(new string[] { "TS_RelaxPrestige", CTranslator.Translate("WndAddCashier_4FCF1ADF", "Povezava na Relax Prestige") });
			m_aModules.Add(new string[] { "TS_ExportCashiers_Quorion", CTranslator.Translate("WndAddCashier_53067E5E", "Povezava na zunanjo blagajno Quorion") });
			m_aModules.Add(new string[] { "TS_KsPrestige", CTranslator.Translate("WndAddCashier_4FCF1AEC", "Povezava na KS Prestige") });
			m_aModules.Add(new string[] { "TS_Tickets", CTranslator.Translate("WndAddCashier_4FFD802C", "Tiskanje vstopnic") });
			m_aModules.Add(new string[] { "TS_Moneta", CTranslator.Translate("WndAddCashier_500D2EE7", "Povezava na Moneto") });
			m_aModules.Add(new string[] { "TS_Redemption", CTranslator.Translate("WndAddCashier_5005B34F", "Odkup blaga") });
			m_aModules.Add(new string[] { "TS_Reverse", CTranslator.Translate("WndAddCashier_540050E7", "Reverz") });
			m_aModules.Add(new string[] { "TS_PackingList", CTranslator.Translate("WndAddCashier_54008E33", "Dobavnica, faktura dobavnic") });
			m_aModules.Add(new string[] { "TS_Prepayment", CTranslator.Translate("WndAddCashier_54008F66", "Avansni račun") });
			m_aModules.Add(new string[] { "TS_Proforma", CTranslator.Translate("WndAddCashier_54009472", "Predračun") });
			m_aModules.Add(new string[] { "TS_Order", CTranslator.Translate("WndAddCashier_54009106", "Naročilo") });
			m_aModules.Add(new string[] { "TS_PayIn", CTranslator.Translate("WndAddCashier_54196CAC", "Potrdilo o vplačilu") });
			m_aModules.Add(new string[] { "TS_ComissionPackingList", CTranslator.Translate("WndAddCashier_540090AC", "Komisijska dobavnica") });
			m_aModules.Add(new string[] { "TS_MobileOrder", CTranslator.Translate("WndAddCashier_4F980305", "Naročilo") });
			m_aModules.Add(new string[] { "TS_MobileGiveBack", CTranslator.Translate("WndAddCashier_53BCFF2C", "Vračilo") });
			m_aModules.Add(new string[] { "TS_MobileTables", CTranslator.Translate("WndAddCashier_54F5E57F", "Odprte mize") });
			m_aModules.Add(new string[] { "TS_MobileComissionPackingList", CTranslator.Translate("WndAddCashier_56C18E44", "Komisijska dobavnica") });
			m_aModules.Add(new string[] { "TS_MobilePackingList", CTranslator.Translate("WndAddCashier_53713819", "Dobavnica") });
			m_aModules.Add(new string[] { "TS_MobileTransportPersons", CTranslator.Translate("WndAddCashier_55C995ED", "Prevoz oseb") });
			m_aModules.Add(new string[] { "TS_BarcodeScanner", CTranslator.Translate("WndAddCashier_4F9678AB", "Povezava na čitalec barkod") });
			m_aModules.Add(new string[] { "TS_MobileBarcodeScanner", CTranslator.Translate("WndAddCashier_54DCB1A3", "Povezava na čitalec barkod") });
			m_aModules.Add(new string[] { "TS_GisPrestigeImportDocuments", CTranslator.Translate("WndAddCashier_541BF93E", "Uvoz dobavnic in računov iz Gis Prestige") });

			// Maps each module name to its checkbox; InitializeModules walks this table, while
			// Submit looks names up in it as it walks m_aModules.
			m_pModules = new Hashtable();

			for (int a = 0;
				a < m_aModules.Count;
				a++)
			{
				string[] aArray = m_aModules[a] as string[];

				string sName = aArray[0];

				string sValue = aArray[1];

				CCheckBox pCheckBox = new CCheckBox();

				pCheckBox.Text = sValue;

				// The cell id is built from the name, e.g. "TS_Eft" goes into cell
				// "pModules[TS_Eft]", the fifth row of the classic group's second column.
				m_pLayout["pModules[" + sName + "]"].Controls.Add(pCheckBox);

				// Keyed by the plain name, so a name listed twice in m_aModules would leave only
				// its last checkbox here.
				m_pModules[sName] = pCheckBox;
			}

			// ========================================================================

			m_pCompany = new CComboBox();
			m_pLayout["iCompany"].Controls.Add(m_pCompany);
			// A user change of company runs InitializeOffices through OnValueChanged, which clears
			// the office and everything that depends on it.
			m_pCompany.ValueChanged += new EventHandler(OnValueChanged);

			// ========================================================================

			m_pOffice = new CComboBox();
			m_pLayout["iOffice"].Controls.Add(m_pOffice);
			// A user change of office reloads the storages list, the touch keyboards and the
			// module ticks.
			m_pOffice.ValueChanged += new EventHandler(OnValueChanged);

			// ========================================================================

			m_pTitle = new CTextBox(typeof(string));
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			// ========================================================================

			m_pId = new CTextBox(typeof(string));
			m_pLayout["sId"].Controls.Add(m_pId);

			// ========================================================================

			m_pNavisionId = new CTextBox(typeof(string));
			// Unlike the title and ID boxes, this one sets m_bCapsLock to false.
			m_pNavisionId.m_bCapsLock = false;
			m_pLayout["sNavisionId"].Controls.Add(m_pNavisionId);

			// ========================================================================

			m_pInvoice = new CCheckBox();
			m_pLayout["bInvoice"].Controls.Add(m_pInvoice);
			// Ticking invoicing shows the sequence error row, and unticking hides it again.
			m_pInvoice.ValueChanged += new EventHandler(OnValueChanged);

			// ========================================================================

			m_pAllowSequenceError = new CCheckBox();
			m_pLayout["bAllowSequenceError"].Controls.Add(m_pAllowSequenceError);

			// ========================================================================

			m_pDiscounts = new CCheckBox();
			m_pLayout["bDiscounts"].Controls.Add(m_pDiscounts);

			// ========================================================================

			m_pStorages = new CDataGridView();
			m_pStorages.Dock = DockStyle.Fill;
			// The grid is read-only and takes no user rows: rows come only from OnLoad and the two
			// storage buttons, and InitializeStoragesList removes those that the chosen office
			// lacks.
			m_pStorages.AllowUserToAddRows = false;
			m_pStorages.AllowUserToDeleteRows = false;
			m_pStorages.AllowUserToResizeRows = false;
			m_pStorages.ReadOnly = true;
			m_pLayout["pStorages"].Controls.Add(m_pStorages);

			// The single column is named iStorage and typed int; every row lookup in this class
			// goes through that name.
			CDataGridViewTextBoxColumn pStorage = new CDataGridViewTextBoxColumn(
				"iStorage",
				CTranslator.Translate("WndAddCashier_STORAGE", "Skladišče"),
				typeof(int),
				null);
			pStorage.m_bFill = true;
			m_pStorages.Columns.Add(pStorage);

			m_pStoragesList = new CComboBox();
			m_pLayout["pStoragesList"].Controls.Add(m_pStoragesList);

			m_pStoragesAdd = new CButton();
			m_pStoragesAdd.Text = CTranslator.Translate("WndAddCashier_ADD", "Dodaj");
			m_pStoragesAdd.Submit += new EventHandler(OnSubmit);
			m_pLayout["pStoragesAdd"].Controls.Add(m_pStoragesAdd);

			m_pStoragesDelete = new CButton();
			m_pStoragesDelete.Text = CTranslator.Translate("WndAddCashier_4BBF1DCF", "Izbriši");
			m_pStoragesDelete.Submit += new EventHandler(OnSubmit);
			m_pLayout["pStoragesDelete"].Controls.Add(m_pStoragesDelete);

			// ========================================================================

			m_pTouchKeyboard = new CComboBox();
			m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);

			m_pType = new CComboBox();
			// The null item is the prompt that Submit refuses and for which InitializeScreen hides
			// every module group; the values 1 to 3 are what iType stores and what
			// InitializeScreen compares against.
			m_pType.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCashier_541ACB2F", "Izberite vrsto blagajne")));
			m_pType.Items.Add(new CComboBoxItem(1, CTranslator.Translate("WndAddCashier_541ACAF3", "Klasična blagajna")));
			m_pType.Items.Add(new CComboBoxItem(2, CTranslator.Translate("WndAddCashier_541ACAF5", "Mobilna blagajna")));
			m_pType.Items.Add(new CComboBoxItem(3, CTranslator.Translate("WndAddCashier_541BF862", "Druga zunanja blagajna")));
			m_pType.ValueChanged += new EventHandler(OnValueChanged);
			m_pLayout["pType"].Controls.Add(m_pType);

			// Starts on the prompt item; OnLoad later sets the stored type.
			m_pType.m_pValue = null;
		}
		catch(Exception x)
		{
			// The report joins the exception message, its own stack trace in parentheses and the
			// current call stack, then hands the same text to CDebug's debug output, writer, mail
			// and message box; the constructor then ends with whatever controls were built before
			// the failure. The same report closes every method of this class.
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// With bDisposing true, Cleanup runs first and base.Dispose(true) follows in the finally, so
	/// the base class is disposed even when Cleanup throws; from a finalizer only
	/// base.Dispose(false) runs.
	/// </summary>
	protected override void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			try
			{
				Cleanup();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
			base.Dispose(false);
	}
	/// <summary>
	/// Returns the one shared window, built on first use; the constructor itself already stores the
	/// new object in m_pInstance, so the assignment here stores the same object again.
	/// </summary>
	public static CWndAddCashier Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
					m_pInstance = new CWndAddCashier();
			}
			catch(Exception x)
			{
				string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

			return m_pInstance;
		}
	}
	/// <summary>
	/// Routes a value change by its sender: type, invoice, company and office each start their own
	/// refresh, and no other control is wired to this handler.
	/// </summary>
	public void OnValueChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pType)
				InitializeScreen();

			if (pSender == m_pInvoice)
			{
				// The sequence error option only matters for an invoicing register; Submit also
				// sends it as false whenever invoicing is off.
				if (m_pInvoice.Checked)
					m_pLayout["pAllowSequenceError"].m_bVisible = true;
				else
					m_pLayout["pAllowSequenceError"].m_bVisible = false;
			}

			// New company, new office list; InitializeOffices then clears the office and reloads
			// everything that depends on it.
			if (pSender == m_pCompany)
				InitializeOffices();

			// Office change: the storages list drops grid rows the new office lacks, the keyboard
			// list is filtered for the new office, and InitializeModules resets the ticks to the
			// stored modules, so ticks changed by hand before the office change are replaced.
			if (pSender == m_pOffice)
			{
				InitializeStoragesList();
				InitializeTouchKeyboards();
				InitializeModules();
			}
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Fills the window for m_iCashier (null: a new register). The register is read into
	/// m_pXmlCashier first, because the loaders below take its storages, touch keyboard and modules
	/// from it. Its children are Storage{iStorage} (the storages it sells from) and
	/// Module{sModule} (the functions it supports).
	/// </summary>
	public void OnLoad(object pSender, EventArgs pArgs)
	{
		try
		{
			// Cleared first so the loaders below never read a register from an earlier load of
			// this window.
			m_pXmlCashier = null;

			// One request carries GetCompanies and, for an edited register, GetCashiers filtered
			// by its iCashier; the reply mixes Company and Cashier elements under Packet.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCompanies"));
			if (m_iCashier != null)
			{
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetCashiers"));
				pRequest["Packet"]["GetCashiers"].SetAttribute("iCashier", CXml.ObjToXml(m_iCashier));
			}
			// A null reply leaves only the company prompt and, for an edited register, counts as
			// no register found below.
			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

			// ========================================================================

			m_pCompanies = new Hashtable();

			// Events stay off while the list is rebuilt and the stored company is set, so the
			// office chain runs once, through the explicit InitializeOffices call below.
			m_pCompany.m_bEventsDisabled = true;
			m_pCompany.Items.Clear();
			m_pCompany.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCashier_SELECTCOMPANY", "Izberite podjetje")));

			if (pReply != null)
			{
				for (XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
				{
					if (pElement.Name == "Company")
					{
						object pCompany = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iCompany"));
						// m_pCompanies keeps each Company element under its boxed int id.
						m_pCompanies[pCompany] = pElement;
						m_pCompany.Items.Add(new CComboBoxItem(pCompany, CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
					}

					// Only the first Cashier element is taken; any later ones are ignored.
					if (pElement.Name == "Cashier" && m_pXmlCashier == null)
						m_pXmlCashier = pElement;
				}
			}

			// The requested register is missing. The message appears only when a reply arrived at
			// all; in both cases m_iCashier is dropped and the window carries on as for a new
			// register.
			if (m_iCashier != null && m_pXmlCashier == null)
			{
				if (pReply != null)
					CDebug.Show(CTranslator.Translate("WndAddCashier_NOTFOUND", "Blagajna ne obstaja več."), CDebug.Error);

				m_iCashier = null;
			}

			// ========================================================================

			XmlElement pCashier = m_pXmlCashier;

			// A new register keeps the company prompt; an edited one gets its iCompany, e.g. 4,
			// before InitializeOffices asks for the offices of company 4.
			m_pCompany.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCompany"));
			m_pCompany.m_bEventsDisabled = false;

			// Cleared before the offices load; InitializeOffices leaves no office chosen, so its
			// storages pass would remove every row anyway.
			m_pStorages.Rows.Clear();

			InitializeOffices();

			if (pCashier != null)
			{
				// The register's storages go in before its office is chosen, so the storages list
				// of that office keeps the ones the office has.
				for (XmlElement pChild = pCashier.FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement)
				{
					if (pChild.Name == "Storage")
						m_pStorages.Rows.Add(CXml.XmlToObj(typeof(int), pChild.GetAttribute("iStorage")));
				}

				// The office is set with events off so that the three loaders below run once each,
				// called explicitly.
				m_pOffice.m_bEventsDisabled = true;
				m_pOffice.m_pValue = CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iOffice"));
				m_pOffice.m_bEventsDisabled = false;

				// Worked example: stored storages 2 and 5 are in the grid and office 9 has
				// storages 2 and 3; after this call the list offers 2 and 3 and the grid keeps
				// only 2.
				InitializeStoragesList();
				InitializeTouchKeyboards();
				InitializeModules();
			}

			// ========================================================================

			m_pType.m_bEventsDisabled = true;
			// The type is set quietly, and InitializeScreen then shows the matching module group
			// directly.
			m_pType.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iType"));
			m_pType.m_bEventsDisabled = false;
			InitializeScreen();

			// Each field takes its stored attribute; for a new register every field is cleared to
			// null.
			m_pTitle.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sTitle")) as string;
			m_pId.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sId")) as string;
			m_pNavisionId.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sNavisionId")) as string;
			m_pDiscounts.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(bool), pCashier.GetAttribute("bDiscounts"));
			m_pAllowSequenceError.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(bool), pCashier.GetAttribute("bAllowSequenceError"));

			// Invoicing is set quietly, so the sequence row's visibility is set by hand on the
			// next lines from the new tick.
			m_pInvoice.m_bEventsDisabled = true;
			m_pInvoice.m_pValue = pCashier == null ? null : CXml.XmlToObj(typeof(bool), pCashier.GetAttribute("bInvoice"));
			m_pInvoice.m_bEventsDisabled = false;
			m_pLayout["pAllowSequenceError"].m_bVisible = m_pInvoice.Checked;
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	public void OnShown(object pSender, EventArgs pArgs)
	{
		try
		{
			// A new register starts at the company, an edited one at its title.
			if (m_iCashier == null)
				m_pCompany.Focus();
			else
				m_pTitle.Focus();
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// F12 ("potrdi") saves; Escape ("prekliči") closes without saving.
	/// </summary>
	public void OnKeyDown(object pSender, KeyEventArgs pArgs)
	{
		try
		{
			switch (pArgs.KeyCode)
			{
				// Submit closes the form only when it succeeds; after a failed check the form
				// stays open with the values as entered.
				case Keys.F12: Submit(); pArgs.Handled = true; break;
				// Setting DialogResult on a modal form closes it with Cancel; nothing is sent to
				// the server.
				case Keys.Escape: DialogResult = DialogResult.Cancel; pArgs.Handled = true; break;
			}
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// The storages buttons: "Dodaj" adds the storage chosen in the list (once), "Izbriši" removes
	/// the current storage row. The shortcut buttons go on to CWindow.OnSubmit, which turns them
	/// into their keys.
	/// </summary>
	public override void OnSubmit(object pSender, EventArgs pArgs)
	{
		try
		{
			if (pSender == m_pStoragesAdd)
			{
				// The storage chosen in the list; the prompt item has the value null.
				object pStorage = m_pStoragesList.m_pValue;
				if (pStorage == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashier_STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
					m_pStoragesList.Focus();
					return;
				}

				// Storage ids are boxed ints, so Equals compares values: adding 2 when a row with
				// 2 exists only moves the current cell to that row.
				for (int i = 0; i < m_pStorages.Rows.Count; i++)
				{
					if (pStorage.Equals(m_pStorages.Rows[i].Cells["iStorage"].Value))
					{
						m_pStorages.CurrentCell = m_pStorages["iStorage", i];
						return;
					}
				}

				m_pStorages.Rows.Add(pStorage);
				// The new row is the last one and becomes current, so "Izbriši" would remove it at
				// once.
				m_pStorages.CurrentCell = m_pStorages["iStorage", m_pStorages.Rows.Count - 1];
				return;
			}

			if (pSender == m_pStoragesDelete)
			{
				if (m_pStorages.CurrentRow == null)
				{
					CDebug.Show(CTranslator.Translate("WndAddCashier_STORAGENOTSELECTED", "Skladišče ni izbrano."), CDebug.Error);
					return;
				}

				// Removes whichever row is current, whether or not its storage is still offered by
				// the office.
				m_pStorages.Rows.Remove(m_pStorages.CurrentRow);
				return;
			}

			// Anything else, that is, the shortcut buttons, goes on to the base class.
			base.OnSubmit(pSender, pArgs);
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Shows the module container of the chosen register type (1 classic, 2 mobile, 3 external);
	/// with no type chosen no modules are shown.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			object pType = m_pType.m_pValue;

			// Worked example: type 2 shows the title row and the mobile group and hides the
			// classic and external groups. Hiding a group does not untick its boxes, and Submit
			// sends every ticked box in m_aModules, whatever group it belongs to.
			m_pLayout["pModulesTitleContainer"].m_bVisible = pType != null;
			m_pLayout["pNormalCashierModulesContainer"].m_bVisible = pType != null && pType.Equals(1);
			m_pLayout["pMobileCashierModulesContainer"].m_bVisible = pType != null && pType.Equals(2);
			m_pLayout["pExternalCashierModulesContainer"].m_bVisible = pType != null && pType.Equals(3);
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Lists the offices of the chosen company (GetOffices{iCompany}) into m_pOffice and
	/// m_pOffices. No office is chosen afterwards, so the lists that depend on the office are
	/// reloaded for "none".
	/// </summary>
	public void InitializeOffices()
	{
		try
		{
			// Rebuilt on every call, also when no company is chosen, so it never keeps the offices
			// of a previous company.
			m_pOffices = new Hashtable();

			// The office list is rebuilt with events off and its value reset to the prompt at the
			// end, which is why the dependent loaders are called by hand below.
			m_pOffice.m_bEventsDisabled = true;
			m_pOffice.Items.Clear();
			m_pOffice.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCashier_SELECTOFFICE", "Izberite poslovalnico")));

			object pCompany = m_pCompany.m_pValue;
			// With no company chosen no request is sent and only the prompt is listed.
			if (pCompany != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetOffices"));
				pRequest["Packet"]["GetOffices"].SetAttribute("iCompany", CXml.ObjToXml(pCompany));
				CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				if (pReply != null)
				{
					for (XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
					{
						// Other elements in the reply are skipped; only Office elements become
						// items.
						if (pElement.Name != "Office")
							continue;

						object pOffice = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice"));
						m_pOffices[pOffice] = pElement;
						m_pOffice.Items.Add(new CComboBoxItem(pOffice, CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
					}
				}
			}

			m_pOffice.m_pValue = null;
			m_pOffice.m_bEventsDisabled = false;

			// All three run with no office chosen: the storages list holds only its prompt and the
			// grid loses every row, only the no-keyboard item is listed, and the module ticks go
			// back to the stored ones.
			InitializeStoragesList();
			InitializeTouchKeyboards();
			InitializeModules();
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Lists the storages of the chosen office (GetStorages{iOffice}) for the "Dodaj" button and
	/// drops the storage rows that the office does not have.
	/// </summary>
	public void InitializeStoragesList()
	{
		try
		{
			// A local table of the office's storages by id, used only by the pruning loop at the
			// end.
			Hashtable pStorages = new Hashtable();

			m_pStoragesList.m_bEventsDisabled = true;
			m_pStoragesList.Items.Clear();
			m_pStoragesList.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCashier_SELECTSTORAGE", "Izberite skladišče")));

			object pOffice = m_pOffice.m_pValue;
			// With no office chosen only the prompt is listed, and the pruning loop then removes
			// every grid row.
			if (pOffice != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
				pRequest["Packet"]["GetStorages"].SetAttribute("iOffice", CXml.ObjToXml(pOffice));
				CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				if (pReply != null)
				{
					for (XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
					{
						if (pElement.Name != "Storage")
							continue;

						object pStorage = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStorage"));
						pStorages[pStorage] = pElement;
						m_pStoragesList.Items.Add(new CComboBoxItem(pStorage, CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
					}
				}
			}

			// The list always ends on its prompt, so after each reload "Dodaj" needs a fresh
			// choice.
			m_pStoragesList.m_pValue = null;
			m_pStoragesList.m_bEventsDisabled = false;

			// Walks backwards so that RemoveAt(i) does not shift rows that are still to be
			// checked.
			for (int i = m_pStorages.Rows.Count - 1; i >= 0; i--)
			{
				object pStorage = m_pStorages.Rows[i].Cells["iStorage"].Value;
				// The Hashtable lookup uses the boxed int's Equals and hash code, so a row holding
				// 5 matches a Storage element with iStorage 5; rows with no value are removed as
				// well.
				if (pStorage == null || pStorages[pStorage] == null)
					m_pStorages.Rows.RemoveAt(i);
			}
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Lists the touch keyboards (GetTouchKeyboards) that the chosen office may use: those of no
	/// particular office and those of this office. The register's own keyboard stays chosen when
	/// it is listed.
	/// </summary>
	public void InitializeTouchKeyboards()
	{
		try
		{
			// The current choice wins over the stored one; the stored iTouchKeyboard is used only
			// when nothing is chosen, e.g. on the first load of an edited register.
			object pCurrent = m_pTouchKeyboard.m_pValue;
			if (pCurrent == null && m_pXmlCashier != null)
				pCurrent = CXml.XmlToObj(typeof(int), m_pXmlCashier.GetAttribute("iTouchKeyboard"));

			m_pTouchKeyboard.m_bEventsDisabled = true;
			m_pTouchKeyboard.Items.Clear();
			m_pTouchKeyboard.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddCashier_NOTOUCHKEYBOARD", "Brez touch tipkovnice")));

			object pOffice = m_pOffice.m_pValue;
			if (pOffice != null)
			{
				CCommunicationDocument pRequest = new CCommunicationDocument();
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetTouchKeyboards"));
				// The request carries no filter; the office filter is applied to the reply below.
				CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

				if (pReply != null)
				{
					for (XmlElement pElement = pReply["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
					{
						if (pElement.Name != "TouchKeyboard")
							continue;

						// Example for office 9: keyboards whose iOffice converts to null and
						// keyboards of office 9 are listed, while one of office 7 is skipped.
						object pKeyboardOffice = CXml.XmlToObj(typeof(int), pElement.GetAttribute("iOffice"));
						if (pKeyboardOffice != null && !pKeyboardOffice.Equals(pOffice))
							continue;

						m_pTouchKeyboard.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pElement.GetAttribute("iTouchKeyboard")), CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string));
					}
				}
			}

			// The earlier choice is put back after the list is rebuilt, while events are still
			// off.
			m_pTouchKeyboard.m_pValue = pCurrent;
			m_pTouchKeyboard.m_bEventsDisabled = false;
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Sets the module checkboxes: checked are the modules the edited register has stored, and, as
	/// on the company window (CWndAddCompany.InitializeModules), only a service user may change them.
	/// </summary>
	public void InitializeModules()
	{
		try
		{
			// Only a session flagged m_bServiceUser enables the boxes; with no session every box
			// is disabled.
			bool bServiceUser = CManager.m_pSession != null && CManager.m_pSession.m_bServiceUser == true;

			// Names of the modules stored with the register, read from its Module children; for a
			// new register the table stays empty and every box ends up unticked.
			Hashtable pStored = new Hashtable();
			if (m_pXmlCashier != null)
			{
				for (XmlElement pChild = m_pXmlCashier.FirstChild as XmlElement; pChild != null; pChild = pChild.NextSibling as XmlElement)
				{
					if (pChild.Name == "Module")
						pStored[pChild.GetAttribute("sModule")] = true;
				}
			}

			// Every checkbox of every group is set, visible or not. Example: a stored Module with
			// sModule "TS_Eft" ticks the TS_Eft box, and a stored name that has no checkbox is
			// ignored. Disabled boxes keep these stored ticks, so a user who is not a service user
			// saves the modules unchanged.
			foreach (DictionaryEntry pEntry in m_pModules)
			{
				CCheckBox pCheckBox = pEntry.Value as CCheckBox;
				pCheckBox.Checked = pStored[pEntry.Key] != null;
				pCheckBox.Enabled = bServiceUser;
			}
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	/// <summary>
	/// Checks the fields and saves the register: AddCashier for a new one, UpdateCashier (with
	/// iCashier and everything else the stored one carried) for an edited one. Company, office, type
	/// and title are required; an ID must not repeat within the office. On success m_iCashier holds the saved register and the window closes
	/// with OK; otherwise it stays open.
	/// </summary>
	public void Submit()
	{
		try
		{
			object pCompany = m_pCompany.m_pValue;
			object pOffice = m_pOffice.m_pValue;
			object pType = m_pType.m_pValue;
			string sTitle = m_pTitle.m_pValue as string;
			string sId = m_pId.m_pValue as string;
			string sNavisionId = m_pNavisionId.m_pValue as string;
			// The trimmed values are used for the checks and also sent, so "  K1 " is stored as
			// "K1".
			if (sTitle != null) sTitle = sTitle.Trim();
			if (sId != null) sId = sId.Trim();
			if (sNavisionId != null) sNavisionId = sNavisionId.Trim();

			// The checks run in this order and stop at the first failure, which is shown and
			// focused; nothing is sent until all of them pass.
			if (pCompany == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddCashier_COMPANYEMPTY", "Podjetje ni izbrano."), CDebug.Error);
				m_pCompany.Focus();
				return;
			}
			if (pOffice == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddCashier_OFFICEEMPTY", "Poslovalnica ni izbrana."), CDebug.Error);
				m_pOffice.Focus();
				return;
			}
			if (pType == null)
			{
				CDebug.Show(CTranslator.Translate("WndAddCashier_TYPEEMPTY", "Vrsta blagajne ni izbrana."), CDebug.Error);
				m_pType.Focus();
				return;
			}
			// A title made only of spaces is empty after trimming and refused here.
			if (sTitle == null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddCashier_TITLEEMPTY", "Naziv blagajne ni vnešen."), CDebug.Error);
				m_pTitle.Focus();
				return;
			}

			// An empty ID skips the duplicate check, so any number of registers may have no ID.
			if (sId != null && !sId.Equals(""))
			{
				CCommunicationDocument pCheck = new CCommunicationDocument();
				pCheck["Packet"].AppendChild(pCheck.CreateElement("GetCashiers"));
				// Asks for all registers of the chosen office, which for an edited register may
				// differ from its stored office.
				pCheck["Packet"]["GetCashiers"].SetAttribute("iOffice", CXml.ObjToXml(pOffice));
				CCommunicationDocument pCashiers = CManager.Send(CManager.m_pSession, pCheck, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// Without a reply the save is abandoned and the form stays open.
				if (pCashiers == null)
					return;

				for (XmlElement pElement = pCashiers["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement)
				{
					if (pElement.Name != "Cashier")
						continue;
					// The edited register itself is skipped by comparing the raw iCashier
					// attribute strings.
					if (m_pXmlCashier != null && pElement.GetAttribute("iCashier") == m_pXmlCashier.GetAttribute("iCashier"))
						continue;

					string sOtherId = CXml.XmlToObj(typeof(string), pElement.GetAttribute("sId")) as string;
					// Example: an existing " k1" trims to "k1" and matches an entered "K1" under
					// the ordinal case-insensitive comparison, so the save is refused.
					if (sOtherId != null && sOtherId.Trim().Equals(sId, StringComparison.OrdinalIgnoreCase))
					{
						CDebug.Show(CTranslator.Translate("WndAddCashier_IDEXISTS", "Blagajna s tem ID-jem v poslovalnici že obstaja."), CDebug.Error);
						m_pId.Focus();
						return;
					}
				}
			}

			// The stored register element decides the command: when it is present, the register is
			// updated.
			string sCommand = (m_pXmlCashier == null) ? "AddCashier" : "UpdateCashier";
			CCommunicationDocument pRequest = new CCommunicationDocument();
			XmlElement pCommand = pRequest.CreateElement(sCommand);
			pRequest["Packet"].AppendChild(pCommand);
			if (m_pXmlCashier != null)
			{
				// All stored attributes, iCashier among them, are copied first and then
				// overwritten by the form fields below, so attributes this form does not edit keep
				// their stored values.
				foreach (XmlAttribute pAttribute in m_pXmlCashier.Attributes)
					pCommand.SetAttribute(pAttribute.Name, pAttribute.Value);
				// Other child elements go along unchanged, while Storage and Module children are
				// dropped because the grid and the checkboxes supply fresh ones. ImportNode is
				// needed because these children belong to the reply document, and an XmlDocument
				// refuses nodes that belong to another document.
				foreach (XmlNode pChild in m_pXmlCashier.ChildNodes)
				{
					if (pChild.Name != "Storage" && pChild.Name != "Module")
						pCommand.AppendChild(pRequest.ImportNode(pChild, true));
				}
			}

			pCommand.SetAttribute("iCompany", CXml.ObjToXml(pCompany));
			pCommand.SetAttribute("iOffice", CXml.ObjToXml(pOffice));
			pCommand.SetAttribute("iType", CXml.ObjToXml(pType));
			pCommand.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
			pCommand.SetAttribute("sId", CXml.ObjToXml(sId));
			pCommand.SetAttribute("sNavisionId", CXml.ObjToXml(sNavisionId));
			pCommand.SetAttribute("bDiscounts", CXml.ObjToXml(m_pDiscounts.Checked));
			pCommand.SetAttribute("bInvoice", CXml.ObjToXml(m_pInvoice.Checked));
			// Documents out of sequence are a choice of invoicing registers only.
			pCommand.SetAttribute("bAllowSequenceError", CXml.ObjToXml(m_pInvoice.Checked && m_pAllowSequenceError.Checked));
			// Null when the no-keyboard item is chosen.
			pCommand.SetAttribute("iTouchKeyboard", CXml.ObjToXml(m_pTouchKeyboard.m_pValue));

			// Storage elements follow the order of the grid rows.
			for (int i = 0; i < m_pStorages.Rows.Count; i++)
			{
				XmlElement pStorage = pRequest.CreateElement("Storage");
				pStorage.SetAttribute("iStorage", CXml.ObjToXml(m_pStorages.Rows[i].Cells["iStorage"].Value));
				pCommand.AppendChild(pStorage);
			}

			// Module elements follow the order of m_aModules, and every ticked box counts,
			// including those in hidden groups and disabled boxes.
			for (int i = 0; i < m_aModules.Count; i++)
			{
				string sModule = (m_aModules[i] as string[])[0];
				if (!(m_pModules[sModule] as CCheckBox).Checked)
					continue;

				XmlElement pModule = pRequest.CreateElement("Module");
				pModule.SetAttribute("sModule", CXml.ObjToXml(sModule));
				pCommand.AppendChild(pModule);
			}

			CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// Send has already reported the failure; the entered values stay for another try.
			if (pReply == null)
				return;

			// The first Cashier element of the reply gives the saved id; when it is missing or its
			// iCashier is empty, m_iCashier keeps its value, which is null for a new register.
			XmlElement pSaved = pReply["Packet"]["Cashier"];
			if (pSaved != null && pSaved.GetAttribute("iCashier") != "")
				m_iCashier = (ValueType)CXml.XmlToObj(typeof(int), pSaved.GetAttribute("iCashier"));

			// On a modal form this closes it with OK.
			DialogResult = DialogResult.OK;
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
	public void OnTotalHeightChanged(object pSender, EventArgs pArgs)
	{
		try
		{
			// Only the inner content panel's event changes the row height; events from any other
			// sender are ignored.
			if (pSender == m_pLayout["pContainer"].m_pPanel as CPanel)
			{
				int i = (m_pLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

				m_pLayout["pMainContainer"].m_iHeight = i;

				(m_pLayout["pMainOwner"].m_pOwner as CPanel).PositionPanel();
			}
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	// ============================================================================

	public static CWndAddCashier m_pInstance;

	// ============================================================================

	public ValueType m_iCashier;
	/// <summary>
	/// The layout panel; every cell in this class is looked up by its id through this indexer.
	/// </summary>
	public CPanel m_pLayout;
	/// <summary>
	/// Holds boxed int company ids; the prompt item has the value null.
	/// </summary>
	public CComboBox m_pCompany;
	/// <summary>
	/// Holds boxed int office ids of the chosen company; the prompt item has the value null.
	/// </summary>
	public CComboBox m_pOffice;
	public CTextBox m_pTitle;
	public CTextBox m_pId;
	public CCheckBox m_pDiscounts;
	public CCheckBox m_pInvoice;
	/// <summary>
	/// One row per storage id; "Dodaj" never adds a second row for an id that is already present.
	/// </summary>
	public CDataGridView m_pStorages;
	public CComboBox m_pStoragesList;
	public CButton m_pStoragesAdd;
	public CButton m_pStoragesDelete;
	/// <summary>
	/// The chosen touch keyboard id, or null for none.
	/// </summary>
	public CComboBox m_pTouchKeyboard;
	public CCheckBox m_pAllowSequenceError;
	public Hashtable m_pOffices;
	/// <summary>
	/// Null, 1, 2 or 3, as set up in the constructor.
	/// </summary>
	public CComboBox m_pType;
	/// <summary>
	/// The edited register's element from OnLoad, or null for a new one; InitializeTouchKeyboards,
	/// InitializeModules and Submit read it, and its presence makes Submit send UpdateCashier.
	/// </summary>
	public XmlElement m_pXmlCashier;
	public CTextBox m_pNavisionId;
	public Hashtable m_pCompanies;

	// ============================================================================

	public ArrayList m_aModules;
	/// <summary>
	/// Module name to CCheckBox, filled once in the constructor.
	/// </summary>
	public Hashtable m_pModules;

	// ============================================================================

	private void Cleanup()
	{
		try
		{
		}
		catch(Exception x)
		{
			string sMessage = x.Message + "(" + x.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + Environment.StackTrace;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}
}
