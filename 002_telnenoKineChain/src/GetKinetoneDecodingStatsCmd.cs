namespace telneno.KineChain
{
    #region GetKinetoneDecodingStatsCmd
    public class GetKinetoneDecodingStatsCmd : KcCommand
    {
        #region Constructor
        public GetKinetoneDecodingStatsCmd(ushort nSeat, bool bClear, ushort nIndex)
            : base(nSeat, EChainCommand.KC_GETSET_KT_DECODING_STATS,
                (ushort)((bClear ? 0x8000 : 0) + (nIndex << 7))
        )
        { }
        #endregion
    }
    #endregion
}
