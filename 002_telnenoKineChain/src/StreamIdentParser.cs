/*
 * Splits an 8-byte stream identification reply into five fields that cross 16-bit word boundaries.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    /// <summary>
    /// Stream title parser. This is not a basic Int16 response parser
    /// because we must swap the packet nibbles
    /// </summary>
    public class StreamIdentParser : KcResponseParser
    {
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // The words arrive in the order these names give: bytes 3-2, 1-0, 5-4, then 7-6.
                uint nB3B2 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nB1B0 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nB5B4 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                uint nB7B6 = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());

                // Words 0x1234, 0x0A56, 0xEF01, 0xABCD give AuthoringId 0xAB, MediaId 0xCDEF,
                // MediaVersion 0x01, ReelNumber 0x0A and ReelOffset 0x561234.
                cFieldValue["AuthoringId"] = (nB7B6 & 0xff00) >> 8;
                cFieldValue["MediaId"] = (nB7B6 & 0xff) << 8 | nB5B4 >> 8;
                cFieldValue["MediaVersion"] = nB5B4 & 0xff;
                cFieldValue["ReelNumber"] = nB1B0 >> 8;
                // ReelOffset is 24 bits wide: the low byte of the second word sits above the whole
                // first word.
                cFieldValue["ReelOffset"] = (nB1B0 & 0xff) << 16 | nB3B2;
            }
        }
    }
}
