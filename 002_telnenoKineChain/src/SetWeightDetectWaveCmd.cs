/*
 * Encodes a weight-detect wave request that reads or writes the primary or secondary wave.
 */
namespace telneno.KineChain
{
    #region SetWeightDetectWaveCmd
    public class SetWeightDetectWaveCmd : KcCommand
    {
        #region Constructor
        /// <summary>
        /// Bit 14 selects the secondary wave and bit 15 marks a write; writing 9316 to the
        /// secondary wave gives 0xC000 + 0x2464 = 0xE464.
        /// </summary>
        public SetWeightDetectWaveCmd(ushort nSeat, bool bPrimaryWave, int? nWave)
            : base(nSeat, EChainCommand.KC_GETSET_WEIGHTDETECT_WAVE,
                (ushort) (nWave == null  ?
                ((bPrimaryWave ? 0x0000 : 0x4000)) : (0x8000 + (bPrimaryWave ? 0x0000 : 0x4000) + nWave))
        )
        { }
        #endregion
    }
    #endregion
}
