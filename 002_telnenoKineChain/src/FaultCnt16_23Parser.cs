/*
 * Names three byte counters for the shared byte parser. With three names in an eight-byte
 * response, the first five bytes are skipped and bytes 5, 6 and 7 are stored in this order.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class FaultCnt16_23Parser : KcByteParser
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
            "CntCommLostFault19", "CntTempFault01", "CntSoftFault02"
            };
    }
}
