/*
 * Reads send 0. Writes send 0x8000 plus the volume, so volume 20 gives 0x8014. A write needs
 * nVolume to be set.
 */
namespace telneno.KineChain
{
    public class GetSetDefaultVolumeCmd : KcCommand
    {
        //
        // Methods
        //
        public GetSetDefaultVolumeCmd(ushort nSeat, bool bRead, ushort? nVolume) :
                                      base(nSeat, EChainCommand.KC_GETSET_DEFAULTVOLUME, (ushort)(bRead ? 0 : (0x8000 + nVolume.Value)))
        {
        }
    }
}
