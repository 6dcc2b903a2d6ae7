/*
 * Decodes the response as two 32-bit integers, one per field, and skips the first integer when
 * only one field is named.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
	public abstract class KcInt32Parser : KcResponseParser
	{
		private const int NB_INT = 2;

		protected abstract string[] Fields { get; }

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			var oReader = new BinaryReader(new MemoryStream(oResponse.Data));

			if(Fields.Length < NB_INT)
			{
				for(int i = 0; i < NB_INT - Fields.Length; i++)
					oReader.ReadInt32();
			}

			foreach(var sField in Fields)
				cFieldValue[sField] = IPAddress.NetworkToHostOrder(oReader.ReadInt32());
		}
	}
}
