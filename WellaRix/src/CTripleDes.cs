/*
 * Encrypts and decrypts with Triple DES, either byte arrays or UTF-8 text carried as Base64, using
 * the provider's default CBC mode and PKCS7 padding. Each call builds a new provider and passes
 * its encryptor or decryptor to Transform, which runs the input through a CryptoStream into memory
 * and returns null if that fails.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

class CTripleDes
{
  /// <summary>
  /// CreateEncryptor checks key and IV sizes (a 16 or 24 byte key and an 8 byte IV); errors there
  /// reach the caller, unlike errors inside Transform.
  /// </summary>
  public static byte[] Encrypt(byte[] aInput, byte[] aKey, byte[] aIV)
  {
    TripleDESCryptoServiceProvider pTripleDES = new TripleDESCryptoServiceProvider();

    return Transform(aInput, pTripleDES.CreateEncryptor(aKey, aIV));
  }

  public static byte[] Decrypt(byte[] aInput, byte[] aKey, byte[] aIV)
  {
    TripleDESCryptoServiceProvider pTripleDES = new TripleDESCryptoServiceProvider();

    return Transform(aInput, pTripleDES.CreateDecryptor(aKey, aIV));
  }

  public static string EncryptToBase64(string sText, byte[] aKey, byte[] aIV)
  {
    TripleDESCryptoServiceProvider pTripleDES = new TripleDESCryptoServiceProvider();

    byte[] aInput = Encoding.UTF8.GetBytes(sText);
    byte[] aOutput = Transform(aInput, pTripleDES.CreateEncryptor(aKey, aIV));

    return Convert.ToBase64String(aOutput);
  }
  
  //
  // si la entrada no es válida devuelve null.
  //
  public static string DecryptFromBase64(string sBase64Text, byte[] aKey, byte[] aIV)
  {
    TripleDESCryptoServiceProvider pTripleDES = new TripleDESCryptoServiceProvider();

    try
    {
      // Bad Base64, a null string, or a key or IV of the wrong size all throw inside this try and
      // end in null.
      byte[] aInput = Convert.FromBase64String(sBase64Text);
      byte[] aOut = Transform(aInput, pTripleDES.CreateDecryptor(aKey, aIV));

      if (aOut != null)
        return Encoding.UTF8.GetString(aOut, 0, aOut.Length);
      else
        return null;
    }
    catch (Exception ex)
    {
      CDebug.Debug(ex.Message);
      return null;
    }
  }
  
  /// <summary>
  /// With PKCS7 padding, encrypted output fills whole 8-byte blocks: 5 input bytes become 8, and 8
  /// become 16.
  /// </summary>
  static public byte[] Transform(byte[] aInput, ICryptoTransform CryptoTransform)
  {
    try
    {
      MemoryStream pMemoryStream = new MemoryStream();
      CryptoStream pCryptoStream = new CryptoStream(pMemoryStream, CryptoTransform, CryptoStreamMode.Write);

      pCryptoStream.Write(aInput, 0, aInput.Length);
      // FlushFinalBlock writes the last padded block; on decryption, a wrong key or damaged data
      // usually fails the padding check here and ends in null.
      pCryptoStream.FlushFinalBlock();

      pMemoryStream.Position = 0;

      byte[] aResult = pMemoryStream.ToArray();

      pMemoryStream.Close();
      pCryptoStream.Close();

      return aResult;
    }
    catch (Exception ex)
    {
      CDebug.Write("CTripleDes::Transform: Got exception while transform." + " [" + ex.Message + "]");
    }

    return null;
  }
}
