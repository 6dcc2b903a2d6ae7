/*
 * Maps chosen bit positions of an 8-byte response to named boolean fields. The bytes are reversed
 * before they go into BitArray. Because of that, index 0 is the least significant bit of the last
 * data byte, so the positions count up from the low end of the big-endian 64-bit value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    public abstract class KcBitIndexedParser : KcResponseParser
    {
        //
        // Properties
        //
        protected abstract Dictionary<int, string> Fields { get; }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, Object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            byte[] abResult = oDataReader.ReadBytes(8);
            
            Array.Reverse(abResult);
            BitArray oBits = new BitArray(abResult);

            foreach (var keyvalue in Fields)
            {
                // Each entry stores a bool under its name. Bits that are not listed in Fields are
                // ignored.
                cFieldValue[keyvalue.Value] = oBits[keyvalue.Key];
            }
        }
    }
}
