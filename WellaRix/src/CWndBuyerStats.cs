/*
 * Builds a dialog with one labelled input per buyer statistic and collects the values entered into
 * m_pBuyerStats. OnLoad asks the server for the statistics and their values, and for countries
 * when a statistic needs them. It builds the rows once, then fills them from m_pBuyerStats, so
 * that dictionary is both the values shown and, after an OK, the values entered. F12 runs Submit,
 * which checks obligatory rows and closes with OK. Escape closes with Abort. The static
 * m_pInstance makes one shared form, and the static flags set by ReloadControls and
 * ResetControlsValues only take effect at that form's next OnLoad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;
using System.Reflection.Emit;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;

///////////////////////////////////////////////////////////////////////////

partial class CWndBuyerStats : CWindow
{
	//---------------------------------------------------------------------------

	public class TBuyerStatLayout
	{
		/// <summary>
		/// Same number as this entry's key in m_pBuyerStatsLayouts; Submit uses it as the key of
		/// the value it stores.
		/// </summary>
		public int								m_iBuyerStat;
		/// <summary>
		/// Element from the GetBuyerStats reply, kept so Submit can read its bNecessary and sTitle
		/// when it refuses an empty row.
		/// </summary>
		public XmlElement						m_pXmlBuyerStat;
		
		public CPanel							m_pLayout;
		/// <summary>
		/// Either a CComboBox or a CTextBox; OnLoad and Submit test for CComboBox and cast anything
		/// else to CTextBox, so another kind of control needs both branches changed.
		/// </summary>
		public Control							m_pControl;
	}

	//---------------------------------------------------------------------------

	public static new CWndBuyerStats		m_pInstance = null;
	public CPageCashier						m_pPageCashier;
	/// <summary>
	/// Keyed by iBuyerStat; created in OnLoad if still null, read there to fill the controls, and
	/// replaced in Submit.
	/// </summary>
	public Dictionary<int, CPageCashier.TBuyerStatValue>	m_pBuyerStats;

	public CPanel							m_pLayout;
	/// <summary>
	/// Scrolling flow panel holding one fixed-size row panel per statistic; emptied and refilled
	/// whenever the rows are rebuilt.
	/// </summary>
	public FlowLayoutPanel					m_pContainer;
	
	/// <summary>
	/// Static, so it applies to the shared instance; OnLoad clears it after a full rebuild.
	/// </summary>
	public static bool						m_bReloadControls = false;
	/// <summary>
	/// OnLoad also sets this itself after a rebuild, so that the new rows start empty before the
	/// stored values are applied.
	/// </summary>
	public static bool						m_bResetControlsValues = false;

	/// <summary>
	/// Null until the first build; OnLoad treats null the same as a requested reload.
	/// </summary>
	public Dictionary<int, TBuyerStatLayout>	m_pBuyerStatsLayouts;

	//-------------------------------------------------------------------------------

	public CWndBuyerStats() : base()
	{
		try
		{
			// Only the first instance is built; any later construction returns here with no layout
			// and no handlers attached.
			if (m_pInstance != null)
				return;

			// saves instance
			m_pInstance = this;

			// resets form
			Size				= new Size(740, 560);
			base.Text			= CTranslator.Translate("WndBuyerStats_50281202", "Statistika kupcev");

			// attaches handlers
			Load				+= new EventHandler(OnLoad);
			Shown				+= new EventHandler(OnShown);
			// Escape is handled on key down and F12 on key up, matching the SendType.KeyUp given
			// to the F12 button below.
			KeyDown				+= new KeyEventHandler(OnKeyDown);
			KeyUp				+= new KeyEventHandler(OnKeyUp);
			Closing				+= new CancelEventHandler(OnClosing);

			// creates layout
			m_pLayout = new CPanel();
			// Two rows: the filling one holds the statistics container, and the 30px grey bar
			// holds the shortcut buttons.
			m_pLayout.Initialize("<table cellpadding=\"0\" cellspacing=\"0\">" +
									"<tr height=\"*\">" +
										"<td width=\"*\" style=\"padding: 1px\" id=\"pContainer\"></td>" +
									"</tr>" +
									"<tr height=\"30px\" id=\"pStatus\">" +
										"<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
											"<table bgcolor=\"#808080\">" +
												"<tr height=\"*\">" +
													"<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">" +
													"</td>" +
												"</tr>" +
											"</table>" +
										"</td>" +
									"</tr>" +
								"</table>");
			Controls.Add(m_pLayout);

			// creates container for shortcuts
			CPanel pShortcutsContainer = new CPanel();
			pShortcutsContainer.Initialize("<table bgcolor=\"#808080\">" +
												"<tr height=\"*\">" +
													"<td width=\"*\" id=\"pShortcutsLeft\">" +
													"</td>" +
													"<td width=\"200px\" id=\"pShortcutsRight\">" +
													"</td>" +
												"</tr>" +
											"</table>");

			// The shortcut table sits in the pShortcuts cell; its left cell takes the remaining
			// width and its right cell is 200px.
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

			// creates containers for left and right buttons
			FlowLayoutPanel	pLeftContainer	= new FlowLayoutPanel();
			pLeftContainer.Dock				= DockStyle.Fill;
			pShortcutsContainer["pShortcutsLeft"].Controls.Add(pLeftContainer);

			FlowLayoutPanel	pRightContainer	= new FlowLayoutPanel();
			pRightContainer.Dock			= DockStyle.Fill;
			// Right-to-left flow keeps the confirm button against the right edge.
			pRightContainer.FlowDirection	= FlowDirection.RightToLeft;
			pShortcutsContainer["pShortcutsRight"].Controls.Add(pRightContainer);

			// creates buttons for navigation
			AddShortcutButton(pLeftContainer,		Keys.Escape,	CTranslator.Translate("WndBuyerStats_CANCELLOWER", "prekliči"));
			AddShortcutButton(pRightContainer,		Keys.F12,		CTranslator.Translate("WndBuyerStats_SUBMITLOWER", "potrdi"), HandleType.OnClick, SendType.KeyUp);

			// creates container
			m_pContainer					= new FlowLayoutPanel();
			m_pContainer.Dock				= DockStyle.Fill;
			// AutoScroll lets a long list of statistic rows scroll instead of being cut off.
			m_pContainer.AutoScroll			= true;
			m_pLayout["pContainer"].Controls.Add(m_pContainer);

		} catch (System.Exception eErr)
		{
			// Every handler in this class reports a caught exception the same way: the message and
			// both stack traces go to CDebug, and the exception is not rethrown. Here the
			// constructor then returns with the form only partly built.
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
			return;
		}
	}

	//---------------------------------------------------------------------------

	public static new CWndBuyerStats Instance
	{
		get
		{
			try
			{
				// The constructor assigns m_pInstance itself, so this assignment stores the same
				// object.
				if (m_pInstance == null)
					m_pInstance = new CWndBuyerStats();

			} catch (System.Exception eErr)
			{
				string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
				CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	//---------------------------------------------------------------------------

	public static void ResetControlsValues()
	{
		try
		{
			// Only raises the flag; the controls are emptied at the next OnLoad, before the values
			// in m_pBuyerStats are applied again.
			m_bResetControlsValues			= true;

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public static void ReloadControls()
	{
		try
		{
			// Only raises the flag; the next OnLoad requests the statistics again and rebuilds
			// every row.
			m_bReloadControls				= true;

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	/// <summary>
	/// Builds one row per statistic (GetBuyerStats with GetBuyerStatsValues, by iSort, those
	/// without an order last, then by title; the obligatory ones marked with *) the first time and
	/// after ReloadControls: a list of the statistic's values or of the countries, or a box for a
	/// whole number, a decimal number or text (CPageBuyerStats.ValueTypes). After
	/// ResetControlsValues the rows are emptied; then the values already in m_pBuyerStats are shown.
	/// </summary>
	public void OnLoad(object sender, EventArgs tEvent)
	{
		try
		{
			// Created here so that the final loop below and Submit's Clear always have a
			// dictionary to work on.
			if (m_pBuyerStats == null)
				m_pBuyerStats				= new Dictionary<int, CPageCashier.TBuyerStatValue>();

			if (m_pBuyerStatsLayouts == null || m_bReloadControls)
			{
				CCommunicationDocument pRequest	= new CCommunicationDocument();
				// Both requests go in one packet, so a single reply carries the BuyerStat and
				// BuyerStatValue elements.
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetBuyerStats"));
				pRequest["Packet"].AppendChild(pRequest.CreateElement("GetBuyerStatsValues"));
				CCommunicationDocument pReply	= CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
				// Send has already reported a failed request; the rows stay as they were.
				if (pReply == null)
					return;

				List<XmlElement> aStats		= new List<XmlElement>();
				List<XmlElement> aValues	= new List<XmlElement>();
				// Children are split by element name; any other element in the reply is ignored.
				foreach (XmlNode pNode in pReply["Packet"].ChildNodes)
				{
					if (pNode.Name == "BuyerStat")
						aStats.Add(pNode as XmlElement);
					else if (pNode.Name == "BuyerStatValue")
						aValues.Add(pNode as XmlElement);
				}
				// Example: (iSort 2, "B"), (iSort 1, "Z"), (no iSort, "A") sort as Z, B, A.
				// Numbered entries come before unnumbered ones, and ties go to the title.
				aStats.Sort(delegate(XmlElement a, XmlElement b)
				{
					object iSortA				= CXml.XmlToObj(typeof(int), a.GetAttribute("iSort"));
					object iSortB				= CXml.XmlToObj(typeof(int), b.GetAttribute("iSort"));
					if (iSortA != null && iSortB == null)
						return -1;
					if (iSortA == null && iSortB != null)
						return 1;
					// Reached only when both are numbers or both are null; both null skips this
					// test and falls through to the title comparison.
					if (iSortA != null && (int)iSortA != (int)iSortB)
						return ((int)iSortA).CompareTo((int)iSortB);
					return String.Compare(a.GetAttribute("sTitle"), b.GetAttribute("sTitle"), StringComparison.CurrentCultureIgnoreCase);
				});
				// Sorted once here, so each statistic's list shows its values by title.
				aValues.Sort(delegate(XmlElement a, XmlElement b)
				{
					return String.Compare(a.GetAttribute("sTitle"), b.GetAttribute("sTitle"), StringComparison.CurrentCultureIgnoreCase);
				});

				// the countries, once, only when a statistic chooses from them
				XmlNodeList aCountries			= null;

				// The old rows and the old map are dropped before the rebuild. A return further
				// down leaves whatever rows were already added.
				m_pContainer.Controls.Clear();
				m_pBuyerStatsLayouts			= new Dictionary<int, TBuyerStatLayout>();
				foreach (XmlElement pStat in aStats)
				{
					int iBuyerStat				= (int)CXml.XmlToObj(typeof(int), pStat.GetAttribute("iBuyerStat"));
					object iValueType			= CXml.XmlToObj(typeof(int), pStat.GetAttribute("iValueType"));
					// Comparing with true makes a missing or unreadable bNecessary count as not
					// obligatory.
					bool bNecessary				= Object.Equals(CXml.XmlToObj(typeof(bool), pStat.GetAttribute("bNecessary")), true);

					Control pControl;
					// iValueType is a boxed int, so it is compared with the enum values cast to
					// int; a null or unknown type falls through to the list branch.
					if (Object.Equals(iValueType, (int)CPageBuyerStats.ValueTypes.Integer))
						pControl				= new CTextBox(typeof(int));
					else if (Object.Equals(iValueType, (int)CPageBuyerStats.ValueTypes.Decimal))
						pControl				= new CTextBox(typeof(decimal));
					else if (Object.Equals(iValueType, (int)CPageBuyerStats.ValueTypes.String))
						pControl				= new CTextBox(typeof(string));
					else
					{
						CComboBox pComboBox		= new CComboBox();
						// Item with a null value and empty text, so a list can be left with no
						// choice.
						pComboBox.Items.Add(new CComboBoxItem(null, ""));
						if (Object.Equals(iValueType, (int)CPageBuyerStats.ValueTypes.Countries))
						{
							// Countries are requested at most once per build and shared by every
							// country statistic.
							if (aCountries == null)
							{
								CCommunicationDocument pCountriesRequest	= new CCommunicationDocument();
								pCountriesRequest["Packet"].AppendChild(pCountriesRequest.CreateElement("GetCountries"));
								CCommunicationDocument pCountriesReply		= CManager.Send(CManager.m_pSession, pCountriesRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
								// Without a countries reply the build stops here, and the flags
								// and value steps below are skipped.
								if (pCountriesReply == null)
									return;
								aCountries		= pCountriesReply.SelectNodes("Packet/Country");
							}
							// The item value is the country's sCountry string; the text is its
							// sTitle.
							foreach (XmlElement pCountry in aCountries)
								pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(string), pCountry.GetAttribute("sCountry")), CXml.XmlToObj(typeof(string), pCountry.GetAttribute("sTitle")) as string));
						} else
						{
							// a statistic without a known type chooses from its own values, as
							// a new one does (Registry)
							foreach (XmlElement pValue in aValues)
							{
								// Keeps only this statistic's values. Both sides are boxed ints,
								// so Object.Equals matches equal numbers.
								if (!Object.Equals(CXml.XmlToObj(typeof(int), pValue.GetAttribute("iBuyerStat")), iBuyerStat))
									continue;
								pComboBox.Items.Add(new CComboBoxItem(CXml.XmlToObj(typeof(int), pValue.GetAttribute("iBuyerStatValue")), CXml.XmlToObj(typeof(string), pValue.GetAttribute("sTitle")) as string));
							}
						}
						pControl				= pComboBox;
					}

					CPanel pLayout				= new CPanel();
					// Each row has a 160px title cell and a control cell. The fixed 340x26 size
					// lets the flow panel place rows side by side as the width allows.
					pLayout.Initialize("<table>" +
											"<tr height=\"24px\">" +
												"<td width=\"160px\" id=\"pTitle\"></td>" +
												"<td width=\"*\" id=\"pControl\"></td>" +
											"</tr>" +
										"</table>");
					pLayout.Dock				= DockStyle.None;
					pLayout.Size				= new Size(340, 26);
					CLabel pTitle				= new CLabel();
					// Example: an obligatory statistic titled Age shows as "Age *:".
					pTitle.Text					= (CXml.XmlToObj(typeof(string), pStat.GetAttribute("sTitle")) as string) + (bNecessary ? " *" : "") + ":";
					pTitle.Dock					= DockStyle.Fill;
					pLayout["pTitle"].Controls.Add(pTitle);
					pControl.Dock				= DockStyle.Fill;
					pLayout["pControl"].Controls.Add(pControl);
					m_pContainer.Controls.Add(pLayout);

					TBuyerStatLayout pStatLayout	= new TBuyerStatLayout();
					pStatLayout.m_iBuyerStat	= iBuyerStat;
					pStatLayout.m_pXmlBuyerStat	= pStat;
					pStatLayout.m_pLayout		= pLayout;
					pStatLayout.m_pControl		= pControl;
					// A repeated iBuyerStat would replace the earlier map entry, while both rows
					// stay in the container.
					m_pBuyerStatsLayouts[iBuyerStat]	= pStatLayout;
				}

				m_bReloadControls				= false;
				// new rows start empty
				m_bResetControlsValues			= true;
			}

			if (m_bResetControlsValues)
			{
				// Emptying goes through m_pValue on each control, the same property Submit reads.
				foreach (TBuyerStatLayout pStatLayout in m_pBuyerStatsLayouts.Values)
				{
					if (pStatLayout.m_pControl is CComboBox)
						(pStatLayout.m_pControl as CComboBox).m_pValue	= null;
					else
						(pStatLayout.m_pControl as CTextBox).m_pValue	= null;
				}
				m_bResetControlsValues			= false;
			}

			// Stored values whose statistic has no row are skipped. A list gets the item value (a
			// country code string or an iBuyerStatValue int), and a text box gets the typed value.
			foreach (KeyValuePair<int, CPageCashier.TBuyerStatValue> pValue in m_pBuyerStats)
			{
				TBuyerStatLayout pStatLayout;
				if (!m_pBuyerStatsLayouts.TryGetValue(pValue.Key, out pStatLayout))
					continue;
				if (pStatLayout.m_pControl is CComboBox)
					(pStatLayout.m_pControl as CComboBox).m_pValue	= pValue.Value.m_pValue;
				else
					(pStatLayout.m_pControl as CTextBox).m_pValue	= pValue.Value.m_pValue;
			}

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	/// <summary>
	/// Refuses an obligatory statistic left empty (its row gets the focus); otherwise m_pBuyerStats
	/// becomes the entered values (the value, and the text shown for it, per iBuyerStat; empty rows
	/// left out) and the dialog closes with OK.
	/// </summary>
	public void Submit()
	{
		try
		{
			// Collected into a new dictionary so that a refusal below leaves m_pBuyerStats
			// unchanged.
			Dictionary<int, CPageCashier.TBuyerStatValue> pBuyerStats	= new Dictionary<int, CPageCashier.TBuyerStatValue>();
			foreach (TBuyerStatLayout pStatLayout in m_pBuyerStatsLayouts.Values)
			{
				object pValue;
				string sValue;
				if (pStatLayout.m_pControl is CComboBox)
				{
					pValue						= (pStatLayout.m_pControl as CComboBox).m_pValue;
					// sValue is the text shown, so a list choice is saved together with its title.
					sValue						= (pStatLayout.m_pControl as CComboBox).Text;
				} else
				{
					pValue						= (pStatLayout.m_pControl as CTextBox).m_pValue;
					sValue						= (pStatLayout.m_pControl as CTextBox).Text;
				}
				// Text of only spaces, such as "   ", counts as empty.
				if (pValue is string && ((string)pValue).Trim() == "")
					pValue						= null;

				if (pValue == null)
				{
					// The first empty obligatory row met stops the whole submit; empty optional
					// rows are simply left out.
					if (Object.Equals(CXml.XmlToObj(typeof(bool), pStatLayout.m_pXmlBuyerStat.GetAttribute("bNecessary")), true))
					{
						CDebug.Show(CTranslator.Translate("WndBuyerStats_NECESSARY", "Vnos statistike je obvezen") + ": " + pStatLayout.m_pXmlBuyerStat.GetAttribute("sTitle"), CDebug.Error);
						pStatLayout.m_pControl.Focus();
						return;
					}
					continue;
				}

				CPageCashier.TBuyerStatValue pBuyerStatValue	= new CPageCashier.TBuyerStatValue();
				pBuyerStatValue.m_pValue		= pValue;
				pBuyerStatValue.m_sValue		= sValue;
				pBuyerStats[pStatLayout.m_iBuyerStat]	= pBuyerStatValue;
			}

			// Cleared and refilled instead of replaced, so any reference to this dictionary held
			// elsewhere sees the new contents.
			m_pBuyerStats.Clear();
			foreach (KeyValuePair<int, CPageCashier.TBuyerStatValue> pValue in pBuyerStats)
				m_pBuyerStats[pValue.Key]		= pValue.Value;

			// Setting DialogResult on a modally shown form closes it.
			DialogResult						= System.Windows.Forms.DialogResult.OK;

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			Keys tKey									= e.KeyCode;
			switch (tKey)
			{
				case Keys.Escape:
					// Abort leaves m_pBuyerStats as it was.
					DialogResult						= System.Windows.Forms.DialogResult.Abort;
					e.Handled							= true;
					break;
			}

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnKeyUp(object sender, KeyEventArgs e)
	{
		try
		{
			Keys tKey									= e.KeyCode;
			switch (tKey)
			{
				case Keys.F12:
					e.Handled							= true;
					// Submit may keep the form open if an obligatory row is empty.
					Submit();
					break;
			}

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnShown(object sender, EventArgs tEvent)
	{
		try
		{
			
		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	public void OnClosing(object sender, CancelEventArgs e)
	{
		try
		{

		} catch (System.Exception eErr)
		{
			string sErr									= eErr.Message + "(" + eErr.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	//---------------------------------------------------------------------------

	protected override void Dispose(bool disposed)
	{
		// Nothing of its own to release; the finally block still passes disposal on to the base
		// class.
		if (disposed == true)
		{
			try
			{
			} finally
			{
				base.Dispose(true);
			}
		} else
		{
			base.Dispose(false);
		}
	}

	//---------------------------------------------------------------------------
}
