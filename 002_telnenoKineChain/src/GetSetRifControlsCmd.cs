using telneno.KineChain;

namespace telneno.KineChain
{
    #region GetSetRifControlsCmd
    public class GetSetRifControlsCmd : KcCommand
    {
        #region Constructor
        public GetSetRifControlsCmd(ushort nSeat, bool bRead, ushort? nValue, ERifParam? otype)
            : base(nSeat, EChainCommand.GetSetRifControls,
                (ushort)(bRead ? 0 : (1 << (int)otype) + (nValue << 15))
        )
        { }
        #endregion
    }
    #endregion
}
