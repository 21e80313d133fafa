using System;
using System.Runtime.InteropServices;

/// <summary>
/// Crypt32 entry points for walking a system store; store handles and certificate contexts are
/// passed as pointers, of the process's width.
/// </summary>
internal class CCertExternalInvokes
{
  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern IntPtr CertOpenSystemStore( IntPtr hprov, String szSubsystemProtocol );

  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern IntPtr CertEnumCertificatesInStore( IntPtr hCertStore, IntPtr pPrevCertContext );

  [DllImport( "Crypt32.dll", CharSet = CharSet.Auto )]
  public static extern UInt32 CertCloseStore( IntPtr hprov, UInt32 dwFlags );
}
