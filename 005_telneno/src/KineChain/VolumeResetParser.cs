/*
 * Supplies the single name StreamVolumeReset for KcInt32Parser to fill from the response.
 */
namespace telneno.KineChain
{
    public class VolumeResetParser : KcInt32Parser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "StreamVolumeReset"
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
