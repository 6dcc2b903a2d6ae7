/*
 * Reads up to eight response bytes as a char[] stored under the name from GetFieldName. Each byte
 * becomes one char with no decoding. The default path skips 8 - Length leading bytes and stores
 * the rest last-to-first. FillReverse keeps the first Length bytes in their order.
 */
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    public abstract class KcStringParser : KcResponseParser
    {
        //
        // Properties
        //
        protected abstract string GetFieldName(KcResponse oResponse);


        protected virtual int Length
        {
            get { return 8; }
        }


        protected virtual bool Reverse
        {
            get { return false; }
        }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));
            cFieldValue[GetFieldName(oResponse)] = Reverse ? FillReverse(oDataReader) : Fill(oDataReader);
        }


        private char[] Fill(BinaryReader oReader)
        {
            // With the default Length of 8, nothing is skipped. Length 7 drops the first byte.
            for (int i = 0; i < (8 - Length); i++) // Skip first bytes 
            {
                oReader.ReadByte();
            }

            char[] achString = new char[Length];

            for (int i = Length - 1; i >= 0; i--) // Content inserted this way is reversed
            {
                // If the bytes read are 'C', 'B', 'A', the array holds "ABC".
                achString[i] = (char)oReader.ReadByte();
            }

            return achString;
        }


        /// <summary>
        /// Nothing is skipped here, so a Length below 8 ignores the trailing bytes rather than the
        /// leading ones.
        /// </summary>
        private char[] FillReverse(BinaryReader oReader)
        {
            char[] achString = new char[Length];

            for (int i = 0; i < Length; i++) // Content inserted this way is NOT reversed
            {
                achString[i] = (char)oReader.ReadByte();
            }

            return achString;
        }
    }
}
