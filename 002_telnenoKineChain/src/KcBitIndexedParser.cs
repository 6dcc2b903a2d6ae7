/*
 * Maps chosen bit positions of an 8-byte reply to named booleans, and subclasses supply the
 * position-to-name table.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    /// <summary>
    /// An input status parser class
    /// </summary>
    public abstract class KcBitIndexedParser : KcResponseParser
    {
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                byte[] aBytes = oReader.ReadBytes(8);
                // After the reverse, bit 0 is the lowest bit of the last reply byte, so positions
                // count up from the end of the big-endian data.
                System.Array.Reverse(aBytes);
                BitArray cBits = new BitArray(aBytes);
                foreach (var kvp in Fields)
                {
                    // Only listed positions are stored. A position past the array, for example
                    // from a reply shorter than 8 bytes, makes the indexer throw
                    // ArgumentOutOfRangeException.
                    cFieldValue[kvp.Value] = cBits[kvp.Key];
                }
            }
        }
        #endregion
        #region Protected Properties

        protected abstract Dictionary<int, string> Fields { get; }
        #endregion
    }
}
