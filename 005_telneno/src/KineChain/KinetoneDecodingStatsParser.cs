/*
 * Reads four 16-bit words in network byte order and stores them in reverse: the last word becomes
 * Data0 and the first becomes Data3. Each value is unsigned, 0–65535, because it is cast through
 * ushort.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class KinetoneDecodingStatsParser : KcResponseParser
    {
        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            // The ushort cast stops a word such as 0xFFFF from turning into a negative uint.
            uint nWord0 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord1 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord2 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord3 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());

            cFieldValue["Data0"] = nWord3;
            cFieldValue["Data1"] = nWord2;
            cFieldValue["Data2"] = nWord1;
            cFieldValue["Data3"] = nWord0;
        }
    }
}
