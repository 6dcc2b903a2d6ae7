/*
 * Names the two motor time counters, taken from bytes 0 to 3 and then bytes 4 to 7.
 */
namespace telneno.KineChain
{
	public class OpMotorsTimersParser : KcInt32Parser
	{
		private static readonly string[] g_asField = { "TimeMotorIsRunningCnt", "TimeMotorIsPoweredCnt" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
