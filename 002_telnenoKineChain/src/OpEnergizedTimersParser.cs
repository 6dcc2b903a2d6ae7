/*
 * Fills both 32-bit slots of the response: bytes 0–3 become TimeSincePowerUp and bytes 4–7
 * TimeEnergizedCnt, each read big-endian by the shared integer parser.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class OpEnergizedTimersParser : KcInt32Parser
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
                "TimeSincePowerUp", "TimeEnergizedCnt"
            };
    }
}
