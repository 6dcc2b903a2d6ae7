/*
 * Defines chain commands that each address a seat and pair a chain command with a 16-bit TxData
 * value. Most of the clear and erase commands carry a fixed constant, while the rest take their
 * value from constructor arguments.
 */
namespace telneno.KineChain
{
	public class ClearKcAdapterAllFaultCntCmd : KcCommand
	{
		public ClearKcAdapterAllFaultCntCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_CLR_KCAFAULT_CNT, 0xB44B) {}
	}
	public class ClearTimeCntCmd : KcCommand
	{
		public ClearTimeCntCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_CLRTIME_COUNTERS, 0x0003) {}
	}
	public class ClearFaultAllCmd : KcCommand
	{
		public ClearFaultAllCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_CLRFAULT_ACTALL, 0x4BB4) {}
	}
	public class ClearFaultCntAllCmd : KcCommand
	{
		public ClearFaultCntAllCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_CLRFAULT_CNT_ALLACT, 0xB44B) {}
	}
	public class EraseSeatNbCmd : KcCommand
	{
		public EraseSeatNbCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_ERA_SEATNB, 0xA55A) {}
	}
	public class PushEraseKeyCmd : KcCommand
	{
		public PushEraseKeyCmd(ushort nSeat) : base(nSeat, EChainCommand.KC_ERA_PUSH_KEY, 0x5AA5) {}
	}
	public class SetEnumSelectorCmd : KcCommand
	{
		/// <summary>
		/// The flag travels as TxData 1 when enabled and 0 otherwise.
		/// </summary>
		public SetEnumSelectorCmd(ushort nSeat, bool bEnable) : base(nSeat, EChainCommand.KC_SETENUMSELECTOR, bEnable ? (ushort)1 : (ushort)0) {}
	}
	public class SetSeatNbCmd : KcCommand
	{
		/// <summary>
		/// nSeat addresses the device, and nNewSeatNb goes out as TxData.
		/// </summary>
		public SetSeatNbCmd(ushort nSeat, ushort nNewSeatNb) : base(nSeat, EChainCommand.KC_SET_SELECTED_SEATNB, nNewSeatNb) {}
	}
	public class SimpleCmd : KcCommand
	{
		/// <summary>
		/// Sends TxData 0 for commands that need no argument.
		/// </summary>
		public SimpleCmd(ushort nSeat, EChainCommand eChainCommand) : this(nSeat, eChainCommand, 0) {}
		public SimpleCmd(ushort nSeat, EChainCommand eChainCommand, ushort nTxData) : base(nSeat, eChainCommand, nTxData) {}
	}
}
