/*
 * Fetches one document from the server with a GetDocuments request and renders it for the printer
 * type: HTML for a page printer, receipt markup for a raw printer, or CSV lines. It also builds a
 * payment reference from a document number and formats quote texts. PrintDocument calls
 * GetDocument, then sets a callback on the shared CWndPrintPreview.Instance before showing it.
 * That callback runs GetDocumentString, which for a raw printer also calls AppendRawDocumentTitle
 * and GetDocumentFooter. Every public method catches its own exceptions, reports them through
 * CDebug, and returns whatever result it had built by then.
 */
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
	/// <summary>
	/// Document types by name, as DocumentTypeTitle numbers them.
	/// </summary>
	public enum DocumentTypes
	{
		/// <summary>
		/// Same number as case 6 of DocumentTypeTitle; this is the only member, so callers pass the
		/// other types as plain ints.
		/// </summary>
		AdvanceProform = 6
	}

	static System.Version
	m_pWebBrowserVersion = null;

	/// <summary>
	/// Builds a Packet/GetDocuments request for the document at iComputer and iSequence, extended
	/// with its office, cashier, company and documents. Office and company texts are asked for in
	/// sLanguage, with the registry language as the alternate. The request is sent over the
	/// manager's session with its configured timeouts. Returns the reply, or null when the send
	/// throws or the reply is not a CCommunicationDocument.
	/// </summary>
	public static CCommunicationDocument
	GetDocument(int iComputer, int iSequence, string sLanguage)
	{
		string						sDebug;

        CCommunicationDocument dDocument = null;
        try
        {
            CCommunicationDocument dRequest;
            // A null or empty language falls back to the registry language, so in that case
            // sLanguage and sAlternateLanguage carry the same value.
            if (sLanguage == null || sLanguage.Equals(""))
            {
                sLanguage = CManager.RegistryLanguage;
            }
            dRequest = new CCommunicationDocument();
            // Every later line indexes dRequest["Packet"]["GetDocuments"], so this element must be
            // appended before any attribute or child is set on it.
            dRequest["Packet"].AppendChild(dRequest.CreateElement("GetDocuments"));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iComputer", CXml.ObjToXml(iComputer));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iSequence", CXml.ObjToXml(iSequence));
            dRequest["Packet"]["GetDocuments"].SetAttribute("iStatus", CXml.ObjToXml(3));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendOffice", CXml.ObjToXml(true));
            // GetOffices and GetCompanies are child elements of the request and carry their own
            // language attributes; the bExtend flags are attributes of GetDocuments itself.
            dRequest["Packet"]["GetDocuments"].AppendChild(dRequest.CreateElement("GetOffices"));
            dRequest["Packet"]["GetDocuments"]["GetOffices"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            dRequest["Packet"]["GetDocuments"]["GetOffices"].SetAttribute("sAlternateLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendCashier", CXml.ObjToXml(true));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendCompany", CXml.ObjToXml(true));
            dRequest["Packet"]["GetDocuments"].AppendChild(dRequest.CreateElement("GetCompanies"));
            dRequest["Packet"]["GetDocuments"]["GetCompanies"].SetAttribute("sLanguage", CXml.ObjToXml(sLanguage));
            dRequest["Packet"]["GetDocuments"]["GetCompanies"].SetAttribute("sAlternateLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            dRequest["Packet"]["GetDocuments"].SetAttribute("bExtendDocuments", CXml.ObjToXml(true));
            // The "as" cast gives null for a reply of any other type, which is why callers test
            // the result for null before reading Packet/Document.
            dDocument =     CManager.Send(CManager.m_pSession, dRequest,
                                                CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer,
                                                true, false, true, false) as
                            CCommunicationDocument;
        }
        catch (Exception xException)
        {
            // The report holds the exception message and its trace, followed by the current call
            // stack. It is logged, written, mailed and shown as an error, and dDocument stays
            // null.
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
	/// Passes a null language, so the request uses the registry language for both the language and
	/// the alternate.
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
	/// Overload that drops the error reason; a missing document still shows the error dialog raised
	/// by the inner overload.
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
	/// Appends the title as a bold box in receipt markup, iRawWidth characters wide, two of which
	/// go to the border. With iRawWidth 32, the box has a top line of a space, a 30-wide underscore
	/// fill and a space. Each title row is "|", the row centred in 30, and "|". The box closes with
	/// "|", a 30-wide underscore fill and "|".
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
            pOutput.Append("<left>");
            pOutput.Append("<b>");
            pOutput.Append(" ");
            pOutput.Append(CFormat.Format("", CFormat.Left, "_", iRawWidth - 2));
            pOutput.Append(" ");
            pOutput.Append("<cr><lf>");
            // The title is wrapped to the inner width with "\n" as the break, then split so that
            // each wrapped row can be centred and framed on its own.
            sRows = CFormat.MultiLine(sTitle, iRawWidth - 2, "\n").Split('\n');
            for (iI = 0; iI < sRows.Length; iI++)
            {
                sRow = sRows[iI];
                // Breaks go only between rows, so the last title row is closed by the break before
                // the bottom line.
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
            // The bottom line uses the bars instead of spaces, so it reads as the lower edge of
            // the box under the title rows.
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

	/// <summary>
	/// Empty base type, so GetDocumentString can take any settings object; only a TFinalizeSettings
	/// is looked at there.
	/// </summary>
	public class
	TSettings
	{
		public
		TSettings()
		{
		}
	}

	public class
	TFinalizeSettings
		: TSettings
	{
		/// <summary>
		/// When not null, this replaces the whole title, type and number included; an empty string
		/// also replaces it.
		/// </summary>
		public string				m_sForceTitle;
		/// <summary>
		/// Must hold a boxed DateTime when set, because GetDocumentString casts it to DateTime to
		/// print the date range.
		/// </summary>
		public ValueType			m_pForceFromDate;
		public ValueType			m_pForceToDate;

		public
		TFinalizeSettings()
		{
		}
	}

	/// <summary>
	/// Overload used by the print preview callback: no settings, and the error reason is dropped. A
	/// missing document leaves pOutput unchanged and shows no dialog.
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
	/// Fetches the document, sets the print preview for it (one copy, its partner, its title as
	/// the document name) and shows the preview, which builds the content through
	/// PrintDocumentCallBack for the printer chosen there. sErrorLevel gets the reason when the
	/// document cannot be had.
	/// </summary>
	public static void
	PrintDocument(int iComputer, int iSequence, ValueType iType, ref string sErrorLevel)
	{
		string						sDebug;

		try
		{
			// Fetched in the registry language; this same reply is later handed to the preview
			// callback, so the content is built from it without a second request.
			CCommunicationDocument dDocument = GetDocument(iComputer, iSequence);
			// A reply that lacks Packet or Packet/Document counts as not found, just as a null
			// reply does.
			if (dDocument == null || dDocument["Packet"] == null || dDocument["Packet"]["Document"] == null)
			{
				sErrorLevel = CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti.");
				CDebug.Show(sErrorLevel, CDebug.Error);
				return;
			}

			XmlElement pXmlDocument = dDocument["Packet"]["Document"];
			// Stays null when the document has no Partner element, and is passed that way to the
			// preview defaults.
			ValueType iPartner = null;
			if (pXmlDocument["Partner"] != null)
			{
				iPartner = CXml.XmlToObj(typeof(int), pXmlDocument["Partner"].GetAttribute("iPartner")) as ValueType;
			}
			// A given iType wins. Otherwise the document's own iType attribute is used, and a
			// missing or unreadable one becomes 0, which DocumentTypeTitle maps to its generic
			// title.
			int iDocumentType = (iType != null) ? (int)iType : ((CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iType")) as int?) ?? 0);
			// For type 1 and sDocument "15/7", this gives the type 1 title, a space, then "15/7".
			// A missing sDocument leaves a trailing space, which the Trim below removes.
			string sDocumentName = DocumentTypeTitle(iDocumentType) + " " + (CXml.XmlToObj(typeof(string), pXmlDocument.GetAttribute("sDocument")) as string);

			CCommon.SetPrintPreviewDefaults(null, 1, iPartner, sDocumentName.Trim());
			// The callback and its data must be set before ShowDialog. iType travels in the array
			// unchanged, so a null keeps the document's own type when the content is built.
			CWndPrintPreview.Instance.SetCallBack(new CWndPrintPreview.CallBack(PrintDocumentCallBack), new object[] { dDocument, iType });
			CWndPrintPreview.Instance.ShowDialog();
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
	/// The print preview's content callback for PrintDocument: pData is { document, type }; the
	/// document is built for the printer chosen in the preview.
	/// </summary>
	public static StringBuilder
	PrintDocumentCallBack(object pData)
	{
		string						sDebug;

		try
		{
			// pData must be the two-element array set in PrintDocument. GetPrinter supplies the
			// printer currently chosen in the preview, so the output matches that printer's type.
			object[] aData = pData as object[];
			StringBuilder pOutput = new StringBuilder();
			GetDocumentString(aData[0] as CCommunicationDocument, aData[1] as ValueType, CWndPrintPreview.Instance.GetPrinter(), pOutput);
			return pOutput;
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
		// Reached only after an exception has been reported; the preview then gets null instead of
		// content.
		return null;
	}

	/// <summary>
	/// Title of a document type, as the document pages name them.
	/// </summary>
	public static string
	DocumentTypeTitle(int iType)
	{
		// Numbers not listed, such as 0, 4 or 8, fall to the generic title. Each listed case uses
		// the key "Document_TYPE" plus its number, with the default text given beside it.
		switch (iType)
		{
			case 1: return CTranslator.Translate("Document" + "_" + "TYPE1", "Račun");
			case 2: return CTranslator.Translate("Document" + "_" + "TYPE2", "Prevzemni list");
			case 3: return CTranslator.Translate("Document" + "_" + "TYPE3", "Dobavnica");
			case 5: return CTranslator.Translate("Document" + "_" + "TYPE5", "Predračun");
			case 6: return CTranslator.Translate("Document" + "_" + "TYPE6", "Avansni račun");
			case 7: return CTranslator.Translate("Document" + "_" + "TYPE7", "Zaključek");
			case 10: return CTranslator.Translate("Document" + "_" + "TYPE10", "Premik");
			case 14: return CTranslator.Translate("Document" + "_" + "TYPE14", "Inventura");
			case 15: return CTranslator.Translate("Document" + "_" + "TYPE15", "Odpis blaga");
			case 20: return CTranslator.Translate("Document" + "_" + "TYPE20", "Lastna poraba");
			case 27: return CTranslator.Translate("Document" + "_" + "TYPE27", "Naročilo");
			default: return CTranslator.Translate("Document" + "_" + "TYPE", "Dokument");
		}
	}

	/// <summary>
	/// One line of a document as it is printed.
	/// </summary>
	private class
	TLine
	{
		public string				m_sCipher;
		public string				m_sTitle;
		public string				m_sUnit;
		public decimal				m_iAmount;
		public decimal				m_iValue;
		public decimal				m_iDiscountTotal;
		public decimal				m_iOutputTaxPercent;
		public decimal				m_iOutputTaxTotal;
		/// <summary>
		/// The net value: taken from the item's iTotalNett when it parses, otherwise computed as
		/// m_iTotal minus m_iOutputTaxTotal.
		/// </summary>
		public decimal				m_iTotalNett;
		public decimal				m_iTotal;
	}

	/// <summary>
	/// A missing or unreadable attribute gives 0, so sums never fail on a bad value. Unlike Text,
	/// this has no null check, so pXml must be an element.
	/// </summary>
	private static decimal
	DecimalValue(XmlElement pXml, string sAttribute)
	{
		object pValue = CXml.XmlToObj(typeof(decimal), pXml.GetAttribute(sAttribute));
		return (pValue is decimal) ? (decimal)pValue : 0;
	}

	/// <summary>
	/// A null element or a missing attribute gives "", which lets callers test with Equals("") on
	/// optional parts such as Company or Partner.
	/// </summary>
	private static string
	Text(XmlElement pXml, string sAttribute)
	{
		if (pXml == null)
		{
			return "";
		}
		return (CXml.XmlToObj(typeof(string), pXml.GetAttribute(sAttribute)) as string) ?? "";
	}

	/// <summary>
	/// Quotes a field only when it holds ';', '"' or '\n', doubling any inner quotes. For example,
	/// ab"c;d becomes "ab""c;d". A null gives an empty field.
	/// </summary>
	private static string
	Csv(string sValue)
	{
		if (sValue == null)
		{
			return "";
		}
		if (sValue.IndexOf(';') >= 0 || sValue.IndexOf('"') >= 0 || sValue.IndexOf('\n') >= 0)
		{
			return "\"" + sValue.Replace("\"", "\"\"") + "\"";
		}
		return sValue;
	}

	/// <summary>
	/// Builds a document of a GetDocuments reply (Packet/Document with its Item lines, Partner and,
	/// extended, its Office, Company and Cashier) for the printer: HTML for a page printer (also
	/// for no printer), the receipt markup for a receipt printer (iRawWidth characters wide, with
	/// the office's footer and a cut), CSV lines for the CSV export. The head names the company,
	/// office, cash register, document type and number (iType overrides the document's type; a
	/// TFinalizeSettings' m_sForceTitle the whole title), date and partner; the lines give code,
	/// title, amount, price, discount, tax rate and value; the sums give the base, the tax per
	/// rate and the total. ErrorLevel gets the reason when nothing can be built.
	/// </summary>
	public static void
	GetDocumentString(CCommunicationDocument pDocument, ValueType iType,
					CHtmlPrinter pPrinter,
					StringBuilder pOutput,
					ref string ErrorLevel,
					TSettings pSettings)
	{
		string		sDebug;

		try
		{
			// Unlike PrintDocument, no dialog is shown here; only ErrorLevel is set, and pOutput
			// is left untouched.
			if (pDocument == null || pDocument["Packet"] == null || pDocument["Packet"]["Document"] == null)
			{
				ErrorLevel = CTranslator.Translate("Document_NOTFOUND", "Dokumenta ni mogoče najti.");
				return;
			}
			// A null printer is treated as a page printer, so HTML is produced.
			HtmlPrinterType eType = (pPrinter == null) ? HtmlPrinterType.Html : pPrinter.m_iType;
			// This printer type gets no output, only the error reason.
			if (eType == HtmlPrinterType.TringPartner)
			{
				ErrorLevel = CTranslator.Translate("Document_PRINTERTYPE", "Dokumenta ni mogoče tiskati na izbrani tiskalnik.");
				return;
			}

			XmlElement pXmlDocument = pDocument["Packet"]["Document"];
			// Any of these four parts may be missing; Text then returns "", and the matching
			// output line is skipped.
			XmlElement pXmlOffice = pXmlDocument["Office"];
			XmlElement pXmlCompany = pXmlDocument["Company"];
			XmlElement pXmlCashier = pXmlDocument["Cashier"];
			XmlElement pXmlPartner = pXmlDocument["Partner"];

			int iDocumentType = (iType != null) ? (int)iType : ((CXml.XmlToObj(typeof(int), pXmlDocument.GetAttribute("iType")) as int?) ?? 0);
			string sTitle = (DocumentTypeTitle(iDocumentType) + " " + Text(pXmlDocument, "sDocument")).Trim();
			TFinalizeSettings pFinalize = pSettings as TFinalizeSettings;
			// The forced title replaces the computed one only after it is built, so the type and
			// number are ignored entirely when it is set.
			if (pFinalize != null && pFinalize.m_sForceTitle != null)
			{
				sTitle = pFinalize.m_sForceTitle;
			}
			string sDate = "";
			object pCreated = CXml.XmlToObj(typeof(DateTime), pXmlDocument.GetAttribute("pCreated"));
			// Either forced date switches to a range of the form "dd.MM.yyyy - dd.MM.yyyy". A side
			// that is not set stays empty, leaving for example "dd.MM.yyyy - " with no end date.
			if (pFinalize != null && (pFinalize.m_pForceFromDate != null || pFinalize.m_pForceToDate != null))
			{
				sDate = (pFinalize.m_pForceFromDate != null ? ((DateTime)pFinalize.m_pForceFromDate).ToString("dd.MM.yyyy") : "") + " - " +
						(pFinalize.m_pForceToDate != null ? ((DateTime)pFinalize.m_pForceToDate).ToString("dd.MM.yyyy") : "");
			}
			else if (pCreated is DateTime)
			{
				// Otherwise the creation time is used. If pCreated does not parse, sDate stays
				// empty, and the date label is printed with no value.
				sDate = ((DateTime)pCreated).ToString("dd.MM.yyyy HH:mm");
			}

			System.Collections.Generic.List<TLine> aLines = new System.Collections.Generic.List<TLine>();
			// Keyed by tax rate, so rates print in ascending order. Each value holds [0] the net
			// base and [1] the tax at that rate.
			System.Collections.Generic.SortedDictionary<decimal, decimal[]> aTaxes = new System.Collections.Generic.SortedDictionary<decimal, decimal[]>();
			decimal iTotalNett = 0;
			decimal iTotal = 0;
			decimal iDiscountTotal = 0;
			// Walks only the direct children and skips the non-Item elements such as Office or
			// Partner. Because each step casts with "as XmlElement", the walk ends at the first
			// child that is not an element, such as a text node.
			for (XmlElement pXmlItem = pXmlDocument.FirstChild as XmlElement; pXmlItem != null; pXmlItem = pXmlItem.NextSibling as XmlElement)
			{
				if (pXmlItem.Name != "Item")
				{
					continue;
				}
				TLine pLine = new TLine();
				// The sItem attributes are tried first; the plain sCipher and sTitle attributes
				// are used only when those are empty.
				pLine.m_sCipher = Text(pXmlItem, "sItemCipher");
				if (pLine.m_sCipher.Equals(""))
				{
					pLine.m_sCipher = Text(pXmlItem, "sCipher");
				}
				pLine.m_sTitle = Text(pXmlItem, "sItemTitle");
				if (pLine.m_sTitle.Equals(""))
				{
					pLine.m_sTitle = Text(pXmlItem, "sTitle");
				}
				pLine.m_sUnit = Text(pXmlItem, "sUnit");
				pLine.m_iAmount = DecimalValue(pXmlItem, "iAmount");
				pLine.m_iValue = DecimalValue(pXmlItem, "iValue");
				pLine.m_iDiscountTotal = DecimalValue(pXmlItem, "iDiscountTotal");
				pLine.m_iOutputTaxPercent = DecimalValue(pXmlItem, "iOutputTaxPercent");
				pLine.m_iOutputTaxTotal = DecimalValue(pXmlItem, "iOutputTaxTotal");
				pLine.m_iTotal = DecimalValue(pXmlItem, "iTotal");
				// Example: with no iTotalNett, iTotal 12.20 and iOutputTaxTotal 2.20 give a net of
				// 10.00.
				pLine.m_iTotalNett = (CXml.XmlToObj(typeof(decimal), pXmlItem.GetAttribute("iTotalNett")) is decimal) ? DecimalValue(pXmlItem, "iTotalNett") : pLine.m_iTotal - pLine.m_iOutputTaxTotal;
				aLines.Add(pLine);

				iTotalNett += pLine.m_iTotalNett;
				iTotal += pLine.m_iTotal;
				iDiscountTotal += pLine.m_iDiscountTotal;
				// Each new rate starts with a zeroed pair. Two lines at 22 with nets 10 and 5 and
				// taxes 2.20 and 1.10 end as {15, 3.30}. A line whose rate is missing is grouped
				// under 0.
				if (!aTaxes.ContainsKey(pLine.m_iOutputTaxPercent))
				{
					aTaxes[pLine.m_iOutputTaxPercent] = new decimal[] { 0, 0 };
				}
				aTaxes[pLine.m_iOutputTaxPercent][0] += pLine.m_iTotalNett;
				aTaxes[pLine.m_iOutputTaxPercent][1] += pLine.m_iOutputTaxTotal;
			}

			string sCompany = Text(pXmlCompany, "sTitle");
			string sCompanyId = Text(pXmlCompany, "sId");
			string sOffice = Text(pXmlOffice, "sTitle");
			string sCashier = Text(pXmlCashier, "sTitle");
			string sPartner = Text(pXmlPartner, "sTitle");
			string sPartnerId = Text(pXmlPartner, "sId");

			// CSV gives a header row plus one row per line, separated by ';' and ended with CRLF,
			// and returns before any head or sums are written. The numbers use the current
			// culture, so a decimal comma is written unquoted.
			if (eType == HtmlPrinterType.Csv)
			{
				pOutput.Append(Csv(CTranslator.Translate("Document_CIPHER", "Šifra")) + ";" + Csv(CTranslator.Translate("Document_ITEM", "Naziv")) + ";" +
					Csv(CTranslator.Translate("Document_AMOUNT", "Količina")) + ";" + Csv(CTranslator.Translate("Document_UNIT", "Enota")) + ";" +
					Csv(CTranslator.Translate("Document_PRICE", "Cena")) + ";" + Csv(CTranslator.Translate("Document_DISCOUNT", "Popust")) + ";" +
					Csv(CTranslator.Translate("Document_TAXPERCENT", "DDV %")) + ";" + Csv(CTranslator.Translate("Document_TAX", "DDV")) + ";" +
					Csv(CTranslator.Translate("Document_NETT", "Osnova")) + ";" + Csv(CTranslator.Translate("Document_VALUE", "Vrednost")) + "\r\n");
				foreach (TLine pLine in aLines)
				{
					pOutput.Append(Csv(pLine.m_sCipher) + ";" + Csv(pLine.m_sTitle) + ";" + Csv(pLine.m_iAmount.ToString("0.###")) + ";" + Csv(pLine.m_sUnit) + ";" +
						Csv(pLine.m_iValue.ToString("0.00")) + ";" + Csv(pLine.m_iDiscountTotal.ToString("0.00")) + ";" + Csv(pLine.m_iOutputTaxPercent.ToString("0.##")) + ";" +
						Csv(pLine.m_iOutputTaxTotal.ToString("0.00")) + ";" + Csv(pLine.m_iTotalNett.ToString("0.00")) + ";" + Csv(pLine.m_iTotal.ToString("0.00")) + "\r\n");
				}
				return;
			}

			// pPrinter is non-null here, because a null printer was mapped to Html above.
			if (eType == HtmlPrinterType.Raw)
			{
				int iWidth = pPrinter.m_iRawWidth;
				pOutput.Append("<init><charset>");
				pOutput.Append("<center>");
				if (!sCompany.Equals(""))
				{
					pOutput.Append("<b>" + CFormat.MultiLine(sCompany, iWidth, "<cr><lf>") + "</b><cr><lf>");
				}
				if (!sCompanyId.Equals(""))
				{
					pOutput.Append(CTranslator.Translate("Document_COMPANYID", "ID za DDV") + ": " + sCompanyId + "<cr><lf>");
				}
				if (!sOffice.Equals(""))
				{
					pOutput.Append(CFormat.MultiLine(sOffice, iWidth, "<cr><lf>") + "<cr><lf>");
				}
				pOutput.Append("<left>");
				// The title box is drawn after the switch to left alignment, so its bars line up
				// with the left edge.
				AppendRawDocumentTitle(pOutput, sTitle, iWidth);
				pOutput.Append(CTranslator.Translate("Document_DATE", "Datum") + ": " + sDate + "<cr><lf>");
				if (!sCashier.Equals(""))
				{
					pOutput.Append(CTranslator.Translate("Document_CASHIER", "Blagajna") + ": " + sCashier + "<cr><lf>");
				}
				if (!sPartner.Equals(""))
				{
					pOutput.Append(CTranslator.Translate("Document_PARTNER", "Kupec") + ": " + CFormat.MultiLine(sPartner, iWidth, "<cr><lf>") + "<cr><lf>");
				}
				// A full-width dash line separates the head from the item lines, and another
				// separates the lines from the sums.
				pOutput.Append(CFormat.Format("", CFormat.Left, "-", iWidth) + "<cr><lf>");
				foreach (TLine pLine in aLines)
				{
					pOutput.Append(CFormat.MultiLine(pLine.m_sTitle, iWidth, "<cr><lf>") + "<cr><lf>");
					string sAmount = pLine.m_iAmount.ToString("0.###") + " x " + pLine.m_iValue.ToString("N2");
					string sValue = pLine.m_iTotal.ToString("N2");
					// The value is right-aligned by padding the left part to iWidth minus the
					// value's length. With iWidth 32, "2 x 5.00" and "10.00" pad the left text to
					// 27 characters, so "10.00" ends at column 32.
					pOutput.Append(CFormat.Format(sAmount, CFormat.Left, " ", iWidth - sValue.Length) + sValue + "<cr><lf>");
					// A discount row appears only under lines whose discount is not zero.
					if (pLine.m_iDiscountTotal != 0)
					{
						string sDiscount = pLine.m_iDiscountTotal.ToString("N2");
						pOutput.Append(CFormat.Format(CTranslator.Translate("Document_DISCOUNT", "Popust"), CFormat.Left, " ", iWidth - sDiscount.Length) + sDiscount + "<cr><lf>");
					}
				}
				pOutput.Append(CFormat.Format("", CFormat.Left, "-", iWidth) + "<cr><lf>");
				// One row per tax rate, in ascending order, showing the base and the tax at that
				// rate.
				foreach (System.Collections.Generic.KeyValuePair<decimal, decimal[]> pTax in aTaxes)
				{
					string sTax = CTranslator.Translate("Document_TAX", "DDV") + " " + pTax.Key.ToString("0.##") + "% " + CTranslator.Translate("Document_OF", "od") + " " + pTax.Value[0].ToString("N2");
					string sTaxTotal = pTax.Value[1].ToString("N2");
					pOutput.Append(CFormat.Format(sTax, CFormat.Left, " ", iWidth - sTaxTotal.Length) + sTaxTotal + "<cr><lf>");
				}
				string sTotal = iTotal.ToString("N2");
				// The raw receipt ends with the total only; unlike the page layout, it prints no
				// base or discount sum.
				pOutput.Append("<b>" + CFormat.Format(CTranslator.Translate("Document_TOTAL", "Za plačilo"), CFormat.Left, " ", iWidth - sTotal.Length) + sTotal + "</b><cr><lf>");
				// The footer comes before the blank lines and the cut, so it is printed above the
				// cut.
				GetDocumentFooter(pPrinter, pOutput, pXmlOffice);
				pOutput.Append("<cr><lf><cr><lf><cr><lf><cut>");
				return;
			}

			// page printer
			pOutput.Append("<table width=\"100%\"><tr><td>");
			// The head is a two-cell table: company, tax ID and office on the left, and the
			// partner in the cell with the "number" class. All texts pass through CXml.Escape,
			// while the formatted numbers are appended as they are.
			if (!sCompany.Equals(""))
			{
				pOutput.Append("<h2>" + CXml.Escape(sCompany) + "</h2>");
			}
			if (!sCompanyId.Equals(""))
			{
				pOutput.Append(CXml.Escape(CTranslator.Translate("Document_COMPANYID", "ID za DDV")) + ": " + CXml.Escape(sCompanyId) + "<br>");
			}
			if (!sOffice.Equals(""))
			{
				pOutput.Append(CXml.Escape(sOffice) + "<br>");
			}
			pOutput.Append("</td><td class=\"number\">");
			if (!sPartner.Equals(""))
			{
				pOutput.Append(CXml.Escape(CTranslator.Translate("Document_PARTNER", "Kupec")) + ": <b>" + CXml.Escape(sPartner) + "</b><br>");
				// The partner's tax ID is printed only under a partner name.
				if (!sPartnerId.Equals(""))
				{
					pOutput.Append(CXml.Escape(CTranslator.Translate("Document_COMPANYID", "ID za DDV")) + ": " + CXml.Escape(sPartnerId) + "<br>");
				}
			}
			pOutput.Append("</td></tr></table>");
			pOutput.Append("<h1>" + CXml.Escape(sTitle) + "</h1>");
			// The date line is always written, even when sDate is empty.
			pOutput.Append(CXml.Escape(CTranslator.Translate("Document_DATE", "Datum")) + ": " + CXml.Escape(sDate));
			if (!sCashier.Equals(""))
			{
				pOutput.Append(", " + CXml.Escape(CTranslator.Translate("Document_CASHIER", "Blagajna")) + ": " + CXml.Escape(sCashier));
			}
			pOutput.Append("<br><br>");

			pOutput.Append("<table width=\"100%\"><tr>");
			pOutput.Append("<th>" + CXml.Escape(CTranslator.Translate("Document_CIPHER", "Šifra")) + "</th>");
			pOutput.Append("<th>" + CXml.Escape(CTranslator.Translate("Document_ITEM", "Naziv")) + "</th>");
			pOutput.Append("<th class=\"number\">" + CXml.Escape(CTranslator.Translate("Document_AMOUNT", "Količina")) + "</th>");
			pOutput.Append("<th>" + CXml.Escape(CTranslator.Translate("Document_UNIT", "Enota")) + "</th>");
			pOutput.Append("<th class=\"number\">" + CXml.Escape(CTranslator.Translate("Document_PRICE", "Cena")) + "</th>");
			pOutput.Append("<th class=\"number\">" + CXml.Escape(CTranslator.Translate("Document_DISCOUNT", "Popust")) + "</th>");
			pOutput.Append("<th class=\"number\">" + CXml.Escape(CTranslator.Translate("Document_TAXPERCENT", "DDV %")) + "</th>");
			pOutput.Append("<th class=\"number\">" + CXml.Escape(CTranslator.Translate("Document_VALUE", "Vrednost")) + "</th>");
			pOutput.Append("</tr>");
			// Per line, the page shows the price, discount, rate and value; the tax amount and the
			// net value appear only in the CSV.
			foreach (TLine pLine in aLines)
			{
				pOutput.Append("<tr>");
				pOutput.Append("<td>" + CXml.Escape(pLine.m_sCipher) + "</td>");
				pOutput.Append("<td>" + CXml.Escape(pLine.m_sTitle) + "</td>");
				pOutput.Append("<td class=\"number\">" + pLine.m_iAmount.ToString("0.###") + "</td>");
				pOutput.Append("<td>" + CXml.Escape(pLine.m_sUnit) + "</td>");
				pOutput.Append("<td class=\"number\">" + pLine.m_iValue.ToString("N2") + "</td>");
				pOutput.Append("<td class=\"number\">" + pLine.m_iDiscountTotal.ToString("N2") + "</td>");
				pOutput.Append("<td class=\"number\">" + pLine.m_iOutputTaxPercent.ToString("0.##") + "</td>");
				pOutput.Append("<td class=\"number\">" + pLine.m_iTotal.ToString("N2") + "</td>");
				pOutput.Append("</tr>");
			}
			pOutput.Append("</table><br>");

			pOutput.Append("<table align=\"right\">");
			// The sums show the base first, then one row per rate, the discount only when it is
			// not zero, and the total last.
			pOutput.Append("<tr><td>" + CXml.Escape(CTranslator.Translate("Document_NETT", "Osnova")) + "</td><td class=\"number\">" + iTotalNett.ToString("N2") + "</td></tr>");
			foreach (System.Collections.Generic.KeyValuePair<decimal, decimal[]> pTax in aTaxes)
			{
				pOutput.Append("<tr><td>" + CXml.Escape(CTranslator.Translate("Document_TAX", "DDV")) + " " + pTax.Key.ToString("0.##") + " % " +
					CXml.Escape(CTranslator.Translate("Document_OF", "od")) + " " + pTax.Value[0].ToString("N2") + "</td><td class=\"number\">" + pTax.Value[1].ToString("N2") + "</td></tr>");
			}
			if (iDiscountTotal != 0)
			{
				pOutput.Append("<tr><td>" + CXml.Escape(CTranslator.Translate("Document_DISCOUNT", "Popust")) + "</td><td class=\"number\">" + iDiscountTotal.ToString("N2") + "</td></tr>");
			}
			pOutput.Append("<tr><td class=\"total\">" + CXml.Escape(CTranslator.Translate("Document_TOTAL", "Za plačilo")) + "</td><td class=\"number total\">" + iTotal.ToString("N2") + "</td></tr>");
			pOutput.Append("</table>");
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
	/// Writes a footer only for a raw printer; for HTML or CSV it appends nothing. With a raw
	/// printer, pPrinter must be non-null, since its translations and width are read. When the
	/// office's sModulesPacket is one of the three listed values and the printer knows both
	/// &lt;label&gt; and &lt;image&gt;, the footer is an embedded image. Otherwise it is a centred,
	/// wrapped line of text.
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
                // The text printed when no image is chosen; one branch below replaces it.
                string sLeftText = "www.sample-vendor.example";

                if (pXmlOffice != null)
                {
                    sModulesPacket = CXml.XmlToObj(typeof(string), pXmlOffice.GetAttribute("sModulesPacket")) as string;
                    if (sModulesPacket == "TS_Office_Fentavio1" || sModulesPacket == "TS_Office_Fentavio2" || sModulesPacket == "TS_Office_Fentavio3")
                    {
                        // The image is used only when the printer's translation table has both the
                        // <label> and the <image> keys.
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
                            // For the listed packets without image support, this text replaces the
                            // default one.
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
                        // The stretch, dither and blur values matter only when sFile is set, so in
                        // the text branches they have no effect.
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

                if (sFile != null)
                {
                    // The resource is loaded into a Bitmap and saved again as BMP, so the DATA
                    // attribute always carries BMP bytes whatever the resource format. It is then
                    // base64-encoded for the attribute.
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
                    // WIDTH and HEIGHT are written only when set; in every branch above they are
                    // null, so the image keeps its own size.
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
                    pOutput.Append("<left>");
                }
                else
                {
                    pOutput.Append("<cr><lf>");
                    pOutput.Append("<center>");
                    // The text is wrapped to the printer's raw width, and each wrapped row is
                    // centred.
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
	/// Keeps the digits and '-', turns each '/' into '-', drops every other character, trims dashes
	/// at both ends and prefixes "00 ". For example, "INV 15/7" gives "00 15-7". Dashes inside the
	/// result are kept, so "1//2" gives "00 1--2", and an empty input gives "00 ".
	/// </summary>
	public static string
	PaymentReference(string sDocument)
	{
		string						sPaymentReference = null;
		int							iI;
		string						sDebug;

		try
		{
			// Set before the loop, so a null sDocument, which fails on Length, returns "" after
			// the report instead of null.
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
			// Trimming happens after the mapping, so a leading "/" that became '-' is removed as
			// well.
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
	/// Reads the attribute sType of the child element named sQuote in pXmlQuotes. It returns null
	/// when the container, the element or the text is missing or empty. For "sNormal" it prepares
	/// HTML; for "sRaw" it prepares receipt markup, wrapped to iRawWidth when that is given. Any
	/// other sType returns the text unchanged.
	/// </summary>
	public static string
	Quotes(string sQuote, string sType, XmlElement pXmlQuotes, ValueType iRawWidth)
	{
		XmlElement					pXmlQuote;

		string						sQuoteText = null;

		string						sDebug;

		try
		{
			// Thanks to short-circuiting, pXmlQuote is assigned only when pXmlQuotes is not null.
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

				if
				(
					sQuoteText.Contains("<br>")
				)
				{
					bBrFound = true;
				}

				// Text that already contains <br> keeps its newlines as they are. Otherwise each
				// "\n" becomes <br>, and "\r\n" ends as <br> once the '\r' is removed below.
				if
				(
					!bBrFound &&
					sQuoteText.IndexOf("\n") > -1
				)
				{
					sQuoteText = sQuoteText.Replace("\n", "<br>");
				}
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
				// CR is removed before wrapping, so "\r\n" breaks count as single "\n" breaks.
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
					// iRawWidth must hold a boxed int for this cast. The wrapped rows are joined
					// with <cr><lf>.
					sQuoteText = CFormat.MultiLine(sQuoteText, (int)iRawWidth, "<cr><lf>");
				}
				// Any "\n" still left after wrapping also becomes <cr><lf>. For example, "A\r\nB"
				// with no width gives "A<cr><lf>B".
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
