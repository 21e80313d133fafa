/*
 * Dialog for adding a country to the server's registry or changing an existing country's title,
 * shared through one object in m_pInstance. The caller sets m_sCountry before ShowDialog: null
 * means add, a code means edit. OnLoad fills the form for that mode. In edit mode it fetches the
 * one country with GetCountries and locks the combo; in add mode it offers each country from
 * packets/Countries.xml that the server does not list yet. Picking a country in add mode fills the
 * title box, and F12 runs Submit, which sends AddCountry or UpdateCountry and on success stores
 * the saved code in m_sCountry and closes with OK; Escape closes with Cancel.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Management;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Collections;
using System.ServiceProcess;
using System.Xml.Schema;

partial class CWndAddCountry : CWindow
{
	/// <summary>
	/// Set at the start of the constructor, before any control exists; Instance creates the dialog
	/// once and hands the same object to every caller.
	/// </summary>
	public static CWndAddCountry m_pInstance;

	/// <summary>
	/// Mode switch and result in one: the caller sets it before ShowDialog and reads it back after
	/// OK, when Submit has set it to the code that was saved.
	/// </summary>
	public String m_sCountry;

	public CPanel m_pLayout;

	public CComboBox m_pCountry;
	public CTextBox m_pTitle;

	public CWndAddCountry()
	{
		// Both the normal path and the catch set this, so Dispose runs only if an exception
		// escapes the catch block.
		bool bCreated=false;

		try
		{
			// A later construction returns here without building controls and leaves m_pInstance
			// on the first dialog.
			if(m_pInstance!=null)
			{
				bCreated=true;
				return;
			}
			m_pInstance=this;

			Size=new Size(600,400);
			Text=CTranslator.Translate("WndAddCountry_4D24E2EE","Urejanje podatkov o državi");

			// OnLoad fills the fields according to m_sCountry, so the caller must set m_sCountry
			// before showing the dialog.
			Load+=OnLoad;
			Shown+=OnShown;
			KeyDown+=OnKeyDown;

			m_pLayout=new CPanel();

			// Translated labels go through CXml.Escape because they are pasted into the layout
			// markup; the cells sCountry and sTitle receive the two input controls below.
			m_pLayout.Initialize(
				"<table>"+
					"<tr height=\"*\">"+
						"<td width=\"*\">"+
							"<table>"+
								"<tr height=\"22px\"><td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddCountry_4D24E3CF","Država"))+"</td><td width=\"220px\" id=\"sCountry\"></td></tr>"+
								"<tr height=\"22px\"><td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddCountry_4D24E3DA","Naziv"))+"</td><td width=\"220px\" id=\"sTitle\"></td></tr>"+
							"</table>"+
						"</td>"+
					"</tr>"+

					"<tr height=\"30px\" id=\"pStatus\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
						"<table bgcolor=\"#808080\">"+
							"<tr height=\"*\"><td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td></tr>"+
						"</table>"+
					"</td></tr>"+
				"</table>");
			Controls.Add(m_pLayout);

			//shortcuts

			CPanel pShortcutsLayout=new CPanel();
			// Shortcut buttons go into the right-hand 200px cell, whose right-to-left flow places
			// the first button at its right edge; the left cell stays empty.
			pShortcutsLayout.Initialize(
				"<table bgcolor=\"#808080\">"+
					"<tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr>"+
				"</table>");
			m_pLayout["pShortcuts"].Controls.Add(pShortcutsLayout);

			FlowLayoutPanel pShortcutsContainer1=new FlowLayoutPanel();
			pShortcutsContainer1.Dock=DockStyle.Fill;
			pShortcutsLayout["pShortcutsLeft"].Controls.Add(pShortcutsContainer1);

			FlowLayoutPanel pShortcutsContainer2=new FlowLayoutPanel();
			pShortcutsContainer2.Dock=DockStyle.Fill;
			pShortcutsContainer2.FlowDirection=FlowDirection.RightToLeft;
			pShortcutsLayout["pShortcutsRight"].Controls.Add(pShortcutsContainer2);

			AddShortcutButton(pShortcutsContainer2,Keys.F12,CTranslator.Translate("WndAddCountry_SUBMITLOWER","potrdi"));

			//buttons

			m_pCountry=new CComboBox();
			m_pLayout["sCountry"].Controls.Add(m_pCountry);
			// Only the combo is watched; the typed title is read straight from m_pTitle.m_pValue
			// when Submit runs.
			m_pCountry.ValueChanged+=OnValueChanged;

			m_pTitle=new CTextBox(typeof(string));
			m_pLayout["sTitle"].Controls.Add(m_pTitle);

			bCreated=true;
		}
		catch(Exception e)
		{
			string sMessage=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report",sMessage);
			CDebug.Show(sMessage,CDebug.Error);
			bCreated=true;
		}
		finally
		{
			if(!bCreated)
				Dispose(true);
		}
	}

	//------

	public static CWndAddCountry Instance
	{
		get
		{
			String sError = "";

			//instance

			try
			{
				if(m_pInstance==null)
					m_pInstance=new CWndAddCountry();
			}
			catch(Exception e)
			{
				sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sError);
				CDebug.Write(sError);
				CDebug.SendMail("Debug report",sError);
				CDebug.Show(sError,CDebug.Error);
			}

			return m_pInstance;
		}
	}

	public void OnLoad(Object pSender,EventArgs pArguments)
	{
		string sMessage="";

		System.Xml.XmlElement pElement;
		System.Xml.XmlElement pCountry;
		System.Xml.XmlElement pLanguage;
		String sAlpha2;
		String sTitle;

		try
		{
			// Both fields start empty in either mode; edit mode then fills them from the server's
			// reply.
			m_pCountry.m_pValue=null;
			m_pTitle.m_pValue=null;

			if(m_sCountry!=null)
			{
				// In edit mode only the one country is asked for, by putting its code on the
				// GetCountries element, and the first Country child of the reply is used.
				CCommunicationDocument pDocument2=new CCommunicationDocument();
				pDocument2["Packet"].AppendChild(pDocument2.CreateElement("GetCountries"));
				pDocument2["Packet"]["GetCountries"].SetAttribute("sCountry",CXml.ObjToXml(m_sCountry));
				CCommunicationDocument pDocument3=CManager.Send(CManager.m_pSession,pDocument2,
					CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,
					true,false,true,false) as CCommunicationDocument;
				pCountry=pDocument3["Packet"]["Country"];
				string sCountry=CXml.XmlToObj(typeof(string),pCountry.GetAttribute("sCountry")) as string;
				// The combo text is chosen in three steps: the name GetCountryTitle gives for the
				// registry language, else the server's sTitle, else the bare code. Example: no
				// local name and a blank sTitle leave the code itself as the text.
				sMessage=CManager.GetCountryTitle(sCountry,CManager.RegistryLanguage,false);
				if(sMessage==null || sMessage.Equals(""))
					sMessage=CXml.XmlToObj(typeof(string),pCountry.GetAttribute("sTitle")) as string;
				if(sMessage==null || sMessage.Equals(""))
					sMessage=sCountry;
				m_pCountry.Items.Clear();
				CComboBoxItem pItem=new CComboBoxItem(sCountry,sMessage);
				m_pCountry.Items.Add(pItem);
				m_pCountry.SelectedIndex=0;
				// The combo is disabled so the code cannot change; OnValueChanged ignores a
				// disabled combo, and Submit sends UpdateCountry for this code.
				m_pCountry.Enabled=false;
				m_pCountry.m_pValue=CXml.XmlToObj(typeof(string),pCountry.GetAttribute("sCountry")) as string;
				// The title box gets the server's sTitle, not the display text chosen above.
				m_pTitle.m_pValue=CXml.XmlToObj(typeof(string),pCountry.GetAttribute("sTitle")) as string;
			}
			else
			{
				m_pCountry.Items.Clear();

				// Used only as a set of codes already registered; the stored value is never read,
				// only whether a code has an entry.
				Hashtable pTable=new Hashtable();
				CCommunicationDocument pDocument2=new CCommunicationDocument();
				pDocument2["Packet"].AppendChild(pDocument2.CreateElement("GetCountries"));
				CCommunicationDocument pDocument3=CManager.Send(CManager.m_pSession,pDocument2,
					CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,
					true,false,true,false) as CCommunicationDocument;
				// As in the page's list walk, the loop ends at the first child that is not an
				// element and skips elements other than Country.
				pElement=pDocument3["Packet"].FirstChild as System.Xml.XmlElement;
				while(pElement!=null)
				{
					if(pElement.Name!="Country")
					{
						pElement=pElement.NextSibling as System.Xml.XmlElement;
						continue;
					}

					pCountry=pElement;

					string sCountry=CXml.XmlToObj(typeof(string),pCountry.Attributes["sCountry"].Value) as string;
					pTable[sCountry]=true;

					pElement=pElement.NextSibling as System.Xml.XmlElement;
				}

				//read new countries from file

				if(File.Exists(CManager.m_sAppFolder+"/packets/Countries.xml"))
				{
					try
					{
						XmlDocument pDocument=new XmlDocument();
						// With XmlResolver set to null, loading does not fetch any external DTD or
						// entity the file refers to.
						pDocument.XmlResolver=null;
						pDocument.Load(CManager.m_sAppFolder+"/packets/Countries.xml");

						// The root is Countries; each Country carries sAlpha2 and a default
						// sTitle, and its Language children may carry a title per language.
						pElement=pDocument["Countries"].FirstChild as System.Xml.XmlElement;
						while(pElement!=null)
						{
							if(pElement.Name!="Country")
							{
								pElement=pElement.NextSibling as System.Xml.XmlElement;
								continue;
							}

							pCountry=pElement;

							sAlpha2=CXml.XmlToObj(typeof(string),pCountry.Attributes["sAlpha2"].Value) as string;
							sTitle=CXml.XmlToObj(typeof(string),pCountry.Attributes["sTitle"].Value) as string;

							// The default title is replaced by the sTitle of a Language whose
							// sAlpha2 equals the Manager sLanguage option; if several match, the
							// last one wins.
							pElement=pCountry.FirstChild as System.Xml.XmlElement;
							while(pElement!=null)
							{
								if(pElement.Name!="Language")
								{
									pElement=pElement.NextSibling as System.Xml.XmlElement;
									continue;
								}
								pLanguage=pElement;

								string sRegistryLanguage=CXml.XmlToObj(typeof(string),pLanguage.Attributes["sAlpha2"].Value) as string;
								if(sRegistryLanguage==CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["Manager"].GetAttribute("sLanguage")) as string)
									sTitle=CXml.XmlToObj(typeof(string),pLanguage.Attributes["sTitle"].Value) as string;

								pElement=pElement.NextSibling as System.Xml.XmlElement;
							}

							// Codes the server already lists are left out, so add mode offers only
							// new countries; each item keeps its XML element in m_pData.
							if(pTable[sAlpha2]==null)
							{
								CComboBoxItem pItem=new CComboBoxItem(sAlpha2,sTitle);
								pItem.m_pData=pCountry;
								m_pCountry.Items.Add(pItem);
							}

							// pElement was moved by the Language walk, so the next country is
							// taken from pCountry's sibling.
							pElement=pCountry.NextSibling as System.Xml.XmlElement;
						}
					}
					catch(Exception e)
					{
						// A file error shows a message and keeps whatever countries were added
						// before it; the rest of OnLoad still runs.
						CDebug.Show(CTranslator.Translate("WndAddCountry_4D24E925","Napaka pri branju iz datoteke Countries.xml.")+" ["+e.Message+"]",CDebug.Error);
					}
				}

				//add

				m_pCountry.Sorted=true;
				// Turning Sorted on sorts the items added so far; turning it off again lets the
				// placeholder go in at index 0 instead of being placed by sort order.
				m_pCountry.Sorted=false;
				// The placeholder has a null code, so leaving it selected makes Submit refuse to
				// save.
				m_pCountry.Items.Insert(0,new CComboBoxItem(null,CTranslator.Translate("WndAddCountry_4D24E415","Izberite državo")));
				m_pCountry.SelectedIndex=0;
				m_pCountry.Enabled=true;
			}
		}
		catch(Exception e)
		{
			sMessage=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report",sMessage);
			CDebug.Show(sMessage,CDebug.Error);
		}
	}

	public void OnShown(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			// Shown is raised after the form is first displayed, when focus can be set.
			m_pCountry.Focus();
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void OnValueChanged(Object pSender,EventArgs pArguments)
	{
		String sError = "";
		try
		{
			if(pSender==m_pCountry)
			{
				// In edit mode the combo is disabled, so changes raised while OnLoad fills it
				// leave the server's title alone.
				if(!m_pCountry.Enabled)
					return;

				// A null value, as the placeholder has, clears the title.
				if(m_pCountry.m_pValue==null)
				{
					m_pTitle.m_pValue=null;
					return;
				}

				CComboBoxItem pItem=m_pCountry.SelectedItem as CComboBoxItem;
				if(pItem==null)
				{
					m_pTitle.m_pValue=null;
					return;
				}

				// Otherwise the title box takes the selected item's m_sValue, replacing whatever
				// was typed.
				m_pTitle.m_pValue=pItem.m_sValue;
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	public void OnKeyDown(Object pSender,KeyEventArgs pArguments)
	{
		String sError = "";
		try
		{
			// The "potrdi" shortcut button reaches this handler as F12 through CWindow.OnSubmit.
			switch(pArguments.KeyCode)
			{
			case Keys.F12: Submit(); pArguments.Handled=true; break;
			// Setting DialogResult on a modal form closes it; Cancel makes the page skip its
			// reload.
			case Keys.Escape: DialogResult=DialogResult.Cancel; pArguments.Handled=true; break;
			}
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}

	/// <summary>
	/// Saves the country: AddCountry in add mode, UpdateCountry in edit mode, both with sCountry
	/// and sTitle. On success m_sCountry holds the saved code, so the caller can find the row, and
	/// the dialog closes with OK. On any failure the dialog stays open.
	/// </summary>
	public void Submit()
	{
		String sError = "";
		try
		{
			String sCountry=m_pCountry.m_pValue as string;
			String sTitle=m_pTitle.m_pValue as string;

			// An empty code blocks the save, which is the case while the placeholder is selected.
			if(sCountry==null || sCountry.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddCountry_COUNTRYEMPTY","Država ni izbrana."),CDebug.Error);
				m_pCountry.Focus();
				return;
			}
			// The title is trimmed and the trimmed text is what is sent: "  Austria " goes as
			// "Austria", while spaces alone count as empty. The code is not trimmed.
			if(sTitle!=null)
				sTitle=sTitle.Trim();
			if(sTitle==null || sTitle.Equals(""))
			{
				CDebug.Show(CTranslator.Translate("WndAddCountry_TITLEEMPTY","Naziv ni vnešen."),CDebug.Error);
				m_pTitle.Focus();
				return;
			}

			// The combo is enabled only in add mode, see OnLoad.
			String sCommand=(m_sCountry==null) ? "AddCountry" : "UpdateCountry";

			CCommunicationDocument pDocument2=new CCommunicationDocument();
			pDocument2["Packet"].AppendChild(pDocument2.CreateElement(sCommand));
			pDocument2["Packet"][sCommand].SetAttribute("sCountry",CXml.ObjToXml(sCountry));
			pDocument2["Packet"][sCommand].SetAttribute("sTitle",CXml.ObjToXml(sTitle));
			CCommunicationDocument pDocument3=CManager.Send(CManager.m_pSession,pDocument2,
				CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,
				true,false,true,false) as CCommunicationDocument;
			// Send has already reported the failure; the entered values stay for another try.
			if(pDocument3==null)
				return;

			// m_sCountry is set before DialogResult, because setting DialogResult closes the
			// dialog and the caller reads m_sCountry once ShowDialog returns.
			m_sCountry=sCountry;
			DialogResult=DialogResult.OK;
		}
		catch(Exception e)
		{
			sError=e.Message+"("+e.StackTrace+")"+"\n\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report",sError);
			CDebug.Show(sError,CDebug.Error);
		}
	}
}
