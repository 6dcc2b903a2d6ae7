namespace telneno.SystemConfigApp
{
    public partial class MainForm
    {
        /// <summary>
        /// Number of images in m_oImageList: the unit status images (Unknown, UpToDate, Outdated and a spare), then the
        /// KCU, platform, ACM and actuator images at the LOGO_DEVICE_PNG_INDEX_* indexes.
        /// </summary>
        private const int IMAGE_LIST_COUNT = 8;

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_oImageList = new System.Windows.Forms.ImageList(components);
            m_oTopLinePanel = new System.Windows.Forms.Panel();
            m_oTitleLabel = new System.Windows.Forms.Label();
            m_oTitlePicture = new System.Windows.Forms.PictureBox();
            m_oMainTab = new System.Windows.Forms.TabControl();
            m_oUpdateFirmwareTab = new System.Windows.Forms.TabPage();
            m_oFirmwareCommUnitLabel = new System.Windows.Forms.Label();
            m_oFirmwareCommUnitTreeView = new System.Windows.Forms.TreeView();
            m_oFirmwareReleaseName = new System.Windows.Forms.Label();
            m_oFirmwareMessageBox = new System.Windows.Forms.Panel();
            m_oFirmwareFixedWarning = new System.Windows.Forms.Label();
            m_oFirmwareRefreshButton = new System.Windows.Forms.Button();
            m_oFirmwareUpdateButton = new System.Windows.Forms.Button();
            m_oAcmTypeSwitch = new System.Windows.Forms.TabPage();
            m_oRankSwitchCommUnitLabel = new System.Windows.Forms.Label();
            m_oRankSwitchCommUnitTreeView = new System.Windows.Forms.TreeView();
            m_oFirmwareRankMessageBox = new System.Windows.Forms.Panel();
            m_oFirmwareRankFixedWarning = new System.Windows.Forms.Label();
            m_oFirmwareTypeRefreshButton = new System.Windows.Forms.Button();
            m_oFirmwareRankSwitchButton = new System.Windows.Forms.Button();
            m_oConfigurationTab = new System.Windows.Forms.TabPage();
            m_oConfigHardwareGroup = new System.Windows.Forms.GroupBox();
            m_oConfigCommUnitLabel = new System.Windows.Forms.Label();
            m_oConfigCommUnitSelection = new AdvancedComboBox();
            m_oConfigPlatformLabel = new System.Windows.Forms.Label();
            m_oConfigPlatformCombo = new AdvancedComboBox();
            m_oGroupActualDofConfiguration = new System.Windows.Forms.GroupBox();
            m_oActualAcmLabel = new System.Windows.Forms.Label();
            m_oConfigAcmTextBox = new System.Windows.Forms.Label();
            m_oActualCodeLabel = new System.Windows.Forms.Label();
            m_oActualCodeLbl = new System.Windows.Forms.Label();
            m_oActualRollCheckLabel = new System.Windows.Forms.Label();
            m_oActualPitchCheckLabel = new System.Windows.Forms.Label();
            m_oActualHeaveCheckLabel = new System.Windows.Forms.Label();
            m_oActualYawCheckLabel = new System.Windows.Forms.Label();
            m_oActualSwayCheckLabel = new System.Windows.Forms.Label();
            m_oActualSurgeCheckLabel = new System.Windows.Forms.Label();
            m_oConfigOptionGroup = new System.Windows.Forms.GroupBox();
            m_oConfigActuatorLabel = new System.Windows.Forms.Label();
            m_oConfigActuatorBox = new System.Windows.Forms.TextBox();
            m_oSpecifiesCodeLabel = new System.Windows.Forms.Label();
            m_oSpecifiesCodeBox = new System.Windows.Forms.TextBox();
            m_oDesiredAxesLabel = new System.Windows.Forms.Label();
            m_oDesiredAxesPanel = new System.Windows.Forms.Panel();
            m_oRollCheckBox = new System.Windows.Forms.CheckBox();
            m_oPitchCheckBox = new System.Windows.Forms.CheckBox();
            m_oHeaveCheckBox = new System.Windows.Forms.CheckBox();
            m_oYawCheckBox = new System.Windows.Forms.CheckBox();
            m_oSwayCheckBox = new System.Windows.Forms.CheckBox();
            m_oSurgeCheckBox = new System.Windows.Forms.CheckBox();
            m_oConfigRefreshButton = new System.Windows.Forms.Button();
            m_oConfigApplyButton = new System.Windows.Forms.Button();
            m_oConfigListView = new System.Windows.Forms.ListView();
            m_oConfigIdHeader = new System.Windows.Forms.ColumnHeader();
            m_oConfigDescriptionHeader = new System.Windows.Forms.ColumnHeader();
            m_oConfigurationWarning = new System.Windows.Forms.Label();
            m_oPanelMismatchMessage = new System.Windows.Forms.Panel();
            m_oMessageMismatchAct = new System.Windows.Forms.Label();
            m_oConfigVisualGroup = new System.Windows.Forms.GroupBox();
            m_oConfigAcmLabel = new System.Windows.Forms.Label();
            m_oConfigPicture = new System.Windows.Forms.PictureBox();
            m_oConfigActFlLabel = new System.Windows.Forms.Label();
            m_oConfigActFcLabel = new System.Windows.Forms.Label();
            m_oConfigActFrLabel = new System.Windows.Forms.Label();
            m_oConfigActBlLabel = new System.Windows.Forms.Label();
            m_oConfigActBcLabel = new System.Windows.Forms.Label();
            m_oConfigActBrLabel = new System.Windows.Forms.Label();
            m_oConfigActYawLabel = new System.Windows.Forms.Label();
            m_oConfigActSwayLabel = new System.Windows.Forms.Label();
            m_oConfigActSurgeLabel = new System.Windows.Forms.Label();
            m_oConfigAcmPicture = new System.Windows.Forms.PictureBox();
            m_oConfigActuatorListView = new System.Windows.Forms.ListView();
            m_oConfigActuatorHeader = new System.Windows.Forms.ColumnHeader();
            m_oConfigActuatorAssignationHeader = new System.Windows.Forms.ColumnHeader();
            m_oConfigActuatorPositionHeader = new System.Windows.Forms.ColumnHeader();
            m_oOperationPanel = new System.Windows.Forms.Panel();
            m_oOperationLabel = new System.Windows.Forms.Label();
            m_oOperationProgressBar = new System.Windows.Forms.ProgressBar();
            m_oAdvancedButton = new System.Windows.Forms.Button();
            m_oAdvancedPanel = new System.Windows.Forms.Panel();
            m_oDetailsBox = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // m_oImageList
            // 
            m_oImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            m_oImageList.ImageSize = new System.Drawing.Size(20, 20);
            for (int nIndex = 0; nIndex < IMAGE_LIST_COUNT; nIndex++)
            {
                m_oImageList.Images.Add((System.Drawing.Image)Properties.Resources.ResourceManager.GetObject("Device" + nIndex));
            }
            // 
            // m_oTopLinePanel
            // 
            m_oTopLinePanel.BackColor = System.Drawing.Color.FromArgb(34, 34, 34);
            m_oTopLinePanel.Controls.Add(m_oTitlePicture);
            m_oTopLinePanel.Controls.Add(m_oTitleLabel);
            m_oTopLinePanel.Location = new System.Drawing.Point(0, 0);
            m_oTopLinePanel.Name = "m_oTopLinePanel";
            m_oTopLinePanel.Size = new System.Drawing.Size(1000, 52);
            // 
            // m_oTitlePicture
            // 
            m_oTitlePicture.Image = (System.Drawing.Image)Properties.Resources.ResourceManager.GetObject("Device4");
            m_oTitlePicture.Location = new System.Drawing.Point(10, 27);
            m_oTitlePicture.Name = "m_oTitlePicture";
            m_oTitlePicture.Size = new System.Drawing.Size(20, 20);
            m_oTitlePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // m_oTitleLabel
            // 
            m_oTitleLabel.AutoSize = true;
            m_oTitleLabel.Font = new System.Drawing.Font("Segoe UI", 12F);
            m_oTitleLabel.ForeColor = System.Drawing.Color.White;
            m_oTitleLabel.Location = new System.Drawing.Point(36, 25);
            m_oTitleLabel.Name = "m_oTitleLabel";
            m_oTitleLabel.Text = "TELNENO System Configurator";
            // 
            // m_oMainTab
            // 
            m_oMainTab.Controls.Add(m_oUpdateFirmwareTab);
            m_oMainTab.Controls.Add(m_oAcmTypeSwitch);
            m_oMainTab.Controls.Add(m_oConfigurationTab);
            m_oMainTab.Font = new System.Drawing.Font("Segoe UI", 10F);
            m_oMainTab.Location = new System.Drawing.Point(10, 58);
            m_oMainTab.Name = "m_oMainTab";
            m_oMainTab.SelectedIndex = 0;
            m_oMainTab.Size = new System.Drawing.Size(980, 530);
            // 
            // m_oUpdateFirmwareTab
            // 
            m_oUpdateFirmwareTab.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareCommUnitLabel);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareCommUnitTreeView);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareReleaseName);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareMessageBox);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareRefreshButton);
            m_oUpdateFirmwareTab.Controls.Add(m_oFirmwareUpdateButton);
            m_oUpdateFirmwareTab.Name = "m_oUpdateFirmwareTab";
            m_oUpdateFirmwareTab.Text = "Firmware Update";
            // 
            // m_oFirmwareCommUnitLabel
            // 
            m_oFirmwareCommUnitLabel.AutoSize = true;
            m_oFirmwareCommUnitLabel.ForeColor = System.Drawing.Color.White;
            m_oFirmwareCommUnitLabel.Location = new System.Drawing.Point(10, 10);
            m_oFirmwareCommUnitLabel.Name = "m_oFirmwareCommUnitLabel";
            m_oFirmwareCommUnitLabel.Text = "Communication units";
            // 
            // m_oFirmwareCommUnitTreeView
            // 
            InitializeTreeView(m_oFirmwareCommUnitTreeView, "m_oFirmwareCommUnitTreeView");
            m_oFirmwareCommUnitTreeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(m_oFirmwareCommUnitTreeView_DrawNode);
            m_oFirmwareCommUnitTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(m_oFirmwareCommUnitTreeView_AfterSelect);
            // 
            // m_oFirmwareReleaseName
            // 
            m_oFirmwareReleaseName.ForeColor = System.Drawing.Color.White;
            m_oFirmwareReleaseName.Location = new System.Drawing.Point(590, 10);
            m_oFirmwareReleaseName.Name = "m_oFirmwareReleaseName";
            m_oFirmwareReleaseName.Size = new System.Drawing.Size(370, 22);
            m_oFirmwareReleaseName.Text = "Firmware available: -";
            // 
            // m_oFirmwareMessageBox, m_oFirmwareFixedWarning
            // 
            InitializeMessagePanel(m_oFirmwareMessageBox, "m_oFirmwareMessageBox", m_oFirmwareFixedWarning, "m_oFirmwareFixedWarning");
            // 
            // m_oFirmwareRefreshButton
            // 
            InitializeButton(m_oFirmwareRefreshButton, "m_oFirmwareRefreshButton", "Refresh", new System.Drawing.Point(590, 450));
            m_oFirmwareRefreshButton.Click += new System.EventHandler(m_oFirmwareRefreshButton_Click);
            // 
            // m_oFirmwareUpdateButton
            // 
            InitializeButton(m_oFirmwareUpdateButton, "m_oFirmwareUpdateButton", "Update Firmware", new System.Drawing.Point(780, 450));
            m_oFirmwareUpdateButton.Click += new System.EventHandler(m_oFirmwareUpdateButton_Click);
            // 
            // m_oAcmTypeSwitch
            // 
            m_oAcmTypeSwitch.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oAcmTypeSwitch.Controls.Add(m_oRankSwitchCommUnitLabel);
            m_oAcmTypeSwitch.Controls.Add(m_oRankSwitchCommUnitTreeView);
            m_oAcmTypeSwitch.Controls.Add(m_oFirmwareRankMessageBox);
            m_oAcmTypeSwitch.Controls.Add(m_oFirmwareTypeRefreshButton);
            m_oAcmTypeSwitch.Controls.Add(m_oFirmwareRankSwitchButton);
            m_oAcmTypeSwitch.Name = "m_oAcmTypeSwitch";
            m_oAcmTypeSwitch.Text = "ACM Type";
            // 
            // m_oRankSwitchCommUnitLabel
            // 
            m_oRankSwitchCommUnitLabel.AutoSize = true;
            m_oRankSwitchCommUnitLabel.ForeColor = System.Drawing.Color.White;
            m_oRankSwitchCommUnitLabel.Location = new System.Drawing.Point(10, 10);
            m_oRankSwitchCommUnitLabel.Name = "m_oRankSwitchCommUnitLabel";
            m_oRankSwitchCommUnitLabel.Text = "KCU-1P communication units";
            // 
            // m_oRankSwitchCommUnitTreeView
            // 
            InitializeTreeView(m_oRankSwitchCommUnitTreeView, "m_oRankSwitchCommUnitTreeView");
            m_oRankSwitchCommUnitTreeView.HotTracking = true;
            m_oRankSwitchCommUnitTreeView.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(m_oTypeCommUnitTreeView_DrawNode);
            m_oRankSwitchCommUnitTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(m_oTypeCommUnitTreeView_AfterSelect);
            // 
            // m_oFirmwareRankMessageBox, m_oFirmwareRankFixedWarning
            // 
            InitializeMessagePanel(m_oFirmwareRankMessageBox, "m_oFirmwareRankMessageBox", m_oFirmwareRankFixedWarning, "m_oFirmwareRankFixedWarning");
            // 
            // m_oFirmwareTypeRefreshButton
            // 
            InitializeButton(m_oFirmwareTypeRefreshButton, "m_oFirmwareTypeRefreshButton", "Refresh", new System.Drawing.Point(590, 450));
            m_oFirmwareTypeRefreshButton.Click += new System.EventHandler(m_oFirmwareRankRefreshButton_Click);
            // 
            // m_oFirmwareRankSwitchButton
            // 
            InitializeButton(m_oFirmwareRankSwitchButton, "m_oFirmwareRankSwitchButton", "Select ACM first", new System.Drawing.Point(780, 450));
            m_oFirmwareRankSwitchButton.Click += new System.EventHandler(m_oFirmwareRankSwitchButton_Click);
            // 
            // m_oConfigurationTab
            // 
            m_oConfigurationTab.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oConfigurationTab.Controls.Add(m_oConfigHardwareGroup);
            m_oConfigurationTab.Controls.Add(m_oGroupActualDofConfiguration);
            m_oConfigurationTab.Controls.Add(m_oConfigOptionGroup);
            m_oConfigurationTab.Controls.Add(m_oConfigRefreshButton);
            m_oConfigurationTab.Controls.Add(m_oConfigApplyButton);
            m_oConfigurationTab.Controls.Add(m_oPanelMismatchMessage);
            m_oConfigurationTab.Controls.Add(m_oConfigListView);
            m_oConfigurationTab.Controls.Add(m_oConfigurationWarning);
            m_oConfigurationTab.Controls.Add(m_oConfigVisualGroup);
            m_oConfigurationTab.Name = "m_oConfigurationTab";
            m_oConfigurationTab.Text = "Configuration";
            // 
            // m_oConfigHardwareGroup
            // 
            m_oConfigHardwareGroup.Controls.Add(m_oConfigCommUnitLabel);
            m_oConfigHardwareGroup.Controls.Add(m_oConfigCommUnitSelection);
            m_oConfigHardwareGroup.Controls.Add(m_oConfigPlatformLabel);
            m_oConfigHardwareGroup.Controls.Add(m_oConfigPlatformCombo);
            m_oConfigHardwareGroup.ForeColor = System.Drawing.Color.White;
            m_oConfigHardwareGroup.Location = new System.Drawing.Point(10, 5);
            m_oConfigHardwareGroup.Name = "m_oConfigHardwareGroup";
            m_oConfigHardwareGroup.Size = new System.Drawing.Size(300, 90);
            m_oConfigHardwareGroup.Text = "Hardware";
            // 
            // m_oConfigCommUnitLabel
            // 
            m_oConfigCommUnitLabel.AutoSize = true;
            m_oConfigCommUnitLabel.Location = new System.Drawing.Point(10, 25);
            m_oConfigCommUnitLabel.Name = "m_oConfigCommUnitLabel";
            m_oConfigCommUnitLabel.Text = "Comm. unit:";
            // 
            // m_oConfigCommUnitSelection
            // 
            InitializeCombo(m_oConfigCommUnitSelection, "m_oConfigCommUnitSelection", new System.Drawing.Point(110, 22), 180);
            m_oConfigCommUnitSelection.SelectedIndexChanged += new System.EventHandler(m_oConfigCommUnitSelection_SelectedIndexChanged);
            // 
            // m_oConfigPlatformLabel
            // 
            m_oConfigPlatformLabel.AutoSize = true;
            m_oConfigPlatformLabel.Location = new System.Drawing.Point(10, 57);
            m_oConfigPlatformLabel.Name = "m_oConfigPlatformLabel";
            m_oConfigPlatformLabel.Text = "Platform:";
            // 
            // m_oConfigPlatformCombo
            // 
            InitializeCombo(m_oConfigPlatformCombo, "m_oConfigPlatformCombo", new System.Drawing.Point(110, 54), 80);
            m_oConfigPlatformCombo.SelectedIndexChanged += new System.EventHandler(m_oConfigPlatformCombo_SelectedIndexChanged);
            // 
            // m_oGroupActualDofConfiguration
            // 
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualAcmLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oConfigAcmTextBox);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualCodeLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualCodeLbl);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualRollCheckLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualPitchCheckLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualHeaveCheckLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualYawCheckLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualSwayCheckLabel);
            m_oGroupActualDofConfiguration.Controls.Add(m_oActualSurgeCheckLabel);
            m_oGroupActualDofConfiguration.ForeColor = System.Drawing.Color.White;
            m_oGroupActualDofConfiguration.Location = new System.Drawing.Point(10, 100);
            m_oGroupActualDofConfiguration.Name = "m_oGroupActualDofConfiguration";
            m_oGroupActualDofConfiguration.Size = new System.Drawing.Size(300, 120);
            m_oGroupActualDofConfiguration.Text = "Current configuration";
            // 
            // m_oActualAcmLabel
            // 
            m_oActualAcmLabel.AutoSize = true;
            m_oActualAcmLabel.Location = new System.Drawing.Point(10, 25);
            m_oActualAcmLabel.Name = "m_oActualAcmLabel";
            m_oActualAcmLabel.Text = "ACMs:";
            // 
            // m_oConfigAcmTextBox
            // 
            m_oConfigAcmTextBox.AutoSize = true;
            m_oConfigAcmTextBox.Location = new System.Drawing.Point(110, 25);
            m_oConfigAcmTextBox.Name = "m_oConfigAcmTextBox";
            m_oConfigAcmTextBox.Text = "0";
            // 
            // m_oActualCodeLabel
            // 
            m_oActualCodeLabel.AutoSize = true;
            m_oActualCodeLabel.Location = new System.Drawing.Point(150, 25);
            m_oActualCodeLabel.Name = "m_oActualCodeLabel";
            m_oActualCodeLabel.Text = "DOF code:";
            // 
            // m_oActualCodeLbl
            // 
            m_oActualCodeLbl.AutoSize = true;
            m_oActualCodeLbl.Location = new System.Drawing.Point(240, 25);
            m_oActualCodeLbl.Name = "m_oActualCodeLbl";
            m_oActualCodeLbl.Text = "0";
            // 
            // m_oActual*CheckLabel
            // 
            InitializeAxisLabel(m_oActualRollCheckLabel, "m_oActualRollCheckLabel", "Roll", new System.Drawing.Point(10, 55));
            InitializeAxisLabel(m_oActualPitchCheckLabel, "m_oActualPitchCheckLabel", "Pitch", new System.Drawing.Point(105, 55));
            InitializeAxisLabel(m_oActualHeaveCheckLabel, "m_oActualHeaveCheckLabel", "Heave", new System.Drawing.Point(200, 55));
            InitializeAxisLabel(m_oActualYawCheckLabel, "m_oActualYawCheckLabel", "Yaw", new System.Drawing.Point(10, 85));
            InitializeAxisLabel(m_oActualSwayCheckLabel, "m_oActualSwayCheckLabel", "Sway", new System.Drawing.Point(105, 85));
            InitializeAxisLabel(m_oActualSurgeCheckLabel, "m_oActualSurgeCheckLabel", "Surge", new System.Drawing.Point(200, 85));
            // 
            // m_oConfigOptionGroup
            // 
            m_oConfigOptionGroup.Controls.Add(m_oConfigActuatorLabel);
            m_oConfigOptionGroup.Controls.Add(m_oConfigActuatorBox);
            m_oConfigOptionGroup.Controls.Add(m_oSpecifiesCodeLabel);
            m_oConfigOptionGroup.Controls.Add(m_oSpecifiesCodeBox);
            m_oConfigOptionGroup.Controls.Add(m_oDesiredAxesLabel);
            m_oConfigOptionGroup.Controls.Add(m_oDesiredAxesPanel);
            m_oConfigOptionGroup.ForeColor = System.Drawing.Color.White;
            m_oConfigOptionGroup.Location = new System.Drawing.Point(10, 225);
            m_oConfigOptionGroup.Name = "m_oConfigOptionGroup";
            m_oConfigOptionGroup.Size = new System.Drawing.Size(300, 200);
            m_oConfigOptionGroup.Text = "Requested configuration";
            // 
            // m_oConfigActuatorLabel
            // 
            m_oConfigActuatorLabel.AutoSize = true;
            m_oConfigActuatorLabel.Location = new System.Drawing.Point(10, 28);
            m_oConfigActuatorLabel.Name = "m_oConfigActuatorLabel";
            m_oConfigActuatorLabel.Text = "Actuators:";
            // 
            // m_oConfigActuatorBox
            // 
            m_oConfigActuatorBox.Location = new System.Drawing.Point(150, 25);
            m_oConfigActuatorBox.Name = "m_oConfigActuatorBox";
            m_oConfigActuatorBox.Size = new System.Drawing.Size(60, 25);
            m_oConfigActuatorBox.Text = "0";
            m_oConfigActuatorBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(m_oConfigActuatorBox_KeyPress);
            m_oConfigActuatorBox.TextChanged += new System.EventHandler(m_oConfigActuatorBox_ValueChanged);
            // 
            // m_oSpecifiesCodeLabel
            // 
            m_oSpecifiesCodeLabel.AutoSize = true;
            m_oSpecifiesCodeLabel.Location = new System.Drawing.Point(10, 63);
            m_oSpecifiesCodeLabel.Name = "m_oSpecifiesCodeLabel";
            m_oSpecifiesCodeLabel.Text = "Code starts with:";
            // 
            // m_oSpecifiesCodeBox
            // 
            m_oSpecifiesCodeBox.Location = new System.Drawing.Point(150, 60);
            m_oSpecifiesCodeBox.Name = "m_oSpecifiesCodeBox";
            m_oSpecifiesCodeBox.Size = new System.Drawing.Size(100, 25);
            m_oSpecifiesCodeBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(m_oSpecifiesCodeBox_KeyPress);
            m_oSpecifiesCodeBox.TextChanged += new System.EventHandler(m_oSpecifiesCodeBox_TextChanged);
            // 
            // m_oDesiredAxesLabel
            // 
            m_oDesiredAxesLabel.AutoSize = true;
            m_oDesiredAxesLabel.Location = new System.Drawing.Point(10, 98);
            m_oDesiredAxesLabel.Name = "m_oDesiredAxesLabel";
            m_oDesiredAxesLabel.Text = "Axes:";
            // 
            // m_oDesiredAxesPanel
            // 
            m_oDesiredAxesPanel.Controls.Add(m_oRollCheckBox);
            m_oDesiredAxesPanel.Controls.Add(m_oPitchCheckBox);
            m_oDesiredAxesPanel.Controls.Add(m_oHeaveCheckBox);
            m_oDesiredAxesPanel.Controls.Add(m_oYawCheckBox);
            m_oDesiredAxesPanel.Controls.Add(m_oSwayCheckBox);
            m_oDesiredAxesPanel.Controls.Add(m_oSurgeCheckBox);
            m_oDesiredAxesPanel.Location = new System.Drawing.Point(10, 120);
            m_oDesiredAxesPanel.Name = "m_oDesiredAxesPanel";
            m_oDesiredAxesPanel.Size = new System.Drawing.Size(280, 70);
            // 
            // m_o*CheckBox
            // 
            InitializeAxisCheckBox(m_oRollCheckBox, "m_oRollCheckBox", "Roll", new System.Drawing.Point(0, 5));
            InitializeAxisCheckBox(m_oPitchCheckBox, "m_oPitchCheckBox", "Pitch", new System.Drawing.Point(95, 5));
            InitializeAxisCheckBox(m_oHeaveCheckBox, "m_oHeaveCheckBox", "Heave", new System.Drawing.Point(190, 5));
            InitializeAxisCheckBox(m_oYawCheckBox, "m_oYawCheckBox", "Yaw", new System.Drawing.Point(0, 38));
            InitializeAxisCheckBox(m_oSwayCheckBox, "m_oSwayCheckBox", "Sway", new System.Drawing.Point(95, 38));
            InitializeAxisCheckBox(m_oSurgeCheckBox, "m_oSurgeCheckBox", "Surge", new System.Drawing.Point(190, 38));
            // 
            // m_oConfigRefreshButton
            // 
            InitializeButton(m_oConfigRefreshButton, "m_oConfigRefreshButton", "Refresh", new System.Drawing.Point(10, 450));
            m_oConfigRefreshButton.Size = new System.Drawing.Size(145, 40);
            m_oConfigRefreshButton.Click += new System.EventHandler(m_oConfigRefreshButton_Click);
            // 
            // m_oConfigApplyButton
            // 
            InitializeButton(m_oConfigApplyButton, "m_oConfigApplyButton", "Apply", new System.Drawing.Point(165, 450));
            m_oConfigApplyButton.Size = new System.Drawing.Size(145, 40);
            m_oConfigApplyButton.Click += new System.EventHandler(m_oConfigApplyButton_Click);
            // 
            // m_oConfigListView
            // 
            m_oConfigListView.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oConfigListView.CheckBoxes = true;
            m_oConfigListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { m_oConfigIdHeader, m_oConfigDescriptionHeader });
            m_oConfigListView.ForeColor = System.Drawing.Color.White;
            m_oConfigListView.FullRowSelect = true;
            m_oConfigListView.HideSelection = false;
            m_oConfigListView.Location = new System.Drawing.Point(320, 10);
            m_oConfigListView.MultiSelect = false;
            m_oConfigListView.Name = "m_oConfigListView";
            m_oConfigListView.OwnerDraw = true;
            m_oConfigListView.Size = new System.Drawing.Size(300, 430);
            m_oConfigListView.View = System.Windows.Forms.View.Details;
            m_oConfigListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(m_oConfigListView_DrawColumnHeader);
            m_oConfigListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(m_oConfigListView_DrawItem);
            m_oConfigListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(m_oConfigListView_DrawSubItem);
            m_oConfigListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(m_oConfigListView_ItemCheck);
            m_oConfigListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(m_oConfigListView_ItemChecked);
            m_oConfigListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(m_oConfigListView_ItemSelectionChanged);
            // 
            // m_oConfigIdHeader
            // 
            m_oConfigIdHeader.Text = "Id";
            m_oConfigIdHeader.Width = 70;
            // 
            // m_oConfigDescriptionHeader
            // 
            m_oConfigDescriptionHeader.Text = "Description";
            m_oConfigDescriptionHeader.Width = 225;
            // 
            // m_oConfigurationWarning
            // 
            m_oConfigurationWarning.BackColor = System.Drawing.Color.FromArgb(237, 156, 40);
            m_oConfigurationWarning.Location = new System.Drawing.Point(320, 445);
            m_oConfigurationWarning.Name = "m_oConfigurationWarning";
            m_oConfigurationWarning.Size = new System.Drawing.Size(300, 45);
            // 
            // m_oPanelMismatchMessage
            // 
            m_oPanelMismatchMessage.BackColor = System.Drawing.Color.FromArgb(210, 50, 45);
            m_oPanelMismatchMessage.Controls.Add(m_oMessageMismatchAct);
            m_oPanelMismatchMessage.Location = new System.Drawing.Point(10, 100);
            m_oPanelMismatchMessage.Name = "m_oPanelMismatchMessage";
            m_oPanelMismatchMessage.Size = new System.Drawing.Size(610, 80);
            m_oPanelMismatchMessage.Visible = false;
            // 
            // m_oMessageMismatchAct
            // 
            m_oMessageMismatchAct.Dock = System.Windows.Forms.DockStyle.Fill;
            m_oMessageMismatchAct.ForeColor = System.Drawing.Color.White;
            m_oMessageMismatchAct.Name = "m_oMessageMismatchAct";
            m_oMessageMismatchAct.Text = "The connected actuators do not match the configuration of their ACM: update the firmware first.";
            m_oMessageMismatchAct.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_oConfigVisualGroup
            // 
            m_oConfigVisualGroup.Controls.Add(m_oConfigActFlLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActFcLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActFrLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActBlLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActBcLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActBrLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActYawLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActSwayLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActSurgeLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigAcmLabel);
            m_oConfigVisualGroup.Controls.Add(m_oConfigPicture);
            m_oConfigVisualGroup.Controls.Add(m_oConfigAcmPicture);
            m_oConfigVisualGroup.Controls.Add(m_oConfigActuatorListView);
            m_oConfigVisualGroup.ForeColor = System.Drawing.Color.White;
            m_oConfigVisualGroup.Location = new System.Drawing.Point(630, 5);
            m_oConfigVisualGroup.Name = "m_oConfigVisualGroup";
            m_oConfigVisualGroup.Size = new System.Drawing.Size(335, 485);
            m_oConfigVisualGroup.Text = "Preview";
            // 
            // m_oConfigAcmLabel
            // 
            m_oConfigAcmLabel.Location = new System.Drawing.Point(10, 100);
            m_oConfigAcmLabel.Name = "m_oConfigAcmLabel";
            m_oConfigAcmLabel.Size = new System.Drawing.Size(315, 40);
            m_oConfigAcmLabel.Text = "Select a configuration";
            m_oConfigAcmLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_oConfigPicture
            // 
            m_oConfigPicture.BackColor = System.Drawing.Color.FromArgb(34, 34, 34);
            m_oConfigPicture.Location = new System.Drawing.Point(10, 25);
            m_oConfigPicture.Name = "m_oConfigPicture";
            m_oConfigPicture.Size = new System.Drawing.Size(315, 200);
            // 
            // m_oConfigAct*Label: placed over m_oConfigPicture, into which the constructor moves them
            // 
            InitializeLocationLabel(m_oConfigActFlLabel, "m_oConfigActFlLabel", new System.Drawing.Point(20, 35));
            InitializeLocationLabel(m_oConfigActFcLabel, "m_oConfigActFcLabel", new System.Drawing.Point(130, 35));
            InitializeLocationLabel(m_oConfigActFrLabel, "m_oConfigActFrLabel", new System.Drawing.Point(240, 35));
            InitializeLocationLabel(m_oConfigActYawLabel, "m_oConfigActYawLabel", new System.Drawing.Point(20, 110));
            InitializeLocationLabel(m_oConfigActSwayLabel, "m_oConfigActSwayLabel", new System.Drawing.Point(130, 110));
            InitializeLocationLabel(m_oConfigActSurgeLabel, "m_oConfigActSurgeLabel", new System.Drawing.Point(240, 110));
            InitializeLocationLabel(m_oConfigActBlLabel, "m_oConfigActBlLabel", new System.Drawing.Point(20, 185));
            InitializeLocationLabel(m_oConfigActBcLabel, "m_oConfigActBcLabel", new System.Drawing.Point(130, 185));
            InitializeLocationLabel(m_oConfigActBrLabel, "m_oConfigActBrLabel", new System.Drawing.Point(240, 185));
            // 
            // m_oConfigAcmPicture
            // 
            m_oConfigAcmPicture.Location = new System.Drawing.Point(10, 230);
            m_oConfigAcmPicture.Name = "m_oConfigAcmPicture";
            m_oConfigAcmPicture.Size = new System.Drawing.Size(315, 80);
            m_oConfigAcmPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // m_oConfigActuatorListView
            // 
            m_oConfigActuatorListView.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oConfigActuatorListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { m_oConfigActuatorHeader, m_oConfigActuatorAssignationHeader, m_oConfigActuatorPositionHeader });
            m_oConfigActuatorListView.ForeColor = System.Drawing.Color.White;
            m_oConfigActuatorListView.Location = new System.Drawing.Point(10, 315);
            m_oConfigActuatorListView.Name = "m_oConfigActuatorListView";
            m_oConfigActuatorListView.Size = new System.Drawing.Size(315, 160);
            m_oConfigActuatorListView.View = System.Windows.Forms.View.Details;
            // 
            // m_oConfigActuator*Header
            // 
            m_oConfigActuatorHeader.Text = "Slot";
            m_oConfigActuatorHeader.Width = 50;
            m_oConfigActuatorAssignationHeader.Text = "Assignation";
            m_oConfigActuatorAssignationHeader.Width = 130;
            m_oConfigActuatorPositionHeader.Text = "Position";
            m_oConfigActuatorPositionHeader.Width = 130;
            // 
            // m_oOperationPanel
            // 
            m_oOperationPanel.BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            m_oOperationPanel.Controls.Add(m_oOperationLabel);
            m_oOperationPanel.Controls.Add(m_oOperationProgressBar);
            m_oOperationPanel.Location = new System.Drawing.Point(10, 58);
            m_oOperationPanel.Name = "m_oOperationPanel";
            m_oOperationPanel.Size = new System.Drawing.Size(980, 530);
            m_oOperationPanel.Visible = false;
            // 
            // m_oOperationLabel
            // 
            m_oOperationLabel.Font = new System.Drawing.Font("Segoe UI", 13F);
            m_oOperationLabel.ForeColor = System.Drawing.Color.White;
            m_oOperationLabel.Location = new System.Drawing.Point(90, 180);
            m_oOperationLabel.Name = "m_oOperationLabel";
            m_oOperationLabel.Size = new System.Drawing.Size(800, 80);
            m_oOperationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_oOperationProgressBar
            // 
            m_oOperationProgressBar.Location = new System.Drawing.Point(90, 280);
            m_oOperationProgressBar.Name = "m_oOperationProgressBar";
            m_oOperationProgressBar.Size = new System.Drawing.Size(800, 30);
            m_oOperationProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // m_oAdvancedButton
            // 
            InitializeButton(m_oAdvancedButton, "m_oAdvancedButton", "Advanced", new System.Drawing.Point(10, 596));
            m_oAdvancedButton.Size = new System.Drawing.Size(120, 30);
            m_oAdvancedButton.Click += new System.EventHandler(m_oAdvancedButton_Click);
            // 
            // m_oAdvancedPanel
            // 
            m_oAdvancedPanel.Controls.Add(m_oDetailsBox);
            m_oAdvancedPanel.Location = new System.Drawing.Point(10, 631);
            m_oAdvancedPanel.Name = "m_oAdvancedPanel";
            m_oAdvancedPanel.Size = new System.Drawing.Size(980, 130);
            // 
            // m_oDetailsBox
            // 
            m_oDetailsBox.BackColor = System.Drawing.Color.FromArgb(34, 34, 34);
            m_oDetailsBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_oDetailsBox.ForeColor = System.Drawing.Color.White;
            m_oDetailsBox.Multiline = true;
            m_oDetailsBox.Name = "m_oDetailsBox";
            m_oDetailsBox.ReadOnly = true;
            m_oDetailsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(51, 51, 51);
            ClientSize = new System.Drawing.Size(1000, 771);
            Controls.Add(m_oTopLinePanel);
            Controls.Add(m_oOperationPanel);
            Controls.Add(m_oMainTab);
            Controls.Add(m_oAdvancedButton);
            Controls.Add(m_oAdvancedPanel);
            Font = new System.Drawing.Font("Segoe UI", 9F);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = (System.Drawing.Icon)Properties.Resources.ResourceManager.GetObject("AppIcon");
            Name = "MainForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "TELNENO System Configurator";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
            Load += new System.EventHandler(MainForm_Load);
            Layout += new System.Windows.Forms.LayoutEventHandler(MainForm_Layout);
            ResumeLayout(false);
            PerformLayout();
        }

        private void InitializeButton(System.Windows.Forms.Button oButton, string sName, string sText, System.Drawing.Point oLocation)
        {
            oButton.BackColor = System.Drawing.Color.FromArgb(34, 34, 34);
            oButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            oButton.ForeColor = System.Drawing.Color.White;
            oButton.Location = oLocation;
            oButton.Name = sName;
            oButton.Size = new System.Drawing.Size(180, 40);
            oButton.Text = sText;
            oButton.UseVisualStyleBackColor = false;
            oButton.EnabledChanged += new System.EventHandler(OnButtonEnabledChanged);
        }

        private void InitializeTreeView(System.Windows.Forms.TreeView oTreeView, string sName)
        {
            oTreeView.BackColor = System.Drawing.Color.DarkGray;
            oTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            oTreeView.FullRowSelect = true;
            oTreeView.HideSelection = false;
            oTreeView.ImageList = m_oImageList;
            oTreeView.ItemHeight = 24;
            oTreeView.Location = new System.Drawing.Point(10, 35);
            oTreeView.Name = sName;
            oTreeView.ShowLines = false;
            oTreeView.Size = new System.Drawing.Size(560, 455);
        }

        /// <summary>
        /// A panel of notifications under a fixed warning, which NotifyFirmwarePanel and NotifyFirmwareRankPanel fill.
        /// </summary>
        private static void InitializeMessagePanel(System.Windows.Forms.Panel oPanel, string sName, System.Windows.Forms.Label oFixedWarning, string sWarningName)
        {
            oPanel.AutoScroll = true;
            oPanel.Controls.Add(oFixedWarning);
            oPanel.Location = new System.Drawing.Point(590, 35);
            oPanel.Name = sName;
            oPanel.Size = new System.Drawing.Size(370, 395);
            oFixedWarning.BackColor = System.Drawing.Color.FromArgb(237, 156, 40);
            oFixedWarning.Dock = System.Windows.Forms.DockStyle.Top;
            oFixedWarning.Name = sWarningName;
            oFixedWarning.Size = new System.Drawing.Size(370, 80);
            oFixedWarning.Text = FIRMWARE_UPDATE_MSG;
        }

        private static void InitializeCombo(AdvancedComboBox oCombo, string sName, System.Drawing.Point oLocation, int nWidth)
        {
            oCombo.BackColor = System.Drawing.Color.FromArgb(34, 34, 34);
            oCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            oCombo.ForeColor = System.Drawing.Color.White;
            oCombo.HighlightColor = System.Drawing.Color.Peru;
            oCombo.HighlightTextColor = System.Drawing.Color.White;
            oCombo.Location = oLocation;
            oCombo.Name = sName;
            oCombo.Size = new System.Drawing.Size(nWidth, 25);
        }

        private static void InitializeAxisLabel(System.Windows.Forms.Label oLabel, string sName, string sText, System.Drawing.Point oLocation)
        {
            oLabel.AutoSize = true;
            oLabel.Location = oLocation;
            oLabel.Name = sName;
            oLabel.Text = sText;
        }

        private void InitializeAxisCheckBox(System.Windows.Forms.CheckBox oCheckBox, string sName, string sText, System.Drawing.Point oLocation)
        {
            oCheckBox.AutoSize = true;
            oCheckBox.ForeColor = System.Drawing.Color.Gray;
            oCheckBox.Location = oLocation;
            oCheckBox.Name = sName;
            oCheckBox.Text = sText;
            oCheckBox.CheckedChanged += new System.EventHandler(m_oActCheckBox_CheckedChanged);
            oCheckBox.CheckedChanged += new System.EventHandler(m_oActualActCheckBox_CheckedChanged);
        }

        private static void InitializeLocationLabel(System.Windows.Forms.Label oLabel, string sName, System.Drawing.Point oLocation)
        {
            oLabel.AutoSize = true;
            oLabel.BackColor = System.Drawing.Color.Peru;
            oLabel.ForeColor = System.Drawing.Color.White;
            oLabel.Location = oLocation;
            oLabel.Name = sName;
            oLabel.Visible = false;
        }
    }
}
