/*
 * Turns an 8-byte response into booleans. By default Fields[i] gets bit i, counted from the least
 * significant bit of the big-endian 64-bit value. When IndividualBits is false, the whole BitArray
 * is stored under the first name instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
    public abstract class KcBitParser : KcResponseParser
    {
        //
        // Properties
        //
        protected abstract string[] Fields { get; }


        /// <summary>
        /// Subclasses override this to false when they need all 64 bits together rather than one
        /// flag per field.
        /// </summary>
        protected virtual bool IndividualBits
        {
            get { return true; }
        }


        //
        // Methods
        //
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, Object[] aParameters)
        {
            BinaryReader oDataReader = new BinaryReader(new MemoryStream(oResponse.Data));

            // Array.Reverse puts the last data byte first, so BitArray index 0 lands on that
            // byte's lowest bit.
            byte[] abResult = oDataReader.ReadBytes(8);
            
            Array.Reverse(abResult);
            BitArray oBits = new BitArray(abResult);

            if (IndividualBits)
            {
                for (int i = 0; i < Fields.Length; i++)
                {
                    cFieldValue[Fields[i]] = oBits[i];
                }
            }
            else
            {
                cFieldValue[Fields[0]] = oBits;
            }
        }
    }
}
