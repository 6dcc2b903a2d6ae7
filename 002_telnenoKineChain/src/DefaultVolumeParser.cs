/*
 * Takes the default volume from the last 16-bit word of an 8-byte reply.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class DefaultVolumeParser : KcResponseParser
    {
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // These two reads skip the first six bytes, so the next read gets the last word.
                oReader.ReadInt32();
                oReader.ReadInt16();
                ushort oStatus = (ushort)IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                // Only the low six bits are kept, giving 0 to 63; a last word of 0x8025 gives 37.
                cFieldValue["DefaultVolume"] = (oStatus & 0x3f);
            }
        }
    }
}
