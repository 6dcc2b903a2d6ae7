/*
 * Reads hardware identity values from WMI and the .NET network APIs: processor id, adapter MAC
 * addresses, adapter vendor and device ids, adapter configurations, fixed-disk serials and the
 * BIOS version. Each public method opens and disposes its own ManagementClass or searcher, and no
 * state is kept between calls. The parameterless GetNetworkAdapterHardware lists
 * Win32_NetworkAdapter instances and passes them to the second overload. That overload joins each
 * physical adapter to its Win32_PnPEntity by PNP device id, parses VEN_ and DEV_ codes from the
 * entity's first hardware id, and calls GetNetworkFriendlyName and GetNetworkIP for the display
 * name and addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using telneno.Base;

namespace telneno
{
    [SupportedOSPlatform("windows")]
    public static class HardwareIdentifier
    {
        /// <summary>
        /// Returns the ProcessorId of the first Win32_Processor instance only, so on a machine with
        /// several processors the later ones are ignored; returns null when WMI yields no instance.
        /// </summary>
        public static String GetProcessorId()
        {
            using (var oManagementClass = new ManagementClass("Win32_Processor"))
            {
                using (var oInstances = oManagementClass.GetInstances())
                {
                    foreach (var oItem in oInstances)
                    {
                        // Returning from inside the loop still disposes the instance collection
                        // and the class through the enclosing using blocks.
                        return ((ManagementObject) oItem).Properties["ProcessorId"].Value.ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the MAC of every adapter that reports PhysicalAdapter as true and has a
        /// MacAddress, skipping adapters whose Manufacturer contains any exclusion entry
        /// (case-insensitive, current culture). A null list disables filtering and an empty list
        /// excludes nothing; e.g. with ["Virtual"] an adapter whose manufacturer contains "virtual"
        /// is dropped. Order follows WMI enumeration, and duplicates are not removed.
        /// </summary>
        public static List<string> GetMacAddress(List<String> cManufacturerExclude = null)
        {
            var cMacAddresses = new List<string>();
            using (var oManagementClass = new ManagementClass("Win32_NetworkAdapter"))
            {
                using (var oInstances = oManagementClass.GetInstances())
                {
                    foreach (var oNetworkAdapter in oInstances.Cast<ManagementObject>().Where(o =>
                        cManufacturerExclude == null ||
                        !cManufacturerExclude.Any(oExclude =>
                            o["Manufacturer"]?.ToString()?.Contains(oExclude, StringComparison.CurrentCultureIgnoreCase) ==
                            true)))
                    {
                        var bPhysical = oNetworkAdapter["PhysicalAdapter"];
                        var oMacAddress = oNetworkAdapter["MacAddress"];
                        // PhysicalAdapter can be null on adapters that do not report it; the null
                        // check comes before the unboxing cast, and such adapters are skipped.
                        if (bPhysical != null && (bool) bPhysical && oMacAddress != null) cMacAddresses.Add(oMacAddress.ToString());
                    }
                }
            }

            return cMacAddresses;
        }

        /// <summary>
        /// Finds the interface that is Up and owns the given unicast address, and formats that
        /// interface's physical address as colon-separated uppercase hex; e.g. bytes 00 1A 2B 3C 4D
        /// 5E give "00:1A:2B:3C:4D:5E". Returns null for a malformed address string, a socket error
        /// while reading interfaces, or no matching interface.
        /// </summary>
        public static String GetMacAddressForIp(String sIpAddress)
        {
            try
            {
                var oParsedIpAddress = IPAddress.Parse(sIpAddress);
                foreach (var oNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                    if (oNetworkInterface.OperationalStatus == OperationalStatus.Up)
                        foreach (var oIpInfo in oNetworkInterface.GetIPProperties().UnicastAddresses)
                        {
                            // BitConverter.ToString joins bytes with hyphens, which are then
                            // replaced by colons.
                            if (oIpInfo.Address.Equals(oParsedIpAddress))
                                return BitConverter.ToString(oNetworkInterface.GetPhysicalAddress().GetAddressBytes())
                                    .Replace("-", ":");
                        }
            }
            catch (FormatException)
            {
                return null;
            }
            catch (SocketException)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// One adapter as reported by GetNetworkAdapterHardware. m_sVendorId and m_sDeviceId hold
        /// the four characters after VEN_ and DEV_ (or "Unknown"), m_sDeviceId is not the PNP id,
        /// which is kept in m_sPnpDeviceId. m_sName is the interface name, and m_sProductName is
        /// the WMI device name.
        /// </summary>
        public struct NetworkAdapterHardware
        {
            public String[] m_aIP;
            public String m_sDeviceId;

            public String m_sMacAddress;
            public String m_sName;
            public String m_sProductName;

            public String m_sVendorId;
            public String m_sPnpDeviceId;
            public ushort m_nAdapterTypeId;

            /// <summary>
            /// Leaves the PNP id empty and the adapter type 0; GetNetworkAdapterHardware builds
            /// entries only with the eight-argument constructor.
            /// </summary>
            public NetworkAdapterHardware(String sName, String sProductName,
                String sMacAddress, String sVendorId,
                String sDeviceId, String[] aIP)
            {
                m_sName = sName;
                m_sProductName = sProductName;
                m_sMacAddress = sMacAddress;
                m_sVendorId = sVendorId;
                m_sDeviceId = sDeviceId;
                m_aIP = aIP;
                m_sPnpDeviceId = "";
                m_nAdapterTypeId = 0;
            }

            public NetworkAdapterHardware(String sName, String sProductName,
                String sMacAddress, String sVendorId,
                String sDeviceId, String[] aIP, String sPnpDeviceId, ushort wAdapterTypeId)
            {
                m_sName = sName;
                m_sProductName = sProductName;
                m_sMacAddress = sMacAddress;
                m_sVendorId = sVendorId;
                m_sDeviceId = sDeviceId;
                m_aIP = aIP;
                m_sPnpDeviceId = sPnpDeviceId;
                m_nAdapterTypeId = wAdapterTypeId;
            }
        }

        /// <summary>
        /// Controls whether adapters whose hardware id has no parseable VEN_/DEV_ codes are still
        /// returned, with "Unknown" codes.
        /// </summary>
        public enum EStandardIdentifiers
        {
            NonStandardIdentifier = 0,
            PCIDeviceIdentifier = 1
        }

        /// <summary>
        /// The second overload builds a complete list before returning, so the WMI collection can
        /// be disposed here without invalidating the result.
        /// </summary>
        public static List<NetworkAdapterHardware> GetNetworkAdapterHardware(
            EStandardIdentifiers eIdentifierType = EStandardIdentifiers.PCIDeviceIdentifier)
        {
            using (var oManagementClass = new ManagementClass("Win32_NetworkAdapter"))
            {
                using (var oInstances = oManagementClass.GetInstances())
                {
                    return GetNetworkAdapterHardware(oInstances.Cast<ManagementObject>(), eIdentifierType);
                }
            }
        }

        /// <summary>
        /// Keeps adapters that have a MAC, PhysicalAdapter true and a non-empty PNPDeviceID, then
        /// adds one entry per matching Win32_PnPEntity that has at least one hardware id. With
        /// PCIDeviceIdentifier, only entities whose first hardware id parses are returned; with
        /// NonStandardIdentifier, the others are added with "Unknown" codes.
        /// </summary>
        public static List<NetworkAdapterHardware> GetNetworkAdapterHardware(
            IEnumerable<ManagementObject> cNetworkAdapters,
            EStandardIdentifiers eIdentifierType = EStandardIdentifiers.PCIDeviceIdentifier)
        {
            var cNetworkAdapterHardware = new List<NetworkAdapterHardware>();
            foreach (var oNetworkAdapter in cNetworkAdapters)
            {
                var sMacAddress = oNetworkAdapter["MacAddress"];
                var bPhysical = oNetworkAdapter["PhysicalAdapter"];
                var oPnpDeviceId = oNetworkAdapter["PNPDeviceID"];
                // A missing AdapterTypeID becomes a boxed ushort 0, so the later (ushort) unboxing
                // cast always has a ushort to unbox.
                var wAdapterTypeId = oNetworkAdapter["AdapterTypeID"] ?? (ushort) 0;
                // In the query, backslashes are doubled and single quotes escaped because WQL
                // string literals treat the backslash as an escape character; e.g. PCI\VEN_... is
                // sent as PCI\\VEN_...
                if (sMacAddress != null && bPhysical != null && (bool) bPhysical && oPnpDeviceId != null &&
                    !string.IsNullOrEmpty(oPnpDeviceId.ToString()))
                    using (var oSearcher = new ManagementObjectSearcher("SELECT * FROM win32_PNPEntity where DeviceID='" +
                                                     oPnpDeviceId.ToString().Replace("\\", "\\\\").Replace("'", "\\'") + "'"))
                    using (var oEntities = oSearcher.Get())
                    foreach (ManagementObject oEntity in oEntities)
                    {
                        // Only the first hardware id is parsed; entities with no hardware ids are
                        // skipped and add nothing.
                        var aHardwareIds = (string[]) oEntity["HardwareID"];
                        if (aHardwareIds == null || aHardwareIds.Length == 0)
                            continue;
                        // Both searches ignore case, so "ven_" and "dev_" match too.
                        var nVenIndex = aHardwareIds[0].IndexOf("VEN_", StringComparison.OrdinalIgnoreCase);
                        var nDevIndex = aHardwareIds[0].IndexOf("DEV_", StringComparison.OrdinalIgnoreCase);
                        // Requires each tag after position 0 and at least one character after its
                        // four code characters. E.g. in "PCI\VEN_1234&DEV_ABCD&SUBSYS_0001" VEN_
                        // is at 4 and 4+4+4=12 < 33, giving Substring(8,4)="1234", and DEV_ is at
                        // 13, giving Substring(17,4)="ABCD".
                        if (nVenIndex > 0 && nVenIndex + "VEN_".Length + 4 < aHardwareIds[0].Length && nDevIndex > 0 &&
                            nDevIndex + "DEV_".Length + 4 < aHardwareIds[0].Length)
                        {
                            // GetNetworkIP runs a separate WMI query for every entry added.
                            cNetworkAdapterHardware.Add(new NetworkAdapterHardware(GetNetworkFriendlyName(oEntity),
                                (string) oEntity["Name"], sMacAddress.ToString(),
                                aHardwareIds[0].Substring(nVenIndex + "VEN_".Length, 4),
                                aHardwareIds[0].Substring(nDevIndex + "DEV_".Length, 4),
                                GetNetworkIP(oNetworkAdapter), oPnpDeviceId.ToString(), (ushort) wAdapterTypeId));
                        }
                        else if (eIdentifierType == EStandardIdentifiers.NonStandardIdentifier)
                        {
                            // Reached only when the codes could not be parsed and the caller asked
                            // for NonStandardIdentifier; under the default those entities are
                            // dropped.
                            cNetworkAdapterHardware.Add(new NetworkAdapterHardware(GetNetworkFriendlyName(oEntity),
                                (string) oEntity["Name"], sMacAddress.ToString(),
                                "Unknown", "Unknown", GetNetworkIP(oNetworkAdapter), oPnpDeviceId.ToString(),
                                (ushort) wAdapterTypeId));
                        }
                    }
            }

            return cNetworkAdapterHardware;
        }

        /// <summary>
        /// Matches the WMI device name to a NetworkInterface Description by exact, case-sensitive
        /// equality and returns that interface's Name; falls back to the WMI name when no interface
        /// matches.
        /// </summary>
        private static String GetNetworkFriendlyName(ManagementObject oDevice)
        {
            var sDeviceName = (string) oDevice["Name"];
            foreach (var oNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
                if (oNetworkInterface.Description == sDeviceName)
                    return oNetworkInterface.Name;
            return sDeviceName;
        }

        /// <summary>
        /// Looks up the Win32_NetworkAdapterConfiguration with the same Index and returns the
        /// IPAddress array of the first match. Returns null when there is no match or the
        /// configuration has no addresses.
        /// </summary>
        private static String[] GetNetworkIP(ManagementObject oNetworkAdapter)
        {
            using (var oAdapterConfig =
                new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration where Index='" +
                                             oNetworkAdapter["Index"]?.ToString() + "'"))
                foreach (var oNetworkAdapterItem in oAdapterConfig.Get())
                    return (string[]) ((ManagementObject) oNetworkAdapterItem)["IPAddress"];
            return null;
        }

        /// <summary>
        /// Get the network adapter information
        /// </summary>
        public static List<NetworkAdapterConfiguration> GetNetworkAdapter()
        {
            // Only configurations with a non-empty MACAddress are wrapped and returned.
            var cNetworkAdapters = new List<NetworkAdapterConfiguration>();

            using (var oManagementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                using (var oInstances = oManagementClass.GetInstances())
                {
                    foreach (var oItem in oInstances)
                        if (!string.IsNullOrEmpty((string) ((ManagementObject) oItem)["MACAddress"]))
                            cNetworkAdapters.Add(new NetworkAdapterConfiguration((ManagementObject) oItem));
                }
            }

            return cNetworkAdapters;
        }

        /// <summary>
        /// Walks local fixed disks (DriveType 3) to their partitions and on to the physical drives,
        /// adding one entry per logical-disk/partition pair. The entry carries the logical drive
        /// id, the serials and models of the related drives joined together, and the partition's
        /// size rather than the volume's.
        /// </summary>
        public static List<HardDriveAdapterConfiguration> GetHardDiskIdentifier()
        {
            var cHardDisks = new List<HardDriveAdapterConfiguration>();
            using (var oLogicalDisks = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk where DriveType=3"))
            {
                foreach (ManagementObject oLogicalDisk in oLogicalDisks.Get())
                    foreach (ManagementObject oDiskPartition in oLogicalDisk.GetRelated("Win32_DiskPartition"))
                    {
                        // Serial and model start empty so that a partition with no related drive
                        // still yields an entry with empty strings.
                        var sSerialNr = "";
                        var sModel = "";

                        foreach (ManagementObject oDisk in oDiskPartition.GetRelated("Win32_DiskDrive"))
                        {
                            // A null SerialNumber gives a null string, and appending null leaves
                            // the accumulated value unchanged; surrounding whitespace is trimmed.
                            sSerialNr += oDisk["SerialNumber"]?.ToString().Trim();
                            sModel += oDisk["Model"].ToString();
                        }

                        cHardDisks.Add(new HardDriveAdapterConfiguration(oLogicalDisk["DeviceID"].ToString(),
                            sSerialNr, sModel, decimal.Parse(oDiskPartition["Size"].ToString())));
                    }
            }

            return cHardDisks;
        }

        /// <summary>
        /// Returns the first non-empty SMBIOSBIOSVersion across Win32_BIOS instances, or null if
        /// none has one.
        /// </summary>
        public static String GetBiosVersion()
        {
            using (var oManagementClass = new ManagementClass("Win32_BIOS"))
            using (var oInstances = oManagementClass.GetInstances())
            {
                foreach (var oItem in oInstances)
                {
                    var sVersion = oItem.Properties["SMBIOSBIOSVersion"].Value?.ToString();
                    if (!string.IsNullOrEmpty(sVersion)) return sVersion;
                }
            }

            return null;
        }
    }
}
