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
		/// Ties one buyer statistic's id and XML definition to the panel and input control built
		/// for it.
		/// </summary>
		public int								m_iBuyerStat;
		public XmlElement						m_pXmlBuyerStat;
		
		public CPanel							m_pLayout;
		public Control							m_pControl;
	}

	//---------------------------------------------------------------------------

	public static new CWndBuyerStats		m_pInstance = null;
	public CPageCashier						m_pPageCashier;
	public Dictionary<int, CPageCashier.TBuyerStatValue>	m_pBuyerStats;

	public CPanel							m_pLayout;
	public FlowLayoutPanel					m_pContainer;
	
	/// <summary>
	/// These flags are static so ReloadControls and ResetControlsValues can set them without an
	/// instance. Setting a flag only records the request and does no work.
	/// </summary>
	public static bool						m_bReloadControls = false;
	public static bool						m_bResetControlsValues = false;

	public Dictionary<int, TBuyerStatLayout>	m_pBuyerStatsLayouts;

	//-------------------------------------------------------------------------------

	public CWndBuyerStats() : base()
	{
		try
		{
			// Builds the dialog only once. A second object returns here unconfigured, and
			// m_pInstance keeps the first one.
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
			KeyDown				+= new KeyEventHandler(OnKeyDown);
			// F12 is handled on key up and Escape on key down, so confirming and cancelling live
			// in different handlers.
			KeyUp				+= new KeyEventHandler(OnKeyUp);
			Closing				+= new CancelEventHandler(OnClosing);

			// creates layout
			m_pLayout = new CPanel();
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

			m_pLayout["pShortcuts"].Controls.Add(pShortcutsContainer);

			// creates containers for left and right buttons
			FlowLayoutPanel	pLeftContainer	= new FlowLayoutPanel();
			pLeftContainer.Dock				= DockStyle.Fill;
			pShortcutsContainer["pShortcutsLeft"].Controls.Add(pLeftContainer);

			FlowLayoutPanel	pRightContainer	= new FlowLayoutPanel();
			pRightContainer.Dock			= DockStyle.Fill;
			pRightContainer.FlowDirection	= FlowDirection.RightToLeft;
			pShortcutsContainer["pShortcutsRight"].Controls.Add(pRightContainer);

			// creates buttons for navigation
			AddShortcutButton(pLeftContainer,		Keys.Escape,	CTranslator.Translate("WndBuyerStats_CANCELLOWER", "prekliči"));
			// This window confirms with F12 rather than Enter. The button is registered with
			// SendType.KeyUp, matching OnKeyUp, where F12 is handled.
			AddShortcutButton(pRightContainer,		Keys.F12,		CTranslator.Translate("WndBuyerStats_SUBMITLOWER", "potrdi"), HandleType.OnClick, SendType.KeyUp);

			// creates container
			m_pContainer					= new FlowLayoutPanel();
			m_pContainer.Dock				= DockStyle.Fill;
			// The statistic controls flow one after another, and AutoScroll adds scroll bars once
			// they outgrow the window.
			m_pContainer.AutoScroll			= true;
			m_pLayout["pContainer"].Controls.Add(m_pContainer);

		} catch (System.Exception eErr)
		{
			// The constructor returns after reporting, so the form may stay partly built while
			// m_pInstance already refers to it.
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
				// Created on first access. Because the constructor catches its own errors, the
				// returned form may be only partly set up.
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
			// Only records the request. No control is touched here, so this may be called before
			// the window exists.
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
			// Only raises the flag. The controls are not rebuilt in this call.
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

	public void OnKeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			Keys tKey									= e.KeyCode;
			switch (tKey)
			{
				case Keys.Escape:
					// Setting DialogResult closes a dialog shown with ShowDialog and returns
					// Abort. F12 is not seen here but in OnKeyUp.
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
					// Marked handled before Submit runs, so the key counts as handled even if
					// Submit throws into the catch below.
					e.Handled							= true;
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
		// This class has nothing of its own to release, so both paths only pass the disposing flag
		// to the base class.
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
