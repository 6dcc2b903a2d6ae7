/*
 * Splits four big-endian words into stream identity fields. Word 3 is the last one read.
 * AuthoringId is the high byte of word 3, and MediaId joins the low byte of word 3 with the high
 * byte of word 2. ReelOffset is 24 bits. For example, word1 0x0102 and word0 0x0304 give
 * ReelNumber 1 and ReelOffset 0x020304.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class StreamIdentParser : KcResponseParser
    {
        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            uint nWord0 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord1 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord2 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            uint nWord3 = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());

            cFieldValue["AuthoringId"] = (nWord3 & 0xFF00) >> 8;
            cFieldValue["MediaId"] = (nWord3 & 0x00FF) << 8 | (nWord2 & 0xFF00) >> 8;
            cFieldValue["MediaVersion"] = nWord2 & 0x00FF;
            cFieldValue["ReelNumber"] = nWord1 >> 8;
            cFieldValue["ReelOffset"] = (nWord1 & 0x00FF) << 16 | nWord0;
        }
    }
}
