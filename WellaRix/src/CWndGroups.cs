/*
 * A dialog for choosing a group and, for each group property, one of its values. The constructor
 * builds a fixed layout: a group combo box, twenty hidden property rows each tied to a
 * TGroupProperty slot, and a status bar. OnLoad sends the server one request for groups,
 * properties and values, fills the combo boxes, shows only the rows it uses and sizes the window.
 * OnLoad reads the public fields m_iGroup, m_pProperties, m_bDisplayGroups and
 * m_pDisplayGroupsPropertires; Submit (F12) writes the choices back into m_iGroup and
 * m_pProperties, Escape aborts, and OnClosing resets the display settings. A single instance is
 * kept in m_pInstance and reached through Instance.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
partial class CWndGroups : CWindow
{
	/// <summary>
	/// Shared instance, assigned early in the constructor; any later construction returns before
	/// building a layout.
	/// </summary>
	public static CWndGroups m_pInstance;
	/// <summary>
	/// Not read in this class; OnClosing clears it to null.
	/// </summary>
	public ValueType m_iOfficeToLanguage;
	/// <summary>
	/// When false, OnLoad hides the group row and Submit leaves m_iGroup unchanged; OnClosing sets
	/// it back to true.
	/// </summary>
	public Boolean m_bDisplayGroups;
	/// <summary>
	/// Filter keyed by property id: when null every property gets a row, otherwise only ids mapped
	/// to true do; OnClosing clears it.
	/// </summary>
	public Dictionary<Int32, Boolean> m_pDisplayGroupsPropertires;
	/// <summary>
	/// Group id preselected by OnLoad and replaced by Submit; an id matching no entry selects the
	/// empty first entry.
	/// </summary>
	public ValueType m_iGroup;
	/// <summary>
	/// Property id to value id, read by OnLoad to preselect values and replaced by Submit with a
	/// new dictionary.
	/// </summary>
	public Dictionary<Int32, Int32> m_pProperties;
	public CPanel m_pLayout;
	public CPanel m_pItemsData;
	public CButton m_pSubmit;
	public CComboBox m_pGroup;
	/// <summary>
	/// Group id to its XML element, rebuilt on each load; if an id repeats, the last element wins.
	/// </summary>
	public readonly Dictionary<Int32, XmlElement> m_pGroups = new Dictionary<Int32, XmlElement>();
	/// <summary>
	/// Row index 0 to 19 mapped to its slot, filled once by the constructor and reused by every
	/// OnLoad.
	/// </summary>
	public readonly Dictionary<Int32, TGroupProperty> m_pGroupProperties = new Dictionary<Int32, TGroupProperty>();
	public CWndGroups()
	{
		// Number of property rows; OnLoad skips any properties beyond this count.
		const Int32 MAX_PROPERTIES = 20;
		// Set true on every path that reaches its end, the caught-exception path included; it
		// stays false only if the catch block itself throws, and then finally disposes the window.
		Boolean bInitializing = false;

		try {
			Int32		i;
			TGroupProperty	pProperty;

			// A second construction keeps the first instance and leaves this object without a
			// layout.
			if (m_pInstance != null) {
				bInitializing		= true;
				return;
			 }

			m_pInstance		= this;


			Size		= new Size(360, 220);
			Text		= CTranslator.Translate("WndGroups" + "_" + "4D52885E", "Izberite skupino");//@Groups
			Load		+= OnLoad;
			Shown		+= OnShown;

			KeyDown		+= OnKeyDown;
			Closing		+= OnClosing;

			m_bDisplayGroups	= true;

			m_pLayout	= new CPanel();
			{
				StringBuilder pLayout		= new StringBuilder();

				// The outer table holds a content cell and a 30px status row; the inner table
				// starts with the group row, hidden by display: none until OnLoad sets its
				// visibility.
				pLayout.Append("<table>" +
					"<tr height=\"*\">" +
						"<td width=\"*\" style=\"border-right: 1px solid #efefef; padding: 1px\">"
						+ "<table>" +
							"<tr height=\"*\" style=\"border-bottom: 1px solid #efefef\">" +
								"<td width=\"*\" style=\"padding: 2px;\">" +
									"<table cellspacing=\"1px\">" +
										"<tr height=\"22px\" style=\"display: none\" " +
											"id=\"pGroupContainer\">" +
											"<td width=\"120px\">" + CTranslator.Translate("WndGroups" + "_" + "4D421E5C", "Skupina") +//@Group
											"</td>" +
											"<td width=\"200px\" " +
												"id=\"pGroup\">" +
											"</td>" +
										"</tr>");

				// Each slot i gets a container row, a title cell and a value cell whose ids carry
				// [i]; the lookups in the slot loop below build the same strings, so both must
				// match exactly.
				for (i = 0; i < MAX_PROPERTIES; ++i) {
					pLayout.Append("<tr height=\"22px\" style=\"display: none\" " +
										"id=\"pGroupPropertyContainer["	+	(Int32)i	+	"]\">" +
										"<td width=\"120px\" " +
											"id=\"pGroupProperty["	+	(Int32)i	+	"]\">" +
										"</td>" +
										"<td width=\"200px\" " +
											"id=\"pGroupPropertyValue["	+	(Int32)i	+	"]\">" +
										"</td>" +
									"</tr>");
				}

				pLayout.Append("</table>" +
							"</td>" +
						"</tr>" +
					"</table>" +
				"</td>" +
			"</tr>" +
			"<tr height=\"30px\" " +
				"id=\"pStatus\">" +
				"<td width=\"*\" " +
					"bgcolor=\"#808080\" style=\"padding: 2px\">" +
					"<table bgcolor=\"#808080\">" +
						"<tr height=\"*\">" +
							"<td width=\"*\" " +
								"style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" " +
								"id=\"pShortcuts\">" +
							"</td>" +
						"</tr>" +
					"</table>" +
				"</td>" +
			"</tr>" +
		"</table>");

				// After Initialize, the cells are reached by their id through the m_pLayout
				// indexer, as the lines below do.
				m_pLayout.Initialize(pLayout.ToString());
			 }

			Controls.Add(m_pLayout);

			{
				// Status bar split in two: the cancel shortcut flows left to right on the left,
				// the submit shortcut right to left on the right.
				CPanel pStatusLayout	= new CPanel();

				pStatusLayout.Initialize("<table bgcolor=\"#808080\">" +
					"<tr height=\"*\">" +
						"<td width=\"*\" " +
							"id=\"pShortcutsLeft\">" +
						"</td>" +
						"<td width=\"200px\" " +
							"id=\"pShortcutsRight\">" +
						"</td>" +
					"</tr>" +
				"</table>");
				m_pLayout["pShortcuts"].Controls.Add(pStatusLayout);

				FlowLayoutPanel pPanel					= new FlowLayoutPanel();

				pPanel.Dock		= DockStyle.Fill;
				pStatusLayout["pShortcutsLeft"].Controls.Add(pPanel);
				// The keys themselves are acted on in OnKeyDown: Escape aborts and F12 submits.
				AddShortcutButton(pPanel, Keys.Escape,	CTranslator.Translate("WndGroups" + "_" + "CANCELLOWER", "prekliči"));//@cancel

				FlowLayoutPanel pPanelRight				= new FlowLayoutPanel();

				pPanelRight.Dock			= DockStyle.Fill;
				pPanelRight.FlowDirection	= FlowDirection.RightToLeft;

				pStatusLayout["pShortcutsRight"].Controls.Add(pPanelRight);
				m_pSubmit	= AddShortcutButton(pPanelRight, Keys.F12,	CTranslator.Translate("WndGroups" + "_" + "SUBMITLOWER", "potrdi"));//@confirm
			 }

			m_pGroup		= new CComboBox();
			m_pGroup.ValueChanged	+= OnValueChanged;
			m_pLayout["pGroup"].Controls.Add(m_pGroup);

			// For each row, a value combo box goes into its value cell, and a slot records the row
			// container, the title label and the combo box.
			for (i = 0; i < MAX_PROPERTIES; ++i) {
				CComboBox	pValue	= new CComboBox();
				m_pLayout["pGroupPropertyValue[" + i + "]"].Controls.Add(pValue);
				pValue.ValueChanged	+= OnValueChanged;

				pProperty					= new TGroupProperty();
				// A null m_iProperty marks a free slot; Submit skips such slots.
				pProperty.m_iProperty		= null;
				pProperty.m_pXmlProperty	= null;

				pProperty.m_pContainer		= m_pLayout["pGroupPropertyContainer[" + i + "]"];
				pProperty.m_pTitle			= m_pLayout["pGroupProperty[" + i + "]"].Label;
				pProperty.m_pValue			= pValue;

				m_pGroupProperties[i]		= pProperty;
			 }

			bInitializing		= true;
		 } catch (Exception pException) {
			// Error report: message and exception trace plus the current stack, sent to debug
			// output, written, mailed and shown.
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);

			bInitializing		= true;
		 } finally {
			if (!bInitializing) {
				base.Dispose(true);
			 }
		 }
	}
	/// <summary>
	/// Called from Dispose(true); its try block is empty.
	/// </summary>
	void Destroy()
	{
		try {
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	/// <summary>
	/// Creates the window on first use; because the constructor assigns m_pInstance itself, the
	/// assignment here stores the same object.
	/// </summary>
	public static CWndGroups Instance {
		get {
			try {
				if (m_pInstance == null) {
					m_pInstance = new CWndGroups();
				 }
			 } catch (Exception pException) {
				String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug(sText);
				CDebug.Write(sText);
				CDebug.SendMail("Debug report", sText);
				CDebug.Show(sText, CDebug.Error);
			 }

			return m_pInstance;
		 }
	}

	/// <summary>
	/// Fills the dialog: the group list (when m_bDisplayGroups) with m_iGroup selected, and one row
	/// per group property (only those m_pDisplayGroupsPropertires marks true, when it is set), each
	/// with its values and the value from m_pProperties selected.
	/// </summary>
	public void OnLoad(Object pSender, EventArgs pArgs)
	{
		try {
			Int32		i;

			// Clearing the combo box and the group map keeps repeated loads from piling up old
			// entries.
			m_pLayout["pGroupContainer"].m_bVisible		= m_bDisplayGroups;
			m_pGroup.Items.Clear();
			m_pGroups.Clear();

			// A single packet carries all three queries, so one round trip fetches groups,
			// properties and values.
			CCommunicationDocument	pRequest	= new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroups"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsProperties"));
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsPropertiesValues"));
			CCommunicationDocument	pResult		= CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// With no reply the dialog closes with Abort and the rows keep their earlier state.
			if (pResult == null) {
				DialogResult	= DialogResult.Abort;
				return;
			 }

			List<XmlElement>	aProperties	= new List<XmlElement>();
			List<XmlElement>	aValues		= new List<XmlElement>();
			List<CComboBoxItem>	aGroups		= new List<CComboBoxItem>();
			for (XmlElement pElement = pResult["Packet"].FirstChild as XmlElement; pElement != null; pElement = pElement.NextSibling as XmlElement) {
				if (pElement.Name == "Group") {
					// A group whose iGroup yields null from XmlToObj is left out of both the map
					// and the list.
					object	iGroup	= CXml.XmlToObj(typeof(Int32), pElement.GetAttribute("iGroup"));
					if (iGroup == null) continue;
					m_pGroups[(Int32)iGroup]	= pElement;
					aGroups.Add(new CComboBoxItem(iGroup, pElement.GetAttribute("sTitle")));
				 }
				if (pElement.Name == "GroupProperty") aProperties.Add(pElement);
				if (pElement.Name == "GroupPropertyValue") aValues.Add(pElement);
			 }
			// Groups are sorted by their m_sValue and properties by sTitle, both with
			// current-culture comparison, so combo order does not follow server order.
			aGroups.Sort(delegate(CComboBoxItem pA, CComboBoxItem pB) { return String.Compare(pA.m_sValue, pB.m_sValue, StringComparison.CurrentCulture); });
			aProperties.Sort(delegate(XmlElement pA, XmlElement pB) { return String.Compare(pA.GetAttribute("sTitle"), pB.GetAttribute("sTitle"), StringComparison.CurrentCulture); });

			// Index 0 is an empty entry with a null value, meaning no group; when m_iGroup matches
			// nothing, the next lines fall back to it.
			m_pGroup.Items.Add(new CComboBoxItem(null, ""));
			foreach (CComboBoxItem pItem in aGroups) m_pGroup.Items.Add(pItem);
			m_pGroup.m_pValue	= m_iGroup;
			if (m_pGroup.SelectedIndex < 0) m_pGroup.SelectedIndex = 0;

			// Each shown property takes the next free row; the rows left over stay hidden.
			i	= 0;
			foreach (XmlElement pXmlProperty in aProperties) {
				object	iProperty	= CXml.XmlToObj(typeof(Int32), pXmlProperty.GetAttribute("iGroupProperty"));
				// Once i reaches 20 the slot lookup fails, so with 25 properties only the first 20
				// after sorting get rows.
				if (iProperty == null || !m_pGroupProperties.ContainsKey(i)) continue;
				// For example, with the filter {5: true, 7: false}, property 5 is shown while 7,
				// and any id missing from the filter, is skipped without using a row.
				if (m_pDisplayGroupsPropertires != null && (!m_pDisplayGroupsPropertires.ContainsKey((Int32)iProperty) || !m_pDisplayGroupsPropertires[(Int32)iProperty])) continue;

				TGroupProperty	pProperty	= m_pGroupProperties[i];
				pProperty.m_iProperty		= (Int32)iProperty;
				pProperty.m_pXmlProperty	= pXmlProperty;
				pProperty.m_pTitle.Text		= pXmlProperty.GetAttribute("sTitle");
				pProperty.m_pValue.Items.Clear();
				pProperty.m_pValue.Items.Add(new CComboBoxItem(null, ""));
				List<CComboBoxItem>	aItems	= new List<CComboBoxItem>();
				// Values are matched to the property by iGroupProperty; a value whose id does not
				// parse fails the Int32 test and is dropped.
				foreach (XmlElement pValue in aValues)
					if (CXml.XmlToObj(typeof(Int32), pValue.GetAttribute("iGroupProperty")) is Int32 && (Int32)CXml.XmlToObj(typeof(Int32), pValue.GetAttribute("iGroupProperty")) == (Int32)iProperty) {
						object	iValue	= CXml.XmlToObj(typeof(Int32), pValue.GetAttribute("iGroupPropertyValue"));
						if (iValue != null) aItems.Add(new CComboBoxItem(iValue, pValue.GetAttribute("sTitle")));
					 }
				aItems.Sort(delegate(CComboBoxItem pA, CComboBoxItem pB) { return String.Compare(pA.m_sValue, pB.m_sValue, StringComparison.CurrentCulture); });
				foreach (CComboBoxItem pItem in aItems) pProperty.m_pValue.Items.Add(pItem);
				// Preselects the caller's value; when there is none or it matches nothing, the
				// empty entry is selected.
				if (m_pProperties != null && m_pProperties.ContainsKey((Int32)iProperty))
					pProperty.m_pValue.m_pValue	= m_pProperties[(Int32)iProperty];
				else
					pProperty.m_pValue.m_pValue	= null;
				if (pProperty.m_pValue.SelectedIndex < 0) pProperty.m_pValue.SelectedIndex = 0;
				pProperty.m_pContainer.m_bVisible	= true;
				++i;
			 }
			// Rows for sizing: e.g. 3 properties plus the group row gives 4, so the height is
			// max(220, 120 + 96) = 220; 7 rows give 288.
			Int32	iRows	= i + (m_bDisplayGroups ? 1 : 0);
			// Unused slots are hidden and cleared, so a property from an earlier load does not
			// reach Submit.
			for (; m_pGroupProperties.ContainsKey(i); ++i) {
				m_pGroupProperties[i].m_iProperty		= null;
				m_pGroupProperties[i].m_pXmlProperty	= null;
				m_pGroupProperties[i].m_pContainer.m_bVisible	= false;
			 }

			// The window grows with the rows it shows.
			Height		= Math.Max(220, 120 + 24 * iRows);
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	/// <summary>
	/// Takes the chosen group into m_iGroup and the chosen values into m_pProperties (property id
	/// to value id, only properties with a value) and closes with OK.
	/// </summary>
	public void Submit()
	{
		try {
			if (m_bDisplayGroups) {
				// The empty entry has a null value, so choosing it stores null in m_iGroup.
				m_iGroup	= m_pGroup.m_pValue as ValueType;
			 }
			m_pProperties	= new Dictionary<Int32, Int32>();
			foreach (TGroupProperty pProperty in m_pGroupProperties.Values) {
				if (pProperty.m_iProperty == null) continue;
				object	iValue	= pProperty.m_pValue.m_pValue;
				// Only Int32 values are kept, so properties left on the empty entry are absent
				// from the result.
				if (iValue is Int32) m_pProperties[(Int32)pProperty.m_iProperty]	= (Int32)iValue;
			 }
			DialogResult	= DialogResult.OK;
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	public void OnKeyDown(Object pSender, KeyEventArgs pArgs)
	{
		try {
			// Other keys fall through without being marked handled.
			switch (pArgs.KeyCode) {
				case Keys.Escape:
					DialogResult	= DialogResult.Abort;
					pArgs.Handled	= true;
					break;
				case Keys.F12:
					Submit();
					pArgs.Handled	= true;
					break;
			}
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	public void OnShown(Object pSender, EventArgs pArgs)
	{
		try {
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	public void OnValueChanged(Object pSender, EventArgs pArgs)
	{
		try {
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	public void OnKeyUp(Object pSender, KeyEventArgs pArgs)
	{
		try {
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	public void OnClosing(Object pSender, System.ComponentModel.CancelEventArgs pArgs)
	{
		try {
			// Only display settings are reset; m_iGroup and m_pProperties survive closing so the
			// caller can read the result.
			m_iOfficeToLanguage		= null;
			m_bDisplayGroups		= true;
			m_pDisplayGroupsPropertires	= null;
		 } catch (Exception pException) {
			String		sText		= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

			CDebug.Debug(sText);
			CDebug.Write(sText);
			CDebug.SendMail("Debug report", sText);
			CDebug.Show(sText, CDebug.Error);
		 }
	}
	/// <summary>
	/// When disposing, the finally block ensures base cleanup runs even if Destroy throws.
	/// </summary>
	protected override void Dispose(Boolean bDisposing)
	{
		if (bDisposing) {
			try {
				Destroy();
			 } finally {
				base.Dispose(true);
			 }
		 } else {
			base.Dispose(false);
		 }
	}

  /// <summary>
  /// One property row: the property it holds, its XML element, the row container, the title label
  /// and the value combo box.
  /// </summary>
  public class TGroupProperty
  {
    public ValueType m_iProperty;
    public XmlElement m_pXmlProperty;
    public CPanel.Element m_pContainer;
    public Label m_pTitle;
    public CComboBox m_pValue;

  }
}
