/*
 * Decodes a fault and status response for two actuators into boolean flags whose names end in the
 * actuator letter, such as OverSpeed05B. Fill reads the eight bytes strictly in sequence: the B
 * fault register, the B status register, the A fault register and then the A status register, two
 * bytes each. The call order therefore has to match the data layout. The fault helpers share a
 * running name index, so one register's sixteen bits map onto the sixteen fault names.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
	public class FaultStatusActABParser : KcResponseParser
	{
		private static readonly string[] g_asFaultField = { "LV_UnderVolt10", "HV_OverVolt09", "HV_UnderVolt08", "Travel07",
															"OverPos06", "OverSpeed05", "OverCurrent04", "OverWeight03", 
															"HardFaultKC18", "FailBrdgTemp17", "FailMotTemp16", "TimeOut15", 
															"BrdgOverTemp14", "MotOverTemp13", "FailEncoder12", "FailHall11"};

		private static readonly string[] g_asStatusField = { "NoComplete", "HardFaultKL21", "SoftFault02", "CommandOverRun22", 
															 "FailState23", "TempFault01", "AcmCommFault19" };

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			var oReader = new BinaryReader(new MemoryStream(oResponse.Data));

			ReadFaultRegister(oReader, cFieldValue, "B");
			ReadStatusRegister(oReader, cFieldValue, "B");
			ReadFaultRegister(oReader, cFieldValue, "A");
			ReadStatusRegister(oReader, cFieldValue, "A");
		}

		private void ReadStatusRegister(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator)
		{
			// The first status byte is skipped; only bits 0 to 6 of the second byte are named, and
			// bit 7 is ignored.
			oReader.ReadByte();

			var cBitArray = new BitArray(oReader.ReadBytes(1));

			for(int i = 0; i < g_asStatusField.Length; i++)
				cFieldValue[BuildName(g_asStatusField[i], sActuator)] = cBitArray.Get(i);
		}

		private void ReadFaultRegister(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator)
		{
			int nFieldIndex = 0;

			ReadFaultByte(oReader, cFieldValue, sActuator, ref nFieldIndex);
			ReadFaultByte(oReader, cFieldValue, sActuator, ref nFieldIndex);
		}

		private void ReadFaultByte(BinaryReader oReader, IDictionary<string, object> cFieldValue, string sActuator, ref int nFieldIndex)
		{
			var cBitArray = new BitArray(oReader.ReadBytes(1));

			// The index is passed by ref, so the second byte resumes at name 8; for example, its
			// bit 0 becomes HardFaultKC18.
			for(int i = 0; i < cBitArray.Length && nFieldIndex < g_asFaultField.Length; i++)
			{
				cFieldValue[BuildName(g_asFaultField[nFieldIndex], sActuator)] = cBitArray.Get(i);
				nFieldIndex++;
			}
		}

		private string BuildName(string sFieldName, string sActuator)
		{
			return sFieldName + sActuator;
		}
	}
}
