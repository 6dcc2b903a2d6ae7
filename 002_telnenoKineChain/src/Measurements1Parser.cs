/*
 * Reads one raw measurement word and converts it with a formula chosen by the device type passed
 * as the only parameter.
 */
using System;
using System.Collections.Generic;

namespace telneno.KineChain
{
    public class Measurements1Parser : KcInt16Parser
    {
        #region Fields

        /// <summary>
        /// With one name, KcInt16Parser reads only the last reply word.
        /// </summary>
        private static readonly string[] g_asField = new[]
        {
            "48vBus"
        };

        protected override string[] Fields
        {
            get { return g_asField; }
        }

        #endregion
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            // The raw short is already in the dictionary when either check below throws.
            base.Fill(oResponse, cFieldValue, aParameters);

            // Callers must pass exactly one parameter, a KcVersionParser.KcDeviceTypeId.
            if (aParameters == null || aParameters.Length != 1)
            {
                throw new Exception("Missing parameters to parse Measurements1 response");
            }

            KcVersionParser.KcDeviceTypeId nAcmType = (KcVersionParser.KcDeviceTypeId)aParameters[0];
            switch (nAcmType)
            {
                case KcVersionParser.KcDeviceTypeId.Legacy:
                case KcVersionParser.KcDeviceTypeId.KineChainAdapter:
                    // Only the low 12 bits are used, giving 0 to 4095; raw 1000 becomes 59.8361 −
                    // 13.6564 = 46.1797.
                    double dAcmI = (short)cFieldValue[g_asField[0]] & 0xfff;
                    cFieldValue[g_asField[0]] = -0.0136564 * dAcmI + 59.8361;
                    break;

                case KcVersionParser.KcDeviceTypeId.Acm2Master:
                case KcVersionParser.KcDeviceTypeId.Acm2Slave:
                    double dAcm2I = (short)cFieldValue[g_asField[0]] & 0xfff;
                    // Raw 3276 becomes 3276/65.52 + 0.7 = 50.7.
                    cFieldValue[g_asField[0]] = dAcm2I / 65.52 + 0.7;
                    break;

                default:
                    // Any other device type throws and leaves the raw value stored.
                    throw new Exception(string.Format("Unknown conversion for device type {0}", (int)nAcmType));
            }
        }

        #endregion
    }
}
