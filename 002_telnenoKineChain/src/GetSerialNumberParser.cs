/*
 * Reads an 8-byte serial number through KcStringParser and names it after the targeted device
 * type. Any result holding bytes other than digits, dashes or zero is rejected with a hex dump of
 * the bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace telneno.KineChain
{
    /// <summary>
    /// Serial number response parser
    /// </summary>
    public class GetSerialNumberParser : KcStringParser
    {
        #region Fields

        /// <summary>
        /// Every accepted device type maps to "Acm", so all of them produce the key "AcmSerial".
        /// </summary>
        private static readonly IDictionary<DeviceTargetedCmd.EDeviceType, string> g_cFieldName = 
            new Dictionary<DeviceTargetedCmd.EDeviceType, string>
        {
            { DeviceTargetedCmd.EDeviceType.Acm, "Acm" },
            { DeviceTargetedCmd.EDeviceType.Acm2, "Acm" },
            { DeviceTargetedCmd.EDeviceType.Scorpion, "Acm" },
            { DeviceTargetedCmd.EDeviceType.AcmC2000, "Acm" },
        };

        #endregion
        #region Protected Methods

        protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
        {
            base.Fill(oResponse, cFieldValue, aParameters);

            // Every entry in the dictionary is cast to char[] and checked, not only the one just
            // added.
            foreach (KeyValuePair<string, object> cField in cFieldValue)
            {
                char[] aChars = (char[])cField.Value;
                // Only the first Length characters are checked, while the dump below covers the
                // whole array.
                for (int nChar = 0; nChar < Length; nChar++)
                {
                    if ((aChars[nChar] < '0' || aChars[nChar] > '9') && aChars[nChar] != '\0' && aChars[nChar] != '-')
                    {
                        // Valid values are between 30 and 39, or 0 when we fill in the array.
                        // No need to try to parse the data, we can throw an exception such
                        // our driver knows its unable to retrieve a valid serial number
                        StringBuilder oData = new StringBuilder();
                        foreach (char nByte in aChars)
                        {
                            // Each char becomes two hex digits followed by a dash, so '1', '2',
                            // 'A' give "31-32-41-".
                            oData.AppendFormat("{0:X2}-", (int)nByte);
                        }
                        // Drops the trailing dash, which turns the example into "31-32-41".
                        oData.Remove(oData.Length - 1, 1);

                        throw new Exception(string.Format("{0} is not a valid serial number", oData));
                    }
                }
            }
        }

        protected override string GetFieldName(KcResponse oResponse)
        {
            // The request's TxData is read as the device type. The base Fill calls this before
            // reading any byte, so an unmapped type such as Hub throws first.
            ushort nTargetDevice = ((KcCommand) oResponse.AssociatedCommand).TxData;
            DeviceTargetedCmd.EDeviceType oTargetDevice =
                (DeviceTargetedCmd.EDeviceType) nTargetDevice;

            if (!g_cFieldName.ContainsKey(oTargetDevice))
            {
                throw new Exception(string.Format("Unknown serial number target type ({0})", nTargetDevice));
            }

            // For Acm, Acm2, Scorpion or AcmC2000 this returns "AcmSerial".
            return string.Format("{0}Serial", g_cFieldName[oTargetDevice]);
        }
        #endregion
    }
}
