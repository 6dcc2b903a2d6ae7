/*
 * Unpacks a status response whose bits and nibbles carry several seat settings. When the seat
 * decodes to chain 0, seat 0, only StreamMode, SeatDelay and SeatVolume are reported. Every byte
 * is still read in that case, so the later fields keep their positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using telneno.KineChain;
namespace telneno.KineChain
{
	public class PackedInfo1Parser : KcResponseParser
	{
		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			var oReader = new BinaryReader(new MemoryStream(oResponse.Data));

			var oSeat = new SeatNumber(oResponse.Seat);
			var bIs00 = oSeat.Chain == 0 && oSeat.Seat == 0;

			var cByte0 = new BitArray(oReader.ReadBytes(1));
			var cByte1 = new BitArray(oReader.ReadBytes(1));
			if(!bIs00)
			{
				cFieldValue["IsSeatOccupied"] = cByte1.Get(0);
				cFieldValue["IsSeatBypassed"] = cByte1.Get(1);

				// Byte 0 bit 0 supplies the high bit and byte 1 bit 2 the low bit, so set and
				// clear give 2.
				cFieldValue["DetectionMode"] = (cByte0.Get(0) ? 2 : 0) + (cByte1.Get(2) ? 1 : 0);

				cFieldValue["ServerWatchdog"] = cByte1.Get(3);

				var aByte1 = new byte[1];
				cByte1.CopyTo(aByte1, 0);
				cFieldValue["RemoteLedAttn"] = (aByte1[0] & 0xF0) >> 4;
			}

			// On a little-endian host byte 2 becomes the high byte, so bytes 0x03 0x21 give
			// StreamMode 3, EffectiveMode 2 and LocalMode 1.
			var nByte2to3 = IPAddress.NetworkToHostOrder(oReader.ReadInt16());
			cFieldValue["StreamMode"] = (nByte2to3 & 0x0F00) >> 8;
			if(!bIs00)
			{
				cFieldValue["EffectiveMode"] = (nByte2to3 & 0x00F0) >> 4;
				cFieldValue["LocalMode"] = (nByte2to3 & 0x000F);
			}
			var cByte4 = new BitArray(oReader.ReadBytes(1));
			if(!bIs00)
			{
				cFieldValue["ActStaLed"] = System.Convert.ToInt32(cByte4.Get(2)) + 2 * System.Convert.ToInt32(cByte4.Get(3));
				cFieldValue["ActFltLed"] = System.Convert.ToInt32(cByte4.Get(4)) + 2 * System.Convert.ToInt32(cByte4.Get(5));
			}
			cFieldValue["SeatDelay"] = oReader.ReadByte();
			if(!bIs00)
				cFieldValue["SeatSpectrum"] = oReader.ReadByte();
			else
				oReader.ReadByte();
			cFieldValue["SeatVolume"] = oReader.ReadByte();
		}
	}
}
