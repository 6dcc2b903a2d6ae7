/*
 * Folds the four weight-detect wave words into one packed value. The value is stored under
 * "WeightWave1" or "WeightWave2", chosen by the wave selection bit.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class GetSetWeightDetectWaveParser : KcInt16Parser
    {
        #region Constructor

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        private static readonly string[] g_asField = new[]
        {
            "WaveSelection",
            "WaveActivation",
            "WaveSlewRate",
            "WaveAmplitude"
        };
        #endregion
        #region Protected Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);
            int nWaveSelection = Convert.ToInt32(cFieldValue[g_asField[0]]) & 1;
            int nWaveActivation = Convert.ToInt32(cFieldValue[g_asField[1]]) & 1;
            // The slew rate is divided by 4 for wave 2, then 1 is subtracted and five bits are
            // kept; a raw 0 for wave 1 wraps to 31.
            int nSlewRate = (Convert.ToInt32(cFieldValue[g_asField[2]]) / (nWaveSelection == 0 ? 1 : 4))- 1 & 0x1f;
            int nWaveAmplitude = Convert.ToInt32(cFieldValue[g_asField[3]]) / 4 & 0xff;

            // Amplitude sits in bits 0–7, slew in bits 8–12 and activation in bit 13. Wave 2,
            // active, with slew 20 and amplitude 400 gives 100 + 4·256 + 8192 = 9316 under
            // "WeightWave2".
            cFieldValue[string.Format("WeightWave{0}", nWaveSelection + 1)] =
                nWaveAmplitude + (nSlewRate << 8) + (nWaveActivation << 13);

            // The raw fields are removed so only the packed value remains.
            cFieldValue.Remove(g_asField[0]);
            cFieldValue.Remove(g_asField[1]);
            cFieldValue.Remove(g_asField[2]);
            cFieldValue.Remove(g_asField[3]);
        }
        #endregion
    }
}
