/*
 * Holds three parsers: one for position and speed with an optional 24-bit position, one for the
 * selected seat number, and one for vendor, product and version bytes.
 */
using System.Collections.Generic;

namespace telneno.KineChain
{
	public class PosSpeedParser : KcInt16Parser
	{
		private static readonly string[] g_asField = { "PositionMsb", "Speed", "Position" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			base.Fill(oResponse, cFieldValue, aParameters);

			// Exactly one boolean parameter is required. When it is true, the low byte of
			// PositionMsb becomes bits 16 to 23 of Position, sign-extended from bit 23, so 0xFF
			// and 0xFFFE give -2.
			if(aParameters == null || aParameters.Length != 1)
				throw new System.Exception("Missing parameters to parse Position/Speed response");
			
			if((bool)aParameters[0])
			{
				var nPosition = System.Convert.ToInt32(cFieldValue[Fields[2]]) & 0xFFFF; // the low word, without its sign
				var nMsb = System.Convert.ToInt32(cFieldValue[Fields[0]]) & 0xFF;
				cFieldValue[Fields[2]] = nPosition | nMsb << 16 | (((nMsb & 0x80) != 0) ? unchecked((int)0xFF000000) : 0);
			}
			cFieldValue.Remove(Fields[0]);
		}
	}

	public class SelectedSeatNbParser : KcInt16Parser
	{
		private static readonly string[] g_asField = { "SeatNumber" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}

	public class VerMajMinVendIdProdIdParser : KcByteParser
	{
		/// <summary>
		/// KcByteParser places these four fields in data bytes 4 to 7.
		/// </summary>
		private static readonly string[] g_asField = { "VendorID", "ProductID", "MajVersion", "MinVersion" };
		protected override string[] Fields
		{
			get { return g_asField; }
		}
	}
}
