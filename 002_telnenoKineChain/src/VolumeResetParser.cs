/*
 * Gives KcInt32Parser the single name "StreamVolumeReset" for the value it reads from the reply.
 */
namespace telneno.KineChain
{
    public class VolumeResetParser : KcInt32Parser
    {
        #region Constructor

        protected override string[] Fields
        {
            get { return g_asField; }
        }
        private static readonly string[] g_asField = new[]
        {
            "StreamVolumeReset",
        };
        #endregion
    }
}
