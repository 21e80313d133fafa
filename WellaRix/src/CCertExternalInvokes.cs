using System;
using System.Runtime.InteropServices;

/// <summary>
/// Crypt32 entry points for walking a system store; store handles and certificate contexts are
/// passed as 32-bit values.
/// </summary>
internal class CCertExternalInvokes
{
  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern UInt32 CertOpenSystemStore( Int32 hprov, String szSubsystemProtocol );

  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern UInt32 CertEnumCertificatesInStore( UInt32 hCertStore, UInt32 pPrevCertContext );

  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern UInt32 CertCloseStore( UInt32 hprov, UInt32 dwFlags );
}
