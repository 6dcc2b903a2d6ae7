/*
 * Describes one communication unit and the devices reported behind it. AddKcUsbHostDevice and
 * AddConnectedAcmDevice translate each KineChain device type through DEVICE_TYPE_CONVERT and file
 * the seat address under the resulting DeviceType in m_cConnectedDevices. ACM additions also build
 * ConfigDeviceInfo groups in m_cConfigDevices: a master starts a group, and a later slave with a
 * higher address joins the most recent group. Call order therefore matters. UnitStatus turns an
 * up-to-date status into Outdated when any actuator in the groups is incoherent, and GetStatusName
 * maps the result to display text.
 */
using telneno.KineChain;
using System.Collections.Generic;

namespace telneno.SystemConfigApp
{
    public class CommUnitInfo
    {
        /// <summary>
        /// Groups a master device with the slaves appended after it. m_bCanBeConfigured is false
        /// only for groups started by a Kca device.
        /// </summary>
        public class ConfigDeviceInfo
        {
            public Acm m_oMaster;

            public bool m_bCanBeConfigured;
            /// <summary>
            /// Nullable. A null mask on either side of the slave merge in AddConnectedAcmDevice
            /// makes the combined mask null.
            /// </summary>
            public int? m_nEncoderMask;
            public List<Acm> m_cSlaves;
            public ConfigDeviceInfo(Acm oMaster, bool bCanBeConfigured, int? nEncoderMask)
            {
                m_oMaster = oMaster;
                m_bCanBeConfigured = bCanBeConfigured;
                m_nEncoderMask = nEncoderMask;
                m_cSlaves = new List<Acm>();
            }

            /// <summary>
            /// Coherent only if the master and every slave report coherent actuators.
            /// </summary>
            public bool AreActuatorsCoherent()
            {
                if (!m_oMaster.AreActuatorsCoherent()) { return false; }
                foreach (Acm oAcm in m_cSlaves)
                {
                    if (!oAcm.AreActuatorsCoherent()) { return false; }
                }
                return true;
            }
        }
        public const int KC_SLAVE_CONVERSION = 1000;
        /// <summary>
        /// Unnumbered members continue from the previous value, so Kca is 2, MasterAcm is 4,
        /// SlaveAcm is 5 and MasterAcmC2000 is 23. SlaveAcmC2000 is set to 1023 and Kcu1X to 24.
        /// </summary>
        public enum KineChainDeviceType
        {
            KcaCompat = 0,
            MfxTransmitter = 1,
            Kca,
            KineRemote,
            MasterAcm,
            SlaveAcm,
            Kcio,
            MasterAcmIoProcessor,
            SlaveAcmIoProcessor,
            Kcu1P,
            SmartActuator0,
            SmartActuator1,
            SmartActuator2,
            CoreTestSet,
            KineRemoteLED,
            KineChainIOLite,
            KineChainIODMX,
            AcmAdcGantry,
            CapacitorPresenceDetector,
            ScorpionEndDriver,
            ScorpionCentral,
            ScorpionCentralUsb,
            FrontAcmC2000,
            MasterAcmC2000,
            SlaveAcmC2000 = 1023,
            Kcu1X = 24
        }
        public enum DeviceType
        {
            KcUsbHub = 1,
            Acm2,
            Acm,
            Kca,
            Rif,
            SmartActuator,
            Scorpion,
            AcmC2000
        }
        public enum Status
        {
            Unknown,
            UpToDate,
            Outdated
        }

        // this dictionary is use to convert the KCA device type to the new ACM device type
        private static readonly Dictionary<KineChainDeviceType, DeviceType> DEVICE_TYPE_CONVERT = new()
        {
            { KineChainDeviceType.KcaCompat, DeviceType.Kca },
            { KineChainDeviceType.Kca, DeviceType.Kca},
            { KineChainDeviceType.KineRemote, DeviceType.Rif},
            { KineChainDeviceType.MasterAcm, DeviceType.Acm2} ,
            { KineChainDeviceType.SlaveAcm, DeviceType.Acm2},
            { KineChainDeviceType.Kcu1P, DeviceType.KcUsbHub},
            { KineChainDeviceType.ScorpionEndDriver, DeviceType.Scorpion},
            { KineChainDeviceType.ScorpionCentral, DeviceType.Scorpion},
            { KineChainDeviceType.ScorpionCentralUsb, DeviceType.KcUsbHub},
            { KineChainDeviceType.MasterAcmC2000, DeviceType.AcmC2000},
            { KineChainDeviceType.SlaveAcmC2000, DeviceType.AcmC2000},
            { KineChainDeviceType.Kcu1X, DeviceType.KcUsbHub}
        };

        /// <summary>
        /// Has an entry for each of the three Status values, so the lookup in GetStatusName finds
        /// every named status.
        /// </summary>
        private static readonly Dictionary<Status, string> STATUS_DESCRIPTION = new()
        {
            { Status.Unknown,       "Unknown (Refresh firmware status)" },
            { Status.UpToDate,      "Up-to-date (No action required)" },
            { Status.Outdated,      "Outdated (Update firmware)" }
        };

        public string m_sName;
        public string m_sSerial;
        public KineChainDeviceType m_eType;
        public Status m_eStatus;
        public bool m_bAvailable;
        public string m_sConfigWarning;

        /// <summary>
        /// The object in each pair is the Acm instance for Acm2, Scorpion and AcmC2000 entries, and
        /// null for all other entries.
        /// </summary>
        public Dictionary<DeviceType, List<KeyValuePair<SeatNumber, object>>> m_cConnectedDevices;
        public List<ConfigDeviceInfo> m_cConfigDevices; // Devices that can be configured
        /// <summary>
        /// ScorpionEndDriver also counts as a slave here, so it can join a ScorpionCentral group.
        /// </summary>
        private static bool IsSlaveAcm(KineChainDeviceType eDeviceType)
        {
            switch (eDeviceType)
            {
                case KineChainDeviceType.SlaveAcm:
                case KineChainDeviceType.ScorpionEndDriver:
                case KineChainDeviceType.SlaveAcmC2000:
                    return true;
            }
            return false;
        }
        public Status UnitStatus()
        {
            // Only UpToDate can be downgraded to Outdated. Unknown and Outdated are returned
            // unchanged.
            if (m_eStatus == Status.UpToDate)
            {
                // Check if all acm attached to the communication unit are coherent (ie embedded devices correspond to the expected devices)
                foreach (var oHub in m_cConfigDevices)
                {
                    if (!oHub.AreActuatorsCoherent()) { return Status.Outdated; }
                }
            }
            return m_eStatus;
        }
        public CommUnitInfo(string sName, string sSerial, KineChainDeviceType eType, Status eStatus = Status.Unknown, bool bAvailable = true)
        {
            m_sName = sName;
            m_sSerial = sSerial;
            m_eType = eType;
            m_eStatus = eStatus;
            m_bAvailable = bAvailable;
            m_sConfigWarning = null;
            m_cConnectedDevices = new Dictionary<DeviceType, List<KeyValuePair<SeatNumber, object>>>();
            m_cConfigDevices = new List<ConfigDeviceInfo>();
        }
        public string GetStatusName()
        {
            return STATUS_DESCRIPTION[UnitStatus()];
        }
        public override string ToString()
        {
            return m_sName;
        }
        /// <summary>
        /// Clearing Acm2 also removes every configurable group. Groups started by a Kca device have
        /// m_bCanBeConfigured false, so they stay.
        /// </summary>
        public void ClearConnectedDevice(DeviceType eDeviceType)
        {
            // When deleting ACM, also clear what can be configured
            if (eDeviceType == DeviceType.Acm2 && m_cConfigDevices != null && m_cConfigDevices.Count > 0)
            {
                _ = m_cConfigDevices.RemoveAll(oItem => oItem.m_bCanBeConfigured);
            }
            if (m_cConnectedDevices.ContainsKey(eDeviceType)) { _ = m_cConnectedDevices.Remove(eDeviceType); }
        }
        public void AddKcUsbHostDevice(KineChainDeviceType eKcDeviceType, ushort nAddress)
        {
            // Types missing from DEVICE_TYPE_CONVERT, such as Kcio or SmartActuator0, are ignored
            // without error.
            if (DEVICE_TYPE_CONVERT.TryGetValue(eKcDeviceType, out DeviceType eDeviceType))
            {
                if (!m_cConnectedDevices.ContainsKey(eDeviceType))
                {
                    m_cConnectedDevices[eDeviceType] = new List<KeyValuePair<SeatNumber, object>>();
                }
                m_cConnectedDevices[eDeviceType].Add(new KeyValuePair<SeatNumber, object>(new SeatNumber(nAddress), null));
            }
        }
        public void AddConnectedAcmDevice(KineChainDeviceType eKcDeviceType, ushort nAddress, int? nEncoderMask, string sVersion, Acm.ModelType eModel, string sSerial, uint nDofConfigurationVersion, List<Acm.Actuator> cActuators)
        {
            if (DEVICE_TYPE_CONVERT.TryGetValue(eKcDeviceType, out DeviceType eDeviceType))
            {
                if (!m_cConnectedDevices.ContainsKey(eDeviceType))
                {
                    m_cConnectedDevices[eDeviceType] = new List<KeyValuePair<SeatNumber, object>>();
                }
                // An Acm is built for every mapped type, even those stored with a null object
                // below. It is also used for the grouping that follows.
                Acm oAcm = new(new SeatNumber(nAddress), sSerial, sVersion, nDofConfigurationVersion, eModel, IsSlaveAcm(eKcDeviceType), cActuators);
                m_cConnectedDevices[eDeviceType].Add(new KeyValuePair<SeatNumber, object>(oAcm.AcmAddress, eDeviceType switch
                {
                    DeviceType.Acm2 or DeviceType.Scorpion or DeviceType.AcmC2000 => oAcm,    // ACM-II, Scorpion and ACM G3 FLEX
                    _ => null
                }));

                // cActuators must not be null. A device with actuators also gets an entry at the
                // same address under SmartActuator.
                if (cActuators.Count > 0)
                {
                    if (!m_cConnectedDevices.ContainsKey(DeviceType.SmartActuator))
                    {
                        m_cConnectedDevices[DeviceType.SmartActuator] = new List<KeyValuePair<SeatNumber, object>>();
                    }
                    m_cConnectedDevices[DeviceType.SmartActuator].Add(new KeyValuePair<SeatNumber, object>(new SeatNumber(nAddress), null));
                }

                // Check if a new active hub is added. If hub can be configured, directly add it
                if (eDeviceType == DeviceType.Kca)
                {
                    // Covers both Kca and KcaCompat, since both map to DeviceType.Kca. Such a
                    // group is listed but marked as not configurable.
                    m_cConfigDevices.Add(new ConfigDeviceInfo(oAcm, false, nEncoderMask));
                }
                else if (eKcDeviceType == KineChainDeviceType.MasterAcm || eKcDeviceType == KineChainDeviceType.ScorpionCentral || eKcDeviceType == KineChainDeviceType.MasterAcmC2000)    // ACM-II and Scorpion and ACM G3 FLEX
                {
                    m_cConfigDevices.Add(new ConfigDeviceInfo(oAcm, true, nEncoderMask));
                }
                else if(IsSlaveAcm(eKcDeviceType) && m_cConfigDevices.Count > 0 && m_cConfigDevices[^1].m_oMaster.AcmAddress.GetSeatAddress() < nAddress)
                {
                    // Append to last master ACM
                    m_cConfigDevices[^1].m_cSlaves.Add(oAcm);
                    // A slave is added only when a group exists and the slave's address is above
                    // that group's master address; otherwise it appears only in
                    // m_cConnectedDevices. The slave mask is shifted 3 bits per slave now in the
                    // group. Example: master mask 5, then a first slave with mask 3 adds 3<<3 =
                    // 24, giving 29. A second slave with mask 1 adds 1<<6 = 64, giving 93.
                    m_cConfigDevices[^1].m_nEncoderMask += nEncoderMask << 3*m_cConfigDevices[^1].m_cSlaves.Count;
                }
            }
        }
        /// <summary>
        /// Returns true when any group has an incoherent actuator, whatever m_eStatus says.
        /// </summary>
        public bool IsForcedUpdateNeeded()
        {
            // Check if any of the managed device or embedded device (actuators) have changed
            foreach (ConfigDeviceInfo oConfigDevice in m_cConfigDevices)
            {
                if (!oConfigDevice.AreActuatorsCoherent()) { return true; }
            }
            return false;
        }
    }
}
