using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    public class FaultStatusActABParser : KcResponseParser
    {
        #region Overriden Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream memoryStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(memoryStream))
            {
                ReadFaultRegister(oReader, cFieldValue, "B");
                ReadStatusRegister(oReader, cFieldValue, "B");
                ReadFaultRegister(oReader, cFieldValue, "A");
                ReadStatusRegister(oReader, cFieldValue, "A");
            }
        }
        #endregion

        #region Method(s)
        private void ReadStatusRegister(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator)
        {
            oReader.ReadByte();
            BitArray oFaultRegister = new BitArray(oReader.ReadBytes(1));
            for (int i = 0; i < g_asStatusField.Length; i++)
                cFieldValue[BuildName(g_asStatusField[i], sActuator)] = oFaultRegister.Get(i);
        }

        /// <summary>
        /// Read the fault register of specific actuator.
        /// </summary>
        /// <param name="oReader">Reader on which get the actuator register value.</param>
        /// <param name="cFieldValue">Dictionnary to which we need to fill the values of the two registers.</param>
        /// <param name="sActuator">Actuator to parse("A" or "B").</param>
        private void ReadFaultRegister(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator)
        {
            int nFieldIndex = 0;
            ReadFaultByte(oReader, cFieldValue, sActuator, ref nFieldIndex); // Read msb register (nth bit if only nth fault are reported)
            ReadFaultByte(oReader, cFieldValue, sActuator, ref nFieldIndex); // Read lsb register (nth bit if only nth fault are reported)
        }

        /// <summary>
        /// Parse a register.
        /// </summary>
        private void ReadFaultByte(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator, ref int nFieldIndex)
        {
            BitArray oFaultRegister = new BitArray(oReader.ReadBytes(1));
            for (int i = 0; i < oFaultRegister.Length && nFieldIndex < g_asFaultField.Length; i++)
            {
                cFieldValue[BuildName(g_asFaultField[nFieldIndex], sActuator)] = oFaultRegister.Get(i);
                nFieldIndex++;
            }
        }

        /// <summary>
        /// Get Fault Name.
        /// </summary>
        private string BuildName(string sFieldName, string sActuator)
        {
            return sFieldName + sActuator;
        }
        #endregion

        #region Data member(s)

        /// <summary>
        /// List of fields.
        /// </summary>
        private static readonly string[] g_asFaultField = new string[]
        {
            "LV_UnderVolt10", "HV_OverVolt09", "HV_UnderVolt08", "Travel07", "OverPos06", "OverSpeed05", "OverCurrent04", "OverWeight03", "HardFaultKC18", "FailBrdgTemp17", 
            "FailMotTemp16", "TimeOut15", "BrdgOverTemp14", "MotOverTemp13", "FailEncoder12", "FailHall11"
        };

        private static readonly string[] g_asStatusField = new string[]
        {
            "NoComplete", "HardFaultKL21", "SoftFault02", "CommandOverRun22", "FailState23", "TempFault01", "AcmCommFault19"
        };

        #endregion
    }
}
