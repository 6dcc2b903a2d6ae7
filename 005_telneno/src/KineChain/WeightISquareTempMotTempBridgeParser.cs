/*
 * Converts the bridge and motor temperature readings to scaled doubles and leaves I_Square and
 * Weight as read.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
	public class WeightISquareTempMotTempBridgeParser : KcInt16Parser
	{
		private static readonly string[] g_asField = { "BridgTemp", "MotTemp", "I_Square", "Weight" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			base.Fill(oResponse, cFieldValue, aParameters);

			// A raw zero stays the short 0 and is not converted; a raw 100 gives 20.887 here and
			// 11.129 for MotTemp.
			if((short)cFieldValue["BridgTemp"] != 0)
			{
				double nBridgTemp = (short)cFieldValue["BridgTemp"];
				cFieldValue["BridgTemp"] = (nBridgTemp * 0.12617) + 8.27;
			}
			if((short)cFieldValue["MotTemp"] != 0)
			{
				double nMotTemp =(short)cFieldValue["MotTemp"];
				cFieldValue["MotTemp"] = (nMotTemp * 0.1237) - 1.241;
			}
		}
	}
}
