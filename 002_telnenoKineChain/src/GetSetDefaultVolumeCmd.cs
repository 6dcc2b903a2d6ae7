namespace telneno.KineChain
{
    #region GetSetDefaultVolumeCmd
    public class GetSetDefaultVolumeCmd : KcCommand
    {
        #region Constructor
        public GetSetDefaultVolumeCmd(ushort nSeat, bool bRead, ushort? nVolume)
            : base(nSeat, EChainCommand.GetSetDefaultVolume,
                (ushort)(bRead ? 0 : (0x8000 + nVolume))
        )
        { }
        #endregion
    }
    #endregion
}
