// Stands in for the Moneta mobile-payment gateway (SOAP public.asmx, namespace
// http://www.mpay.si/mgw/ekanali/public/2007/03/29) that WellaRix.exe takes payments through
// (CMonetaSoapClient, CMoneta, CWndMoneta); the real gateway is not in the tree. It answers on
// 127.0.0.1 only. A transaction stays unpaid until the buyer's side pays it: the test's own call
// POST /pay?TransactionId=<guid>; nothing is ever paid by itself.
//
// Usage: mono Moneta.exe --port=20400 --pin=<terminal PIN>
//
// Requests (POST, a SOAP 1.1 envelope; the method is the Body's first element):
//   GetToken{pin, amount "1,234.50 EUR"}  -> GetTokenResult{Token, TransactionId, ValidUntil,
//                                             ErrorCode}; the transaction is Created (11)
//   GetTransactionStatus{pin, transactionId} -> GetTransactionStatusResult{Status, TransactionId,
//                                             Amount, ErrorCode}; Created (11) until paid, then
//                                             WaitingForApproval (2), Canceled (7) once cancelled
//   CancelTransaction{pin, transactionId} -> CancelTransactionResult{Status 7, TransactionId,
//                                             ErrorCode}; a paid transaction can't be cancelled
// A wrong PIN or an unknown transaction is answered with ErrorCode 1/2 and ErrorDescription;
// other methods with a SOAP fault. Point Options/Moneta sAddress of WellaRix.xml at it (e.g.
// http://127.0.0.1:20400/mpay.mgw.public/public.asmx). Every request is logged to stdout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

internal static class CMonetaGateway
{
	private const string NAMESPACE = "http://www.mpay.si/mgw/ekanali/public/2007/03/29";

	private class CTransaction
	{
		public string m_sToken;
		public string m_sAmount;
		public int m_iStatus;
	}

	private static readonly Dictionary<Guid, CTransaction> m_pTransactions = new Dictionary<Guid, CTransaction>();
	private static readonly Random m_pRandom = new Random();
	private static string m_sPin;

	public static int Main(string[] aArguments)
	{
		int iPort = 20400;
		foreach (string sArgument in aArguments)
		{
			if (sArgument.StartsWith("--port="))
				iPort = int.Parse(sArgument.Substring(7), CultureInfo.InvariantCulture);
			else if (sArgument.StartsWith("--pin="))
				m_sPin = sArgument.Substring(6);
			else
			{
				Console.Error.WriteLine("usage: Moneta.exe --port=<port> --pin=<PIN>");
				return 2;
			}
		}

		HttpListener pListener = new HttpListener();
		pListener.Prefixes.Add("http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
		pListener.Start();
		Console.Out.WriteLine("Moneta stand-in listening on http://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/");
		Console.Out.Flush();

		while (true)
		{
			HttpListenerContext pContext = pListener.GetContext();
			try
			{
				Serve(pContext);
			}
			catch (Exception pException)
			{
				Console.Out.WriteLine("error: " + pException.Message);
				Console.Out.Flush();
			}
			pContext.Response.Close();
		}
	}

	private static void Serve(HttpListenerContext pContext)
	{
		lock (m_pTransactions)
		{
			// The buyer's side: the payment is confirmed in the phone.
			if (pContext.Request.Url.AbsolutePath == "/pay")
			{
				Guid pId;
				CTransaction pPaid;
				bool bKnown = Guid.TryParse(pContext.Request.QueryString["TransactionId"], out pId) && m_pTransactions.TryGetValue(pId, out pPaid) && pPaid.m_iStatus == 11;
				if (bKnown)
					m_pTransactions[pId].m_iStatus = 2;
				Console.Out.WriteLine("pay " + pContext.Request.QueryString["TransactionId"] + " -> " + (bKnown ? "paid" : "refused"));
				Console.Out.Flush();
				Reply(pContext, bKnown ? 200 : 404, "text/plain", bKnown ? "paid" : "no open transaction");
				return;
			}

			XmlDocument pRequest = new XmlDocument();
			using (StreamReader pReader = new StreamReader(pContext.Request.InputStream, Encoding.UTF8))
				pRequest.LoadXml(pReader.ReadToEnd());
			XmlNamespaceManager pNamespaces = new XmlNamespaceManager(pRequest.NameTable);
			pNamespaces.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
			XmlElement pCall = pRequest.SelectSingleNode("/soap:Envelope/soap:Body/*", pNamespaces) as XmlElement;
			string sMethod = pCall == null ? "" : pCall.LocalName;

			StringBuilder sResult = new StringBuilder();
			CTransaction pTransaction = null;
			Guid pTransactionId = Guid.Empty;
			if (sMethod == "GetTransactionStatus" || sMethod == "CancelTransaction")
				Guid.TryParse(Child(pCall, "transactionId"), out pTransactionId);

			if (sMethod != "GetToken" && sMethod != "GetTransactionStatus" && sMethod != "CancelTransaction")
			{
				Console.Out.WriteLine(sMethod + " -> fault");
				Console.Out.Flush();
				Reply(pContext, 500, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
					"<faultcode>soap:Client</faultcode><faultstring>" + SecurityElement(sMethod) + " is not served by the stand-in.</faultstring></soap:Fault></soap:Body></soap:Envelope>");
				return;
			}
			if (m_sPin != null && Child(pCall, "pin") != m_sPin)
				sResult.Append("<ErrorCode>1</ErrorCode><ErrorDescription>Invalid PIN.</ErrorDescription>");
			else if (sMethod == "GetToken")
			{
				pTransaction = new CTransaction();
				pTransaction.m_sToken = m_pRandom.Next(10000000, 99999999).ToString(CultureInfo.InvariantCulture);
				pTransaction.m_sAmount = Child(pCall, "amount");
				pTransaction.m_iStatus = 11;
				pTransactionId = Guid.NewGuid();
				m_pTransactions[pTransactionId] = pTransaction;
				sResult.Append("<Token>" + pTransaction.m_sToken + "</Token><TransactionId>" + pTransactionId + "</TransactionId>" +
					"<ValidUntil>" + DateTime.Now.AddMinutes(5).ToString("s", CultureInfo.InvariantCulture) + "</ValidUntil><ErrorCode>0</ErrorCode>");
			}
			else if (!m_pTransactions.TryGetValue(pTransactionId, out pTransaction))
				sResult.Append("<ErrorCode>2</ErrorCode><ErrorDescription>Unknown transaction.</ErrorDescription>");
			else if (sMethod == "GetTransactionStatus")
				sResult.Append("<Status>" + pTransaction.m_iStatus + "</Status><TransactionId>" + pTransactionId + "</TransactionId>" +
					"<Amount>" + SecurityElement(pTransaction.m_sAmount) + "</Amount><ErrorCode>0</ErrorCode>");
			else if (pTransaction.m_iStatus == 2)
				sResult.Append("<ErrorCode>3</ErrorCode><ErrorDescription>The transaction is paid.</ErrorDescription>");
			else
			{
				pTransaction.m_iStatus = 7;
				sResult.Append("<Status>7</Status><TransactionId>" + pTransactionId + "</TransactionId><ErrorCode>0</ErrorCode>");
			}

			Console.Out.WriteLine(sMethod + " " + (pTransactionId == Guid.Empty ? "" : pTransactionId.ToString()) + " -> " + (pTransaction == null ? "error" : pTransaction.m_iStatus.ToString(CultureInfo.InvariantCulture)));
			Console.Out.Flush();
			Reply(pContext, 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
				"<" + sMethod + "Response xmlns=\"" + NAMESPACE + "\"><" + sMethod + "Result>" + sResult + "</" + sMethod + "Result></" + sMethod + "Response></soap:Body></soap:Envelope>");
		}
	}

	// The text of the call's child sName (any namespace), null when absent.
	private static string Child(XmlElement pCall, string sName)
	{
		foreach (XmlNode pNode in pCall.ChildNodes)
			if (pNode is XmlElement && pNode.LocalName == sName)
				return pNode.InnerText;
		return null;
	}

	private static string SecurityElement(string sText)
	{
		return System.Security.SecurityElement.Escape(sText ?? "");
	}

	private static void Reply(HttpListenerContext pContext, int iStatus, string sContentType, string sBody)
	{
		byte[] aBody = Encoding.UTF8.GetBytes(sBody);
		pContext.Response.StatusCode = iStatus;
		pContext.Response.ContentType = sContentType;
		pContext.Response.ContentLength64 = aBody.Length;
		pContext.Response.OutputStream.Write(aBody, 0, aBody.Length);
	}
}
