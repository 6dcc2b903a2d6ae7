/*
 * Reads four unsigned 16-bit statistics words and stores them in reverse order under Data0 to
 * Data3.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class KinetoneDecodingStatsParser : KcResponseParser
    {
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // The ushort cast keeps each word in 0..65535 before it is widened to uint.
                uint nSw0 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nSw1 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nSw2 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nSw3 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());

                // Data0 gets the last word, so bytes 00 01 00 02 00 03 00 04 give Data0 4, Data1
                // 3, Data2 2 and Data3 1.
                cFieldValue["Data0"] = nSw3;
                cFieldValue["Data1"] = nSw2;
                cFieldValue["Data2"] = nSw1;
                cFieldValue["Data3"] = nSw0;
            }
        }
        #endregion
    }
}
