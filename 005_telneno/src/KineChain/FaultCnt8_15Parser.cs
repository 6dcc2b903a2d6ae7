/*
 * Names all eight data bytes of this fault count response as counters, first byte first.
 */
namespace telneno.KineChain
{
	public class FaultCnt8_15Parser : KcByteParser
	{
		private static readonly string[] g_asField = { "CntSFOverWeight03", "CntTFOverCurrent04", "CntTFOverSpeed05", "CntSFOverPos06", "CntSFTravel07",
													   "CntSFRailLowHV08", "CntTFRailHighHV09", "CntSFRailLowLV10"};
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
