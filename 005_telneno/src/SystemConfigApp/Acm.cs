/*
 * Holds what is known about one ACM-type device behind a communication unit: its seat address,
 * serial, firmware versions, model, master or slave role, status text and attached actuators. The
 * constructor parses version text shaped like "name:number;name:number" into a dictionary through
 * the static ExtractVersions, and actuators reuse that parser for their own version text. Static
 * tables map KineChain device types to models, models to display names and models to slot counts.
 * Lookups that miss fall back to a generic "ACM" name or to zero slots. Coherence checks compare
 * each actuator's configured product id with the id the device reports.
 */
using telneno.KineChain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telneno.SystemConfigApp
{
    public class Acm
    {
        public const ushort MAX_SLOT_SUPPORTED_BY_SEAT = 3;
        /// <summary>
        /// Role suffixes that GetSimpleName appends only for models whose ACM_SIMPLE_NAME entry has
        /// Item2 set to true.
        /// </summary>
        public const string MASTER_DISPLAY_NAME = "Main";
        public const string SLAVE_DISPLAY_NAME = "Secondary";

        private SeatNumber m_oAcmAddress;
        private readonly Dictionary<string, int> m_cVersions;
        private readonly List<Actuator> m_cActuators;
        private readonly string m_sSerial;
        private ushort m_nActPid;
        /// <summary>
        /// Set by the constructor and changeable through IsSlave; it picks the Secondary or Main
        /// suffix in GetSimpleName.
        /// </summary>
        private bool m_bIsSlave;
        private string m_sStatusDescription;
        private readonly uint m_nDofConfiguration;
        private readonly ModelType m_eAcmModel;

        /// <summary>
        /// The virtual models (1000 and up) have no ACM_SLOT_COUNT entry, so GetSupportedSlotCount
        /// returns 0 for them.
        /// </summary>
        public enum ModelType
        {
            Acm2 = 0,
            AcmLite = 1,
            AcmLiteDualVolt = 2,

            ScorpionEndDriver = 3,
            ScorpionCentral = 4,
            AcmC2000 = 5,

            // Virtual model (Only software usage)
            AcmWithKca = 1000,
            AcmWithXRS = 1001,
        };
        /// <summary>
        /// One actuator described twice: Configured is the expected model and Embedded is the model
        /// the device reports. IsCoherent compares the two.
        /// </summary>
        public class Actuator
        {
            /// <summary>
            /// Stays null until SetVersions runs, and the Versions getter reads it, so SetVersions
            /// must be called before Versions is read.
            /// </summary>
            private Dictionary<string, int> m_cVersions = null;
            public Actuator()
            {
                Configured = new Model();
                Embedded = new Model();
            }
            public Model Configured { get; set; }
            public Model Embedded { get; set; }
            public string Serial { get; set; }
            public uint Axis { get; set; }
            public bool IsCoherent
            {
                // Coherent when the product ids match, or when the embedded id is 0 (the Model
                // constructor default) or 254 or more. Example: configured 12 with embedded 0
                // gives true, and configured 12 with embedded 13 gives false.
                get { return Configured.ProductId == Embedded.ProductId || Embedded.ProductId == 0 || Embedded.ProductId >= 254; }
            }
            public void SetVersions(string sVersions)
            {
                m_cVersions = Acm.ExtractVersions(sVersions);
            }
            public string Versions
            {
                // Renders the parsed map back as text. Example: the input "A:3;B:1" gives "Version
                // A: 3, B: 1".
                get { return string.Format("Version {0}", string.Join(", ", m_cVersions.Select(x => x.Key + ": " + x.Value.ToString()).ToArray())); }
            }
            public class Model
            {
                private string m_sName;
                private int m_nVendorId;
                private int m_nProductId;

                public Model()
                {
                    m_sName = "";
                    m_nVendorId = 0;
                    m_nProductId = 0;
                }
                public int VendorId => m_nVendorId;
                public int ProductId => m_nProductId;
                public string Name
                {
                    get { return m_sName; }
                    set { m_sName = value; }
                }
                /// <summary>
                /// Expects "vendor.product". For example, "5.12" sets vendor 5 and product 12. A
                /// non-numeric part leaves that id at 0, because TryParse writes 0 when it fails.
                /// Parts after the second are ignored, and input without a '.' throws
                /// IndexOutOfRangeException on cIds[1].
                /// </summary>
                public void SetVendorAndProductId(string sIds)
                {
                    string[] cIds = sIds.Split('.');
                    _ = int.TryParse(cIds[0], out m_nVendorId);
                    _ = int.TryParse(cIds[1], out m_nProductId);
                }
            };
        }

        // this dictionary is use to convert the KCA device type to the new ACM device type
        public static readonly Dictionary<CommUnitInfo.KineChainDeviceType, ModelType> ACM_DEFAULT_MODEL = new()
        {
            { CommUnitInfo.KineChainDeviceType.Kca, ModelType.AcmWithKca},
            { CommUnitInfo.KineChainDeviceType.MasterAcm, ModelType.Acm2},
            { CommUnitInfo.KineChainDeviceType.SlaveAcm, ModelType.Acm2},
            { CommUnitInfo.KineChainDeviceType.ScorpionCentral, ModelType.ScorpionCentral},
            { CommUnitInfo.KineChainDeviceType.ScorpionEndDriver, ModelType.ScorpionEndDriver},
            { CommUnitInfo.KineChainDeviceType.MasterAcmC2000, ModelType.AcmC2000},
            { CommUnitInfo.KineChainDeviceType.SlaveAcmC2000, ModelType.AcmC2000}
        };

        /// <summary>
        /// Item1 is the display text. Item2 says whether GetSimpleName adds the Main or Secondary
        /// role suffix.
        /// </summary>
        private static readonly Dictionary<ModelType, Tuple<string, bool>> ACM_SIMPLE_NAME = new()
        {
            { ModelType.Acm2,                new Tuple<string, bool>("ACM-II", true)},
            { ModelType.AcmLite,             new Tuple<string, bool>("ACM (G3)", true)},
            { ModelType.AcmLiteDualVolt,     new Tuple<string, bool>("ACM (G3)", true)},
            { ModelType.ScorpionEndDriver,   new Tuple<string, bool>("Haptic Actuator", false)},
            { ModelType.ScorpionCentral,     new Tuple<string, bool>("Haptic Bridge", false)},
            { ModelType.AcmWithKca,          new Tuple<string, bool>("ACM (with KCA)", false)},
            { ModelType.AcmWithXRS,          new Tuple<string, bool>("ACM (with XRS)", false)},
            { ModelType.AcmC2000,          new Tuple<string, bool>("ACM G3 FLEX", true)}
        };

        // This dictionary describes how many slot is supported by which ACM model. When newer models are supported, an entry should be added and the model in the current..
        // model list should be verified to use the new information accordingly
        public static readonly Dictionary<ModelType, ushort> ACM_SLOT_COUNT = new()
        {
            { ModelType.Acm2,                3},
            { ModelType.AcmLite,             2},
            { ModelType.AcmLiteDualVolt,     2},
            { ModelType.ScorpionEndDriver,   1},
            { ModelType.ScorpionCentral,     0},
            { ModelType.AcmC2000,            2 }
        };


        /// <summary>
        /// The actuator list is stored as given, not copied, and GetActuators returns that same
        /// list, so the caller and this object share it. ActPid starts at 0 and Status starts
        /// empty.
        /// </summary>
        public Acm(SeatNumber oSeatNumber, string sSerial, string sVersions, uint nDofConfiguration, ModelType eAcmModel, bool bIsSlave, List<Actuator> cActuators)
        {
            m_cVersions = ExtractVersions(sVersions);
            m_cActuators = cActuators;
            m_oAcmAddress = oSeatNumber;
            m_sSerial = sSerial;
            m_nActPid = 0;
            m_bIsSlave = bIsSlave;
            m_sStatusDescription = "";
            m_nDofConfiguration = nDofConfiguration;
            m_eAcmModel = eAcmModel;
        }
        public string Serial => m_sSerial;
        public ushort ActPid
        {
            get { return m_nActPid; }
            set { m_nActPid = value; }
        }
        public bool IsSlave
        {
            get { return m_bIsSlave; }
            set { m_bIsSlave = value; }
        }
        public SeatNumber AcmAddress => m_oAcmAddress;
        /// <summary>
        /// Splits on ';' into entries and each entry on ':'. Only entries with exactly two parts
        /// and an integer second part are kept. Example: "fw:12;boot:3;bad" gives {fw: 12, boot:
        /// 3}. A repeated name makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, int> ExtractVersions(string sVersions)
        {
            Dictionary<string, int> cVersions = new Dictionary<string, int>();
            string[] cFirmwareInfo = sVersions.Split(';');
            foreach (string sModel in cFirmwareInfo)
            {
                string[] cModelInfo = sModel.Split(':');
                if (cModelInfo.GetLength(0) == 2)
                {
                    int nVersion = 0;
                    if (int.TryParse(cModelInfo[1], out nVersion)) { cVersions.Add(cModelInfo[0], nVersion); }
                }
            }
            return cVersions;
        }
        public string Versions
        {
            get { return string.Format("Version {0}", string.Join(", ", m_cVersions.Select(x => x.Key + ": " + x.Value.ToString()).ToArray())); }
        }
        public List<Actuator> GetActuators()
        {
            return m_cActuators;
        }
        public string Status
        {
            get { return m_sStatusDescription; }
            set { m_sStatusDescription = value; }
        }
        public uint DofConfiguration => m_nDofConfiguration;
        public ModelType AcmModel => m_eAcmModel;
        public ushort GetSupportedSlotCount()
        {
            // A model with no ACM_SLOT_COUNT entry, such as AcmWithKca or AcmWithXRS, reports 0
            // slots.
            if (!ACM_SLOT_COUNT.TryGetValue(m_eAcmModel, out ushort nSlot)) { nSlot = 0; }
            return nSlot;
        }
        public string GetSimpleName()
        {
            // An unlisted model is shown as "ACM" and still gets the role suffix.
            if (!ACM_SIMPLE_NAME.TryGetValue(m_eAcmModel, out Tuple<string, bool> cModelName)) { cModelName = new Tuple<string, bool>("ACM", true); }
            string sSlaveInfo = "";
            if (cModelName.Item2) { sSlaveInfo = string.Format(" ({0})", m_bIsSlave ? SLAVE_DISPLAY_NAME : MASTER_DISPLAY_NAME); }
            string sSerial = "";
            if (!string.IsNullOrEmpty(m_sSerial))
            {
                sSerial = string.Format(" ({0})", m_sSerial);
            }
            // Example: an Acm2 slave with serial "X1" gives "ACM-II (Secondary) (X1)". A
            // ScorpionCentral with an empty serial gives just "Haptic Bridge".
            return string.Format("{0}{1}{2}", cModelName.Item1, sSlaveInfo, sSerial);
        }
        /// <summary>
        /// Returns false at the first incoherent actuator. An empty actuator list counts as
        /// coherent.
        /// </summary>
        public bool AreActuatorsCoherent()
        {
            foreach (Actuator oAct in m_cActuators)
            {
                if (!oAct.IsCoherent) { return false; }
            }
            return true;
        }

    }

}
