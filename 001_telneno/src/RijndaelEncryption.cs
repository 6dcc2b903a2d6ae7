/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a key derived from a passphrase
 * and salt. Ciphertext is exchanged as Base64 text of the encrypted UTF-8 bytes. The constructor
 * derives the key and fixes the IV once, so every call on an instance uses the same key and IV. A
 * string encrypted by one instance decrypts only with an instance built from the same six
 * parameters.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace telneno
{
    public class RijndaelEncryption
    {
        public enum HashAlgorithm { MD5, SHA1 };

        byte[] m_aInitVectorBytes;
        byte[] m_aKeyBytes;
        private RijndaelManaged m_oSymmetricKey;

        /// <summary>
        /// Checks the key size and IV length before deriving anything, and throws a plain Exception
        /// with the same message for both checks.
        /// </summary>
        public RijndaelEncryption(string sPassPhrase, 
                                  string sSaltValue, 
                                  HashAlgorithm eHashAlgorithm,
                                  int nPasswordIterations, 
                                  string sInitVector, 
                                  int nKeySize)
        {
            // dims de la clé doit être 128,192, 256
            if (nKeySize != 128 &&
                nKeySize != 192 &&
                nKeySize != 256)
            {
                throw new System.Exception("Invalid parameters");
            }

            // The IV must be 16 characters because ASCII encoding turns it into the 16-byte block
            // IV. Non-ASCII characters become '?' bytes.
            if (sInitVector.Length != 16)
            {
                throw new System.Exception("Invalid parameters");
            }

            m_aInitVectorBytes = Encoding.ASCII.GetBytes(sInitVector);

            byte[] aSaltValueBytes = Encoding.ASCII.GetBytes(sSaltValue);

            // Any value other than MD5 selects SHA1.
            string sHashName = eHashAlgorithm == HashAlgorithm.MD5 ? "MD5" : "SHA1";

            PasswordDeriveBytes oPassWord = new PasswordDeriveBytes(
                                                sPassPhrase
                                                , aSaltValueBytes
                                                , sHashName
                                                , nPasswordIterations);

            // The key length in bytes is the bit size divided by eight; for example, 256 gives 32
            // bytes.
            m_aKeyBytes = oPassWord.GetBytes(nKeySize / 8);
            m_oSymmetricKey = new RijndaelManaged();
            // Padding is left at the default PKCS7, so ciphertext is the plaintext rounded up to
            // the next 16-byte block and always at least one byte longer. For example, 20 UTF-8
            // bytes encrypt to 32.
            m_oSymmetricKey.Mode = CipherMode.CBC;
        }

        public string Encrypt(string sPlainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(sPlainText);
            // A new transform is created on each call from the stored key and IV.
            ICryptoTransform encryptor = m_oSymmetricKey.CreateEncryptor(m_aKeyBytes, m_aInitVectorBytes);
            using (MemoryStream oMemory = new MemoryStream())
            {
                using (CryptoStream oEncryptionStep = new CryptoStream(oMemory, encryptor, CryptoStreamMode.Write))
                {
                    oEncryptionStep.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block before the buffer is read.
                    oEncryptionStep.FlushFinalBlock();
                    return System.Convert.ToBase64String(oMemory.ToArray());
                }
            }
        }

        public string Decrypt(string sCipherText)
        {
            // Invalid Base64 throws FormatException. A wrong key or altered data throws
            // CryptographicException during the reads below when the padding does not check.
            byte[] cipherTextBytes = System.Convert.FromBase64String(sCipherText);

            ICryptoTransform decryptor = m_oSymmetricKey.CreateDecryptor(m_aKeyBytes, m_aInitVectorBytes);
            using (MemoryStream oMemory = new MemoryStream(cipherTextBytes))
            {
                using (CryptoStream oDecryptionStep = new CryptoStream(oMemory, decryptor, CryptoStreamMode.Read))
                {
                    using (MemoryStream oMemoryResult = new MemoryStream())
                    {
                        byte[] aData = new byte[1024];
                        int nSize;

                        // Reads 1024-byte chunks until the decryption stream ends.
                        while ((nSize = oDecryptionStep.Read(aData, 0, aData.Length)) > 0)
                        {
                            oMemoryResult.Write(aData, 0, nSize);
                        }
                        return Encoding.UTF8.GetString(oMemoryResult.ToArray()); 
                    }
                }
            }
        }
    }
}
