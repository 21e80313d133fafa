using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

partial class
CDocument
{
	static System.Version
	m_pWebBrowserVersion = null;

	/// <summary>
	/// Builds one GetDocuments request that also asks the server to extend the office, cashier,
	/// company and document details, so a single round trip returns everything needed to print.
	/// Returns null when sending fails or the reply is not a CCommunicationDocument.
	/// </summary>
	public static CCommunicationDocument
	GetDocument(int iComputer, int iSequence, string sLanguage)
	{
		string						sDebug;

        CCommunicationDocument dDocument = null;
        try
        {
            CCommunicationDocument dRequest;
            // A null or empty language falls back to the registry language. The alternate language
            // below is always the registry language, so office and company texts still come back
            // when the requested language has no entry.
            if (sLanguage == null || sLanguage.Equals(""))
            {
                sLanguage = CManager.RegistryLanguage;
            }
            dRequest = new CCommunicationDocument();
            dRequest["Packet"].AppendChild(dRequest.CreateElement("GetDocuments"));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            dRequest["Packet"]["GetDocuments"].AppendChild(dRequest.CreateElement("GetOffices"));
            dRequest["Packet"]["GetDocuments"]["GetOffices"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            dRequest["Packet"]["GetDocuments"]["GetOffices"].SetAttribute("sAlternateLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendCashier", CXml.ObjToXml(true));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            dRequest["Packet"]["GetDocuments"].AppendChild(dRequest.CreateElement("GetCompanies"));
            dRequest["Packet"]["GetDocuments"]["GetCompanies"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            dRequest["Packet"]["GetDocuments"]["GetCompanies"].SetAttribute("sAlternateLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendDocuments", CXml.ObjToXml(true));
            // The exception is caught here, so callers get null and must check for it rather than
            // expect a throw.
            dDocument =     CManager.Send(CManager.m_pSession, dRequest,
                                                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                                                true, false, true, false) as
                            CCommunicationDocument;
        }
        catch (Exception xException)
        {
            sDebug =    xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
                        "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
		return
		dDocument;
	}

	/// <summary>
	/// Same as the three-argument overload with the registry language.
	/// </summary>
	public static CCommunicationDocument
	GetDocument(int iComputer, int iSequence)
	{
		CCommunicationDocument		dDocument;

		dDocument = GetDocument(iComputer, iSequence, null);

		return
		dDocument;
	}

	/// <summary>
	/// Convenience overload; the error level from the full call is dropped, and exceptions are
	/// reported here rather than passed to the caller.
	/// </summary>
	public static void
	PrintDocument(int iComputer, int iSequence, ValueType iType)
	{
        string sDebug;

        try
        {
            string sErrorLevel = null;
            PrintDocument(iComputer, iSequence, iType, ref sErrorLevel);
        }
        catch (Exception xException)
        {
            sDebug = xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
                    "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
	}

	/// <summary>
	/// Draws the title as a bold box exactly iRawWidth characters wide: two border characters plus
	/// iRawWidth - 2 inner columns. With width 10 and "TOTAL", the rows are " ________ ", "|  TOTAL
	/// |" and "|________|". Long titles wrap to several centred rows inside the borders.
	/// </summary>
	public static void
	AppendRawDocumentTitle(StringBuilder pOutput,
                           string sTitle, int iRawWidth)
	{
		string[]					sRows;
		string						sRow;
		int							iI;
		string						sDebug;

        try
        {
            // Alignment is forced to left first so the box is not shifted by whatever alignment
            // the previous output left active.
            pOutput.Append("<left>");
            pOutput.Append("<b>");
            pOutput.Append(" ");
            pOutput.Append(CFormat.Format("", CFormat.Left, "_", iRawWidth - 2));
            pOutput.Append(" ");
            pOutput.Append("<cr><lf>");
            // Wrapping uses "\n" only as a split marker; the rows are joined with printer line
            // breaks in the loop.
            sRows = CFormat.MultiLine(sTitle, iRawWidth - 2, "\n").Split('\n');
            for (iI = 0; iI < sRows.Length; iI++)
            {
                sRow = sRows[iI];
                // The line break goes before every row but the first, because the top border
                // already ended its line.
                if (iI > 0)
                {
                    pOutput.Append("<cr><lf>");
                }
                pOutput.Append("|");
                pOutput.Append(CFormat.Format(sRow, CFormat.Center, " ", iRawWidth - 2));
                pOutput.Append("|");
            }
            pOutput.Append("<cr><lf>");
            pOutput.Append("|");
            pOutput.Append(CFormat.Format("", CFormat.Left, "_", iRawWidth - 2));
            pOutput.Append("|");
            pOutput.Append("</b>");
            pOutput.Append("<cr><lf>");
        }
        catch (Exception xException)
        {
            sDebug = xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
                   "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
	}

	public class
	TSettings
	{
		public
		TSettings()
		{
		}
	}

	/// <summary>
	/// The ValueType fields hold boxed values, so null means "not forced".
	/// </summary>
	public class
	TFinalizeSettings
		: TSettings
	{
		public string				m_sForceTitle;
		public ValueType			m_pForceFromDate;
		public ValueType			m_pForceToDate;

		public
		TFinalizeSettings()
		{
		}
	}

	/// <summary>
	/// Overload that passes no settings and discards the error level.
	/// </summary>
	public static void
	GetDocumentString(CCommunicationDocument pDocument, ValueType iType,
					CHtmlPrinter pPrinter,
					StringBuilder pOutput)
	{
		string		sDebug;

        try
        {
            string ErrorLevel = null;
            CDocument.GetDocumentString(pDocument, iType, pPrinter, pOutput, ref ErrorLevel, null);
        }
        catch (Exception xException)
        {
            sDebug = xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
                        "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
	}

	/// <summary>
	/// Writes a footer only for raw printers. A null printer counts as HTML, so nothing is written,
	/// and pPrinter is only dereferenced on the raw path, where it is not null.
	/// </summary>
	public static void
	GetDocumentFooter(	CHtmlPrinter pPrinter,
						StringBuilder pOutput,
						XmlElement pXmlOffice
					)
	{
		string						sDebug;

        try
        {
            string sModulesPacket;
            HtmlPrinterType eType = (pPrinter == null) ? HtmlPrinterType.Html : pPrinter.m_iType;
            if (eType == HtmlPrinterType.Raw)
            {
                string sFile;
                ValueType iWidth;
                ValueType iHeight;
                bool bStretchProportional;
                bool bDither;
                bool bBlur;
                string sLeftText = "www.sample-vendor.example";

                if (pXmlOffice != null)
                {
                    sModulesPacket = CXml.XmlToObj(typeof(string), pXmlOffice.GetAttribute("sModulesPacket")) as string;
                    // A logo is used only for these three module packets, and only when the
                    // printer's translations know both <label> and <image>; otherwise a plain text
                    // line is printed instead.
                    if (sModulesPacket == "TS_Office_Fentavio1" || sModulesPacket == "TS_Office_Fentavio2" || sModulesPacket == "TS_Office_Fentavio3")
                    {
                        if (pPrinter.m_pTranslations.ContainsKey("<label>") && pPrinter.m_pTranslations.ContainsKey("<image>"))
                        {
                            sFile = "fentavio.gif.b64";
                            iWidth = null;
                            iHeight = null;
                            bStretchProportional = false;
                            bDither = true;
                            bBlur = false;
                        }
                        else
                        {
                            sLeftText = "Fentavio blagajna by Sample Vendor";
                            sFile = null;
                            iWidth = null;
                            iHeight = null;
                            bStretchProportional = true;
                            bDither = true;
                            bBlur = true;
                        }
                    }
                    else
                    {
                        sFile = null;
                        iWidth = null;
                        iHeight = null;
                        bStretchProportional = true;
                        bDither = true;
                        bBlur = true;
                    }
                }
                else
                {
                    sFile = null;
                    iWidth = null;
                    iHeight = null;
                    bStretchProportional = true;
                    bDither = true;
                    bBlur = true;
                }

                // The resource is decoded and re-saved as BMP, so the printer always receives BMP
                // data in base64, whatever format the resource was stored in.
                if (sFile != null)
                {
                    Bitmap pSource = new Bitmap
                    (
                        CResources.GetBase64Resource(sFile, "RCDATA")
                    );
                    MemoryStream pStream = new MemoryStream();
                    pSource.Save(pStream, ImageFormat.Bmp);
                    Byte[] pBytes = pStream.ToArray();
                    string sData = Convert.ToBase64String(pBytes);

                    pOutput.Append("<cr><lf>");
                    pOutput.Append("<center>");
                    pOutput.Append("<label>");
                    pOutput.Append("<LabelTemplate>");
                    pOutput.Append("<Image ");
                    // Width and height attributes are left out when null so the printer keeps the
                    // image's own size.
                    if (iWidth != null)
                    {
                        pOutput.Append("WIDTH=\"" + iWidth + "\" ");
                    }
                    if (iHeight != null)
                    {
                        pOutput.Append("HEIGHT=\"" + iHeight + "\" ");
                    }
                    pOutput.Append("STRETCH=\"" + CXml.ObjToXml(bStretchProportional) + "\" ");
                    pOutput.Append("DITHER=\"" + CXml.ObjToXml(bDither) + "\" ");
                    pOutput.Append("BLUR=\"" + CXml.ObjToXml(bBlur) + "\" ");
                    pOutput.Append("DATA=\"" + sData + "\" ");
                    pOutput.Append("/>");
                    pOutput.Append("</LabelTemplate>");
                    pOutput.Append("</label>");
                    // Alignment goes back to left so later output is not centred.
                    pOutput.Append("<left>");
                }
                else
                {
                    pOutput.Append("<cr><lf>");
                    pOutput.Append("<center>");
                    pOutput.Append(CFormat.MultiLine(sLeftText, pPrinter.m_iRawWidth, "<cr><lf>"));
                    pOutput.Append("<cr><lf>");
                    pOutput.Append("<left>");
                }
            }
        }
        catch (Exception xException)
        {
            sDebug = xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
                        "STACK TRACE: " + "\n" + Environment.StackTrace;
            CDebug.Debug(sDebug);
            CDebug.Write(sDebug);
            CDebug.SendMail("Debug report", sDebug);
            CDebug.Show(sDebug, CDebug.Error);
        }
	}

	/// <summary>
	/// Keeps digits and '-', turns '/' into '-', drops every other character, trims leading and
	/// trailing dashes and adds the "00 " prefix. "2023/15-7A" gives "00 2023-15-7". Inner runs of
	/// dashes are kept as they are.
	/// </summary>
	public static string
	PaymentReference(string sDocument)
	{
		string						sPaymentReference = null;
		int							iI;
		string						sDebug;

		try
		{
			// Set before the loop, so a null document throws inside the try and the method returns
			// "" rather than null.
			sPaymentReference = "";

			for (iI = 0; iI < sDocument.Length; iI++)
			{
				if
				(
					(sDocument[iI] >= '0' && sDocument[iI] <= '9') ||
					sDocument[iI] == '-'
				)
				{
					sPaymentReference = sPaymentReference + sDocument[iI];
				}
				else if
				(
					sDocument[iI] == '/'
				)
				{
					sPaymentReference = sPaymentReference + "-";
				}
			}
			// The trimming comes after the '/' mapping, because a leading or trailing '/' also
			// becomes a dash.
			while (sPaymentReference.StartsWith("-"))
			{
				sPaymentReference = sPaymentReference.Substring(1);
			}
			while (sPaymentReference.EndsWith("-"))
			{
				sPaymentReference = sPaymentReference.Substring(0, sPaymentReference.Length - 1);
			}

			sPaymentReference = "00 " + sPaymentReference;
		}
		catch(Exception xException)
		{
			sDebug =
				xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
				"STACK TRACE: " + "\n" + Environment.StackTrace;
			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}

		return
		sPaymentReference;
	}

	/// <summary>
	/// Returns null when the quotes element, the named quote or the text of the given type is
	/// missing or empty. After an exception it returns whatever text had been read so far.
	/// </summary>
	public static string
	Quotes(string sQuote, string sType, XmlElement pXmlQuotes, ValueType iRawWidth)
	{
		XmlElement					pXmlQuote;

		string						sQuoteText = null;

		string						sDebug;

		try
		{
			if
			(
				pXmlQuotes == null ||
				(pXmlQuote = pXmlQuotes[sQuote]) == null
			)
			{
				return
				null;
			}
			sQuoteText = CXml.XmlToObj(typeof(string), pXmlQuote.GetAttribute(sType)) as string;
			if
			(
				sQuoteText == null ||
				sQuoteText.Equals("")
			)
			{
				return
				null;
			}
			if
			(
				sType == "sNormal"
			)
			{
				bool		bBrFound = false;

				// Text that already contains <br> is treated as HTML, so its newlines are not
				// converted as well, which would double the line breaks.
				if
				(
					sQuoteText.Contains("<br>")
				)
				{
					bBrFound = true;
				}

				if
				(
					!bBrFound &&
					sQuoteText.IndexOf("\n") > -1
				)
				{
					sQuoteText = sQuoteText.Replace("\n", "<br>");
				}
				// Carriage returns are removed after the newline conversion, so "\r\n" ends up as
				// a single <br>.
				if
				(
					sQuoteText.IndexOf("\r") > -1
				)
				{
					sQuoteText = sQuoteText.Replace("\r", "");
				}
			}
			else
			if
			(
				sType == "sRaw"
			)
			{
				// CR is removed before wrapping so it does not take up width or split lines.
				if
				(
					sQuoteText.IndexOf("\r") > -1
				)
				{
					sQuoteText = sQuoteText.Replace("\r", "");
				}
				if
				(
					iRawWidth != null
				)
				{
					// Wrapping is skipped when no width is given.
					sQuoteText = CFormat.MultiLine(sQuoteText, (int)iRawWidth, "<cr><lf>");
				}
				// Newlines still left after wrapping become printer line breaks as well, so no
				// bare "\n" reaches the raw output.
				if
				(
					sQuoteText.IndexOf("\n") > -1
				)
				{
					sQuoteText = sQuoteText.Replace("\n", "<cr><lf>");
				}
			}
		}
		catch(Exception xException)
		{
			sDebug =
				xException.Message + "(" + xException.StackTrace + ")" + "\n\n" +
				"STACK TRACE: " + "\n" + Environment.StackTrace;
			CDebug.Debug(sDebug);
			CDebug.Write(sDebug);
			CDebug.SendMail("Debug report", sDebug);
			CDebug.Show(sDebug, CDebug.Error);
		}

		return
		sQuoteText;
	}
}
