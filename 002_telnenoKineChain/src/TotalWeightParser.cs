/*
 * Reads all four reply words as signed shorts, in order, into the sequence and weight fields, with
 * nothing skipped.
 */
namespace telneno.KineChain
{
    public class TotalWeightParser : KcInt16Parser
    {
        #region Constructor

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        private static readonly string[] g_asField = new[]
        {
            "Sequence",
            "WeightOccupied",
            "TotalWeightFiltered",
            "TotalWeight",
        };

        #endregion
    }

}
