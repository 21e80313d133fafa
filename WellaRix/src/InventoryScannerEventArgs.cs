/*
 * Event arguments holding a scanner event's type, status, message, barcode, amount and sequence.
 */
using System;

class InventoryScannerEventArgs : EventArgs
{
    public InventoryScannerType m_iType;
    public InventoryScannerStatus m_iStatus;
    public string m_sMessage;
    public string m_sBarcode;
    public string m_sAmount;
    public System.ValueType m_iAmount;
    public System.ValueType m_iSequence;

}
