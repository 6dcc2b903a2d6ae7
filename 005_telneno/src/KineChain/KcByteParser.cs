/*
 * Stores one byte per named field, aligned to the end of the eight-byte response.
 */
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
	public abstract class KcByteParser : KcResponseParser
	{
		protected abstract string[] Fields { get; }

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			var oReader = new BinaryReader(new MemoryStream(oResponse.Data));

			// With three fields, bytes 0 to 4 are skipped and bytes 5 to 7 are read.
			if(Fields.Length < DATA_SIZE)
				oReader.ReadBytes(DATA_SIZE - Fields.Length);

			foreach(var sField in Fields)
				cFieldValue[sField] = (byte)oReader.ReadByte();
		}
	}
}
