/*
 * Reads certificates from the current user's personal store, finds one by exact subject, lets the
 * user pick one in a dialog, and installs a process-wide server certificate check. The list
 * methods walk the store through Crypt32 handles and fall back to X509Store when that library
 * cannot be loaded. Both lookup methods reload the full list on each call. SelectX509Certificate2
 * reports failures through the static m_sLastError, which it clears first.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

internal class CCert
{
  /// <summary>
  /// Written only by SelectX509Certificate2. After a null return, a null value here means nothing
  /// was chosen rather than that an error occurred.
  /// </summary>
  public static string m_sLastError = null;

  /// <summary>
  /// Makes sure the callback is assigned only once; later calls do nothing.
  /// </summary>
  private static bool m_bCertificateValidationsDisabled = false;

  /// <summary>
  /// Installs ValidationCallback for every ServicePointManager connection in the process and
  /// replaces any callback set earlier. The installed callback accepts a server certificate only
  /// when it has no policy errors.
  /// </summary>
  public static void DisableCertificateValidations()
  {
    if( !m_bCertificateValidationsDisabled )
    {
      // Override automatic validation of SSL server certificates.
      System.Net.ServicePointManager.ServerCertificateValidationCallback =
        new System.Net.Security.RemoteCertificateValidationCallback( ValidationCallback );

      m_bCertificateValidationsDisabled = true;
    }
  }

  /// <summary>
  /// Select from certificates.
  /// </summary>
  /// <returns></returns>
  public static X509CertificateCollection GetMyX509Certificates()
  {
    IntPtr pEnumerator, pCertStore;

    X509CertificateCollection pResult = new X509CertificateCollection();

    try
    {
      pCertStore = CCertExternalInvokes.CertOpenSystemStore( IntPtr.Zero, "My" );

      if( pCertStore == IntPtr.Zero )
      {
        return pResult;
      }

      // Passing IntPtr.Zero yields the first certificate context and passing the previous context
      // yields the next one. A zero return marks the end of the store.
      pEnumerator = CCertExternalInvokes.CertEnumCertificatesInStore( pCertStore, IntPtr.Zero );
      while( pEnumerator != IntPtr.Zero )
      {
        System.IntPtr pintptrPointer = pEnumerator;
        pResult.Add( new X509Certificate( pintptrPointer ) );
        pEnumerator = CCertExternalInvokes.CertEnumCertificatesInStore( pCertStore, pEnumerator );
      }

      CCertExternalInvokes.CertCloseStore( pCertStore, 0 );
    } catch( System.DllNotFoundException ex )
    {
      // Crypt32 is there only on Windows; elsewhere the same store, the current user's "My", is
      // read through X509Store.
      X509Store pStore = new X509Store( StoreName.My, StoreLocation.CurrentUser );
      try
      {
        pStore.Open( OpenFlags.ReadOnly );
        foreach( X509Certificate2 pCertificate in pStore.Certificates )
        {
          pResult.Add( pCertificate );
        }
      } catch( System.Exception ex2 )
      {
      }
      pStore.Close();
    } catch( System.Exception ex )
    {
    }
    // Any other failure returns the certificates added before it, possibly none.
    return pResult;
  }

  public static X509Certificate GetMyX509Certificate( String sCertificate )
  {
    // The match is an ordinal, case-sensitive comparison against the full subject name, such as
    // "CN=Name, O=Org", so a common name alone finds nothing. The first match wins, and null means
    // no match.
    X509CertificateCollection pCertificates = GetMyX509Certificates();

    foreach( X509Certificate pCertificate in pCertificates )
    { 
      if( pCertificate.Subject == sCertificate )
      {
        return pCertificate;
      }
    } // foreach( X509Certificate pCertificate in pCertificates )

    return null;
  }

  /// <summary>
  /// Select from certificates.
  /// </summary>
  /// <returns></returns>
  public static X509Certificate2Collection GetMyX509Certificates2()
  {
    IntPtr pEnumerator, pCertStore;

    X509Certificate2Collection pResult = new X509Certificate2Collection();

    try
    {
      pCertStore = CCertExternalInvokes.CertOpenSystemStore( IntPtr.Zero, "My" );

      if( pCertStore == IntPtr.Zero )
      {
        return pResult;
      }

      pEnumerator = CCertExternalInvokes.CertEnumCertificatesInStore( pCertStore, IntPtr.Zero );
      while( pEnumerator != IntPtr.Zero )
      {
        System.IntPtr pintptrPointer = pEnumerator;
        pResult.Add( new X509Certificate2( pintptrPointer ) );
        pEnumerator = CCertExternalInvokes.CertEnumCertificatesInStore( pCertStore, pEnumerator );
      }

      CCertExternalInvokes.CertCloseStore( pCertStore, 0 );
    } catch( System.DllNotFoundException ex )
    {
      // Crypt32 is there only on Windows; elsewhere the same store, the current user's "My", is
      // read through X509Store.
      X509Store pStore = new X509Store( StoreName.My, StoreLocation.CurrentUser );
      try
      {
        pStore.Open( OpenFlags.ReadOnly );
        pResult.AddRange( pStore.Certificates );
      } catch( System.Exception ex2 )
      {
      }
      pStore.Close();
    } catch( System.Exception ex )
    {
    }
    return pResult;
  }

  public static X509Certificate2 GetMyX509Certificate2( String sCertificate )
  {
    X509Certificate2Collection pCertificates = GetMyX509Certificates2();

    foreach( X509Certificate2 pCertificate in pCertificates )
    {
      if( pCertificate.Subject == sCertificate )
      {
        return pCertificate;
      }
    } // foreach( X509Certificate pCertificate in pCertificates )

    return null;
  }

  public static X509Certificate2 SelectX509Certificate2()
  {
    m_sLastError = null;

    X509Store pLocalStore = null;
    try
    {
      X509Certificate2 pResultCert = null;

      pLocalStore = new X509Store( StoreName.My, StoreLocation.CurrentUser );
      // OpenExistingOnly fails instead of creating a missing store, and the exception lands in the
      // outer catch.
      pLocalStore.Open( OpenFlags.OpenExistingOnly );

      // Keeps only certificates whose validity period covers the current local time. The false
      // argument keeps them whether or not their chain validates.
      X509Certificate2Collection pTrusted = pLocalStore.Certificates.Find( X509FindType.FindByTimeValid, DateTime.Now, false );
      X509Certificate2Collection pCertColl = X509Certificate2UI.SelectFromCollection( pTrusted, "Certifikat", CTranslator.Translate( "AOCert" + "_" + "544A345D", "Izberite digitalno potrdilo" ), X509SelectionFlag.SingleSelection );
      if( pCertColl != null )
      {
        // One selected certificate is the result. With zero selected, null is returned and
        // m_sLastError stays null. With more than one, null is returned along with a message.
        if( pCertColl.Count == 1 )
        {
          pResultCert = pCertColl[0];
        } else
        if( pCertColl.Count == 0 )
        {
          m_sLastError = null;
        } else
        {
          m_sLastError = CTranslator.Translate( "AOCert" + "_" + "54525D23", "Izbran je več kot en ceritifkat." );
        }
      } else
      {
        m_sLastError = CTranslator.Translate( "AOCert" + "_" + "544A36ED", "Neznana napaka pri pridobivanju digitalnih potrdil." );
      }
      
      try
      {
        pLocalStore.Close();
      }
      catch( System.Exception ex2 )
      {
      }

      return( pResultCert );
    }
    catch( System.Exception ex )
    {
      try
      {
        // pLocalStore is still null here if the X509Store constructor threw; the exception from
        // Close is then swallowed like any other.
        pLocalStore.Close();
      }
      catch( System.Exception ex2 )
      {
      }
      m_sLastError = CTranslator.Translate( "AOCert" + "_" + "544A3417", "Napaka pri pridobivanju digitalnih potrdil." ) + " [" + ex.Message + "]";

      return( null );
    }
  }

  #region WCF service web call

  /// <summary>
  /// Returns true only for SslPolicyErrors.None, so a name mismatch, a chain error or a missing
  /// certificate makes the handshake fail.
  /// </summary>
  private static bool ValidationCallback( object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors )
  {
    return sslPolicyErrors == SslPolicyErrors.None;
  }

  #endregion //WCF service web call
}
