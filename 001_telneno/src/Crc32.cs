using System;

namespace telneno
{
    /// <summary>
    /// CRC-32 Computation
    /// Extracted from https://docs.oracle.com/cd/B10500_01/network.920/a96582/crc.htm
    ///           and https://introcs.cs.princeton.edu/java/61data/CRC32.java.html
    /// </summary>
    public class Crc32
    {
        private const int TABLE_SIZE = 256;

        //Pre-Computed Table
        private readonly UInt32[] m_anTable;

        public Crc32(UInt32 nPoly) { m_anTable = GenerateTable(nPoly); }

        public UInt32 Compute(byte[] ayData, int nStartingDataPos, int nDataSize, UInt32 nStartingValue = 0)
        {
            if (ayData == null) { throw new ArgumentNullException(nameof(ayData)); }
            
            var crc = nStartingValue ^ 0xffffffff;
          
            for (int i = nStartingDataPos; i < nStartingDataPos + nDataSize; i++)
            {
                crc = m_anTable[(crc ^ ayData[i]) & 0xff] ^ (crc >> 8);
            }

            return crc ^ 0xffffffff;
        }

        //The Table is in fact an array CRC-32 computation call, which having a constant polynomial can have it result pre-calculated.
        //It is an option not to compute the calls since it will have constant results every time. By looking the result in the 
        //assembled table you replace the use of the polynomial computation that could be really heavy
        private static UInt32[] GenerateTable(UInt32 nPoly)
        {
            var nCrcTable = new UInt32[TABLE_SIZE];

            for (UInt32 i = 0; i < TABLE_SIZE; i++)
            {
                var crc = i;
                for (var j = 0; j < 8; j++) { crc = (crc & 1) != 0 ? nPoly ^ (crc >> 1) : crc >> 1; }
                nCrcTable[i] = crc;
            }

            return nCrcTable;
        }
    }
}
