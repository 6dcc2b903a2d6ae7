/*
 * A clear request sets bit 15, since (1 << 3) << 12 equals 0x8000. The index is shifted left by 7,
 * so index 2 adds 0x0100.
 */
namespace telneno.KineChain
{
    public class GetKinetoneDecodingStatsCmd : KcCommand
    {
        //
        // Methods
        //
        public GetKinetoneDecodingStatsCmd(ushort nSeat, bool bClear, ushort nIndex) :
                                           base(nSeat, EChainCommand.KC_GETSET_KT_DECODING_STATS,
                                                (ushort)((bClear ? (1 << 3) << 12 : 0) + (nIndex << 7)))
        {
        }
    }
}
