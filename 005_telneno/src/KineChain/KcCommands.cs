namespace telneno.KineChain
{
	public class ClearKcAdapterAllFaultCntCmd : KcCommand
	{
		public ClearKcAdapterAllFaultCntCmd(ushort nSeat) : base(nSeat, EChainCommand.KCA_CNT_7070, 0xB44B) {}
	}
	public class ClearTimeCntCmd : KcCommand
	{
		public ClearTimeCntCmd(ushort nSeat) : base(nSeat, EChainCommand.OP_ENERG_TIME_CNT_7079, 0x0003) {}
	}
	public class ClearFaultAllCmd : KcCommand
	{
		public ClearFaultAllCmd(ushort nSeat) : base(nSeat, EChainCommand.FLT_STA_ACT_AB_0070, 0x4BB4) {}
	}
	public class ClearFaultCntAllCmd : KcCommand
	{
		public ClearFaultCntAllCmd(ushort nSeat) : base(nSeat, EChainCommand.FAULT_CNT_16_23_0070, 0xB44B) {}
	}
	public class EraseSeatNbCmd : KcCommand
	{
		public EraseSeatNbCmd(ushort nSeat) : base(nSeat, EChainCommand.SET_VAL_30, 0xA55A) {}
	}
	public class PushEraseKeyCmd : KcCommand
	{
		public PushEraseKeyCmd(ushort nSeat) : base(nSeat, EChainCommand.PUSH_VAL_31, 0x5AA5) {}
	}
	public class SetEnumSelectorCmd : KcCommand
	{
		public SetEnumSelectorCmd(ushort nSeat, bool bEnable) : base(nSeat, EChainCommand.WR_1E_CHARAC, bEnable ? (ushort)1 : (ushort)0) {}
	}
	public class SetSeatNbCmd : KcCommand
	{
		public SetSeatNbCmd(ushort nSeat, ushort nNewSeatNb) : base(nSeat, EChainCommand.WR_1F_CHARAC, nNewSeatNb) {}
	}
	public class SimpleCmd : KcCommand
	{
		public SimpleCmd(ushort nSeat, EChainCommand eChainCommand) : this(nSeat, eChainCommand, 0) {}
		public SimpleCmd(ushort nSeat, EChainCommand eChainCommand, ushort nTxData) : base(nSeat, eChainCommand, nTxData) {}
	}
}
