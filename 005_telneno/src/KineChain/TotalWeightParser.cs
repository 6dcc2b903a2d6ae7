/*
 * Names all four response words, in order, so each becomes a signed short: Sequence from the first
 * word through TotalWeight from the last.
 */
namespace telneno.KineChain
{
    public class TotalWeightParser : KcInt16Parser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "Sequence",
            "WeightOccupied",
            "TotalWeightFiltered",
            "TotalWeight"
        };


        //
        // Properties
        //
        protected override string[] Fields
        {
            get { return g_asField; }
        }
    }
}
