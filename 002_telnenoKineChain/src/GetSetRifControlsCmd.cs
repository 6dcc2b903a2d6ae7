/*
 * Encodes a RIF control read as 0, or a write as one parameter bit plus a value in bit 15.
 */
using telneno.KineChain;

namespace telneno.KineChain
{
    #region GetSetRifControlsCmd
    public class GetSetRifControlsCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// Writing needs both eType and nValue. An eType of numeric value 1 with value 1 gives 2 +
        /// 32768 = 32770, and null for either throws InvalidOperationException.
        /// </summary>
        public GetSetRifControlsCmd(ushort nSeat, bool bRead, ushort? nValue, ERifParam? eType)
            : base(nSeat, EChainCommand.KC_GETSET_RIFCONTROLS,
                (ushort)(bRead ? 0 : (1 << (int)eType) + (nValue << 15))
        )
        { }
        #endregion
    }
    #endregion
}
