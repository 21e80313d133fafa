using System;

/// <summary>
/// Markers for partner ids held in ValueType fields (CWndAddPartner.m_iPartner).
/// </summary>
internal static class CPartner
{
    /// <summary>
    /// No partner yet: the partner dialog opened with it adds a new partner.
    /// </summary>
    public static readonly ValueType UNKNOWN = null;
}
