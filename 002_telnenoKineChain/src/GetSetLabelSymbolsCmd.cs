/*
 * Packs one label symbol request into a word built from clear and write flags, a position and a
 * character.
 */
namespace telneno.KineChain
{
    #region GetSetLabelSymbolsCmd
    public class GetSetLabelSymbolsCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// The position goes to the high byte and the character to the low byte, each masked;
        /// position 2 and 'A' start as 0x0200 and 0x41 before masking.
        /// </summary>
        public GetSetLabelSymbolsCmd(ushort nSeat, bool bClear, bool bWrite, ushort nPosition, char sCharacter)
            : base(nSeat, EChainCommand.KC_SETGET_LABELSYMBOLS,
                (ushort)((bClear ? MessageConsts.KC_SETGET_LABELSYMBOLS_CLRBL : 0) | (bWrite ? MessageConsts.KC_SETGET_LABELSYMBOLS_WNRLBL : 0) | ((nPosition << 8) & MessageConsts.KC_SETGET_LABELSYMBOLS_POSITION_MASK) | (sCharacter & MessageConsts.KC_SETGET_LABELSYMBOLS_CHARACTER_MASK))
        )
        { }
        #endregion
    }
    #endregion
}
