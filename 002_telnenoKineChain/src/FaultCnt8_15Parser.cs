/*
 * Stores all eight bytes of a counter response under these names through the shared byte parser.
 * The list fills the whole data size, so byte 0 goes to CntSFOverWeight03 and byte 7 to
 * CntSFRailLowLV10.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class FaultCnt8_15Parser : KcByteParser
    {

        #region Overriden Properties
        protected override string[] Fields
        {
            get { return g_asField; }
        }
        #endregion
     
        /// <summary>
        /// List of fields.
        /// </summary>
        private static readonly string[] g_asField = new string[]
            {
            "CntSFOverWeight03", "CntTFOverCurrent04", "CntTFOverSpeed05", "CntSFOverPos06", "CntSFTravel07", "CntSFRailLowHV08", "CntTFRailHighHV09", "CntSFRailLowLV10"
            };
    }
}
