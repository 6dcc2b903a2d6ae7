/*
 * Packs a label character operation into the data word. Bit 15 clears, bit 14 writes, bits 8 to 10
 * hold the position (masked to 0–7), and the low byte holds the character. For example, writing
 * 'A' (0x41) at position 2 gives 0x4000 + 0x0200 + 0x41 = 0x4241.
 */
namespace telneno.KineChain
{
    public class GetSetLabelSymbolsCmd : KcCommand
    {
        //
        // Methods
        //
        public GetSetLabelSymbolsCmd(ushort nSeat, bool bClear, bool bWrite, ushort nPosition, char sCharacter) :
                                     base(nSeat, EChainCommand.KC_SETGET_LABELSYMBOLS, (ushort)((bClear ? (1 << 15) : 0) +
                                                                                       (bWrite ? (1 << 14) : 0) +
                                                                                       ((nPosition << 8) & (0x7 << 8)) +
                                                                                       (sCharacter & 0xFF)))
        {
        }
    }
}
