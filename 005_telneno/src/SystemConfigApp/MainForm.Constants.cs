/*
 * Holds MainForm's static lookup tables: connector letters, axis names to Manager.AxisKey values,
 * actuator type ids to display names, and ACM models to picture name prefixes. It also provides
 * two shared fonts and a pair of wrappers that choose the progress bar mode. The tables are built
 * once per process and shared by every form instance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace telneno.SystemConfigApp {
    /// <summary>
    /// Main window of the System Configuration application.
    /// </summary>
    public partial class MainForm : Form {
        #region Constants
        /// <summary>
        /// The 26 letters A to Z in order, so index 0 gives A and index 25 gives Z; an index past
        /// 25 throws.
        /// </summary>
        private static readonly string[] CONNECTOR_IDENT_SERIES = {
            "A",
            "B",
            "C",
            "D",
            "E",
            "F",
            "G",
            "H",
            "I",
            "J",
            "K",
            "L",
            "M",
            "N",
            "O",
            "P",
            "Q",
            "R",
            "S",
            "T",
            "U",
            "V",
            "W",
            "X",
            "Y",
            "Z"
        };
        /// <summary>
        /// The keys are the same words as the axis check box and label texts, and the default
        /// string comparer matches them case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, Manager.AxisKey> AXIS_ITEM = new() {
            {
                "Roll",
                Manager.AxisKey.Roll
            },
            {
                "Pitch",
                Manager.AxisKey.Pitch
            },
            {
                "Heave",
                Manager.AxisKey.Heave
            },
            {
                "Yaw",
                Manager.AxisKey.Yaw
            },
            {
                "Sway",
                Manager.AxisKey.Sway
            },
            {
                "Surge",
                Manager.AxisKey.Surge
            }
        };
        /// <summary>
        /// Several ids share a name (17 and 40 both read 1.5in - i Series - 250lb), so a name
        /// cannot be mapped back to a single id.
        /// </summary>
        private static readonly Dictionary<int, string> ACTUATOR_CONSUMER_NAME = new() {
            {
                17,
                "1.5in - i Series - 250lb"
            },
            {
                19,
                "1.5in - HD Series - 250lb"
            },
            {
                35,
                "3in - i Series - 250lb"
            },
            {
                18,
                "1.5in - i Series - 400lb"
            },
            {
                20,
                "1.5in - HD Series - 400lb"
            },
            {
                32,
                "3in - i Series - 400lb"
            },
            {
                36,
                "6in - HD Series - 500lb"
            },
            {
                40,
                "1.5in - i Series - 250lb"
            },
            {
                41,
                "1.5in - HD Series - 250lb"
            },
            {
                42,
                "3in - i Series - 250lb"
            },
            {
                43,
                "1.5in - i Series - 400lb"
            }
        };
        /// <summary>
        /// Static instances, so every use refers to the same Font objects.
        /// </summary>
        private static readonly Font DEFAULT_FONT = new("Segoe UI", 11.0f);
        private static readonly Font FONT_TALL = new("Segoe UI", 13.0f);

        /// <summary>
        /// AcmLite, AcmLiteDualVolt and AcmC2000 share the Gen3_ prefix, so they yield the same
        /// picture name prefix.
        /// </summary>
        private static readonly Dictionary<Acm.ModelType, string> MASTER_ACM_CONFIG_PICTURE = new() {
            {
                Acm.ModelType.Acm2,
                "Acm"
            },
            {
                Acm.ModelType.AcmLite,
                "Gen3_"
            },
            {
                Acm.ModelType.AcmLiteDualVolt,
                "Gen3_"
            },
            {
                Acm.ModelType.ScorpionCentral,
                "Scorpion_"
            },
            {
                Acm.ModelType.AcmC2000,
                "Gen3_"
            }
        };
        #endregion
        private enum EProgressBarMode {
            eMarquee,
            eBlock
        }
        /// <summary>
        /// Both wrappers go through SwitchProgressBarMode, each with one of the two
        /// EProgressBarMode values.
        /// </summary>
        private void SetProgressBarBlockMode() {
            SwitchProgressBarMode(EProgressBarMode.eBlock);
        }
        private void SetProgressBarMarqueeMode() {
            SwitchProgressBarMode(EProgressBarMode.eMarquee);
        }
    }
}
