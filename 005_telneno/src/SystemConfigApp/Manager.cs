/*
 * Tracks the communication units reported by a monitoring service and runs firmware, rank-switch,
 * enumeration and configuration jobs on them. A MonitorServiceClient delivers notifications and
 * replies; every notification triggers a GetProgrammingInfo request, and each reply is parsed into
 * CommUnitInfo objects that are merged into one shared dictionary and handed to the update
 * callback. The firmware, rank-switch and configuration jobs look their unit up in that dictionary
 * and fill embedded XML templates into a timestamped folder under local application data. They
 * then start a Windows service with a command switch and the file paths, wait for it to stop, and
 * read the result XML back to update unit and ACM status. Initialize loads the firmware release
 * path and the AIF configuration list that these jobs read, and all progress text goes out through
 * the notification callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Xml;
using telneno.KineChain;
using telneno.XMLConfigExtractor;

namespace telneno.SystemConfigApp
{
    /// <summary>
    /// Limited to Windows because the jobs drive a Windows service through ServiceController.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class Manager
    {
        #region properties / fields
        //=================================================================================================================
        // Constants
        //=================================================================================================================
        private const string BASE_FOLDER = @"TELNENO\System Configurator\{0}_{1}";
        /// <summary>
        /// Used both as the job subfolder name and as the folder that holds the release file, one
        /// level above the executable's folder.
        /// </summary>
        private const string FIRMWARE_FOLDER = "Firmware";
        private const string CONFIGURATION_FOLDER = "Configuration";

        /// <summary>
        /// Names of embedded XML templates read through MResource.GetStream, each followed by the
        /// name it is saved under in the job folder and the result file the service is told to
        /// write.
        /// </summary>
        private const string FIRMWARE_INPUT_XML = "telneno.SystemConfigApp.UpdateFirmwareInput.xml";
        /// <summary>
        /// The {0} placeholder takes the numeric CommUnitInfo.DeviceType, so each device type gets
        /// its own input and result pair in the same folder.
        /// </summary>
        private const string FIRMWARE_INPUT_FILE = "FirmwareInput_{0}.xml";
        private const string FIRMWARE_RESULT_FILE = "FirmwareResult_{0}.xml";
        private const string CONFIGURATION_INPUT_XML = "telneno.SystemConfigApp.UpdateConfigurationInput.xml";
        private const string CONFIGURATION_INPUT_FILE = "ConfigurationInput.xml";
        private const string CONFIGURATION_RESULT_FILE = "ConfigurationResult.xml";
        private const string GATEWAY_INPUT_XML = "telneno.SystemConfigApp.GatewayInput.xml";
        private const string GATEWAY_INPUT_FILE = "GatewayInput.xml";
        /// <summary>
        /// Written into the gateway file as its Log File; this class never reads it back.
        /// </summary>
        private const string GATEWAY_RESULT_FILE = "GatewayResult.txt";
        private const string ENUMERATE_INPUT_XML = "telneno.SystemConfigApp.EnumerateInput.xml";
        private const string ENUMERATE_INPUT_FILE = "EnumerateInput.xml";
        private const string ENUMERATE_RESULT_FILE = "EnumerateResult.xml";

        /// <summary>
        /// XPath and attribute names for the GetProgrammingInfo reply: the Reply element holds one
        /// child per comm unit, each with Device children that may in turn hold Actuator children.
        /// </summary>
        private const string PROGINFO_MSG_ROOT_NODE = "Reply[@Cmd='GetProgrammingInfo']";
        private const string PROGINFO_MSG_COMM_UNIT = "CommUnitId";
        private const string PROGINFO_MSG_DEVICE = "Device";
        private const string PROGINFO_MSG_ACTUATOR = "Actuator";
        private const string PROGINFO_MSG_SERIAL = "Serial";
        private const string PROGINFO_MSG_VERSION = "Version";
        private const string PROGINFO_MSG_MODEL = "Model";
        private const string PROGINFO_MSG_MODEL_NAME = "ModelName";
        private const string PROGINFO_MSG_CONFIG_MODEL = "ConfiguredModel";
        private const string PROGINFO_MSG_CONFIG_MODEL_NAME = "ConfiguredModelName";
        private const string PROGINFO_MSG_DOF = "DofConfiguration";
        private const string PROGINFO_MSG_AXIS = "Axis";
        private const string PROGINFO_MSG_ADDR = "Address";
        private const string PROGINFO_MSG_TYPE = "Type";
        private const string PROGINFO_MSG_ENCODER = "EncoderMask";
        private const string PROGINFO_MSG_CONNECT_PORT_FAULT = "ConnectionPortFault";
        private const string PROGINFO_MSG_TYPE_FORMAT_NODE = PROGINFO_MSG_DEVICE + "[@" + PROGINFO_MSG_TYPE + "={0}]";
        /// <summary>
        /// Stored in a unit's m_sConfigWarning when any of its ACMs reports ConnectionPortFault
        /// equal to 1.
        /// </summary>
        private const string CONFIGURATION_WARNING_CONNECTION_PORT_FAULT = "Actuator connections differ from original configuration ports";

        /// <summary>
        /// Host device types that make a reply child count as a comm unit, each mapped to the
        /// extractor that fills it; all three share ExtractProgrammingInfo, and a child with none
        /// of these Device types is ignored.
        /// </summary>
        private static readonly Dictionary<CommUnitInfo.KineChainDeviceType, Action<CommUnitInfo.KineChainDeviceType, XmlNode, Dictionary<string, CommUnitInfo>>> PROGINFO_MSG_SUPPORTED_TYPES =
            new Dictionary<CommUnitInfo.KineChainDeviceType, Action<CommUnitInfo.KineChainDeviceType, XmlNode, Dictionary<string, CommUnitInfo>>>
            {
                { CommUnitInfo.KineChainDeviceType.Kcu1P, ExtractProgrammingInfo },
                { CommUnitInfo.KineChainDeviceType.ScorpionCentralUsb, ExtractProgrammingInfo },
                { CommUnitInfo.KineChainDeviceType.Kcu1X, ExtractProgrammingInfo }
            };

        /// <summary>
        /// Service started for every firmware, enumeration and configuration run; its Stopped state
        /// also acts as the check that no other run is active.
        /// </summary>
        private const string SERVICE_NAME = "TelnenoSystemConfigurator";
        /// <summary>
        /// Interval in milliseconds of the one-shot reconnection timer.
        /// </summary>
        private const int CONNECTION_RETRY_INTERVAL = 2000;
        private const int KEEP_ALIVE_TIME = 10000;
        private const int KEEP_ALIVE_INTERVAL = 1000;
        /// <summary>
        /// Wait limit for the enumeration that follows a non-test rank switch.
        /// </summary>
        private const int ENUMERATION_TIMEOUT_MS = 30000;

        /// <summary>
        /// Single-bit values, so a set of axes is their sum; GetConfigurations tests an axis filter
        /// against AifConfigurationKey.m_nAxisKey bitwise.
        /// </summary>
        public enum AxisKey
        {
            Roll = 1,
            Pitch = 2,
            Heave = 4,
            Yaw = 8,
            Sway = 16,
            Surge = 32
        }

        /// <summary>
        /// Requested ACM role for a rank switch: eKeepActual writes no Force Rank entry,
        /// eForceMaster writes 0 and eForceSlave writes 1 into the firmware input file.
        /// </summary>
        public enum Rank
        {
            eKeepActual = 0,
            eForceMaster = 1,
            eForceSlave = 2
        }

        //=================================================================================================================
        // Callbacks
        //=================================================================================================================
        public delegate void FCommUnitUpdate(Dictionary<string, CommUnitInfo> cCommUnits);
        /// <summary>
        /// Callers pass nIndentation from 0 for headings up to 3 for slave ACM lines in the
        /// firmware summary.
        /// </summary>
        public delegate void FNotification(string sNotification, uint nIndentation = 0);

        private readonly FNotification m_fOnNotification;
        private readonly FCommUnitUpdate m_fOnCommUnitUpdate;


        //=================================================================================================================
        // Other members
        //=================================================================================================================
        private readonly Dictionary<string, CommUnitInfo> m_cCommUnits;
        private readonly MonitorServiceClient m_oServiceClient;
        /// <summary>
        /// One-shot timer that calls ConnectToService again; it is restarted after each failed
        /// connect and each reported connection failure.
        /// </summary>
        private readonly System.Timers.Timer m_oServiceRetryConnection;
        /// <summary>
        /// Full path of the firmware release XML, or null when the setting is missing or the file
        /// does not exist; GenerateFirmwareInputFiles refuses to run while it is empty.
        /// </summary>
        private string m_sFirmwareReleaseFile;
        private string m_sFirmwareReleaseName;
        private XMLExtractor m_oExtractor;
        /// <summary>
        /// Signaled by OnNotificationReception when the service reports a completed Enumerate
        /// request; ExecuteEnumerationRequest resets it and waits on it.
        /// </summary>
        private AutoResetEvent m_oEnumerationEvent;
        /// <summary>
        /// Null until InitializeConfigurationUpdate runs; filled by the extractor from the
        /// configured AIF file.
        /// </summary>
        private Dictionary<AifConfigurationKey, List<AifConfigurationData>> m_cAifConfigurations;

        #endregion

        #region public interface
        //Classes
        /// <summary>
        /// Constructor, expecting an OnCommUnitUpdate callback to be called whenever the connected CommUnits are refreshed
        /// </summary>
        /// <param name="onCommUnitUpdate">Callback for when the connected CommUnits are refreshed/updated</param>
        public Manager(FCommUnitUpdate fOnCommUnitUpdate, FNotification fOnNotification)
        {
            m_fOnCommUnitUpdate = fOnCommUnitUpdate;
            m_fOnNotification = fOnNotification;
            // The client reports notifications, replies and connection failures through these
            // three handlers; nothing connects until ConnectToService is called.
            m_oServiceClient = new MonitorServiceClient(
                    OnNotificationReception,
                    OnReplyReception,
                    OnConnectionFailure);
            // Keep-alive values are passed to the client unchanged.
            m_oServiceClient.SetKeepAliveTimes(KEEP_ALIVE_TIME, KEEP_ALIVE_INTERVAL);
            m_oServiceRetryConnection = new System.Timers.Timer(CONNECTION_RETRY_INTERVAL);
            m_oServiceRetryConnection.Elapsed += OnRetryAttempt;
            // With AutoReset off the timer fires once per Start, so retries continue only while
            // connection attempts keep failing.
            m_oServiceRetryConnection.AutoReset = false;

            m_cCommUnits = new Dictionary<string, CommUnitInfo>();
            // Created unsignaled so a wait cannot succeed before a completion notification
            // arrives.
            m_oEnumerationEvent = new AutoResetEvent(false);
        }

        ~Manager()
        {
            // Stops the retry timer and closes any open connection when the manager is collected.
            DisconnectFromService();
        }

        /// <summary>
        /// Name of the release file
        /// </summary>
        public string FirmwareReleaseName
        {
            get
            {
                return m_sFirmwareReleaseName;
            }
        }

        /// <summary>
        /// Returns currently connected CommUnits. Note that the object is modified when 
        /// </summary>
        public Dictionary<string, CommUnitInfo> GetCommUnits()
        {
            // Returns the live dictionary rather than a copy; OnReplyReception updates it in
            // place.
            return m_cCommUnits;
        }

        /// <summary>
        /// Anything that needs to be initialized
        /// </summary>
        /// <returns>true if reading files was successful, false otherwise</returns>
        public bool Initialize()
        {
            // Short-circuits: when the firmware step fails, the extractor is never created and
            // GetConfigurations returns an empty list.
            return InitializeFirmwareUpdate() &&
                   InitializeConfigurationUpdate();
        }

        private bool InitializeFirmwareUpdate()
        {
            // The release file name comes from the FirmwareReleaseFile application setting; a
            // missing or empty setting ends initialization.
            m_sFirmwareReleaseFile = System.Configuration.ConfigurationManager.AppSettings["FirmwareReleaseFile"];
            if (string.IsNullOrEmpty(m_sFirmwareReleaseFile))
            {
                Notify("Release file not available");
                m_sFirmwareReleaseFile = null;
                return false;
            }

            // The file is looked up in a Firmware folder next to the executable's folder: an
            // assembly in <install>\bin resolves to <install>\Firmware\<setting>.
            m_sFirmwareReleaseFile = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, FIRMWARE_FOLDER, m_sFirmwareReleaseFile);
            if (!File.Exists(m_sFirmwareReleaseFile))
            {
                Notify($"Firmware release file {m_sFirmwareReleaseFile} does not exist");
                m_sFirmwareReleaseFile = null;
                return false;
            }

            // cluster
            try
            {
                var oDocument = new XmlDocument();
                oDocument.Load(m_sFirmwareReleaseFile);
                // Takes the Val of the last String in the array named Release Name; when that node
                // is absent the release name stays null but initialization still succeeds.
                var oReleaseNameNode = oDocument.SelectSingleNode("Cluster/Array[Name = 'Release Name']/String[position() = last()]/Val");
                if (oReleaseNameNode != null)
                {
                    m_sFirmwareReleaseName = oReleaseNameNode.InnerText;
                }
            }
            catch (Exception oException)
            {
                // A release file that cannot be parsed as XML fails initialization.
                Notify($"Failed to load release file: {oException.Message}");
                return false;
            }

            return true;
        }

        private bool InitializeConfigurationUpdate()
        {
            // The extractor reports through Notify; a false return from SetConfigurationFile ends
            // initialization before the dictionary exists.
            m_oExtractor = new XMLExtractor(Notify);
            if (!m_oExtractor.SetConfigurationFile(System.Configuration.ConfigurationManager.AppSettings["ConfigurationFile"]))
            {
                return false;
            }
            m_cAifConfigurations = new Dictionary<AifConfigurationKey, List<AifConfigurationData>>();
            // Passed by ref so the extractor fills or replaces the dictionary; its return value is
            // the result of initialization.
            return m_oExtractor.ConfigurationUpdate(ref m_cAifConfigurations);
        }

        /// <summary>
        /// Returns every configuration whose key matches both the ACM count and the actuator count,
        /// flattened across keys; a non-zero nAxisFilter also requires all of its bits in the key's
        /// axis mask. Example: filter Roll|Pitch = 3 keeps a key with mask 7, since 7 &amp; 3 = 3,
        /// but drops mask 5, since 5 &amp; 3 = 1.
        /// </summary>
        public List<AifConfigurationData> GetConfigurations(int nAcmCount, int nActuator, int nAxisFilter = 0)
        {
            if (m_cAifConfigurations != null)
            {
                if (nAxisFilter != 0)
                {
                    return m_cAifConfigurations
                        .Where((KeyValuePair<AifConfigurationKey, List<AifConfigurationData>> c) => { return c.Key.m_nAcmCount == nAcmCount && c.Key.m_nActuatorCount == nActuator && (c.Key.m_nAxisKey & nAxisFilter) == nAxisFilter; })
                        .SelectMany(c => c.Value)
                        .ToList();
                }
                // Without a filter, keys differing only in axis mask all contribute their lists.
                return m_cAifConfigurations
                    .Where((KeyValuePair<AifConfigurationKey, List<AifConfigurationData>> c) => { return c.Key.m_nAcmCount == nAcmCount && c.Key.m_nActuatorCount == nActuator; })
                    .SelectMany(c => c.Value)
                    .ToList();
            }
            return new List<AifConfigurationData>();
        }

        /// <summary>
        /// Searches each key's list for nConfigurationId and returns the first key holding it
        /// together with that entry. If any single list holds the id more than once, it reports an
        /// invalid file and stops searching, so callers get the same default pair as when nothing
        /// is found and must check for it.
        /// </summary>
        public KeyValuePair<AifConfigurationKey, AifConfigurationData> GetConfigurationsKey(int nConfigurationId)
        {
            if (m_cAifConfigurations != null)
            {
                foreach (var pKeyValue in m_cAifConfigurations)
                {
                    var cConfig = pKeyValue.Value.
                        Where((AifConfigurationData c) => { return c.m_nConfigurationId == nConfigurationId; })
                        .ToList();

                    if (cConfig.Count > 1)
                    {
                        m_fOnNotification.Invoke($"Invalid configuration file. Cannot proceed!");
                        break;
                    }
                    if (cConfig.Count > 0 && cConfig.First().m_nConfigurationId == nConfigurationId)
                    {
                        return new KeyValuePair<AifConfigurationKey, AifConfigurationData>(
                            pKeyValue.Key, cConfig.First()
                            );
                    }
                }
            }
            // Default pair for not found, duplicate id, or configurations not loaded.
            return new KeyValuePair<AifConfigurationKey, AifConfigurationData>();
        }

        /// <summary>
        /// Connects Service client, and start keep-alive messages. 
        /// Sends GetProgrammingInfoRequest once connected.
        /// </summary>
        public void ConnectToService()
        {
            // A throwing Connect starts the one-shot retry timer instead of propagating the
            // exception.
            try
            {
                m_oServiceClient.Connect();
            }
            catch
            {
                m_oServiceRetryConnection.Start();
            }
            if (m_oServiceClient.Connected)
            {
                // A successful connect immediately asks for programming info, so the unit list
                // fills without waiting for a notification.
                m_oServiceClient.SendGetProgrammingInfoRequest();
            }
        }

        public void DisconnectFromService()
        {
            // The timer is stopped first so a pending retry cannot reconnect after the disconnect.
            m_oServiceRetryConnection.Stop();
            if (m_oServiceClient.Connected)
            {
                m_oServiceClient.Disconnect();
            }
        }

        private void OnRetryAttempt(object? oSource, ElapsedEventArgs eEvent)
        {
            // Skips the attempt if another path has already connected in the meantime.
            if (!m_oServiceClient.Connected)
            {
                ConnectToService();
            }
        }

        private void OnConnectionFailure()
        {
            // A dropped connection is retried along the same timer path as a failed Connect.
            m_oServiceRetryConnection.Start();
        }

        private void OnNotificationReception(XmlDocument oMessage)
        {
            XmlNode oRoot = oMessage.DocumentElement;

            // Only a CmdCompleted notification for an Enumerate request releases
            // ExecuteEnumerationRequest.
            if (oRoot.Attributes["Cmd"] != null && oRoot.Attributes["Cmd"].Value == "CmdCompleted"
                && oRoot.Attributes["Request"] != null && oRoot.Attributes["Request"].Value == "Enumerate")
            {
                m_oEnumerationEvent.Set();
                Notify("CommUnit Enumeration command completed");
            }
            // Every notification, of any kind, requests fresh programming info, so the unit list
            // is refreshed whenever the service reports something.
            m_oServiceClient.SendGetProgrammingInfoRequest();
        }


        /// <summary>
        /// Registered callback for when ProgrammingInfo messages are received.
        /// Will extract a list of connected CommUnits and pass it to the registered OnCommUnitUpdate callback.
        /// </summary>
        /// <param name="oMessage"></param>
        private void OnReplyReception(XmlDocument oMessage)
        {
            // Without an update callback nothing is parsed, m_cCommUnits stays empty, and the
            // Execute methods report any unit as not found.
            if (m_fOnCommUnitUpdate != null)
            {
                // Replies to other commands have no matching root node and are ignored.
                XmlNode? oReply = oMessage.SelectSingleNode(PROGINFO_MSG_ROOT_NODE);
                if (oReply != null)
                {
                    Dictionary<string, CommUnitInfo> cCurrentCommUnits = new();
                    foreach (XmlNode oCommUnit in oReply.ChildNodes)
                    {
                        // Children lacking either CommUnitId or Serial are skipped.
                        if (oCommUnit.Attributes != null && oCommUnit.Attributes[PROGINFO_MSG_COMM_UNIT] != null && oCommUnit.Attributes[PROGINFO_MSG_SERIAL] != null)
                        {
                            foreach (var cSupportedType in PROGINFO_MSG_SUPPORTED_TYPES)
                            {
                                // The first supported host type found among the unit's Device
                                // children picks the extractor; the break keeps the same
                                // CommUnitId from being added twice when several host types are
                                // present.
                                XmlNode oTypeElement = oCommUnit.SelectSingleNode(string.Format(PROGINFO_MSG_TYPE_FORMAT_NODE, (int)cSupportedType.Key));
                                if (oTypeElement != null && oTypeElement.Attributes != null)
                                {
                                    cSupportedType.Value(cSupportedType.Key, oCommUnit, cCurrentCommUnits);
                                    break;
                                }
                            }
                        }
                    }
                    //update current info
                    foreach (var cUnitCurrent in m_cCommUnits)
                    {
                        // Existing entries keep their object identity: units absent from this
                        // reply are marked unavailable but keep their last device lists, while
                        // present ones take the fresh connected devices, configured devices and
                        // warning.
                        cUnitCurrent.Value.m_bAvailable = cCurrentCommUnits.ContainsKey(cUnitCurrent.Key);
                        if (cUnitCurrent.Value.m_bAvailable)
                        {
                            cUnitCurrent.Value.m_cConnectedDevices = cCurrentCommUnits[cUnitCurrent.Key].m_cConnectedDevices;
                            cUnitCurrent.Value.m_cConfigDevices = cCurrentCommUnits[cUnitCurrent.Key].m_cConfigDevices;
                            cUnitCurrent.Value.m_sConfigWarning = cCurrentCommUnits[cUnitCurrent.Key].m_sConfigWarning;
                        }
                    }
                    //save new ones
                    foreach (var cUnitNew in cCurrentCommUnits.Where(oCommUnit => !m_cCommUnits.ContainsKey(oCommUnit.Key)))
                    {
                        // Units seen for the first time are stored as parsed; the filter already
                        // excludes keys present in m_cCommUnits, so Add cannot collide.
                        m_cCommUnits.Add(cUnitNew.Key, cUnitNew.Value);
                    }
                    // The callback receives the shared dictionary itself, after all merging is
                    // finished.
                    m_fOnCommUnitUpdate.Invoke(m_cCommUnits);
                }
            }
        }

        /// <summary>
        /// Builds a CommUnitInfo with Unknown status for one reply child, then adds each Device
        /// child that has both Address and Type: host types as USB host devices, ACM-family types
        /// with encoder mask, serial, version, model, DOF axes and actuators, and KCA types as
        /// AcmWithKca devices. Devices of any other type are dropped.
        /// </summary>
        private static void ExtractProgrammingInfo(CommUnitInfo.KineChainDeviceType eType, XmlNode oCommUnit, Dictionary<string, CommUnitInfo> cCurrentCommUnits)
        {
            bool bConnectionFaultDetected = false;
            // Dictionary.Add throws ArgumentException if the same CommUnitId appears twice in one
            // reply.
            string sCommUnit = oCommUnit.Attributes[PROGINFO_MSG_COMM_UNIT]!.Value;
            cCurrentCommUnits.Add(sCommUnit,
                new CommUnitInfo(
                    sCommUnit,
                    oCommUnit.Attributes[PROGINFO_MSG_SERIAL]!.Value,
                    eType,
                    CommUnitInfo.Status.Unknown,
                    true));

            // Only direct Device children of the comm unit are visited; Actuator elements are read
            // per device further down.
            foreach (XmlNode oDevice in oCommUnit.SelectNodes(PROGINFO_MSG_DEVICE))
            {
                if (oDevice.Attributes != null && oDevice.Attributes[PROGINFO_MSG_ADDR] != null && oDevice.Attributes[PROGINFO_MSG_TYPE] != null)
                {
                    // int.Parse and Convert.ToUInt16 throw on a non-numeric Type or an Address
                    // outside 0 to 65535, and nothing in this path catches that, so the exception
                    // leaves OnReplyReception.
                    var eDevType = (CommUnitInfo.KineChainDeviceType)int.Parse(oDevice.Attributes[PROGINFO_MSG_TYPE].Value);
                    ushort nAddr = System.Convert.ToUInt16(oDevice.Attributes[PROGINFO_MSG_ADDR].Value);
                    switch (eDevType)
                    {
                        case CommUnitInfo.KineChainDeviceType.Kcu1P:
                        case CommUnitInfo.KineChainDeviceType.ScorpionCentralUsb:
                        case CommUnitInfo.KineChainDeviceType.Kcu1X:
                            // Host devices record only their type and address.
                            cCurrentCommUnits[sCommUnit].AddKcUsbHostDevice(eDevType, nAddr);
                            break;
                        case CommUnitInfo.KineChainDeviceType.MasterAcm:
                        case CommUnitInfo.KineChainDeviceType.SlaveAcm:
                        case CommUnitInfo.KineChainDeviceType.ScorpionEndDriver:
                        case CommUnitInfo.KineChainDeviceType.ScorpionCentral:
                        case CommUnitInfo.KineChainDeviceType.MasterAcmC2000:
                        case CommUnitInfo.KineChainDeviceType.SlaveAcmC2000:
                            // A missing EncoderMask stays null rather than 0, and a missing serial
                            // or version becomes an empty string.
                            int? nEncoderMask = oDevice.Attributes[PROGINFO_MSG_ENCODER] == null ? null : int.Parse(oDevice.Attributes[PROGINFO_MSG_ENCODER].Value);
                            string sDevSerial = oDevice.Attributes[PROGINFO_MSG_SERIAL] != null ? oDevice.Attributes[PROGINFO_MSG_SERIAL].Value : "";
                            string sDevVersion = oDevice.Attributes[PROGINFO_MSG_VERSION] != null ? oDevice.Attributes[PROGINFO_MSG_VERSION].Value : "";
                            uint nAcmAxis = 0;
                            if (oDevice.Attributes[PROGINFO_MSG_DOF] != null)
                            {
                                // TryParse leaves nAcmAxis at 0 when DofConfiguration is not an
                                // unsigned number.
                                uint.TryParse(oDevice.Attributes[PROGINFO_MSG_DOF].Value, out nAcmAxis);
                            }
                            Acm.ModelType eModelType;
                            // An explicit numeric Model wins; otherwise the per-type default from
                            // Acm.ACM_DEFAULT_MODEL is used, and TryGetValue yields the enum's
                            // default value when the type has no entry.
                            if (oDevice.Attributes[PROGINFO_MSG_MODEL] != null && uint.TryParse(oDevice.Attributes[PROGINFO_MSG_MODEL].Value, out uint nModelId))
                            {
                                eModelType = (Acm.ModelType)nModelId;
                            }
                            else
                            {
                                Acm.ACM_DEFAULT_MODEL.TryGetValue(eDevType, out eModelType);
                            }
                            List<Acm.Actuator> cActuators = ExtractActuatorsProgrammingInfo(oDevice.ChildNodes);
                            cCurrentCommUnits[sCommUnit].AddConnectedAcmDevice(eDevType, nAddr, nEncoderMask, sDevVersion, eModelType, sDevSerial, nAcmAxis, cActuators);
                            // Only the exact value 1 counts as a fault, and one faulty ACM is
                            // enough to flag the whole unit.
                            if (oDevice.Attributes[PROGINFO_MSG_CONNECT_PORT_FAULT] != null && int.TryParse(oDevice.Attributes[PROGINFO_MSG_CONNECT_PORT_FAULT].Value, out int nConnectionFault) && nConnectionFault == 1)
                            {
                                bConnectionFaultDetected = true;
                            }
                            break;
                        case CommUnitInfo.KineChainDeviceType.KcaCompat:
                        case CommUnitInfo.KineChainDeviceType.Kca:
                            string sEssSerial = oDevice.Attributes[PROGINFO_MSG_SERIAL] != null ? oDevice.Attributes[PROGINFO_MSG_SERIAL].Value : "";
                            string sEssVersion = oDevice.Attributes[PROGINFO_MSG_VERSION] != null ? oDevice.Attributes[PROGINFO_MSG_VERSION].Value : "";
                            List<Acm.Actuator> cEssActuators = ExtractActuatorsProgrammingInfo(oDevice.ChildNodes);
                            // KCA devices get a fixed AcmWithKca model, a null encoder mask and an
                            // axis count of 0, whatever attributes they carry.
                            cCurrentCommUnits[sCommUnit].AddConnectedAcmDevice(eDevType, nAddr, null, sEssVersion, Acm.ModelType.AcmWithKca, sEssSerial, 0, cEssActuators);
                            break;
                    }
                }
            }
            // The fresh value, null when no fault was seen, is copied onto the stored unit by
            // OnReplyReception, so a fault that disappears also clears the warning.
            cCurrentCommUnits[sCommUnit].m_sConfigWarning = bConnectionFaultDetected ? CONFIGURATION_WARNING_CONNECTION_PORT_FAULT : null;
        }

        /// <summary>
        /// Process a children list for sub-actuator extraction
        /// </summary>
        /// <param name="cSubDeviceNodes"></param>
        /// <returns></returns>
        private static List<Acm.Actuator> ExtractActuatorsProgrammingInfo(XmlNodeList cSubDeviceNodes)
        {
            // Only children named Actuator become entries, in document order; missing attributes
            // leave the new actuator's defaults, except Serial, which becomes Unknown serial
            // number.
            List<Acm.Actuator> cActuators = new List<Acm.Actuator>();
            foreach (XmlNode? oSubDevice in cSubDeviceNodes)
            {
                if (oSubDevice.Name.Equals(PROGINFO_MSG_ACTUATOR))
                {
                    Acm.Actuator oActuator = new Acm.Actuator();

                    oActuator.Serial = oSubDevice.Attributes[PROGINFO_MSG_SERIAL] != null ? oSubDevice.Attributes[PROGINFO_MSG_SERIAL].Value : "Unknown serial number";
                    if (oSubDevice.Attributes[PROGINFO_MSG_CONFIG_MODEL] != null)
                    {
                        // ConfiguredModel fills Configured and Model fills Embedded; each id
                        // string is handed to SetVendorAndProductId.
                        oActuator.Configured.SetVendorAndProductId(oSubDevice.Attributes[PROGINFO_MSG_CONFIG_MODEL].Value);
                    }
                    if (oSubDevice.Attributes[PROGINFO_MSG_CONFIG_MODEL_NAME] != null)
                    {
                        oActuator.Configured.Name = oSubDevice.Attributes[PROGINFO_MSG_CONFIG_MODEL_NAME].Value;
                    }
                    if (oSubDevice.Attributes[PROGINFO_MSG_MODEL] != null)
                    {
                        oActuator.Embedded.SetVendorAndProductId(oSubDevice.Attributes[PROGINFO_MSG_MODEL].Value);
                    }
                    if (oSubDevice.Attributes[PROGINFO_MSG_MODEL_NAME] != null)
                    {
                        oActuator.Embedded.Name = oSubDevice.Attributes[PROGINFO_MSG_MODEL_NAME].Value;
                    }
                    if (oSubDevice.Attributes[PROGINFO_MSG_VERSION] != null)
                    {
                        oActuator.SetVersions(oSubDevice.Attributes[PROGINFO_MSG_VERSION].Value);
                    }
                    if (oSubDevice.Attributes[PROGINFO_MSG_AXIS] != null)
                    {
                        // An unparsable Axis sets 0 rather than keeping the actuator's previous
                        // value.
                        uint.TryParse(oSubDevice.Attributes[PROGINFO_MSG_AXIS].Value, out uint nAxis);
                        oActuator.Axis = nAxis;
                    }
                    cActuators.Add(oActuator);
                }
            }
            return cActuators;
        }

        public bool ExecuteEnumerationRequest(string sCommUnit, int nTimeoutMs, CancellationToken oCancelToken)
        {
            // With a positive timeout it sends Enumerate and blocks until completion, cancellation
            // or timeout; otherwise it only reports whether the request was sent.
            if (nTimeoutMs > 0)
            {
                // Reset before sending so a completion left over from an earlier enumeration
                // cannot satisfy this wait.
                m_oEnumerationEvent.Reset();
                if (m_oServiceClient.SendEnumerateRequest(sCommUnit))
                {
                    // WaitAny returns 0 when m_oEnumerationEvent fires first, 1 for cancellation
                    // and WaitHandle.WaitTimeout when neither happens in time.
                    int nResult = WaitHandle.WaitAny(new WaitHandle[] { m_oEnumerationEvent, oCancelToken.WaitHandle }, TimeSpan.FromMilliseconds(nTimeoutMs));
                    if (nResult == 1 /* cancel event has been requested */ || oCancelToken.IsCancellationRequested)
                    {
                        // cancellation has been thrown, throw an OperationCanceledException to propagate cancellation
                        throw new OperationCanceledException("Enumeration canceled");
                    }
                    // A timeout yields false but still goes through the five-second pause below.
                    bool bIsSignaled = nResult != WaitHandle.WaitTimeout; // wait by m_oEnumerationEvent but could be wait by cancel event
                    // WaitOne returns true only if cancellation arrives within the five seconds,
                    // which throws; otherwise the full pause elapses before returning.
                    if (oCancelToken.WaitHandle.WaitOne(5000)) // wait for firmware update to complete after OnCommUnitUpdate
                    {
                        throw new OperationCanceledException("Enumeration canceled");
                    }
                    return bIsSignaled;
                }
                return false;
            }
            else
            {
                // True here only means SendEnumerateRequest accepted the request.
                return m_oServiceClient.SendEnumerateRequest(sCommUnit);
            }
        }


        /// <summary>
        /// Executes the command to start the windows service with appropriate parameters
        /// </summary>
        /// <param name="sCommUnit"></param>
        /// <returns></returns>
        public bool ExecuteFirmwareUpdate(string sCommUnit, bool bTest, bool bForceAct, CancellationToken oCancelToken)
        {
            // The unit must already be known from a programming-info reply.
            if (!m_cCommUnits.ContainsKey(sCommUnit))
            {
                Notify($"{sCommUnit} was not found");
                return false;
            }

            // A new timestamped Firmware folder for this run; input and result files for every
            // device type go into it.
            string sTempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format(BASE_FOLDER, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), FIRMWARE_FOLDER));
            FileUtils.SafeCreateDir(sTempFolder);

            Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles = new();
            // One input file per connected device type is written and registered in
            // cFirmwareFiles, which maps each type to its input and result paths.
            if (GenerateFirmwareInputFiles(m_cCommUnits[sCommUnit], sTempFolder, bTest, bForceAct, cFirmwareFiles))
            {
                string sGatewayInputFile = "";
                string sGatewayOutputFile = "";
                // Gateway file, service run and result analysis run in this order and stop at the
                // first failure; analysis passes bCleanAndUpdateCommUnit false, so connected
                // devices are kept and the update callback is not called.
                if (GenerateGatewayInputFile(m_cCommUnits[sCommUnit], sTempFolder, ref sGatewayInputFile, ref sGatewayOutputFile) &&
                    UpdateFirmware(sGatewayInputFile, cFirmwareFiles, oCancelToken) &&
                    AnalyzeFirmwareResultFiles(m_cCommUnits[sCommUnit], bTest, false, cFirmwareFiles))
                {
                    //updating the result notification, considering the results would not be always valid otherwise
                    Notify($"Comm Unit ({sCommUnit}): ({m_cCommUnits[sCommUnit].UnitStatus().ToString()}) ");
                    // Prints one heading per configured platform numbered from 01, then the master
                    // at level 2 and each slave at level 3.
                    uint nPlatformId = 0;
                    foreach (var cPlatform in m_cCommUnits[sCommUnit].m_cConfigDevices)
                    {
                        Notify($"Platform ({++nPlatformId:00})", 1);
                        Notify($"{cPlatform.m_oMaster.GetSimpleName()}: {cPlatform.m_oMaster.Versions} ({cPlatform.m_oMaster.Status})", 2);
                        foreach (var cSlave in cPlatform.m_cSlaves)
                        {
                            Notify($"{cSlave.GetSimpleName()}: {cSlave.Versions} ({cSlave.Status})", 3);
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Switches ACMs between main and secondary roles, or in test mode only detects them. Each
        /// pass writes a gateway file with or without KCE, in test mode first enumerates when no
        /// Acm2 device is known, then runs one Acm2 firmware input carrying the requested rank and
        /// analyzes it with bCleanAndUpdateCommUnit true, which clears and refreshes the connected
        /// device lists.
        /// </summary>
        public bool ExecuteFirmwareRankSwitch(string sCommUnit, ushort nHub, ushort nChain, ushort nSeat, Rank eRank, bool bTest, CancellationToken oCancelToken)
        {
            if (!m_cCommUnits.ContainsKey(sCommUnit))
            {
                Notify($"{sCommUnit} was not found");
                return false;
            }

            // Allows at most two passes, and only in test mode: nCount goes from 2 to 1 on the
            // first pass and from 1 to 0 on the second, after which the loop condition fails even
            // when continue is reached, and false is returned.
            uint nCount = 2;
            // Example: a test with eForceMaster starts with bKceOn false, and a second pass flips
            // it to true.
            bool bKceOn = bTest && eRank == Rank.eForceSlave || !bTest && eRank == Rank.eForceMaster;   // start with the proper KCE (or not) in order to optimize number of cycle run
            do
            {
                nCount--;
                string sTempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format(BASE_FOLDER, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), FIRMWARE_FOLDER));
                FileUtils.SafeCreateDir(sTempFolder);
                string sGatewayInputFile = "";
                string sGatewayOutputFile = "";
                if (GenerateGatewayInputFile(m_cCommUnits[sCommUnit], sTempFolder, bKceOn, ref sGatewayInputFile, ref sGatewayOutputFile))
                {
                    List<KeyValuePair<SeatNumber, object>> cAcmDevices;
                    // Enumeration runs only in test mode and only while the unit lists no Acm2
                    // devices; any failure in writing, running or analyzing it ends the method
                    // with false.
                    if (bTest && !m_cCommUnits[sCommUnit].m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.Acm2))
                    {
                        KeyValuePair<string, string> cEnumerateFiles = new KeyValuePair<string, string>();
                        if (GenerateEnumerationInputFiles(m_cCommUnits[sCommUnit], sTempFolder, ref cEnumerateFiles))
                        {
                            if (Enumerate(sGatewayInputFile, cEnumerateFiles.Key, oCancelToken))
                            {
                                if (!AnalyzeEnumerationResultFile(cEnumerateFiles.Value))
                                {
                                    Notify("Error during enumeration analysis", 1);
                                    return false;
                                }
                            }
                            else
                            {
                                Notify("Error during enumeration", 1);
                                return false;
                            }
                        }
                        else
                        {
                            Notify("Error during enumeration generation file", 1);
                            return false;
                        }
                        Notify($"{(bKceOn ? "KineChain Extended" : "KineChain")} enumeration completed");
                    }
                    // A real switch targets ACMs only when the unit has configured platforms and
                    // known Acm2 devices: nSeat 0 selects every Acm2 device, any other value only
                    // the one at the given hub, chain and seat.
                    if (!bTest && m_cCommUnits[sCommUnit].m_cConfigDevices.Count > 0 && m_cCommUnits[sCommUnit].m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.Acm2))
                    {
                        if (nSeat == 0)
                        {
                            cAcmDevices = m_cCommUnits[sCommUnit].m_cConnectedDevices.First(x => (x.Key == CommUnitInfo.DeviceType.Acm2)).Value.ToList();
                        }
                        else
                        {
                            cAcmDevices = m_cCommUnits[sCommUnit].m_cConnectedDevices.First(x => (x.Key == CommUnitInfo.DeviceType.Acm2)).Value.Where(y => y.Key.Hub == nHub && y.Key.Chain == nChain && y.Key.Seat == nSeat).ToList();
                        }
                    }
                    else
                    {
                        // Otherwise the seat list is empty and the input file is written with
                        // Dimsize 0.
                        cAcmDevices = new List<KeyValuePair<SeatNumber, object>>();
                    }
                    Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles = new();
                    // The caller's nHub is written as Hub# in every case, including when nSeat 0
                    // selects all Acm2 devices.
                    if (GenerateSingleFirmwareInputFile(CommUnitInfo.DeviceType.Acm2, cAcmDevices, nHub, sTempFolder, bTest, false, eRank, cFirmwareFiles))
                    {
                        if (UpdateFirmware(sGatewayInputFile, cFirmwareFiles, oCancelToken))
                        {
                            if (AnalyzeFirmwareResultFiles(m_cCommUnits[sCommUnit], bTest, true, cFirmwareFiles))
                            {
                                // Reported for both test and real passes once analysis succeeds.
                                Notify($"Comm Unit ({sCommUnit}): ({m_cCommUnits[sCommUnit].UnitStatus().ToString()}) ");
                                if (!bTest)
                                {
                                    Notify($"ACM switch to {(eRank == Rank.eForceMaster? "Main" : "Secondary" )} completed", 1);
                                    //enumerate to update connected device
                                    ExecuteEnumerationRequest(sCommUnit, ENUMERATION_TIMEOUT_MS, oCancelToken);
                                }
                                // The analysis cleared the Acm2 list and may have rebuilt it from
                                // the detect results; if the unit still has none, the next pass
                                // tries the other KCE setting.
                                if (bTest && !m_cCommUnits[sCommUnit].m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.Acm2))
                                {
                                    //update again with KceOn
                                    bKceOn = !bKceOn;
                                    continue;
                                }
                                // Update notification list with acm device found
                                if (m_cCommUnits[sCommUnit].m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.Acm2))
                                {
                                    // Lists every ACM now connected at indentation 1.
                                    foreach (var oDevice in m_cCommUnits[sCommUnit].m_cConnectedDevices[CommUnitInfo.DeviceType.Acm2])
                                    {
                                        Acm oAcmDevice = oDevice.Value as Acm;
                                        Notify($"{oAcmDevice.GetSimpleName()} detected", 1);
                                    }
                                }
                                return true;
                            }
                        }
                    }
                }
                // Any failure inside a pass returns immediately; only the KCE retry loops.
                return false;
            }
            while (bTest && nCount > 0);
            return false;
        }

        /// <summary>
        /// Tries to update configuration. Will fail if the platform have been updated since last enumeration.
        /// </summary>
        public bool ExecuteConfigurationUpdate(string sCommUnit, int nPlatformNumber, int nConfigurationId, CancellationToken oCancelToken)
        {
            // nPlatformNumber indexes the unit's configured platforms and nConfigurationId is
            // written as the Platform ID; the unit must also list a KcUsbHub device, because the
            // gateway file reads it without a check.
            if (!m_cCommUnits.ContainsKey(sCommUnit))
            {
                Notify($"{sCommUnit} was not found");
                return false;
            }

            // Configuration runs use a timestamped Configuration folder.
            string sTempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format(BASE_FOLDER, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), CONFIGURATION_FOLDER));
            FileUtils.SafeCreateDir(sTempFolder);

            string sConfigurationInputFile = "";
            string sConfigurationOutputFile = "";
            if (GenerateConfigurationInputFile(m_cCommUnits[sCommUnit], nPlatformNumber, nConfigurationId, sTempFolder, ref sConfigurationInputFile, ref sConfigurationOutputFile))
            {
                string sGatewayInputFile = "";
                string sGatewayOutputFile = "";
                if (GenerateGatewayInputFile(m_cCommUnits[sCommUnit], sTempFolder, ref sGatewayInputFile, ref sGatewayOutputFile) &&
                    UpdateConfiguration(sGatewayInputFile, sConfigurationInputFile, oCancelToken))
                {
                    // The result depends only on the Success flag in the file written by the
                    // service.
                    return AnalyzeConfigurationResultFile(sConfigurationOutputFile);
                }
            }

            //wrap up
            return false;
        }

        /// <summary>
        /// Analyzes and extracts some information from the output file of the Enumeration
        /// </summary>
        /// <param name="sEnumerateOutputFile">Enumeration output file path</param>
        /// <returns></returns>
        private bool AnalyzeEnumerationResultFile(string sEnumerateOutputFile)
        {
            // Success means the Action/Results Success value is exactly 1; a missing or unloadable
            // file counts as failure.
            if (!File.Exists(sEnumerateOutputFile))
            {
                Notify($"{sEnumerateOutputFile} was not found");
                return false;
            }

            XmlDocument cResultsDoc = new();
            try
            {
                cResultsDoc.Load(sEnumerateOutputFile);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to load {sEnumerateOutputFile}: {oEx.Message}");
                return false;
            }

            XmlNode oResult = XmlHelper.GetNode(XmlHelper.GetNode(cResultsDoc, @"Cluster/Cluster[Name='Action']/Cluster[Name='Results']", "Results"), @"*[Name='Success']/Val", "Success");
            return oResult.InnerText == "1";
        }

        /// <summary>
        /// Analyzes and extracts some information from the output file of the Program Chain
        /// </summary>
        /// <param name="sConfigOutputFile">Configuration output file path</param>
        /// <returns></returns>
        private bool AnalyzeConfigurationResultFile(string sConfigOutputFile)
        {
            // Same check as the enumeration result, read under the Configure cluster.
            if (!File.Exists(sConfigOutputFile))
            {
                Notify($"{sConfigOutputFile} was not found");
                return false;
            }

            XmlDocument cResultsDoc = new();
            try
            {
                cResultsDoc.Load(sConfigOutputFile);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to load {sConfigOutputFile}: {oEx.Message}");
                return false;
            }

            XmlNode oResult = XmlHelper.GetNode(XmlHelper.GetNode(cResultsDoc, @"Cluster/Cluster[Name='Configure']/Cluster[Name='Results']", "Results"), @"*[Name='Success']/Val", "Success");
            return oResult.InnerText == "1";
        }

        /// <summary>
        /// Analyzes and extracts some information from the output file of the firmware update
        /// </summary>
        /// <param name="oUnit"></param>
        /// <returns></returns>
        private bool AnalyzeFirmwareResultFiles(CommUnitInfo oUnit, bool bTest, bool bCleanAndUpdateCommUnit, Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles)
        {
            // Reads every result file listed in cFirmwareFiles; a missing, unloadable or
            // unsuccessful file returns false before the unit is touched. In test mode it totals
            // estimated update times and collects per-seat ACM data from the detect device lists;
            // in update mode it only checks Success.
            int nTotalTimeS = 0;
            bool bUpdateRequired = false;
            // Keyed by seat; the items are chain, KCE flag (true when KCE is 1), status text,
            // hardware version and actuator PID. Seats must be unique across all files read in one
            // call, since Add throws on a repeat.
            Dictionary<ushort, Tuple<ushort, bool, string, ushort, ushort>> cActuatorStatus = new();

            foreach (KeyValuePair<CommUnitInfo.DeviceType, KeyValuePair<string, string>> pair in cFirmwareFiles)
            {
                if (!File.Exists(pair.Value.Value))
                {
                    Notify($"{pair.Value.Value} was not found");
                    return false;
                }

                XmlDocument cResultsDoc = new();
                try
                {
                    cResultsDoc.Load(pair.Value.Value);
                }
                catch (Exception oEx)
                {
                    Notify($"Failed to load {pair.Value.Value}: {oEx.Message}");
                    return false;
                }

                if (bTest)
                {
                    // Test runs write Detect results, real runs Update results, so the cluster
                    // read depends on bTest.
                    XmlNode oResult = XmlHelper.GetNode(cResultsDoc, @"Cluster/Cluster[Name='Detect']/Cluster[Name='Results']", "Results");
                    if (XmlHelper.GetNode(oResult, @"*[Name='Success']/Val", "Success").InnerText != "1")
                    {
                        return false;
                    }

                    // Any non-zero Devices Updatable marks an update as needed; an unparsable
                    // estimate adds nothing to the total.
                    if (XmlHelper.GetNode(oResult, @"*[Name='Devices Updatable']/Val", "Updatable").InnerText != "0")
                    {
                        bUpdateRequired = true;
                        if (int.TryParse(XmlHelper.GetNode(oResult, @"*[Name='Estimated Update Time']/Val", "Update time").InnerText, out int nEstimatedUpdateS))
                        {
                            nTotalTimeS += nEstimatedUpdateS;
                        }
                    }

                    // xtract information for ACM
                    if (pair.Key != CommUnitInfo.DeviceType.SmartActuator)
                    {
                        // Device lists are read from every result file except the SmartActuator
                        // one.
                        XmlNodeList cDeviceList = XmlHelper.GetNode(oResult, @"*[Name='Device List']", "List of sub devices").ChildNodes;
                        foreach (XmlNode oDevice in cDeviceList)
                        {
                            // Only Cluster children are devices, compared case-insensitively.
                            if (oDevice.Name.Equals("Cluster", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A device with an unparsable Chain, Seat, KCE, HW Ver or Act PID
                                // ends the loop, so it and all later devices in this file are
                                // skipped.
                                if (!ushort.TryParse(XmlHelper.GetNode(oDevice, @"*[Name='Chain']/Val", "Chain").InnerText, out ushort nChain)
                                    || !ushort.TryParse(XmlHelper.GetNode(oDevice, @"*[Name='Seat']/Val", "Seat").InnerText, out ushort nSeat)
                                    || !ushort.TryParse(XmlHelper.GetNode(oDevice, @"*[Name='KCE']/Val", "KCE").InnerText, out ushort nKCE)
                                    || !ushort.TryParse(XmlHelper.GetNode(oDevice, @"*[Name='HW Ver']/Val", "HW Ver").InnerText, out ushort nHwVersion))
                                {
                                    break;
                                }

                                if (!ushort.TryParse(XmlHelper.GetNode(oDevice, @"*[Name='Act PID']/Val", "Act PID").InnerText, out ushort nActPid))
                                {
                                    break;
                                }

                                string sStatus = XmlHelper.GetNode(oDevice, @"*[Name='Status']/Val", "Status").InnerText;

                                var cResult = Tuple.Create(nChain, nKCE == 1, sStatus, nHwVersion, nActPid);
                                cActuatorStatus.Add(nSeat, cResult);
                            }
                        }
                    }
                }
                else
                {
                    XmlNode oResult = XmlHelper.GetNode(cResultsDoc, @"Cluster/Cluster[Name='Update']/Cluster[Name='Results']", "Results");
                    if (XmlHelper.GetNode(oResult, @"*[Name='Success']/Val", "Success").InnerText != "1")
                    {
                        return false;
                    }
                }
            }

            if (bCleanAndUpdateCommUnit)
            {
                //Needs to clear connected acms since ProgInfo is not giving us a proper status
                oUnit.ClearConnectedDevice(CommUnitInfo.DeviceType.Acm2);
                // Only a clean refresh drops the Acm2 and SmartActuator lists; the test path below
                // can then rebuild ACMs from the detect results.
                oUnit.ClearConnectedDevice(CommUnitInfo.DeviceType.SmartActuator);
            }

            CommUnitInfo.Status eUnitStatus;
            if (bTest)
            {
                if (bUpdateRequired)
                {
                    var ts = new TimeSpan(0, 0, nTotalTimeS);
                    // Example: 125 s gives 2 min, 5 sec; 3725 s gives 62 min, 5 sec because hours
                    // are folded into minutes; 40 s gives 40 sec.
                    string sDuration = ts.TotalMinutes >= 1 ? $"{ts.Hours * 60 + ts.Minutes} min, {ts.Seconds} sec" : $"{ts.Seconds} sec";
                    Notify($"Update required (estimated time required: {sDuration})");
                    eUnitStatus = CommUnitInfo.Status.Outdated;
                }
                else
                {
                    eUnitStatus = CommUnitInfo.Status.UpToDate;
                }

                // Update the connected devices to reflect possible acm role change
                foreach (var pair in oUnit.m_cConnectedDevices)
                {
                    // Connected ACMs take their role from the detect entry for the same seat,
                    // matched by seat number alone and not by chain; seats without an entry keep
                    // their role.
                    if (pair.Key == CommUnitInfo.DeviceType.Acm2)
                    {
                        foreach (var acm in pair.Value)
                        {
                            if (cActuatorStatus.ContainsKey(acm.Key.Seat))
                            {
                                Tuple<ushort,bool, string, ushort, ushort>? cResult = cActuatorStatus[acm.Key.Seat];
                                if (cResult != null)
                                {
                                    ((Acm)acm.Value).IsSlave = cResult.Item2;
                                }
                            }
                        }
                    }
                }


                // Update platform ACM's status
                foreach (var cPlatform in oUnit.m_cConfigDevices)
                {
                    // Each matched seat is removed, so the seats left afterwards are detected ones
                    // that no configured platform claims.
                    Tuple<ushort, bool, string, ushort, ushort>? cResult = cActuatorStatus.TryGetValue(cPlatform.m_oMaster.AcmAddress.Seat, out var cFound) ? cFound : null;
                    if (cResult != null)
                    {
                        cPlatform.m_oMaster.Status = cResult.Item3;
                        cPlatform.m_oMaster.ActPid = cResult.Item5;
                        cPlatform.m_oMaster.IsSlave = cResult.Item2;
                        cActuatorStatus.Remove(cPlatform.m_oMaster.AcmAddress.Seat);
                    }
                    foreach (var cSlave in cPlatform.m_cSlaves)
                    {
                        Tuple<ushort, bool, string, ushort, ushort>? cSlaveResult = cActuatorStatus.TryGetValue(cSlave.AcmAddress.Seat, out var cSlaveFound) ? cSlaveFound : null;
                        if (cSlaveResult != null)
                        {
                            cSlave.Status = cSlaveResult.Item3;
                            cSlave.ActPid = cSlaveResult.Item5;
                            cSlave.IsSlave = cSlaveResult.Item2;
                            cActuatorStatus.Remove(cSlave.AcmAddress.Seat);
                        }
                    }
                }
                // Add Actuator with missing config if lint is present
                if (bCleanAndUpdateCommUnit && bTest && cActuatorStatus.Count > 0 && !oUnit.m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.Acm2)) 
                {
                    // Missing configuration should be the first KCE
                    foreach (var actuator in cActuatorStatus)
                    {
                        // Leftover seats become connected ACMs only on a clean test refresh when
                        // no Acm2 entry exists: KCE 1 gives SlaveAcm, otherwise MasterAcm, and
                        // hardware version above 7 selects AcmWithXRS instead of AcmWithKca; the
                        // address uses 1, the seat's chain and the seat.
                        oUnit.AddConnectedAcmDevice(actuator.Value.Item2?CommUnitInfo.KineChainDeviceType.SlaveAcm: CommUnitInfo.KineChainDeviceType.MasterAcm,
                            SeatNumber.GenerateAddress(1, actuator.Value.Item1, actuator.Key), null, "", actuator.Value.Item4 > 7? Acm.ModelType.AcmWithXRS : Acm.ModelType.AcmWithKca, "", 0, new List<Acm.Actuator>());
                    }
                }
            }
            else
            {
                // Reaching this point in update mode means every result file reported Success 1.
                Notify("Update successful");
                eUnitStatus = CommUnitInfo.Status.UpToDate;
            }

            // The status is written only when it differs from what UnitStatus reports.
            if (oUnit.UnitStatus() != eUnitStatus)
            {
                oUnit.m_eStatus = eUnitStatus;
            }
            if (bCleanAndUpdateCommUnit)
            {
                // The callback fires only on a clean refresh, the path that changed the connected
                // device lists.
                m_fOnCommUnitUpdate.Invoke(m_cCommUnits);
            }

            return true;
        }


        private bool UpdateFirmware(string sGatewayInputFile, Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles, CancellationToken oCancelToken)
        {
            // Arguments are /firmware, the gateway file and one input file per device type, with
            // the KcUsbHub file forced into the last slot. Example: entries Acm2, KcUsbHub,
            // SmartActuator in that order give five slots, with Acm2 at [2], SmartActuator at [3]
            // and the hub file at [4].
            int nIndex = 0;
            // if KCU, must be the last element. Initallze the array to be big enough
            string[] sParams = new string[2 + cFirmwareFiles.Count];
            sParams[nIndex++] = "/firmware";
            sParams[nIndex++] = sGatewayInputFile;
            foreach (var pair in cFirmwareFiles)
            {
                if (pair.Key != CommUnitInfo.DeviceType.KcUsbHub)
                {
                    sParams[nIndex++] = pair.Value.Key;
                }
                else
                {
                    // KCU must be the last parameter
                    sParams[sParams.Length - 1] = cFirmwareFiles[CommUnitInfo.DeviceType.KcUsbHub].Key;
                }
            }

            ServiceController oService = new ServiceController(SERVICE_NAME);
            // A service that is not stopped is treated as another run in progress, so only one
            // firmware, enumeration or configuration run is started at a time.
            if (oService.Status != ServiceControllerStatus.Stopped)
            {
                Notify("Another update is already in progress");
                return false;
            }

            try
            {
                oService.Start(sParams);
                // Blocks until the service stops; Task.Wait wraps any failure, including
                // cancellation, in an AggregateException that the catch below handles.
                oService.WaitForServiceStateAsync(ServiceControllerStatus.Stopped, oCancelToken).Wait();
            }
            catch (Exception oEx)
            {
                // Any failure while cancellation is requested surfaces as
                // OperationCanceledException, so callers see cancellation rather than false.
                if (oCancelToken.IsCancellationRequested)
                {
                    // cancellation has been thrown, throw an OperationCanceledException to propagate cancellation
                    throw new OperationCanceledException($"Firmware update canceled");
                }
                Notify($"Exception while starting the update service: {oEx.Message}");
                return false;
            }

            return true;
        }

        private bool GenerateEnumerationInputFiles(CommUnitInfo oUnit, string sFolder, ref KeyValuePair<string, string> cEnumerateFiles)
        {
            // Needs exactly one KcUsbHub device; its hub and chain are the ones written for
            // enumeration.
            if (!oUnit.m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.KcUsbHub))
            {
                Notify("No KCU detected");
                return false;
            }

            if (oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].Count != 1)
            {
                Notify("Multiple KCUs detected");
                return false;
            }

            XmlDocument cDoc = new XmlDocument();

            try
            {
                using Stream oInput = MResource.GetStream(ENUMERATE_INPUT_XML);
                using XmlReader oReader = XmlReader.Create(oInput);
                cDoc.Load(oReader);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to generate enumerate input file: {oEx.Message}");
                return false;
            }

            int nNodeIndex = 1;
            // These two names have no placeholder, so the format call leaves them as
            // EnumerateInput.xml and EnumerateResult.xml.
            string sEnumerateInputFile = Path.Combine(sFolder, string.Format(ENUMERATE_INPUT_FILE, nNodeIndex));
            string sEnumerateOutputFile = Path.Combine(sFolder, string.Format(ENUMERATE_RESULT_FILE, nNodeIndex));
            cEnumerateFiles = new KeyValuePair<string, string>(sEnumerateInputFile, sEnumerateOutputFile);

            List<KeyValuePair<SeatNumber, object>> cAcmDevices = oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub];
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Hub#']/Val", "Hub").InnerText = cAcmDevices.First().Key.Hub.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Chain#']/Val", "Hub").InnerText = cAcmDevices.First().Key.Chain.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Results File']/Val", "Release file").InnerText = sEnumerateOutputFile;
            // Action and All Chains are written as 0 for every enumeration.
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Action']/Val", "Action").InnerText = "0";
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='All Chains']/Val", "All Chains").InnerText = "0";
            cDoc.Save(sEnumerateInputFile);

            return true;
        }

        /// <summary>
        /// Build the proper command line to execute, then executes it.
        /// </summary>
        /// <returns></returns>
        private bool Enumerate(string sGatewayInputFile, string sEnumerateInputFile, CancellationToken oCancelToken)
        {
            ServiceController oService = new ServiceController(SERVICE_NAME);
            if (oService.Status != ServiceControllerStatus.Stopped)
            {
                Notify("Another update is already in progress");
                return false;
            }

            // The service receives the gateway file and the enumeration input file after the
            // /enumerate switch.
            string[] sParams = new string[] { "/enumerate", sGatewayInputFile, sEnumerateInputFile };

            try
            {
                oService.Start(sParams);
                oService.WaitForServiceStateAsync(ServiceControllerStatus.Stopped, oCancelToken).Wait();
                // After the service stops, waits up to 15 seconds; cancellation during that time
                // throws, and the catch below rethrows it as Enumerate canceled because the token
                // is set.
                if (oCancelToken.WaitHandle.WaitOne(15000))
                {
                    throw new OperationCanceledException("Enumeration canceled");
                }
            }
            catch (Exception oEx)
            {
                if (oCancelToken.IsCancellationRequested)
                {
                    // cancellation has been thrown, throw an OperationCanceledException to propagate cancellation
                    throw new OperationCanceledException($"Enumerate canceled");
                }
                Notify($"Exception while starting the update service: {oEx.Message}");
                return false;
            }

            return true;
        }


        private bool GenerateFirmwareInputFiles(CommUnitInfo oUnit, string sFolder, bool bTest, bool bForceAct, Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles)
        {
            // Requires the release file found by Initialize and exactly one USB hub, whose hub
            // number goes into every device type's input file; the first type that fails ends
            // generation.
            if (string.IsNullOrEmpty(m_sFirmwareReleaseFile))
            {
                Notify("No firmware available");
                return false;
            }

            if (!oUnit.m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.KcUsbHub))
            {
                Notify("No KineChain USB hub detected");
                return false;
            }

            if (oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].Count != 1)
            {
                Notify("Multiple KineChain USB hubs detected");
                return false;
            }

            foreach (var pair in oUnit.m_cConnectedDevices)
            {
                if (!GenerateSingleFirmwareInputFile(pair.Key, pair.Value, oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].First().Key.Hub, sFolder, bTest, bForceAct, Rank.eKeepActual, cFirmwareFiles))
                {
                    return false;
                }
            }

            return true;
        }

        private bool GenerateSingleFirmwareInputFile(CommUnitInfo.DeviceType oDeviceType, List<KeyValuePair<SeatNumber, object>> cSeatNumber, ushort nHub, string sFolder, bool bTest, bool bForceAct, Rank eRank, Dictionary<CommUnitInfo.DeviceType, KeyValuePair<string, string>> cFirmwareFiles)
        {
            XmlDocument cDoc = new XmlDocument();

            try
            {
                using Stream oInput = MResource.GetStream(FIRMWARE_INPUT_XML);
                using XmlReader oReader = XmlReader.Create(oInput);
                cDoc.Load(oReader);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to generate update input file: {oEx.Message}");
                return false;
            }

            // The numeric device type names the files and fills Device; for a type with value 3
            // the files are FirmwareInput_3.xml and FirmwareResult_3.xml.
            int nNodeIndex = (int)oDeviceType;
            string sFirmwareInputFile = Path.Combine(sFolder, string.Format(FIRMWARE_INPUT_FILE, nNodeIndex));
            string sFirmwareResultFile = Path.Combine(sFolder, string.Format(FIRMWARE_RESULT_FILE, nNodeIndex));
            // Add throws if this device type is already present, so each dictionary holds one file
            // pair per type.
            cFirmwareFiles.Add(oDeviceType, new KeyValuePair<string, string>(sFirmwareInputFile, sFirmwareResultFile));

            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Test']/Val", "Test").InnerText = bTest ? "1" : "0";
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Hub#']/Val", "Hub").InnerText = nHub.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Device']/Val", PROGINFO_MSG_DEVICE).InnerText =nNodeIndex.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Release XML File']/Val", "Release file").InnerText = m_sFirmwareReleaseFile;
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Results File']/Val", "Release file").InnerText = sFirmwareResultFile;
            // Parallel is 0 only for Kca and 1 for every other device type.
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Parallel']/Val", "Parallel").InnerText = oDeviceType == CommUnitInfo.DeviceType.Kca ? "0" : "1";
            // Force Act takes the embedded product id of the first actuator of the first listed
            // ACM, so the seat list and that ACM's actuator list must not be empty.
            if (bForceAct && oDeviceType == CommUnitInfo.DeviceType.Acm2)
            {
                Acm acm = cSeatNumber.First().Value as Acm;
                XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Force Act']/Val", "Force Act").InnerText = acm.GetActuators()[0].Embedded.ProductId.ToString();
            }
            // Force Rank is written only for Acm2 and only when a rank other than eKeepActual is
            // requested.
            if(eRank != Rank.eKeepActual && oDeviceType == CommUnitInfo.DeviceType.Acm2)
            {
                XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Force Rank']/Val", "Force Rank").InnerText = (eRank == Rank.eForceMaster)? "0" : "1";
            }

            var cSeatList = XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Seat List']", "Seat List");
            XmlHelper.GetNode(cSeatList, @"Dimsize", "Dimsize").InnerText = cSeatNumber.Count.ToString();
            // The template's placeholder Cluster is removed before one Seat cluster per entry is
            // appended, so Dimsize matches the element count. Example: chain 2, seat 5 appends a
            // Cluster with Chain# 2 and Seat# 5.
            cSeatList.RemoveChild(XmlHelper.GetNode(cSeatList, @"Cluster", "Default Cluster")); // remove xml blob
            foreach (var cPair in cSeatNumber)
            {
                var cClusterText = new XmlTextReader(new StringReader(
                string.Format(
                    "<Cluster><Name>Seat</Name><NumElts>2</NumElts><U8><Name>Chain#</Name><Val>{0}</Val></U8><U8><Name>Seat#</Name><Val>{1}</Val></U8></Cluster>",
                    cPair.Key.Chain, cPair.Key.Seat)));
                cSeatList.AppendChild(cDoc.ReadNode(cClusterText));
            }

            // The file is written only after every field is filled, so a failed template load
            // leaves nothing on disk.
            cDoc.Save(sFirmwareInputFile);

            return true;
        }

        private bool UpdateConfiguration(string sGatewayInputFile, string sConfigurationInputFile, CancellationToken oCancelToken)
        {
            ServiceController oService = new ServiceController(SERVICE_NAME);
            if (oService.Status != ServiceControllerStatus.Stopped)
            {
                Notify("Another update is already in progress");
                return false;
            }

            // Same service protocol as UpdateFirmware, with /configuration followed by the gateway
            // and configuration input files.
            string[] sParams = new string[] { "/configuration", sGatewayInputFile, sConfigurationInputFile };

            try
            {
                oService.Start(sParams);
                oService.WaitForServiceStateAsync(ServiceControllerStatus.Stopped, oCancelToken).Wait();
            }
            catch (Exception oEx)
            {
                if (oCancelToken.IsCancellationRequested)
                {
                    // cancellation has been thrown, throw an OperationCanceledException to propagate cancellation
                    throw new OperationCanceledException($"Configuration update canceled");
                }
                Notify($"Exception while starting the update service: {oEx.Message}");
                return false;
            }

            return true;
        }


        private bool GenerateConfigurationInputFile(CommUnitInfo oUnit, int nPlatformNumber, int nConfigurationId, string sFolder, ref string sInputFile, ref string sOutputFile)
        {
            XmlDocument cDoc = new XmlDocument();
            try
            {
                using Stream oInput = MResource.GetStream(CONFIGURATION_INPUT_XML);
                using XmlReader oReader = XmlReader.Create(oInput);
                cDoc.Load(oReader);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to generate configuration update input file: {oEx.Message}");
                return false;
            }

            // Fixed names, so one configuration folder holds a single input and result pair.
            sInputFile = Path.Combine(sFolder, CONFIGURATION_INPUT_FILE);
            sOutputFile = Path.Combine(sFolder, CONFIGURATION_RESULT_FILE);

            // The platform's master comes first, then its slaves; the master's hub and chain stand
            // for the whole platform.
            List<Acm> cAcms = new List<Acm>
            {
                oUnit.m_cConfigDevices[nPlatformNumber].m_oMaster
            };
            cAcms.AddRange(oUnit.m_cConfigDevices[nPlatformNumber].m_cSlaves);

            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Hub#']/Val", "Hub").InnerText = cAcms.First().AcmAddress.Hub.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Chain#']/Val", "Chain").InnerText = cAcms.First().AcmAddress.Chain.ToString();

            // Dimsize is set to the number of seats, then one unnamed U8 per seat is appended in
            // the same order.
            XmlHelper.GetNode(cDoc, @"Cluster/Array[Name='Seat#s']/Dimsize", "Count").InnerText = cAcms.Count.ToString();
            XmlNode cAddresses = XmlHelper.GetNode(cDoc, @"Cluster/Array[Name='Seat#s']", "Addresses");
            foreach (Acm acm in cAcms)
            {
                var cClusterText = new XmlTextReader(new StringReader(
                    string.Format(
                        "<U8><Name></Name><Val>{0}</Val></U8>",
                        acm.AcmAddress.Seat)));
                cAddresses.AppendChild(cDoc.ReadNode(cClusterText));
            }
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Platform ID']/Val", "Config Id").InnerText = nConfigurationId.ToString();
            // The AIF file path comes from the extractor created in Initialize.
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='AIF XML File']/Val", "Config file").InnerText = m_oExtractor.GetConfigurationFilename();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Results File']/Val", "Log file").InnerText = sOutputFile;

            cDoc.Save(sInputFile);

            return true;
        }

        private bool GenerateGatewayInputFile(CommUnitInfo oUnit, string sFolder, ref string sInputFile, ref string sOutputFile)
        {
            // Default gateway file with KCE off, used by the firmware update and configuration
            // jobs.
            return GenerateGatewayInputFile(oUnit, sFolder, false, ref sInputFile, ref sOutputFile);
        }

        private bool GenerateGatewayInputFile(CommUnitInfo oUnit, string sFolder, bool bShouldUseKce, ref string sInputFile, ref string sOutputFile)
        {
            XmlDocument cDoc = new XmlDocument();
            try
            {
                using Stream oInput = MResource.GetStream(GATEWAY_INPUT_XML);
                using XmlReader oReader = XmlReader.Create(oInput);
                cDoc.Load(oReader);
            }
            catch (Exception oEx)
            {
                Notify($"Failed to generate gateway input file: {oEx.Message}");
                return false;
            }

            sInputFile = Path.Combine(sFolder, GATEWAY_INPUT_FILE);
            sOutputFile = Path.Combine(sFolder, GATEWAY_RESULT_FILE);


            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Serial#']/Val", PROGINFO_MSG_SERIAL).InnerText = oUnit.m_sSerial;
            // FChain and LChain both take the chain of the unit's first KcUsbHub entry, so the
            // gateway covers that single chain; without a KcUsbHub entry the indexer throws
            // KeyNotFoundException.
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Hub#']/Val", "Hub").InnerText = oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].First().Key.Hub.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='FChain']/Val", "First chain").InnerText = oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].First().Key.Chain.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='LChain']/Val", "Last chain").InnerText = oUnit.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].First().Key.Chain.ToString();
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='Log File']/Val", "Log file").InnerText = sOutputFile;
            // KCE is 1 only when the rank switch asks for it.
            XmlHelper.GetNode(cDoc, @"Cluster/*[Name='KCE']/Val", "KCE").InnerText = bShouldUseKce ? "1" : "0";

            cDoc.Save(sInputFile);

            return true;
        }

        #endregion

        #region private functions

        private void Notify(string sNotification, uint nIndentation = 0)
        {
            // Messages are dropped when no notification callback was given.
            m_fOnNotification?.Invoke(sNotification, nIndentation);
        }
        #endregion

    }
}
