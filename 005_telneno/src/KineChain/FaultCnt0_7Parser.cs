/*
 * Names the eight byte counters of a fault count response, one per data byte, in data order.
 */
namespace telneno.KineChain
{
	public class FaultCnt0_7Parser : KcByteParser
	{
		private static readonly string[] g_asField = { "CntSFFailHall11", "CntSFFailEnco12", "CntSFMotOverTemp13", "CntSFBrdOverTemp14",
														"CntSFTimeOut15", "CntSFFailMotTemp16", "CntSFFailBrdTemp17", "CntHardFault18"};
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
