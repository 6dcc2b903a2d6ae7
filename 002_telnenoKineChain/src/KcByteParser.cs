/*
 * Turns a fixed eight-byte response into named byte values. Each subclass supplies only its
 * ordered name list. Fill is reached after the base class has checked that the data is exactly
 * eight bytes long.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    public abstract class KcByteParser : KcResponseParser
    {
        protected abstract string[] Fields { get; }

        #region Overriden Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream memoryStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(memoryStream))
            {
                // Extract field until end of fields or end of data
                if (Fields.Length < DATA_SIZE) // Skip empty bytes
                    oReader.ReadBytes(DATA_SIZE - Fields.Length);

                // Each name takes the next byte in turn, so the names line up with the last bytes
                // of the data. With more than eight names, ReadByte would run past the data and
                // throw EndOfStreamException.
                foreach(string sField in Fields)
                    cFieldValue[sField] = oReader.ReadByte();
            }
        }
        #endregion
    }
}
