/*
 * Turns values into hash bytes or strings. FromBin hashes an object's binary-serialized form with
 * MD5 into a HashValue that compares and hashes by content. The two SHA-512 methods encode a
 * string as UTF-7 and hash it; one returns the digest decoded back through UTF-7 and the other
 * returns it as hex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace telneno
{
    public static class MHasher
    {
        /// <summary>
        /// Wraps digest bytes so that two instances holding the same contents count as equal, for
        /// example as dictionary keys.
        /// </summary>
        public class HashValue
        {
            public Byte[] Bytes { get; set; }

            #region Equals/Equality

            public override bool Equals(Object oOther)
            {
                // if other is not of type HashValue then they can not be the same
                if (!(oOther is HashValue))
                    return false;

                return Equals((HashValue) oOther);
            }

            public override int GetHashCode()
            {
                // Structural hashing over the elements keeps this in step with Equals, so two
                // distinct arrays holding the same bytes give the same code; a null array gives 0.
                return Bytes == null ? 0 : ((IStructuralEquatable)Bytes).GetHashCode(EqualityComparer<Byte>.Default);
            }

            public bool Equals(HashValue oOther)
            {
                return MArray.Equals(Bytes, oOther.Bytes);
            }

            #endregion
        }

        public static HashValue FromBin(Object oSerializableObject)
        {
            var oHashValue = new HashValue();

            using (var oMemoryStream = new MemoryStream())
            {
                var oSerializer = new BinaryFormatter();
                oSerializer.Serialize(oMemoryStream, oSerializableObject);
                // Rewinds after serializing; without this, ComputeHash would start at the end of
                // the stream and hash zero bytes.
                oMemoryStream.Position = 0;

                using (var oMd5 = MD5.Create())
                {
                    oHashValue.Bytes = oMd5.ComputeHash(oMemoryStream);
                }
            }

            return oHashValue;
        }

        public static String HashSha512(String sValue)
        {
            const String sEncoding = "UTF-7"; // Non standard encoding from svn utils

            var aHashBytes = Encoding.GetEncoding(sEncoding).GetBytes(sValue);

            using (SHA512 oSha512 = new SHA512Managed())
            {
                return Encoding.GetEncoding(sEncoding).GetString(oSha512.ComputeHash(aHashBytes));
            }
        }

        public static String HexHashSha512(String sValue)
        {
            const String sEncoding = "UTF-7"; // Non standard encoding from svn utils
            using (SHA512Managed oSha512 = new SHA512Managed())
            {
                // BitConverter turns the 64-byte digest into pairs such as AB-CD-...; dropping the
                // dashes leaves 128 uppercase hex characters.
                return BitConverter
                    .ToString(oSha512.ComputeHash(Encoding.GetEncoding(sEncoding).GetBytes(sValue)))
                    .Replace("-", "");
            }
        }
    }
}
