/*
 * Reads send 0. Writes send 0x08 plus the mode, so mode 2 gives 0x0A.
 */
namespace telneno.KineChain
{
    public class ResetVolumeCmd : KcCommand
    {
        //
        // Methods
        //
        public ResetVolumeCmd(ushort nSeat, bool bRead, ushort nMode) :
                              base(nSeat, EChainCommand.KC_RESET_VOLUME, (ushort)(bRead ? 0 : 0x08 + nMode))
        {
        }
    }
}
