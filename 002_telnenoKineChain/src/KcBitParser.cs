/*
 * Turns an 8-byte reply into a BitArray. Depending on IndividualBits, it stores one boolean per
 * field name or the whole array under the first name.
 */
using System.Collections;
using System.IO;

namespace telneno.KineChain
{
    /// <summary>
    /// Holds a collection of bit fields contained within a 2 byte response.
    /// </summary>
    public abstract class KcBitParser : KcResponseParser
    {
        #region Properties

        protected abstract string[] Fields { get; }
        #endregion
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, System.Collections.Generic.IDictionary<string, object> cFieldValue,
            object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // ReadBytes returns fewer bytes on a short reply instead of throwing, which yields
                // a shorter BitArray.
                byte[] aBytes = oReader.ReadBytes(8);
                // After the reverse, bit 0 is the lowest bit of the last reply byte, so a reply
                // ending in 0x05 sets bits 0 and 2.
                System.Array.Reverse(aBytes);
                BitArray cBits = new BitArray(aBytes);
                if (IndividualBits)
                {
                    for (int nField = 0; nField < Fields.Length; nField++)
                    {
                        // Field n takes bit n, so the names are listed from the least significant
                        // bit upward.
                        cFieldValue[Fields[nField]] = cBits[nField];
                    }
                }
                else
                {
                    cFieldValue[Fields[0]] = cBits;
                }
            }
        }

        /// <summary>
        /// Subclasses return false to keep all 64 bits together, as ChainPowerStatusParser does.
        /// </summary>
        protected virtual bool IndividualBits
        {
            get { return true; }
        }

        #endregion
    }
}
