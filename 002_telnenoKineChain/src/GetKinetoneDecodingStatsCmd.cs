namespace telneno.KineChain
{
    #region GetKinetoneDecodingStatsCmd
    public class GetKinetoneDecodingStatsCmd : KcCommand
    {
        #region Constructor
        public GetKinetoneDecodingStatsCmd(ushort nSeat, bool bClear, ushort nIndex)
            : base(nSeat, EChainCommand.GetKinetoneDecodingStats,
                (ushort)((bClear ? 0x8000 : 0) + (nIndex << 7))
        )
        { }
        #endregion
    }
    #endregion
}
