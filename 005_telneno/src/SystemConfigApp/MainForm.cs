/*
 * Drives a Windows Forms window with tabs for firmware update, configuration and ACM rank
 * switching, all fed by one Manager that reports comm-unit changes and firmware progress back
 * through the two callbacks handed to it in the constructor. The constructor builds a borderless
 * drag bar and close label, maps actuator locations to labels, checks for administrator rights and
 * prepares an updater. MainForm_Load then checks for updates, initializes the manager and connects
 * to its service. Notify writes timestamped lines to the details box from any thread.
 * UpdateCommUnitForFirmwareUpdate rebuilds the firmware tree as comm unit, platform, ACM and
 * actuator levels.
 */
using telneno.XMLConfigExtractor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace telneno.SystemConfigApp
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public partial class MainForm : Form
    {
        /// <summary>
        /// Image list indexes for tree nodes below the comm-unit level; comm-unit nodes take their
        /// image index from the cast of UnitStatus() instead.
        /// </summary>
        private const int LOGO_DEVICE_PNG_INDEX_KCU = 4;
        private const int LOGO_DEVICE_PNG_INDEX_PLATFORM = 5;
        private const int LOGO_DEVICE_PNG_INDEX_ACM = 6;
        private const int LOGO_DEVICE_PNG_INDEX_ACTUATOR = 7;

        private const int PROGRESS_BAR_RECEPTION_PORT = 61400;
        private const int PROGRESS_BAR_SEND_PORT = 61500;

        /// <summary>
        /// Enumeration time limit in milliseconds: 120000 ms is two minutes.
        /// </summary>
        private const int ENUMERATION_TIMEOUT_MS = 120000;
        /// <summary>
        /// Comm-unit node text as name then bracketed status, so a unit "U1" with status "Ready"
        /// shows as "U1 [Ready]".
        /// </summary>
        private const string FIRMWARE_COMM_UNIT_FORMAT = "{0} [{1}]";
        private const string FIRMWARE_DEVICE_FORMAT = "{0} {1}";
        private const string FIRMWARE_RANK_FORMAT = "ACM {0}";
        /// <summary>
        /// The 00 format pads to two digits, so the first platform of a comm unit reads "Platform
        /// 01".
        /// </summary>
        private const string PLATFORM_FORMAT = "Platform {0:00}";
        private const string EXIT_RUNNING_MSG = "Operation in progress, exiting the application is not recommended but the operation in progress will continue.";
        private const string PROGRESS_RUNNING_MSG = "Operation in progress. This may take a few minutes.\nPlease wait ...";
        private const string FIRMWARE_UPDATE_MSG = "Avoid disconnecting or powering off TELNENO hardware while the firmware update is in progress. Interrupting the process may cause problems.";
        private const string CONFIG_UPDATE_MSG = "Avoid disconnecting or powering off TELNENO hardware while the configuration update is in progress. Interrupting the process may cause problems.";
        private const string ADMIN_MSG = "This application requires to be executed as an administrator user. Please restart this application as an administrator user.";
        private const string CONFIG_MISMATCH_MSG = "The requested configuration does not match the actual configuration";
        private const string SYSTEM_RELATIVE_MISMATCH_MSG = "Current configuration is Relative Encoder (GEN-I) while requested configuration is potentially Absolute Encoder (GEN-II). Proceed with update?";
        private const string SYSTEM_ABS_MISMATCH_MSG = "Current configuration is potentially Absolute Encoder (GEN-II) while requested configuration is Relative Encoder (GEN-I). Proceed with update?";
        private const string FIRMWARE_RANK_CONFIG_CHANGE_NEEDED = "You may need to change your system configuration by using the Configuration Update tool.";

        readonly object m_oFirmwareCommUnitTreeViewLock;

        readonly Manager m_oManager;
        Thread m_oProcessThread;
        CancellationTokenSource m_oCancelProcessThreadTokenSource;
        readonly bool m_bIsAdmin;
        /// <summary>
        /// Last comm unit chosen in the configuration combo; null until a selection is made.
        /// </summary>
        string m_sConfigPreviousCommUnitSelection;
        readonly Dictionary<AifConfigurationData.ActLocation, Label> m_cConfigActuatorLocation;
        /// <summary>
        /// Next control index for a label added to the firmware message panel; it starts at 1 so
        /// index 0 stays with the first control the panel already holds.
        /// </summary>
        int m_nFirmwareMsgChildIndex;
        /// <summary>
        /// Same counter as m_nFirmwareMsgChildIndex, kept separately for the rank message panel.
        /// </summary>
        int m_nFirmwareRankMsgChildIndex;
        List<Label> m_cWarninglbl;
        List<Label> m_cRankWarninglbl;
        Label m_oOnlyOneAcmError;
        Thread m_oProgressBarThread;
        bool m_bStopProgressBarThread;
        /// <summary>
        /// Set only when the user confirms closing while an operation runs; Notify checks it so no
        /// more text is written to a closing window.
        /// </summary>
        bool m_bFormClosing;
        readonly OnLoadUpdater m_oOnLoadUpdater;

        /// <summary>
        /// Drag state for the custom title bar: the flag is the drag-in-progress marker and the
        /// point is the mouse position where the drag began.
        /// </summary>
        private bool m_bHiddenTitleBarDrag;
        private PictureBox m_oHiddenTitleBar = new PictureBox();
        private Label m_oHiddenTitleBarCloseButton = new Label();
        private Point m_oHiddenTitleBarMoveStartPoint = new Point(0, 0);

        private IContainer components;
        private TreeView m_oFirmwareCommUnitTreeView;
        private ImageList m_oImageList;
        private Button m_oFirmwareRefreshButton;
        private Button m_oFirmwareUpdateButton;
        private Label m_oFirmwareCommUnitLabel;
        private Label m_oFirmwareReleaseName;
        private TextBox m_oDetailsBox;
        private TabPage m_oUpdateFirmwareTab;
        private TabPage m_oConfigurationTab;
        private Panel m_oAdvancedPanel;
        private PictureBox m_oConfigPicture;
        private Button m_oConfigApplyButton;
        private ListView m_oConfigListView;
        private ColumnHeader m_oConfigIdHeader;
        private ColumnHeader m_oConfigDescriptionHeader;
        private AdvancedComboBox m_oConfigCommUnitSelection;
        private AdvancedComboBox m_oConfigPlatformCombo;
        private Label m_oConfigCommUnitLabel;
        private Button m_oConfigRefreshButton;
        private PictureBox m_oConfigAcmPicture;
        private GroupBox m_oConfigVisualGroup;
        private GroupBox m_oConfigHardwareGroup;
        private Label m_oConfigAcmLabel;
        private Label m_oConfigActFrLabel;
        private Label m_oConfigActFcLabel;
        private Label m_oConfigActFlLabel;
        private Label m_oConfigActBcLabel;
        private Label m_oConfigActBrLabel;
        private Label m_oConfigActBlLabel;
        private Label m_oConfigActSurgeLabel;
        private Label m_oConfigActSwayLabel;
        private Label m_oConfigActYawLabel;
        private Panel m_oOperationPanel;
        private Label m_oOperationLabel;
        private ProgressBar m_oOperationProgressBar;
        private Button m_oAdvancedButton;
        private TabPage m_oAcmTypeSwitch;
        private TreeView m_oRankSwitchCommUnitTreeView;
        private Button m_oFirmwareTypeRefreshButton;
        private Button m_oFirmwareRankSwitchButton;
        private Panel m_oFirmwareMessageBox;
        private Label m_oFirmwareFixedWarning;
        private PictureBox m_oTitlePicture;
        private Label m_oRankSwitchCommUnitLabel;
        private TabControl m_oMainTab;
        private GroupBox m_oGroupActualDofConfiguration;
        private Label m_oActualSurgeCheckLabel;
        private Label m_oActualSwayCheckLabel;
        private Label m_oActualYawCheckLabel;
        private Label m_oActualHeaveCheckLabel;
        private Label m_oActualPitchCheckLabel;
        private Label m_oActualRollCheckLabel;
        private Label m_oActualAcmLabel;
        private Label m_oActualCodeLbl;
        private Label m_oActualCodeLabel;
        private GroupBox m_oConfigOptionGroup;
        private TextBox m_oSpecifiesCodeBox;
        private Label m_oConfigActuatorLabel;
        private Label m_oSpecifiesCodeLabel;
        private Label m_oDesiredAxesLabel;
        private Label m_oConfigPlatformLabel;
        private Label m_oConfigAcmTextBox;
        private TextBox m_oConfigActuatorBox;
        private Panel m_oDesiredAxesPanel;
        private CheckBox m_oSurgeCheckBox;
        private CheckBox m_oSwayCheckBox;
        private CheckBox m_oYawCheckBox;
        private CheckBox m_oHeaveCheckBox;
        private CheckBox m_oPitchCheckBox;
        private CheckBox m_oRollCheckBox;
        private Panel m_oPanelMismatchMessage;
        private Label m_oMessageMismatchAct;
        private Panel m_oFirmwareRankMessageBox;
        private Label m_oFirmwareRankFixedWarning;
        private Label m_oTitleLabel;
        private Panel m_oTopLinePanel;
        private ListView m_oConfigActuatorListView;
        private ColumnHeader m_oConfigActuatorHeader;
        private ColumnHeader m_oConfigActuatorAssignationHeader;
        private ColumnHeader m_oConfigActuatorPositionHeader;
        private Label m_oConfigurationWarning;

        public MainForm()
        {
            // Must run first: every designer control used below, such as m_oTopLinePanel and
            // m_oConfigPicture, is created here.
            InitializeComponent();

            // Point is a value type, so shifting oPoint down by 5 pixels does not move the form
            // itself.
            Point oPoint = this.Location;
            oPoint.Y += 5;
            this.m_oHiddenTitleBar.Location = oPoint;
            this.m_oHiddenTitleBar.Width = this.Width;
            this.m_oHiddenTitleBar.Height = 20;
            // Added after the designer controls and brought to front so it is not hidden under
            // them.
            Controls.Add(this.m_oHiddenTitleBar);
            this.m_oHiddenTitleBar.BringToFront();

            this.m_oHiddenTitleBarCloseButton.Text = "x";
            this.m_oHiddenTitleBarCloseButton.Font = new Font("Calibri", 16f);
            // Placed 25 pixels from the right edge of the form, near the top, as the close control
            // of the borderless window.
            this.m_oHiddenTitleBarCloseButton.Location = new Point(this.Size.Width - 25, 5);
            this.m_oHiddenTitleBarCloseButton.Width = 30;
            this.m_oHiddenTitleBarCloseButton.ForeColor = System.Drawing.Color.White;
            Controls.Add(this.m_oHiddenTitleBarCloseButton);
            this.m_oHiddenTitleBarCloseButton.BringToFront();
            this.m_oHiddenTitleBarCloseButton.MouseEnter += this.HiddenTitleBarControl_MouseEnter;
            this.m_oHiddenTitleBarCloseButton.MouseLeave += this.HiddenTitleBarControl_MouseLeave;
            this.m_oHiddenTitleBarCloseButton.MouseClick += this.Control_MouseClick;

            // The top line panel gets the same three handlers, so dragging either it or the hidden
            // bar moves the window.
            m_oHiddenTitleBar.MouseDown += this.HiddenTitleBar_MouseDown;
            m_oHiddenTitleBar.MouseUp += this.HiddenTitleBar_MouseUp;
            m_oHiddenTitleBar.MouseMove += this.HiddenTitleBar_MouseMove;
            m_oTopLinePanel.MouseDown += this.HiddenTitleBar_MouseDown;
            m_oTopLinePanel.MouseUp += this.HiddenTitleBar_MouseUp;
            m_oTopLinePanel.MouseMove += this.HiddenTitleBar_MouseMove;

            m_bFormClosing = false;
            m_oAdvancedPanel.Visible = false;
            m_oFirmwareCommUnitTreeViewLock = new object();
            // The manager calls back OnCommUnitUpdate on comm-unit changes and
            // OnFirmwareNotification for progress text, so those handlers can run off the UI
            // thread.
            m_oManager = new Manager(OnCommUnitUpdate, OnFirmwareNotification);
            m_oProcessThread = null;
            m_oCancelProcessThreadTokenSource = null;
            m_oProgressBarThread = null;
            m_bStopProgressBarThread = false;
            m_bIsAdmin = MUtils.IsRunningAsAdmin();
            m_sConfigPreviousCommUnitSelection = null;
            m_nFirmwareMsgChildIndex = 1;
            m_nFirmwareRankMsgChildIndex = 1;
            m_cWarninglbl = new List<Label>();
            m_cRankWarninglbl = new List<Label>();
            m_oOnlyOneAcmError = null;
            // Ties each actuator location to the label drawn at that spot on the configuration
            // picture.
            m_cConfigActuatorLocation = new Dictionary<AifConfigurationData.ActLocation, Label>() {
                { AifConfigurationData.ActLocation.FrontLeft, m_oConfigActFlLabel },
                { AifConfigurationData.ActLocation.FrontCenter, m_oConfigActFcLabel },
                { AifConfigurationData.ActLocation.FrontRight, m_oConfigActFrLabel },
                { AifConfigurationData.ActLocation.BackLeft, m_oConfigActBlLabel },
                { AifConfigurationData.ActLocation.BackCenter, m_oConfigActBcLabel },
                { AifConfigurationData.ActLocation.BackRight, m_oConfigActBrLabel },
                { AifConfigurationData.ActLocation.Yaw, m_oConfigActYawLabel },
                { AifConfigurationData.ActLocation.Sway, m_oConfigActSwayLabel },
                { AifConfigurationData.ActLocation.Surge, m_oConfigActSurgeLabel },
            };

            m_oConfigPicture.Visible = false;
            m_oConfigAcmPicture.Visible = false;
            m_oConfigActuatorListView.Visible = false;
            m_oConfigurationWarning.Visible = false;

            // Reparents each location label onto the picture and converts its position from the
            // old container's coordinates into the picture's, assuming both sat in the same
            // container: a label at (300, 200) over a picture at (250, 150) ends at (50, 50).
            foreach (KeyValuePair<AifConfigurationData.ActLocation, Label> oEntry in m_cConfigActuatorLocation)
            {
                oEntry.Value.Parent = m_oConfigPicture;
                oEntry.Value.Location = new Point(oEntry.Value.Location.X - m_oConfigPicture.Location.X,
                                                  oEntry.Value.Location.Y - m_oConfigPicture.Location.Y);
            }

            // Without administrator rights the three refresh buttons are disabled, so no
            // enumeration can be started from the UI.
            if (!m_bIsAdmin)
            {
                MessageBox.Show(ADMIN_MSG, "Administrator user required", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                m_oFirmwareRefreshButton.Enabled = false;
                m_oConfigRefreshButton.Enabled = false;
                m_oFirmwareTypeRefreshButton.Enabled = false;
            }

            // Stretches the fixed warning to the full width of the message panel.
            m_oFirmwareFixedWarning.Width = m_oFirmwareMessageBox.Width;

            // Both button groups start disabled until a comm unit is listed and selected.
            UpdateFirmwareButtonStates(false);
            UpdateRankSwitchButtonStates(false);

            // The updater is only created for administrators; otherwise it stays null and
            // MainForm_Load skips the update check.
            if (m_bIsAdmin)
            {
                string sAppCastPath = null;

                try
                {
                    // A failed registry read is reported and leaves sAppCastPath null, which is
                    // still passed to OnLoadUpdater.
                    sAppCastPath = MRegistry.GetLocalMachineRegistryValue(UpdaterConstants.BASE_REGPATH, UpdaterConstants.APPCAST_REGVALUE) as string;
                }
                catch (Exception e)
                {
                    // Still in the constructor, so Notify appends directly instead of invoking,
                    // because the window handle does not exist yet.
                    Notify(string.Format("Can't read registry key {0}\\{1}: {2}", UpdaterConstants.BASE_REGPATH, UpdaterConstants.APPCAST_REGVALUE, e.Message));
                }

                m_oOnLoadUpdater = new OnLoadUpdater(this.Icon, sAppCastPath);
            }
            else
            {
                m_oOnLoadUpdater = null;
            }
        }

        ~MainForm()
        {
            // Runs on the finalizer thread when the form is collected, closing the manager's
            // service connection.
            m_oManager.DisconnectFromService();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // Null when the user is not an administrator, so no update check is made.
            if (m_oOnLoadUpdater != null)
            {
                m_oOnLoadUpdater.CheckForUpdate();
            }

            // The available firmware release name is shown only when Initialize reports success.
            if (m_oManager.Initialize())
            {
                m_oFirmwareReleaseName.Text = string.Format("Firmware available: {0}", m_oManager.FirmwareReleaseName);
            }

            // The window's handle exists from here on, so the replies of the monitor can be shown
            m_oManager.ConnectToService();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Join(0) returns at once and is true only if the thread has ended, so the prompt
            // appears only while an operation is still running.
            if (m_oProcessThread != null && !m_oProcessThread.Join(0))
            {
                if (CustomMessageBox.Show(EXIT_RUNNING_MSG, "Exit Application?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    // Cancel keeps the window open and leaves the operation untouched.
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // The flag is set before cancelling so Notify calls from the worker stop
                    // touching the closing window; the worker thread is not joined, so closing
                    // goes on while it winds down.
                    m_bFormClosing = true;
                    m_oCancelProcessThreadTokenSource.Cancel();
                }
            }

        }

        /// <summary>
        /// Disposes the given source if any and always returns a new one; the caller has to store
        /// the result back in its own field, since the argument is passed by value.
        /// </summary>
        private CancellationTokenSource CreateCancelTokenSource(CancellationTokenSource oSource)
        {
            // Dispose the previous token if one already exists
            if (oSource != null)
            {
                oSource.Dispose();
            }

            return new CancellationTokenSource();
        }

        private void Notify(string sNotification, uint nIdent = 0)
        {
            // Three spaces per indentation level: nIdent 2 gives six spaces; the post-decrement
            // loop stops when nIdent reaches 0.
            string sIndentation = "";
            while (nIdent-- > 0)
                sIndentation += "   ";

            // Nothing is written once the form is disposed or closing, so no Invoke is made on a
            // window that is going away.
            if (!IsDisposed && !m_bFormClosing)
            {
                MethodInvoker fAppend = () => {
                    // Each line is timestamp, a space, the indentation, the message and a newline.
                    m_oDetailsBox.AppendText(string.Format("{2} {1}{0}{3}", sNotification, sIndentation, GetTimestamp(DateTime.Now), Environment.NewLine));
                };
                // before the window's handle exists (in the constructor) there is no thread to invoke
                if (IsHandleCreated) { Invoke(fAppend); } else { fAppend(); }
            }

        }

        /// <summary>
        /// Returns the comm unit of the selected node or null when nothing is selected; it climbs
        /// to the root because only root and ACM-level nodes carry a CommUnitInfo tag, while
        /// actuator and message nodes carry a bool.
        /// </summary>
        private CommUnitInfo GetSelectedCommUnitInfo(TreeView oTreeview)
        {
            if (oTreeview.SelectedNode != null)
            {
                TreeNode oNode = oTreeview.SelectedNode;

                while (oNode.Parent != null)
                    oNode = oNode.Parent;

                // Root nodes of the firmware tree always get a CommUnitInfo tag in
                // UpdateCommUnitForFirmwareUpdate, so the cast holds for that tree.
                return (CommUnitInfo)oNode.Tag;
            }
            return null;
        }

        /// <summary>
        /// Returns the selected node, or null when there is none.
        /// </summary>
        private TreeNode GetSelectedNode(TreeView oTreeview)
        {
            if (oTreeview.SelectedNode != null)
            {
                return oTreeview.SelectedNode;
            }
            return null;
        }

        /// <summary>
        /// Adds a 60-pixel message strip to the firmware panel and returns it so the caller can
        /// later remove it with FreeNotificationFirmwarePanel; level 0 is dark gray, 1 is yellow
        /// and any higher level is dark red.
        /// </summary>
        private Label NotifyFirmwarePanel(string sMessage, uint nLevel = 0u)
        {
            Label oFirmwareMessageLbl = new();
            oFirmwareMessageLbl.Text = sMessage;
            oFirmwareMessageLbl.Dock = DockStyle.Top;
            oFirmwareMessageLbl.Font = FONT_TALL;
            oFirmwareMessageLbl.Size = new Size(m_oFirmwareMessageBox.Width, 60);
            oFirmwareMessageLbl.Tag = 1;

            switch (nLevel)
            {
                case 0:
                    oFirmwareMessageLbl.BackColor = Color.FromArgb(32, 32, 32);
                    oFirmwareMessageLbl.ForeColor = Color.White;
                    break;
                case 1:
                    oFirmwareMessageLbl.BackColor = Color.Yellow;
                    break;
                default:
                    oFirmwareMessageLbl.BackColor = Color.DarkRed;
                    oFirmwareMessageLbl.ForeColor = Color.White;
                    break;
            }

            // Adding happens on the panel's UI thread; each new label takes the next index in the
            // panel's control order, which the Top docking layout follows, and the counter moves
            // on by one.
            m_oFirmwareMessageBox.Invoke((MethodInvoker)(() => {
                m_oFirmwareMessageBox.Controls.Add(oFirmwareMessageLbl);
                m_oFirmwareMessageBox.Controls.SetChildIndex(oFirmwareMessageLbl, m_nFirmwareMsgChildIndex++);
            }));

            return oFirmwareMessageLbl;
        }

        /// <summary>
        /// Same as NotifyFirmwarePanel, but for the rank-switch message panel and its own index
        /// counter.
        /// </summary>
        private Label NotifyFirmwareRankPanel(string sMessage, uint nLevel = 0u)
        {
            Label oFirmwareMessageLbl = new();
            oFirmwareMessageLbl.Text = sMessage;
            oFirmwareMessageLbl.Dock = DockStyle.Top;
            oFirmwareMessageLbl.Font = FONT_TALL;
            oFirmwareMessageLbl.Size = new Size(m_oFirmwareRankMessageBox.Width, 60);
            oFirmwareMessageLbl.Tag = 1;

            switch (nLevel)
            {
                case 0:
                    oFirmwareMessageLbl.BackColor = Color.FromArgb(32, 32, 32);
                    oFirmwareMessageLbl.ForeColor = Color.White;
                    break;
                case 1:
                    oFirmwareMessageLbl.BackColor = Color.Yellow;
                    break;
                default:
                    oFirmwareMessageLbl.BackColor = Color.DarkRed;
                    oFirmwareMessageLbl.ForeColor = Color.White;
                    break;
            }

            m_oFirmwareRankMessageBox.Invoke((MethodInvoker)(() => {
                m_oFirmwareRankMessageBox.Controls.Add(oFirmwareMessageLbl);
                m_oFirmwareRankMessageBox.Controls.SetChildIndex(oFirmwareMessageLbl, m_nFirmwareRankMsgChildIndex++);
            }));

            return oFirmwareMessageLbl;
        }

        /// <summary>
        /// Removes a label made by NotifyFirmwarePanel and steps the index counter back so the next
        /// label reuses the freed position.
        /// </summary>
        private void FreeNotificationFirmwarePanel(Label oLabel)
        {
            m_oFirmwareMessageBox.Controls.Remove(oLabel);
            m_nFirmwareMsgChildIndex--;
        }

        private void FreeNotificationFirmwareRankPanel(Label oLabel)
        {
            // The Contains check means a label already removed does not move the counter back a
            // second time.
            if (m_oFirmwareRankMessageBox.Controls.Contains(oLabel))
            {
                m_oFirmwareRankMessageBox.Controls.Remove(oLabel);
                m_nFirmwareRankMsgChildIndex--;
            }
        }

        /// <summary>
        /// Callback handed to the Manager; it forwards progress text with its indentation level to
        /// the details box.
        /// </summary>
        protected void OnFirmwareNotification(string sNotification, uint nIndentation)
        {
            Notify(sNotification, nIndentation);
        }

        /// <summary>
        /// Brings the firmware tree in line with the manager's comm-unit dictionary: unknown or
        /// unavailable units are removed, the rest are added or updated in place under their
        /// dictionary key, and their children are rebuilt from scratch.
        /// </summary>
        private void UpdateCommUnitForFirmwareUpdate(Dictionary<string, CommUnitInfo> cCommUnits)
        {
            // Walks backwards so removing a node does not shift the indexes still to be visited:
            // with nodes A, B, C, removing B at index 1 leaves A at index 0 as the next one
            // checked.
            for (int nTreeIndex = m_oFirmwareCommUnitTreeView.Nodes.Count - 1; nTreeIndex >= 0; nTreeIndex--)
            {
                if (!cCommUnits.ContainsKey(m_oFirmwareCommUnitTreeView.Nodes[nTreeIndex].Name) ||
                    !cCommUnits[m_oFirmwareCommUnitTreeView.Nodes[nTreeIndex].Name].m_bAvailable)
                {
                    m_oFirmwareCommUnitTreeView.Nodes.Remove(m_oFirmwareCommUnitTreeView.Nodes[nTreeIndex]);
                }

            }

            foreach (KeyValuePair<string, CommUnitInfo> oCommUnit in cCommUnits)
            {
                if (oCommUnit.Value.m_bAvailable)
                {
                    string sCommUnit = string.Format(FIRMWARE_COMM_UNIT_FORMAT, oCommUnit.Value.m_sName, oCommUnit.Value.GetStatusName());

                    TreeNode oCommUnitNode;
                    // Nodes.Add(key, text) stores the key as the node name, which is what
                    // ContainsKey and the removal pass above look up.
                    if (!m_oFirmwareCommUnitTreeView.Nodes.ContainsKey(oCommUnit.Key))
                    {
                        oCommUnitNode = m_oFirmwareCommUnitTreeView.Nodes.Add(oCommUnit.Key, sCommUnit);
                        oCommUnitNode.Tag = oCommUnit.Value;
                        // The status value cast to int picks the icon, and the selected image is
                        // set to match so the icon does not change when the node is selected.
                        oCommUnitNode.SelectedImageIndex = oCommUnitNode.ImageIndex = (int)oCommUnit.Value.UnitStatus();
                    }
                    else
                    {
                        oCommUnitNode = m_oFirmwareCommUnitTreeView.Nodes[oCommUnit.Key];
                        oCommUnitNode.Text = sCommUnit;
                        oCommUnitNode.Tag = oCommUnit.Value;
                        oCommUnitNode.SelectedImageIndex = oCommUnitNode.ImageIndex = (int)oCommUnit.Value.UnitStatus();
                    }

                    int nPlatform = 0;
                    // Child nodes are cleared and rebuilt on every update, which drops their
                    // expansion state; ExpandAll at the end opens them again.
                    oCommUnitNode.Nodes.Clear();

                    foreach (CommUnitInfo.ConfigDeviceInfo oConfig in oCommUnit.Value.m_cConfigDevices)
                    {
                        // Platforms are numbered from 1 within each comm unit, in the order of
                        // m_cConfigDevices.
                        TreeNode oPlatformNode = oCommUnitNode.Nodes.Add(string.Format(PLATFORM_FORMAT, ++nPlatform));
                        oPlatformNode.Tag = oCommUnit.Value;
                        oPlatformNode.ImageIndex = LOGO_DEVICE_PNG_INDEX_PLATFORM;

                        {
                            string sStatus = "";
                            // The status is bracketed only when present, so the ACM text is "name
                            // [status]" or the name followed by a blank.
                            if (!string.IsNullOrEmpty(oConfig.m_oMaster.Status))
                            {
                                sStatus = string.Format("[{0}]", oConfig.m_oMaster.Status);
                            }
                            string sSlave = string.Format(FIRMWARE_DEVICE_FORMAT, oConfig.m_oMaster.GetSimpleName(), sStatus);
                            TreeNode oACMNode = oPlatformNode.Nodes.Add(sSlave);
                            oACMNode.Tag = oCommUnit.Value;
                            oACMNode.ImageIndex = LOGO_DEVICE_PNG_INDEX_ACM;

                            foreach (Acm.Actuator oActuator in oConfig.m_oMaster.GetActuators())
                            {
                                GetActuatorDescriptionAndMessage(oConfig, oActuator, out string sActuatorDescription, out string sConnectedMessage);

                                TreeNode oActuatorNode = oACMNode.Nodes.Add(sActuatorDescription);
                                oActuatorNode.ImageIndex = LOGO_DEVICE_PNG_INDEX_ACTUATOR;
                                // Actuator nodes carry their coherence as a bool tag rather than a
                                // CommUnitInfo; the extra child node carries false.
                                oActuatorNode.Tag = oActuator.IsCoherent;

                                if (!oActuator.IsCoherent)
                                {
                                    // The child is added whenever IsCoherent is false, even when
                                    // the returned message text is empty.
                                    TreeNode oConnectedNode = oActuatorNode.Nodes.Add(sConnectedMessage);
                                    oConnectedNode.Tag = false;
                                }
                            }

                        }
                        // Slave ACMs follow the master under the same platform node, each with its
                        // own actuators.
                        foreach (Acm oAcmSlave in oConfig.m_cSlaves)
                        {
                            string sStatus = "";
                            if (!string.IsNullOrEmpty(oAcmSlave.Status))
                            {
                                sStatus = string.Format("[{0}]", oAcmSlave.Status);
                            }
                            string sDeviceName = string.Format(FIRMWARE_DEVICE_FORMAT, oAcmSlave.GetSimpleName(), sStatus);

                            TreeNode oACMNode = oPlatformNode.Nodes.Add(sDeviceName);
                            oACMNode.Tag = oCommUnit.Value;
                            oACMNode.ImageIndex = LOGO_DEVICE_PNG_INDEX_ACM;

                            foreach (Acm.Actuator oActuator in oAcmSlave.GetActuators())
                            {
                                // Slave actuators are described with the platform's oConfig, so
                                // the same encoder mask decides their text.
                                GetActuatorDescriptionAndMessage(oConfig, oActuator, out string sActuatorDescription, out string sConnectedMessage);

                                TreeNode oActuatorNode = oACMNode.Nodes.Add(sActuatorDescription);
                                oActuatorNode.ImageIndex = LOGO_DEVICE_PNG_INDEX_ACTUATOR;
                                oActuatorNode.Tag = oActuator.IsCoherent;

                                if (!oActuator.IsCoherent)
                                {
                                    TreeNode oConnectedNode = oActuatorNode.Nodes.Add(sConnectedMessage);
                                    oConnectedNode.Tag = false;
                                }
                            }
                        }

                    }
                }

            }
            // If no node is selected after a rebuild, the first comm unit is selected so there is
            // always a target when units exist.
            if (m_oFirmwareCommUnitTreeView.SelectedNode == null && m_oFirmwareCommUnitTreeView.Nodes.Count > 0)
            {
                m_oFirmwareCommUnitTreeView.SelectedNode = m_oFirmwareCommUnitTreeView.Nodes[0];
            }
            // Buttons go back to disabled after each rebuild.
            UpdateFirmwareButtonStates(false);
            m_oFirmwareCommUnitTreeView.ExpandAll();
        }

        /// <summary>
        /// Builds the tree text for one actuator and, when the configured and connected products
        /// differ, a second "Currently connected" line; names are prefixed with a consumer name
        /// whenever the product id is nonzero and found in ACTUATOR_CONSUMER_NAME.
        /// </summary>
        private static void GetActuatorDescriptionAndMessage(CommUnitInfo.ConfigDeviceInfo oConfig, Acm.Actuator oActuator,
                                                             out string sActuatorDescription, out string sConnectedMessage)
        {
            sConnectedMessage = "";

            string sActuatorConnectedName = oActuator.Embedded.Name;
            string sActuatorConfiguredName = oActuator.Configured.Name;

            if (oActuator.Embedded.ProductId != 0 && ACTUATOR_CONSUMER_NAME.ContainsKey(oActuator.Embedded.ProductId))
            {
                // Gives "consumer name (raw name)", so a listed product shows both forms.
                sActuatorConnectedName = string.Format("{0} ({1})", ACTUATOR_CONSUMER_NAME[oActuator.Embedded.ProductId], oActuator.Embedded.Name);
            }
            if (oActuator.Configured.ProductId != 0 && ACTUATOR_CONSUMER_NAME.ContainsKey(oActuator.Configured.ProductId))
            {
                sActuatorConfiguredName = string.Format("{0} ({1})", ACTUATOR_CONSUMER_NAME[oActuator.Configured.ProductId], oActuator.Configured.Name);
            }

            // Only a nonzero encoder mask uses the consumer names and the mismatch check; a null
            // or zero mask falls to the plain configured name.
            if (oConfig.m_nEncoderMask.HasValue && oConfig.m_nEncoderMask != 0)
            {
                string sConfigured = "";

                // A mismatch counts only when something is actually reported connected: configured
                // product 5 with embedded product 7 gives "Configured in ACM: …" plus a "Currently
                // connected: …" message, while embedded product 0 gives neither.
                if (oActuator.Configured.ProductId != oActuator.Embedded.ProductId && oActuator.Embedded.ProductId != 0)
                {
                    sConnectedMessage = string.Format("Currently connected: {0}", sActuatorConnectedName);
                    sConfigured = "Configured in ACM: ";
                }

                sActuatorDescription = string.Format("{0}{1}", sConfigured, sActuatorConfiguredName);
            }
            else
            {
                // Uses the raw configured name, or "Actuator" when that name is empty; consumer
                // names are not used on this path.
                sActuatorDescription = oActuator.Configured.Name.Length > 0 ? oActuator.Configured.Name : "Actuator";
            }

            // A serial, when present, is appended in parentheses on both paths.
            if (!string.IsNullOrEmpty(oActuator.Serial))
            {
                sActuatorDescription += string.Format(" ({0})", oActuator.Serial);
            }
        }

    }
}
