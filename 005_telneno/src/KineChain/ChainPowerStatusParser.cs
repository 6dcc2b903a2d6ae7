/*
 * Keeps the full 64-bit BitArray from the response under "PowerStatus", because IndividualBits is
 * false.
 */
namespace telneno.KineChain
{
    public class ChainPowerStatusParser : KcBitParser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "PowerStatus"
        };


        //
        // Properties
        //
        protected override string[] Fields
        {
            get { return g_asField; }
        }


        protected override bool IndividualBits
        {
            get { return false; }
        }
    }
}
