/*
 * Shows the group properties the service stores in a read-only grid and lets the user add, edit
 * and delete them, with the same layout and control flow as the groups page. One shared page comes
 * from Instance. InitializePage fetches GetGroupsProperties. Add and Update open the shared
 * CWndAddGroupProperty dialog and reload when it returns OK. Delete first fetches the property's
 * values, then sends one packet that deletes each value and then the property itself. F1, F2, the
 * toolbar buttons and a grid double-click lead to these methods, and key and toolbar input is
 * ignored unless this page is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <include file="XmlDocumentation.xml" path="default/class[@name='CPageGroupsProperties']/*"/>
class CPageGroupsProperties : CPage
{
	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pInstance']/*"/>
	public static CPageGroupsProperties m_pInstance;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pLayout']/*"/>
	public CPanel m_pLayout;

	/// <include file="XmlDocumentation.xml" path="default/field[@name='m_pDataGrid']/*"/>
	public CDataGridView m_pDataGrid;

	/// <include file="XmlDocumentation.xml" path="default/ctor[@name='CPageGroupsProperties']/*"/>
	public CPageGroupsProperties()
	{
		try
		{
			// Only the first construction builds the page and becomes the shared instance. A later
			// construction returns here with an empty object.
			if (m_pInstance != null) return;
			// Set before the controls are built, so a failure further down still leaves Instance
			// returning this object.
			m_pInstance = this;

			BackColor = Color.White;
			Text = CTranslator.Translate("PageGroupsProperties" + "_" + "52AAD36D", "Lastnosti");
			// The window manager's key event is shared by all pages; the page check in OnKeyDown
			// keeps this page from reacting while another page is shown.
			CWndManager.Instance.KeyDown += new KeyEventHandler(OnKeyDown);

			m_pLayout = new CPanel();
			m_pLayout.Initialize("<table>" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pDataGrid\"></td>" +
				"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			// The shortcut strip is stored in m_pShortcutsContainer and is not added to this
			// page's Controls.
			CPanel sc = new CPanel();
			sc.Initialize("<table bgcolor=\"#808080\">" +
				"<tr height=\"*\">" +
					"<td width=\"*\" id=\"pShortcuts\"></td>" +
				"</tr>" +
				"</table>");
			m_pShortcutsContainer = sc;

			FlowLayoutPanel pShortcuts_0 = new FlowLayoutPanel();
			pShortcuts_0.Dock = DockStyle.Fill;
			sc["pShortcuts"].Controls.Add(pShortcuts_0);

			// Labels for F1 and F2 only, the two keys OnKeyDown maps. Delete is available only as
			// a toolbar button.
			CWndManager.Instance.AddShortcutButton(pShortcuts_0, Keys.F1, CTranslator.Translate("PageGroupsProperties" + "_" + "52A9E204", "dodaj"));
			CWndManager.Instance.AddShortcutButton(pShortcuts_0, Keys.F2, CTranslator.Translate("PageGroupsProperties" + "_" + "52A9E205", "popravi"));

			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			// The grid is read-only. Properties change only through the dialog or Delete, and the
			// grid is reloaded afterwards.
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.DoubleClick += new EventHandler(OnDoubleClick);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn cID;
			CDataGridViewTextBoxColumn cCipher;
			CDataGridViewTextBoxColumn cTitle;

			// The hidden column is named iProperty, but InitializeDataGrid fills it from the
			// iGroupProperty attribute. SelectProperty, Update and Delete look the column up by
			// the name iProperty.
			cID = new CDataGridViewTextBoxColumn("iProperty", "iProperty", typeof(int));
			cID.Visible = false;
			m_pDataGrid.Columns.Add(cID);

			cCipher = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PageGroupsProperties" + "_" + "547C7F63", "Šifra"), typeof(string));
			cCipher.Width = 80;
			m_pDataGrid.Columns.Add(cCipher);

			cTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PageGroupsProperties" + "_" + "52A9E26B", "Lastnost"), typeof(string));
			cTitle.Width = 180;
			m_pDataGrid.Columns.Add(cTitle);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/property[@name='Instance']/*"/>
	public static CPageGroupsProperties Instance
	{
		get
		{
			try
			{
				// The constructor registers itself in m_pInstance, so the new object is not kept
				// here.
				if (m_pInstance == null) new CPageGroupsProperties();
			}
			catch (Exception oExc)
			{
				String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sErr);
				CDebug.Write(sErr);
				CDebug.SendMail("Debug report", sErr);
				CDebug.Show(sErr, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='InitializePage']/*"/>
	public override void InitializePage()
	{
		try
		{
			// The properties are fetched from the service every time the page is initialized.
			InitializeDataGrid();
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Fills the grid with every group property the service stores (GetGroupsProperties), sorted by title.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Emptied before the request, so the grid shows no rows if the request fails.
			m_pDataGrid.Rows.Clear();

			CCommunicationDocument pRequest = new CCommunicationDocument();
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsProperties"));
			// A null result, or a reply of another type, ends the method with the grid left empty.
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			if (pResult == null) return;

			System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
			// Visits the element children of Packet and stops at the first node that is not an
			// element. Only GroupProperty elements become rows.
			for (System.Xml.XmlElement pProperty = pResult["Packet"].FirstChild as System.Xml.XmlElement; pProperty != null; pProperty = pProperty.NextSibling as System.Xml.XmlElement)
			{
				if (pProperty.Name != "GroupProperty") continue;
				DataGridViewRow pRow = new DataGridViewRow();
				// Cells follow the column order: id as int, cipher, title. Changing the order of
				// the columns in the constructor requires the same change here.
				pRow.CreateCells(m_pDataGrid,
					CXml.XmlToObj(typeof(int), pProperty.GetAttribute("iGroupProperty")),
					CXml.XmlToObj(typeof(string), pProperty.GetAttribute("sCipher")) as string,
					CXml.XmlToObj(typeof(string), pProperty.GetAttribute("sTitle")) as string);
				aRows.Add(pRow);
			}
			// All rows are added at once and then sorted by title in ascending order, so the order
			// the service sends does not matter.
			m_pDataGrid.Rows.AddRange(aRows.ToArray());
			m_pDataGrid.Sort(m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Puts the current cell on the row of property iProperty, if the grid has it.
	/// </summary>
	public void SelectProperty(ValueType iProperty)
	{
		try
		{
			// A null id, for example from a dialog reply with no id, leaves the selection
			// unchanged.
			if (iProperty == null) return;
			// Linear search, first match wins. Equals on a boxed int matches only an int cell with
			// the same value, so the id must stay an int on both sides.
			for (int i = 0; i < m_pDataGrid.Rows.Count; i++)
				if (iProperty.Equals(m_pDataGrid.Rows[i].Cells["iProperty"].Value))
				{
					// Selecting the title cell makes that row the current row used by Update and
					// Delete.
					m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", i];
					break;
				}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	public void Add()
	{
		try
		{
			// A null id opens CWndAddGroupProperty for a new property; after saving it holds the new id.
			CWndAddGroupProperty.Instance.m_iProperty = null;
			// On OK the grid is reloaded and the row the dialog reports in m_iProperty becomes
			// current. Any other dialog result leaves the grid untouched.
			if (CWndAddGroupProperty.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				SelectProperty(CWndAddGroupProperty.Instance.m_iProperty);
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <summary>
	/// Declared with new, so this body runs through a CPageGroupsProperties reference, which is how
	/// the handlers in this class call it.
	/// </summary>
	public new void Update()
	{
		try
		{
			// Reads the hidden id of the current row. A missing row or an empty id shows the
			// message below and stops.
			ValueType iProperty = m_pDataGrid.CurrentRow == null ? null : m_pDataGrid.CurrentRow.Cells["iProperty"].Value as ValueType;
			if (iProperty == null)
			{
				CDebug.Show(CTranslator.Translate("PageGroupsProperties" + "_" + "PROPERTYNOTSELECTED", "Lastnost ni izbrana."), CDebug.Error);
				return;
			}
			// Passing a non-null id makes the shared dialog edit that property instead of creating
			// one.
			CWndAddGroupProperty.Instance.m_iProperty = iProperty;
			if (CWndAddGroupProperty.Instance.ShowDialog() == DialogResult.OK)
			{
				InitializeDataGrid();
				// The row is found again by id, because the reload and the sort by title can
				// change its index.
				SelectProperty(iProperty);
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	public void Delete()
	{
		try
		{
			ValueType iProperty = m_pDataGrid.CurrentRow == null ? null : m_pDataGrid.CurrentRow.Cells["iProperty"].Value as ValueType;
			if (iProperty == null)
			{
				CDebug.Show(CTranslator.Translate("PageGroupsProperties" + "_" + "PROPERTYNOTSELECTED", "Lastnost ni izbrana."), CDebug.Error);
				return;
			}
			// If the user declines, nothing is sent.
			if (!CDebug.Question(CTranslator.Translate("PageGroupsProperties" + "_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati lastnost?"), CDebug.Warning, false))
				return;

			// The property goes together with its values.
			CCommunicationDocument pRequest = new CCommunicationDocument();
			// The values query carries this property's id.
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetGroupsPropertiesValues"));
			pRequest["Packet"]["GetGroupsPropertiesValues"].SetAttribute("iGroupProperty", CXml.ObjToXml(iProperty));
			CCommunicationDocument pValues = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A null reply ends Delete before any delete is sent, so neither the values nor the
			// property are removed.
			if (pValues == null)
				return;

			// A fresh document, so the values query is not sent again together with the deletes.
			pRequest = new CCommunicationDocument();
			// One DeleteGroupPropertyValue per returned GroupPropertyValue. For example, values 11
			// and 12 produce two value deletes followed by one DeleteGroupProperty, all in the
			// same packet.
			for (System.Xml.XmlElement pValue = pValues["Packet"].FirstChild as System.Xml.XmlElement; pValue != null; pValue = pValue.NextSibling as System.Xml.XmlElement)
			{
				if (pValue.Name != "GroupPropertyValue") continue;
				System.Xml.XmlElement pDelete = pRequest.CreateElement("DeleteGroupPropertyValue");
				// The id text is copied exactly as received, with no conversion through XmlToObj
				// and ObjToXml.
				pDelete.SetAttribute("iGroupPropertyValue", pValue.GetAttribute("iGroupPropertyValue"));
				pRequest["Packet"].AppendChild(pDelete);
			}
			// Appended after every value delete, so the property element is always the last
			// element in the packet.
			System.Xml.XmlElement pDeleteProperty = pRequest.CreateElement("DeleteGroupProperty");
			pDeleteProperty.SetAttribute("iGroupProperty", CXml.ObjToXml(iProperty));
			pRequest["Packet"].AppendChild(pDeleteProperty);
			// A null reply ends here and the grid is not reloaded.
			if (CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) == null)
				return;

			// The index is taken before the reload and clamped after it. Deleting the only row
			// leaves 0 rows, so the check below skips selection. Deleting row 2 of 6 selects index
			// 2, which holds the row that followed it in title order if nothing else changed.
			int iIndex = m_pDataGrid.CurrentRow.Index;
			InitializeDataGrid();
			if (m_pDataGrid.Rows.Count > 0)
				m_pDataGrid.CurrentCell = m_pDataGrid["sTitle", Math.Min(iIndex, m_pDataGrid.Rows.Count - 1)];
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='InitializeButtons']/*"/>
	public override void InitializeButtons()
	{
		try
		{
			// The base setup runs first, then Add, Delete and Update are shown. A missing button
			// name throws and is reported by the catch.
			base.InitializeButtons();

			CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
			CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnKeyDown']/*"/>
	public void OnKeyDown(Object oSender, KeyEventArgs oEvtArgs)
	{
		try
		{
			// The event is shared with the other pages, so keys already handled, or keys that
			// arrive while another page is selected, are ignored.
			if (oEvtArgs.Handled == true || m_pParent == null || m_pParent.SelectedPage != this) return;
			switch (oEvtArgs.KeyCode)
			{
				case Keys.F1:
					Add();
					// Setting Handled stops other pages, which check Handled first, from acting on
					// the same key.
					oEvtArgs.Handled = true;
					break;
				case Keys.F2:
					Update();
					oEvtArgs.Handled = true;
					break;
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnSubmit']/*"/>
	public override void OnSubmit(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// Every page receives toolbar clicks, and only the selected page responds.
			if (m_pParent == null || m_pParent.SelectedPage != this) return;

			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
			{
				Add();
			}
			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
			{
				Delete();
			}
			if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
			{
				Update();
			}
			// The base handler always runs last, even for buttons that none of the three tests
			// match.
			base.OnSubmit(oSender, oEvtArgs);
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnValueChanged']/*"/>
	public void OnValueChanged(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='OnDoubleClick']/*"/>
	public void OnDoubleClick(Object oSender, EventArgs oEvtArgs)
	{
		try
		{
			// A double-click on the grid edits the current row, the same as F2.
			if (oSender == m_pDataGrid)
			{
				Update();
			}
		}
		catch (Exception oExc)
		{
			String sErr = oExc.Message + "(" + oExc.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sErr);
			CDebug.Write(sErr);
			CDebug.SendMail("Debug report", sErr);
			CDebug.Show(sErr, CDebug.Error);
		}
	}

	/// <include file="XmlDocumentation.xml" path="default/method[@name='Dispose(Boolean)']/*"/>
	protected override void Dispose(bool disposing)
	{
		// base.Dispose(true) runs in finally so it is reached even if the disposing block throws.
		if (disposing)
		{
			try
			{
				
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
