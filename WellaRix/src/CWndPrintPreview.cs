/*
 * Shows a modal preview of a document supplied by a caller's callback, as HTML for a page printer
 * or receipt markup for a raw printer, and prints it, exports it to PDF or hands it to a mail
 * menu. The window is one shared instance. A caller sets the static margins, footer, document name
 * and partner, plus the instance's callbacks and display columns, then calls ShowDialog. OnLoad
 * fills the printer list, selects the saved default printer and renders the preview, and closing
 * runs Reset to restore the defaults. The static Print converts page content into full HTML or
 * sends receipt markup as is, calls the after-print callback after each copy, and resets the
 * window when it is not visible. Most methods catch their own exceptions, log them, mail them and
 * show an error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
//------------------------------------------------------------------------------------------------
partial class CWndPrintPreview : CWindow
{
    /// <summary>
    /// The content source. It returns the document to preview and print: plain HTML for a page
    /// printer, or receipt markup such as &lt;cr&gt;, &lt;center&gt; and &lt;double&gt; for a raw
    /// printer. It is called again on every refresh (printer change, display column toggle, Submit,
    /// PDF export, mail menu), so each call must return the whole current content.
    /// </summary>
    public delegate StringBuilder CallBack(object pData);
    /// <summary>
    /// Called by Print after each printed copy. Setting bResetOutput to true makes Print fetch
    /// fresh content through the CallBack before the next copy; leaving it false prints the same
    /// content again.
    /// </summary>
    public delegate void AfterPrintCallBack(object pData, ref bool bResetOutput);

    /// <summary>
    /// The single shared window. It is set by the first constructor call, which also happens on
    /// first use of Instance, and static Print reaches the callbacks through it.
    /// </summary>
    public static CWndPrintPreview      m_pInstance       =  null;
    //-------------------------
    public string                       m_sCancelText = CTranslator.Translate("WndPrintPreview_52860DFA", "zapri");
    /// <summary>
    /// Both captions are applied to the buttons in OnLoad, so a caller can change them between
    /// construction and showing; Reset puts the translated defaults back.
    /// </summary>
    public string                       m_sSubmitText = CTranslator.Translate("WndPrintPreview_4BD1A3B6", "tiskaj");
    //-------------------------
    public bool                         m_bDisallowPrint  = false;
    /// <summary>
    /// m_bDisallowSubmit hides the submit button and makes Enter do nothing. m_bDisallowPrint above
    /// hides the whole printer settings block and the PDF and mail buttons.
    /// </summary>
    public bool                         m_bDisallowSubmit = false;
    /// <summary>
    /// Shown as a warning when the window appears, but only if it is neither null nor empty.
    /// </summary>
    public string                       m_sOnShownMessage = null;
    /// <summary>
    /// When set, Submit does not print. It only reports the "print document" checkbox through
    /// m_bPrint and closes, leaving printing to the caller. The checkbox row is shown only in this
    /// mode, and the PDF and mail buttons stay hidden.
    /// </summary>
    public bool                         m_bExternalPrint  = false;
    //-------------------------
    public static string                m_sFooter            = null;
    /// <summary>
    /// Margins in millimetres for page printing, with -1 meaning not set. Print replaces a -1 with
    /// 10 and stores it back, while InitializePreview applies its own defaults to local copies
    /// only. The constructor and Reset set all four to -1. When m_sFooter above is null, Print
    /// fills it with a translated print date and page count line.
    /// </summary>
    public static int                   m_iMarginTop;
    public static int                   m_iMarginLeft;
    public static int                   m_iMarginRight;
    public static int                   m_iMarginBottom;
    /// <summary>
    /// Preselects the copies box in OnLoad; Submit stores the chosen count here.
    /// </summary>
    public static int                   m_iNumCopies;
    /// <summary>
    /// Passed unchanged to the mail menu in InitializeSendMailMenu.
    /// </summary>
    public static ValueType             m_iPartner          = null;
    /// <summary>
    /// Used as the print job name and as the suggested PDF file name (with "/" turned into "-"),
    /// and passed to the mail menu.
    /// </summary>
    public static string                m_sDocumentName     = null;
    //-------------------------
    public bool                         m_bPrint = false;
    /// <summary>
    /// Print sets this to the reason for a failure even when bAlert is false, so a caller printing
    /// without the window can read it. m_bPrint above is set by Submit: the checkbox state in
    /// external print mode, otherwise true once printing is attempted. Reset clears neither field,
    /// so both are still readable after ShowDialog returns.
    /// </summary>
    public static string                m_sLastError = null;
    //-------------------------
    public CPanel                       m_pLayout     = null;
    /// <summary>
    /// m_pLayout above finds its cells through the id attributes in the constructor's markup, so
    /// renaming an id there means renaming every m_pLayout["..."] lookup. m_pPrint is the "print
    /// document" switch, read only in external print mode.
    /// </summary>
    public CCheckBox                    m_pPrint      = null;
    public CButton                      m_pSubmit     = null;
    public CButton                      m_pCancel     = null;
    /// <summary>
    /// The PDF and mail buttons become visible in OnLoad only when a PDFCreator printer is among
    /// the listed printers.
    /// </summary>
    public CButton                      m_pPrintPdf   = null;
    public CButton                      m_pSendMail   = null;
    /// <summary>
    /// Rebuilt by InitializeSendMailMenu on each mail button press and then shown above the button.
    /// </summary>
    public ContextMenuStrip             m_pSendMailMenu = null;
    /// <summary>
    /// Set by ShowDialog and cleared in OnClosed. While it is set, a further ShowDialog only
    /// refreshes the preview.
    /// </summary>
    public bool                         m_bShown      = false;
    /// <summary>
    /// Each item's value is a CHtmlPrinter, except the leading placeholder item, whose value is
    /// null. The items of m_pNumCopies carry the ints 1 to 10 as values.
    /// </summary>
    public CComboBox                    m_pPrinter    = null;
    public CComboBox                    m_pNumCopies  = null;
    /// <summary>
    /// Displays the page built by InitializePreview; Reset blanks it.
    /// </summary>
    public CWebBrowser                  m_pWebBrowser = null;
    //-------------------------
    private CallBack                    m_pCallBack     = null;
    /// <summary>
    /// Passed back to m_pCallBack on every call; SetCallBack sets the two together.
    /// </summary>
    private object                      m_pCallBackData = null;
    private AfterPrintCallBack          m_pAfterPrintCallBack = null;
    /// <summary>
    /// Passed back to m_pAfterPrintCallBack after each printed copy; SetAfterPrintCallBack sets the
    /// two together.
    /// </summary>
    private object                      m_pAfterPrintCallBackData = null;
    /// <summary>
    /// The display column controls in the order they were added, which is the order they appear in
    /// the panel. m_pDisplayColumns maps each key to the same control, so a repeated key is ignored
    /// and GetDisplayColumn can find a checkbox by key.
    /// </summary>
    private readonly List<Control>               m_aDisplayColumns     = new List<Control>();
    private readonly Dictionary<string, Control> m_pDisplayColumns     = new Dictionary<string, Control>();
    /// <summary>
    /// Filled from m_aDisplayColumns in OnLoad, one control per line, and emptied by
    /// ClearDisplayColumns.
    /// </summary>
    private FlowLayoutPanel             m_pDisplayColumnsPanel = null;
    //------------------------------------------------------------------------------------------------
    private void Destroy()
    {
        string sMessage;
        try
        {
        }
        catch (Exception e)
        {
            // The error report pattern used throughout: the message, the exception's stack trace
            // and the current stack trace are written to the debug log, mailed as a debug report
            // and shown as an error.
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public static CWndPrintPreview Instance
    {
        get
        {
            string sMessage;
            try
            {
                // Creates the window lazily. The constructor stores itself in m_pInstance, so the
                // field is already set once this line returns.
                if (m_pInstance == null)
                {
                    m_pInstance = new CWndPrintPreview();
                }            
            }
            catch (Exception e)
            {
                sMessage  = e.Message;
                sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }  
    }
    //------------------------------------------------------------------------------------------------
    /// <summary>
    /// Builds the window once: the preview (a web browser) on the left, the printer settings
    /// (printer, copies, the external print switch and the display columns) on the right and the
    /// buttons below. The size is the one saved in Options/WndPrintPreview.
    /// </summary>
    public CWndPrintPreview()
    {
        string sMessage;

        try
        {
            // Only the first construction builds the window. Any later one returns here with no
            // controls, and Instance keeps returning the first window.
            if (m_pInstance != null)
            {
                return;
            }
            m_pInstance = this;

            // -1 marks each margin as not set, so Print and InitializePreview substitute their
            // defaults.
            m_iMarginTop    = -1;
            m_iMarginLeft   = -1;
            m_iMarginRight  = -1;
            m_iMarginBottom = -1;
            m_iNumCopies    = 1;

            Text = CTranslator.Translate("WndPrintPreview" + "_" + "TITLE", "Predogled tiskanja");
            Size = new Size(1000, 700);
            // The saved size is used only when both width and height are stored; OnResize writes
            // them only while the window is not maximized.
            int? iWidth = CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndPrintPreview"].GetAttribute("iWidth")) as int?;
            int? iHeight = CXml.XmlToObj(typeof(int), COptions.m_pOptions["Options"]["WndPrintPreview"].GetAttribute("iHeight")) as int?;
            if (iWidth != null && iHeight != null)
            {
                Size = new Size((int)iWidth, (int)iHeight);
            }
            // XmlToObj followed by "as bool?" gives null for a missing or unreadable attribute,
            // and comparing with true treats that null as not maximized.
            if ((CXml.XmlToObj(typeof(bool), COptions.m_pOptions["Options"]["WndPrintPreview"].GetAttribute("bMaximized")) as bool?) == true)
            {
                WindowState = FormWindowState.Maximized;
            }

            // Two rows. The content row holds the browser cell and a 220px settings column: a
            // 150px printer settings block above the display columns block. Below it is a 30px
            // grey button bar split the same way. OnLoad toggles the rows pPrintTitle, pPrint,
            // pPrinterSettings and pDisplayColumnsContainer.
            m_pLayout = new CPanel();
            m_pLayout.Initialize(
                "<table cellpadding=\"0\" cellspacing=\"0\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pWebBrowser\" style=\"padding: 1px\"></td>" +
                        "<td width=\"220px\" style=\"padding: 5px\">" +
                            "<table>" +
                                "<tr height=\"150px\" id=\"pPrinterSettings\"><td width=\"*\">" +
                                    "<table>" +
                                        "<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndPrintPreview" + "_" + "PRINTER", "Tiskalnik")) + "</td></tr>" +
                                        "<tr height=\"24px\"><td width=\"*\" id=\"pPrinter\"></td></tr>" +
                                        "<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndPrintPreview" + "_" + "NUMCOPIES", "Število kopij")) + "</td></tr>" +
                                        "<tr height=\"24px\"><td width=\"80px\" id=\"pNumCopies\"></td></tr>" +
                                        "<tr height=\"20px\" id=\"pPrintTitle\"><td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndPrintPreview" + "_" + "PRINT", "Tiskaj")) + "</td></tr>" +
                                        "<tr height=\"22px\" id=\"pPrint\"><td width=\"*\" id=\"bPrint\"></td></tr>" +
                                    "</table>" +
                                "</td></tr>" +
                                "<tr height=\"*\" id=\"pDisplayColumnsContainer\"><td width=\"*\">" +
                                    "<table>" +
                                        "<tr height=\"20px\"><td width=\"*\" style=\"font-weight: bold\">" + CXml.Escape(CTranslator.Translate("WndPrintPreview" + "_" + "DISPLAY", "Prikaz")) + "</td></tr>" +
                                        "<tr height=\"*\"><td width=\"*\" id=\"pDisplayColumns\"></td></tr>" +
                                    "</table>" +
                                "</td></tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"30px\"><td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcutsLeft\"></td><td width=\"220px\" bgcolor=\"#808080\" style=\"padding: 2px\" id=\"pShortcutsRight\"></td></tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            m_pWebBrowser = new CWebBrowser();
            // The preview allows copying and select-all, although the page itself blocks mouse
            // selection through onselectstart in InitializePreview.
            m_pWebBrowser.m_bAllowCopy = true;
            m_pWebBrowser.m_bAllowSelectAll = true;
            m_pLayout["pWebBrowser"].Controls.Add(m_pWebBrowser);

            m_pPrinter = new CComboBox();
            // Choosing a printer saves it as the default and rebuilds the preview in
            // OnValueChanged, because receipt and page printers render differently.
            m_pPrinter.ValueChanged += new EventHandler(OnValueChanged);
            m_pLayout["pPrinter"].Controls.Add(m_pPrinter);

            m_pNumCopies = new CComboBox();
            // Copies from 1 to 10, each item holding its int. Submit reads the value back as int?,
            // and 1 is the preselection until OnLoad applies m_iNumCopies.
            for (int iI = 1; iI <= 10; iI++)
            {
                m_pNumCopies.Items.Add(new CComboBoxItem(iI, iI.ToString()));
            }
            m_pNumCopies.m_pValue = 1;
            m_pLayout["pNumCopies"].Controls.Add(m_pNumCopies);

            // This checkbox row is made visible only in external print mode. OnLoad checks it each
            // time the window loads.
            m_pPrint = new CCheckBox();
            m_pPrint.Text = CTranslator.Translate("WndPrintPreview" + "_" + "PRINTDOCUMENT", "natisni dokument");
            m_pLayout["bPrint"].Controls.Add(m_pPrint);

            // AutoScroll lets a long list of display columns scroll inside the fixed settings
            // column.
            m_pDisplayColumnsPanel = new FlowLayoutPanel();
            m_pDisplayColumnsPanel.Dock = DockStyle.Fill;
            m_pDisplayColumnsPanel.AutoScroll = true;
            m_pLayout["pDisplayColumns"].Controls.Add(m_pDisplayColumnsPanel);

            FlowLayoutPanel pButtonsLeft = new FlowLayoutPanel();
            pButtonsLeft.Dock = DockStyle.Fill;
            m_pLayout["pShortcutsLeft"].Controls.Add(pButtonsLeft);
            FlowLayoutPanel pButtonsRight = new FlowLayoutPanel();
            pButtonsRight.Dock = DockStyle.Fill;
            // Right-to-left flow puts the submit button at the right edge of the bar.
            pButtonsRight.FlowDirection = FlowDirection.RightToLeft;
            m_pLayout["pShortcutsRight"].Controls.Add(pButtonsRight);

            // The cancel and submit buttons carry Escape and Enter, which OnKeyDown also maps to
            // Cancel and Submit. OnSubmit tells all four buttons apart by sender.
            m_pCancel = AddShortcutButton(pButtonsLeft, Keys.Escape, m_sCancelText);
            m_pPrintPdf = AddShortcutButton(pButtonsLeft, null, "PDF");
            m_pSendMail = AddShortcutButton(pButtonsLeft, null, CTranslator.Translate("WndPrintPreview" + "_" + "SENDMAIL", "e-pošta"));
            m_pSubmit = AddShortcutButton(pButtonsRight, Keys.Enter, m_sSubmitText);

            // The menu's items are filled by InitializeSendMailMenu just before each showing in
            // OnSubmit.
            m_pSendMailMenu = new ContextMenuStrip();
            m_pSendMailMenu.Opening += new System.ComponentModel.CancelEventHandler(OnOpening);

            // Load fills the printers and renders the preview before Shown displays the optional
            // warning. Closed resets everything, and Resize persists the window size.
            Load += new EventHandler(OnLoad);
            Shown += new EventHandler(OnShown);
            Closed += new EventHandler(OnClosed);
            Resize += new EventHandler(OnResize);
            KeyDown += new KeyEventHandler(OnKeyDown);
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    /// <summary>
    /// The style of the printed or previewed content. A page printer's document is set in Arial, a
    /// receipt printer's in Courier New; sizes are given in sUnit times fScale (the preview draws
    /// the page in pixels, four per millimetre; printing uses millimetres at scale 1). The preview
    /// (bPreview) also gives the page its grey surroundings.
    /// </summary>
    public static string GetCss(HtmlPrinterType iPrinterType, [MarshalAs(UnmanagedType.U1)] bool bPreview, string sUnit, decimal fScale)
    {
        string sMessage;
        StringBuilder pCss = new StringBuilder();

        try
        {
            // Invariant culture keeps the decimal separator a dot, which CSS needs whatever the
            // user's locale.
            System.Globalization.CultureInfo pCulture = System.Globalization.CultureInfo.InvariantCulture;
            // font sizes: 3.5 mm on a page, 12 px on a receipt (scale 1)
            decimal fFontSize = (iPrinterType == HtmlPrinterType.Raw) ? 12 * fScale : (decimal)3.5 * fScale;
            // At preview scale 4 a page gives 14.00px text, 2.00px cell padding, 28.00px h1 and
            // 21.00px h2. Printing at scale 1 in mm gives 3.50mm, 0.50mm, 7.00mm and 5.25mm. A
            // receipt preview at scale 1 gives 12.00px text with no padding.
            decimal fCellPadding = (iPrinterType == HtmlPrinterType.Raw) ? 0 : (decimal)0.5 * fScale;
            string sFont = (iPrinterType == HtmlPrinterType.Raw) ? "'Courier New', monospace" : "Arial, sans-serif";

            pCss.Append("body { margin: 0px; font-family: " + sFont + "; font-size: " + fFontSize.ToString("F2", pCulture) + sUnit + "; }");
            pCss.Append("table { border-collapse: collapse; }");
            pCss.Append("td, th { font-family: " + sFont + "; font-size: " + fFontSize.ToString("F2", pCulture) + sUnit + "; padding: " + fCellPadding.ToString("F2", pCulture) + sUnit + "; vertical-align: top; }");
            pCss.Append("th { font-weight: bold; text-align: left; border-bottom: 1px solid black; }");
            pCss.Append("h1 { font-size: " + (fFontSize * 2).ToString("F2", pCulture) + sUnit + "; margin: 0px; }");
            pCss.Append("h2 { font-size: " + (fFontSize * (decimal)1.5).ToString("F2", pCulture) + sUnit + "; margin: 0px; }");
            // The number and total classes are offered to the callback's HTML for right-aligned
            // amounts and bold ruled totals.
            pCss.Append(".number { text-align: right; white-space: nowrap; }");
            pCss.Append(".total { font-weight: bold; border-top: 1px solid black; }");
            // The preview paints the area around the page grey. Printing sets the @page margin to
            // 0 so the stylesheet adds no page margin of its own.
            if (bPreview)
            {
                pCss.Append("html { background-color: gray; }");
            }
            else
            {
                pCss.Append("@page { margin: 0px; }");
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // If an exception occurs, whatever was appended so far is returned, possibly an empty
        // string.
        return pCss.ToString();
    }
    //------------------------------------------------------------------------------------------------
    /// <summary>
    /// Enter / "tiskaj": with an external print the caller prints, so only the switch is passed
    /// back in m_bPrint; otherwise the current content is printed on the chosen printer with the
    /// chosen number of copies. The window closes with OK when that succeeded and stays open
    /// otherwise (Print has shown why).
    /// </summary>
    public void Submit()
    {
        string sMessage;

        try
        {
            // External print: nothing is printed here. The checkbox state goes back through
            // m_bPrint and the window closes with OK.
            if (m_bExternalPrint)
            {
                m_bPrint = m_pPrint.Checked;
                DialogResult = DialogResult.OK;
                return;
            }

            // Null when the placeholder item is selected; Print then reports that no printer is
            // chosen, and the window stays open.
            CHtmlPrinter pPrinter = m_pPrinter.m_pValue as CHtmlPrinter;
            // Falls back to 1 when the copies box has no int value. The count is also stored in
            // the static m_iNumCopies.
            int iNumCopies = (m_pNumCopies.m_pValue as int?) ?? 1;
            m_iNumCopies = iNumCopies;

            StringBuilder pData = null;
            // The content is fetched fresh, so it reflects the current display column choices
            // rather than the last preview.
            if (m_pCallBack != null)
            {
                pData = m_pCallBack(m_pCallBackData);
            }

            // m_bPrint is set before the attempt. DialogResult becomes OK only when Print returns
            // true, and bAlert makes Print show any failure itself.
            m_bPrint = true;
            if (Print(pPrinter, pData, iNumCopies, m_sDocumentName, null, true))
            {
                DialogResult = DialogResult.OK;
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    [return: MarshalAs(UnmanagedType.U1)] public static bool Print(CHtmlPrinter pPrinter, StringBuilder pOutput, int iNumCopies, string sDocumentName, string sFile, [MarshalAs(UnmanagedType.U1)] bool bAlert)
    {
        // iPage stays 1 and becomes the CSS scale when printing to a page printer, so printed
        // sizes come out in millimetres at scale 1.
        int iPage = 1;
        string sMessage;

        try
        {
            // Each failure path stores a translated reason in m_sLastError and shows it only when
            // bAlert is set.
            if (pPrinter == null)
            {
                m_sLastError = CTranslator.Translate("WndPrintPreview" + "_" + "4BBF2FDE", "Tiskalnik ni izbran.");
                if (bAlert) CDebug.Show(m_sLastError, CDebug.Error);
                return false;
            }

            // Empty or null content is rejected for both printer types, each with its own message.
            // The receipt message asks for a normal A4 printer instead.
            if (pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                if (pOutput == null || pOutput.Length == 0)
                {
                    m_sLastError = CTranslator.Translate("WndPrintPreview" + "_" + "4BBF3001", "Dokumenta ni mogoče tiskati na paragonski tiskalnik. Izberite navadni A4 tiskalnik.");
                    if (bAlert) CDebug.Show(m_sLastError, CDebug.Error);
                    return false;
                }
            }
            else if (pPrinter.m_iType == HtmlPrinterType.Html)
            {
                if (pOutput == null || pOutput.Length == 0)
                {
                    m_sLastError = CTranslator.Translate("WndPrintPreview" + "_" + "4BBF2FFC", "Dokumenta ni mogoče tiskati na izbrani tiskalnik.");
                    if (bAlert) CDebug.Show(m_sLastError, CDebug.Error);
                    return false;
                }
            }

            // A raw printer gets the receipt markup exactly as passed, one copy per call, with
            // zero margins and no footer.
            if (pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                // One Print call per copy, so the after-print callback runs after each one. For
                // example, 3 copies give 3 calls and 3 callbacks, while 0 copies print nothing and
                // still return true.
                for (int iI = 0; iI < iNumCopies; iI++)
                {
                    if (pPrinter.Print(pOutput, sFile, sDocumentName, 1, 0, 0, 0, 0, null) == false)
                    {
                        m_sLastError = pPrinter.m_sLastError;
                        if (bAlert) CDebug.Show(m_sLastError, CDebug.Error);
                        return false;
                    }

                    // Instance creates the window if needed, so a caller may print without ever
                    // showing it. When the callback asks for a reset, the next copy uses freshly
                    // built content.
                    if (Instance.m_pAfterPrintCallBack != null)
                    {
                        bool bResetOutput = false;
                        Instance.m_pAfterPrintCallBack(Instance.m_pAfterPrintCallBackData, ref bResetOutput);
                        if (bResetOutput && Instance.m_pCallBack != null)
                        {
                            pOutput = Instance.m_pCallBack(Instance.m_pCallBackData);
                        }
                    }
                }
            }
            else if (pPrinter.m_iType == HtmlPrinterType.Html)
            {
                // A -1 margin becomes 10 mm and is written back to the static field, so it stays
                // at 10 until Reset or the constructor sets it to -1 again.
                if (m_iMarginTop == -1)
                {
                    m_iMarginTop = 10;
                }
                if (m_iMarginLeft == -1)
                {
                    m_iMarginLeft = 10;
                }
                if (m_iMarginRight == -1)
                {
                    m_iMarginRight = 10;
                }
                if (m_iMarginBottom == -1)
                {
                    m_iMarginBottom = 10;
                }
                // Built only when the caller left the footer null. The ampersand codes are passed
                // to pPrinter.Print unchanged.
                if (m_sFooter == null)
                {
                    m_sFooter = CTranslator.Translate("WndPrintPreview" + "_" + "5111169C", "Datum tiska") + ": &d";
                    m_sFooter += "&b";
                    m_sFooter += CTranslator.Translate("WndPrintPreview" + "_" + "51111698", "Stran") + ": &p ";
                    m_sFooter += CTranslator.Translate("WndPrintPreview" + "_" + "511116A5", "od") + " &P";
                }

                // Each copy rebuilds the full page from the current pOutput, so output reset by
                // the after-print callback appears in the next copy.
                for (int iI = 0; iI < iNumCopies; iI++)
                {
                    StringBuilder pHtml = new StringBuilder();
                    decimal fScale = iPage;
                    // The page declares UTF-8 and uses the print stylesheet in millimetres at
                    // scale 1. GetHtmlContent copies page HTML unchanged.
                    pHtml.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"><style>" + GetCss(HtmlPrinterType.Html, false, "mm", fScale) + "</style></head><body>");
                    pHtml.Append(GetHtmlContent(HtmlPrinterType.Html, pOutput));
                    pHtml.Append("</body></html>");

                    // Printed one copy per call, with the effective margins and footer.
                    if (pPrinter.Print(pHtml, sFile, sDocumentName, 1, m_iMarginTop, m_iMarginLeft, m_iMarginRight, m_iMarginBottom, m_sFooter) == false)
                    {
                        m_sLastError = pPrinter.m_sLastError;
                        if (bAlert) CDebug.Show(m_sLastError, CDebug.Error);
                        return false;
                    }

                    if (Instance.m_pAfterPrintCallBack != null)
                    {
                        bool bResetOutput = false;
                        Instance.m_pAfterPrintCallBack(Instance.m_pAfterPrintCallBackData, ref bResetOutput);
                        if (bResetOutput && Instance.m_pCallBack != null)
                        {
                            pOutput = Instance.m_pCallBack(Instance.m_pCallBackData);
                        }
                    }
                }

                // After a page print with the window hidden, Reset clears the margins, footer,
                // callbacks and other settings so they do not carry over to the next caller. When
                // the window is open, OnClosed resets instead. The raw branch does not reset here.
                if (Instance.Visible == false)
                {
                    Instance.Reset();
                }
            }

            // Reached after every copy succeeded. Any printer-reported failure has already
            // returned false with m_sLastError set.
            return true;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Only an exception leads here; it has already been reported.
        return false;
    }
    //------------------------------------------------------------------------------------------------
    public static StringBuilder GetHtmlContent(HtmlPrinterType iPrinterType, StringBuilder pHtml)
    {
        StringBuilder pOutput = new StringBuilder();
        string sMessage;

        try
        {
            // Receipt markup becomes displayable HTML. For example, "<center>TOTAL 5<cr>" first
            // becomes "<center>TOTAL&nbsp;5<cr>", then <cr> turns into <br> and <center> into a
            // centred, margin-free paragraph in Courier New. The spaces become &nbsp; so that
            // column alignment survives.
            if (iPrinterType == HtmlPrinterType.Raw)
            {
                if (pHtml?.Length > 0)
                {
                    pOutput.Append("<table cellpadding=\"0\" cellspacing=\"0\"><td><td style=\"white-space: nowrap;\"><font face=\"courier new\">");
                    // Spaces become &nbsp; before any markup is substituted, so the spaces inside
                    // the inserted style and align attributes stay real spaces. The receipt tags
                    // contain no spaces, so they survive this step and are matched by the Replace
                    // calls below.
                    pOutput.Append(pHtml.ToString().Replace(" ", "&nbsp;"));
                    pOutput.Replace("<cr>", "<br>");
                    // <lf> is dropped because <cr> already produces the line break.
                    pOutput.Replace("<lf>", "");
                    pOutput.Replace("<double>", "<font style=\"font-weight: bold; font-size: 24px;\">");
                    pOutput.Replace("</double>", "</font>");
                    pOutput.Replace("<left>", "<p align=\"left\" style=\"margin: 0px; white-space: nowrap;\"><font face=\"courier new\">");
                    pOutput.Replace("<center>", "<p align=\"center\" style=\"margin: 0px\"><font face=\"courier new\">");
                    pOutput.Replace("<right>", "<p align=\"right\" style=\"margin: 0px\"><font face=\"courier new\">");
                    pOutput.Replace("<invert>", "<span style=\"background-color: black; color: white\">");
                    pOutput.Replace("</invert>", "</span>");
                    pOutput.Append("</font></td></tr></table>");
                }
            }
            else if (iPrinterType == HtmlPrinterType.Html)
            {
                // Page HTML is copied unchanged; the caller wraps it in html and body.
                if (pHtml?.Length > 0)
                {
                    pOutput.Append(pHtml.ToString());
                }
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Never null: null or empty input, or any other printer type, gives an empty builder.
        // Callers therefore need to check its length rather than test for null.
        return pOutput;
    }
    //------------------------------------------------------------------------------------------------
    public void InitializePreview(StringBuilder pInput)
    {
        // 210 mm is the page width, and 4 pixels per millimetre is the page preview scale. Margins
        // that are not set become 10 mm for a page and 40 px for a receipt, and a receipt is drawn
        // 360 px wide at scale 1.
        int iPaperWidth     = 210;
        decimal fScale      = 4;
        int iMarginDefault  = -1;
        int iMarginDefault2 = 10;
        int iMarginDefault3 = 40;
        int iMarginDefault4 = 360;
        int iMarginDefault5 = 1;
        string sMessage;

        try
        {
            CHtmlPrinter pPrinter = null;
            pPrinter = m_pPrinter.m_pValue as CHtmlPrinter;
            // The content is converted according to the selected printer. With no printer chosen,
            // it is treated as page HTML.
            StringBuilder pHtml = null;
            if (pPrinter != null && pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                pHtml = GetHtmlContent(HtmlPrinterType.Raw, pInput);
            }
            else
            {
                pHtml = GetHtmlContent(HtmlPrinterType.Html, pInput);
            }
            string sContent = "";
            if (pHtml != null)
            {
                sContent = pHtml.ToString();
            }

            // Local copies of the margins, so defaults substituted for -1 here never reach the
            // static fields, unlike in Print.
            decimal iWidth       = iPaperWidth;
            decimal fMarginLeft  = m_iMarginLeft;
            decimal fMarginRight = m_iMarginRight;
            decimal fMarginTop   = m_iMarginTop;
            decimal fMarginBottom = m_iMarginBottom;
            HtmlPrinterType iPrinterType = HtmlPrinterType.Html;
            string sCssUnit = "px";
            decimal fCssUnitFactor = (decimal)fScale;
            // Page preview: margins that are not set become 10 mm, which is 40px each at 4px per
            // mm. The page is 210 × 4 + 1 = 841px wide.
            if (pPrinter == null || pPrinter.m_iType == HtmlPrinterType.Html)
            {
                if (fMarginLeft == iMarginDefault)   fMarginLeft   = iMarginDefault2;
                if (fMarginRight == iMarginDefault)  fMarginRight  = iMarginDefault2;
                if (fMarginTop == iMarginDefault)    fMarginTop    = iMarginDefault2;
                if (fMarginBottom == iMarginDefault) fMarginBottom = iMarginDefault2;
                iWidth = iPaperWidth;
                iPrinterType = HtmlPrinterType.Html;
                sCssUnit = "px";
                fCssUnitFactor = 4;
            }
            else if (pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                // Receipt preview at scale 1: margins that are not set become 40px, and the page
                // is 360 × 1 + 1 = 361px wide.
                if (fMarginLeft == iMarginDefault)   fMarginLeft   = iMarginDefault3;
                if (fMarginRight == iMarginDefault)  fMarginRight  = iMarginDefault3;
                if (fMarginTop == iMarginDefault)    fMarginTop    = iMarginDefault3;
                if (fMarginBottom == iMarginDefault) fMarginBottom = iMarginDefault3;
                iWidth = iMarginDefault4;
                iPrinterType = HtmlPrinterType.Raw;
                sCssUnit = "px";
                fCssUnitFactor = iMarginDefault5;
            }

            // Margins converted to CSS pixels. For example, a left margin of 15 mm on a page
            // printer gives 4 × 15 = 60.00px of padding.
            decimal fMarginTopInternal    = fCssUnitFactor * fMarginTop;
            decimal fMarginBottomInternal = fCssUnitFactor * fMarginBottom;
            decimal fMarginLeftInternal   = fCssUnitFactor * fMarginLeft;
            decimal fMarginRightInternal  = fCssUnitFactor * fMarginRight;
            string sTemp  = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />";
            // Numbers use en-US formatting so CSS gets a dot as the decimal separator. The white
            // div is the page, with the margins as its padding, on a grey body, and onselectstart
            // blocks mouse selection.
            sTemp += "<style>" + GetCss(iPrinterType, true, sCssUnit, fCssUnitFactor) + "</style></head><body onselectstart=\"return false;\" style=\"background-color: gray; width: " + (iWidth * fCssUnitFactor + iMarginDefault5).ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; overflow: auto; \">";
            sTemp += "<div style=\"width: " + (iWidth * fCssUnitFactor + iMarginDefault5).ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; height: 100%; border-right: 1px solid black; padding-left: " + fMarginLeftInternal.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; padding-right: " + fMarginRightInternal.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; padding-top: " + fMarginTopInternal.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; padding-bottom: " + fMarginBottomInternal.ToString("F2", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + sCssUnit + "; background-color: white; \">";
            sTemp += "" + sContent + "";
            sTemp += "</div></body></html>";
            // Once a document exists it is replaced in place through OpenNew and Write. Before the
            // first load, only DocumentText can set the content.
            if (m_pWebBrowser.Document != null)
            {
                m_pWebBrowser.Document.OpenNew(true);
                m_pWebBrowser.Document.Write(sTemp);
            }
            else
            {
                m_pWebBrowser.DocumentText = sTemp;
            }

            // After rendering, empty content gets a warning matching the printer type. With no
            // printer chosen, no warning is shown.
            if (pPrinter == null)
            {
                // Do nothing.
            }
            else if (pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                if (pInput == null || pInput.Length == 0)
                {
                    CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "4BBF300C", "Dokumenta ni mogoče tiskati na paragonski tiskalnik. Izberite navadni A4 tiskalnik."), CDebug.Error);
                }
            }
            else if (pPrinter.m_iType == HtmlPrinterType.Html)
            {
                if (pInput == null || pInput.Length == 0)
                {
                    CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "4BBF3008", "Dokumenta ni mogoče tiskati na izbrani tiskalnik."), CDebug.Error);
                }
            }

            // Hides any progress window a caller opened while building the content, also on
            // refreshes that did not open one.
            CWndProgress.Hide();
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void Cancel()
    {
        string sMessage;

        try
        {
            // Abort ends the modal dialog; OnClosed then resets the window.
            DialogResult = DialogResult.Abort;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void Reset()
    {
        string sMessage;

        try
        {
            // Restores every caller-set option to the state the constructor leaves. m_bPrint and
            // m_sLastError are kept so the caller can read them after ShowDialog returns.
            m_iMarginTop    = -1;
            m_iMarginLeft   = -1;
            m_iMarginRight  = -1;
            m_iMarginBottom = -1;
            m_iNumCopies    = 1;
            m_sFooter       = null;
            m_sCancelText   = CTranslator.Translate("WndPrintPreview" + "_" + "52860DFA", "zapri");
            m_sSubmitText   = CTranslator.Translate("WndPrintPreview" + "_" + "4BD1A3B6", "tiskaj");
            //-------------------------
            m_bDisallowPrint  = false;
            m_bDisallowSubmit = false;
            m_bExternalPrint  = false;
            //-------------------------
            m_iPartner        = null;
            m_sDocumentName   = null;
            m_sOnShownMessage = null;

            // Blanks the browser so the next showing starts without the previous document, using
            // the same replace-or-set choice as InitializePreview.
            string sBody = "<html><head></head><body></body></html>";
            if (m_pWebBrowser.Document != null)
            {
                m_pWebBrowser.Document.OpenNew(true);
                m_pWebBrowser.Document.Write(sBody);
            }
            else
            {
                m_pWebBrowser.DocumentText = sBody;
            }

            // Display columns must be added again before each showing, because this removes them
            // from the key map, the list and the panel.
            ClearDisplayColumns();

            // Callbacks are dropped, so each caller must set its own before ShowDialog or Print.
            m_pCallBack     = null;
            m_pCallBackData = null;

            m_pAfterPrintCallBack     = null;
            m_pAfterPrintCallBackData = null;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public CHtmlPrinter GetPrinter()
    {
        string sMessage;

        try
        {
            // Null also when the placeholder item is selected.
            if (m_pPrinter != null)
            {
                return m_pPrinter.m_pValue as CHtmlPrinter;
            }
        }
        catch (Exception e)
        {
            sMessage = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return null;
    }
    //------------------------------------------------------------------------------------------------
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // Captions are applied here so changes made before ShowDialog take effect.
            m_pCancel.Text = m_sCancelText;
            m_pSubmit.Text = m_sSubmitText;

            // The printer list is rebuilt on every load, so it follows the current contents of
            // CHtmlPrinters.
            InitializePrinters();

            // The copies box starts at m_iNumCopies, and the print switch always starts checked.
            m_pNumCopies.m_pValue = m_iNumCopies;
            m_pPrint.Checked = true;
            // The print switch and its title are shown only in external print mode.
            if (m_bExternalPrint)
            {
                m_pLayout["pPrintTitle"].m_bVisible = true;
                m_pLayout["pPrint"].m_bVisible = true;
            }
            else
            {
                m_pLayout["pPrintTitle"].m_bVisible = false;
                m_pLayout["pPrint"].m_bVisible = false;
            }

            // The selection is cleared with events disabled, so the saved default printer is not
            // overwritten as null at this point.
            m_pPrinter.m_bEventsDisabled = true;
            m_pPrinter.m_pValue = null;
            m_pPrinter.m_bEventsDisabled = false;

            // The saved default printer is matched by title, with events still disabled during
            // selection. There is no break, so if titles repeat the last match wins; with no match
            // the placeholder stays selected.
            if ((CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Documents"].GetAttribute("sDefaultPrinter")) as string) != "")
            {
                for (int iI = 0; iI < m_pPrinter.Items.Count; iI++)
                {
                    CComboBoxItem pItem = m_pPrinter.Items[iI] as CComboBoxItem;
                    CHtmlPrinter pPrinter = pItem.m_pValue as CHtmlPrinter;
                    if (pPrinter == null)
                    {
                        continue;
                    }
                    if (pPrinter.m_sTitle == (CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Documents"].GetAttribute("sDefaultPrinter")) as string))
                    {
                        m_pPrinter.m_bEventsDisabled = true;
                        m_pPrinter.m_pValue = pPrinter;
                        m_pPrinter.m_bEventsDisabled = false;
                    }
                }
            }

            // The first render happens here, after the printer is selected, so the preview matches
            // that printer's type.
            StringBuilder pData = null;
            if (m_pCallBack != null)
            {
                pData = m_pCallBack(m_pCallBackData);
            }
            InitializePreview(pData);

            // Display columns are shown only when some were added and a content callback exists.
            // SetFlowBreak puts each control on its own line.
            if (m_aDisplayColumns.Count > 0 && m_pCallBack != null)
            {
                m_pLayout["pDisplayColumnsContainer"].m_bVisible = true;
                for (int iI = 0; iI < m_aDisplayColumns.Count; iI++)
                {
                    Control pControl = m_aDisplayColumns[iI];
                    m_pDisplayColumnsPanel.Controls.Add(pControl);
                    m_pDisplayColumnsPanel.SetFlowBreak(pControl, true);
                }
            }
            else
            {
                m_pLayout["pDisplayColumnsContainer"].m_bVisible = false;
            }

            // Submit visibility is set on every load, because the window is reused across callers.
            if (m_bDisallowSubmit)
            {
                m_pSubmit.Visible = false;
            }
            else
            {
                m_pSubmit.Visible = true;
            }

            // With printing disallowed, the whole printer, copies and print switch block is
            // hidden.
            if (m_bDisallowPrint)
            {
                m_pLayout["pPrinterSettings"].m_bVisible = false;
            }
            else
            {
                m_pLayout["pPrinterSettings"].m_bVisible = true;
            }

            bool bPdfPrinterAvailable  = false;
            bool bSendMailPdfAvailable = false;
            // PDF export and mail both need a PDFCreator printer, so both buttons share one flag
            // and the first match ends the search.
            if (!m_bDisallowPrint && !m_bExternalPrint)
            {
                for (int iI = 0; iI < m_pPrinter.Items.Count; iI++)
                {
                    CComboBoxItem pItem = m_pPrinter.Items[iI] as CComboBoxItem;
                    CHtmlPrinter pPrinter = pItem.m_pValue as CHtmlPrinter;
                    if (pPrinter == null)
                    {
                        continue;
                    }
                    if (pPrinter.m_bPDFCreator)
                    {
                        bPdfPrinterAvailable  = true;
                        bSendMailPdfAvailable = true;
                        break;
                    }
                }
            }
            m_pPrintPdf.Visible = bPdfPrinterAvailable;
            m_pSendMail.Visible = bSendMailPdfAvailable;
        }
        catch (Exception e)
        {
            sMessage = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnClosed(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // Closing always resets the shared window for the next caller and allows a new modal
            // showing.
            Reset();
            m_bShown = false;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void SetCallBack(CallBack pCallBack, object pData)
    {
        string sMessage;

        try
        {
            // Replaces any previous callback. It must be set before ShowDialog, because OnLoad
            // calls it at once to render the preview.
            m_pCallBack     = pCallBack;
            m_pCallBackData = pData;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void SetAfterPrintCallBack(AfterPrintCallBack pCallBack, object pData)
    {
        string sMessage;

        try
        {
            // Replaces any previous callback. Print calls it after each copy until Reset clears
            // it.
            m_pAfterPrintCallBack     = pCallBack;
            m_pAfterPrintCallBackData = pData;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void InitializeSendMailMenu()
    {
        string sMessage;

        try
        {
            // The content is converted by the selected printer's type, as in InitializePreview. No
            // printer means page HTML.
            CHtmlPrinter pPrinter = null;
            pPrinter = m_pPrinter.m_pValue as CHtmlPrinter;
            StringBuilder pData = null;
            StringBuilder pPreview = null;
            if (m_pCallBack != null)
            {
                pPreview = m_pCallBack(m_pCallBackData);
            }
            if (pPrinter != null && pPrinter.m_iType == HtmlPrinterType.Raw)
            {
                pData = GetHtmlContent(HtmlPrinterType.Raw, pPreview);
            }
            else
            {
                pData = GetHtmlContent(HtmlPrinterType.Html, pPreview);
            }
            string sContent = "";
            if (pData != null)
            {
                sContent = pData.ToString();
            }

            // The converted content, partner and document name go to the shared mail menu builder.
            // SendMail_Finished closes the window once sending succeeds.
            CManager.SendMailMenu(m_pSendMailMenu.Items, pData, null, null, m_iPartner, m_sDocumentName, this.SendMail_Finished);
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public new DialogResult ShowDialog()
    {
        string sMessage;

        try
        {
            // While the window is already shown, calling again only rebuilds the preview from the
            // current callback and returns Abort, without opening a second modal loop.
            if (m_bShown)
            {
                StringBuilder pData = null;
                if (m_pCallBack != null)
                {
                    pData = m_pCallBack(m_pCallBackData);
                }
                InitializePreview(pData);
                return DialogResult.Abort;
            }

            // Set before base.ShowDialog, which blocks until the window closes; by then OnClosed
            // has cleared it again.
            m_bShown = true;
            return base.ShowDialog();
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Reached only after an exception.
        return DialogResult.Abort;
    }
    //------------------------------------------------------------------------------------------------
    public void AddDescription(string sKey, string sTitle)
    {
        string sMessage;

        try
        {
            // A 12px underlined label with 5px of top padding, used as a heading between display
            // column checkboxes.
            CLabel pDescription = new CLabel();
            pDescription.Dock = DockStyle.None;
            pDescription.AutoSize = true;
            pDescription.Text = sTitle;
            pDescription.Font = new Font("Arial", 12, FontStyle.Underline, GraphicsUnit.Pixel);
            Padding pPadding = new Padding(0, 5, 0, 0);
            pDescription.Padding = pPadding;
            // A repeated key drops the new label, so the first one with that key stays.
            if (!m_pDisplayColumns.ContainsKey(sKey))
            {
                m_aDisplayColumns.Add(pDescription);
                m_pDisplayColumns[sKey] = pDescription;
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public CCheckBox AddDisplayColumn(string sKey, string sTitle, [MarshalAs(UnmanagedType.U1)] bool bValue)
    {
        string sMessage;

        try
        {
            // The checkbox is returned even when its key was already used. In that case it is not
            // registered and never appears in the panel.
            CCheckBox pCheckbox = new CCheckBox();
            pCheckbox.Dock = DockStyle.None;
            pCheckbox.AutoSize = true;
            pCheckbox.Checked = bValue;
            pCheckbox.Text = sTitle;
            // Toggling a registered checkbox rebuilds the preview through OnValueChanged.
            pCheckbox.ValueChanged += new EventHandler(this.OnValueChanged);
            if (!m_pDisplayColumns.ContainsKey(sKey))
            {
                m_aDisplayColumns.Add(pCheckbox);
                m_pDisplayColumns[sKey] = pCheckbox;
            }
            return pCheckbox;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return null;
    }
    //------------------------------------------------------------------------------------------------
    public CCheckBox GetDisplayColumn(string sKey)
    {
        string sMessage;

        try
        {
            // Returns null for an unknown key, or for a key that belongs to a description label.
            if (m_pDisplayColumns.ContainsKey(sKey))
            {
                CCheckBox pControl = m_pDisplayColumns[sKey] as CCheckBox;
                if (pControl != null)
                {
                    return pControl;
                }
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return null;
    }
    //------------------------------------------------------------------------------------------------
    public void ClearDisplayColumns()
    {
        string sMessage;

        try
        {
            // Both collections and the panel are cleared together, so OnLoad never adds a stale
            // control.
            m_pDisplayColumns.Clear();
            m_aDisplayColumns.Clear();
            m_pDisplayColumnsPanel.Controls.Clear();
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void InitializePrinters()
    {
        string sMessage;

        try
        {
            // Events stay disabled while the list is rebuilt, so clearing the items does not save
            // or render anything.
            m_pPrinter.m_bEventsDisabled = true;
            m_pPrinter.Items.Clear();
            // The placeholder item comes first, with a null value; GetPrinter and Submit treat
            // that as no printer chosen.
            m_pPrinter.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndPrintPreview" + "_" + "4B4C93B6", "Izberite tiskalnik")));
            System.Collections.IDictionaryEnumerator pEnumerator = (System.Collections.IDictionaryEnumerator)CHtmlPrinters.Instance.m_pPrinters.GetEnumerator();
            while (pEnumerator.MoveNext())
            {
                CHtmlPrinter pPrinter = pEnumerator.Value as CHtmlPrinter;
                // Only page (Html) and receipt (Raw) printers are listed, in the registry's
                // enumeration order.
                if (pPrinter.m_iType == HtmlPrinterType.Html || pPrinter.m_iType == HtmlPrinterType.Raw)
                {
                    m_pPrinter.Items.Add(new CComboBoxItem(pPrinter, pPrinter.m_sTitle));
                }
            }
            m_pPrinter.m_bEventsDisabled = false;
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void SendMail_Finished([MarshalAs(UnmanagedType.U1)] bool bSuccessful)
    {
        string sMessage;

        try
        {
            // Only a successful send closes the window; after a failure the user can try again.
            if (bSuccessful)
            {
                DialogResult = DialogResult.OK;
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        string sMessage;

        try
        {
            switch (pArgs.KeyCode)
            {
                // Enter is consumed even when submitting is disallowed, so it does nothing in that
                // case.
                case Keys.Enter:
                {
                    if (m_bDisallowSubmit == false)
                    {
                        Submit();
                    }
                    pArgs.Handled = true;
                    break;
                }
                // Escape always cancels, closing the window with Abort.
                case Keys.Escape:
                {
                    Cancel();
                    pArgs.Handled = true;
                    break;
                }
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnShown(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // The warning appears after the window is visible, so it shows on top of the preview.
            if (m_sOnShownMessage != null && m_sOnShownMessage.Equals("") == false)
            {
                CDebug.Show(m_sOnShownMessage, CDebug.Warning);
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnValueChanged(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // A printer change by the user is saved immediately as the new default, with null for
            // the placeholder. The preview is then rebuilt for the new printer type.
            if (pSender == m_pPrinter)
            {
                CHtmlPrinter pPrinter = m_pPrinter.m_pValue as CHtmlPrinter;
                if (pPrinter == null)
                {
                    COptions.m_pOptions["Options"]["Documents"].SetAttribute("sDefaultPrinter", CXml.ObjToXml(null));
                }
                else
                {
                    COptions.m_pOptions["Options"]["Documents"].SetAttribute("sDefaultPrinter", CXml.ObjToXml(pPrinter.m_sTitle));
                }
                COptions.SaveOptions();

                StringBuilder pData = null;
                if (m_pCallBack != null)
                {
                    pData = m_pCallBack(m_pCallBackData);
                }
                InitializePreview(pData);
            }
            // A toggled display column checkbox rebuilds the preview from the callback. Senders
            // that are not registered are ignored.
            for (int iI = 0; iI < m_aDisplayColumns.Count; iI++)
            {
                Control pControl = m_aDisplayColumns[iI];
                if (pSender == pControl)
                {
                    StringBuilder pData = null;
                    if (m_pCallBack != null)
                    {
                        pData = m_pCallBack(m_pCallBackData);
                    }
                    InitializePreview(pData);
                }
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnResize(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // The maximized flag is always saved, but the size only while the window is not
            // maximized, so restoring it returns to the last normal size. The options are written
            // on every resize event.
            bool bMaximized = (this.WindowState == FormWindowState.Maximized);
            COptions.m_pOptions["Options"]["WndPrintPreview"].SetAttribute("bMaximized", CXml.ObjToXml(bMaximized));
            if (bMaximized == false)
            {
                COptions.m_pOptions["Options"]["WndPrintPreview"].SetAttribute("iWidth", CXml.ObjToXml(this.Width));
                COptions.m_pOptions["Options"]["WndPrintPreview"].SetAttribute("iHeight", CXml.ObjToXml(this.Height));
            }
            COptions.SaveOptions();
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public override void OnSubmit(object pSender, EventArgs pArgs)
    {
        string sMessage;

        try
        {
            // The submit button obeys m_bDisallowSubmit just as the Enter key does.
            if (pSender == m_pSubmit)
            {
                if (m_bDisallowSubmit == false)
                {
                    Submit();
                }
            }
            if (pSender == m_pCancel)
            {
                Cancel();
            }
            // PDF export: the content goes to the first listed PDFCreator printer, and the file is
            // then opened.
            if (pSender == m_pPrintPdf)
            {
                CHtmlPrinter pPdfPrinter = null;
                // The search skips the placeholder item's null value.
                for (int iI = 0; iI < m_pPrinter.Items.Count; iI++)
                {
                    CComboBoxItem pItem = m_pPrinter.Items[iI] as CComboBoxItem;
                    CHtmlPrinter pPrinter = pItem.m_pValue as CHtmlPrinter;
                    if (pPrinter == null)
                    {
                        continue;
                    }
                    if (pPrinter.m_bPDFCreator)
                    {
                        pPdfPrinter = pPrinter;
                        break;
                    }
                }
                if (pPdfPrinter == null)
                {
                    CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "52D90C2E", "Ne najdem tiskalnika PDFCreator."), CDebug.Error);
                    return;
                }

                StringBuilder pPreview = null;
                if (m_pCallBack != null)
                {
                    pPreview = m_pCallBack(m_pCallBackData);
                }
                StringBuilder pData = null;
                // The content is converted by the type of the printer selected in the box, not of
                // the PDF printer, so the PDF matches the preview. With no printer selected, it is
                // treated as page HTML.
                if (m_pPrinter.m_pValue == null || (m_pPrinter.m_pValue as CHtmlPrinter).m_iType == HtmlPrinterType.Html)
                {
                    pData = CWndPrintPreview.GetHtmlContent(HtmlPrinterType.Html, pPreview);
                }
                else if ((m_pPrinter.m_pValue as CHtmlPrinter).m_iType == HtmlPrinterType.Raw)
                {
                    pData = CWndPrintPreview.GetHtmlContent(HtmlPrinterType.Raw, pPreview);
                }
                else
                {
                    CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "52D9120B", "Dokumenta ni mogoče tiskati v PDF datoteko."), CDebug.Error);
                    return;
                }
                // Empty content cannot be exported, because GetHtmlContent returns an empty
                // builder for empty input.
                if (pData == null || pData.Length == 0)
                {
                    CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "52D90CDC", "Dokumenta ni mogoče tiskati v PDF."), CDebug.Error);
                    return;
                }

                SaveFileDialog pSaveDlg = new SaveFileDialog();
                pSaveDlg.Title = CTranslator.Translate("WndPrintPreview" + "_" + "52D90DBD", "Izberite mapo, kamor bo PDF datoteka shranjena");
                pSaveDlg.DefaultExt = "pdf";
                pSaveDlg.Filter = "PDF " + CTranslator.Translate("WndPrintPreview" + "_" + "FILESSMALL", "datoteke") + " (*.pdf)|*.pdf";
                string sFileNameWithoutExtension = null;
                // The document name with "/" turned into "-" becomes the suggested file name. For
                // example, "INV 12/2" becomes "INV 12-2.pdf".
                if (m_sDocumentName != null && m_sDocumentName.Equals("") == false)
                {
                    sFileNameWithoutExtension = m_sDocumentName.Replace("/", "-");
                    pSaveDlg.FileName = sFileNameWithoutExtension + ".pdf";
                }
                if (pSaveDlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // The progress window covers the export. It is hidden here on failure, and after
                // the file has been opened on success.
                CWndProgress.Show(0);
                CWndProgress.SetDescription(CTranslator.Translate("WndPrintPreview" + "_" + "52D91002", "Poteka izvoz dokumenta v PDF datoteko."));

                // One copy is printed to the chosen file under the job name "PDFCreator". A
                // failure is shown by Print itself because bAlert is true.
                if (CWndPrintPreview.Print(pPdfPrinter, pData, 1, "PDFCreator", pSaveDlg.FileName, true) == false)
                {
                    CWndProgress.Hide();
                    return;
                }

                Stopwatch pTimer;
                CDebug.Debug("CWndPrintPreview: Opening PDF with default Windows application.");
                pTimer = new Stopwatch();
                pTimer.Start();
                // Opens the saved file in the application registered for PDF files, and logs how
                // long starting it took.
                Process.Start(pSaveDlg.FileName);
                pTimer.Stop();
                CDebug.Debug("CWndPrintPreview: Opening PDF in " + pTimer.ElapsedMilliseconds + " ms.");

                CWndProgress.Hide();
                // A successful export closes the window with OK.
                DialogResult = DialogResult.OK;
            }
            if (pSender == m_pSendMail)
            {
                InitializeSendMailMenu();
                // The menu is shown once first so its height is known. It is then moved to the
                // point (0, -height) relative to the button, so it opens just above it. For
                // example, a height of 120 places it 120 pixels above the button's top-left
                // corner.
                m_pSendMailMenu.Show();
                int iY = m_pSendMailMenu.Height;
                Point pPosition = new Point(0, 0 - iY);
                Point pMenuPosition = pPosition;
                pMenuPosition = m_pSendMail.PointToScreen(pMenuPosition);
                m_pSendMailMenu.Show(pMenuPosition);
            }
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    public void OnOpening(object pSender, System.ComponentModel.CancelEventArgs pArgs)
    {
        string sMessage;

        try
        {
        }
        catch (Exception e)
        {
            sMessage  = e.Message;
            sMessage += "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    //------------------------------------------------------------------------------------------------
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        // On disposal, Destroy runs first, and the finally block makes sure the base disposal
        // happens even if Destroy throws. During finalization only the base class is disposed.
        if (bDisposing)
        {
            try
            {
                this.Destroy();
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
    //------------------------------------------------------------------------------------------------
}
//------------------------------------------------------------------------------------------------
