using System;
using System.Management;
using System.IO.Ports;

class CExportCashiers
{
    public static string m_sLastError;

    /// <summary>
    /// Values start at 1. The settings combos use a null item, not 0, for "nothing chosen".
    /// </summary>
    public enum Type
    {
        Quorion = 1
    }

    public enum ConnectionType
    {
        Serial = 1,
        Tcp = 2
    }

    public enum TransactionType
    {
        Test = 1,
        SendRegistry = 2,
        ImportDocuments = 3
    }
}
