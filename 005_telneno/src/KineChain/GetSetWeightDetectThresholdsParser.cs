/*
 * Reads two thresholds from the last two words of the response. Transform then packs them into one
 * "WeightThresholds" value, in steps of 8 units, and the raw fields are removed. The static
 * overload reverses the packing back into the two raw field names.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class GetSetWeightDetectThresholdsParser : KcInt16Parser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "ThresholdUnoccupied",
            "ThresholdOccupied"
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

            int nUnoccupied = Convert.ToInt32(cFieldValue[g_asField[0]]);
            int nOccupied = Convert.ToInt32(cFieldValue[g_asField[1]]);

            cFieldValue["WeightThresholds"] = Transform(nOccupied, nUnoccupied);

            cFieldValue.Remove(g_asField[0]);
            cFieldValue.Remove(g_asField[1]);
        }


        //
        // Methods
        //
        public static int Transform(int nOccupied, int nDeltaUnoccupied)
        {
            // The low 7 bits hold (occupied - unoccupied) / 8, and bits 7–15 hold occupied / 8.
            // Occupied 800 and unoccupied 720 give 10 + (100 << 7) = 12810. Division truncates,
            // and a difference above 1016 loses its high bits.
            return ((short)((nOccupied - nDeltaUnoccupied) / 8) & 0x7F) +
                   ((short)(nOccupied / 8) << 7 & 0xFF80);
        }


        public static void Transform(int nValue, IDictionary<string, object> cFieldValue)
        {
            // Unpacking 12810 gives occupied (12810 >> 7) * 8 = 800 and unoccupied 800 - 10 * 8 =
            // 720.
            cFieldValue[g_asField[1]] = ((nValue & 0xFF80) >> 7) * 8;
            cFieldValue[g_asField[0]] = Convert.ToInt32(cFieldValue[g_asField[1]]) - (nValue & 0x7F) * 8;
        }
    }
}
