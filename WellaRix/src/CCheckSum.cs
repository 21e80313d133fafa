/*
 * Hashes a byte array with MD5 and returns the 16-byte digest as 32 lowercase hex characters.
 */
using System;
using System.Text;
using System.Security.Cryptography;

internal class CCheckSum
{
  /// <summary>
  /// MD5 check value of the byte array
  /// </summary>
  public static String MD5Sum( byte[] aBuffer )
  {
    String sResult = null;
    try
    {
      MD5 oHash = new MD5CryptoServiceProvider();

      // A null buffer throws here, and the method then returns null.
      byte[] aOutMD5Result = oHash.ComputeHash( aBuffer );
      StringBuilder pBuilder = new StringBuilder();
      for( int i = 0; i < aOutMD5Result.Length; i++ )
      {
        pBuilder.Append( aOutMD5Result[i].ToString( "x2" ) );
      }
      sResult = pBuilder.ToString().ToLower();
    } catch( Exception ex )
    {
      sResult = null;
    }
    return( sResult );
  }
}
