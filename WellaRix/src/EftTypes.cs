/// <summary>
/// Terminal models CEft can talk to, numbered as CPageEfts stores them (Options/Efts/Eft@iType):
/// Hypercom over a serial port, Xenta through its terminal service over TCP (host:port).
/// </summary>
enum EftType
{
    Hypercom = 1,
    Xenta = 2,
}

/// <summary>
/// What a transaction asks of the terminal. The number is the two-digit transaction code of the
/// Hypercom request (a sale's reply echoes 01); Xenta sends a sale as debit, a refund or void as
/// reversal, and a balance as close-request/balance-request.
/// </summary>
enum EftTransactionType
{
    Sale = 1,
    Refund = 2,
    Void = 3,
    Balance = 4,
    TicketDuplicate = 5,
}

/// <summary>
/// Result flag of a Hypercom transaction result (the two digits after the transaction code);
/// Xenta gives no flag, so its results are Unknown.
/// </summary>
enum EftTransactionFlag
{
    Unknown = -1,
    MessageFormatError = 0,
    AcceptedWithoutAuth = 1,
    AcceptedWithAuth = 2,
    NeedsVoiceReferral = 3,
    Refused = 4,
    NeedsManualEntry = 5,
    AuthCallFailure = 6,
}

/// <summary>
/// Currency of the amount, numbered by its ISO 4217 code (the Hypercom request's three digits,
/// 978 for EUR).
/// </summary>
enum EftCurrency
{
    HRK = 191,
    CHF = 756,
    USD = 840,
    EUR = 978,
}

/// <summary>
/// The Hypercom request's one-digit printer flag: the terminal prints its slip.
/// </summary>
enum EftPrinterFlag
{
    PrintReceipt = 1,
}

/// <summary>
/// Outcome carried by an EftEventArgs: Ok for progress, Error for a failure or refusal (the
/// window stays open to show it), Successful when the transaction went through (the card data is
/// then set), Aborted when Die ended a finished exchange.
/// </summary>
enum EftStatus
{
    Ok,
    Successful,
    Aborted,
    Error,
}

/// <summary>
/// Card company of a successful transaction, numbered as the payment methods' card kinds
/// (CWndAddPayment, Payment@iEftCompany).
/// </summary>
enum EftCompany
{
    Unknown = 0,
    Diners = 1,
    Karanta = 2,
    Activa = 3,
    Visa = 4,
    MasterCard = 5,
    AmericanExpress = 6,
    Maestro = 7,
    BA = 8,
    Centurion = 9,
    JCB = 10,
}

/// <summary>
/// Handler type of CEft.Response.
/// </summary>
delegate void EftEventHandler(object sender, EftEventArgs e);
