/*
 * Maps bits 0, 1 and 13 of the response to RIF flags. Bit 0 is the lowest bit of the last data
 * byte.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class RifControlsParser : KcBitIndexedParser
    {
        //
        // Constants
        //
        private static readonly Dictionary<int, string> g_asField = new Dictionary<int, string> {
            {0,  "RifDisabled"},
            {1,  "RifButtonsDisabled"},
            {13, "RifAbsence"}
        };


        //
        // Properties
        //
        protected override Dictionary<int, string> Fields
        {
            get { return g_asField; }
        }
    }
}
