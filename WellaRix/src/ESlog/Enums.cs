namespace ESlog
{
    /// <summary>
    /// Tax status of a party of an e-SLOG document. NotDefined means that no status was given;
    /// AutoDetectFromId takes it from the VAT id (a two-letter prefix means Taxable).
    /// </summary>
    internal enum CompanyStatus
    {
        NotDefined = 0,
        AutoDetectFromId = 1,
        Taxable = 2,
        NonTaxable = 3
    }

    /// <summary>
    /// Kind of a document line; NotDefined makes TDocument.Validate fail.
    /// </summary>
    internal enum ItemType
    {
        NotDefined = 0,
        Goods = 1,
        Service = 2
    }

    /// <summary>
    /// Kind of an e-SLOG document; the value is the e-SLOG code written in VrstaRacuna.
    /// </summary>
    internal enum DocumentType
    {
        Invoice = 380
    }
}
