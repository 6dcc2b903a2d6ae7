/*
 * Reads only the last 16-bit word of the response, after skipping six bytes. It converts that word
 * from network byte order and keeps the low six bits, giving 0–63. For example, 0x8014 gives 20.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class DefaultVolumeParser : KcResponseParser
    {
        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            oDataReader.ReadInt32();
            oDataReader.ReadInt16();

            ushort nControl = (ushort)IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());

            cFieldValue["DefaultVolume"] = nControl & 0x003F;
        }
    }
}
