using System;

class BalanceEventArgs : EventArgs
{
    public BalanceStatus m_iStatus;
    public string m_sMessage;
    /// <summary>
    /// Set only on a Successful reading: the (rounded) weight, the unit text the scale sent and
    /// that text as a BalanceUnit.
    /// </summary>
    public decimal m_iWeight;
    public string m_sUnit;
    public BalanceUnit m_iUnit;
}
