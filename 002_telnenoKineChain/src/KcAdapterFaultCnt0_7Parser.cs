/*
 * Names three adapter counters for the shared byte parser. Only the last three of the eight data
 * bytes are kept: bytes 5, 6 and 7, stored under these names in order.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class KcAdapterFaultCnt0_7Parser : KcByteParser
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
             "CntRifComErrors03", "CntRifComLosses02", "CntServWDFault01"
             };
    }
}
