/*
 * Shows stock amounts per storage for one item (m_iItem) and/or a set of items (m_pItems keys),
 * using one request that fetches storages, item data and stock together. OnLoad opens the progress
 * window and builds the grid, and OnShown hides it. OnClosing clears the inputs, so a caller sets
 * m_iItem, m_pItems and m_bItemsInRows on the single Instance before each showing. m_bItemsInRows
 * picks the layout: items as rows and storages as columns, or the reverse. Each stock column is
 * named iStock[id] and is rebuilt on every load.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using Microsoft.Win32;


/// <summary>
/// Povzetek za CWndStock.
/// </summary>
partial class CWndStock : CWindow
{
    /// <summary>
    /// The one set-up window: the first constructor run stores itself here and Instance returns it,
    /// while any later construction returns early with no controls.
    /// </summary>
    public static CWndStock m_pInstance;

    /// <summary>
    /// Boxed item id placed first in the item list; null means no single item is given.
    /// </summary>
    public ValueType m_iItem;
    /// <summary>
    /// Only the keys are used, as further item ids, and a key equal to m_iItem is not listed twice.
    /// </summary>
    public Hashtable m_pItems;
    /// <summary>
    /// True gives one row per item and one column per storage; false gives one row per storage and
    /// one column per item. OnClosing resets it to true.
    /// </summary>
    public bool m_bItemsInRows;

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;

    public CWndStock()
    {
		try
		{
			if (m_pInstance != null)
			{
				return;
			}

			m_pInstance = this;

			///
			/// me
			///
			Size = new System.Drawing.Size(700, 500);
			Text = null;
			Load += new EventHandler(OnLoad);
			Shown += new EventHandler(OnShown);
			KeyDown += new KeyEventHandler(OnKeyDown);
			// Closing runs OnClosing, which resets the inputs for the next showing.
			Closing += new System.ComponentModel.CancelEventHandler(OnClosing);

			///
			/// layout
			///
			m_pLayout = new CPanel();
			m_pLayout.Initialize(""
				+ "<table cellpadding=\"0\" cellspacing=\"0\">"
				+ "	<tr height=\"*\">"
				+ "		<td width=\"*\" id=\"pDataGrid\" valign=\"top\"></td>"
				+ "	</tr>"
				+ "	<tr height=\"30px\" id=\"pStatus\">"
				+ "		<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"
				+ "			<table bgcolor=\"#808080\">"
				+ "				<tr height=\"*\">"
				+ "					<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"
				+ "				</tr>"
				+ "			</table>"
				+ "		</td>"
				+ "	</tr>"
				+ "</table>");
			Controls.Add(m_pLayout);

			///
			/// shortcuts
			///
			CPanel pButtons = new CPanel();
			pButtons.Initialize(""
				+ "<table bgcolor=\"#808080\">"
				+ "	<tr height=\"*\">"
				+ "		<td width=\"*\" id=\"pShortcutsLeft\"></td>"
				+ "		<td width=\"200px\" id=\"pShortcutsRight\"></td>"
				+ "	</tr>"
				+ "</table>");
			m_pLayout["pShortcuts"].Controls.Add(pButtons);

			FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
			pShortcutsLeft.Dock = DockStyle.Fill;
			pButtons["pShortcutsLeft"].Controls.Add(pShortcutsLeft);

			FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
			pShortcutsRight.Dock = DockStyle.Fill;
			pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
			pButtons["pShortcutsRight"].Controls.Add(pShortcutsRight);

			/// pShortcutsLeft
			AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndStock" + "_" + "4DF5FF99", "zapri"));

			///
			/// grids
			///
			m_pDataGrid = new CDataGridView();
			m_pDataGrid.AllowUserToAddRows = false;
			m_pDataGrid.AllowUserToDeleteRows = false;
			m_pDataGrid.AllowUserToResizeRows = false;
			m_pDataGrid.ReadOnly = true;
			m_pDataGrid.m_bSummary = true;
			m_pDataGrid.MultiSelect = true;
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			CDataGridViewTextBoxColumn piItem = new CDataGridViewTextBoxColumn(
				"iItem", "iItem", typeof(int), null);
			piItem.Visible = false;
			// In WinForms, freezing a column also freezes those to its left, so the hidden iItem
			// and sCipher stay in place while the stock columns scroll sideways.
			piItem.Frozen = true;
			m_pDataGrid.Columns.Add(piItem);

			CDataGridViewTextBoxColumn psCipher = new CDataGridViewTextBoxColumn(
				"sCipher", CTranslator.Translate("WndStock" + "_" + "CIPHER", "Šifra"), typeof(string), null);
			psCipher.m_bMarked = true;
			psCipher.Width = 100;
			psCipher.m_bSortable = true;
			psCipher.Frozen = true;
			m_pDataGrid.Columns.Add(psCipher);

			CDataGridViewTextBoxColumn psTitle = new CDataGridViewTextBoxColumn(
				"sTitle", CTranslator.Translate("WndStock" + "_" + "4BBF25C0", "Naziv"), typeof(string), null);
			psTitle.Width = 120;
			psTitle.m_bSortable = true;
			m_pDataGrid.Columns.Add(psTitle);
		}
		catch (Exception e)
		{
			// The report joins the exception message, its stack trace and Environment.StackTrace,
			// then goes to all four CDebug outputs. Every method here except Dispose catches and
			// reports in this same way.
			string sMessage = e.Message
				+ "(" + e.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

    /// <summary>
    /// Safe getter/setter for Instance
    /// </summary>
    public static CWndStock Instance
    {
        get
        {
			try
			{
				// Creates the window on first use; the constructor stores itself in m_pInstance
				// before any step that could fail.
				if (m_pInstance == null)
				{
					m_pInstance = new CWndStock();
				}
			}
			catch (Exception e)
			{
				string sMessage = e.Message
					+ "(" + e.StackTrace
					+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
					;

				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}

            return m_pInstance;
        }
    }

	public void OnKeyDown(Object oSender, KeyEventArgs e)
	{
		try
		{
			switch (e.KeyCode)
			{
			case Keys.Escape:
				{
					// Abort closes a modally shown form, and OnClosing then clears the inputs.
					DialogResult = DialogResult.Abort;
	                e.Handled = true;
				}
				break;

			default:
				break;
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    public void OnLoad(Object sender, EventArgs e)
    {
		try
		{
			// The progress window opened here stays up through the blocking request in
			// InitializeDataGrid and is hidden in OnShown.
			CWndProgress.Show();

			InitializeDataGrid();
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

	/// <summary>
	/// Fills the grid with the stock of m_iItem (or of every item keyed in m_pItems) in each storage
	/// (GetStorages, GetStock{iItem} -> Stock{iStorage, iAmount}). With m_bItemsInRows each item is
	/// a row and each storage a column; otherwise each storage is a row and each item a column.
	/// </summary>
	public void InitializeDataGrid()
	{
		try
		{
			// Rows and the previous stock columns are removed before the request, so a failed
			// request leaves an empty grid with only the fixed columns.
			m_pDataGrid.Rows.Clear();
			// the columns of the previous showing's storages or items go
			for (int i = m_pDataGrid.Columns.Count - 1; i >= 0; i--)
			{
				// Walks backwards so that RemoveAt does not shift a column that is still to be
				// checked.
				if (m_pDataGrid.Columns[i].Name.StartsWith("iStock["))
				{
					m_pDataGrid.Columns.RemoveAt(i);
				}
			}

			ArrayList aItems = new ArrayList();
			// m_iItem comes first, then each m_pItems key not already listed (ArrayList.Contains
			// compares with Equals, so two boxed 12s match). This order sets the order of the item
			// columns or rows.
			if (m_iItem != null)
			{
				aItems.Add(m_iItem);
			}
			if (m_pItems != null)
			{
				foreach (object iItem in m_pItems.Keys)
				{
					if (!aItems.Contains(iItem))
					{
						aItems.Add(iItem);
					}
				}
			}

			CCommunicationDocument pRequest = new CCommunicationDocument();
			// One packet carries a GetStorages plus a GetItems and a GetStock element per item, so
			// the whole grid takes one round trip. GetItems asks in the current region and
			// registry language.
			pRequest["Packet"].AppendChild(pRequest.CreateElement("GetStorages"));
			foreach (object iItem in aItems)
			{
				System.Xml.XmlElement pGetItems = pRequest.CreateElement("GetItems");
				pGetItems.SetAttribute("iItem", CXml.ObjToXml(iItem));
				pGetItems.SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
				pGetItems.SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
				pGetItems.SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
				pGetItems.SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
				pRequest["Packet"].AppendChild(pGetItems);
				System.Xml.XmlElement pGetStock = pRequest.CreateElement("GetStock");
				pGetStock.SetAttribute("iItem", CXml.ObjToXml(iItem));
				pRequest["Packet"].AppendChild(pGetStock);
			}
			CCommunicationDocument pResult = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
			// A null reply returns before any stock column or row is built.
			if (pResult == null)
			{
				return;
			}

			ArrayList aStorages = new ArrayList();
			Hashtable pItems = new Hashtable();
			Hashtable pAmounts = new Hashtable();
			foreach (System.Xml.XmlNode pNode in pResult["Packet"].ChildNodes)
			{
				System.Xml.XmlElement pElement = pNode as System.Xml.XmlElement;
				if (pElement == null)
				{
					continue;
				}
				if (pElement.Name == "Storage")
				{
					aStorages.Add(pElement);
				}
				if (pElement.Name == "Item")
				{
					// Items are keyed by their id parsed as int, so later lookups with ids from
					// aItems match only when those ids are boxed ints too.
					pItems[CXml.XmlToObj(typeof(int), pElement.GetAttribute("iItem"))] = pElement;
				}
				if (pElement.Name == "Stock")
				{
					// several rows of one item and storage add up
					string sKey = pElement.GetAttribute("iItem") + "/" + pElement.GetAttribute("iStorage");
					// A missing iAmount attribute counts as 0. Two Stock elements for item 12 in
					// storage 3 holding 4 and 1.5 make pAmounts["12/3"] = 5.5.
					decimal iAmount = pElement.GetAttribute("iAmount") == "" ? 0 : (decimal)CXml.XmlToObj(typeof(decimal), pElement.GetAttribute("iAmount"));
					pAmounts[sKey] = (pAmounts[sKey] == null ? 0 : (decimal)pAmounts[sKey]) + iAmount;
				}
			}

			ArrayList aColumns = m_bItemsInRows ? aStorages : aItems;
			foreach (object pColumn in aColumns)
			{
				string sName;
				string sTitle;
				if (m_bItemsInRows)
				{
					System.Xml.XmlElement pStorage = (System.Xml.XmlElement)pColumn;
					sName = "iStock[" + pStorage.GetAttribute("iStorage") + "]";
					sTitle = pStorage.GetAttribute("sTitle");
				}
				else
				{
					System.Xml.XmlElement pItem = pItems[pColumn] as System.Xml.XmlElement;
					sName = "iStock[" + CXml.ObjToXml(pColumn) + "]";
					// An item with no Item element in the reply is headed by its id text instead
					// of its cipher.
					sTitle = pItem == null ? CXml.ObjToXml(pColumn) : pItem.GetAttribute("sCipher");
				}
				// As a .NET format, N4 shows four decimals with group separators, for example
				// 1234.5 as 1,234.5000 in an English culture.
				CDataGridViewTextBoxColumn pStockColumn = new CDataGridViewTextBoxColumn(sName, sTitle, typeof(decimal), "N4");
				pStockColumn.Width = 90;
				pStockColumn.m_bSortable = true;
				m_pDataGrid.Columns.Add(pStockColumn);
			}

			ArrayList aRows = m_bItemsInRows ? aItems : aStorages;
			foreach (object pRowSource in aRows)
			{
				DataGridViewRow pRow = new DataGridViewRow();
				// CreateCells builds one cell per current column, so every stock column must exist
				// before the rows are made.
				pRow.CreateCells(m_pDataGrid);
				if (m_bItemsInRows)
				{
					System.Xml.XmlElement pItem = pItems[pRowSource] as System.Xml.XmlElement;
					pRow.Cells[m_pDataGrid.Columns["iItem"].Index].Value = pRowSource;
					pRow.Cells[m_pDataGrid.Columns["sCipher"].Index].Value = pItem == null ? null : pItem.GetAttribute("sCipher");
					pRow.Cells[m_pDataGrid.Columns["sTitle"].Index].Value = pItem == null ? null : pItem.GetAttribute("sTitle");
					foreach (System.Xml.XmlElement pStorage in aStorages)
					{
						// The key is rebuilt with CXml.ObjToXml of the item, so it must match the
						// iItem text of the Stock element. A missing pair shows 0m, a decimal like
						// the column type.
						object iAmount = pAmounts[CXml.ObjToXml(pRowSource) + "/" + pStorage.GetAttribute("iStorage")];
						pRow.Cells[m_pDataGrid.Columns["iStock[" + pStorage.GetAttribute("iStorage") + "]"].Index].Value = iAmount == null ? 0m : iAmount;
					}
				}
				else
				{
					System.Xml.XmlElement pStorage = (System.Xml.XmlElement)pRowSource;
					// Storage rows reuse the cipher column for the storage's sId and leave the
					// iItem cell empty.
					pRow.Cells[m_pDataGrid.Columns["sCipher"].Index].Value = pStorage.GetAttribute("sId");
					pRow.Cells[m_pDataGrid.Columns["sTitle"].Index].Value = pStorage.GetAttribute("sTitle");
					foreach (object iItem in aItems)
					{
						object iAmount = pAmounts[CXml.ObjToXml(iItem) + "/" + pStorage.GetAttribute("iStorage")];
						pRow.Cells[m_pDataGrid.Columns["iStock[" + CXml.ObjToXml(iItem) + "]"].Index].Value = iAmount == null ? 0m : iAmount;
					}
				}
				m_pDataGrid.Rows.Add(pRow);
			}
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    public void OnShown(Object sender, EventArgs e)
    {
		try
		{
			// Hides the progress window opened in OnLoad now that the grid is built, then brings
			// this window to the front.
			CWndProgress.Hide();

			Activate();
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
    }

	public void OnClosing(Object sender, System.ComponentModel.CancelEventArgs e)
	{
		try
		{
			// Clears the inputs so the next showing of the shared instance lists nothing unless
			// the caller sets them again. After the first close the layout default is items in
			// rows, while a fresh instance starts with false.
			m_iItem = null;
			m_pItems = null;
			m_bItemsInRows = true;
		}
		catch (Exception e1)
		{
			string sMessage = e1.Message
				+ "(" + e1.StackTrace
				+ ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace
				;

			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    /// <summary>
    /// Izvede se ko upravitelj zahteva izpraznitev
    /// predmeta
    /// </summary>
    /// <param name="bDispose"></param>
    protected override void Dispose(bool bDispose)
    {
        // Both branches pass the flag on to the base Dispose; with true it runs in a finally, so
        // it happens whatever the try block does.
        if (bDispose)
        {
			try
			{
			}
			finally
			{
				// calls System.Windows.Forms.Form
				base.Dispose(true);
			}
        }
        else
        {
			// calls System.Windows.Forms.Form
			base.Dispose(false);
        }
    }
}
