/*
 * Takes the four raw words that KcInt16Parser reads and packs them into one value, stored as
 * WeightWave1 or WeightWave2 by the low bit of WaveSelection. The four raw fields are then
 * removed.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class GetSetWeightDetectWaveParser : KcInt16Parser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "WaveSelection",
            "WaveActivation",
            "WaveSlewRate",
            "WaveAmplitude"
        };


        //
        // Properties
        //
        protected override string[] Fields
        {
            get { return g_asField; }
        }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);


            int nWaveNumber = Convert.ToInt32(cFieldValue[g_asField[0]]) & 0b1;
            int nWaveActivation = Convert.ToInt32(cFieldValue[g_asField[1]]) & 0b1;
            // Precedence makes this ((raw / divisor) - 1) & 31. The divisor is 1 for the first
            // wave and 4 for the second. A raw rate of 8 on the second wave gives 1, and a raw
            // rate of 0 on the first wave wraps to 31.
            int nWaveSlewRate = Convert.ToInt32(cFieldValue[g_asField[2]]) / (nWaveNumber == 0 ? 1 : 4) - 1 & 0b11111;
            int nWaveAmplitude = Convert.ToInt32(cFieldValue[g_asField[3]]) / 4 & 0b11111111;

            // Amplitude fills bits 0–7, slew rate bits 8–12 and activation bit 13. Selection 1,
            // activation 1, slew rate 8 and amplitude 400 give 100 + 256 + 8192 = 8548 under
            // WeightWave2.
            cFieldValue[$"WeightWave{nWaveNumber + 1}"] = nWaveAmplitude + (nWaveSlewRate << 8) +
                                                          (nWaveActivation << 13);

            cFieldValue.Remove(g_asField[0]);
            cFieldValue.Remove(g_asField[1]);
            cFieldValue.Remove(g_asField[2]);
            cFieldValue.Remove(g_asField[3]);
        }
    }
}
