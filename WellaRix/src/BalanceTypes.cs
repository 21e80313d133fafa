/// <summary>
/// Scale models CBalance can talk to. Each has its own request and reply in CBalance.MainLoop;
/// CPageBalances offers them in this order.
/// </summary>
enum BalanceType
{
    MettlerToledo,
    CAS,
    // Sends a reading only when its PRT key is pressed; the others are polled.
    AgrAm,
    OHAUS,
    Dibal,
    Digi,
}

/// <summary>
/// Reply format of the scale (CPageBalances: "MT-SICS", Mettler Toledo's standard interface
/// command set).
/// </summary>
enum BalanceFormat
{
    MTSICS,
}

/// <summary>
/// Outcome carried by a BalanceEventArgs: Ok for an instruction to the user, Error for a notice
/// or failure while the read goes on or has stopped, Successful when a weight passed every check
/// (m_iWeight, m_sUnit, m_iUnit are then set), Aborted when Die stopped the read.
/// </summary>
enum BalanceStatus
{
    Ok,
    Successful,
    Aborted,
    Error,
}

/// <summary>
/// Weight unit a scale reported, from the upper-cased unit text of its reply. Any other text is
/// Unknown (the text itself stays in BalanceEventArgs.m_sUnit).
/// </summary>
enum BalanceUnit
{
    Unknown,
    G,
    KG,
    MG,
    CT,
    LB,
    OZ,
    OZT,
    GN,
    DWT,
    Momme,
    Mesghal,
    Tael,
    Tical,
    Tola,
    Baht,
}

/// <summary>
/// Handler type of CBalance.Response.
/// </summary>
delegate void BalanceEventHandler(object sender, BalanceEventArgs e);
