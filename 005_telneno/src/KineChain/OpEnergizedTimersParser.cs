/*
 * Names the two 32-bit timers, which KcInt32Parser decodes big-endian, in data order.
 */
namespace telneno.KineChain
{
	public class OpEnergizedTimersParser : KcInt32Parser
	{
		private static readonly string[] g_asField = { "TimeSincePowerUp", "TimeEnergizedCnt" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
