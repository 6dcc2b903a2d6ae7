namespace telneno.KineChain
{
    #region Class
    /// <summary>
    /// Command to set/get chain power status
    /// </summary>
    public class GetSetChainPowerStatusCmd : KcCommand
    {
        #region Constructor
        public GetSetChainPowerStatusCmd(ushort nSeat, bool bReadOnly, ushort? nChain)
            : base(nSeat, EChainCommand.GetSetChainPowerStatus,
                (ushort)(((!bReadOnly && nChain == null) ? 0x8000 : 0) +
                (!bReadOnly && (nChain != null) ? 0x4000 : 0) +
                ((nChain != null) ? (nChain.Value & 0xf) : 0))
        ) { }
        #endregion
    }
    #endregion
}
