/*
 * Names three byte counters, which KcByteParser reads from the last three data bytes.
 */
namespace telneno.KineChain
{
	public class FaultCnt16_23Parser : KcByteParser
	{
		private static readonly string[] g_asField = { "CntCommLostFault19", "CntTempFault01", "CntSoftFault02"};
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
