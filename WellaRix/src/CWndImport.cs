/*
 * Imports delimited text, from a chosen file or the clipboard, into an editable grid where each
 * field column is mapped to a target TColumn, then turns the rows into a list of Hashtables. A
 * caller fills m_aColumns, with optional settings controls, on the single instance from Instance.
 * OnLoad lays out those settings, and the two buttons run Read. Changing the code page re-reads
 * the last file. F12 runs Submit, which parses each cell by its column's type into m_aResult and
 * sets DialogResult to OK, while Escape aborts. Error lets the caller collect rejected source
 * lines with a message in m_aErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

partial class CWndImport : CWindow
{
    private const string m_sTranslationPrefix = "WndImport_";

    /// <summary>
    /// Where Read takes its text from. Clipboard reads the clipboard; File asks for a file when
    /// bSelect is set and otherwise re-reads m_sLastFile, as Unknown does, with the current code
    /// page.
    /// </summary>
    public enum ReadType
    {
        Clipboard = 2,
        File = 1,
        Unknown = -1
    }
    /// <summary>
    /// One target field of the import, as the caller sets it up.
    /// </summary>
    public class TColumn
    {
        /// <summary>
        /// Key of this field's value in each m_aResult row, and part of the settings cell id built
        /// in OnLoad.
        /// </summary>
        public string m_sColumn;
        public string m_sTitle;
        /// <summary>
        /// Chooses how Submit parses a cell: string, int, decimal or DateTime. A column of any
        /// other type gets no entry in the result row.
        /// </summary>
        public Type m_pType;

        /// <summary>
        /// Optional control shown beside m_sSettingsTitle in the settings area; a column without
        /// one gets no settings row.
        /// </summary>
        public Control m_pSettings;
        public string m_sSettingsTitle;

        /// <summary>
        /// The mapping row of the grid shows the field a column goes to by its title.
        /// </summary>
        public override string ToString()
        {
            return m_sTitle;
        }

        public TColumn(string sColumn, string sTitle, Type pType)
        {
            try
            {
                m_sColumn = sColumn;
                m_sTitle = sTitle;
                m_pType = pType;
            }
            catch (Exception pException)
            {
                string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Set by the first constructor call; Instance creates it on first use.
    /// </summary>
    public static CWndImport m_pInstance;
    /// <summary>
    /// Target fields in order. Read maps field i of each line to entry i - 1 in the grid's mapping
    /// row.
    /// </summary>
    public readonly List<TColumn> m_aColumns = new List<TColumn>();
    /// <summary>
    /// Lines collected by Error, each made of the raw source line, the separator and a message.
    /// </summary>
    public readonly List<string> m_aErrors = new List<string>();
    /// <summary>
    /// Filled by Submit with one Hashtable per grid data row. Each holds the raw line under "sLine"
    /// and each mapped value under its column key.
    /// </summary>
    public readonly List<Hashtable> m_aResult = new List<Hashtable>();

    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public CComboBox m_pEncoding;
    public CButton m_pSelectFile;
    public CButton m_pSelectClipboard;
    /// <summary>
    /// Rebuilt by each Read. The grid binds to it, and its row 0 holds TColumn objects rather than
    /// text.
    /// </summary>
    public DataTable m_pDataTable;
    /// <summary>
    /// Separator chosen by the last Read. Error joins with it so that error lines keep the input's
    /// format.
    /// </summary>
    public string m_sSeparator;
    /// <summary>
    /// The file read last. It is null after a clipboard import or before any file, which makes Read
    /// return early unless a new file is chosen.
    /// </summary>
    public string m_sLastFile;
    /// <summary>
    /// Holds "," or ".". Submit uses it to normalise decimal text before parsing.
    /// </summary>
    public CComboBox m_pDecimalPoint;

    public CWndImport()
    {
        bool bSuccess = false;

        try
        {
            // Only the first object built sets itself up; any later one returns here without
            // controls, so callers go through Instance.
            if (CWndImport.m_pInstance != null)
            {
                bSuccess = true;
                return;
            }

            CWndImport.m_pInstance = this;

            Size = new Size(780, 580);
            Text = CTranslator.Translate(m_sTranslationPrefix + "4CC9572F", "Uvoz podatkov");

            Load += OnLoad;
            Shown += OnShown;
            Closing += OnWindowClosing;
            KeyDown += OnKeyDown;

            m_pLayout = new CPanel();
            // Top band: the code page and decimal point choices with the two import buttons on the
            // left, and the column settings cell on the right. The grid fills the middle, and a
            // 30px row at the bottom holds the shortcuts.
            m_pLayout.Initialize
            (
                "<table>" +
                    "<tr height=\"100px\">" +
                        "<td width=\"370px\" style=\"padding-top: 1px\">" +
                            "<table>" +
                                "<tr height=\"22px\" id=\"pEncodingContainer\">" +
                                    "<td width=\"120px\">" + CXml.Escape(CTranslator.Translate(m_sTranslationPrefix + "50A24617", "Kodna tabela")) + "</td>" +
                                    "<td width=\"200px\" id=\"pEncoding\"></td>" +
                                "</tr>" +
                                "<tr height=\"22px\">" +
                                    "<td width=\"120px\">" + CXml.Escape(CTranslator.Translate(m_sTranslationPrefix + "518A4267", "Decimalno mesto")) + "</td>" +
                                    "<td width=\"70px\" id=\"pDecimalPoint\"></td>" +
                                "</tr>" +
                                "<tr height=\"26px\">" +
                                    "<td width=\"120px\"></td>" +
                                    "<td width=\"80px\" id=\"pSelectFile\"></td>" +
                                    "<td width=\"80px\" id=\"pSelectClipboard\" style=\"padding-left: 1px\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                        "<td width=\"*\" id=\"pSettings\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pDataGrid\"></td>" +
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

            // Shortcuts
            {
                CPanel pShortcuts = new CPanel();
                pShortcuts.Initialize
                (
                    "<table bgcolor=\"#808080\">" +
                        "<tr height=\"*\">" +
                            "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                            "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                        "</tr>" +
                    "</table>"
                );
                m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

                {
                    // Left
                    FlowLayoutPanel pDesign = new FlowLayoutPanel();
                    pDesign.Dock = DockStyle.Fill;
                    pShortcuts["pShortcutsLeft"].Controls.Add(pDesign);

                    // Escape and F12 match the cases handled in OnKeyDown.
                    AddShortcutButton(pDesign, Keys.Escape, CTranslator.Translate(m_sTranslationPrefix + "CANCELLOWER", "prekliči"));
                }

                {
                    // Right
                    FlowLayoutPanel pDesign = new FlowLayoutPanel();
                    pDesign.Dock = DockStyle.Fill;
                    pDesign.FlowDirection = FlowDirection.RightToLeft;
                    pShortcuts["pShortcutsRight"].Controls.Add(pDesign);

                    AddShortcutButton(pDesign, Keys.F12, CTranslator.Translate(m_sTranslationPrefix + "SUBMITLOWER", "potrdi"));
                }
            }

            // Decimal point
            m_pDecimalPoint = new CComboBox();
            m_pDecimalPoint.Items.Add(new CComboBoxItem(",", ", " + CTranslator.Translate(m_sTranslationPrefix + "518A43DC", "vejica")));
            m_pDecimalPoint.Items.Add(new CComboBoxItem(".", ". " + CTranslator.Translate(m_sTranslationPrefix + "518A43DA", "pika")));
            m_pLayout["pDecimalPoint"].Controls.Add(m_pDecimalPoint);
            // Comma is the default decimal point, so "1.234,56" reads as 1234.56 unless the user
            // picks the point.
            m_pDecimalPoint.m_pValue = ",";

            // Select file
            {
                m_pSelectFile = new CButton();
                m_pSelectFile.Text = CTranslator.Translate(m_sTranslationPrefix + "50A24738", "Uvoz iz datoteke");
                m_pSelectFile.Submit += OnSubmit;
                m_pLayout["pSelectFile"].Controls.Add(m_pSelectFile);
            }

            // Select clipboard
            {
                m_pSelectClipboard = new CButton();
                m_pSelectClipboard.Text = CTranslator.Translate(m_sTranslationPrefix + "50A2424A", "Uvoz iz odložišča");
                m_pSelectClipboard.Submit += OnSubmit;
                m_pLayout["pSelectClipboard"].Controls.Add(m_pSelectClipboard);
            }

            // Encoding
            {
                m_pEncoding = new CComboBox();

                foreach (EncodingInfo pEncoding in Encoding.GetEncodings())
                    m_pEncoding.Items.Add(new CComboBoxItem(pEncoding.CodePage, pEncoding.Name.ToUpper()));
                m_pEncoding.Sorted = true;

                m_pLayout["pEncoding"].Controls.Add(m_pEncoding);
                // Changing the code page re-reads the current file through OnValueChanged.
                m_pEncoding.ValueChanged += OnValueChanged;
            }

            // Data grid
            m_pDataGrid = new CDataGridView();
            m_pDataGrid.AllowUserToAddRows = false;
            m_pDataGrid.AllowUserToDeleteRows = true;
            m_pDataGrid.AllowUserToResizeRows = false;
            m_pDataGrid.ReadOnly = false;
            m_pDataGrid.MultiSelect = true;
            m_pDataGrid.RowHeadersVisible = true;
            // Column headers stay hidden because grid row 0 shows the mapped field titles instead.
            m_pDataGrid.ColumnHeadersVisible = false;
            // Columns come from the DataTable that Read builds, so their number follows the widest
            // line.
            m_pDataGrid.AutoGenerateColumns = true;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            // Data table
            m_pDataTable = new DataTable();
            m_pDataGrid.DataSource = m_pDataTable;

            bSuccess = true;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);

            bSuccess = true;
        }
        finally
        {
            if (!bSuccess)
                Dispose(true);
        }
    }
    private void Cleanup()
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public static CWndImport Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CWndImport();
            }
            catch (Exception pException)
            {
                string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Needs the grid as Read left it: row 0 is the mapping and column 0 the raw line. A failed
    /// parse never stops the loop; it only leaves a null value for that field.
    /// </summary>
    public void Submit()
    {
        try
        {
            // Commits a cell still being edited so its value is read below; if the edit cannot be
            // committed, the window stays open.
            if (!m_pDataGrid.EndEdit())
                return;

            CWndProgress.Show(1000);

            m_aResult.Clear();
            // Starts at 1 to skip the mapping row.
            for (int iRow = 1; iRow < m_pDataGrid.Rows.Count; iRow++)
            {
                Hashtable pRow = new Hashtable();
                pRow["sLine"] = m_pDataGrid.Rows[iRow].Cells[0].Value as string;

                for (int iColumn = 1; iColumn < m_pDataGrid.Columns.Count; iColumn++)
                {
                    TColumn pColumn = m_pDataGrid.Rows[0].Cells[iColumn].Value as TColumn;
                    // A field with no TColumn in the mapping row is left out of the result.
                    if (pColumn == null)
                        continue;

                    // Cells that are empty or not text give null here, for example the missing
                    // fields of a short line.
                    string sValue = m_pDataGrid.Rows[iRow].Cells[iColumn].Value as string;

                    string sColumn = pColumn.m_sColumn;
                    // When several fields map to the same column, the later ones get numbered
                    // keys: "X", then "X[1]", then "X[2]".
                    for (int iError = 1; ; iError++)
                        if (pRow.ContainsKey(sColumn))
                            sColumn = pColumn.m_sColumn + "[" + iError + "]";
                        else
                            break;

                    try
                    {
                        // A null value stays null for string. For the other types the parse
                        // throws, and the catch stores null.
                        if (pColumn.m_pType == typeof(string))
                            pRow[sColumn] = sValue;
                        else if (pColumn.m_pType == typeof(int))
                            pRow[sColumn] = int.Parse(sValue);
                        else if (pColumn.m_pType == typeof(decimal))
                        {
                            string sDecimalPoint = m_pDecimalPoint.m_pValue as string;
                            // With a comma decimal point, dots are taken as thousands separators,
                            // so "1.234,56" becomes "1234.56". With a point, commas are dropped,
                            // so "1,234.56" becomes "1234.56". Either way the text is then parsed
                            // with en-US rules.
                            if (sDecimalPoint == ",")
                            {
                                sValue = sValue.Replace(".", "");
                                sValue = sValue.Replace(",", ".");
                            }
                            else if (sDecimalPoint == ".")
                            {
                                sValue = sValue.Replace(",", "");
                            }

                            // 4.05
                            decimal iDecimal = decimal.Parse(sValue, new CultureInfo("en-US"));
                            pRow[sColumn] = iDecimal;
                        }
                        else if (pColumn.m_pType == typeof(DateTime))
                        {
                            // Parsed with the current culture's date format.
                            DateTime iDateTime = DateTime.Parse(sValue);
                            pRow[sColumn] = iDateTime;
                        }
                    }
                    catch
                    {
                        // The key is still present, with a null value, so the caller can see the
                        // field was mapped but did not parse.
                        pRow[sColumn] = null;
                        continue;
                    }
                }

                m_aResult.Add(pRow);
            }

            CWndProgress.Hide();
            // OK closes a modally shown window; the caller then reads m_aResult.
            DialogResult = DialogResult.OK;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Reads the data into the grid. bSelect with File asks for the file (kept in m_sLastFile),
    /// with Clipboard takes the clipboard text; Unknown reads m_sLastFile again with the chosen
    /// code page (nothing when no file was read). Each line is one row: grid column 0 holds the
    /// line, the next columns its fields, split on a tab, a semicolon or a comma (the first of them
    /// the first line has; kept in m_sSeparator). Row 0 holds the mapping: field i goes to
    /// m_aColumns[i - 1].
    /// </summary>
    public void Read(bool bSelect, ReadType iType)
    {
        try
        {
            string sText = null;

            if (iType == ReadType.Clipboard)
            {
                // With no text on the clipboard, the grid and m_sLastFile stay as they were.
                if (!Clipboard.ContainsText())
                    return;
                sText = Clipboard.GetText();
                // Cleared so that a later code page change does not re-read an older file over the
                // clipboard data.
                m_sLastFile = null;
            }
            else
            {
                if (iType == ReadType.File && bSelect)
                {
                    OpenFileDialog pDialog = new OpenFileDialog();
                    pDialog.Filter = "CSV (*.csv;*.txt)|*.csv;*.txt|* (*.*)|*.*";
                    if (pDialog.ShowDialog() != DialogResult.OK)
                        return;
                    m_sLastFile = pDialog.FileName;
                }
                // Reached with File or Unknown; if no file was chosen before, there is nothing to
                // load.
                if (m_sLastFile == null)
                    return;
                // Falls back to 65001, the UTF-8 code page, when no code page is chosen.
                int iCodePage = m_pEncoding.m_pValue is int ? (int)m_pEncoding.m_pValue : 65001;
                sText = System.IO.File.ReadAllText(m_sLastFile, Encoding.GetEncoding(iCodePage));
            }

            List<string> aLines = new List<string>();
            // Windows, Unix and old Mac line ends all become \n. Lines that are blank after
            // trimming are dropped, so they never become rows.
            foreach (string sLine in sText.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n'))
                if (sLine.Trim().Length > 0)
                    aLines.Add(sLine);

            m_sSeparator = ",";
            if (aLines.Count > 0)
            {
                // Only the first line decides, tab first and then semicolon. A first line "a;b,c"
                // picks ";", and the comma stays inside a field.
                if (aLines[0].IndexOf('\t') >= 0)
                    m_sSeparator = "\t";
                else if (aLines[0].IndexOf(';') >= 0)
                    m_sSeparator = ";";
            }

            // Starts at the number of target columns, so each TColumn gets a place in the mapping
            // row even when every line is shorter.
            int iFields = m_aColumns.Count;
            List<string[]> aRows = new List<string[]>();
            foreach (string sLine in aLines)
            {
                string[] aFields = sLine.Split(new string[] { m_sSeparator }, StringSplitOptions.None);
                aRows.Add(aFields);
                // With 3 TColumns and lines of up to 5 fields this ends at 5, and fields 4 and 5
                // get no mapping.
                iFields = Math.Max(iFields, aFields.Length);
            }

            // Unbinding drops the grid's columns for the old table before the new one, possibly
            // with a different column count, is built and bound.
            m_pDataGrid.DataSource = null;
            m_pDataTable = new DataTable();
            m_pDataTable.Columns.Add("sLine", typeof(object));
            for (int iColumn = 1; iColumn <= iFields; iColumn++)
                m_pDataTable.Columns.Add("pColumn" + iColumn, typeof(object));

            // Index 0 stays null because the raw line column has no mapping.
            object[] aMapping = new object[iFields + 1];
            for (int iColumn = 1; iColumn <= iFields; iColumn++)
                aMapping[iColumn] = iColumn - 1 < m_aColumns.Count ? m_aColumns[iColumn - 1] : null;
            m_pDataTable.Rows.Add(aMapping);

            for (int iRow = 0; iRow < aRows.Count; iRow++)
            {
                // Short lines leave their trailing cells null.
                object[] aValues = new object[iFields + 1];
                // aLines and aRows share indexes, since each line was split into exactly one row.
                aValues[0] = aLines[iRow];
                for (int iColumn = 0; iColumn < aRows[iRow].Length; iColumn++)
                    aValues[iColumn + 1] = aRows[iRow][iColumn].Trim().Trim('"');
                m_pDataTable.Rows.Add(aValues);
            }
            m_pDataGrid.DataSource = m_pDataTable;
            // The raw line only serves the error report.
            if (m_pDataGrid.Columns.Count > 0)
                m_pDataGrid.Columns[0].Visible = false;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// For a caller working through m_aResult, this appends the row's raw line, the current
    /// separator and the message. For example, line "A;5" with separator ";" and message "bad
    /// value" gives "A;5;bad value". pResult needs an "sLine" entry, as Submit's rows have.
    /// </summary>
    public void Error(Hashtable pResult, string sMessage)
    {
        try
        {
            string sLine = pResult["sLine"] as string;
            string sError = sLine + m_sSeparator + sMessage;
            m_aErrors.Add(sError);
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs on each load of the window: it restores UTF-8, forgets the last file and rebuilds the
    /// settings area from m_aColumns.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            m_pEncoding.m_pValue = 65001;
            m_sLastFile = null;

            {
                // Settings
                StringBuilder pSettings = new StringBuilder();
                pSettings.Append("<table>");

                for (int iColumn = 0; iColumn < m_aColumns.Count; iColumn++)
                {
                    TColumn pColumn = m_aColumns[iColumn];
                    if (pColumn.m_pSettings == null)
                        continue;

                    // Each cell id includes the column key so that the second loop below can find
                    // the cell again.
                    pSettings.Append("<tr height=\"22px\"><td width=\"220px\">" + pColumn.m_sSettingsTitle + "</td><td width=\"*\" id=\"pColumnSettings[" + pColumn.m_sColumn + "]\"></td></tr>");
                }

                pSettings.Append("</table>");

                CPanel pSettingsContainer = new CPanel();
                pSettingsContainer.Initialize(pSettings.ToString());

                // Removes whatever an earlier load placed in the settings cell before the new
                // container is added.
                while (true)
                {
                    if (m_pLayout["pSettings"].Controls.Count == 0)
                        break;

                    m_pLayout["pSettings"].Controls.RemoveAt(0);
                }

                m_pLayout["pSettings"].Controls.Add(pSettingsContainer);

                // Looks cells up by the ids written in the first loop, so both loops skip the same
                // columns.
                for (int iColumn = 0; iColumn < m_aColumns.Count; iColumn++)
                {
                    TColumn pColumn = m_aColumns[iColumn];
                    if (pColumn.m_pSettings == null)
                        continue;

                    pSettingsContainer["pColumnSettings["+pColumn.m_sColumn+"]"].Controls.Add(pColumn.m_pSettings);
                }
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
            // With Unknown and m_sLastFile null, as OnLoad leaves it, Read returns before changing
            // the grid.
            Read(false, ReadType.Unknown);
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnWindowClosing(object pSender, CancelEventArgs pArgs)
    {
        try
        {
            if (!m_pDataGrid.EndEdit())
                return;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        try
        {
            // Only the code page box triggers a re-read of the same file with the new encoding.
            // After a clipboard import m_sLastFile is null, so nothing happens.
            if (pSender == m_pEncoding)
                Read(false, ReadType.Unknown);
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            // Escape gives Abort; F12 runs Submit, which sets OK after building m_aResult.
            switch (pArgs.KeyCode)
            {
                case Keys.Escape:
                    DialogResult = DialogResult.Abort;
                    pArgs.Handled = true;
                    break;

                case Keys.F12:
                    Submit();
                    pArgs.Handled = true;
                    break;
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Both import buttons share this handler. pSender tells Read which source to use, and
    /// base.OnSubmit then runs for either button.
    /// </summary>
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        try
        {
            if (pSender == m_pSelectClipboard)
                Read(true, ReadType.Clipboard);
            if (pSender == m_pSelectFile)
                Read(true, ReadType.File);

            base.OnSubmit(pSender, pArgs);
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                Cleanup();
            }
            finally
            {
                // base.Dispose sits in finally so the base class is released even if Cleanup
                // throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
