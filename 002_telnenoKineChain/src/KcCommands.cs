/*
 * Defines one KcCommand subclass per fixed chain command. Each constructor passes the seat, an
 * EChainCommand and a 16-bit data word to the base constructor. The data word is usually a key or
 * flag from MessageConsts, so callers only choose the seat and any variable part.
 */
namespace telneno.KineChain
{
    #region Clear KC Adapter Fault Count All Command
    /// <summary>
    /// Uses the same 0xB44B key value as ClearFaultCntAllCmd, but under a different chain command.
    /// </summary>
    public class ClearKcAdapterAllFaultCntCmd : KcCommand
    {
        #region Constructor(s)
        public ClearKcAdapterAllFaultCntCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_CLR_KCAFAULT_CNT, MessageConsts.KC_CLR_KCA_FLTCNT_KEY)
        { }
        #endregion
    }
    #endregion

    public class ClearTimeCntCmd : KcCommand
    {
        #region Constructor(s)
        /// <summary>
        /// The two time-counter flags are ORed into 0x3 so that one command covers both counters;
        /// the cast is needed because | on ushort operands yields an int.
        /// </summary>
        public ClearTimeCntCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_CLRTIME_COUNTERS, (ushort)(MessageConsts.KC_TIME_ENERGIZED_DAT | MessageConsts.KC_TIME_MOTOR_POWERED_ORRUNNING_DAT))
        { }
        #endregion
    }

    #region Clear Fault All Command
    public class ClearFaultAllCmd : KcCommand
    {
        #region Constructor(s)
        public ClearFaultAllCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_CLRFAULT_ACTALL, MessageConsts.KC_CLR_FAULT_KEY)
        { }
        #endregion
    }
    #endregion

    #region Clear Fault Count All Command
    public class ClearFaultCntAllCmd : KcCommand
    {
        #region Constructor(s)
        public ClearFaultCntAllCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_CLRFAULT_CNT_ALLACT, MessageConsts.KC_CLR_FLTCNT_KEY)
        { }
        #endregion
    }
    #endregion

    #region Erase Seat Number Command
    public class EraseSeatNbCmd : KcCommand
    {
        #region Constructor(s)
        public EraseSeatNbCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_ERA_SEATNB, MessageConsts.KC_ERA_SEATNB_KEY)
        { }
        #endregion
    }
    #endregion

    #region Push Erase Key Command
    public class PushEraseKeyCmd : KcCommand
    {
        #region Constructor(s)
        public PushEraseKeyCmd(ushort nSeat)
            : base(nSeat, EChainCommand.KC_ERA_PUSH_KEY, MessageConsts.KC_ERA_PUSH_SEATNB_KEY)
        { }
        #endregion
    }
    #endregion

    #region Set Enum Selector Command
    public class SetEnumSelectorCmd : KcCommand
    {
        #region Constructor(s)
        /// <summary>
        /// With bEnable false the word is DISABLE (0), whatever bEnableGateway is; enabled without
        /// a gateway gives ENABLE (1), and both flags true give ENABLE_GATEWAY (2).
        /// </summary>
        public SetEnumSelectorCmd(ushort nSeat, bool bEnable, bool bEnableGateway)
            : base(nSeat, EChainCommand.KC_SETENUMSELECTOR, bEnable == false ? MessageConsts.KC_ENUM_SELECTOR_DISABLE : (bEnableGateway == false ? MessageConsts.KC_ENUM_SELECTOR_ENABLE : MessageConsts.KC_ENUM_SELECTOR_ENABLE_GATEWAY))
        { }
        #endregion
    }
    #endregion

    #region Set Seat Number Command
    public class SetSeatNbCmd : KcCommand
    {
        #region Constructor(s)
        /// <summary>
        /// The data word is nNewSeatNb itself, kept separate from nSeat.
        /// </summary>
        public SetSeatNbCmd(ushort nSeat, ushort nNewSeatNb)
            : base(nSeat, EChainCommand.KC_SET_SELECTED_SEATNB, nNewSeatNb)
        { }
        #endregion
    }
    #endregion

    #region Simple Command
    public class SimpleCmd : KcCommand
    {
        #region Constructor(s)
        /// <summary>
        /// Defaults the data word to 0.
        /// </summary>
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
