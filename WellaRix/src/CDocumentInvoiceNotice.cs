using System;

/// <summary>
/// Kinds of the invoice notice a partner's documents carry (CWndAddPartner.m_iType).
/// </summary>
internal static class CDocumentInvoiceNotice
{
    /// <summary>
    /// The ordinary notice, with no special wording.
    /// </summary>
    public const int TYPE_NORMAL = 0;
}
