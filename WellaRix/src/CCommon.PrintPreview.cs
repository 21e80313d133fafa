using System;

// Joins the build together with CWndPrintPreview.cs (listed in OutOfBuild until then).
partial class CCommon
{
    /// <summary>
    /// Sets the values the print preview (CWndPrintPreview) uses for the next print: the page
    /// footer (null gives the preview's own date/page footer), the number of copies, the partner
    /// the document is for and the document name. Margins go back to unset, so the preview picks
    /// its defaults for the printer.
    /// </summary>
    public static void SetPrintPreviewDefaults(string sFooter, int iNumCopies, ValueType iPartner, string sDocumentName)
    {
        try
        {
            CWndPrintPreview.m_iMarginTop = -1;
            CWndPrintPreview.m_iMarginLeft = -1;
            CWndPrintPreview.m_iMarginRight = -1;
            CWndPrintPreview.m_iMarginBottom = -1;
            CWndPrintPreview.m_sFooter = sFooter;
            CWndPrintPreview.m_iNumCopies = iNumCopies < 1 ? 1 : iNumCopies;
            CWndPrintPreview.m_iPartner = iPartner;
            CWndPrintPreview.m_sDocumentName = sDocumentName;
        }
        catch (Exception pException)
        {
            string Report = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(Report);
            CDebug.Write(Report);
            CDebug.SendMail("Debug report", Report);
            CDebug.Show(Report, CDebug.Error);
        }
    }

    /// <summary>
    /// The usual defaults: the preview's own footer, one copy, no partner and no document name.
    /// </summary>
    public static void SetPrintPreviewDefaults()
    {
        SetPrintPreviewDefaults(null, 1, null, null);
    }
}
