/*
 * Reads up to four big-endian signed 16-bit words from an 8-byte reply into the names that
 * subclasses supply.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    /// <summary>
    /// An input status parser class
    /// </summary>
    public abstract class KcInt16Parser : KcResponseParser
    {
        #region Constants

        /// <summary>
        /// The reply holds four 16-bit words.
        /// </summary>
        private const int NB_INT = 4;
        #endregion
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // With fewer names than words, the leading words are skipped so the names line up
                // with the last ones; one name skips three words and reads bytes 6–7.
                if (Fields.Length < NB_INT)
                {
                    for (int i = 0; i < NB_INT - Fields.Length; i++)
                    {
                        oReader.ReadInt16();
                    }
                }

                foreach (string sField in Fields)
                {
                    // Values are stored as short, so 0xFFFF becomes −1, and subclasses unbox them
                    // with (short) or Convert.
                    cFieldValue[sField] = IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                }
            }
        }
        #endregion
        #region Protected Properties

        protected abstract string[] Fields { get; }
        #endregion
    }
}
