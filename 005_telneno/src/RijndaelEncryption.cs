using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace telneno
{
  //----------------------------------------------------------------------
  // Rijndael crypto field cyphering
  //----------------------------------------------------------------------
  public class RijndaelEncryption
  {
    public enum HashAlgorithm { MD5, SHA1 };
    private RijndaelManaged  m_oSymmetricKey = null;
    private byte[]           m_aInitVectorBytes = null;
    private byte[]           m_aKeyBytes = null;

    // c'tor
    public RijndaelEncryption( string sPassPhrase, string sSaltValue, HashAlgorithm eHashAlgorithm,
                               int nPasswordIterations, string sInitVector, int nKeySize )
    {
      switch( nKeySize )
      {
        case 128:
        case 192:
        case 256:
          break;
        default:
          throw( new Exception( "Invalid parameters" ) );
      }
      // validate initialization vector
      if( 16 != sInitVector.Length )
      {
        throw( new Exception( "Invalid parameters" ) );
      }

      // init init vector
      m_aInitVectorBytes = Encoding.ASCII.GetBytes( sInitVector );

      // init salt value bytes
      byte[] aSaltValueBytes = Encoding.ASCII.GetBytes( sSaltValue );
      
      // derive password bytes from passphrase using specified salt, hash algorithm and iterations
      string sAlgorithm = ( HashAlgorithm.MD5 == eHashAlgorithm ) ? "MD5" : "SHA1";
      PasswordDeriveBytes oPassword = new PasswordDeriveBytes( sPassPhrase, aSaltValueBytes, sAlgorithm, nPasswordIterations );

      // use password bytes to generate key
      m_aKeyBytes = oPassword.GetBytes( nKeySize >> 3 );

      // create secret key
      m_oSymmetricKey = new RijndaelManaged();

      // set mode to Cypher Block Chaining
      m_oSymmetricKey.Mode = CipherMode.CBC;
    }

    // perform encryption
    public string Encrypt( string sPlainText )
    {
      // translate cleartext to array
      byte[] aPlainTextBytes = Encoding.UTF8.GetBytes( sPlainText );

      // create encryptor from existing key bytes
      ICryptoTransform oTransform = m_oSymmetricKey.CreateEncryptor( m_aKeyBytes, m_aInitVectorBytes );
      
      // create memory stream to store encrypted cleartext
      MemoryStream oCipherTextStream = new MemoryStream();

      // create crypto stream
      CryptoStream oCryptoStream = new CryptoStream( oCipherTextStream, oTransform, CryptoStreamMode.Write );

      // encrypt
      oCryptoStream.Write( aPlainTextBytes, 0, aPlainTextBytes.Length );
      oCryptoStream.FlushFinalBlock();

      // retrieve encrypted data from memory stream
      byte[] aCipherTextBytes = oCipherTextStream.ToArray();

      // close streams
      oCipherTextStream.Close();
      oCryptoStream.Close();
      
      return( Convert.ToBase64String( aCipherTextBytes ) );
    }

    // perform decryption
    public string Decrypt( string sCipherText )
    {
      // translate cipher text to array
      byte[] aCipherTextBytes = Convert.FromBase64String( sCipherText );

      // create decryptor from existing key bytes
      ICryptoTransform oTransform = m_oSymmetricKey.CreateDecryptor( m_aKeyBytes, m_aInitVectorBytes );

      // create stream to store cipher text
      MemoryStream oCipherTextStream = new MemoryStream( aCipherTextBytes );
      CryptoStream oCryptoStream = new CryptoStream( oCipherTextStream, oTransform, CryptoStreamMode.Read );

      // create buffer to store decrypted cipher text
      byte[] aPlainTextBytes = new byte[aCipherTextBytes.Length];

      // decrypt, a read may give fewer bytes than are left
      int nDecryptedByteCount = 0, nReadByteCount;
      while( ( nReadByteCount = oCryptoStream.Read( aPlainTextBytes, nDecryptedByteCount, aPlainTextBytes.Length - nDecryptedByteCount ) ) > 0 )
        nDecryptedByteCount += nReadByteCount;

      // close streams
      oCipherTextStream.Close();
      oCryptoStream.Close();

      return( Encoding.UTF8.GetString( aPlainTextBytes, 0, nDecryptedByteCount ) );
    }
  }
}
