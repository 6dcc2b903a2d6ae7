/*
 * Names two status flags, Error then Busy, which KcByteParser fills from the response in that
 * order.
 */
using System.Diagnostics.CodeAnalysis;

namespace telneno.KineChain
{
    public class ProgramStatusParser : KcByteParser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "Error",
            "Busy"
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
