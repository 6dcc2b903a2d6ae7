/*
 * Reads a platform configuration XML file and sorts its platforms into groups. XMLExtractor first
 * resolves and checks the file path in SetConfigurationFile, and that call must succeed before
 * ConfigurationUpdate; otherwise the stored path is null and the load step reports failure.
 * ConfigurationUpdate walks each platform cluster and builds an axis bitmask, a motor mask, an
 * encoder mask, graphic slot strings and per-actuator data keyed by (ACM number, actuator index).
 * Each result becomes an AifConfigurationData, added to the caller's dictionary under an
 * AifConfigurationKey. AifActuatorData and AifConfigurationData then turn the stored numeric codes
 * into readable text and an encoder type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;

namespace telneno.XMLConfigExtractor
{
    #region AifConfigurationKey

    /// <summary>
    /// Groups platforms that share an ACM count, an actuator count and an axis bitmask. Equals and
    /// GetHashCode compare by value so that equal keys built from separate platforms find the same
    /// dictionary entry.
    /// </summary>
    public class AifConfigurationKey
    {
        public int m_nAcmCount;
        public int m_nActuatorCount;
        public int m_nAxisKey;

        public AifConfigurationKey(int nAcmCount, int nActuatorCount, int nAxisKey)
        {
            m_nAcmCount = nAcmCount;
            m_nActuatorCount = nActuatorCount;
            m_nAxisKey = nAxisKey;
        }

        public override bool Equals(object oCompare)
        {
            AifConfigurationKey oKey = oCompare as AifConfigurationKey;
            if (oKey == null)
            {
                return false;
            }
            return (m_nAcmCount == oKey.m_nAcmCount && m_nActuatorCount == oKey.m_nActuatorCount && m_nAxisKey == oKey.m_nAxisKey);
        }

        public override int GetHashCode()
        {
            // Int32 hashes are the values themselves, so the key (2, 6, 5) hashes to 2 ^ 6 ^ 5 =
            // 7. Keys with swapped counts, such as (6, 2, 5), get the same hash, and Equals still
            // tells them apart.
            return m_nAcmCount.GetHashCode() ^ m_nActuatorCount.GetHashCode() ^ m_nAxisKey.GetHashCode();
        }
    }

    #endregion AifConfigurationKey

    #region AifActuatorData

    /// <summary>
    /// Holds one actuator that has a non-negative motor channel value. Assignment and position stay
    /// at -1 until the Assignation and Position arrays of the same ACM fill them in.
    /// </summary>
    public class AifActuatorData
    {
        public readonly int m_nNumber;
        public int m_nAssignation;
        public int m_nPosition;

        private const int UNASSIGNED = -1;

        public AifActuatorData(int nActuatorNumber)
        {
            m_nNumber = nActuatorNumber;
            m_nAssignation = UNASSIGNED;
            m_nPosition = UNASSIGNED;
        }

        /// <summary>
        /// Values from 0 to 63 are read as a bitmask of the six motion axes, for example 5 gives
        /// "Roll, Heave" and 0 gives an empty string. Other values need an exact table entry: 64
        /// gives "Pedal", 65 gives "Seat Mover", and -1 or any unlisted code gives "N/A".
        /// </summary>
        public string GetAssignationDescription()
        {
            string sDesc;
            if (m_nAssignation != UNASSIGNED && m_nAssignation < (int)Assignation.Pedal)
            {
                StringBuilder sb = new StringBuilder();
                // Enum.GetValues returns the values in ascending order, so the names come out from
                // Roll to Surge. The filter leaves out Pedal and SeatMover (65) so that they are
                // never split into bits.
                foreach (Assignation eValue in Enum.GetValues(typeof(Assignation)).OfType<Assignation>().Where(oValue => oValue <= Assignation.Surge))
                {
                    if ((m_nAssignation & (int)eValue) != 0)
                    {
                        // The separator is added only when text is already present, which leaves
                        // no leading comma.
                        sb.Append(String.Format("{0}{1}", sb.Length > 0 ? ", " : "", ASSIGNATION_DESCRIPTION[eValue]));
                    }
                }
                sDesc = sb.ToString();
            }
            else if (!ASSIGNATION_DESCRIPTION.TryGetValue((Assignation)m_nAssignation, out sDesc))
            {
                sDesc = UNASSIGNED_DESCRIPTION;
            }
            return sDesc;
        }

        /// <summary>
        /// The lookup is exact. -1 and unlisted codes such as 9 give "N/A", while 65535 gives
        /// "Undefined".
        /// </summary>
        public string GetPositionDescription()
        {
            string sDesc;
            if (!POSITION_DESCRIPTION.TryGetValue((Position)m_nPosition, out sDesc))
            {
                sDesc = UNASSIGNED_DESCRIPTION;
            }
            return sDesc;
        }

        #region Enumerations

        /// <summary>
        /// The first six values are single bits that can be combined. SeatMover is 65, Roll plus
        /// Pedal, and is matched only as a whole code.
        /// </summary>
        public enum Assignation
        {
            Roll = (1<<0),
            Pitch = (1<<1),
            Heave = (1<<2),
            Yaw = (1<<3),
            Sway = (1<<4),
            Surge = (1<<5),
            Pedal = (1<<6),
            SeatMover = (1<<0) + (1<<6)
        }

        /// <summary>
        /// Each inverted position is its base position plus 10, for example Rear_Left 5 becomes
        /// Rear_Left_Inverted 15. Codes 9 and 19 and above, apart from 65535, are not defined.
        /// </summary>
        public enum Position
        {
            Front_Right = 0,
            Front_Center = 1,
            Front_Left = 2,
            Rear_Right = 3,
            Rear_Center = 4,
            Rear_Left = 5,
            Middle_Right = 6,
            Middle_Center = 7,
            Middle_Left = 8,
            Front_Right_Inverted = 10,
            Front_Center_Inverted = 11,
            Front_Left_Inverted = 12,
            Rear_Right_Inverted = 13,
            Rear_Center_Inverted = 14,
            Rear_Left_Inverted = 15,
            Middle_Right_Inverted = 16,
            Middle_Center_Inverted = 17,
            Middle_Left_Inverted = 18,
            Undefined = 65535
        }

        #endregion Enumerations

        #region Description

        public static readonly Dictionary<Assignation, string> ASSIGNATION_DESCRIPTION = new Dictionary<Assignation, string>()
        {
            { Assignation.Roll, "Roll" },
            { Assignation.Pitch, "Pitch" },
            { Assignation.Heave, "Heave" },
            { Assignation.Yaw, "Yaw" },
            { Assignation.Sway, "Sway" },
            { Assignation.Surge, "Surge" },
            { Assignation.Pedal, "Pedal" },
            { Assignation.SeatMover, "Seat Mover" },
        };

        public static readonly Dictionary<Position, string> POSITION_DESCRIPTION = new Dictionary<Position, string>()
        {
            { Position.Front_Right, "Front Right" },
            { Position.Front_Center, "Front Center" },
            { Position.Front_Left, "Front Left" },
            { Position.Rear_Right, "Rear Right" },
            { Position.Rear_Center, "Rear Center" },
            { Position.Rear_Left, "Rear Left" },
            { Position.Middle_Right, "Middle Right" },
            { Position.Middle_Center, "Middle Center" },
            { Position.Middle_Left, "Middle Left" },
            { Position.Front_Right_Inverted, "Front Right (inverted)" },
            { Position.Front_Center_Inverted, "Front Center (inverted)" },
            { Position.Front_Left_Inverted, "Front Left (inverted)" },
            { Position.Rear_Right_Inverted, "Rear Right (inverted)" },
            { Position.Rear_Center_Inverted, "Rear Center (inverted)" },
            { Position.Rear_Left_Inverted, "Rear Left (inverted)" },
            { Position.Middle_Right_Inverted, "Middle Right (inverted)" },
            { Position.Middle_Center_Inverted, "Middle Center (inverted)" },
            { Position.Middle_Left_Inverted, "Middle Left (inverted)" },
            { Position.Undefined, "Undefined" }
        };

        /// <summary>
        /// Returned whenever a code has no entry in the description tables.
        /// </summary>
        private static readonly String UNASSIGNED_DESCRIPTION = "N/A";

        #endregion Description
    }

    #endregion AifActuatorData

    #region AifConfigurationData

    /// <summary>
    /// Holds one parsed platform. The constructor keeps the dictionaries it receives as references,
    /// so changes the caller makes to them later show up here.
    /// </summary>
    public class AifConfigurationData
    {
        #region Members

        public int m_nConfigurationId;
        public string m_sDescription;
        /// <summary>
        /// Each value is a comma-separated list of slot names for one actuator location.
        /// </summary>
        public Dictionary<ActLocation, string> m_cGraphicData;
        /// <summary>
        /// Holds only the enabled axes, each mapped to true. An axis that is absent is disabled.
        /// </summary>
        public Dictionary<string, bool> m_cAxisData;
        /// <summary>
        /// Bit (ACM number * 3 + encoder index) is set when that encoder's type value is positive.
        /// </summary>
        public int m_nEncoderMask;
        /// <summary>
        /// One bit per MotChan entry in document order, set when the channel value is non-negative.
        /// </summary>
        public int m_nMotorMask;
        public Dictionary<KeyValuePair<int, int>, AifActuatorData> m_cActuatorData; // Key = KeyValuePair<Acm Number, Actuator Index>, Value = AifActuatorData

        #endregion Members

        #region Accessors

        /// <summary>
        /// Built anew on each access from every graphic string, split on commas, with duplicates
        /// removed. For example "1,2" and "2,3" give 1, 2, 3. The parts are not trimmed, so " 2"
        /// and "2" count as different slots.
        /// </summary>
        public List<string> m_cSlots
        {
            get
            {
                List<string> cSlots = new List<string>();
                foreach (string sSlot in m_cGraphicData.Values)
                {
                    cSlots.AddRange(sSlot.Split(','));
                }
                return cSlots.Distinct().ToList();
            }
        }

        #endregion Accessors

        #region Constructor

        public AifConfigurationData(int nConfigurationId, string sDescription, Dictionary<ActLocation, string> cGraphicData, Dictionary<string, bool> cAxisData, int nEncoderMask, int nMotorMask, Dictionary<KeyValuePair<int, int>, AifActuatorData> cActuatorData)
        {
            m_nConfigurationId = nConfigurationId;
            m_sDescription = sDescription;
            m_cGraphicData = cGraphicData;
            m_cAxisData = cAxisData;
            m_nEncoderMask = nEncoderMask;
            m_nMotorMask = nMotorMask;
            m_cActuatorData = cActuatorData;
        }

        #endregion Constructor

        #region Services

        /// <summary>
        /// Checks run in order. A motor mask of -1 gives Undefined, an encoder mask of 0 gives
        /// Relative, and an encoder mask equal to the motor mask gives Absolute. Any other pair
        /// gives Mix, for example motor 7 with encoder 3.
        /// </summary>
        public EncoderType AcmEncoding
        {
            get
            {
                if (m_nMotorMask == UNDEFINED_MOTOR_MASK)
                {
                    return EncoderType.Undefined;
                }
                if (m_nEncoderMask == 0)
                {
                    return EncoderType.Relative;
                }
                if (m_nEncoderMask == m_nMotorMask)
                {
                    return EncoderType.Absolute;
                }
                return EncoderType.Mix;
            }
        }

        #endregion Services

        #region Enumerations

        /// <summary>
        /// These keys are used in m_cGraphicData. ACT_NODE maps the short tags in the XML onto
        /// them.
        /// </summary>
        public enum ActLocation : int
        {
            FrontLeft = 0,
            FrontCenter,
            FrontRight,
            BackLeft,
            BackCenter,
            BackRight,
            Yaw,
            Sway,
            Surge
        }

        public enum EncoderType : int
        {
            Undefined = 0,
            Absolute = 1,
            Relative = 2,
            Mix = 3
        }

        #endregion Enumerations

        #region Resources

        private const int UNDEFINED_MOTOR_MASK = -1;

        #endregion Resources
    }

    #endregion AifConfigurationData

    #region XMLExtractor

    public class XMLExtractor
    {
        #region Delegates

        /// <summary>
        /// Receives status text together with an indentation level. Notify always passes 0 as the
        /// level.
        /// </summary>
        public delegate void FNotification(string sNotification, uint nIndentation);

        #endregion Delegates


        #region Resources

        /// <summary>
        /// Used as the bit stride per ACM when the encoder mask is built.
        /// </summary>
        private const int SLOT_NUMBER_COUNT = 3;        // 3 slots per ACM

        #endregion Resources

        #region Members

        /// <summary>
        /// May be null; Notify checks it before calling.
        /// </summary>
        private readonly FNotification m_fOnNotification;

        /// <summary>
        /// Set only by SetConfigurationFile, and reset to null when that call fails.
        /// </summary>
        private string m_sConfigurationFile;

        #endregion Members

        #region Constructor

        public XMLExtractor(FNotification fOnNotification)
        {
            m_fOnNotification = fOnNotification;
        }

        #endregion Constructor

        #region Services

        /// <summary>
        /// The path is the parent of the executable's directory, plus "Configuration", plus the
        /// given name. An assembly in &lt;root&gt;/bin therefore gives
        /// &lt;root&gt;/Configuration/&lt;name&gt;. An empty name or a missing file clears the
        /// stored path and returns false.
        /// </summary>
        public bool SetConfigurationFile(string sConfigurationFile)
        {
            if (String.IsNullOrEmpty(sConfigurationFile))
            {
                Notify("Configuration file not available");
                m_sConfigurationFile = null;
                return false;
            }
            m_sConfigurationFile = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, "Configuration", sConfigurationFile);
            if (!File.Exists(m_sConfigurationFile))
            {
                Notify(String.Format("Configuration file {0} does not exist", m_sConfigurationFile));
                m_sConfigurationFile = null;
                return false;
            }
            return true;
        }

        public string GetConfigurationFilename()
        {
            return (m_sConfigurationFile);
        }

        /// <summary>
        /// Appends to the caller's dictionary and never clears it, so each call adds its platforms
        /// again. Any parse exception stops the whole run and returns false, and platforms added
        /// before the failing one stay in the dictionary.
        /// </summary>
        public bool ConfigurationUpdate(ref Dictionary<AifConfigurationKey, List<AifConfigurationData>> cAifConfigurations)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(m_sConfigurationFile);
            }
            catch (Exception oException)
            {
                Notify(String.Format("Failed to load configuration file: {0}", oException.Message));
                return false;
            }

            try
            {
                // Each Cluster in the array named "Platform Configs" is one platform. The path
                // expects a root element named Cluster.
                foreach (XmlNode oPlatformConfigs in doc.SelectNodes("Cluster/Array[Name = 'Platform Configs']/Cluster"))
                {
                    // SelectSingleNode takes only the first matching AIF cluster. A missing node
                    // stays null here and throws when it is read at the end, which aborts the
                    // parse through the catch.
                    XmlNode oAifId = oPlatformConfigs.SelectSingleNode("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/*[Name = 'Platform ID']/Val");
                    XmlNode oDescription = oPlatformConfigs.SelectSingleNode("String[Name = 'Description']/Val");

                    // ACM number
                    XmlNode oAcmCount = oPlatformConfigs.SelectSingleNode("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/*[Name = 'NumACMs']/Val");

                    // Actuator number
                    XmlNode oActuatorCount = oPlatformConfigs.SelectSingleNode("*[Name = 'Nb Actuators']/Val");

                    // AIF Axis key
                    int nAxisKey = 0;
                    Dictionary<string, bool> cAxisData = new Dictionary<string, bool>();
                    // Only Boolean nodes whose Val is "1" and whose name is in AXIS_NODE count. R
                    // and H set give 1 + 4 = 5. A repeated name throws in Add and aborts the
                    // parse.
                    foreach (XmlNode oNode in oPlatformConfigs.SelectNodes("Cluster[Name = 'Axes']/Boolean"))
                    {
                        AxisKey eKey;
                        if (oNode.SelectSingleNode("Val").InnerText == "1" && AXIS_NODE.TryGetValue(oNode.SelectSingleNode("Name").InnerText, out eKey))
                        {
                            nAxisKey += (int)eKey;
                            cAxisData.Add(oNode.SelectSingleNode("Name").InnerText, true);
                        }
                    }

                    // Motor behaviour
                    int nMotorMask = 0;
                    int nShift = 0;
                    XmlNode oMotorChannel = oPlatformConfigs.SelectSingleNode("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/Array[Name = 'MotChan']");
                    // Bits follow document order across the whole MotChan array. Channel values 0,
                    // 1, -1, 2 set bits 0, 1 and 3, which gives 11. Text that is not an integer
                    // throws and aborts the parse.
                    foreach (XmlNode oValue in oMotorChannel.SelectNodes("I8/Val"))
                    {
                        int nMotor = Int32.Parse(oValue.InnerText);
                        nMotorMask += ((nMotor >= 0) ? 1 : 0) << nShift++;
                    }

                    // Encoder behaviour
                    int nEncoderMask = 0;
                    // Handles each EncType array. The ACM number comes from the sibling "ACM Num"
                    // field of the same AIF cluster.
                    foreach (XmlNode oNode in oPlatformConfigs.SelectNodes("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/Array[Name = 'EncType']"))
                    {
                        int nAcmNumber = Int32.Parse(oNode.SelectSingleNode("../U16[Name = 'ACM Num']/Val").InnerText);
                        int nIndex = 0;
                        foreach (XmlNode oValue in oNode.SelectNodes("U16/Val"))
                        {
                            int nEncoder = Int32.Parse(oValue.InnerText) > 0 ? 1 : 0;    // Now Relative or Absolute
                            // In C# + binds tighter than <<, so the shift is (ACM * 3 + index).
                            // ACM 1 with values 0, 2, 1 sets bits 4 and 5, which gives 48.
                            nEncoderMask += (nEncoder << (nAcmNumber * SLOT_NUMBER_COUNT) + nIndex);
                            nIndex++;
                        }
                    }

                    // Graphic data
                    Dictionary<AifConfigurationData.ActLocation, string> cGraphicData = new Dictionary<AifConfigurationData.ActLocation, string>();
                    // Names not found in ACT_NODE and empty values are skipped. A repeated
                    // location overwrites the earlier entry, because the indexer is used instead
                    // of Add.
                    foreach (XmlNode oNode in oPlatformConfigs.SelectNodes("Cluster[Name = 'Graphic Data']/String"))
                    {
                        string sLocation = oNode.SelectSingleNode("Name").InnerText;
                        string sArray = oNode.SelectSingleNode("Val").InnerText;
                        AifConfigurationData.ActLocation eLocation;
                        if (!String.IsNullOrEmpty(sArray) && ACT_NODE.TryGetValue(sLocation, out eLocation))
                        {
                            cGraphicData[eLocation] = sArray;
                        }
                    }

                    // Processing
                    Dictionary<KeyValuePair<int, int>, AifActuatorData> cActuatorData = new Dictionary<KeyValuePair<int, int>, AifActuatorData>();
                    XmlNode oActuatorChannel = oPlatformConfigs.SelectSingleNode("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/Array[Name = 'MotChan']");
                    // The second Dimsize of MotChan gives the actuators per ACM, and the flat I8
                    // list is split row by row. With 3 per ACM, entry 7 becomes key (2, 1). A size
                    // of 0 throws on the first non-negative channel.
                    int nActuatorPerAcmCount = Int32.Parse(oActuatorChannel.SelectSingleNode("Dimsize[position() = 2]").InnerText);
                    int nIdx = 0;
                    foreach (XmlNode oValue in oActuatorChannel.SelectNodes("I8/Val"))
                    {
                        int nActuatorNumber = Int32.Parse(oValue.InnerText);
                        if (nActuatorNumber >= 0)
                        {
                            // Only non-negative channels create an actuator. The index increases
                            // for every entry, so keys never repeat.
                            cActuatorData.Add(new KeyValuePair<int, int>(nIdx / nActuatorPerAcmCount, nIdx % nActuatorPerAcmCount), new AifActuatorData(nActuatorNumber));
                        }
                        nIdx++;
                    }

                    // The key uses the ACM number read from the XML, while the actuators were
                    // keyed by MotChan row. A value is kept only where both agree on an existing
                    // actuator; values for other keys are dropped.
                    foreach (XmlNode oNode in oPlatformConfigs.SelectNodes("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/Array[Name = 'Assignation']"))
                    {
                        int nAcmNumber = Int32.Parse(oNode.SelectSingleNode("../U16[Name = 'ACM Num']/Val").InnerText);
                        int nActuatorIdx = 0;
                        foreach (XmlNode oValue in oNode.SelectNodes("I16/Val"))
                        {
                            KeyValuePair<int, int> cActuatorKey = new KeyValuePair<int, int>(nAcmNumber, nActuatorIdx);
                            int nAssignation = Int32.Parse(oValue.InnerText);
                            if (cActuatorData.ContainsKey(cActuatorKey))
                            {
                                cActuatorData[cActuatorKey].m_nAssignation = nAssignation;
                            }
                            nActuatorIdx++;
                        }
                    }
                    // Follows the same rules as the assignment pass above, filling positions
                    // instead.
                    foreach (XmlNode oNode in oPlatformConfigs.SelectNodes("Array[Name = 'AIFs']/Cluster[Name = 'AIF']/Array[Name = 'Position']"))
                    {
                        int nAcmNumber = Int32.Parse(oNode.SelectSingleNode("../U16[Name = 'ACM Num']/Val").InnerText);
                        int nActuatorIdx = 0;
                        foreach (XmlNode oValue in oNode.SelectNodes("I16/Val"))
                        {
                            KeyValuePair<int, int> cActuatorKey = new KeyValuePair<int, int>(nAcmNumber, nActuatorIdx);
                            int nPosition = Int32.Parse(oValue.InnerText);
                            if (cActuatorData.ContainsKey(cActuatorKey))
                            {
                                cActuatorData[cActuatorKey].m_nPosition = nPosition;
                            }
                            nActuatorIdx++;
                        }
                    }

                    // The counts come from the XML fields NumACMs and "Nb Actuators", not from the
                    // number of actuators parsed above.
                    AifConfigurationKey cConfigurationKey = new AifConfigurationKey(Int32.Parse(oAcmCount.InnerText), Int32.Parse(oActuatorCount.InnerText), nAxisKey);
                    // The list is created the first time a key appears. Platforms with the same
                    // key then collect in file order.
                    if (!cAifConfigurations.ContainsKey(cConfigurationKey))
                    {
                        cAifConfigurations.Add(cConfigurationKey, new List<AifConfigurationData>());
                    }
                    cAifConfigurations[cConfigurationKey].Add(new AifConfigurationData(Int32.Parse(oAifId.InnerText), oDescription.InnerText, cGraphicData, cAxisData, nEncoderMask, nMotorMask, cActuatorData));
                }
            }
            catch (Exception oException)
            {
                Notify(String.Format("Parsing exception in configuration file: {0}", oException.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse lookup of the XML tag for a location, for example Sway gives "Sw". A value not
        /// in the table gives null, because the default pair has a null key.
        /// </summary>
        public string GetKeyByValue(AifConfigurationData.ActLocation eLocation)
        {
            return ACT_NODE.FirstOrDefault(x => x.Value == eLocation).Key;
        }
        #endregion Services

        #region Utils

        /// <summary>
        /// Does nothing when no callback was supplied.
        /// </summary>
        private void Notify(string sNotification)
        {
            if (m_fOnNotification != null)
            {
                m_fOnNotification(sNotification, 0);
            }
        }

        #endregion Utils

        #region Config

        #region Enumerations

        /// <summary>
        /// These bits match the low six bits of AifActuatorData.Assignation, Roll = 1 through Surge
        /// = 32, so both masks use the same bit meaning.
        /// </summary>
        public enum AxisKey : int
        {
            Roll = (1 << 0),
            Pitch = (1 << 1),
            Heave = (1 << 2),
            Yaw = (1 << 3),
            Sway = (1 << 4),
            Surge = (1 << 5)
        }

        #endregion Enumerations

        #region Tree resources

        /// <summary>
        /// The keys match the Name text of the Boolean axis nodes exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, AxisKey> AXIS_NODE = new Dictionary<string, AxisKey>()
        {
            { "R", AxisKey.Roll },
            { "P", AxisKey.Pitch },
            { "H", AxisKey.Heave },
            { "Y", AxisKey.Yaw },
            { "Sw", AxisKey.Sway },
            { "Su", AxisKey.Surge }
        };

        /// <summary>
        /// Also read in reverse by GetKeyByValue. "Y", "Sw" and "Su" also appear in AXIS_NODE, but
        /// the two tables are looked up from separate node sets.
        /// </summary>
        private static readonly Dictionary<string, AifConfigurationData.ActLocation> ACT_NODE = new Dictionary<string, AifConfigurationData.ActLocation>()
        {
            { "FL", AifConfigurationData.ActLocation.FrontLeft },
            { "FC", AifConfigurationData.ActLocation.FrontCenter },
            { "FR", AifConfigurationData.ActLocation.FrontRight },
            { "BL", AifConfigurationData.ActLocation.BackLeft },
            { "BC", AifConfigurationData.ActLocation.BackCenter },
            { "BR", AifConfigurationData.ActLocation.BackRight },
            { "Y", AifConfigurationData.ActLocation.Yaw },
            { "Sw", AifConfigurationData.ActLocation.Sway },
            { "Su", AifConfigurationData.ActLocation.Surge }
        };

        #endregion Tree resources

        #endregion Config
    }

    #endregion XMLExtractor
}
