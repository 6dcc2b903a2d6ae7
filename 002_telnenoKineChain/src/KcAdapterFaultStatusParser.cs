/*
 * Gives the shared byte parser a single name. Seven leading bytes are skipped and the last data
 * byte is stored as RifComLost01.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class KcAdapterFaultStatusParser : KcByteParser
    {
        #region Overriden Properties
        protected override string[] Fields
        {
            get { return g_asStatusField; }
        }
        #endregion

        /// <summary>
        /// List of fields.
        /// </summary>
        private static readonly string[] g_asStatusField = new string[]
        {
            "RifComLost01"
        };
    }
}
