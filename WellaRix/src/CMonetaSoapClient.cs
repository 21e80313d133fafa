/*
 * Calls the operations of a payment gateway's SOAP web service through a proxy built on
 * SoapHttpClientProtocol. The constructor chooses the test or production endpoint, lets an options
 * value replace it, and attaches the client certificate found for sCertificate. Each operation
 * method passes its arguments in order to Invoke under the operation's name and returns the raw
 * result array. Every operation takes pin as its first argument.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

[System.Web.Services.WebServiceBindingAttribute(Name="CMoneta")]
internal class CMonetaSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    public CMonetaSoapClient(string sCertificate, bool bTesting) {

		try
		{

			if (bTesting)
			{
				this.Url = "https://e-pos-t.moneta.si/mpay.mgw.public/public.asmx";
			}
			else
			{
				this.Url = "https://eterminal.moneta.si/mpay.mgw.public/public.asmx";
			}
			// Options/Moneta sAddress, when set, takes the place of the gateway's address.
			string sAddress = CXml.XmlToObj(typeof(string), COptions.m_pOptions["Options"]["Moneta"].GetAttribute("sAddress")) as string;
			// A null or empty value keeps the address chosen by bTesting.
			if (sAddress != null && sAddress.Length > 0)
			{
				this.Url = sAddress;
			}

			X509Certificate x509 = CCert.GetMyX509Certificate(sCertificate);

			// A missing certificate makes construction fail, so no instance exists without a
			// certificate in ClientCertificates.
			if (x509 == null)
			{
				throw new Exception("Certificate not found."); 
			}

			this.ClientCertificates.Add(x509);

		}
		catch (Exception ex)
		{
			throw ex;
		}

    }

    /// <summary>
    /// Every operation uses document/literal wrapped style in one shared namespace. The request
    /// element therefore carries the method's parameter names as child element names, and renaming
    /// a C# parameter changes what is sent.
    /// </summary>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/LogIn", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object LogIn(string pin) {

		try
		{
			// Invoke looks up this method's SOAP attribute by the name passed, so the string must
			// match the method name. The array must list the arguments in the method's parameter
			// order. The whole results array is returned rather than its first element, so callers
			// must index into it.
			object[] results = this.Invoke("LogIn", new object[] {pin});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/GetToken", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object GetToken(string pin, string amount, string externalReferenceId, bool bDelayedSale, int iDelayTimeOut) {

		try
		{
			// The amount is sent as a string in whatever format the caller built, and the
			// delayed-sale flag and timeout go out exactly as given.
			object[] results = this.Invoke("GetToken", new object[] {pin, amount, externalReferenceId, bDelayedSale, iDelayTimeOut});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/GetTransactionList", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object GetTransactionList(string pin, string date) {

		try
		{
			object[] results = this.Invoke("GetTransactionList", new object[] {pin, date});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/GetTransactionStatus", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object GetTransactionStatus(string pin, System.Guid transactionId) {

		try
		{
			// The transaction is identified here by a Guid, whereas Reverse below identifies it by
			// a string reference.
			object[] results = this.Invoke("GetTransactionStatus", new object[] {pin, transactionId});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/CancelTransaction", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object CancelTransaction(string pin, System.Guid transactionId) {

		try
		{
			object[] results = this.Invoke("CancelTransaction", new object[] {pin, transactionId});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mpay.si/mgw/ekanali/public/2007/03/29/Reverse", RequestNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", ResponseNamespace="http://www.mpay.si/mgw/ekanali/public/2007/03/29", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public object Reverse(string pin, string referenceId) {

		try
		{
			object[] results = this.Invoke("Reverse", new object[] {pin, referenceId});

			return results;
		}
		catch (Exception ex)
		{
			throw ex;
		}

	}
}
