/*
 * Converts four 16-bit readings into scaled doubles, replacing each raw entry in place; the
 * unboxing casts require the base to have stored the values as shorts.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
	public class VoltHvLvLviCurParser : KcInt16Parser
	{
		private static readonly string[] g_asField = { "Current", "LVRail1", "LVRail", "HVRail" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			base.Fill(oResponse, cFieldValue, aParameters);

			// A raw HVRail of 1000 becomes 13.245.
			double nHVRail = (short)cFieldValue["HVRail"];
			cFieldValue["HVRail"] = nHVRail * 0.013245;
			double nLVRail = (short)cFieldValue["LVRail"];
			cFieldValue["LVRail"] = nLVRail * 0.03418;
			double nLVRail1 = (short)cFieldValue["LVRail1"];
			cFieldValue["LVRail1"] = nLVRail1 * 0.03418;
			// Current uses its own factor, so a raw 1000 gives about 0.766.
			double nCurrent = (short)cFieldValue["Current"];
			cFieldValue["Current"] = nCurrent * 0.0007655854859;
		}
	}
}
