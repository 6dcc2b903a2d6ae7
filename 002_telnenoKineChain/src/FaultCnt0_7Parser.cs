/*
 * Stores each of the eight bytes of a counter response under these names through the shared byte
 * parser. There are as many names as data bytes, so nothing is skipped and the first name takes
 * the first byte.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class FaultCnt0_7Parser : KcByteParser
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
             "CntSFFailHall11", "CntSFFailEnco12", "CntSFMotOverTemp13", "CntSFBrdOverTemp14", "CntSFTimeOut15", "CntSFFailMotTemp16", "CntSFFailBrdTemp17", "CntHardFault18"
             };
    }
}
