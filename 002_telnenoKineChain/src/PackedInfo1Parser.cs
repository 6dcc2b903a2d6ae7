/*
 * Unpacks a packed seat status from the eight data bytes, in order: a streaming byte, a safety-key
 * byte, a big-endian 16-bit stream state, a LED byte, delay, spectrum and volume. The full layout
 * is always read. When the response's seat decodes to chain 0, seat 0, only StreamMode, SeatDelay
 * and SeatVolume are stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace telneno.KineChain
{
    public class PackedInfo1Parser : KcResponseParser
    {
        #region Overriden Methods
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            using (MemoryStream memoryStream = new MemoryStream(oResponse.Data))
            using (BinaryReader oReader = new BinaryReader(memoryStream))
            {
                SeatNumber oSeat = new SeatNumber(oResponse.Seat);
                // This check also decides which fields are stored further down, so master
                // responses carry fewer keys.
                bool bIsMaster = oSeat.Chain == 0 && oSeat.Seat == 0;

                // Safety + Streaming Key byte
                BitArray cGkStreaming = new BitArray(oReader.ReadBytes(1));
                BitArray cSafetyKey = new BitArray(oReader.ReadBytes(1));

                if (!bIsMaster)
                {
                    cFieldValue["IsSeatOccupied"] = cSafetyKey.Get(0);
                    cFieldValue["IsSeatBypassed"] = cSafetyKey.Get(1);
                    // The value combines two bits into 0–3: the streaming byte's bit 0 is worth 2
                    // and the safety byte's bit 2 is worth 1. For example, a set streaming bit
                    // with a clear key bit gives 2.
                    cFieldValue["DetectionMode"] = (cGkStreaming.Get(0) == false ? 0 : 2) + (cSafetyKey.Get(2) == false ? 0 : 1);
                    cFieldValue["ServerWatchdog"] = cSafetyKey.Get(3);
                    byte[] aBytes = new byte[1];
                    cSafetyKey.CopyTo(aBytes, 0);
                    // BitArray is copied back to a byte to take the upper nibble. For example,
                    // 0xA5 gives 10.
                    cFieldValue["RemoteLedAttn"] = (aBytes[0] & 0xF0) >> 4;
                }

                // Streaming Mode
                Int16 nStreamState = IPAddress.NetworkToHostOrder(oReader.ReadInt16());
                // Bits 8–11 of the stream state are used here. For example, 0x0312 gives
                // StreamMode 3, EffectiveMode 1 and LocalMode 2.
                cFieldValue["StreamMode"] = (nStreamState & 0x0F00) >> 8;
                if (!bIsMaster)
                {
                    cFieldValue["EffectiveMode"] = (nStreamState & 0x00F0) >> 4;
                    cFieldValue["LocalMode"] = (nStreamState & 0x000F);
                }

                // Led states
                BitArray cLedStates = new BitArray(oReader.ReadBytes(1));
                if (!bIsMaster)
                {
                    // Each LED uses two bits read as a 0–3 value, with the lower bit worth 1. For
                    // example, a LED byte of 0x0C gives ActStaLed 3.
                    cFieldValue["ActStaLed"] = Convert.ToInt32(cLedStates.Get(2)) + 2 * Convert.ToInt32(cLedStates.Get(3));
                    cFieldValue["ActFltLed"] = Convert.ToInt32(cLedStates.Get(4)) + 2 * Convert.ToInt32(cLedStates.Get(5));
                }

                // Delay and spectrum
                cFieldValue["SeatDelay"] = oReader.ReadByte();
                // The byte is read even for the master, so that SeatVolume still comes from the
                // last data byte.
                if (!bIsMaster)
                    cFieldValue["SeatSpectrum"] = oReader.ReadByte();
                else
                    oReader.ReadByte(); // Never used

                // Seat volume
                cFieldValue["SeatVolume"] = oReader.ReadByte();
            }
        }
        #endregion
    }
}
