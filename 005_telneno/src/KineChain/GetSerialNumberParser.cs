/*
 * Reads a serial number as characters through KcStringParser, under a name chosen from the
 * command's target device. It then rejects the result unless every character is a digit or NUL.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace telneno.KineChain
{
    public class GetSerialNumberParser : KcStringParser
    {
        //
        // Properties
        //
        private static readonly IDictionary<DeviceTargetedCmd.EDeviceType, string> g_cFieldName =
        new Dictionary<DeviceTargetedCmd.EDeviceType, string>
        {
            {DeviceTargetedCmd.EDeviceType.Acm, "Acm"},
            {DeviceTargetedCmd.EDeviceType.Acm2, "Acm"}
        };

        /// <summary>
        /// The base class has already stored the char[] under the name from GetFieldName. This
        /// method only checks it and never changes it.
        /// </summary>
        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);

            foreach (KeyValuePair<string, object> fieldvalue in cFieldValue)
            {
                char[] achSerial = (char[])fieldvalue.Value;

                for (int nIndex = 0; nIndex < Length; nIndex++)
                {
                    // NUL is allowed, so a serial shorter than Length can be padded with zeros.
                    if ((achSerial[nIndex] < '0' || achSerial[nIndex] > '9') && achSerial[nIndex] != 0)
                    {
                        StringBuilder oHex = new StringBuilder();
                        foreach (char item in achSerial)
                        {
                            // On failure, every character is shown as two hex digits joined by
                            // dashes, for example 31-32-41.
                            oHex.AppendFormat("{0:X2}-", (int)item);
                        }
                        // Removes the dash left after the last byte.
                        oHex.Remove(oHex.Length - 1, 1);
                        throw new Exception($"{oHex} is not a valid serial number");
                    }
                }
            }
        }


        protected override String GetFieldName(KcResponse oResponse)
        {
            // The associated command's TxData is treated as the DeviceTargetedCmd device type
            // value.
            ushort nTargetType = ((KcCommand)oResponse.AssociatedCommand).TxData;

            DeviceTargetedCmd.EDeviceType eTargetType = (DeviceTargetedCmd.EDeviceType)nTargetType;

            if (!g_cFieldName.ContainsKey(eTargetType))
            {
                throw new Exception($"Unknown serial number target type ({nTargetType})");
            }

            return $"{g_cFieldName[eTargetType]}Serial";
        }
    }
}
