/*
 * Turns each Document row of a book reply into a signed e-SLOG invoice file and, when an envelope
 * folder is configured, writes an envelope file beside it. ExportESlog first checks the DocBox
 * options: the export must be enabled, at least one folder must exist, and a certificate with a
 * private key must be chosen. For each row it fetches the full document, company, office, region
 * and partner from the service through First, and maps them into an ESlog.TDocument
 * (ESlogDocument). It then validates that document and serializes and signs it (ESlogXml), and for
 * envelopes it maps the invoice into a DocBox.TUjpEnvelope (Envelope) and serializes that
 * (EnvelopeXml). XML is built through Add, which keeps each child in its parent's namespace, and
 * Bytes writes UTF-8 without a byte order mark. The export stops at the first row that fails,
 * leaving the files of earlier rows written.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

/// <summary>
/// The e-SLOG export of the book of issued invoices (export type e-SLOG): every document of the
/// book becomes an e-SLOG 1.6 invoice (ESlog.TDocument, checked by its Validate), signed with the
/// certificate chosen on Nastavitve → e-Dokumenti and written to the folders named there: the
/// Panteon (e-SLOG) folder gets the signed invoice, the Halcom folder the signed invoice and its
/// envelope (DocBox.TUjpEnvelope, checked by its Validate).
/// </summary>
partial class CPageBookReceipts
{
	/// <summary>
	/// This is the default namespace of the invoice root, and Add passes it on to every descendant
	/// element.
	/// </summary>
	private const string ESLOG_NAMESPACE = "http://www.gzs.si/shemas/eslog/racun/1.6";
	/// <summary>
	/// This is the default namespace of the envelope's package root, passed on to its children the
	/// same way.
	/// </summary>
	private const string ENVELOPE_NAMESPACE = "http://www.zbs-giz.si/eRacun/envelope";

	public void ExportESlog(CCommunicationDocument pResponse)
	{
		try
		{
			// Options/DocBox must exist; without it GetAttribute throws, and the catch below shows
			// the error.
			XmlElement pDocBox = COptions.m_pOptions["Options"]["DocBox"];

			// true.Equals is true only for a boxed true, so a missing or unparsable bEnabled
			// counts as switched off.
			if (true.Equals(CXml.XmlToObj(typeof(bool), pDocBox.GetAttribute("bEnabled"))) == false)
			{
				CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "DOCBOXDISABLED", "e-Dokumenti niso vklopljeni."), CDebug.Error);
				return;
			}

			// Both file child elements are expected to exist under DocBox, even when their folders
			// are left empty.
			string sESlogFolder = CXml.XmlToObj(typeof(string), pDocBox["PanteonFile"].GetAttribute("sFolder")) as string;
			string sHalcomFolder = CXml.XmlToObj(typeof(string), pDocBox["HalcomFile"].GetAttribute("sFolder")) as string;

			// One folder is enough; an empty folder setting is simply skipped when files are
			// written.
			if (string.IsNullOrEmpty(sESlogFolder) && string.IsNullOrEmpty(sHalcomFolder))
			{
				CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "DOCBOXNOFOLDER", "Mapa za shranjevanje datotek ni nastavljena."), CDebug.Error);
				return;
			}
			// Every configured folder is checked before any file is written, so a missing folder
			// never leaves a partial export.
			foreach (string sFolder in new string[] { sESlogFolder, sHalcomFolder })
			{
				if (string.IsNullOrEmpty(sFolder) == false && Directory.Exists(sFolder) == false)
				{
					CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "DOCBOXFOLDERMISSING", "Mapa za shranjevanje datotek ne obstaja") + ": " + sFolder, CDebug.Error);
					return;
				}
			}

			string sCertificate = CXml.XmlToObj(typeof(string), pDocBox.GetAttribute("sCertificate")) as string;
			X509Certificate2 pCertificate = string.IsNullOrEmpty(sCertificate) ? null : CCert.GetMyX509Certificate2(sCertificate);
			// A certificate without a private key is rejected too, because ESlogXml signs with its
			// PrivateKey.
			if (pCertificate == null || pCertificate.HasPrivateKey == false)
			{
				CDebug.Show(CTranslator.Translate("PageBookReceipts" + "_" + "DOCBOXNOCERTIFICATE", "Certifikat za podpisovanje dokumentov ni izbran ali ga ni med digitalnimi potrdili."), CDebug.Error);
				return;
			}

			// Only element children named Document are exported; any other rows, text or comments
			// are skipped.
			foreach (XmlNode pNode in pResponse["Packet"].ChildNodes)
			{
				XmlElement pRow = pNode as XmlElement;
				if (pRow == null || pRow.Name != "Document")
					continue;

				// The book asks for a reduced document; the invoice needs the whole one.
				XmlElement pDocument = First("Document", "GetDocuments", "iComputer", pRow.GetAttribute("iComputer"), "iSequence", pRow.GetAttribute("iSequence")) ?? pRow;

				// First returns null without asking the service when the key attribute is empty,
				// so these lookups can each be null.
				XmlElement pCompany = First("Company", "GetCompanies", "iCompany", pDocument.GetAttribute("iCompany"));
				XmlElement pOffice = First("Office", "GetOffices", "iOffice", pDocument.GetAttribute("iOffice"));
				// The region is reached only through the office, and the currency comes from the
				// region, so without an office the invoice has no currency.
				XmlElement pRegion = pOffice == null ? null : First("Region", "GetRegions", "iRegion", pOffice.GetAttribute("iRegion"));
				XmlElement pPartner = pDocument["Partner"];
				// A partner with an iPartner id is reloaded in full; one without an id is used as
				// it is embedded in the document.
				if (pPartner != null && pPartner.GetAttribute("iPartner") != "")
					pPartner = First("Partner", "GetPartners", "iPartner", pPartner.GetAttribute("iPartner")) ?? pPartner;

				ESlog.TDocument pESlog = ESlogDocument(pDocument, pCompany, pRegion, pPartner);
				// A single invalid document ends the whole export, and its number is added to the
				// message.
				if (pESlog.Validate(ESlog.TDocument.ValidateType.Default) == false)
				{
					CDebug.Show(pESlog.LastError + " (" + pESlog.DocumentNumber + ")", CDebug.Error);
					return;
				}

				DocBox.TESlogDocumentFile pFile = new DocBox.TESlogDocumentFile();
				pFile.Type = DocBox.FileType.ESlogDocument;
				// FileName makes the document number safe for use as a file name.
				pFile.Filename = FileName(pESlog.DocumentNumber) + ".xml";
				pFile.Content.Certificate = pCertificate;
				pFile.Content.ESlogDocument = pESlog;
				// The signed bytes are built once and written to both folders, so the two copies
				// carry the same signature.
				byte[] aESlog = ESlogXml(pFile);

				// This stays null when there is no envelope folder, and the envelope writes below
				// are then skipped.
				DocBox.THalcomEnvelopeFile pEnvelopeFile = null;
				if (string.IsNullOrEmpty(sHalcomFolder) == false)
				{
					pEnvelopeFile = new DocBox.THalcomEnvelopeFile();
					pEnvelopeFile.Type = DocBox.FileType.HalcomEnvelope;
					pEnvelopeFile.Filename = FileName(pESlog.DocumentNumber) + ".env.xml";
					pEnvelopeFile.Content.UjpEnvelope = Envelope(pESlog);

					// Validate records a missing description but still returns true.
					if (pEnvelopeFile.Content.UjpEnvelope.Validate() == false || pEnvelopeFile.Content.UjpEnvelope.LastError != null)
					{
						CDebug.Show(pEnvelopeFile.Content.UjpEnvelope.LastError + " (" + pESlog.DocumentNumber + ")", CDebug.Error);
						return;
					}
				}

				// Files are written only after both documents of the row are built and checked, so
				// a row that fails writes nothing.
				if (string.IsNullOrEmpty(sESlogFolder) == false)
					File.WriteAllBytes(Path.Combine(sESlogFolder, pFile.Filename), aESlog);

				if (pEnvelopeFile != null)
				{
					// The invoice goes into the envelope folder under the same file name, and
					// EnvelopeXml names that file as the attachment.
					File.WriteAllBytes(Path.Combine(sHalcomFolder, pFile.Filename), aESlog);
					File.WriteAllBytes(Path.Combine(sHalcomFolder, pEnvelopeFile.Filename), EnvelopeXml(pEnvelopeFile, pFile.Filename));
				}
			}
		}
		catch (Exception pException)
		{
			// Any failure, including file writes, ends the export, and it is logged, mailed and
			// shown with both stack traces.
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);

			CDebug.Show(sError, CDebug.Error);
		}
	}

	/// <summary>
	/// The first sSingular row the service gives for sCommand with the given attribute pairs, or null.
	/// </summary>
	private static XmlElement First(string sSingular, string sCommand, params string[] aAttributes)
	{
		// Odd positions hold the values; if any value is null or empty, no request is sent. For
		// example, First("Office", "GetOffices", "iOffice", "") returns null at once.
		for (int i = 1; i < aAttributes.Length; i += 2)
		{
			if (aAttributes[i] == null || aAttributes[i] == "")
				return null;
		}

		CCommunicationDocument pRequest = new CCommunicationDocument();
		XmlElement pCommand = pRequest.CreateElement(sCommand);
		pRequest["Packet"].AppendChild(pCommand);
		// The arguments are read as name and value pairs, so their count must be even.
		for (int i = 0; i < aAttributes.Length; i += 2)
			pCommand.SetAttribute(aAttributes[i], aAttributes[i + 1]);

		// This uses the shared CManager.m_pSession with retry and alert on, so Send shows any
		// failure to the user and it comes back here as null.
		CCommunicationDocument pReply = CManager.Send(CManager.m_pSession, pRequest, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

		// Only the first child with the singular name is returned, even when the reply holds more.
		return pReply == null || pReply["Packet"] == null ? null : pReply["Packet"][sSingular];
	}

	private static string TextOf(XmlElement pElement, string sAttribute)
	{
		// A null element gives null, so callers can pass the result of a failed lookup straight
		// in.
		return pElement == null ? null : CXml.XmlToObj(typeof(string), pElement.GetAttribute(sAttribute)) as string;
	}

	/// <summary>
	/// The title of the country with the code sCountry (GetCountries).
	/// </summary>
	private static string CountryTitle(string sCountry)
	{
		return TextOf(First("Country", "GetCountries", "sCountry", sCountry), "sTitle");
	}

	/// <summary>
	/// A company or partner with iStatus 1 is a VAT payer, another status is none; without a status
	/// it follows from the VAT id.
	/// </summary>
	private static ESlog.CompanyStatus Status(XmlElement pElement)
	{
		// Any result that is not an int, such as a missing attribute, leads to detection from the
		// VAT id.
		object iStatus = pElement == null ? null : CXml.XmlToObj(typeof(int), pElement.GetAttribute("iStatus"));
		if (iStatus is int)
			return (int)iStatus == 1 ? ESlog.CompanyStatus.Taxable : ESlog.CompanyStatus.NonTaxable;
		return ESlog.CompanyStatus.AutoDetectFromId;
	}

	private static string FileName(string sDocument)
	{
		// Every character that is invalid in a file name becomes an underscore, so "R/15" turns
		// into "R_15".
		foreach (char c in Path.GetInvalidFileNameChars())
			sDocument = sDocument.Replace(c, '_');
		return sDocument;
	}

	/// <summary>
	/// The e-SLOG invoice of a stored document: the company issues it, the partner (if any) receives
	/// and pays it, a line an Item child.
	/// </summary>
	private static ESlog.TDocument ESlogDocument(XmlElement pDocument, XmlElement pCompany, XmlElement pRegion, XmlElement pPartner)
	{
		ESlog.TDocument pESlog = new ESlog.TDocument();

		pESlog.Type = ESlog.DocumentType.Invoice;
		pESlog.DocumentNumber = TextOf(pDocument, "sDocument");
		// A missing or unparsable pCreated falls back to the current time, and the service date
		// and the period both take the creation time.
		object pCreated = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pCreated"));
		pESlog.Created = pCreated is DateTime ? (DateTime)pCreated : DateTime.Now;
		pESlog.Serviced = pESlog.Created;
		pESlog.FromDate = pESlog.Created;
		pESlog.ToDate = pESlog.Created;
		object pPaymentTerm = CXml.XmlToObj(typeof(DateTime), pDocument.GetAttribute("pPaymentTerm"));
		// Without a payment term, the invoice is due on its creation date.
		pESlog.PaymentTerm = pPaymentTerm is DateTime ? (DateTime)pPaymentTerm : pESlog.Created;
		pESlog.Currency = TextOf(pRegion, "sCurrency");
		pESlog.City = TextOf(pCompany, "sCity");
		pESlog.CustomText = TextOf(pDocument, "sNotice");

		// Payments are the Payment children, each valued through Amount of its iValue.
		decimal iPaid = 0;
		foreach (XmlNode pNode in pDocument.ChildNodes)
		{
			if (pNode is XmlElement && pNode.Name == "Payment")
				iPaid += Amount(pNode as XmlElement, "iValue");
		}
		// Paid needs a non-zero sum that reaches iTotal: payments of 30 and 70 against a total of
		// 100 count as paid, while no payments against a total of 0 do not.
		pESlog.Paid = iPaid != 0 && iPaid >= Amount(pDocument, "iTotal");
		pESlog.PaymentReference = "SI00 " + pESlog.DocumentNumber;
		pESlog.ExternalCode = "GDSV";

		pESlog.SenderTitle = TextOf(pCompany, "sTitle");
		pESlog.SenderAddress = TextOf(pCompany, "sAddress");
		pESlog.SenderCity = TextOf(pCompany, "sCity");
		pESlog.SenderPost = TextOf(pCompany, "sPost");
		pESlog.SenderCountry = TextOf(pCompany, "sCountry");
		pESlog.SenderCountryTitle = CountryTitle(pESlog.SenderCountry);
		pESlog.SenderBankAccount = TextOf(pCompany, "sBankAccount");
		pESlog.SenderBankBic = TextOf(pCompany, "sBankBic");
		pESlog.SenderId = TextOf(pCompany, "sId");
		pESlog.SenderStatus = Status(pCompany);
		pESlog.SenderRegistrationNumber = TextOf(pCompany, "sRegisterNumber");

		// The partner fills receiver and debtor with the same data; without a partner both stay
		// empty, and ESlogXml then leaves out the BY and IV parties.
		if (pPartner != null)
		{
			pESlog.ReceiverTitle = pESlog.DebtorTitle = TextOf(pPartner, "sTitle");
			pESlog.ReceiverAddress = pESlog.DebtorAddress = TextOf(pPartner, "sAddress");
			pESlog.ReceiverCity = pESlog.DebtorCity = TextOf(pPartner, "sCity");
			pESlog.ReceiverPost = pESlog.DebtorPost = TextOf(pPartner, "sPost");
			pESlog.ReceiverCountry = pESlog.DebtorCountry = TextOf(pPartner, "sCountry");
			pESlog.ReceiverCountryTitle = pESlog.DebtorCountryTitle = CountryTitle(pESlog.ReceiverCountry);
			pESlog.ReceiverBankAccount = pESlog.DebtorBankAccount = TextOf(pPartner, "sBankAccount");
			pESlog.ReceiverBankBic = pESlog.DebtorBankBic = TextOf(pPartner, "sBankBic");
			pESlog.ReceiverId = pESlog.DebtorId = TextOf(pPartner, "sId");
			pESlog.ReceiverStatus = pESlog.DebtorStatus = Status(pPartner);
			pESlog.ReceiverCipher = pESlog.DebtorCipher = TextOf(pPartner, "sCipher");
			pESlog.ReceiverRegistrationNumber = pESlog.DebtorRegistrationNumber = TextOf(pPartner, "sRegisterNumber");
		}

		foreach (XmlNode pNode in pDocument.ChildNodes)
		{
			XmlElement pLine = pNode as XmlElement;
			if (pLine == null || pLine.Name != "Item")
				continue;

			ESlog.TItem pItem = new ESlog.TItem();
			pItem.Cipher = TextOf(pLine, "sCipher");
			pItem.Title = TextOf(pLine, "sTitle");
			pItem.Unit = TextOf(pLine, "sUnit");
			pItem.Amount = Amount(pLine, "iAmount");
			pItem.OutputTaxPercent = Amount(pLine, "iOutputTaxPercent");
			pItem.Value = Amount(pLine, "iValue");
			// Without iOriginalValue, the original price equals the current one.
			pItem.OriginalValue = pLine.GetAttribute("iOriginalValue") != "" ? Amount(pLine, "iOriginalValue") : pItem.Value;
			pItem.Total = Amount(pLine, "iTotal");
			pItem.TotalNett = Amount(pLine, "iTotalNett");
			// Without iOutputTaxTotal, the tax is gross minus nett, for example 122.00 - 100.00 =
			// 22.00.
			pItem.OutputTaxTotal = pLine.GetAttribute("iOutputTaxTotal") != "" ? Amount(pLine, "iOutputTaxTotal") : pItem.Total - pItem.TotalNett;
			pItem.Discount = Amount(pLine, "iDiscount");
			pItem.DiscountTotal = Amount(pLine, "iDiscountTotal");
			// The original total is the gross amount before the discount, since DiscountTotal is
			// added back.
			pItem.OriginalTotal = pItem.Total + pItem.DiscountTotal;
			// For example, a rate of 22 gives a factor of 1.22, and a rate of 0 gives 1, so the
			// divisions below are never by zero.
			decimal iTaxFactor = 1 + pItem.OutputTaxPercent / 100;
			// DiscountTotal is gross; its nett part is rounded to two places, for example 12.20 /
			// 1.22 = 10.00.
			pItem.DiscountTotalNett = Math.Round(pItem.DiscountTotal / iTaxFactor, 2);
			pItem.OriginalTotalNett = pItem.TotalNett + pItem.DiscountTotalNett;
			// The nett unit price has four places, for example 100.00 / 3 = 33.3333; a zero amount
			// gives 0 rather than dividing by zero.
			pItem.ValueNett = pItem.Amount != 0 ? Math.Round(pItem.TotalNett / pItem.Amount, 4) : 0;
			// The original unit price is treated as gross and divided by the tax factor.
			pItem.OriginalValueNett = Math.Round(pItem.OriginalValue / iTaxFactor, 4);
			// Only a bService that parses to true makes the line a service; anything else makes it
			// goods.
			pItem.ItemType = true.Equals(CXml.XmlToObj(typeof(bool), pLine.GetAttribute("bService"))) ? ESlog.ItemType.Service : ESlog.ItemType.Goods;
			pESlog.Items.Add(pItem);
		}

		return pESlog;
	}

	/// <summary>
	/// The envelope of an e-SLOG invoice for the bank: the issuer sends it and is paid, the receiver
	/// pays it.
	/// </summary>
	private static DocBox.TUjpEnvelope Envelope(ESlog.TDocument pESlog)
	{
		DocBox.TUjpEnvelope pEnvelope = new DocBox.TUjpEnvelope();
		// The document number serves as the envelope's external id and appears in its description.
		pEnvelope.ExternalDocumentId = pESlog.DocumentNumber;
		pEnvelope.Description = CTranslator.Translate("PageBookReceipts" + "_" + "ENVELOPEDESCRIPTION", "Račun") + " " + pESlog.DocumentNumber;
		pEnvelope.Paid = pESlog.Paid;
		pEnvelope.PaymentTerm = pESlog.PaymentTerm;
		pEnvelope.Created = pESlog.Created;
		pEnvelope.Currency = pESlog.Currency;
		pEnvelope.ExternalCode = pESlog.ExternalCode;
		// The envelope total is the sum of the item gross totals, not the document's iTotal.
		foreach (ESlog.TItem pItem in pESlog.Items)
			pEnvelope.Total += pItem.Total;

		// The issuer is both sender and creditor, with the same data in both.
		pEnvelope.SenderTitle = pEnvelope.CreditorTitle = pESlog.SenderTitle;
		pEnvelope.SenderAddress = pEnvelope.CreditorAddress = pESlog.SenderAddress;
		pEnvelope.SenderCity = pEnvelope.CreditorCity = pESlog.SenderCity;
		pEnvelope.SenderCountryTitle = pEnvelope.CreditorCountryTitle = pESlog.SenderCountryTitle;
		pEnvelope.SenderPost = pEnvelope.CreditorPost = pESlog.SenderPost;
		pEnvelope.SenderCountry = pEnvelope.CreditorCountry = pESlog.SenderCountry;
		pEnvelope.SenderBankAccount = pEnvelope.CreditorBankAccount = pESlog.SenderBankAccount;
		pEnvelope.SenderBankBic = pEnvelope.CreditorBankBic = pESlog.SenderBankBic;
		pEnvelope.SenderId = pEnvelope.CreditorId = pESlog.SenderId;
		pEnvelope.SenderStatus = pEnvelope.CreditorStatus = EnvelopeStatus(pESlog.SenderStatus);

		// These fields stay empty when the invoice had no partner.
		pEnvelope.ReceiverTitle = pEnvelope.DebtorTitle = pESlog.ReceiverTitle;
		pEnvelope.ReceiverAddress = pEnvelope.DebtorAddress = pESlog.ReceiverAddress;
		pEnvelope.ReceiverCity = pEnvelope.DebtorCity = pESlog.ReceiverCity;
		pEnvelope.ReceiverCountryTitle = pEnvelope.DebtorCountryTitle = pESlog.ReceiverCountryTitle;
		pEnvelope.ReceiverPost = pEnvelope.DebtorPost = pESlog.ReceiverPost;
		pEnvelope.ReceiverCountry = pEnvelope.DebtorCountry = pESlog.ReceiverCountry;
		pEnvelope.ReceiverBankAccount = pEnvelope.DebtorBankAccount = pESlog.ReceiverBankAccount;
		pEnvelope.ReceiverBankBic = pEnvelope.DebtorBankBic = pESlog.ReceiverBankBic;
		pEnvelope.ReceiverId = pEnvelope.DebtorId = pESlog.ReceiverId;
		pEnvelope.ReceiverStatus = pEnvelope.DebtorStatus = EnvelopeStatus(pESlog.ReceiverStatus);

		return pEnvelope;
	}

	private static DocBox.CompanyStatus EnvelopeStatus(ESlog.CompanyStatus eStatus)
	{
		switch (eStatus)
		{
			case ESlog.CompanyStatus.Taxable: return DocBox.CompanyStatus.Taxable;
			case ESlog.CompanyStatus.NonTaxable: return DocBox.CompanyStatus.NonTaxable;
			case ESlog.CompanyStatus.AutoDetectFromId: return DocBox.CompanyStatus.AutoDetectFromId;
		}
		// Any status without a matching case maps to None.
		return DocBox.CompanyStatus.None;
	}

	private static string Number(decimal iValue)
	{
		// The result always has two decimals and a point as separator, for example 1234.5 gives
		// "1234.50".
		return iValue.ToString("0.00", CultureInfo.InvariantCulture);
	}

	private static XmlElement Add(XmlElement pParent, string sName, string sValue)
	{
		// Creating the child in the parent's namespace keeps it in the root's default namespace,
		// so no empty namespace declaration is written for it.
		XmlElement pElement = pParent.OwnerDocument.CreateElement(sName, pParent.NamespaceURI);
		// A null value leaves the element empty; the method is called this way for container
		// elements.
		if (sValue != null)
			pElement.InnerText = sValue;
		pParent.AppendChild(pElement);
		return pElement;
	}

	/// <summary>
	/// A party of the invoice (II issuer, BY buyer, IV invoicee) in PodatkiPodjetja.
	/// </summary>
	private static void AddParty(XmlElement pInvoice, string sType, string sTitle, string sAddress, string sCity, string sCountryTitle, string sPost, string sCountry, string sBankAccount, string sBankBic, string sId, string sRegistrationNumber)
	{
		XmlElement pParty = Add(pInvoice, "PodatkiPodjetja", null);
		XmlElement pName = Add(pParty, "NazivNaslovPodjetja", null);
		Add(pName, "VrstaPartnerja", sType);
		// The name and address fields are always written, empty when missing; the bank and
		// reference blocks are written only when present.
		Add(Add(pName, "NazivPartnerja", null), "NazivPartnerja1", sTitle ?? "");
		Add(Add(pName, "Ulica", null), "Ulica1", sAddress ?? "");
		Add(pName, "Kraj", sCity ?? "");
		Add(pName, "NazivDrzave", sCountryTitle ?? "");
		Add(pName, "PostnaStevilka", sPost ?? "");
		Add(pName, "KodaDrzave", sCountry ?? "");
		if (string.IsNullOrEmpty(sBankAccount) == false)
		{
			// A BIC is written only together with an account, empty when missing.
			XmlElement pBank = Add(Add(pParty, "FinancniPodatkiPodjetja", null), "BancniRacun", null);
			Add(pBank, "StevilkaBancnegaRacuna", sBankAccount);
			Add(pBank, "BIC", sBankBic ?? "");
		}
		if (string.IsNullOrEmpty(sId) == false)
		{
			XmlElement pReference = Add(pParty, "ReferencniPodatkiPodjetja", null);
			Add(pReference, "VrstaPodatkaPodjetja", "VA");
			Add(pReference, "PodatekPodjetja", sId);
		}
		// The VAT id and the registration number each get their own reference block.
		if (string.IsNullOrEmpty(sRegistrationNumber) == false)
		{
			XmlElement pReference = Add(pParty, "ReferencniPodatkiPodjetja", null);
			Add(pReference, "VrstaPodatkaPodjetja", "GN");
			Add(pReference, "PodatekPodjetja", sRegistrationNumber);
		}
	}

	/// <summary>
	/// The e-SLOG 1.6 invoice (IzdaniRacunEnostavni) of the file's document, its Racun element
	/// (Id "data") signed with the file's certificate (XML-DSig, the certificate in KeyInfo).
	/// </summary>
	private static byte[] ESlogXml(DocBox.TESlogDocumentFile pFile)
	{
		ESlog.TDocument pESlog = pFile.Content.ESlogDocument;

		XmlDocument pXml = new XmlDocument();
		pXml.AppendChild(pXml.CreateXmlDeclaration("1.0", "UTF-8", null));
		XmlElement pRoot = pXml.CreateElement("IzdaniRacunEnostavni", ESLOG_NAMESPACE);
		pXml.AppendChild(pRoot);
		XmlElement pInvoice = Add(pRoot, "Racun", null);
		// The Id "data" is the target of the "#data" signature reference below.
		pInvoice.SetAttribute("Id", "data");

		XmlElement pHeader = Add(pInvoice, "GlavaRacuna", null);
		// The invoice type is written as the numeric value of the DocumentType enum.
		Add(pHeader, "VrstaRacuna", ((int)pESlog.Type).ToString(CultureInfo.InvariantCulture));
		Add(pHeader, "StevilkaRacuna", pESlog.DocumentNumber);
		Add(pHeader, "FunkcijaRacuna", "9");
		Add(pHeader, "NacinPlacila", pESlog.Paid ? "1" : "0");
		Add(pHeader, "KodaNamena", pESlog.ExternalCode);

		// Two date blocks are written, creation date then service date, each with its own
		// qualifier code.
		foreach (object[] aDate in new object[][] { new object[] { "137", pESlog.Created }, new object[] { "35", pESlog.Serviced } })
		{
			XmlElement pDate = Add(pInvoice, "DatumiRacuna", null);
			Add(pDate, "VrstaDatuma", aDate[0] as string);
			Add(pDate, "DatumRacuna", ((DateTime)aDate[1]).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
		}

		XmlElement pCurrency = Add(pInvoice, "Valuta", null);
		Add(pCurrency, "VrstaValuteRacuna", "2");
		Add(pCurrency, "KodaValute", pESlog.Currency ?? "");

		XmlElement pLocation = Add(pInvoice, "Lokacije", null);
		Add(pLocation, "VrstaLokacije", "91");
		Add(pLocation, "NazivLokacije", pESlog.City ?? "");

		AddParty(pInvoice, "II", pESlog.SenderTitle, pESlog.SenderAddress, pESlog.SenderCity, pESlog.SenderCountryTitle, pESlog.SenderPost, pESlog.SenderCountry, pESlog.SenderBankAccount, pESlog.SenderBankBic, pESlog.SenderId, pESlog.SenderRegistrationNumber);
		// BY and IV are added only when their titles are set, which happens only when
		// ESlogDocument had a partner.
		if (string.IsNullOrEmpty(pESlog.ReceiverTitle) == false)
			AddParty(pInvoice, "BY", pESlog.ReceiverTitle, pESlog.ReceiverAddress, pESlog.ReceiverCity, pESlog.ReceiverCountryTitle, pESlog.ReceiverPost, pESlog.ReceiverCountry, pESlog.ReceiverBankAccount, pESlog.ReceiverBankBic, pESlog.ReceiverId, pESlog.ReceiverRegistrationNumber);
		if (string.IsNullOrEmpty(pESlog.DebtorTitle) == false)
			AddParty(pInvoice, "IV", pESlog.DebtorTitle, pESlog.DebtorAddress, pESlog.DebtorCity, pESlog.DebtorCountryTitle, pESlog.DebtorPost, pESlog.DebtorCountry, pESlog.DebtorBankAccount, pESlog.DebtorBankBic, pESlog.DebtorId, pESlog.DebtorRegistrationNumber);

		XmlElement pTerms = Add(pInvoice, "PlacilniPogoji", null);
		Add(Add(pTerms, "PodatkiORokih", null), "VrstaPogoja", "3");
		XmlElement pTerm = Add(pTerms, "PlacilniRoki", null);
		Add(pTerm, "VrstaDatumaPlacilnegaRoka", "13");
		Add(pTerm, "Datum", pESlog.PaymentTerm.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

		// The table is keyed by tax percent and holds nett and tax sums per rate; equal decimals
		// such as 22 and 22.00 share one key.
		Hashtable pTaxes = new Hashtable();
		decimal iTotalNett = 0, iTotal = 0, iTaxTotal = 0, iDiscountTotal = 0;
		for (int i = 0; i < pESlog.Items.Count; i++)
		{
			ESlog.TItem pItem = pESlog.Items[i];

			XmlElement pLine = Add(pInvoice, "PostavkeRacuna", null);
			// Line numbers start at 1.
			Add(Add(pLine, "Postavka", null), "StevilkaVrstice", (i + 1).ToString(CultureInfo.InvariantCulture));
			XmlElement pCode = Add(pLine, "DodatnaIdentifikacijaArtikla", null);
			Add(pCode, "VrstaPodatkaArtikla", "SA");
			Add(pCode, "StevilkaArtiklaDodatna", pItem.Cipher ?? "");
			Add(Add(Add(pLine, "OpisiArtiklov", null), "OpisArtikla", null), "OpisArtikla1", pItem.Title ?? "");
			XmlElement pAmount = Add(pLine, "KolicinaArtikla", null);
			Add(pAmount, "VrstaKolicine", "47");
			// The quantity is written with up to four decimals and no trailing zeros, so 2.5000
			// gives "2.5".
			Add(pAmount, "Kolicina", pItem.Amount.ToString("0.####", CultureInfo.InvariantCulture));
			Add(pAmount, "EnotaMere", pItem.Unit ?? "");
			foreach (object[] aValue in new object[][] { new object[] { "203", pItem.TotalNett }, new object[] { "38", pItem.Total } })
			{
				XmlElement pValue = Add(pLine, "ZneskiPostavke", null);
				Add(pValue, "VrstaZneskaPostavke", aValue[0] as string);
				Add(pValue, "ZnesekPostavke", Number((decimal)aValue[1]));
			}
			// The price has at least two and at most four decimals, so 10 gives "10.00" and
			// 33.3333 stays as it is.
			Add(Add(pLine, "CenaPostavke", null), "Cena", pItem.ValueNett.ToString("0.00##", CultureInfo.InvariantCulture));
			XmlElement pTax = Add(pLine, "DavkiPostavke", null);
			XmlElement pTaxRate = Add(pTax, "DavkiNaPostavki", null);
			Add(pTaxRate, "VrstaDavkaPostavke", "VAT");
			Add(pTaxRate, "OdstotekDavkaPostavke", pItem.OutputTaxPercent.ToString("0.##", CultureInfo.InvariantCulture));
			foreach (object[] aValue in new object[][] { new object[] { "125", pItem.TotalNett }, new object[] { "124", pItem.OutputTaxTotal } })
			{
				XmlElement pValue = Add(pTax, "ZneskiDavkovPostavke", null);
				Add(pValue, "VrstaZneskaDavkaPostavke", aValue[0] as string);
				Add(pValue, "Znesek", Number((decimal)aValue[1]));
			}
			// The discount block appears only on discounted lines, and the amount it carries is
			// the nett discount.
			if (pItem.DiscountTotal != 0)
			{
				XmlElement pDiscount = Add(pLine, "OdstotkiPostavk", null);
				Add(pDiscount, "Identifikator", "A");
				Add(pDiscount, "VrstaOdstotkaPostavke", "1");
				Add(pDiscount, "OdstotekPostavke", pItem.Discount.ToString("0.##", CultureInfo.InvariantCulture));
				Add(pDiscount, "VrstaZneskaOdstotka", "204");
				Add(pDiscount, "ZnesekOdstotka", Number(pItem.DiscountTotalNett));
			}

			// For example, two lines at 22% with nett 100 and 50 and tax 22 and 11 leave {150, 33}
			// under the key 22.
			decimal[] aTax = pTaxes[pItem.OutputTaxPercent] as decimal[];
			if (aTax == null)
				pTaxes[pItem.OutputTaxPercent] = aTax = new decimal[2];
			aTax[0] += pItem.TotalNett;
			aTax[1] += pItem.OutputTaxTotal;
			iTotalNett += pItem.TotalNett;
			iTaxTotal += pItem.OutputTaxTotal;
			iTotal += pItem.Total;
			iDiscountTotal += pItem.DiscountTotalNett;
		}

		ArrayList aRates = new ArrayList(pTaxes.Keys);
		// Sorting the rates ascending gives a fixed summary order; Hashtable key order alone is
		// not defined.
		aRates.Sort();
		foreach (decimal iRate in aRates)
		{
			decimal[] aTax = pTaxes[iRate] as decimal[];
			XmlElement pSummary = Add(pInvoice, "PovzetekDavkovRacuna", null);
			XmlElement pRate = Add(pSummary, "DavkiRacuna", null);
			Add(pRate, "VrstaDavka", "VAT");
			Add(pRate, "OdstotekDavka", iRate.ToString("0.##", CultureInfo.InvariantCulture));
			foreach (object[] aValue in new object[][] { new object[] { "125", aTax[0] }, new object[] { "124", aTax[1] } })
			{
				XmlElement pValue = Add(pSummary, "ZneskiDavkov", null);
				Add(pValue, "VrstaZneskaDavka", aValue[0] as string);
				Add(pValue, "ZnesekDavka", Number((decimal)aValue[1]));
			}
		}

		// 79 lines' value, 53 discounts, 125 tax base, 176 tax, 86 invoice total, 9 to pay.
		XmlElement pTotals = Add(pInvoice, "PovzetekZneskovRacuna", null);
		// For one line with nett 100, a nett discount of 10, tax 22 and gross 122, the codes get
		// 110, 10, 100, 22, 122, and 122 to pay, or 0 when Paid.
		foreach (object[] aValue in new object[][] { new object[] { "79", iTotalNett + iDiscountTotal }, new object[] { "53", iDiscountTotal }, new object[] { "125", iTotalNett }, new object[] { "176", iTaxTotal }, new object[] { "86", iTotal }, new object[] { "9", pESlog.Paid ? 0m : iTotal } })
		{
			XmlElement pValue = Add(pTotals, "ZneskiRacuna", null);
			Add(pValue, "VrstaZneska", aValue[0] as string);
			Add(pValue, "ZnesekRacuna", Number((decimal)aValue[1]));
		}
		XmlElement pReference = Add(pTotals, "SklicZaPlacilo", null);
		Add(pReference, "SklicPlacila", "PQ");
		Add(pReference, "StevilkaSklica", pESlog.PaymentReference ?? "");

		// The notice text block is written only when the document has a notice.
		if (string.IsNullOrEmpty(pESlog.CustomText) == false)
		{
			XmlElement pText = Add(pInvoice, "ZaglavjeRacuna", null);
			Add(pText, "VrstaBesedila", "AAI");
			Add(Add(pText, "Besedilo", null), "Tekst1", pESlog.CustomText);
		}

		// The namespace declarations exist as attributes only once the document is read back, and
		// the canonical form that is signed takes them from there.
		using (MemoryStream pStream = new MemoryStream(Bytes(pXml)))
		{
			pXml = new XmlDocument();
			pXml.Load(pStream);
		}
		// pXml now refers to the reloaded document, so the root must be taken from it again before
		// the signature is appended.
		pRoot = pXml.DocumentElement;

		// The "#data" reference resolves to the element whose Id attribute is "data", which is
		// Racun.
		SignedXml pSigned = new SignedXml(pXml);
		pSigned.SigningKey = pFile.Content.Certificate.PrivateKey;
		Reference pReferenceData = new Reference("#data");
		pReferenceData.AddTransform(new XmlDsigC14NTransform());
		pSigned.AddReference(pReferenceData);
		KeyInfo pKeyInfo = new KeyInfo();
		// KeyInfo carries the signing certificate, so a receiver can check the signature from the
		// file alone.
		pKeyInfo.AddClause(new KeyInfoX509Data(pFile.Content.Certificate));
		pSigned.KeyInfo = pKeyInfo;
		pSigned.ComputeSignature();
		// The signature is appended to the root beside Racun, so adding it does not change the
		// signed content.
		pRoot.AppendChild(pXml.ImportNode(pSigned.GetXml(), true));

		// The signed document is serialized with the same settings as the copy it was read back
		// from.
		return Bytes(pXml);
	}

	/// <summary>
	/// The bank's envelope (package/envelope) of an e-SLOG invoice: sender and receiver with their
	/// accounts, the document's data, the payment's creditor, debtor, reference, amount and currency,
	/// and the invoice file it goes with.
	/// </summary>
	private static byte[] EnvelopeXml(DocBox.THalcomEnvelopeFile pFile, string sAttachment)
	{
		DocBox.TUjpEnvelope pEnvelope = pFile.Content.UjpEnvelope;

		XmlDocument pXml = new XmlDocument();
		pXml.AppendChild(pXml.CreateXmlDeclaration("1.0", "UTF-8", null));
		XmlElement pPackage = pXml.CreateElement("package", ENVELOPE_NAMESPACE);
		pXml.AppendChild(pPackage);
		XmlElement pRoot = Add(pPackage, "envelope", null);

		// The entries in each array follow the order that AddEnvelopeParty reads.
		string[][] aParties = new string[][] {
			new string[] { "sender", pEnvelope.SenderTitle, pEnvelope.SenderAddress, pEnvelope.SenderPost, pEnvelope.SenderCity, pEnvelope.SenderCountry, pEnvelope.SenderCountryTitle, pEnvelope.SenderId, pEnvelope.SenderBankBic, pEnvelope.SenderBankAccount },
			new string[] { "receiver", pEnvelope.ReceiverTitle, pEnvelope.ReceiverAddress, pEnvelope.ReceiverPost, pEnvelope.ReceiverCity, pEnvelope.ReceiverCountry, pEnvelope.ReceiverCountryTitle, pEnvelope.ReceiverId, pEnvelope.ReceiverBankBic, pEnvelope.ReceiverBankAccount } };
		// The sender and receiver banks go into a sub-element such as sender_eddress, holding
		// sender_agent with the BIC and sender_mailbox with the account.
		foreach (string[] aParty in aParties)
			AddEnvelopeParty(pRoot, aParty, aParty[0] + "_eddress", aParty[0] + "_agent", aParty[0] + "_mailbox");

		XmlElement pData = Add(pRoot, "doc_data", null);
		Add(pData, "doc_type", "0002");
		Add(pData, "doc_type_ver", "01");
		// The document number fills both doc_id and external_doc_id.
		Add(pData, "doc_id", pEnvelope.ExternalDocumentId);
		Add(pData, "external_doc_id", pEnvelope.ExternalDocumentId);
		// The timestamp carries no time zone.
		Add(pData, "timestamp", pEnvelope.Created.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));

		XmlElement pPayment = Add(pRoot, "payment_data", null);
		Add(pPayment, "payment_method", pEnvelope.Paid ? "1" : "0");
		// Creditor and debtor get no sub-element, so creditor_agent and creditor_account sit
		// directly in the party.
		AddEnvelopeParty(pPayment, new string[] { "creditor", pEnvelope.CreditorTitle, pEnvelope.CreditorAddress, pEnvelope.CreditorPost, pEnvelope.CreditorCity, pEnvelope.CreditorCountry, pEnvelope.CreditorCountryTitle, pEnvelope.CreditorId, pEnvelope.CreditorBankBic, pEnvelope.CreditorBankAccount }, null, "creditor_agent", "creditor_account");
		AddEnvelopeParty(pPayment, new string[] { "debtor", pEnvelope.DebtorTitle, pEnvelope.DebtorAddress, pEnvelope.DebtorPost, pEnvelope.DebtorCity, pEnvelope.DebtorCountry, pEnvelope.DebtorCountryTitle, pEnvelope.DebtorId, pEnvelope.DebtorBankBic, pEnvelope.DebtorBankAccount }, null, "debtor_agent", "debtor_account");
		XmlElement pRemittance = Add(pPayment, "remittance_information", null);
		Add(pRemittance, "additional_remittance_information", pEnvelope.Description);
		Add(pPayment, "purpose", pEnvelope.ExternalCode);
		// The execution date is the payment term, written without a time.
		Add(pPayment, "requested_execution_date", pEnvelope.PaymentTerm.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
		// The amount is the item total that Envelope summed.
		Add(pPayment, "amount", Number(pEnvelope.Total));
		Add(pPayment, "currency", pEnvelope.Currency);

		// The attachment text is the invoice file name that ExportESlog writes beside this
		// envelope.
		XmlElement pAttachment = Add(Add(pRoot, "attachments", null), "attachment", sAttachment);
		pAttachment.SetAttribute("type", "eslog");

		return Bytes(pXml);
	}

	/// <summary>
	/// aParty: element name, title, address, post, city, country code, country title, VAT id, BIC,
	/// IBAN; the bank is in sEddress (agent and mailbox) or, without one, straight in the party.
	/// </summary>
	private static void AddEnvelopeParty(XmlElement pParent, string[] aParty, string sEddress, string sAgent, string sMailbox)
	{
		XmlElement pParty = Add(pParent, aParty[0], null);
		Add(pParty, "name", aParty[1]);
		Add(pParty, "address", aParty[2]);
		Add(pParty, "post", aParty[3]);
		Add(pParty, "town", aParty[4]);
		Add(pParty, "country", aParty[5]);
		Add(pParty, "country_name", aParty[6]);
		Add(pParty, "identifier", aParty[7]);
		// Without an sEddress name, the bank elements are added straight to the party element.
		XmlElement pBank = sEddress == null ? pParty : Add(pParty, sEddress, null);
		Add(pBank, sAgent, aParty[8]);
		Add(pBank, sMailbox, aParty[9]);
	}

	private static byte[] Bytes(XmlDocument pXml)
	{
		using (MemoryStream pStream = new MemoryStream())
		{
			XmlWriterSettings pSettings = new XmlWriterSettings();
			// The bytes are UTF-8 with no byte order mark.
			pSettings.Encoding = new UTF8Encoding(false);
			using (XmlWriter pWriter = XmlWriter.Create(pStream, pSettings))
				pXml.Save(pWriter);
			// The writer is disposed before ToArray, which flushes its buffered output into the
			// stream.
			return pStream.ToArray();
		}
	}
}
