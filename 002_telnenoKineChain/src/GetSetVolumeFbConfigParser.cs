/*
 * Takes the last signed 16-bit word of the reply as "KineRemoteFeedback".
 */
namespace telneno.KineChain
{
    public class GetSetVolumeFbConfigParser : KcInt16Parser
    {
        #region Constructor

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        /// <summary>
        /// With only one name, KcInt16Parser skips the first three words.
        /// </summary>
        private static readonly string[] g_asField = new[]
        {
            "KineRemoteFeedback"
        };

        #endregion
    }
}
