/*
 * Names six upstream fault counters for the KcByteParser base to fill from the adapter's reply.
 * The class adds nothing beyond this list, so changing the order or count of names changes what
 * the base produces.
 */
namespace telneno.KineChain
{
    /// <summary>
    /// Parses the adapter's network statistics at the upstream interface.
    /// </summary>
    public class KcAdapterFaultCnt8_15Parser : KcByteParser
    {
        #region Properties

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        #endregion
        #region Fields

        private static readonly string[] g_asField = new[]
        {
            "CntKcProtocErr14",
            "CntKcMissing13",
            "CntKcBadFrmSync12",
            "CntKcCmdOvr11",
            "CntKcBadChksm10",
            "CntKcRxErrFlag09"
        };
        #endregion
    }
}
