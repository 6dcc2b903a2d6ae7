namespace telneno.KineChain
{
    #region Clear KC Adapter Fault Count All Command
    public class ClearKcAdapterAllFaultCntCmd : KcCommand
    {
        #region Constructor(s)
        public ClearKcAdapterAllFaultCntCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KcAdapterClearFaultCntAll, 0xB44B)
        { }
        #endregion
    }
    #endregion

    public class ClearTimeCntCmd : KcCommand
    {
        #region Constructor(s)
        public ClearTimeCntCmd(ushort nSeat)
            : base(nSeat, EChainCommand.ClearTimeCnt, 0x0003)
        { }
        #endregion
    }

    #region Clear Fault All Command
    public class ClearFaultAllCmd : KcCommand
    {
        #region Constructor(s)
        public ClearFaultAllCmd(ushort nSeat)
            : base(nSeat, EChainCommand.ClearFaultAll, 0x4BB4)
        { }
        #endregion
    }
    #endregion

    #region Clear Fault Count All Command
    public class ClearFaultCntAllCmd : KcCommand
    {
        #region Constructor(s)
        public ClearFaultCntAllCmd(ushort nSeat)
            : base(nSeat, EChainCommand.ClearFaultCntAll, 0xB44B)
        { }
        #endregion
    }
    #endregion

    #region Erase Seat Number Command
    public class EraseSeatNbCmd : KcCommand
    {
        #region Constructor(s)
        public EraseSeatNbCmd(ushort nSeat)
            : base(nSeat, EChainCommand.EraseSeatNb, 0xA55A)
        { }
        #endregion
    }
    #endregion

    #region Push Erase Key Command
    public class PushEraseKeyCmd : KcCommand
    {
        #region Constructor(s)
        public PushEraseKeyCmd(ushort nSeat)
            : base(nSeat, EChainCommand.PushEraseKey, 0x5AA5)
        { }
        #endregion
    }
    #endregion

    #region Set Enum Selector Command
    public class SetEnumSelectorCmd : KcCommand
    {
        #region Constructor(s)
        public SetEnumSelectorCmd(ushort nSeat, bool bEnable, bool bEnableGateway)
            : base(nSeat, EChainCommand.SetEnumSelector, (ushort)(bEnable == false ? 0 : (bEnableGateway == false ? 1 : 2)))
        { }
        #endregion
    }
    #endregion

    #region Set Seat Number Command
    public class SetSeatNbCmd : KcCommand
    {
        #region Constructor(s)
        public SetSeatNbCmd(ushort nSeat, ushort nNewSeatNb)
            : base(nSeat, EChainCommand.SetSeatNb, nNewSeatNb)
        { }
        #endregion
    }
    #endregion

    #region Simple Command
    public class SimpleCmd : KcCommand
    {
        #region Constructor(s)
        public SimpleCmd(ushort nSeat, EChainCommand eChainCommand)
            : this(nSeat, eChainCommand, 0)
        {
        }
        public SimpleCmd(ushort nSeat, EChainCommand eChainCommand, ushort nTxData)
            : base(nSeat, eChainCommand, nTxData)
        {
        }
        #endregion
    }
    #endregion
}
