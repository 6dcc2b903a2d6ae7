/*
 * With a wave number, the data word is 0x8000, plus 0x4000 for the secondary wave, plus the
 * number, so secondary wave 5 gives 0xC005. Without a wave number, only the 0x4000 selector can be
 * set.
 */
namespace telneno.KineChain
{
    public class SetWeightDetectWaveCmd : KcCommand
    {
        //
        // Methods
        //
        public SetWeightDetectWaveCmd(ushort nSeat, bool bPrimaryWave, int? nWave) :
                                      base(nSeat, EChainCommand.KC_GETSET_WEIGHTDETECT_WAVE,
                                           (ushort)(nWave.HasValue ? 0x8000 +
                                                    (bPrimaryWave ? 0x0000 : 0x4000) + nWave.Value : bPrimaryWave? 0x0000 : 0x4000 ))
        {
        }
    }
}
