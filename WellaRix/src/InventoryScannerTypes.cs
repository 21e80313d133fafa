/// <summary>
/// Scanner models CInventoryScanner can talk to.
/// </summary>
enum InventoryScannerType
{
    InterTechnology,
    // Waits for the scanner's ENQ before the first ACK (CInventoryScanner's "NipponDenso ali Intermec" path).
    NipponDenso,
}

/// <summary>
/// Outcome carried by an InventoryScannerEventArgs: Ok for progress, BarcodeReadSuccessful and
/// BarcodeReadError for each line read, Successful when the transfer ended well, Aborted when Die
/// stopped it and Error for any failure (m_sMessage says which).
/// </summary>
enum InventoryScannerStatus
{
    Ok,
    BarcodeReadSuccessful,
    BarcodeReadError,
    Successful,
    Aborted,
    Error,
}

/// <summary>
/// Handler type of CInventoryScanner.Response.
/// </summary>
delegate void InventoryScannerEventHandler(object sender, InventoryScannerEventArgs e);
