/*
 * Encodes a default volume read as 0, or a write as the set flag plus the volume.
 */
namespace telneno.KineChain
{
    #region GetSetDefaultVolumeCmd
    public class GetSetDefaultVolumeCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// When bRead is false, nVolume must have a value; null makes the nullable cast throw
        /// InvalidOperationException.
        /// </summary>
        public GetSetDefaultVolumeCmd(ushort nSeat, bool bRead, ushort? nVolume)
            : base(nSeat, EChainCommand.KC_GETSET_DEFAULTVOLUME,
                (ushort)(bRead ? 0 : (MessageConsts.KC_SET_DEFAULTVOLUME + nVolume))
        )
        { }
        #endregion
    }
    #endregion
}
