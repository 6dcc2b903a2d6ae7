/*
 * Encodes a volume reset read as 0, or a write as 0x0008 plus the mode.
 */
namespace telneno.KineChain
{
    #region ResetVolumeCmd
    public class ResetVolumeCmd : KcCommand
    {
        /// <summary>
        /// Mode 2 gives 0x000A, while a mode that already sets bit 3 carries into higher bits.
        /// </summary>
        public ResetVolumeCmd(ushort nSeat, bool bRead, ushort nMode) : base(
                nSeat, EChainCommand.KC_RESET_VOLUME,
                (ushort)(bRead ? 0x0000 : (0x0008 + nMode))
        )
        { }
    }
    #endregion
}
