/*
 * The packet index is multiplied by 8 and placed in the high byte, so index 2 sends 0x1000.
 */
namespace telneno.KineChain
{
    public class GetStreamTitleCmd : KcCommand
    {
        //
        // Methods
        //
        public GetStreamTitleCmd(ushort nSeat, ushort nPacketIndex) :
                                 base(nSeat, EChainCommand.KC_GET_STREAM_TITLE, (ushort)((nPacketIndex * 8) << 8))
        {
        }
    }
}
