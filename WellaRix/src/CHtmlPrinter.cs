using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// How a printer is driven. Html: a page printer; documents are built as HTML and printed as pages
/// (margins, footer). Raw: a receipt printer; documents are built in the receipt markup (&lt;cr&gt;,
/// &lt;lf&gt;, &lt;b&gt;, &lt;cut&gt; ...) and sent as bytes through the spooler. TringPartner: a
/// fiscal printer driven by the Tring program through its command folder. Csv: no printer, only the
/// CSV export of a document (CPageDocuments).
/// </summary>
public enum HtmlPrinterType
{
    Html = 0,
    Raw = 1,
    TringPartner = 2,
    Csv = 3
}

/// <summary>
/// One printer as it is set on the printers page (Options/Printers/Printer, keyed by sTitle, the
/// printer's name in the system). The receipt markup is turned into the printer's own bytes through
/// m_pTranslations (tag to bytes), read from the Translation children of the printer's options
/// (&lt;Translation sFrom="&lt;cut&gt;" aTo="base64 bytes"/&gt;, imported from a printer file).
/// </summary>
public class CHtmlPrinter
{
    public string                   m_sTitle            = null;
    public HtmlPrinterType          m_iType             = HtmlPrinterType.Html;
    public string                   m_sType             = null;
    public string                   m_sNotice           = null;
    public bool                     m_bPDFCreator       = false;
    public ValueType                m_iPDFCreatorVersion = null;
    public int                      m_iHtmlPrintMethod  = 0;
    public bool                     m_bLog              = false;
    public string                   m_sTringCommandsFolder = null;
    public int                      m_iRawWidth         = 40;
    public int                      m_iDpi              = 203;
    public ValueType                m_iLogoMaxWidth     = null;
    public int                      m_iBaudRate         = 9600;
    public int                      m_iDataBits         = 8;
    public Parity                   m_pParity           = Parity.None;
    public Handshake                m_pHandshake        = Handshake.None;
    public StopBits                 m_pStopBits         = StopBits.One;
    public Hashtable                m_pTranslations     = new Hashtable();
    public string                   m_sLastError        = null;

    /// <summary>
    /// A printer of the given type that is not read from the options (e.g. the CSV export's
    /// "printer" of CPageDocuments).
    /// </summary>
    public CHtmlPrinter(HtmlPrinterType iType, string sTitle)
    {
        try
        {
            m_iType = iType;
            m_sTitle = sTitle;
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// A printer as the printers page stored it in Options/Printers/Printer.
    /// </summary>
    public CHtmlPrinter(XmlElement pXmlPrinter)
    {
        try
        {
            m_sTitle = CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sTitle")) as string;
            m_iType = TypeFromXml(pXmlPrinter.GetAttribute("sType"));
            m_sType = CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sType")) as string;
            m_sNotice = CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sNotice")) as string;
            m_bPDFCreator = (CXml.XmlToObj(typeof(bool), pXmlPrinter.GetAttribute("bPDFCreator")) as bool?) == true;
            m_iPDFCreatorVersion = CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iPDFCreatorVersion")) as ValueType;
            m_iHtmlPrintMethod = (CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iHtmlPrintMethod")) as int?) ?? 0;
            m_bLog = (CXml.XmlToObj(typeof(bool), pXmlPrinter.GetAttribute("bLog")) as bool?) == true;
            m_sTringCommandsFolder = CXml.XmlToObj(typeof(string), pXmlPrinter.GetAttribute("sTringCommandsFolder")) as string;
            m_iRawWidth = (CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iRawWidth")) as int?) ?? 40;
            m_iDpi = (CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iDpi")) as int?) ?? 203;
            m_iLogoMaxWidth = CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iLogoMaxWidth")) as ValueType;
            m_iBaudRate = (CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iBaudRate")) as int?) ?? 9600;
            m_iDataBits = (CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iDataBits")) as int?) ?? 8;
            m_pParity = (Parity)((CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iParity")) as int?) ?? (int)Parity.None);
            m_pHandshake = (Handshake)((CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iHandshake")) as int?) ?? (int)Handshake.None);
            m_pStopBits = (StopBits)((CXml.XmlToObj(typeof(int), pXmlPrinter.GetAttribute("iStopBits")) as int?) ?? (int)StopBits.One);

            m_pTranslations = new Hashtable();
            for (XmlElement pTranslation = pXmlPrinter.FirstChild as XmlElement; pTranslation != null; pTranslation = pTranslation.NextSibling as XmlElement)
            {
                if (pTranslation.Name != "Translation")
                {
                    continue;
                }
                string sFrom = CXml.XmlToObj(typeof(string), pTranslation.GetAttribute("sFrom")) as string;
                byte[] aTo = CXml.XmlToObj(typeof(byte[]), pTranslation.GetAttribute("aTo")) as byte[];
                if (sFrom == null || sFrom.Equals(""))
                {
                    continue;
                }
                m_pTranslations[sFrom] = (aTo == null) ? new byte[0] : aTo;
            }
        }
        catch (Exception e)
        {
            string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Printer@sType holds the type's name ("Html", "Raw", "TringPartner"), as a printer file
    /// imported on the printers page gives it; a number is read as the type's value. Anything else
    /// is a page printer.
    /// </summary>
    public static HtmlPrinterType TypeFromXml(string sType)
    {
        HtmlPrinterType iType;
        if (sType != null && Enum.TryParse<HtmlPrinterType>(sType.Trim(), true, out iType) && Enum.IsDefined(typeof(HtmlPrinterType), iType))
        {
            return iType;
        }
        return HtmlPrinterType.Html;
    }

    /// <summary>
    /// Prints pOutput iNumCopies times: a receipt printer gets the markup as its bytes, a page
    /// printer the HTML as pages with the margins (in millimetres) and the footer (the page setup
    /// codes &amp;d date, &amp;t time, &amp;p page, &amp;P pages, &amp;w document name, &amp;b
    /// left | centre | right). sFile, when given, receives the output instead of the printer
    /// (the PDF printer's file). Returns false with the reason in m_sLastError.
    /// </summary>
    public bool Print(StringBuilder pOutput, string sFile, string sDocumentName, int iNumCopies, int iMarginTop, int iMarginLeft, int iMarginRight, int iMarginBottom, string sFooter)
    {
        string sMessage;

        try
        {
            m_sLastError = null;
            if (iNumCopies < 1)
            {
                iNumCopies = 1;
            }
            if (m_bLog)
            {
                CDebug.Write("CHtmlPrinter::Print: " + m_sTitle + " (" + m_iType + "), \"" + sDocumentName + "\", " + iNumCopies + " copies" + (sFile == null ? "" : ", to " + sFile) + ".");
            }

            if (m_iType == HtmlPrinterType.Raw)
            {
                return PrintRaw(pOutput, sFile, sDocumentName, iNumCopies);
            }
            if (m_iType == HtmlPrinterType.Html)
            {
                return PrintHtml(pOutput, sFile, sDocumentName, iNumCopies, iMarginTop, iMarginLeft, iMarginRight, iMarginBottom, sFooter);
            }

            m_sLastError = CTranslator.Translate("HtmlPrinter_TYPE", "Tiskanje na ta tip tiskalnika ni podprto.");
            return false;
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            m_sLastError = CTranslator.Translate("HtmlPrinter_ERROR", "Napaka pri tiskanju") + ": " + e.Message;
        }

        return false;
    }

    #region raw

    /// <summary>
    /// The receipt markup as the printer's bytes: a tag found in m_pTranslations becomes its bytes,
    /// &lt;cr&gt; and &lt;lf&gt; without a translation become CR and LF, other tags are dropped (a
    /// &lt;label&gt; block with everything in it, when the printer has no label translation). The
    /// text between tags is encoded in the printer's code page (Printer@iCodePage, else the
    /// system's).
    /// </summary>
    public byte[] GetRawData(StringBuilder pOutput)
    {
        List<byte> aData = new List<byte>();
        string sMessage;

        try
        {
            string sText = pOutput == null ? "" : pOutput.ToString();
            Encoding pEncoding = Encoding.Default;
            int iI = 0;
            while (iI < sText.Length)
            {
                int iTag = sText.IndexOf('<', iI);
                int iEnd = iTag < 0 ? -1 : sText.IndexOf('>', iTag);
                if (iTag < 0 || iEnd < 0)
                {
                    aData.AddRange(pEncoding.GetBytes(sText.Substring(iI)));
                    break;
                }
                if (iTag > iI)
                {
                    aData.AddRange(pEncoding.GetBytes(sText.Substring(iI, iTag - iI)));
                }
                string sTag = sText.Substring(iTag, iEnd - iTag + 1);
                iI = iEnd + 1;

                if (m_pTranslations.ContainsKey(sTag))
                {
                    aData.AddRange((byte[])m_pTranslations[sTag]);
                }
                else if (sTag == "<cr>")
                {
                    aData.Add(13);
                }
                else if (sTag == "<lf>")
                {
                    aData.Add(10);
                }
                else if (sTag == "<label>")
                {
                    // without a label translation the printer cannot take the label's template
                    int iLabelEnd = sText.IndexOf("</label>", iI);
                    iI = (iLabelEnd < 0) ? sText.Length : iLabelEnd + "</label>".Length;
                }
            }
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return aData.ToArray();
    }

    /// <summary>
    /// Sends the bytes as one RAW document per copy through the Windows spooler (winspool.drv); a
    /// printer on a serial port (COMn, /dev/...) gets them on the port with its serial settings.
    /// Where the spooler does not exist (Mono on Linux) the printer cannot be opened and the reason
    /// is the result.
    /// </summary>
    private bool PrintRaw(StringBuilder pOutput, string sFile, string sDocumentName, int iNumCopies)
    {
        byte[] aData = GetRawData(pOutput);

        if (m_sTitle != null && (m_sTitle.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || m_sTitle.StartsWith("/dev/")) && sFile == null)
        {
            try
            {
                using (SerialPort pPort = new SerialPort(m_sTitle, m_iBaudRate, m_pParity, m_iDataBits, m_pStopBits))
                {
                    pPort.Handshake = m_pHandshake;
                    pPort.Open();
                    for (int iCopy = 0; iCopy < iNumCopies; iCopy++)
                    {
                        pPort.Write(aData, 0, aData.Length);
                    }
                    pPort.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                m_sLastError = CTranslator.Translate("HtmlPrinter_OPEN", "Tiskalnika ni mogoče odpreti") + " (" + m_sTitle + "): " + e.Message;
                CDebug.Debug("CHtmlPrinter::PrintRaw: " + m_sLastError);
                return false;
            }
        }

        IntPtr hPrinter = IntPtr.Zero;
        try
        {
            if (!CWinSpool.OpenPrinter(m_sTitle, ref hPrinter, 0))
            {
                m_sLastError = CTranslator.Translate("HtmlPrinter_OPEN", "Tiskalnika ni mogoče odpreti") + " (" + m_sTitle + "): " + Marshal.GetLastWin32Error();
                CDebug.Debug("CHtmlPrinter::PrintRaw: " + m_sLastError);
                return false;
            }

            for (int iCopy = 0; iCopy < iNumCopies; iCopy++)
            {
                TDocInfo pDocInfo = new TDocInfo();
                pDocInfo.m_pDocName = sDocumentName;
                pDocInfo.m_pOutputFile = sFile;
                pDocInfo.m_pDataType = "RAW";
                if (!CWinSpool.StartDocPrinter(hPrinter, 1, pDocInfo))
                {
                    m_sLastError = CTranslator.Translate("HtmlPrinter_START", "Tiskalnik ne sprejme dokumenta") + " (" + m_sTitle + "): " + Marshal.GetLastWin32Error();
                    return false;
                }
                CWinSpool.StartPagePrinter(hPrinter);
                IntPtr pBytes = Marshal.AllocCoTaskMem(aData.Length);
                int iWritten = 0;
                bool bWritten;
                try
                {
                    Marshal.Copy(aData, 0, pBytes, aData.Length);
                    bWritten = CWinSpool.WritePrinter(hPrinter, pBytes, aData.Length, ref iWritten);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pBytes);
                }
                CWinSpool.EndPagePrinter(hPrinter);
                CWinSpool.EndDocPrinter(hPrinter);
                if (!bWritten || iWritten != aData.Length)
                {
                    m_sLastError = CTranslator.Translate("HtmlPrinter_WRITE", "Tiskalnik ni sprejel vseh podatkov") + " (" + m_sTitle + "): " + iWritten + "/" + aData.Length;
                    return false;
                }
            }
            return true;
        }
        catch (DllNotFoundException e)
        {
            // no Windows spooler on this system
            m_sLastError = CTranslator.Translate("HtmlPrinter_OPEN", "Tiskalnika ni mogoče odpreti") + " (" + m_sTitle + "): " + e.Message;
            CDebug.Debug("CHtmlPrinter::PrintRaw: " + m_sLastError);
            return false;
        }
        catch (EntryPointNotFoundException e)
        {
            m_sLastError = CTranslator.Translate("HtmlPrinter_OPEN", "Tiskalnika ni mogoče odpreti") + " (" + m_sTitle + "): " + e.Message;
            CDebug.Debug("CHtmlPrinter::PrintRaw: " + m_sLastError);
            return false;
        }
        finally
        {
            if (hPrinter != IntPtr.Zero)
            {
                CWinSpool.ClosePrinter(hPrinter);
            }
        }
    }

    #endregion

    #region html

    /// <summary>
    /// The text of an HTML document, one printed line per line: head, style and script are left
    /// out, line breaks, paragraphs, rows and blocks end a line, a table cell ends with a tab (a cell
    /// spanning columns with one for each), entities are decoded.
    /// </summary>
    public static string HtmlToText(string sHtml)
    {
        string sText = sHtml ?? "";
        sText = Regex.Replace(sText, "<(head|style|script)[^>]*>.*?</\\1\\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        sText = sText.Replace("\r", " ").Replace("\n", " ");
        sText = Regex.Replace(sText, "<br\\s*/?>|</p\\s*>|</tr\\s*>|</div\\s*>|</h[1-6]\\s*>|</li\\s*>|</table\\s*>|</thead\\s*>", "\n", RegexOptions.IgnoreCase);
        sText = Regex.Replace(sText, "<t([dh])\\b([^>]*)>(.*?)</t\\1\\s*>", pCell => pCell.Groups[3].Value + new string('\t', ColumnSpan(pCell.Groups[2].Value)), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        sText = Regex.Replace(sText, "</t[dh]\\s*>", "\t", RegexOptions.IgnoreCase);
        sText = Regex.Replace(sText, "<[^>]*>", "");
        sText = System.Net.WebUtility.HtmlDecode(sText).Replace('\u00A0', ' ');

        StringBuilder pText = new StringBuilder();
        bool bEmpty = true;
        foreach (string sLine in sText.Split('\n'))
        {
            string sClean = Regex.Replace(sLine, " +", " ").Trim(' ').TrimEnd('\t');
            if (sClean.Length == 0 && bEmpty)
            {
                continue;
            }
            pText.Append(sClean).Append('\n');
            bEmpty = sClean.Length == 0;
        }
        return pText.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// The columns a table cell with these attributes spans: its colspan, else one.
    /// </summary>
    private static int ColumnSpan(string sAttributes)
    {
        Match pSpan = Regex.Match(sAttributes, "colspan\\s*=\\s*[\"']?(\\d+)", RegexOptions.IgnoreCase);
        return pSpan.Success ? Math.Max(1, int.Parse(pSpan.Groups[1].Value)) : 1;
    }

    /// <summary>
    /// A footer with its page setup codes filled in, split at &amp;b into left, centre and right.
    /// </summary>
    public static string[] FooterSections(string sFooter, int iPage, int iPages, string sDocumentName)
    {
        string[] aSections = new string[] { "", "", "" };
        if (sFooter == null)
        {
            return aSections;
        }
        string sText = sFooter.Replace("&&", "\u0001");
        sText = sText.Replace("&d", DateTime.Now.ToShortDateString());
        sText = sText.Replace("&D", DateTime.Now.ToLongDateString());
        sText = sText.Replace("&t", DateTime.Now.ToShortTimeString());
        sText = sText.Replace("&T", DateTime.Now.ToLongTimeString());
        sText = sText.Replace("&p", iPage.ToString());
        sText = sText.Replace("&P", iPages.ToString());
        sText = sText.Replace("&w", sDocumentName ?? "");
        sText = sText.Replace("&u", "");
        string[] aParts = sText.Split(new string[] { "&b" }, StringSplitOptions.None);
        for (int iI = 0; iI < aParts.Length && iI < 3; iI++)
        {
            aSections[iI] = aParts[iI].Replace("\u0001", "&");
        }
        // two sections are left and right, as the browser's page setup places them
        if (aParts.Length == 2)
        {
            aSections[2] = aSections[1];
            aSections[1] = "";
        }
        return aSections;
    }

    /// <summary>
    /// Prints the HTML's text on the system printer m_sTitle through System.Drawing.Printing (to
    /// sFile when given), page by page with the margins and the footer.
    /// </summary>
    private bool PrintHtml(StringBuilder pOutput, string sFile, string sDocumentName, int iNumCopies, int iMarginTop, int iMarginLeft, int iMarginRight, int iMarginBottom, string sFooter)
    {
        bool bInstalled = false;
        foreach (string sPrinter in PrinterSettings.InstalledPrinters)
        {
            if (sPrinter == m_sTitle)
            {
                bInstalled = true;
            }
        }
        if (!bInstalled)
        {
            m_sLastError = CTranslator.Translate("HtmlPrinter_NOTINSTALLED", "Tiskalnik ni nameščen") + ": " + m_sTitle;
            CDebug.Debug("CHtmlPrinter::PrintHtml: " + m_sLastError);
            return false;
        }

        string[] aLines = HtmlToText(pOutput == null ? "" : pOutput.ToString()).Split('\n');
        Font pFont = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Point);
        StringFormat pFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
        // each line's font and the left edges of its table cells (null for a line of text)
        Font[] aFonts = null;
        float[][] aColumns = null;

        PrintDocument pDocument = new PrintDocument();
        try
        {
            pDocument.PrinterSettings.PrinterName = m_sTitle;
            pDocument.PrinterSettings.Copies = (short)iNumCopies;
            if (sFile != null)
            {
                pDocument.PrinterSettings.PrintToFile = true;
                pDocument.PrinterSettings.PrintFileName = sFile;
            }
            pDocument.DocumentName = (sDocumentName == null || sDocumentName.Equals("")) ? m_sTitle : sDocumentName;
            // millimetres to hundredths of an inch
            pDocument.DefaultPageSettings.Margins = new Margins(
                (int)Math.Round(iMarginLeft / 0.254), (int)Math.Round(iMarginRight / 0.254),
                (int)Math.Round(iMarginTop / 0.254), (int)Math.Round(iMarginBottom / 0.254));
            pDocument.PrintController = new StandardPrintController();

            int iLine = 0;
            int iPage = 0;
            int iPages = 1;
            pDocument.BeginPrint += delegate (object pSender, PrintEventArgs pArgs)
            {
                iLine = 0;
                iPage = 0;
            };
            pDocument.PrintPage += delegate (object pSender, PrintPageEventArgs pArgs)
            {
                Graphics pGraphics = pArgs.Graphics;
                float fLineHeight = pFont.GetHeight(pGraphics);
                Rectangle pBounds = MarginBounds(pArgs);
                // the last line of the page is the footer's
                int iLinesPerPage = Math.Max(1, (int)(pBounds.Height / fLineHeight) - (sFooter == null ? 0 : 2));
                iPages = Math.Max(1, (aLines.Length + iLinesPerPage - 1) / iLinesPerPage);
                iPage++;
                if (aColumns == null)
                {
                    LayoutTables(pGraphics, aLines, pFont, pBounds.Width, out aFonts, out aColumns);
                }

                float fY = pBounds.Top;
                for (int iI = 0; iI < iLinesPerPage && iLine < aLines.Length; iI++, iLine++)
                {
                    if (aColumns[iLine] == null)
                    {
                        pGraphics.DrawString(aLines[iLine], pFont, Brushes.Black, pBounds.Left, fY, pFormat);
                    }
                    else
                    {
                        // a cell runs to the next cell with text, or to the page's right margin
                        string[] aCells = aLines[iLine].Split('\t');
                        for (int iCell = 0; iCell < aCells.Length; iCell++)
                        {
                            int iNext = iCell + 1;
                            while (iNext < aCells.Length && aCells[iNext].Trim().Length == 0)
                            {
                                iNext++;
                            }
                            float fLeft = pBounds.Left + aColumns[iLine][iCell];
                            float fRight = iNext < aCells.Length ? pBounds.Left + aColumns[iLine][iNext] : pBounds.Right;
                            pGraphics.DrawString(aCells[iCell].Trim(), aFonts[iLine], Brushes.Black, new RectangleF(fLeft, fY, fRight - fLeft, fLineHeight), pFormat);
                        }
                    }
                    fY += fLineHeight;
                }

                if (sFooter != null)
                {
                    string[] aFooter = FooterSections(sFooter, iPage, iPages, pDocument.DocumentName);
                    float fFooterY = pBounds.Bottom - fLineHeight;
                    pGraphics.DrawString(aFooter[0], pFont, Brushes.Black, pBounds.Left, fFooterY);
                    SizeF pCenter = pGraphics.MeasureString(aFooter[1], pFont);
                    pGraphics.DrawString(aFooter[1], pFont, Brushes.Black, pBounds.Left + (pBounds.Width - pCenter.Width) / 2, fFooterY);
                    SizeF pRight = pGraphics.MeasureString(aFooter[2], pFont);
                    pGraphics.DrawString(aFooter[2], pFont, Brushes.Black, pBounds.Right - pRight.Width, fFooterY);
                }

                pArgs.HasMorePages = iLine < aLines.Length;
            };

            pDocument.Print();
            return true;
        }
        catch (InvalidPrinterException e)
        {
            m_sLastError = CTranslator.Translate("HtmlPrinter_NOTINSTALLED", "Tiskalnik ni nameščen") + ": " + e.Message;
            CDebug.Debug("CHtmlPrinter::PrintHtml: " + m_sLastError);
            return false;
        }
        finally
        {
            pDocument.Dispose();
            if (aFonts != null)
            {
                foreach (Font pTableFont in aFonts)
                {
                    if (pTableFont != null && pTableFont != pFont)
                    {
                        pTableFont.Dispose();
                    }
                }
            }
            pFont.Dispose();
            pFormat.Dispose();
        }
    }

    /// <summary>
    /// The page's margin bounds in the units text is placed in: Mono's printing places text in
    /// points, while its page settings (and the lines it draws) are in hundredths of an inch.
    /// </summary>
    public static Rectangle MarginBounds(PrintPageEventArgs pArgs)
    {
        Rectangle pBounds = pArgs.MarginBounds;
        if (CSystem.Target == CSystem.OS.Mono)
        {
            pBounds = new Rectangle((int)(pBounds.X * 0.72f), (int)(pBounds.Y * 0.72f), (int)(pBounds.Width * 0.72f), (int)(pBounds.Height * 0.72f));
        }
        return pBounds;
    }

    /// <summary>
    /// A run of lines with tabs (HtmlToText's table rows) is a table: each column is as wide as the
    /// widest of its cells; a cell followed by empty ones runs over them, and the last of them is
    /// widened where they are too narrow for it. A table wider than fWidth is set in a smaller font,
    /// so all its columns are inside the page. Lines without tabs get no columns.
    /// </summary>
    private static void LayoutTables(Graphics pGraphics, string[] aLines, Font pFont, float fWidth, out Font[] aFonts, out float[][] aColumns)
    {
        aFonts = new Font[aLines.Length];
        aColumns = new float[aLines.Length][];
        int iStart = 0;
        while (iStart < aLines.Length)
        {
            int iEnd = iStart;
            while (iEnd < aLines.Length && aLines[iEnd].IndexOf('\t') >= 0)
            {
                iEnd++;
            }
            if (iEnd == iStart)
            {
                iStart++;
                continue;
            }
            List<float> aWidths = new List<float>();
            float fPadding = pFont.GetHeight(pGraphics) / 2;
            // the cells of one column first, then those running over empty ones
            for (int iPass = 0; iPass < 2; iPass++)
            {
                for (int iLine = iStart; iLine < iEnd; iLine++)
                {
                    string[] aCells = aLines[iLine].Split('\t');
                    while (aWidths.Count < aCells.Length)
                    {
                        aWidths.Add(0);
                    }
                    for (int iCell = 0; iCell < aCells.Length; iCell++)
                    {
                        int iSpan = 1;
                        while (iCell + iSpan < aCells.Length && aCells[iCell + iSpan].Trim().Length == 0)
                        {
                            iSpan++;
                        }
                        if ((iSpan == 1) != (iPass == 0) || aCells[iCell].Trim().Length == 0)
                        {
                            continue;
                        }
                        float fSpanned = 0;
                        for (int iColumn = iCell; iColumn < iCell + iSpan; iColumn++)
                        {
                            fSpanned += aWidths[iColumn];
                        }
                        aWidths[iCell + iSpan - 1] += Math.Max(0, pGraphics.MeasureString(aCells[iCell].Trim(), pFont).Width + fPadding - fSpanned);
                    }
                }
            }
            float fTotal = 0;
            foreach (float fColumn in aWidths)
            {
                fTotal += fColumn;
            }
            float fScale = fTotal > fWidth ? fWidth / fTotal : 1;
            Font pTableFont = fScale < 1 ? new Font(pFont.FontFamily, pFont.Size * fScale, pFont.Style, pFont.Unit) : pFont;
            float[] aLefts = new float[aWidths.Count];
            for (int iColumn = 1; iColumn < aWidths.Count; iColumn++)
            {
                aLefts[iColumn] = aLefts[iColumn - 1] + aWidths[iColumn - 1] * fScale;
            }
            for (int iLine = iStart; iLine < iEnd; iLine++)
            {
                aFonts[iLine] = pTableFont;
                aColumns[iLine] = aLefts;
            }
            iStart = iEnd;
        }
    }

    #endregion
}

/// <summary>
/// The printers set on the printers page, by title: the enabled Printer elements of
/// Options/Printers. CManager.InitializePrinters reads them again after a change.
/// </summary>
public class CHtmlPrinters
{
    public static CHtmlPrinters                 m_pInstance = null;
    public Dictionary<string, CHtmlPrinter>     m_pPrinters = new Dictionary<string, CHtmlPrinter>();

    public static CHtmlPrinters Instance
    {
        get
        {
            string sMessage;
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CHtmlPrinters();
                    m_pInstance.InitializePrinters();
                }
            }
            catch (Exception e)
            {
                sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Reads the enabled printers from Options/Printers again.
    /// </summary>
    public void InitializePrinters()
    {
        string sMessage;
        try
        {
            m_pPrinters.Clear();
            if (COptions.m_pOptions == null || COptions.m_pOptions["Options"] == null || COptions.m_pOptions["Options"]["Printers"] == null)
            {
                return;
            }
            for (XmlElement pXmlPrinter = COptions.m_pOptions["Options"]["Printers"].FirstChild as XmlElement; pXmlPrinter != null; pXmlPrinter = pXmlPrinter.NextSibling as XmlElement)
            {
                if (pXmlPrinter.Name != "Printer")
                {
                    continue;
                }
                if ((CXml.XmlToObj(typeof(bool), pXmlPrinter.GetAttribute("bEnabled")) as bool?) != true)
                {
                    continue;
                }
                CHtmlPrinter pPrinter = new CHtmlPrinter(pXmlPrinter);
                if (pPrinter.m_sTitle == null || pPrinter.m_sTitle.Equals(""))
                {
                    continue;
                }
                m_pPrinters[pPrinter.m_sTitle] = pPrinter;
            }
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}

partial class CManager
{
    /// <summary>
    /// Reads the printers set on the printers page again (after the page changed them).
    /// </summary>
    public void InitializePrinters()
    {
        string sMessage;
        try
        {
            CHtmlPrinters.Instance.InitializePrinters();
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}

partial class CManager
{
    /// <summary>
    /// Called when a document sent from SendMailMenu has been handed to the mail program (true)
    /// or could not be (false).
    /// </summary>
    public delegate void SendMailFinished(bool bSuccessful);

    /// <summary>
    /// Fills the print preview's "e-pošta" menu: one entry per mail template of
    /// Options/MailTemplates (Template sTitle, sSubject, sBody), or one entry with sSubject (else
    /// the document name) and sBody when there is none. An entry prints pData to a PDF file on the
    /// PDF printer (the first printer with PDF Creator) and hands the file, with the partner's
    /// e-mail address (iPartner) as the recipient, to the mail program (Simple MAPI). pFinished
    /// gets the result.
    /// </summary>
    public static void SendMailMenu(System.Windows.Forms.ToolStripItemCollection pItems, StringBuilder pData, string sSubject, string sBody, ValueType iPartner, string sDocumentName, SendMailFinished pFinished)
    {
        string sMessage;
        try
        {
            pItems.Clear();
            System.Collections.Generic.List<string[]> aTemplates = new System.Collections.Generic.List<string[]>();
            XmlElement pXmlTemplates = COptions.m_pOptions["Options"]["MailTemplates"];
            for (XmlElement pXmlTemplate = (pXmlTemplates == null) ? null : pXmlTemplates.FirstChild as XmlElement; pXmlTemplate != null; pXmlTemplate = pXmlTemplate.NextSibling as XmlElement)
            {
                aTemplates.Add(new string[] {
                    CXml.XmlToObj(typeof(string), pXmlTemplate.GetAttribute("sTitle")) as string,
                    CXml.XmlToObj(typeof(string), pXmlTemplate.GetAttribute("sSubject")) as string,
                    CXml.XmlToObj(typeof(string), pXmlTemplate.GetAttribute("sBody")) as string });
            }
            if (aTemplates.Count == 0)
            {
                aTemplates.Add(new string[] { CTranslator.Translate("Manager_SENDMAILPDF", "Pošlji kot PDF"), sSubject ?? sDocumentName, sBody });
            }

            foreach (string[] aTemplate in aTemplates)
            {
                string[] aSend = aTemplate;
                System.Windows.Forms.ToolStripMenuItem pItem = new System.Windows.Forms.ToolStripMenuItem(aSend[0]);
                pItem.Click += delegate (object pSender, EventArgs pArgs)
                {
                    bool bSent = SendMailPdf(pData, aSend[1], aSend[2], iPartner, sDocumentName);
                    if (pFinished != null)
                    {
                        pFinished(bSent);
                    }
                };
                pItems.Add(pItem);
            }
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private static bool SendMailPdf(StringBuilder pData, string sSubject, string sBody, ValueType iPartner, string sDocumentName)
    {
        string sMessage;
        try
        {
            CHtmlPrinter pPdfPrinter = null;
            foreach (CHtmlPrinter pPrinter in CHtmlPrinters.Instance.m_pPrinters.Values)
            {
                if (pPrinter.m_bPDFCreator)
                {
                    pPdfPrinter = pPrinter;
                    break;
                }
            }
            if (pPdfPrinter == null)
            {
                CDebug.Show(CTranslator.Translate("WndPrintPreview" + "_" + "52D90C2E", "Ne najdem tiskalnika PDFCreator."), CDebug.Error);
                return false;
            }

            string sName = (sDocumentName == null || sDocumentName.Equals("")) ? "dokument" : sDocumentName.Replace("/", "-");
            string sFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sName + ".pdf");
            if (!CWndPrintPreview.Print(pPdfPrinter, pData, 1, "PDFCreator", sFile, true))
            {
                return false;
            }

            string sAddress = null;
            if (iPartner != null)
            {
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].AppendChild(pRequest.CreateElement("GetPartners"));
                pRequest["Packet"]["GetPartners"].SetAttribute("iPartner", CXml.ObjToXml(iPartner));
                CCommunicationDocument pReply = Send(m_pSession, pRequest, m_iTimeoutConnection, m_iTimeoutSendHeaderAndContent, m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (pReply != null && pReply["Packet"] != null && pReply["Packet"]["Partner"] != null)
                {
                    sAddress = CXml.XmlToObj(typeof(string), pReply["Packet"]["Partner"].GetAttribute("sEmail")) as string;
                }
            }

            try
            {
                int iResult = SendMailMapi(sAddress, sSubject, sBody, sFile);
                if (iResult == SUCCESS_SUCCESS)
                {
                    return true;
                }
                if (iResult != MAPI_USER_ABORT)
                {
                    CDebug.Show(CTranslator.Translate("Manager_SENDMAILERROR", "Napaka pri pošiljanju e-pošte") + " (MAPI " + iResult + ").", CDebug.Error);
                }
                return false;
            }
            catch (DllNotFoundException e)
            {
                CDebug.Show(CTranslator.Translate("Manager_SENDMAILERROR", "Napaka pri pošiljanju e-pošte") + ": " + e.Message, CDebug.Error);
                return false;
            }
        }
        catch (Exception e)
        {
            sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        return false;
    }
}
