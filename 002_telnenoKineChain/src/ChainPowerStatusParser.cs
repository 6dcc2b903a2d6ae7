/*
 * Stores a chain power status reply as one BitArray under "PowerStatus" rather than as separate
 * booleans.
 */
namespace telneno.KineChain
{
    public class ChainPowerStatusParser : KcBitParser
    {
        #region Protected Properties

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        protected override bool IndividualBits
        {
            // False makes KcBitParser store the whole 64-bit array under Fields[0].
            get { return false; }
        }

        #endregion
        #region Fields

        private static readonly string[] g_asField = new[]
        {
            "PowerStatus"
        };

        #endregion
    }
}
