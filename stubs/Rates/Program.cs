// Stands in for the exchange-rate sources that WellaRix.exe (CExchangeRates) downloads from:
// the Banka Slovenije daily list (DtecBS XML), the CBBH (Centralna banka Bosne i Hercegovine)
// index page + CSV list, the ECB eurofxref daily XML, and the XigniteMetals
// GetRealTimeMetalQuote service. It serves only the figures given to it at start (a file), in
// each source's format, on 127.0.0.1.
//
// Usage: mono Rates.exe --port=20100 --rates=<file> [--xigniteusername=<name>]
//
// Figures file, one rate per line, '#' starts a comment, fields separated by blanks:
//   <source> <date yyyy-MM-dd> <AAA:BBB> <value> [<bid> <ask>]
//   source: bsi | cbbh | ecb | xignite
//   bsi, ecb : AAA must be EUR; value = units of BBB for one euro (bid/ask are not published).
//   cbbh     : AAA must be BAM; BBB the foreign currency; bid, value (middle), ask are written
//              to the CSV as buy, middle, sell (bid/ask default to the value).
//   xignite  : AAA the metal (XAU, XAG, XPT, XPD), BBB the currency; Rate = value, Bid, Ask
//              (default to the value).
// The file is read again on every request, so a test can change the figures while it runs.
//
// Addresses served (point Options/ExchangeRates of WellaRix.xml at them):
//   GET /_data/tecajnice/dtecbs.xml                    Banka Slovenije (newest bsi date)
//   GET /index.php?id=4                                CBBH index page, links /files/kursna/YYYY/kursnaDDD
//   GET /files/kursna/YYYY/kursnaDDD.csv               CBBH list of that day of year
//   GET /stats/eurofxref/eurofxref-daily.xml           ECB (newest ecb date)
//   GET /xMetals.asmx/GetRealTimeMetalQuote?Username=U&Symbol=XAU&Currency=EUR
//   Every request is logged to stdout as "<METHOD> <path+query> -> <status>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

/// <summary>
/// Main checks the arguments and loads the figures file once, so a bad file ends the program with
/// exit code 2 before it listens. It then serves requests one at a time on a single thread. For
/// each request, Handle reloads the figures and picks the reply by the request path. It filters the
/// figures by source with Select and, for the daily lists, keeps only the newest date with Newest.
/// Reply writes the body as UTF-8 and logs the request, and an exception while handling becomes a
/// 500 reply carrying its message.
/// </summary>
class CRates
{
    class TFigure
    {
        public string m_sSource;
        public DateTime m_pDate;
        public string m_sFrom;
        public string m_sTo;
        public decimal m_iValue;
        public decimal m_iBid;
        public decimal m_iAsk;
    }

    static string m_sRatesFile;
    static string m_sXigniteUsername;
    static readonly CultureInfo m_pInvariant = CultureInfo.InvariantCulture;

    static int Main(string[] aArguments)
    {
        int iPort = 20100;
        foreach (string sArgument in aArguments)
        {
            if (sArgument.StartsWith("--port=")) iPort = int.Parse(sArgument.Substring(7), m_pInvariant);
            else if (sArgument.StartsWith("--rates=")) m_sRatesFile = sArgument.Substring(8);
            else if (sArgument.StartsWith("--xigniteusername=")) m_sXigniteUsername = sArgument.Substring(18);
            else { Console.Error.WriteLine("Unknown argument " + sArgument); return 2; }
        }
        if (m_sRatesFile == null)
        {
            Console.Error.WriteLine("Usage: Rates.exe --port=N --rates=<file> [--xigniteusername=<name>]");
            return 2;
        }
        // Fail early on a bad file.
        try { Load(); }
        catch (Exception e) { Console.Error.WriteLine("Bad rates file: " + e.Message); return 2; }

        HttpListener pListener = new HttpListener();
        pListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", iPort));
        pListener.Start();
        Console.WriteLine("Rates stand-in listening on http://127.0.0.1:{0}/", iPort);
        Console.Out.Flush();

        while (true)
        {
            HttpListenerContext pContext = pListener.GetContext();
            try { Handle(pContext); }
            catch (Exception e)
            {
                try { Reply(pContext, 500, "text/plain", e.Message); } catch (Exception) { }
            }
        }
    }

    static List<TFigure> Load()
    {
        List<TFigure> aFigures = new List<TFigure>();
        int iLine = 0;
        foreach (string sRaw in File.ReadAllLines(m_sRatesFile, Encoding.UTF8))
        {
            iLine++;
            string sLine = sRaw;
            int iComment = sLine.IndexOf('#');
            if (iComment >= 0) sLine = sLine.Substring(0, iComment);
            string[] aFields = sLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (aFields.Length == 0) continue;
            if (aFields.Length != 4 && aFields.Length != 6)
                throw new FormatException(string.Format("line {0}: expected 4 or 6 fields", iLine));

            TFigure pFigure = new TFigure();
            pFigure.m_sSource = aFields[0].ToLowerInvariant();
            if (pFigure.m_sSource != "bsi" && pFigure.m_sSource != "cbbh" && pFigure.m_sSource != "ecb" && pFigure.m_sSource != "xignite")
                throw new FormatException(string.Format("line {0}: unknown source {1}", iLine, aFields[0]));
            pFigure.m_pDate = DateTime.ParseExact(aFields[1], "yyyy-MM-dd", m_pInvariant);
            string[] aRate = aFields[2].Split(':');
            if (aRate.Length != 2) throw new FormatException(string.Format("line {0}: rate must be AAA:BBB", iLine));
            pFigure.m_sFrom = aRate[0];
            pFigure.m_sTo = aRate[1];
            pFigure.m_iValue = decimal.Parse(aFields[3], NumberStyles.Number, m_pInvariant);
            pFigure.m_iBid = aFields.Length == 6 ? decimal.Parse(aFields[4], NumberStyles.Number, m_pInvariant) : pFigure.m_iValue;
            pFigure.m_iAsk = aFields.Length == 6 ? decimal.Parse(aFields[5], NumberStyles.Number, m_pInvariant) : pFigure.m_iValue;
            aFigures.Add(pFigure);
        }
        return aFigures;
    }

    static List<TFigure> Select(List<TFigure> aFigures, string sSource)
    {
        List<TFigure> aResult = new List<TFigure>();
        foreach (TFigure pFigure in aFigures)
            if (pFigure.m_sSource == sSource) aResult.Add(pFigure);
        return aResult;
    }

    // Figures of the newest date of one source.
    static List<TFigure> Newest(List<TFigure> aFigures, out DateTime pDate)
    {
        pDate = DateTime.MinValue;
        foreach (TFigure pFigure in aFigures)
            if (pFigure.m_pDate > pDate) pDate = pFigure.m_pDate;
        List<TFigure> aResult = new List<TFigure>();
        foreach (TFigure pFigure in aFigures)
            if (pFigure.m_pDate == pDate) aResult.Add(pFigure);
        return aResult;
    }

    static string Number(decimal iValue)
    {
        return iValue.ToString(m_pInvariant);
    }

    static string Escape(string s)
    {
        return System.Security.SecurityElement.Escape(s);
    }

    static void Handle(HttpListenerContext pContext)
    {
        string sPath = pContext.Request.Url.AbsolutePath;
        List<TFigure> aFigures = Load();

        if (sPath.EndsWith("/dtecbs.xml", StringComparison.OrdinalIgnoreCase))
        {
            DateTime pDate;
            List<TFigure> aList = Newest(Select(aFigures, "bsi"), out pDate);
            if (aList.Count == 0) { Reply(pContext, 404, "text/plain", "no bsi figures"); return; }
            StringBuilder pBuilder = new StringBuilder();
            pBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            pBuilder.Append("<DtecBS xmlns=\"http://www.bsi.si\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.bsi.si http://www.bsi.si/_data/tecajnice/DTecBS.xsd\">\n");
            pBuilder.AppendFormat(" <tecajnica datum=\"{0}\">\n", pDate.ToString("yyyy-MM-dd", m_pInvariant));
            foreach (TFigure pFigure in aList)
                pBuilder.AppendFormat("  <tecaj oznaka=\"{0}\" sifra=\"{1}\">{2}</tecaj>\n", Escape(pFigure.m_sTo), "000", Number(pFigure.m_iValue));
            pBuilder.Append(" </tecajnica>\n</DtecBS>\n");
            Reply(pContext, 200, "text/xml; charset=utf-8", pBuilder.ToString());
            return;
        }

        if (sPath.EndsWith("/eurofxref-daily.xml", StringComparison.OrdinalIgnoreCase))
        {
            DateTime pDate;
            List<TFigure> aList = Newest(Select(aFigures, "ecb"), out pDate);
            if (aList.Count == 0) { Reply(pContext, 404, "text/plain", "no ecb figures"); return; }
            StringBuilder pBuilder = new StringBuilder();
            pBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            pBuilder.Append("<gesmes:Envelope xmlns:gesmes=\"http://www.gesmes.org/xml/2002-08-01\" xmlns=\"http://www.ecb.int/vocabulary/2002-08-01/eurofxref\">\n");
            pBuilder.Append("\t<gesmes:subject>Reference rates</gesmes:subject>\n");
            pBuilder.Append("\t<gesmes:Sender>\n\t\t<gesmes:name>European Central Bank</gesmes:name>\n\t</gesmes:Sender>\n");
            pBuilder.Append("\t<Cube>\n");
            pBuilder.AppendFormat("\t\t<Cube time='{0}'>\n", pDate.ToString("yyyy-MM-dd", m_pInvariant));
            foreach (TFigure pFigure in aList)
                pBuilder.AppendFormat("\t\t\t<Cube currency='{0}' rate='{1}'/>\n", Escape(pFigure.m_sTo), Number(pFigure.m_iValue));
            pBuilder.Append("\t\t</Cube>\n\t</Cube>\n</gesmes:Envelope>\n");
            Reply(pContext, 200, "text/xml; charset=utf-8", pBuilder.ToString());
            return;
        }

        if (sPath.Equals("/index.php", StringComparison.OrdinalIgnoreCase))
        {
            DateTime pDate;
            List<TFigure> aList = Newest(Select(aFigures, "cbbh"), out pDate);
            if (aList.Count == 0) { Reply(pContext, 404, "text/plain", "no cbbh figures"); return; }
            // The link keeps the published length: /files/kursna/YYYY/kursnaDDD (DDD = day of year).
            string sLink = string.Format("/files/kursna/{0:0000}/kursna{1:000}", pDate.Year, pDate.DayOfYear);
            string sPage = "<html><head><meta charset=\"utf-8\"><title>CBBH - Kursna lista</title></head><body>\n" +
                           string.Format("<p>Kursna lista {0}</p>\n", pDate.ToString("dd.MM.yyyy", m_pInvariant)) +
                           string.Format("<a href=\"{0}.csv\">CSV</a>\n", sLink) +
                           "</body></html>\n";
            Reply(pContext, 200, "text/html; charset=utf-8", sPage);
            return;
        }

        if (sPath.StartsWith("/files/kursna/", StringComparison.OrdinalIgnoreCase) && sPath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
        {
            // /files/kursna/YYYY/kursnaDDD.csv
            string[] aParts = sPath.Split('/');
            int iYear = int.Parse(aParts[3], m_pInvariant);
            int iDay = int.Parse(aParts[4].Substring(6, aParts[4].Length - 6 - 4), m_pInvariant);
            DateTime pDate = new DateTime(iYear, 1, 1).AddDays(iDay - 1);
            List<TFigure> aList = new List<TFigure>();
            foreach (TFigure pFigure in Select(aFigures, "cbbh"))
                if (pFigure.m_pDate == pDate) aList.Add(pFigure);
            if (aList.Count == 0) { Reply(pContext, 404, "text/plain", "no cbbh figures for that day"); return; }
            StringBuilder pBuilder = new StringBuilder();
            // Header row, then: country, numeric code, currency, unit, buy, middle, sell.
            pBuilder.Append("Zemlja,Sifra,Valuta,Jedinica,Kupovni,Srednji,Prodajni\r\n");
            foreach (TFigure pFigure in aList)
                pBuilder.AppendFormat("{0},{1},{2},{3},{4},{5},{6}\r\n", pFigure.m_sTo, "000", pFigure.m_sTo, 1, Number(pFigure.m_iBid), Number(pFigure.m_iValue), Number(pFigure.m_iAsk));
            Reply(pContext, 200, "text/csv; charset=utf-8", pBuilder.ToString());
            return;
        }

        if (sPath.EndsWith("/GetRealTimeMetalQuote", StringComparison.OrdinalIgnoreCase))
        {
            string sUsername = pContext.Request.QueryString["Username"];
            string sSymbol = pContext.Request.QueryString["Symbol"];
            string sCurrency = pContext.Request.QueryString["Currency"];
            TFigure pFound = null;
            foreach (TFigure pFigure in Select(aFigures, "xignite"))
                if (pFigure.m_sFrom == sSymbol && pFigure.m_sTo == sCurrency && (pFound == null || pFigure.m_pDate > pFound.m_pDate))
                    pFound = pFigure;

            string sOutcome = "Success";
            string sMessage = "";
            // The username is checked only when --xigniteusername was given; without it any
            // username, or none at all, gets a quote.
            if (m_sXigniteUsername != null && sUsername != m_sXigniteUsername)
            {
                sOutcome = "RegistrationError";
                sMessage = "Invalid username.";
            }
            else if (pFound == null)
            {
                sOutcome = "RequestError";
                sMessage = string.Format("No quote for {0} in {1}.", sSymbol, sCurrency);
            }

            StringBuilder pBuilder = new StringBuilder();
            pBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            pBuilder.Append("<MetalQuote xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.xignite.com/services/\">\n");
            pBuilder.AppendFormat("  <Outcome>{0}</Outcome>\n  <Message>{1}</Message>\n  <Identity>Request</Identity>\n  <Delay>0</Delay>\n", sOutcome, Escape(sMessage));
            if (sOutcome == "Success")
            {
                pBuilder.AppendFormat("  <Symbol>{0}</Symbol>\n  <Currency>{1}</Currency>\n", Escape(pFound.m_sFrom), Escape(pFound.m_sTo));
                // The time is always 12:00:00 PM and the date is the figure's own date, not the
                // moment of the request.
                pBuilder.AppendFormat("  <Date>{0}</Date>\n  <Time>12:00:00 PM</Time>\n", pFound.m_pDate.ToString("M/d/yyyy", m_pInvariant));
                pBuilder.AppendFormat("  <Rate>{0}</Rate>\n  <Bid>{1}</Bid>\n  <Ask>{2}</Ask>\n", Number(pFound.m_iValue), Number(pFound.m_iBid), Number(pFound.m_iAsk));
            }
            pBuilder.Append("</MetalQuote>\n");
            Reply(pContext, 200, "text/xml; charset=utf-8", pBuilder.ToString());
            return;
        }

        Reply(pContext, 404, "text/plain", "not found");
    }

    static void Reply(HttpListenerContext pContext, int iStatus, string sContentType, string sBody)
    {
        byte[] aBody = Encoding.UTF8.GetBytes(sBody);
        pContext.Response.StatusCode = iStatus;
        pContext.Response.ContentType = sContentType;
        pContext.Response.ContentLength64 = aBody.Length;
        pContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
        pContext.Response.OutputStream.Close();
        Console.WriteLine("{0} {1} -> {2}", pContext.Request.HttpMethod, pContext.Request.Url.PathAndQuery, iStatus);
        Console.Out.Flush();
    }
}
