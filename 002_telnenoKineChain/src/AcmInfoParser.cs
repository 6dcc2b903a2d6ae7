/*
 * Reads the ACM platform id from a GetAcmInfoCmd reply, and accepts only replies to the data group
 * that GetAcmInfoCmd sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    /// <summary>
    /// Parser for the GetAcmInfoCmd command
    /// </summary>
    public class AcmInfoParser : KcResponseParser
    {
        #region Fields
        /// <summary>
        /// Dictionary key under which Fill stores the platform id.
        /// </summary>
        public const string ACM_PLATFORM_ID_FIELD_CODE = "AcmPlatformId";
        #endregion
        #region Protected Methods

        protected override void Fill(
            KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters
        )
        {
            KcCommand oCmd = (KcCommand)oResponse.AssociatedCommand;
            using (MemoryStream oStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(oStream))
            {
                // The request's TxData selects the reply layout, and only DATA_GROUP_1 (0x0100) is
                // decoded.
                if (oCmd.TxData == GetAcmInfoCmd.DATA_GROUP_1)
                {
                    // The first two reply bytes are big-endian, so NetworkToHostOrder turns them
                    // into a signed short: bytes 01 02 give 258.
                    cFieldValue[ACM_PLATFORM_ID_FIELD_CODE] = IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                    return;
                }

                // Any other data group throws and leaves the dictionary unchanged.
                throw new Exception("Data group not supported");
            }
        }

        #endregion
    }
}
