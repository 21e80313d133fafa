namespace DocBox
{
	/// <summary>
	/// Tax status of a party of an UJP envelope. None means that no status was given (TUjpEnvelope.Validate
	/// refuses it); AutoDetectFromId takes the status from the VAT id: a two-letter country prefix means
	/// Taxable, a bare number NonTaxable.
	/// </summary>
	internal enum CompanyStatus
	{
		None = 0,
		AutoDetectFromId = 1,
		Taxable = 2,
		NonTaxable = 3
	}

	/// <summary>
	/// Kind of a file of a document (TFile.Type), one a TFile subclass.
	/// </summary>
	internal enum FileType
	{
		Unknown = 0,
		ESlogDocument = 1,
		ESlogNonSigned = 2,
		UjpEnvelope = 3,
		HalcomEnvelope = 4,
		PanteonRac = 5
	}

	/// <summary>
	/// Way a document reaches its receiver (TDocument.Channel); the code names no member.
	/// </summary>
	internal enum Channel
	{
		Unknown = 0
	}

	/// <summary>
	/// Status of a document on the e-document server (TDocBoxDocument.Status); the code names no member.
	/// </summary>
	internal enum Status
	{
		Unknown = 0
	}
}
