/*
 * Maps the single adapter status flag onto the last data byte, byte 7.
 */
namespace telneno.KineChain
{
	public class KcAdapterFaultStatusParser : KcByteParser
	{
		private static readonly string[] g_asStatusField = { "RifComLost01" };
		protected override string[] Fields
		{
			get { return g_asStatusField; }
		}
	}
}
