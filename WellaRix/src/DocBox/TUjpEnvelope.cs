/*
 * Holds the attributes of a UJP RACUN invoice envelope (header fields plus sender, receiver,
 * creditor and debtor) and checks them in Validate. Validate runs its checks in a fixed order,
 * stops at the first failure and records it through SetError, which keeps only the first message
 * and field name for LastError and LastErrorDescription. While it runs it also rewrites fields.
 * Bank accounts and BICs lose their spaces, eight-character BICs are padded, and tax numbers and
 * statuses are normalized. After a successful call the object therefore holds the normalized
 * values. Any exception inside Validate is reported through CDebug and turned into a false result.
 */
using System;

namespace DocBox
{
	/// <summary>
	/// Atribucija UJP obrazca RACUN
	/// </summary>
	internal class TUjpEnvelope
	{
	#region Public Variables

		/// <summary>Unikatni identifikator dokumenta (računa).</summary>
		public string ExternalDocumentId;

		/// <summary>Dodatni podatki o nakazilu.</summary>
		public string Description;

		/// <summary>Flag da je račun plačan ali ne.</summary>
		public bool Paid;

		/// <summary>Datum plačila.</summary>
		public DateTime PaymentTerm;

		/// <summary>Datum izstavitve (ustvarjanja) računa.</summary>
		public DateTime Created;

		/// <summary>Podatek o valuti.</summary>
		public string Currency;

		/// <summary>Koda namena.</summary>
		public string ExternalCode;

		/// <summary>Skupni znesek računa.</summary>
		public decimal Total;

		/// <summary>parameter SenderTitle.</summary>
		public string SenderTitle;

		/// <summary>parameter SenderAddress.</summary>
		public string SenderAddress;

		/// <summary>parameter SenderCity.</summary>
		public string SenderCity;

		/// <summary>parameter SenderCountryTitle.</summary>
		public string SenderCountryTitle;

		/// <summary>parameter SenderPost.</summary>
		public string SenderPost;

		/// <summary>parameter SenderCountry.</summary>
		public string SenderCountry;

		/// <summary>IBAN.</summary>
		public string SenderBankAccount;

		/// <summary>BIC.</summary>
		public string SenderBankBic;

		/// <summary>Davčna številka.</summary>
		public string SenderId;

		/// <summary>Status.</summary>
		public CompanyStatus SenderStatus;

		/// <summary>Receiver.</summary>
		public string ReceiverTitle;

		/// <summary>Receiver.</summary>
		public string ReceiverAddress;

		/// <summary>Receiver.</summary>
		public string ReceiverCity;

		/// <summary>Receiver.</summary>
		public string ReceiverCountryTitle;

		/// <summary>Receiver.</summary>
		public string ReceiverPost;

		/// <summary>Receiver.</summary>
		public string ReceiverCountry;

		/// <summary>IBAN.</summary>
		public string ReceiverBankAccount;

		/// <summary>BIC.</summary>
		public string ReceiverBankBic;

		/// <summary>Davčna številka.</summary>
		public string ReceiverId;

		/// <summary>Status.</summary>
		public CompanyStatus ReceiverStatus;

		/// <summary>Creditor.</summary>
		public string CreditorTitle;

		/// <summary>Creditor.</summary>
		public string CreditorAddress;

		/// <summary>Creditor.</summary>
		public string CreditorCity;

		/// <summary>Creditor.</summary>
		public string CreditorCountryTitle;

		/// <summary>Creditor.</summary>
		public string CreditorPost;

		/// <summary>Creditor.</summary>
		public string CreditorCountry;

		/// <summary>IBAN.</summary>
		public string CreditorBankAccount;

		/// <summary>BIC.</summary>
		public string CreditorBankBic;

		/// <summary>Davčna številka.</summary>
		public string CreditorId;

		/// <summary>Status.</summary>
		public CompanyStatus CreditorStatus;

		/// <summary>Debitor.</summary>
		public string DebtorTitle;

		/// <summary>Debitor.</summary>
		public string DebtorAddress;

		/// <summary>Debitor.</summary>
		public string DebtorCity;

		/// <summary>Debitor.</summary>
		public string DebtorCountryTitle;

		/// <summary>Debitor.</summary>
		public string DebtorPost;

		/// <summary>Debitor.</summary>
		public string DebtorCountry;

		/// <summary>IBAN.</summary>
		public string DebtorBankAccount;

		/// <summary>BIC.</summary>
		public string DebtorBankBic;

		/// <summary>Davčna številka.</summary>
		public string DebtorId;

		/// <summary>Status.</summary>
		public CompanyStatus DebtorStatus;

		#endregion

	#region Private Variables

		/// <summary>
		/// First error message recorded by SetError. It stays null until a check fails, and nothing
		/// here clears it. It therefore holds the first failure over the object's whole lifetime,
		/// not necessarily the failure from the latest Validate call.
		/// </summary>
		private string p_sLastError;
		/// <summary>
		/// Name of the failing field as a "TUjpEnvelope.Field" string, paired with p_sLastError. It
		/// is empty when the failure came from an exception rather than from a field check.
		/// </summary>
		private string p_sLastErrorDescription;

		#endregion

	#region Validate

		/// <summary>
		/// Validate
		/// </summary>
		/// <returns></returns>
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public bool Validate()
		{
			// Checks run in the order header, detail, footer, sender, receiver, creditor, debtor,
			// and the first failing one returns false. Paid, PaymentTerm, Created and Total are
			// not checked here. Fields of parties already processed stay rewritten even when a
			// later check fails.
			try
			{
			#region Header

			// Unikatni (eksterni) identifikator dokumenta.
			if( ExternalDocumentId == null || ExternalDocumentId.Equals( "" ) )
			{
				// Null and empty both fail, but a string of spaces passes, since only equality
				// with "" is tested. Each message goes through CTranslator.Translate with a key
				// and Slovene text, and the second SetError argument names the field.
				SetError( CTranslator.Translate( "AODocBox_5489C21B", "Eksterni identifikator dokumenta ni podan." ), "TUjpEnvelope.ExternalDocumentId" );
				return false;
			}

			// Denarna valuta dokumenta.
			if( Currency == null || Currency.Equals( "" ) )
			{
				// The currency is only required to be present; its value is not checked against
				// any list here.
				SetError( CTranslator.Translate( "AODocBox_5489C8C1", "Oznaka denarne valute ni podana." ), "TUjpEnvelope.Currency" );
				return false;
			}

			#endregion

			#region Detail

			// Sklic
			if( Description == null || Description.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C8D9", "Dodatni podatki o nakazilu niso podani." ), "TUjpEnvelope.Description" );
				// This branch records an error and returns false, so every check after it (purpose
				// code and all four parties) is skipped and LastError is set.
				return false;
			}

			#endregion

			#region Footer

			// Koda namena
			if( ExternalCode == null || ExternalCode.Equals( "" ) )
			{
				// Like the other text fields, the purpose code is checked only for presence, not
				// for format.
				SetError( CTranslator.Translate( "AODocBox_5489C8EE", "Koda namena ni podana." ), "TUjpEnvelope.ExternalCode" );
				return false;
			}

			#endregion

			#region Sender

			// Naziv pošiljatelja
			if( SenderTitle == null || SenderTitle.Equals( "" ) )
			{
				// The sender block sets the pattern repeated for each party. Six text fields are
				// required first. Then the bank account, BIC and tax number are normalized before
				// validation, and the status is resolved.
				SetError( CTranslator.Translate( "AODocBox_5489BDA7", "Naziv pošiljatelja ni podan." ), "TUjpEnvelope.SenderTitle" );
				return false;
			}

			// Naslov pošiljatelja
			if( SenderAddress == null || SenderAddress.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BDF4", "Naslov pošiljatelja ni podan." ), "TUjpEnvelope.SenderAddress" );
				return false;
			}

			// Pošta pošiljatelja
			if( SenderCity == null || SenderCity.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BE0C", "Pošta pošiljatelja ni podana." ), "TUjpEnvelope.SenderCity" );
				return false;
			}

			// Država pošiljatelja
			if( SenderCountryTitle == null || SenderCountryTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B30B", "Država pošiljatelja ni podana." ), "TUjpEnvelope.SenderCountryTitle" );
				return false;
			}

			// Poštna št. pošiljatelja
			if( SenderPost == null || SenderPost.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BE01", "Poštna št. pošiljatelja ni podana." ), "TUjpEnvelope.SenderPost" );
				return false;
			}

			// Oznaka države pošiljatelja
			if( SenderCountry == null || SenderCountry.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BDDB", "Oznaka države pošiljatelja ni podana." ), "TUjpEnvelope.SenderCountry" );
				return false;
			}

			// IBAN pošiljatelja
			if( SenderBankAccount == null || SenderBankAccount.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C07E", "IBAN pošiljatelja ni podan." ), "TUjpEnvelope.SenderBankAccount" );
				return false;
			}

			// Spaces are removed and the result is written back to the field before ValidIban. A
			// value such as "AB12 3456 7890" is checked, and stored, as "AB1234567890".
			SenderBankAccount = SenderBankAccount.Replace( " ", "" );
			if( !CValidators.ValidIban( SenderBankAccount, false ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C09B", "IBAN pošiljatelja ni pravilen." ), "TUjpEnvelope.SenderBankAccount" );
				return false;
			}
			
			// BIC koda banke pošiljatelja
			if( SenderBankBic == null || SenderBankBic.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C023", "BIC koda banke pošiljatelja ni podana." ), "TUjpEnvelope.SenderBankBic" );
				return false;
			}

			// Spaces are stripped first so the length test sees the real code. An eight-character
			// BIC is padded with "XXX" to eleven characters, e.g. "ABCDEFGH" becomes
			// "ABCDEFGHXXX". The padded value is what ValidBic checks and what stays in the field;
			// other lengths pass through unchanged.
			SenderBankBic = SenderBankBic.Replace( " ", "" );
			if( SenderBankBic.Length == 8 )
			{
				SenderBankBic += "XXX";
			}
			if( !CValidators.ValidBic( SenderBankBic ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C047", "BIC koda banke pošiljatelja ni pravilna." ), "TUjpEnvelope.SenderBankBic" );
				return false;
			}

			// Davčna številka pošiljatelja - status
			if( SenderId == null || SenderId.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BE23", "Davčna številka pošiljatelja ni podana." ), "TUjpEnvelope.SenderId" );
				return false;
			}
			// At least three characters are required because the status handling below reads the
			// first two characters and may drop them with Substring(2). A one-character ID would
			// make Substring(1, 1) throw, and a two-character one could be cut down to an empty
			// string.
			if( SenderId.Length < 3 )
			{
				SetError( CTranslator.Translate( "AODocBox_54B78AA5", "Davčna številka pošiljatelja je podana v napačni obliki." ), "TUjpEnvelope.SenderId" );
				return false;
			}
			// None means no status was supplied and is rejected. The other three values, handled
			// below, decide how the tax number is shaped.
			if( SenderStatus == CompanyStatus.None )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7CAB2", "Status pošiljatelja ni podan." ), "TUjpEnvelope.SenderStatus" );
				return false;
			}

			// AutoDetectFromId only resolves the status and leaves SenderId as it is. When neither
			// of the first two characters is a digit, as in "AB12345678", the status becomes
			// Taxable; otherwise it becomes NonTaxable. Because this is an else-if chain, the
			// prefix rewrites below are not applied on the same call.
			if( SenderStatus == CompanyStatus.AutoDetectFromId )
			{
				if( !CValidators.IsInteger( SenderId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( SenderId.Substring( 1, 1 ), false ) )
						SenderStatus = CompanyStatus.Taxable;
					else
						SenderStatus = CompanyStatus.NonTaxable;
			}
			else if( SenderStatus == CompanyStatus.NonTaxable )
			{
				// For NonTaxable, a two-letter prefix is removed, so "AB12345678" becomes
				// "12345678". An ID that starts with a digit is left alone.
				if( !CValidators.IsInteger( SenderId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( SenderId.Substring( 1, 1 ), false ) )
						SenderId = SenderId.Substring( 2 );
			}
			else if( SenderStatus == CompanyStatus.Taxable )
			{
				// For Taxable, an ID that starts with a digit gets the country code prepended, so
				// "12345678" with SenderCountry "AB" becomes "AB12345678". The country-code check
				// earlier in the block guarantees SenderCountry is non-empty here.
				if( CValidators.IsInteger( SenderId.Substring( 0, 1 ), false ) )
					SenderId = SenderCountry + SenderId;
			}

			// The normalized ID and the country code go to ValidateVatId. Its result decides
			// whether an error is recorded; the rewritten ID stays in the field either way.
			if( !CValidators.ValidateVatId( SenderId, SenderCountry, true ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489BFBA", "Davčna številka pošiljatelja ni pravilna." ), "TUjpEnvelope.SenderId" );
				return false;
			}

			#endregion

			#region Receiver

			// Naziv prejemnika
			if( ReceiverTitle == null || ReceiverTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C141", "Naziv prejemnika ni podan." ), "TUjpEnvelope.ReceiverTitle" );
				return false;
			}

			// Naslov prejemnika
			if( ReceiverAddress == null || ReceiverAddress.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C184", "Naslov prejemnika ni podan." ), "TUjpEnvelope.ReceiverAddress" );
				return false;
			}

			// Pošta prejemnika
			if( ReceiverCity == null || ReceiverCity.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C183", "Pošta prejemnika ni podana." ), "TUjpEnvelope.ReceiverCity" );
				return false;
			}

			// Država prejemnika
			if( ReceiverCountryTitle == null || ReceiverCountryTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B325", "Država prejemnika ni podana." ), "TUjpEnvelope.ReceiverCountryTitle" );
				return false;
			}

			// Poštna št. prejemnika
			if( ReceiverPost == null || ReceiverPost.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C182", "Poštna št. prejemnika ni podana." ), "TUjpEnvelope.ReceiverPost" );
				return false;
			}

			// Oznaka države prejemnika
			if( ReceiverCountry == null || ReceiverCountry.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C14B", "Oznaka države prejemnika ni podana." ), "TUjpEnvelope.ReceiverCountry" );
				return false;
			}

			// IBAN prejemnika
			if( ReceiverBankAccount == null || ReceiverBankAccount.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1C9", "IBAN prejemnika ni podan." ), "TUjpEnvelope.ReceiverBankAccount" );
				return false;
			}

			// Receiver bank data is normalized the same way as the sender's: spaces are removed
			// before the IBAN check, and the stripped value is written back.
			ReceiverBankAccount = ReceiverBankAccount.Replace( " ", "" );
			if( !CValidators.ValidIban( ReceiverBankAccount, false ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1CA", "IBAN prejemnika ni pravilen." ), "TUjpEnvelope.ReceiverBankAccount" );
				return false;
			}

			// BIC koda banke prejemnika
			if( ReceiverBankBic == null || ReceiverBankBic.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1B3", "BIC koda banke prejemnika ni podana." ), "TUjpEnvelope.ReceiverBankBic" );
				return false;
			}

			// Same BIC rule as for the sender: strip spaces, pad an eight-character code with
			// "XXX", then validate the padded value.
			ReceiverBankBic = ReceiverBankBic.Replace( " ", "" );
			if( ReceiverBankBic.Length == 8 )
			{
				ReceiverBankBic += "XXX";
			}
			if( !CValidators.ValidBic( ReceiverBankBic ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1B5", "BIC koda banke prejemnika ni pravilna." ), "TUjpEnvelope.ReceiverBankBic" );
				return false;
			}

			// Davčna številka prejemnika
			if( ReceiverId == null || ReceiverId.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1A8", "Davčna številka prejemnika ni pravilna." ), "TUjpEnvelope.ReceiverId" );
				return false;
			}
			// The three-character minimum protects the Substring calls in the receiver status
			// block below.
			if( ReceiverId.Length < 3 )
			{
				SetError( CTranslator.Translate( "AODocBox_54B79385", "Davčna številka prejemnika je podana v napačni obliki." ), "TUjpEnvelope.ReceiverId" );
				return false;
			}
			if( ReceiverStatus == CompanyStatus.None )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7CAD8", "Status prejemnika ni podan." ), "TUjpEnvelope.ReceiverStatus" );
				return false;
			}

			// Receiver status resolution mirrors the sender's. Auto-detection sets Taxable only
			// when the first two characters are both non-digits. NonTaxable drops a two-letter
			// prefix. Taxable prepends ReceiverCountry to an ID that begins with a digit.
			if( ReceiverStatus == CompanyStatus.AutoDetectFromId )
			{
				if( !CValidators.IsInteger( ReceiverId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( ReceiverId.Substring( 1, 1 ), false ) )
						ReceiverStatus = CompanyStatus.Taxable;
					else
						ReceiverStatus = CompanyStatus.NonTaxable;
			}
			else if( ReceiverStatus == CompanyStatus.NonTaxable )
			{
				if( !CValidators.IsInteger( ReceiverId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( ReceiverId.Substring( 1, 1 ), false ) )
						ReceiverId = ReceiverId.Substring( 2 );
			}
			else if( ReceiverStatus == CompanyStatus.Taxable )
			{
				if( CValidators.IsInteger( ReceiverId.Substring( 0, 1 ), false ) )
					ReceiverId = ReceiverCountry + ReceiverId;
			}

			// ValidateVatId sees the ID as rewritten above, paired with ReceiverCountry.
			if( !CValidators.ValidateVatId( ReceiverId, ReceiverCountry, true ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C1A8", "Davčna številka prejemnika ni pravilna." ), "TUjpEnvelope.ReceiverId" );
				return false;
			}

			#endregion

			#region Creditor

			// Name of creditor
			if( CreditorTitle == null || CreditorTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C808", "Naziv prejemnika plačila ni podan." ), "TUjpEnvelope.CreditorTitle" );
				return false;
			}

			// Address of creditor
			if( CreditorAddress == null || CreditorAddress.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C80A", "Naslov prejemnika plačila ni podan." ), "TUjpEnvelope.CreditorAddress" );
				return false;
			}

			// City of creditor
			if( CreditorCity == null || CreditorCity.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C80E", "Pošta prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorCity" );
				return false;
			}

			// Country of creditor
			if( CreditorCountryTitle == null || CreditorCountryTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B33C", "Država prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorCountryTitle" );
				return false;
			}

			// Post code of creditor
			if( CreditorPost == null || CreditorPost.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C80B", "Poštna št. prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorPost" );
				return false;
			}

			// Country code of creditor
			if( CreditorCountry == null || CreditorCountry.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C809", "Oznaka države prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorCountry" );
				return false;
			}

			// BankAccount of creditor
			if( CreditorBankAccount == null || CreditorBankAccount.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C813", "IBAN prejemnika plačila ni podan." ), "TUjpEnvelope.CreditorBankAccount" );
				return false;
			}

			// The creditor IBAN is stripped of spaces and written back before validation, as for
			// the other parties.
			CreditorBankAccount = CreditorBankAccount.Replace( " ", "" );
			if( !CValidators.ValidIban( CreditorBankAccount, false ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C09B", "IBAN prejemnika plačila ni pravilen." ), "TUjpEnvelope.CreditorBankAccount" );
				return false;
			}

			// BIC code of creditor
			if( CreditorBankBic == null || CreditorBankBic.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C811", "BIC koda banke prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorBankBic" );
				return false;
			}

			// The creditor BIC follows the same rule of padding eight characters to eleven.
			CreditorBankBic = CreditorBankBic.Replace( " ", "" );
			if( CreditorBankBic.Length == 8 )
			{
				CreditorBankBic += "XXX";
			}
			if( !CValidators.ValidBic( CreditorBankBic ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C815", "BIC koda banke prejemnika plačila ni pravilna." ), "TUjpEnvelope.CreditorBankBic" );
				return false;
			}

			// Owner id of creditor
			if( CreditorId == null || CreditorId.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B79409", "Davčna številka prejemnika plačila ni podana." ), "TUjpEnvelope.CreditorId" );
				return false;
			}
			// Guards the Substring reads in the creditor status block below.
			if( CreditorId.Length < 3 )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7941E", "Davčna številka prejemnika plačila je podana v napačni obliki." ), "TUjpEnvelope.CreditorId" );
				return false;
			}
			if( CreditorStatus == CompanyStatus.None )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7CAE2", "Status prejemnika plačila ni podan." ), "TUjpEnvelope.CreditorStatus" );
				return false;
			}

			// Same three-way status handling as for the sender, applied to CreditorId and
			// CreditorCountry. For example, a Taxable creditor with ID "12345678" and country "AB"
			// is validated and stored as "AB12345678".
			if( CreditorStatus == CompanyStatus.AutoDetectFromId )
			{
				if( !CValidators.IsInteger( CreditorId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( CreditorId.Substring( 1, 1 ), false ) )
						CreditorStatus = CompanyStatus.Taxable;
					else
						CreditorStatus = CompanyStatus.NonTaxable;
			}
			else if( CreditorStatus == CompanyStatus.NonTaxable )
			{
				if( !CValidators.IsInteger( CreditorId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( CreditorId.Substring( 1, 1 ), false ) )
						CreditorId = CreditorId.Substring( 2 );
			}
			else if( CreditorStatus == CompanyStatus.Taxable )
			{
				if( CValidators.IsInteger( CreditorId.Substring( 0, 1 ), false ) )
					CreditorId = CreditorCountry + CreditorId;
			}

			// Validated after the rewrite; a failure leaves the rewritten CreditorId in place.
			if( !CValidators.ValidateVatId( CreditorId, CreditorCountry, true ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B4B6", "Davčna številka prejemnika plačila ni pravilna." ), "TUjpEnvelope.CreditorId" );
				return false;
			}

			#endregion

			#region Debtor

			// Name of Debtor
			if( DebtorTitle == null || DebtorTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C868", "Naziv plačnika ni podan." ), "TUjpEnvelope.DebtorTitle" );
				return false;
			}

			// Address of Debtor
			if( DebtorAddress == null || DebtorAddress.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C86A", "Naslov plačnika ni podan." ), "TUjpEnvelope.DebtorAddress" );
				return false;
			}

			// City of Debtor
			if( DebtorCity == null || DebtorCity.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C86C", "Pošta plačnika ni podana." ), "TUjpEnvelope.DebtorCity" );
				return false;
			}

			// Country of Debtor
			if( DebtorCountryTitle == null || DebtorCountryTitle.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B34D", "Država plačnika ni podana." ), "TUjpEnvelope.DebtorCountryTitle" );
				return false;
			}

			// Post code of Debtor
			if( DebtorPost == null || DebtorPost.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C86B", "Poštna št. plačnika ni podana." ), "TUjpEnvelope.DebtorPost" );
				return false;
			}

			// Country code of Debtor
			if( DebtorCountry == null || DebtorCountry.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C869", "Oznaka države plačnika ni podana." ), "TUjpEnvelope.DebtorCountry" );
				return false;
			}

			// BankAccount of Debtor
			if( DebtorBankAccount == null || DebtorBankAccount.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C874", "IBAN plačnika ni podan." ), "TUjpEnvelope.DebtorBankAccount" );
				return false;
			}

			// The debtor IBAN is normalized like the others, and its stripped value remains in
			// DebtorBankAccount.
			DebtorBankAccount = DebtorBankAccount.Replace( " ", "" );
			if( !CValidators.ValidIban( DebtorBankAccount, false ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C875", "IBAN plačnika ni pravilen." ), "TUjpEnvelope.DebtorBankAccount" );
				return false;
			}

			// BIC code of Debtor
			if( DebtorBankBic == null || DebtorBankBic.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C871", "BIC koda banke plačnika ni podana." ), "TUjpEnvelope.DebtorBankBic" );
				return false;
			}

			// The debtor BIC is padded to eleven characters when eight are given, before ValidBic
			// runs.
			DebtorBankBic = DebtorBankBic.Replace( " ", "" );
			if( DebtorBankBic.Length == 8 )
			{
				DebtorBankBic += "XXX";
			}
			if( !CValidators.ValidBic( DebtorBankBic ) )
			{
				SetError( CTranslator.Translate( "AODocBox_5489C873", "BIC koda banke plačnika ni pravilna." ), "TUjpEnvelope.DebtorBankBic" );
				return false;
			}

			// Owner id of Debtor
			if( DebtorId == null || DebtorId.Equals( "" ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B79440", "Davčna številka plačnika ni podana." ), "TUjpEnvelope.DebtorId" );
				return false;
			}
			// Guards the Substring reads in the debtor status block below.
			if( DebtorId.Length < 3 )
			{
				SetError( CTranslator.Translate( "AODocBox_54B79441", "Davčna številka plačnika je podana v napačni obliki." ), "TUjpEnvelope.DebtorId" );
				return false;
			}
			if( DebtorStatus == CompanyStatus.None )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7CAF2", "Status plačnika ni podan." ), "TUjpEnvelope.DebtorStatus" );
				return false;
			}

			// The debtor status and ID are resolved by the same rules, using DebtorCountry as the
			// prefix.
			if( DebtorStatus == CompanyStatus.AutoDetectFromId )
			{
				if( !CValidators.IsInteger( DebtorId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( DebtorId.Substring( 1, 1 ), false ) )
						DebtorStatus = CompanyStatus.Taxable;
					else
						DebtorStatus = CompanyStatus.NonTaxable;
			}
			else if( DebtorStatus == CompanyStatus.NonTaxable )
			{
				if( !CValidators.IsInteger( DebtorId.Substring( 0, 1 ), false ) &&
					!CValidators.IsInteger( DebtorId.Substring( 1, 1 ), false ) )
						DebtorId = DebtorId.Substring( 2 );
			}
			else if( DebtorStatus == CompanyStatus.Taxable )
			{
				if( CValidators.IsInteger( DebtorId.Substring( 0, 1 ), false ) )
					DebtorId = DebtorCountry + DebtorId;
			}

			// Last check of the chain; only a debtor ID that passes here lets Validate succeed.
			if( !CValidators.ValidateVatId( DebtorId, DebtorCountry, true ) )
			{
				SetError( CTranslator.Translate( "AODocBox_54B7B49A", "Davčna številka plačnika ni pravilna." ), "TUjpEnvelope.DebtorId" );
				return false;
			}

			#endregion
			
			// Reached only when every check passed. By then all four parties' bank accounts, BICs,
			// tax numbers and any auto-detected statuses hold their normalized values.
			return true;
			}
			catch( Exception e )
			{
				// The report combines the hard-coded "1.0.1" client label, the exception message
				// and its stack trace, and the current call stack from Environment.StackTrace. The
				// log thus shows both where the exception started and how Validate was reached.
				string sErrorMessage =
					"DocBoxClient " + "1.0.1" + ": " + e.Message + "(" +
					e.StackTrace + ")" +
					"\n\nSTACK TRACE: \n" +
					Environment.StackTrace;
				// The same text is passed to CDebug.Debug, CDebug.Write and CDebug.SendMail before
				// the error is recorded.
				CDebug.Debug( sErrorMessage );
				CDebug.Write( sErrorMessage );
				CDebug.SendMail( "Debug report", sErrorMessage );
				// The user-facing error joins two translated texts with the exception message and
				// stack trace. The description is empty because no single field is at fault. If an
				// earlier failure already set LastError, SetError drops this message.
				SetError( CTranslator.Translate( "AODocBox_545B6734", "Sistemska napaka." ) + "\r\n" + CTranslator.Translate( "AODocBox_545B6731", "Opis napake" ) + ": " +
					e.Message + "(" + e.StackTrace + ")", "" );
				// Exceptions do not escape Validate; callers see only false and read LastError for
				// the reason.
				return false;
			}
		}

		#endregion

	#region Public Properties

		/// <summary>LastError</summary>
		public string LastError
		{
			// Null until the first failing check; afterwards it holds the first recorded message,
			// which later calls do not replace.
			get { return p_sLastError; }
		}

		/// <summary>LastErrorDescription</summary>
		public string LastErrorDescription
		{
			// Field name paired with LastError, or empty for a caught exception; null while no
			// error has been recorded.
			get { return p_sLastErrorDescription; }
		}

		#endregion

	#region Internal Methods

		/// <summary>
		/// Records an error only when none has been stored yet. The first failure wins, and later
		/// ones, including those from a repeated Validate call, are ignored.
		/// </summary>
		private void SetError( string sErrorMessage, string sErrorDescription )
		{
			// Only the message is tested, so a description is never stored on its own or changed
			// after the first error.
			if( p_sLastError == null )
			{
				p_sLastError = sErrorMessage;
				p_sLastErrorDescription = sErrorDescription;
			}
		}

		#endregion
	}
}
