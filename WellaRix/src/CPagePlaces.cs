/*
 * Shows the place registry as a read-only grid sorted by title, and lets the user add, edit and
 * delete places. One shared page object is kept in m_pInstance: Instance creates it and Dispose
 * releases it. InitializePage fetches every place with a GetPlaces request and rebuilds the rows.
 * Add and Update open the shared CWndAddPlace dialog and, on OK, reload the grid and reselect the
 * place by its hidden iPlace key. Delete sends DeletePlace, reloads, and selects the row that took
 * the deleted one's position. Keyboard shortcuts, toolbar buttons and grid double-clicks all lead
 * into these methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// Stran s prikazom prostorov v šifrantu prostorov.
partial class CPagePlaces : CPage
{
    // Reference na objekte.
    public static CPagePlaces m_pInstance;
    /// <summary>
    /// Single-cell layout whose pDataGrid cell hosts the grid; the constructor finds that cell by
    /// its id, so the markup id and the lookup must stay equal.
    /// </summary>
    public CPanel m_pLayout;
    /// <summary>
    /// Holds one row per place. Its column names (iPlace, sTitle, sCipher, sCustomText) are also
    /// the attribute names read from the reply and the cell keys that SelectPlace, Update and
    /// Delete look up, so renaming one means renaming all of them.
    /// </summary>
    public CDataGridView m_pDataGrid;

    // Konstruktor razreda.
    public CPagePlaces()
    {
        bool bDispose = false;

        try
        {
            // Če instanca obstaja vrni preko nje.
            if (CPagePlaces.m_pInstance != null)
            {
                // A second construction returns here with no controls built and leaves the
                // existing page as the shared one, so callers should go through Instance rather
                // than new.
                bDispose = true;
                return;
            }

            // Nastavi lastnosti instance.
            CPagePlaces.m_pInstance = this;

            this.BackColor = Color.White;
            this.Text = CTranslator.Translate("PagePlaces_" + "506BF655", "Prostori");

            // Dodaj osluševalce dogodkov.
            CWndManager.Instance.KeyDown += new KeyEventHandler(this.OnKeyDown);

            // Definiraj strukturo panela.
            this.m_pLayout = new CPanel();
            // One row and one column, both sized "*", so the grid cell fills the whole page.
            this.m_pLayout.Initialize(
                "<table>" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pDataGrid\"></td>" +
                "</tr>" +
                "</table>");

            // Nastavi vsebnike na stran.
            this.Controls.Add(this.m_pLayout);

            // Definiraj strukturo podatkovne tabele.
            this.m_pDataGrid = new CDataGridView();

            // Rows come only from InitializePage. With adding, deleting and in-place editing
            // turned off, every change goes through the dialog and a server request. AllCells row
            // sizing lets the multi-line custom text make its row taller.
            this.m_pDataGrid.AllowUserToAddRows = false;
            this.m_pDataGrid.AllowUserToDeleteRows = false;
            this.m_pDataGrid.AllowUserToResizeRows = false;
            this.m_pDataGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.m_pDataGrid.ReadOnly = true;

            // Dodaj osluševalce dogodkov.
            this.m_pDataGrid.DoubleClick += new EventHandler(this.OnDoubleClick);

            // The grid is placed by cell id, so "pDataGrid" here must match the id in the layout
            // markup above.
            this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);

            // Identifikator vrstice.
            CDataGridViewTextBoxColumn cPlaceColumn = new CDataGridViewTextBoxColumn("iPlace", "iPlace", typeof(int), null);
            // The key column is hidden but is read back by SelectPlace, Update and Delete. It must
            // stay the first column because InitializePage fills cells by position.
            cPlaceColumn.Visible = false;
            this.m_pDataGrid.Columns.Add(cPlaceColumn);

            // Naziv prostora.
            CDataGridViewTextBoxColumn cTitleColumn = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("PagePlaces_" + "506BF67A", "Naziv"), typeof(string), null);
            cTitleColumn.Width = 160;
            this.m_pDataGrid.Columns.Add(cTitleColumn);

            // Šifra.
            CDataGridViewTextBoxColumn cCipherColumn = new CDataGridViewTextBoxColumn("sCipher", CTranslator.Translate("PagePlaces_" + "506BF68C", "Šifra"), typeof(string), null);
            cCipherColumn.Width = 80;
            this.m_pDataGrid.Columns.Add(cCipherColumn);

            // Poljubno besedilo.
            CDataGridViewTextBoxColumn cCustomTextColumn = new CDataGridViewTextBoxColumn("sCustomText", CTranslator.Translate("PagePlaces_" + "506BF6B6", "Poljubno besedilo"), typeof(string), null);
            cCustomTextColumn.Width = 260;
            // m_bMultiLine on the custom text column works together with the AllCells row sizing
            // set above.
            cCustomTextColumn.m_bMultiLine = true;
            this.m_pDataGrid.Columns.Add(cCustomTextColumn);

            // Definiraj strukturo gumbov.
            CPanel pShortcutsContainer = new CPanel();
            // Gray bar for the shortcut buttons. Unlike m_pLayout, it is not added to this page's
            // Controls; it is only stored in m_pShortcutsContainer.
            pShortcutsContainer.Initialize(
                "<table bgcolor=\"#808080\">" + // Tabela gumbov.
                "<tr height=\"*\">" + // Vrstica gumbov.
                "<td width=\"*\" id=\"pShortcuts\"></td>" + // Vsebnik gumbov.
                "</tr>" +
                "</table>");

            // Nastavi vsebnike na stran.
            this.m_pShortcutsContainer = pShortcutsContainer;

            // The flow panel fills the bar, so the F1 and F2 buttons line up in the order they are
            // added.
            FlowLayoutPanel pShortcuts = new FlowLayoutPanel();
            pShortcuts.Dock = DockStyle.Fill;
            pShortcutsContainer["pShortcuts"].Controls.Add(pShortcuts);

            // Dodaj gumb za dodajanje prostora.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F1, CTranslator.Translate("PagePlaces_" + "ADDLOWER", "dodaj"));

            // Dodaj gumb za spreminjanje prostora.
            CWndManager.Instance.AddShortcutButton(pShortcuts, Keys.F2, CTranslator.Translate("PagePlaces_" + "UPDATELOWER", "popravi"));

            bDispose = true;
        }
        catch (Exception e)
        {
            // Every catch in this class builds the same report: the exception message and its own
            // stack trace, followed by the current call stack. The report is logged, written,
            // mailed and shown as an error. The exception is then swallowed, so the caller carries
            // on as if the call had returned normally.
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);

            bDispose = true;
        }
        finally
        {
            if (!bDispose)
                base.Dispose(true);
        }
    }

    // Destruktor razreda.
    private void Destroy()
    {
        try
        {
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda vrne/ustvari instanco (singleton).
    public static CPagePlaces Instance
    {
        get
        {
            try
            {
                // Builds the page on first access and returns the same object until Dispose clears
                // m_pInstance. The constructor has already stored itself, so this assignment sets
                // the same reference. m_pInstance is set before the controls are built, so if a
                // later construction step throws, the constructor's catch keeps the partly built
                // page as the shared instance.
                if (CPagePlaces.m_pInstance == null)
                    CPagePlaces.m_pInstance = new CPagePlaces();
            }
            catch (Exception e)
            {
                string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            // Vrni instanco.
            return CPagePlaces.m_pInstance;
        }
    }
    // Metoda inicializira (dodaja osluševalce na) gumbe v toolbaru.
    public override void InitializeButtons()
    {
        // After the base set-up, the three toolbar buttons are made visible. The names Add, Delete
        // and Update must match the controls OnSubmit compares against.
        try
        {
            // Inicializiraj gumbe.
            base.InitializeButtons();

            // Nastavi gumbe, ki so uporabljeni glede na nastavitve.
            CWndManager.Instance.m_pToolbarButtons.Controls["Add"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Delete"].Show();
            CWndManager.Instance.m_pToolbarButtons.Controls["Update"].Show();
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda naloži prostore v tabelo.
    public override void InitializePage()
    {
        try
        {
            // Zahtevaj vse prostore.
            CCommunicationDocument pRequest = new CCommunicationDocument();
            // A single GetPlaces element with no attributes asks for every place.
            pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPlaces"));
            // The reply is converted with an as-cast, so a result of any other type also arrives
            // here as null.
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            // Send has already reported a failed request; the grid keeps what it showed.
            if (pReply == null)
                return;

            // Clearing the rows also drops the current cell. Add, Update and Delete set the
            // selection again after this method returns.
            this.m_pDataGrid.Rows.Clear();

            // Elements other than Place are skipped; rows are added in one batch.
            System.Collections.Generic.List<DataGridViewRow> aRows = new System.Collections.Generic.List<DataGridViewRow>();
            // Walks the direct children of Packet. Because of the as-cast, the loop ends at the
            // first child that is not an element, such as a text or comment node, and no Place
            // element after it is read.
            for (System.Xml.XmlElement pElement = pReply["Packet"].FirstChild as System.Xml.XmlElement; pElement != null; pElement = pElement.NextSibling as System.Xml.XmlElement)
            {
                if (pElement.Name != "Place")
                    continue;

                DataGridViewRow pRow = new DataGridViewRow();
                // Values are passed in column order with iPlace first. The key is converted to
                // int, so SelectPlace compares boxed ints. XmlElement.GetAttribute returns an
                // empty string for a missing attribute, and that string goes through the
                // conversion.
                pRow.CreateCells(this.m_pDataGrid,
                    CXml.XmlToObj(typeof(int), pElement.GetAttribute("iPlace")),
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCipher")) as string,
                    CXml.XmlToObj(typeof(string), pElement.GetAttribute("sCustomText")) as string);
                aRows.Add(pRow);
            }
            // AddRange inserts all rows in one call instead of one Add per place.
            this.m_pDataGrid.Rows.AddRange(aRows.ToArray());
            // After this sort, row indexes follow title order, not the order the server sent.
            // Delete relies on that order when it picks the row to select after reloading.
            this.m_pDataGrid.Sort(this.m_pDataGrid.Columns["sTitle"], System.ComponentModel.ListSortDirection.Ascending);
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda postavi izbiro na vrstico prostora iPlace.
    public void SelectPlace(ValueType iPlace)
    {
        try
        {
            // A null key, for example when the dialog left no key, returns without touching the
            // selection.
            if (iPlace == null)
                return;

            // Linear scan in which the first row whose hidden key equals iPlace becomes current.
            // Equals compares boxed values: a boxed int 12 matches a cell holding int 12, but a
            // long 12 does not. If nothing matches, the selection stays as it is.
            for (int i = 0; i < this.m_pDataGrid.Rows.Count; i++)
                if (iPlace.Equals(this.m_pDataGrid.Rows[i].Cells["iPlace"].Value))
                {
                    // The title cell is used because a hidden column cannot hold the current cell
                    // in a DataGridView.
                    this.m_pDataGrid.CurrentCell = this.m_pDataGrid["sTitle", i];
                    break;
                }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda dodaja prostor.
    public void Add()
    {
        try
        {
            // A null key opens the dialog empty; on save it holds the new place's key.
            CWndAddPlace.Instance.m_iPlace = null;
            // On OK the list is reloaded and the new place is selected by the key the dialog left
            // in m_iPlace. On Cancel the grid is left as it is.
            if (CWndAddPlace.Instance.ShowDialog() == DialogResult.OK)
            {
                this.InitializePage();
                this.SelectPlace(CWndAddPlace.Instance.m_iPlace);
            }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda spreminja prostor.
    public new void Update()
    {
        // Declared with new, so it hides the inherited Control.Update. Only calls made through a
        // CPagePlaces reference, as in OnKeyDown, OnSubmit and OnDoubleClick, reach this method.
        try
        {
            // With an empty grid or no current row, a message is shown and nothing else happens.
            if (this.m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PagePlaces_" + "NOTSELECTED", "Prostor ni izbran."), CDebug.Error);
                return;
            }
            // The key is read before the dialog opens because InitializePage replaces every row.
            // The same key reselects the edited place afterwards.
            ValueType iPlace = this.m_pDataGrid.CurrentRow.Cells["iPlace"].Value as ValueType;

            CWndAddPlace.Instance.m_iPlace = iPlace;
            if (CWndAddPlace.Instance.ShowDialog() == DialogResult.OK)
            {
                this.InitializePage();
                this.SelectPlace(iPlace);
            }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda briše prostor.
    public void Delete()
    {
        try
        {
            // Same current-row check as in Update.
            if (this.m_pDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("PagePlaces_" + "NOTSELECTED", "Prostor ni izbran."), CDebug.Error);
                return;
            }
            ValueType iPlace = this.m_pDataGrid.CurrentRow.Cells["iPlace"].Value as ValueType;

            // Answering no leaves the registry untouched.
            if (CDebug.Question(CTranslator.Translate("PagePlaces_" + "DELETEQUESTION", "Ali ste prepričani, da želite izbrisati prostor?"), CDebug.Warning, false) == false)
                return;

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].AppendChild(pRequest.CreateElement("DeletePlace"));
            // The key goes as the iPlace attribute of the DeletePlace element, written by
            // CXml.ObjToXml.
            pRequest["Packet"]["DeletePlace"].SetAttribute("iPlace", CXml.ObjToXml(iPlace));
            CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // When no reply comes back, the method stops here without reloading the grid.
            if (pReply == null)
                return;

            // The selection moves to the row that now stands where the deleted one was.
            int iIndex = this.m_pDataGrid.CurrentRow.Index;
            // The index is read before the reload. Example: with five rows, deleting the row at
            // index 2 reloads four rows, and index 2 is then the row that followed it. Deleting
            // the last row at index 4 gives Math.Min(4, 3) = 3, the new last row. If no rows
            // remain, nothing is selected.
            this.InitializePage();
            if (this.m_pDataGrid.Rows.Count > 0)
                this.m_pDataGrid.CurrentCell = this.m_pDataGrid["sTitle", Math.Min(iIndex, this.m_pDataGrid.Rows.Count - 1)];
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnKeyDown.
    public void OnKeyDown(object oSender, KeyEventArgs e)
    {
        try
        {
            // The handler is attached to the window manager, so it sees keys meant for any page.
            // It acts only while this page is its parent's selected page and the key is not
            // already handled. It marks F1 and F2 as handled so that no other handler repeats
            // them.
            if (e.Handled || this.m_pParent == null || this.m_pParent.SelectedPage != this)
                return;
            
			switch (e.KeyCode)
			{
                // Metoda dodaja prostor.
				case Keys.F1: this.Add(); e.Handled = true; break;

                // Metoda spreminja prostor.
				case Keys.F2: this.Update(); e.Handled = true; break;
			}
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravnava osluševalca dogodka OnSubmit.
    public override void OnSubmit(object oSender, EventArgs e)
    {
        try
        {
            // Toolbar clicks reach every page, so only the selected page reacts. Each button is
            // recognised by reference equality with the named toolbar control.
            if (this.m_pParent == null || this.m_pParent.SelectedPage != this)
                return;
            
			// Metoda dodaja prostor.
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Add"])
                this.Add();

			// Metoda briše prostor.
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Delete"])
                this.Delete();

			// Metoda spreminja prostor.
            if (oSender == CWndManager.Instance.m_pToolbarButtons.Controls["Update"])
                this.Update();

            // The base handler runs after this page's own handling, for every button, including
            // buttons this page ignores.
            base.OnSubmit(oSender, e);
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravanava dogodek dvojnega klika na tabeli.
    public void OnDoubleClick(object oSender, EventArgs e)
    {
        try
        {
            // Only a double-click raised by the grid opens the edit. It edits the current row, so
            // a double-click on an empty area edits whichever row is current, or shows the
            // no-selection message.
            if (oSender == this.m_pDataGrid)
                this.Update();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    // Metoda obravanava dogodek dispose strani.
    protected override void Dispose(bool disposing)
    {
        // When disposing, Destroy runs first, and the shared instance is cleared only if it is
        // this object, so the next Instance access builds a fresh page. The finally block makes
        // the reset and the base disposal happen even if Destroy throws.
        if (disposing)
        {
            try
            {
                this.Destroy();
            }
            finally
            {
                if (CPagePlaces.m_pInstance == this)
                    CPagePlaces.m_pInstance = null;

                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }
}
