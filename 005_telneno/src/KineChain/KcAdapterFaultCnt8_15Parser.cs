/*
 * Supplies six fault counter names to KcByteParser, which fills their values from the response in
 * the order of this array.
 */
namespace telneno.KineChain
{
    public class KcAdapterFaultCnt8_15Parser : KcByteParser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "CntKcProtocErr14",
            "CntKcMissing13",
            "CntKcBadFrmSync12",
            "CntKcCmdOvr11",
            "CntKcBadChksm10",
            "CntKcRxErrFlag09"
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
