/*
 * Fills the inherited protocol slots with the chain command and response handlers.
 */
namespace telneno.KineChain
{
	public class KcProtocolInfo : ProtocolInfo
	{
		public KcProtocolInfo()
		{
			m_oCommandHandler = new KcCommandHandler();
			m_oResponseHandler = new KcResponseHandler();
		}
	}
}
