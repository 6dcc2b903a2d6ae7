/*
 * Builds the decoding statistics request for one index, and can also ask the device to reset the
 * statistics.
 */
namespace telneno.KineChain
{
    #region GetKinetoneDecodingStatsCmd
    public class GetKinetoneDecodingStatsCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// The index is shifted to bit 7 and up, so index 3 gives 384; the reset constant is added
        /// when bClear is set.
        /// </summary>
        public GetKinetoneDecodingStatsCmd(ushort nSeat, bool bClear, ushort nIndex)
            : base(nSeat, EChainCommand.KC_GETSET_KT_DECODING_STATS,
                (ushort)((bClear ? MessageConsts.KC_RESET_KINETONE_DECODING_STATS : 0) + (nIndex << 7))
        )
        { }
        #endregion
    }
    #endregion
}
