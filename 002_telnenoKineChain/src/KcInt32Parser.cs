/*
 * Turns the eight-byte response into named 32-bit integers. Subclasses give the names, and each
 * value is read as big-endian. For example, bytes 00 00 01 00 give 256.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public abstract class KcInt32Parser : KcResponseParser
    {
        protected abstract string[] Fields { get; }

        #region Overriden Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream memoryStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(memoryStream))
            {
                // Extract field until end of fields or end of data
                if (Fields.Length < NB_INT) // Skip empty ints
                {
                    // NB_INT is 2, so with a single name the first four bytes are skipped and only
                    // the second integer is kept.
                    for (int i = 0; i < NB_INT - Fields.Length; i++)
                        oReader.ReadInt32();
                }

                // ReadInt32 reads little-endian, and NetworkToHostOrder swaps the bytes on such
                // hosts so the stored value follows network byte order.
                foreach (string sField in Fields)
                    cFieldValue[sField] = IPAddress.NetworkToHostOrder(oReader.ReadInt32());
            }
        }
        #endregion

        #region Data member(s)
        private const int NB_INT = DATA_SIZE / 4;
        #endregion
    }
}
