/*
 * Names three adapter fault counters, which the base reads from data bytes 5 to 7.
 */
namespace telneno.KineChain
{
	public class KcAdapterFaultCnt0_7Parser : KcByteParser
	{
		private static readonly string[] g_asField = { "CntRifComErrors03", "CntRifComLosses02", "CntServWDFault01" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
