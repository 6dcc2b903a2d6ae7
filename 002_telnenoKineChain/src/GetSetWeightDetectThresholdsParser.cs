/*
 * Converts between the two weight threshold words of a reply and one packed "WeightThresholds"
 * value. The second Transform unpacks such a value back into the two threshold fields.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class GetSetWeightDetectThresholdsParser : KcInt16Parser
    {
        #region Constructor

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        /// <summary>
        /// These are read from the last two reply words in this order, and Fill removes both after
        /// packing.
        /// </summary>
        private static readonly string[] g_asField = new[]
        {
            "ThresholdUnoccupied",
            "ThresholdOccupied",
        };
        #endregion
        #region Protected Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);
            int nThresholdOccupied = Convert.ToInt32(cFieldValue[g_asField[0]]);
            int nThresholdUnoccupied = Convert.ToInt32(cFieldValue[g_asField[1]]);

            // The "ThresholdOccupied" value is passed as the first argument and the
            // "ThresholdUnoccupied" value as the second.
            cFieldValue["WeightThresholds"] = Transform(nThresholdUnoccupied, nThresholdOccupied);

            cFieldValue.Remove(g_asField[0]);
            cFieldValue.Remove(g_asField[1]);
        }

        public static int Transform(int nOccupied, int nDeltaUnoccupied)
        {
            // Bits 0–6 hold (first − second)/8 and bits 7–15 hold first/8; 800 and 400 give 50 +
            // 100·128 = 12850.
            return ((short)((nOccupied - nDeltaUnoccupied) / 8) & 0x7f)
                   + ((short)(nOccupied / 8) << 7 & 0xff80);
        }

        public static void Transform(int nValue, IDictionary<string, object> cFieldValue)
        {
            // Reverses the packing: 12850 gives "ThresholdOccupied" 800 and "ThresholdUnoccupied"
            // 800 − 50·8 = 400, but anything below a step of 8 is lost.
            cFieldValue[g_asField[1]] = ((nValue & 0xff80) >> 7) * 8;
            cFieldValue[g_asField[0]] = Convert.ToInt32(cFieldValue[g_asField[1]]) - ((nValue & 0x7f) * 8);
        }
        #endregion
    }
}
