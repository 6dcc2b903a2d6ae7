/*
 * Reads the response as four 16-bit words in network byte order and stores each one as a signed
 * short under a field name. When there are fewer than four names, the leading words are skipped so
 * the names take the last words. For example, one name reads only the fourth word.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public abstract class KcInt16Parser : KcResponseParser
    {
        //
        // Constants
        //
        private const int NB_INT = 4;


        //
        // Properties
        //
        protected abstract string[] Fields { get; }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            // Skipping depends on Fields.Length. With more than four names, the reader would run
            // past the eight bytes.
            if (Fields.Length < NB_INT)
            {
                for (int i = 0; i < (NB_INT - Fields.Length); i++)
                {
                    oDataReader.ReadInt16();
                }
            }
            
            foreach (var field in Fields) // Content inserted this way is reversed
            {
                cFieldValue[field] = IPAddress.NetworkToHostOrder(oDataReader.ReadInt16());
            }
        }
    }
}
