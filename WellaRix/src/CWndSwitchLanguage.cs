/*
 * A singleton language picker form. The constructor collects every language code that appears as
 * an attribute name under the translator's namespace element, gives each a display title and sorts
 * the list by title. On each load, InitializeLanguages lays out the languages, optionally filtered
 * by m_pLanguages, as keys on a touch grid and borders the current language. Arrow keys move that
 * border through SelectKey, and Enter or a touch passes the key's code to Submit, which stores it
 * in m_sLanguage and sets DialogResult.OK. Callers set m_bAllowClose and m_pLanguages before
 * showing, because OnLoad reads them and OnClosing resets both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using System.Management;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using System.Net.Sockets;
using System.Xml;

partial class CWndSwitchLanguage : CWindow
{
	/// <summary>
	/// The single shared form. The first construction assigns it, and Instance creates it on
	/// demand.
	/// </summary>
	public static CWndSwitchLanguage m_pInstance;

	/// <summary>
	/// Language filter keyed by upper-case code. When empty, all languages are shown; otherwise
	/// only codes mapped to true are shown. OnClosing clears it, so it applies to one showing.
	/// </summary>
	public readonly Dictionary<string, bool> m_pLanguages;

	/// <summary>
	/// When true, Escape aborts, the control box is shown on load, and closing without a choice is
	/// allowed. OnClosing resets it on every close attempt.
	/// </summary>
	public bool m_bAllowClose;

	/// <summary>
	/// Chosen language code. OnLoad sets it to null and Submit fills it; OnClosing checks it before
	/// letting the form close.
	/// </summary>
	public string m_sLanguage;

	public CPanel m_pLayout;

	public CTouchScreen m_pLanguagesDisplay;

	/// <summary>
	/// Together with m_iSelectedColumn, this gives the cell of the bordered key. A value of -1
	/// means no key is bordered.
	/// </summary>
	public int m_iSelectedRow;

	public int m_iSelectedColumn;

	/// <summary>
	/// Hashtables with "sLanguage" (the upper-case code) and "sLanguageTitle", sorted by title.
	/// Their order fixes each language's grid cell.
	/// </summary>
	public ArrayList m_aLanguages;

	public CWndSwitchLanguage()
		: base()
	{
		m_pLanguages = new Dictionary<string, bool>();

		bool bInitialized = false;

		try
		{
			// A construction made while an instance already exists returns here. That object then
			// has no layout, handlers or language list, so callers go through Instance.
			if (m_pInstance != null)
			{
				bInitialized = true;
				
				return;
			}

			// Registered before anything is built, so later constructions and Instance see this
			// object.
			m_pInstance = this;

			Text = CTranslator.Translate("WndSwitchLanguage_" + "50A122CA", "Izberite jezik");
			
			BackColor = Color.White;
			// KeyPreview lets the form's KeyDown see Enter and Escape even when the touch control
			// has focus.
			KeyPreview = true;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ControlBox = false;

			m_bAllowClose = false;

			KeyDown += OnKeyDown;
			Load += OnLoad;
			Shown += OnShown;
			Closing += OnClosing;

			m_pLayout = new CPanel();
			// The row holding the grid starts hidden, and OnLoad makes it visible. The
			// pLanguagesDisplay cell hosts the touch screen.
			m_pLayout.Initialize("<table><tr height=\"*\" id=\"pLanguagesContainer\" style=\"display: none\"><td width=\"*\" id=\"pLanguagesDisplay\"></td></tr></table>");

			Controls.Add(m_pLayout);

			m_aLanguages = new ArrayList();
			
			// Set of codes already added, so a language that appears on many translation entries
			// is listed once.
			Hashtable pLanguages = new Hashtable();

			for (XmlElement pTranslations = CTranslator.m_pTranslations["Translations"].FirstChild as XmlElement; pTranslations != null; pTranslations = pTranslations.NextSibling as XmlElement)
			{
				if (pTranslations.Name != CTranslator.m_sNamespace)
				{
					continue;
				}

				for (XmlElement pTranslation = pTranslations.FirstChild as XmlElement; pTranslation != null; pTranslation = pTranslation.NextSibling as XmlElement)
				{
					for (int i = 0; i < pTranslation.Attributes.Count; i++)
					{
						// Each attribute name on a translation element is taken as a language
						// code. Upper-casing makes "en" and "EN" count as one.
						string sLanguage = pTranslation.Attributes[i].Name.ToUpper();

						// The Hashtable indexer returns null for a missing key, so only codes seen
						// before are skipped.
						if (pLanguages[sLanguage] != null)
						{
							continue;
						}

						pLanguages[sLanguage] = true;

						// Three titles for the code: in the application language, in the language
						// itself, and in English.
						string sLanguageApplication = CManager.GetLanguageTitle(sLanguage, CManager.ApplicationLanguage, false);
						string sLanguageTitle = CManager.GetLanguageTitle(sLanguage, sLanguage, false);
						string sLanguageEN = CManager.GetLanguageTitle(sLanguage, "EN", false);
						
						// The title prefers the application-language title, then the English one,
						// then the bare code. For code XX with application title A and native
						// title N, the key reads "A (N)".
						string sTitle = sLanguage;

						if (sLanguageApplication != null && !sLanguageApplication.Equals(""))
						{
							sTitle = sLanguageApplication;
						}
						else if (sLanguageEN != null && !sLanguageEN.Equals(""))
						{
							sTitle = sLanguageEN;
						}

						// The native title is not added for the application language itself. The
						// comparison is exact against an upper-cased code, so it matches only if
						// ApplicationLanguage is upper-case too.
						if (sLanguageTitle != null && !sLanguageTitle.Equals("") && sLanguage != CManager.ApplicationLanguage)
						{
							sTitle += " (" + sLanguageTitle + ")";
						}
						
						Hashtable pData = new Hashtable();

						pData["sLanguage"] = sLanguage;
						pData["sLanguageTitle"] = sTitle;

						m_aLanguages.Add(pData);
					}
				}
			}

			CHashtableComparer pComparer = new CHashtableComparer();

			pComparer.m_aColumns.Add(new CComparer.Column("sLanguageTitle", CComparer.Default));

			// Sorted by title with the default comparer, so keys run alphabetically by their shown
			// text, left to right and then down.
			m_aLanguages.Sort(pComparer);

			// Created with a 0 by 0 grid; InitializeLanguages sets the real size. MouseDown is
			// routed to the TouchEventArgs overload of OnSubmit.
			m_pLanguagesDisplay = new CTouchScreen(0, 0, typeof(CTouchScreen.CKey));
			m_pLanguagesDisplay.MouseDown += OnSubmit;

			m_pLayout["pLanguagesDisplay"].Controls.Add(m_pLanguagesDisplay);
			
			bInitialized = true;
		}
		catch (Exception pException)
		{
			// Each failure is passed to CDebug four ways: Debug, Write, SendMail and Show. The
			// other methods in this form use the same pattern.
			string sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
			
			bInitialized = true;
		}
		finally
		{
			if (!bInitialized)
			{
				base.Dispose(true);
			}
		}
	}

	private void Destroy()
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public static CWndSwitchLanguage Instance
	{
		get
		{
			string sDebug;
			
			try
			{
				// Lazily creates the form. Later calls return the same object, so fields not reset
				// by OnLoad or OnClosing carry over between showings.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndSwitchLanguage();
				}
			}
			catch (Exception pException)
			{
				sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sDebug);
				CDebug.Write(sDebug);
				CDebug.SendMail("Debug report", sDebug);
				CDebug.Show(sDebug, CDebug.Error);
			}

			return m_pInstance;
		}
	}

	/// <summary>
	/// Lays m_aLanguages (built in the constructor from the translations and titled from
	/// packets/Languages.xml) out as keys, at most 6 columns and 4 rows, in title order. When the
	/// caller has put languages in m_pLanguages before the showing, only those set to true are
	/// offered. Each key carries its language code in m_pData; the key of the current language is
	/// preselected, or the first one.
	/// </summary>
	public void InitializeLanguages()
	{
		string sDebug;

		try
		{
			ArrayList aLanguages = new ArrayList();

			for (int i = 0; i < m_aLanguages.Count; i++)
			{
				Hashtable pData = m_aLanguages[i] as Hashtable;
				string sLanguage = pData["sLanguage"] as string;

				// For example, with m_pLanguages = {DE: true, FR: false}, only DE passes. FR is
				// set to false and every unlisted code is absent, so both are skipped.
				if (m_pLanguages.Count > 0 && (!m_pLanguages.ContainsKey(sLanguage) || !m_pLanguages[sLanguage]))
				{
					continue;
				}

				aLanguages.Add(pData);
			}

			const int COLUMNS = 6;
			const int ROWS = 4;

			// Rows are the ceiling of the count over 6, capped at 4. For example, 13 languages
			// need 2 rows plus 1 for the remainder, giving 3. With 30 languages the 5 rows are
			// capped to 4, so the last 6 languages get no key.
			int iRows = aLanguages.Count / COLUMNS;

			if (aLanguages.Count % COLUMNS != 0)
			{
				iRows++;
			}

			if (iRows > ROWS)
			{
				iRows = ROWS;
			}

			m_pLanguagesDisplay.m_iRows = iRows;
			m_pLanguagesDisplay.m_iColumns = COLUMNS;
			// The grid size is set before Clear and the Keys calls below, which index by row and
			// column.
			m_pLanguagesDisplay.Clear();

			string sCurrentLanguage = CTranslator.m_sLanguage;

			// When the translator has no current language, its source language decides which key
			// is preselected.
			if (sCurrentLanguage == null || sCurrentLanguage.Equals(""))
			{
				sCurrentLanguage = CTranslator.m_sSourceLanguage;
			}

			// Stays at the top-left cell if the current language is not among the shown keys.
			int iSelectedRow = 0;
			int iSelectedColumn = 0;

			for (int i = 0; i < aLanguages.Count; i++)
			{
				Hashtable pData = aLanguages[i] as Hashtable;

				int y = i / COLUMNS;
				int x = i % COLUMNS;

				// Languages past the last row are not shown.
				if (y > ROWS - 1)
				{
					continue;
				}

				CTouchScreen.CKey pKey = m_pLanguagesDisplay.Keys(y, x);

				pKey.Text = pData["sLanguageTitle"] as string;
				// The code stored here is what OnSubmit and the Enter handler pass to Submit. Both
				// ignore any key whose m_pData is null.
				pKey.m_pData = pData["sLanguage"] as string;

				if (sCurrentLanguage.ToUpper() == (pData["sLanguage"] as string))
				{
					iSelectedRow = y;
					iSelectedColumn = x;
				}
			}

			m_pLanguagesDisplay.ReDraw();

			// The keys were rebuilt, so the old selection no longer holds a border.
			m_iSelectedRow = -1;
			m_iSelectedColumn = -1;

			// With no languages nothing is bordered, the selection stays at -1, and Enter is
			// swallowed.
			if (aLanguages.Count > 0)
			{
				SelectKey(iSelectedRow, iSelectedColumn);
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void SelectKey(int iRow, int iColumn)
	{
		string sDebug;
		
		try
		{
			// The target is clamped to the grid, not to the filled keys, so the border can land on
			// a cell past the last language. For example, at column 0 Left asks for -1, which
			// clamps to 0, and the next check then returns.
			if (iColumn < 0)
			{
				iColumn = 0;
			}

			if (iColumn > m_pLanguagesDisplay.m_iColumns - 1)
			{
				iColumn = m_pLanguagesDisplay.m_iColumns - 1;
			}

			if (iRow < 0)
			{
				iRow = 0;
			}

			if (iRow > m_pLanguagesDisplay.m_iRows - 1)
			{
				iRow = m_pLanguagesDisplay.m_iRows - 1;
			}

			// When the clamped target is already selected, nothing changes. This also makes
			// repeated presses at an edge do nothing.
			if (m_iSelectedRow == iRow && m_iSelectedColumn == iColumn)
			{
				return;
			}

			// The old border is removed first, so at most one key is bordered at a time.
			UnselectCurrentKey();

			CTouchScreen.CKey pKey = m_pLanguagesDisplay.Keys(iRow, iColumn);
			
			pKey.m_bInsideBorder = true;
			pKey.m_iInsideBorderPadding = 1;
			pKey.m_iInsideBorderSize = 3;
			pKey.m_pInsideBorderColor = ColorTranslator.FromHtml("#404040");
			pKey.m_pInsideBorderDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;

			m_iSelectedRow = iRow;
			m_iSelectedColumn = iColumn;
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void UnselectCurrentKey()
	{
		string sDebug;
		
		try
		{
			// This guards against a stored cell that lies outside the grid after the row count
			// changes.
			if (m_iSelectedRow != -1 && m_iSelectedColumn != -1 && m_iSelectedRow < m_pLanguagesDisplay.m_iRows && m_iSelectedColumn < m_pLanguagesDisplay.m_iColumns)
			{
				CTouchScreen.CKey pKey = m_pLanguagesDisplay.Keys(m_iSelectedRow, m_iSelectedColumn);

				pKey.m_bInsideBorder = false;
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	public void Submit(string sLanguage)
	{
		string sDebug;

		try
		{
			// The code is stored before DialogResult is set, so the closing check finds a language
			// and lets the form close.
			m_sLanguage = sLanguage;

			UnselectCurrentKey();

			DialogResult = DialogResult.OK;
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnSubmit(object oSender, CTouchScreen.TouchEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// Only touches on the language grid are handled.
			if (oSender == m_pLanguagesDisplay)
			{
				CTouchScreen.CKey pKey = pArguments.m_pKey;
				
				if (pKey.m_pData == null)
				{
					return;
				}

				Submit(pKey.m_pData as string);
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public override void OnSubmit(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnKeyDown(object oSender, KeyEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			switch (pArguments.KeyCode)
			{
				case Keys.Return:
				{
					// Enter with nothing selected is swallowed, so it does nothing.
					if (m_iSelectedColumn == -1 || m_iSelectedRow == -1)
					{
						pArguments.Handled = true;
						
						return;
					}

					CTouchScreen.CKey pKey = m_pLanguagesDisplay.Keys(m_iSelectedRow, m_iSelectedColumn);

					if (pKey.m_pData == null)
					{
						pArguments.Handled = true;

						return;
					}

					Submit(pKey.m_pData as string);

					pArguments.Handled = true;
				}
				break;

				case Keys.Escape:
				{
					// Without m_bAllowClose, Escape is consumed and the form stays open.
					if (m_bAllowClose)
					{
						DialogResult = DialogResult.Abort;
					}
					
					pArguments.Handled = true;
				}
				break;
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnLoad(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// The size is fixed and the form is centred again after the keys are laid out.
			Size = new Size(760, 160);

			m_pLayout["pLanguagesContainer"].m_bVisible = true;

			if (m_bAllowClose)
			{
				ControlBox = true;
			}
			else
			{
				ControlBox = false;
			}

			// This clears the previous showing's choice, so OnClosing requires a new one.
			m_sLanguage = null;

			// The grid is rebuilt on every load, so filter changes made since the last showing
			// take effect.
			InitializeLanguages();

			CenterToScreen();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnShown(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	protected override bool ProcessCmdKey(ref Message pMessage, Keys pKeyData)
	{
		string sDebug;

		try
		{
			// The switch matches exact key data, so arrows with Shift, Ctrl or Alt fall through to
			// the base class. Plain arrows are consumed here, before any control can use them, and
			// move the border one cell.
			switch (pKeyData)
			{
				case Keys.Left:
				{
					SelectKey(m_iSelectedRow, m_iSelectedColumn - 1);

					return true;
				}

				case Keys.Right:
				{
					SelectKey(m_iSelectedRow, m_iSelectedColumn + 1);

					return true;
				}

				case Keys.Up:
				{
					SelectKey(m_iSelectedRow - 1, m_iSelectedColumn);

					return true;
				}

				case Keys.Down:
				{
					SelectKey(m_iSelectedRow + 1, m_iSelectedColumn);

					return true;
				}
			}
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}

		// All other keys, and any arrow whose handling threw, go to the base processing.
		return base.ProcessCmdKey(ref pMessage, pKeyData);
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnClosing(object oSender, CancelEventArgs pArguments)
	{
		string sDebug;
		
		try
		{
			// The title is translated again here, using the translator's state at closing time.
			Text = CTranslator.Translate("WndSwitchLanguage_" + "50A122CA", "Izberite jezik");
			
			// Closing is cancelled when no language was chosen and closing without a choice is not
			// allowed.
			if (m_sLanguage == null || m_sLanguage.Equals(""))
			{
				if (!m_bAllowClose)
				{
					pArguments.Cancel = true;
				}
			}
			
			// Both resets also run when the close is cancelled. The grid already shown keeps its
			// filter, but the caller must set these again before the next showing.
			m_bAllowClose = false;

			m_pLanguages.Clear();
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}

	/// <param name="oSender">Describes the sender of the event.</param>
	/// <param name="pArguments">Describes the arguments of the event.</param>
	public void OnValueChanged(object oSender, EventArgs pArguments)
	{
		string sDebug;
		
		try
		{
		}
		catch (Exception pException)
		{
			sDebug = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}
	}
	
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bManual)
	{
		// On a manual dispose, Destroy runs first, and the finally block still disposes the base
		// if Destroy throws. The finalizer path only disposes the base.
		if (bManual)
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
