/*
 * Reads the last 16-bit word as "48vBus" and replaces it with a converted double. The formula is
 * chosen by the device family passed as the single parameter. The raw value is cut to its low 12
 * bits first. For a raw value of 1000, Legacy and KineChainAdapter give about 46.18, and the Acm2
 * families give about 15.96.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class Measurements1Parser : KcInt16Parser
    {
        //
        // Constants
        //
        private static readonly string[] g_asField =
        {
            "48vBus"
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

            // The raw short is already stored under "48vBus" before this check. If it throws, that
            // entry stays unconverted in the dictionary.
            if (aParameters == null || aParameters.Length != 1)
            {
                throw new Exception("Missing parameters to parse Measurements1 response");
            }

            KcVersionParser.KcDeviceTypeId eFamily = (KcVersionParser.KcDeviceTypeId)aParameters[0];

            switch (eFamily)
            {
                case KcVersionParser.KcDeviceTypeId.Legacy:
                case KcVersionParser.KcDeviceTypeId.KineChainAdapter:
                {
                    // The unboxing cast works because KcInt16Parser stores the value as a short.
                    double nValue = (short)cFieldValue[g_asField[0]] & 0xFFF;
                    cFieldValue[g_asField[0]] = -0.0136564 * nValue + 59.8361;
                }
                    break;
                case KcVersionParser.KcDeviceTypeId.Acm2Master:
                case KcVersionParser.KcDeviceTypeId.Acm2Slave:
                {
                    double nValue = (short)cFieldValue[g_asField[0]] & 0xFFF;
                    cFieldValue[g_asField[0]] = nValue / 65.52 + 0.7;
                }
                    break;
                default:
                    // Any family not listed fails instead of returning a raw value.
                    throw new Exception($"Unknown conversion for device type {(int)eFamily}");
            }
        }
    }
}
