namespace telneno.KineChain
{
    /// <summary>
    /// Command to read information about the associated KC ACM
    /// </summary>
    public class GetAcmInfoCmd : KcCommand
    {
        #region Fields
        public const ushort DATA_GROUP_1 = 0x0100;
        #endregion
        #region Constructor

        public GetAcmInfoCmd(ushort nSeat) : base(
                nSeat, EChainCommand.KC_GET_ACM_INFO, DATA_GROUP_1
        ) { }

        #endregion
    }
}
