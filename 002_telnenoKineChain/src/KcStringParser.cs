/*
 * Reads up to eight reply bytes as characters under a name chosen per response, in one of two byte
 * orders.
 */
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    /// <summary>
    /// Tag value parser meant for strings 
    /// </summary>
    public abstract class KcStringParser : KcResponseParser
    {
        #region Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // GetFieldName runs before any byte is read, so a naming error throws first.
                cFieldValue[GetFieldName(oResponse)] = Reverse ? FillReverse(oReader) : Fill(oReader);
            }
        }

        /// <summary>
        /// Skips 8 − Length leading bytes, then stores the rest last-first; with Length 7 it skips
        /// one byte and puts bytes 1 to 7 into positions 6 down to 0.
        /// </summary>
        private char[] Fill(BinaryReader oReader)
        {
            for (int i = 0; i < 8 - Length; i++)
            {
                oReader.ReadByte();
            }

            char [] achData = new char [Length];
            for (int i = Length - 1; i >= 0; i--)
            {
                // Each byte is widened to the char with the same code, from 0 to 255.
                achData[i] = (char)oReader.ReadByte();
            }

            return achData;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Stores the first Length bytes in reply order without skipping any, for subclasses that
        /// set Reverse.
        /// </summary>
        private char[] FillReverse(BinaryReader oReader)
        {
            char[] achData = new char[Length];
            for (int i = 0; i < Length; i++)
            {
                achData[i] = (char)oReader.ReadByte();
            }

            return achData;

        }
        #endregion
        #region Methods
        protected abstract string GetFieldName(KcResponse oResponse);
        #endregion
        #region Properties
        /// <summary>
        /// Above 8, Fill skips nothing and reads Length bytes, and throws EndOfStreamException if
        /// the reply is shorter.
        /// </summary>
        protected virtual int Length
        {
            get { return 8; }
        }
        protected virtual bool Reverse
        {
            get { return false; }
        }
        #endregion
    }
}
