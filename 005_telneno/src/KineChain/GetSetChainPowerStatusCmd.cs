/*
 * Packs a chain power read or write into one data word. A write with no chain sets bit 15
 * (0x8000). A write for chain 3 sets bit 14 plus the chain in the low nibble, giving 0x4003. A
 * read sends only the chain nibble, or 0 when no chain is given.
 */
namespace telneno.KineChain
{
    public class GetSetChainPowerStatusCmd : KcCommand
    {
        //
        // Methods
        //
        public GetSetChainPowerStatusCmd(ushort nSeat, bool bReadOnly, ushort? nChain) :
                                         base(nSeat, EChainCommand.KC_SETGET_CHAIN_POWER_STATUS,
                                              (ushort)((!bReadOnly && !nChain.HasValue ? (ushort)(1 << 15) : (ushort)0) +
                                              (!bReadOnly && nChain.HasValue ? (ushort)(1 << 14) : (ushort)0) +
                                              (nChain.HasValue ? (ushort)(nChain.Value & 0x0000000F) : (ushort)0)))
        {
        }
    }
}
