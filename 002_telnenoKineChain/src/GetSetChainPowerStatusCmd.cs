/*
 * Encodes a chain power request as a plain read, a pulse of all chains, or a pulse of one masked
 * chain number.
 */
namespace telneno.KineChain
{
    #region Class
    /// <summary>
    /// Command to set/get chain power status
    /// </summary>
    public class GetSetChainPowerStatusCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// Read-only gives 0, plus the masked chain if one is given. Writing with no chain gives
        /// PULSEALL, and writing with a chain gives PULSEONE plus the masked chain.
        /// </summary>
        public GetSetChainPowerStatusCmd(ushort nSeat, bool bReadOnly, ushort? nChain)
            : base(nSeat, EChainCommand.KC_SETGET_CHAIN_POWER_STATUS,
                (ushort)(((!bReadOnly && nChain == null) ? MessageConsts.KC_SETGET_CHAINPOWER_PULSEALL : 0) +
                (!bReadOnly && (nChain != null) ? MessageConsts.KC_SETGET_CHAINPOWER_PULSEONE : 0) +
                ((nChain != null) ? (nChain.Value & MessageConsts.KC_SETGET_CHAINPOWER_CHAIN_MASK) : 0))
        ) { }
        #endregion
    }
    #endregion
}
