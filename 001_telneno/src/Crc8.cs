using System;

namespace telneno
{
    // http://srecord.sourceforge.net/crc16-ccitt.html
    // http://ww1.microchip.com/downloads/en/AppNotes/01182A.pdf
    public class Crc8
    {
        private const int TABLE_SIZE = 256;

        //Pre-Computed Table
        private readonly byte[] m_ayTable;

        public enum EPoly
        {
            CRC8 = 0xD5,
            CRC8_CCITT = 0x07,
            CRC8_DALLAS_MAXIM = 0x31,
            CRC8_SAE_J1850 = 0x1D,
            CRC8_WCDMA = 0x9B,
            CRC8_KineTone = 0x19
        };
        
        public Crc8(EPoly ePoly)
        {
            m_ayTable = GenerateTable(ePoly);
        }
 
        public byte Compute(byte[] ayData, byte yStartingValue = 0x00)
        {
            if (ayData == null) { throw new ArgumentNullException(nameof(ayData)); }

            byte yCrc = yStartingValue;
            foreach(byte bytData in ayData) { yCrc = m_ayTable[yCrc ^ bytData]; }

            return yCrc;
        }

        //The Table is in fact an array CRC-8 computation loop, which having a constant polynomial can have it result pre-calculated.
        //It is an option not to compute the loop since it will have constant results every time. By looking the result in the 
        //assembled table you replace the use of the polynomial computation that could be really heavy
        private static byte[] GenerateTable(EPoly ePoly)
        {
            var ayCrcTable = new byte[TABLE_SIZE];
            for (int nByte = 0; nByte < ayCrcTable.Length; nByte++)
            {
                int nCrcValue = nByte;
                for (int i = 0; i < 8; i++)
                {
                    if ((nCrcValue & 0x80) != 0) { nCrcValue = (nCrcValue << 1) ^ (int)ePoly; }
                    else { nCrcValue <<= 1; }
                }

                ayCrcTable[nByte] = (byte)nCrcValue;
            }
            return ayCrcTable;
        }
    }
}
