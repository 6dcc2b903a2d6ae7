/*
 * Builds the chain's protocol description by filling the base class's command and response
 * handlers with the chain-specific ones.
 */
namespace telneno.KineChain
{
    public class KcProtocolInfo : ProtocolInfo
    {
        #region Constructor(s)
        public KcProtocolInfo() : base()
        {
            m_oCommandHandler = new KcCommandHandler();
            m_oResponseHandler = new KcResponseHandler();
        }
        #endregion
    }
}
