/*
 * Decodes version responses whose field layout depends on both the device type in data byte 0 and
 * the TxData of the command that made the request. Fill looks both up in a fixed table and records
 * the device type. It then maps data bytes 1 to 7 onto the table's seven names, skipping null
 * slots. Any combination missing from the table throws.
 */
using System.Collections.Generic;
using System.IO;

namespace telneno.KineChain
{
	public class KcVersionParser : KcResponseParser
	{
		/// <summary>
		/// The values match the device type byte found in data byte 0.
		/// </summary>
		public enum KcDeviceTypeId
		{
			Legacy				= 0,
			MfxTransmitter		= 1,
			KineChainAdapter	= 2,
			KineRemoteLcd		= 3,
			Acm2Master			= 4,
			Acm2Slave			= 5,
			KineChainIo			= 6,
			Acm2Io				= 7,
			NotUsed				= 8,
			Kcu					= 9,
			Acm2Act0			= 10,
			Acm2Act1			= 11,
			Acm2Act2			= 12,
			Acm2CoreTestSet		= 13,
			KineRemoteLed		= 14
		};

		public const string DEVICE_TYPE = "KineChainDeviceType";

		public static readonly string[] KCA = { "KineChainBootloaderVer", "KineChainHardVersion", "KineChainSoftVersion" };
		public static readonly string[] ACM2 = { "Acm2FpgaId", "Acm2BootloaderVer", "Acm2RemoteType", "Acm2EncoderTypeMask", "Acm2FpgaVer", "Acm2DspVer", "Acm2IoBootloaderVer", "Acm2IoHardwareVer", "Acm2IoProcSoftwareVer" };
		public static readonly string[] REMOTE = { "RemoteId", "RemoteBootloaderVer", "RemoteHwVer", "RemoteSwVer" };

		/// <summary>
		/// Each array needs seven entries, with slot i naming data byte i + 1. For KineRemoteLed
		/// with TxData 0x000A, byte 1 is RemoteId, byte 3 is RemoteBootloaderVer, byte 6 is
		/// RemoteHwVer and byte 7 is RemoteSwVer.
		/// </summary>
		private static readonly Dictionary<KcDeviceTypeId, Dictionary<ushort, string[]>> g_cSpecificField = new Dictionary<KcDeviceTypeId, Dictionary<ushort, string[]>>
		{
			{KcDeviceTypeId.Legacy, new Dictionary<ushort, string[]> {{ 0x0000, new string[] { null, null, null, REMOTE[2], REMOTE[3], KCA[1], KCA[2] }}}},
			{KcDeviceTypeId.MfxTransmitter, new Dictionary<ushort, string[]> {{ 0x0000, new string[] { null, null, null, REMOTE[2], REMOTE[3], KCA[1], KCA[2] }}}},
			{KcDeviceTypeId.KineChainAdapter, new Dictionary<ushort, string[]> {{ 0x0000, new string[] { REMOTE[0], REMOTE[1], KCA[0], REMOTE[2], REMOTE[3], KCA[1], KCA[2] }}}},
			{KcDeviceTypeId.Acm2Master, new Dictionary<ushort, string[]> {{ 0x0000, new string[] { null, ACM2[0], ACM2[1], ACM2[2], ACM2[3], ACM2[4], ACM2[5] }}}},
			{KcDeviceTypeId.Acm2Io, new Dictionary<ushort, string[]> {{ 0x0001, new string[] { null, null, ACM2[6], null, null, ACM2[7], ACM2[8] }}}},
			{KcDeviceTypeId.KineRemoteLed, new Dictionary<ushort, string[]> {{ 0x000A, new string[] { REMOTE[0], null, REMOTE[1], null, null, REMOTE[2], REMOTE[3] }}}},
		};

		protected override void Fill(KcResponse oResponse, IDictionary<string, object> cFieldValue, object[] aParameters)
		{
			// The associated command must be a KcCommand, because its TxData selects the layout.
			var nTxData = ((KcCommand)oResponse.AssociatedCommand).TxData;
			var oReader = new BinaryReader(new MemoryStream(oResponse.Data));
			var eDeviceype = (KcDeviceTypeId)System.Convert.ToInt32(oReader.ReadByte());

			// Types without a row, such as Kcu or Acm2Slave, throw here, as do unlisted TxData
			// values. A byte above 14 casts to an unnamed enum value and throws the same way.
			if(!g_cSpecificField.ContainsKey(eDeviceype) || !g_cSpecificField[eDeviceype].ContainsKey(nTxData))
				throw new System.Exception(string.Format("Version parsing failed: Device {0}, TxData {1} not found", (int)eDeviceype, nTxData));
			
			cFieldValue[DEVICE_TYPE] = eDeviceype;

			for(var nField = 0; nField < DATA_SIZE - 1; nField++)
			{
				var nValue = oReader.ReadByte();
				var sField = g_cSpecificField[eDeviceype][nTxData][nField];

				if(!string.IsNullOrEmpty(sField))
					cFieldValue[sField] = nValue;
			}
		}
	}
}
