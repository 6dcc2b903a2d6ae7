/*
 * Reads three RIF control flags from fixed bit positions of the reply.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    /// <summary>
    /// An input status parser class
    /// </summary>
    public class RifControlsParser : KcBitIndexedParser
    {
        #region Protected Properties

        protected override Dictionary<int, string> Fields
        {
            get { return g_asField; }
        }

        #endregion
        #region Fields

        /// <summary>
        /// Bits count from the lowest bit of the last byte. A reply ending 20 03 sets all three
        /// flags, with bit 13 being 0x20 in the second-to-last byte.
        /// </summary>
        private static readonly Dictionary<int, string> g_asField = new Dictionary<int, string>
        {
            {0, "RifDisabled"},
            {1, "RifButtonsDisabled"},
            {13, "RifAbsence"},
        };
        
        #endregion
    }
}
