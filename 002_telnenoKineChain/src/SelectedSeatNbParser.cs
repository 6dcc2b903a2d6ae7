/*
 * Reads an eight-byte seat-selection reply laid out as: a big-endian flag word, a skipped two-byte
 * device ID, a device-type byte, a gateway-type byte and a big-endian seat number.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class SelectedSeatNbParser : KcResponseParser
    {
        private const ushort HUB_RESPONSE_MISSING_DEVICE = 0x8000;

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream memoryStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(memoryStream))
            {   
                // Only the top bit of the flag word counts. For example, bytes 80 00 give 0x8000,
                // so EndOfChain is true.
                bool bEndOfChain = (((ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16())) & HUB_RESPONSE_MISSING_DEVICE) >> 15 == 1;
                cFieldValue["EndOfChain"] = bEndOfChain;
                oReader.ReadInt16(); // Skip Device ID
                cFieldValue["KcDeviceType"] = oReader.ReadByte();
                cFieldValue["GatewayType"] = oReader.ReadByte();
                // For example, bytes 00 41 give seat 65.
                cFieldValue["SeatNumber"] = IPAddress.NetworkToHostOrder(oReader.ReadInt16());
            }
        }
    }
}
