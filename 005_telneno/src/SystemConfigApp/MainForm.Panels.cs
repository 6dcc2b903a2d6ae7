/*
 * Drives the main window of the hardware setup tool as part of a partial form class. When a
 * configuration is selected, the window fills in its picture and its actuator list. For hubs that
 * mix controller models, AnalyzeMixedActuatorDistribution reads the selected comm unit and
 * platform number. GenerateActuatorPattern and GenerateMixedConfigImageName then turn that data
 * into a resource name, and SelectConfiguration loads the image. During a firmware update,
 * ProgressionStatus locks the main tab and starts a thread that polls a local UDP service once a
 * second, pushing each value onto the progress bar through Invoke until m_bStopProgressBarThread
 * or m_bFormClosing is set. The remaining handlers owner-draw the tree and list views and let the
 * borderless window be dragged and closed.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static telneno.SystemConfigApp.Acm;
using System.Net.Sockets;
using Point = System.Drawing.Point;
using System.Runtime.Versioning;
using telneno.XMLConfigExtractor;
using System.ServiceProcess;

namespace telneno.SystemConfigApp
{
    public partial class MainForm : Form
    {
        public static string GetTimestamp(DateTime value)
        {
            // The "ffff" gives four fractional-second digits. In .NET custom formats the '/' and
            // ':' characters are replaced by the current culture's date and time separators, so
            // the exact text can vary by machine.
            return value.ToString("yyyy/MM/ddTHH:mm:ss:ffff");
        }


        /// <summary>
        /// Compute statistics about mixed-ACM actuator distribution
        /// </summary>
        /// <param name="oConfigData">Configuration data to analyze</param>
        /// <returns>(total actuators, ACM count, type counts, actuators per type, master status, type mapping)</returns>
        private (int nTotal, int nAcmCount, Dictionary<ModelType, int> cTypeCounts, 
                 Dictionary<ModelType, List<int>> cActuatorsPerType, 
                 Dictionary<int, bool> cIsMasterByAcmNumber,
                 Dictionary<int, ModelType> cAcmTypes) AnalyzeMixedActuatorDistribution(AifConfigurationData? oConfigData)
        {
            // Every early return hands back these empty defaults. A caller can therefore always
            // read the six results without null checks and only needs to test cTypeCounts.Count.
            int nTotal = 0;
            int nAcmCount = 0;
            Dictionary<ModelType, int> cTypeCounts = new();
            Dictionary<ModelType, List<int>> cActuatorsPerType = new();
            Dictionary<int, bool> cIsMasterByAcmNumber = new();
            Dictionary<int, ModelType> cAcmTypes = new();
            
            // No actuators means nothing to analyse, so zero totals and empty maps come back.
            if (oConfigData?.m_cActuatorData == null || oConfigData.m_cActuatorData.Count == 0)
            {
                return (nTotal, nAcmCount, cTypeCounts, cActuatorsPerType, cIsMasterByAcmNumber, cAcmTypes);
            }

            // nTotal counts every actuator entry, including any whose ACM number is later not
            // found on the hub.
            nTotal = oConfigData.m_cActuatorData.Count;
            
            // Find the corresponding hub configuration to map ACM numbers to types
            CommUnitInfo.ConfigDeviceInfo oConfigHubInfo = null;
            // The hub layout comes from the UI selections rather than from oConfigData. That means
            // this method only gives meaningful results while a comm unit and a platform are both
            // selected.
            if (m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null)
            {
                CommUnitInfo oCommUnit = (CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem;
                // The platform combo text is read as a 1-based configuration number. For example,
                // "2" selects m_cConfigDevices[1], and an index out of range leaves oConfigHubInfo
                // null.
                int nConfigIndex = int.Parse(m_oConfigPlatformCombo.Text) - 1;
                if (nConfigIndex >= 0 && nConfigIndex < oCommUnit.m_cConfigDevices.Count)
                {
                    oConfigHubInfo = oCommUnit.m_cConfigDevices[nConfigIndex];
                }
            }
            
            if (oConfigHubInfo == null)
            {
                return (nTotal, nAcmCount, cTypeCounts, cActuatorsPerType, cIsMasterByAcmNumber, cAcmTypes);
            }
            
            // Build ACM number to type mapping: 0=master, 1-n=slaves
            ModelType eMasterType = oConfigHubInfo.m_oMaster.AcmModel;
            // ACM number 0 is always the master. Slaves are numbered from 1 in the order of
            // m_cSlaves, which matches the Acm# part of the actuator data keys.
            cAcmTypes[0] = eMasterType;
            cIsMasterByAcmNumber[0] = true;
            
            // Each model type gets its count entry and its empty actuator list together, so
            // cActuatorsPerType always has a list for every key in cTypeCounts.
            // GenerateMixedConfigImageName relies on that pairing.
            if (!cTypeCounts.ContainsKey(eMasterType))
            {
                cTypeCounts[eMasterType] = 0;
                cActuatorsPerType[eMasterType] = new List<int>();
            }
            cTypeCounts[eMasterType]++;
            
            // Add slave ACMs
            for (int i = 0; i < oConfigHubInfo.m_cSlaves.Count; i++)
            {
                ModelType eSlaveType = oConfigHubInfo.m_cSlaves[i].AcmModel;
                // For example, with a master of type A and slaves of types A and B, cAcmTypes
                // becomes {0:A, 1:A, 2:B}, cTypeCounts becomes {A:2, B:1}, and nAcmCount becomes
                // 3.
                int nAcmNumber = i + 1;
                cAcmTypes[nAcmNumber] = eSlaveType;
                cIsMasterByAcmNumber[nAcmNumber] = false;
                
                if (!cTypeCounts.ContainsKey(eSlaveType))
                {
                    cTypeCounts[eSlaveType] = 0;
                    cActuatorsPerType[eSlaveType] = new List<int>();
                }
                cTypeCounts[eSlaveType]++;
            }
            
            // Count the ACMs of the hub (master and slaves)
            nAcmCount = 1 + oConfigHubInfo.m_cSlaves.Count;
            
            // Count actuators per ACM number from configuration data (stable key)
            var cActuatorCountsByAcm = oConfigData.m_cActuatorData
                .GroupBy(pPair => pPair.Key.Key)
                .ToDictionary(pGroup => pGroup.Key, pGroup => pGroup.Count());
            
            // The keys of m_cActuatorData are (ACM number, actuator slot) pairs, so grouping on
            // Key.Key yields actuators per ACM. GroupBy keeps first-appearance order, which sets
            // the order of each type's list. An ACM with no actuators adds no entry to its type's
            // list.
            foreach (var cAcmCount in cActuatorCountsByAcm)
            {
                int nAcmNumber = cAcmCount.Key;
                int nActuatorCount = cAcmCount.Value;
                // Actuators on ACM numbers the hub does not have are skipped here, so they show up
                // only in nTotal.
                if (cAcmTypes.ContainsKey(nAcmNumber))
                {
                    ModelType eActualType = cAcmTypes[nAcmNumber];
                    cActuatorsPerType[eActualType].Add(nActuatorCount);
                }
            }
            
            return (nTotal, nAcmCount, cTypeCounts, cActuatorsPerType, cIsMasterByAcmNumber, cAcmTypes);
        }

        /// <summary>
        /// Generate a compact actuator pattern for an ACM type.
        /// Format: [master_count][-normal_counts...], normal counts in descending order
        /// 
        /// Examples:
        /// - master (16) + normals (12, 12): 16-12-12
        /// - normals (8, 12, 8): 12-8-8
        /// </summary>
        /// <param name="cActuatorCounts">List of actuator counts of the ACMs of this type</param>
        /// <param name="cIsMasterByAcmNumber">Master status by ACM number</param>
        /// <param name="cAcmTypes">ACM type by ACM number</param>
        /// <param name="eCurrentType">Current ACM type being analyzed</param>
        /// <returns>Compact pattern string: "master-normals"</returns>
        private string GenerateActuatorPattern(
            List<int> cActuatorCounts, 
            Dictionary<int, bool> cIsMasterByAcmNumber, 
            Dictionary<int, ModelType> cAcmTypes,
            ModelType eCurrentType)
        {
            // An empty or missing list produces the single pattern "0", which keeps the image name
            // well formed.
            if (cActuatorCounts == null || cActuatorCounts.Count == 0)
            {
                return "0";
            }

            // Find master ACM count if any masters exist for this type
            int? nMasterCount = null;
            // ACM 0 is the only ACM marked as master, so this loop finds something only when the
            // master has eCurrentType. In that case it takes the list element at the master's ACM
            // number as the master count.
            foreach (var cPair in cAcmTypes.Where(a => a.Value == eCurrentType))
            {
                if (cIsMasterByAcmNumber.ContainsKey(cPair.Key) && cIsMasterByAcmNumber[cPair.Key])
                {
                    // This is a master - find its actuator count
                    if (cActuatorCounts.Count > cPair.Key)
                    {
                        nMasterCount = cActuatorCounts[cPair.Key];
                        break;
                    }
                }
            }

            // Get normals only: remove master count from list if present
            List<int> cNormals = new List<int>(cActuatorCounts);
            // List.Remove drops only the first element equal to the master count. For example,
            // with counts [16, 8, 16] and master 16, the normals are [8, 16], and the pattern
            // becomes "16-16-8".
            if (nMasterCount.HasValue)
            {
                cNormals.Remove(nMasterCount.Value);
            }

            // Group normals by actuator count
            // Extract (count, occurrences) pairs: e.g., 1 ACM=12 and 3 ACMs=8 → [(12,1), (8,3)]
            // Then output: all occurrences of first count, then all occurrences of second count, etc.
            // Example: [(12,1), (8,3)] → "12-8-8-8"
            var cCountGroups = cNormals
                .GroupBy(nCount => nCount)
                .OrderByDescending(oGroup => oGroup.Key)
                .Select(oGroup => new { nCount = oGroup.Key, nOccurrences = oGroup.Count() });

            // The dash is added only when something is already written. This means a pattern
            // without a master starts directly with its largest normal count.
            var sbNormal = new StringBuilder();
            
            // Add master count first (if any)
            if (nMasterCount.HasValue)
            {
                sbNormal.Append(nMasterCount.Value);
            }
            
            // Add normal counts: list each (count, occurrences) pair
            foreach (var cGroup in cCountGroups)
            {
                for (int i = 0; i < cGroup.nOccurrences; i++)
                {
                    if (sbNormal.Length > 0)
                    {
                        sbNormal.Append("-");
                    }
                    sbNormal.Append(cGroup.nCount);
                }
            }
           
            return sbNormal.ToString();
        }

        /// <summary>
        /// Generate a descriptive image name for mixed-ACM configurations using
        /// a hierarchical structure: Mix_[AcmCount]_[ActuatorCount]_[Type1]_[Count1]_[Pattern1]_[Type2]_[Count2]_[Pattern2]...
        /// where Pattern is an actuator distribution like "16-12-12"
        /// </summary>
        /// <param name="oConfigData">Configuration data</param>
        /// <returns>Image name for resource lookup</returns>
        private string GenerateMixedConfigImageName(AifConfigurationData oConfigData)
        {
            // All six results are taken from one analysis pass, so the counts, patterns and master
            // flags describe the same hub selection.
            var (nTotal, nAcmCount, cTypeCounts, cActuatorsPerType, cIsMasterByAcmNumber, cAcmTypes) = AnalyzeMixedActuatorDistribution(oConfigData);
            
            // Empty type counts mean either no actuator data or no selected hub. Either way, no
            // per-type section can be built.
            if (cTypeCounts.Count == 0)
            {
                // If we couldn't analyze, return a default mixed image
                return "Mix_Default";
            }

            // The layout runs as follows. Take a hub with 3 ACMs and 36 actuators, where type A
            // has 2 ACMs with pattern 16-12 and type B has 1 ACM with pattern 8. That hub yields
            // "Mix_3_36_A_2_16-12_B_1_8".
            StringBuilder sbName = new StringBuilder();
            sbName.Append("Mix_");
            sbName.Append(nAcmCount);
            sbName.Append("_");
            sbName.Append(nTotal);
            
            // Add each ACM type, its count, and actuator counts in sorted order for consistency
            var cSortedTypes = cTypeCounts.Keys.OrderBy(t => t.ToString()).ToList();
            foreach (var eType in cSortedTypes)
            {
                sbName.Append("_");
                sbName.Append(eType.ToString());
                sbName.Append("_");
                sbName.Append(cTypeCounts[eType]);
                sbName.Append("_");
                // The indexer cannot miss here, because every key of cTypeCounts was given a list
                // in cActuatorsPerType at the same time.
                sbName.Append(GenerateActuatorPattern(cActuatorsPerType[eType], cIsMasterByAcmNumber, cAcmTypes, eType));
            }
 
            return sbName.ToString();
        }

        #region Configuration Panel

        /// <summary>
        /// Display a selected configuration
        /// </summary>
        /// <param name="nAcmCount">Number of ACMs of the configuration</param>
        /// <param name="cData">Configuration data to display</param>
        /// <param name="eMasterAcmModel">Model of the master ACM</param>
        /// <param name="bHasMixedAcmTypes">Whether the configuration mixes ACM types</param>
        private void SelectConfiguration(int nAcmCount, AifConfigurationData cData, ModelType eMasterAcmModel, bool bHasMixedAcmTypes = false)
        {
            // Show and hide controls
            m_oConfigAcmLabel.Visible = false;
            // The ACM label is hidden and the pictures and list are shown. UnselectConfiguration
            // reverses exactly these four settings.
            m_oConfigPicture.Visible = true;
            m_oConfigAcmPicture.Visible = true;
            m_oConfigActuatorListView.Visible = true;

            // Select the image corresponding to the type of master ACM
            if (!MASTER_ACM_CONFIG_PICTURE.TryGetValue(eMasterAcmModel, out string sImage))
            {
                // A master model with no picture entry falls back to the Acm2 picture prefix, so
                // an image name can always be built.
                sImage = MASTER_ACM_CONFIG_PICTURE[ModelType.Acm2];
            }

            // For mixed-ACM configurations, try to load the specific image if available
            if (bHasMixedAcmTypes)
            {
                // The generated name is looked up directly as a resource key. A new mixed picture
                // therefore has to be added to the resources under exactly the name this method
                // builds.
                string sMixedImageName = GenerateMixedConfigImageName(cData);
                // ResourceManager.GetObject returns null for an unknown name, and that null is
                // what selects the fallback branch below.
                Image? oMixedImage = (Image?)Properties.Resources.ResourceManager.GetObject(sMixedImageName);
                
                if (oMixedImage != null)
                {
                    m_oConfigAcmPicture.Image = oMixedImage;
                }
                else
                {
                    // The missing name is reported to the user, so the name for a needed picture
                    // can be read from the notification.
                    Notify($"Mixed configuration image not found: {sMixedImageName}", 0);
                    // Fall back to base image
                    m_oConfigAcmPicture.Image = (Image?)Properties.Resources.ResourceManager.GetObject($"{sImage}{nAcmCount}");
                }
            }
            else
            {
                // The base image name is the master picture prefix followed by the ACM count. For
                // example, a prefix P with 3 ACMs looks up "P3".
                m_oConfigAcmPicture.Image = (Image?)Properties.Resources.ResourceManager.GetObject($"{sImage}{nAcmCount}");
            }

            // Update the actuator labels
            foreach (var cInfoPair in m_cConfigActuatorLocation)
            {
                // Enable the information only if it exists for the given configuration
                cInfoPair.Value.Visible = cData.m_cGraphicData.TryGetValue(cInfoPair.Key, out string sContent);
                // When TryGetValue fails, sContent is null, the label is hidden and its text set
                // to null, which Windows Forms shows as empty.
                cInfoPair.Value.Text = sContent;
            }

            // Update the information in the actuator information list
            m_oConfigActuatorListView.Items.Clear();
            // One list row is added per actuator entry, in the dictionary's enumeration order. The
            // row holds the slot name, the assignment and the neutral position.
            foreach (var cDataPair in cData.m_cActuatorData)
            {
                ListViewItem oItem = m_oConfigActuatorListView.Items.Add(new ListViewItem(GetActuatorSlotName(cDataPair.Key.Key, cDataPair.Key.Value)));      // Acm#/ActY
                oItem.SubItems.Add(cDataPair.Value.GetAssignationDescription());    // Custom
                oItem.SubItems.Add(cDataPair.Value.GetPositionDescription());       // Neutral position
            }
        }

        /// <summary>
        /// Clear the status bar and the actuator configuration panels in the Edit Config panel
        /// </summary>
        private void UnselectConfiguration()
        {
            // Disabling Apply first means no configuration can be applied while none is shown.
            m_oConfigApplyButton.Enabled = false;

            // Show and hide controls
            m_oConfigAcmLabel.Visible = true;
            // Clearing the image stops a stale picture from reappearing the next time the picture
            // box is made visible.
            m_oConfigAcmPicture.Image = null;
            m_oConfigPicture.Visible = false;
            m_oConfigAcmPicture.Visible = false;
            m_oConfigActuatorListView.Visible = false;

            // Clear the actuator labels
            foreach (var cInfoPair in m_cConfigActuatorLocation)
            {
                cInfoPair.Value.Visible = false;
            }
        }

        #endregion


        #region Progression Panel

        private void ProgressionStatus(bool bTurnOn, uint? nHubNumber = null)
        {
            // The running message is set on every call, so it is already in place when the
            // operation panel next becomes visible.
            m_oOperationLabel.Text = PROGRESS_RUNNING_MSG;
            // While an operation runs, the whole main tab is disabled, so no other action can be
            // started from it.
            m_oMainTab.Enabled = !bTurnOn;
            #region Progress Bar
            if (bTurnOn)
            {
                // A polling thread starts only when a hub number is given and the previous polling
                // thread is either null or already finished. Join(0) returns true at once for a
                // finished thread and false for a running one.
                if (nHubNumber.HasValue && (m_oProgressBarThread == null || m_oProgressBarThread.Join(0)))
                {
                    // The stop flag must be cleared before the thread starts. Otherwise a flag
                    // left set by the previous stop would end the new loop after its first pass.
                    m_bStopProgressBarThread = false;
                    m_oProgressBarThread = new Thread(() => _ProgressionUpdate(nHubNumber.Value));
                    m_oProgressBarThread.Start();
                }
            }
            else
            {
                // Setting the flag lets the loop leave at its next condition check. The Join waits
                // at most one second, so the UI thread never blocks longer than that even if the
                // poll is still sleeping.
                m_bStopProgressBarThread = true;
                if (m_oProgressBarThread != null)
                {
                    m_oProgressBarThread.Join(1000);
                }
            }
            #endregion
            // The panel's visibility and the z-order swap below decide whether the operation panel
            // or the main tab sits on top.
            m_oOperationPanel.Visible = bTurnOn;
            if (bTurnOn)
            {
                m_oMainTab.SendToBack();
                m_oOperationPanel.BringToFront();
            }
            else
            {
                m_oMainTab.BringToFront();
                m_oOperationPanel.SendToBack();
            }
        }


        /// <summary>
        /// Runs on its own thread and only touches the progress bar through Invoke, because Windows
        /// Forms controls must be changed on the UI thread.
        /// </summary>
        private void _ProgressionUpdate(uint nHub)
        {
            try
            {
                // Requests are sent from one client, and replies are received on a second client
                // bound to PROGRESS_BAR_RECEPTION_PORT. The service therefore has to answer on
                // that fixed port rather than to the sender's port.
                using (var oSender = new UdpClient())
                {
                    using (var oReceiver = new UdpClient(PROGRESS_BAR_RECEPTION_PORT))
                    {
                        // The service is polled only on the local machine, at
                        // PROGRESS_BAR_SEND_PORT.
                        var oSendEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), PROGRESS_BAR_SEND_PORT);
                        var oReceiveEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);

                        // Connecting the sender fixes its destination, so the Send calls below
                        // need no endpoint.
                        oSender.Connect(oSendEndPoint);

                        // The same request text, naming the hub, is sent on every poll.
                        string sMessage = $"UDP-GET PROGRESS INFO KCH{nHub}";
                        byte[] aMessageBuffer = Encoding.UTF8.GetBytes(sMessage);
                        int nProgression = 0;

                        // To receive the first reponse of the progress bar service, set a time limit.
                        oReceiver.Client.ReceiveTimeout = 1000;

                        // A do-while sends at least one request even if the stop flag was set just
                        // after the thread started.
                        do
                        {
                            // Send trame to progress bar service
                            oSender.Send(aMessageBuffer, aMessageBuffer.Length);

                            // Wait for a response (progression status)
                            try
                            {
                                // A timeout after one second throws SocketException. Its catch
                                // uses continue, which in a do-while jumps straight to the loop
                                // condition and skips the one-second sleep, so the next request
                                // goes out at once.
                                byte[] aReceptionBuffer = oReceiver.Receive(ref oReceiveEndPoint);
                                string sProgression = Encoding.UTF8.GetString(aReceptionBuffer);

                                // Only a reply that splits on ':' into exactly two non-empty parts
                                // is parsed. Any other reply keeps the previous nProgression and
                                // redraws that value.
                                string[] asProgress = sProgression.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                // A failed parse sets nProgression to 0 and skips this update.
                                if (asProgress.Length == 2 && !int.TryParse(asProgress[1], out nProgression))
                                {
                                    continue;
                                }

                                // Switch to Block mode in case of rollback
                                if (nProgression != 100 && m_oOperationProgressBar.Style == ProgressBarStyle.Marquee)
                                {
                                    // The bar is in marquee mode only after 100 was reached. A
                                    // later value below 100 returns it to blocks so numeric
                                    // progress shows again.
                                    Invoke((MethodInvoker)(() => SwitchProgressBarMode(EProgressBarMode.eBlock)));
                                }

                                // The lambda captures nProgression by reference. Invoke waits for
                                // the UI thread to run it, so the value written is the one just
                                // parsed.
                                Invoke((MethodInvoker)(() => m_oOperationProgressBar.Value = nProgression));
                            }
                            catch (SocketException)
                            {
                                // Silently skip timeout errors
                                continue;
                            }

                            // Progress displaying rate set to 1 sec
                            Thread.Sleep(1000);


                            // Progress display is complete, but leaving the loop before firmware update returns is not allowed, because the script process is left running!
                            if (nProgression == 100)
                            {
                                // At 100 the bar becomes a marquee, and it is switched again on
                                // every later poll that still reads 100. Polling goes on until the
                                // stop flag is set, since the update itself may still be running.
                                Invoke((MethodInvoker)(() => SwitchProgressBarMode(EProgressBarMode.eMarquee)));   // end of progress bar, the firmware upload is about to finish!
                            }

                        } while (!m_bStopProgressBarThread && !m_bFormClosing) ;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure ends this thread, for example a reception port already in use.
                // The user only sees a notification, and the operation panel stays as
                // ProgressionStatus set it.
                this.Notify($"Failed to display progress update: {ex.Message}", 0);
            }
        }

        /// <summary>
        /// Switch between the progress bar mode
        /// Block   : Progress in numeric values
        /// Marquee : Looping progress. Wait for external update.
        /// </summary>
        /// <param name="eMode">The mode to set the progress bar into</param>
        private void SwitchProgressBarMode(EProgressBarMode eMode)
        {
            // Any other mode value leaves the bar unchanged.
            switch (eMode)
            {
                case EProgressBarMode.eMarquee:
                    m_oOperationProgressBar.Style = ProgressBarStyle.Marquee;
                    // In marquee style Value is not drawn as progress, so 20 only becomes visible
                    // as a starting point if the bar is switched back to blocks.
                    m_oOperationProgressBar.Value = 20;
                    break;
                case EProgressBarMode.eBlock:
                    m_oOperationProgressBar.Style = ProgressBarStyle.Blocks;
                    // Restoring the 0 to 100 range matches the percentages that _ProgressionUpdate
                    // writes into Value.
                    m_oOperationProgressBar.Maximum = 100;
                    m_oOperationProgressBar.Minimum = 0;
                    break;
            }
        }

        #endregion

        #region Options Panel

        private void m_oConfigActuatorBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits, '.' and control keys such as backspace are let through, so the box accepts
            // decimal numbers. Setting Handled drops every other character.
            if ((!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.'))
            {
                e.Handled = true;
            }
        }

        private void m_oActCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Any actuator checkbox change rebuilds the configuration list, passing null.
            UpdateConfigurationList(null);
        }

        private void m_oActualActCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The text colour shows the check state: white when checked and gray when not.
            if (((CheckBox)sender).Checked)
            {
                ((CheckBox)sender).ForeColor = Color.White;
            }
            else
            {
                ((CheckBox)sender).ForeColor = Color.Gray;
            }
        }

        private void m_oFirmwareCommUnitTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // Each tree level indents by 10 pixels. For example, a node at level 2 is drawn 20
            // pixels in.
            int nMargin = e.Node.Level * 10;
            int nImageWidth = 0;
            if (nMargin > 0)
            {
                e.Bounds.Offset(nMargin, 0);
            }

            Brush oColour = Brushes.White;
            // A node whose Tag is the bool false marks a device that cannot be updated. It is
            // painted red whatever its selection state, because this test runs first.
            if (e.Node.Tag != null && e.Node.Tag.GetType().Equals(typeof(bool)) && !(bool)e.Node.Tag)
            {
                // Non updatable device
                e.Graphics.FillRectangle(Brushes.Red, e.Bounds);
            }
            else if ((e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected)
            {
                // Selected node
                e.Graphics.FillRectangle(Brushes.Peru, e.Bounds);
            }
            else
            {
                // Other nodes
                e.Graphics.FillRectangle(Brushes.DarkGray, e.Bounds);
            }

            // Draw node icon
            if (e.Node.ImageIndex >= 0 && m_oImageList.Images.Count > 0 && m_oImageList.Images.Count >= e.Node.ImageIndex - 1)
            {
                e.Graphics.DrawImage(m_oImageList.Images[e.Node.ImageIndex], e.Bounds.X + nMargin, e.Bounds.Y);
                nImageWidth = m_oImageList.Images[e.Node.ImageIndex].Width;
            }
            
            // Draw label
            e.Bounds.Offset(nImageWidth, 0);
            // Rectangle.Inflate with a negative width moves X right by that amount. For example,
            // with a 20 pixel margin and a 16 pixel icon, the label starts 36 pixels past
            // Bounds.X.
            e.Graphics.DrawString(e.Node.Text, DEFAULT_FONT, oColour, Rectangle.Inflate(e.Bounds, -(nImageWidth + nMargin), 0).X, e.Bounds.Y);
        }

        private void m_oTypeCommUnitTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            int nMargin = e.Node.Level * 10;
            int nImageWidth = 0;
            if (nMargin > 0)
            {
                e.Bounds.Offset(nMargin, 0);
            }

            Brush oColour = Brushes.White;
            // The combined hot and selected case is tested first, because the single-flag tests
            // below would also match it. It is the only state drawn with black text, on the light
            // PeachPuff fill.
            if ((e.State & (TreeNodeStates.Hot | TreeNodeStates.Selected)) == (TreeNodeStates.Hot | TreeNodeStates.Selected))
            {
                // Hot and selected node
                e.Graphics.FillRectangle(Brushes.PeachPuff, e.Bounds);
                oColour = Brushes.Black;
            }
            else if ((e.State & TreeNodeStates.Hot) == TreeNodeStates.Hot)
            {
                // Hot node
                e.Graphics.FillRectangle(Brushes.Gray, e.Bounds);
            }
            else if ((e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected)
            {
                // Selected node
                e.Graphics.FillRectangle(Brushes.Peru, e.Bounds);
            }
            else
            {
                // Other nodes
                e.Graphics.FillRectangle(Brushes.DarkGray, e.Bounds);
            }

            // Draw node icon
            if (e.Node.ImageIndex >= 0 && m_oImageList.Images.Count > 0 && m_oImageList.Images.Count >= e.Node.ImageIndex - 1)
            {
                e.Graphics.DrawImage(m_oImageList.Images[e.Node.ImageIndex], e.Bounds.X + nMargin, e.Bounds.Y);
                nImageWidth = m_oImageList.Images[e.Node.ImageIndex].Width;
            }

            // Draw label
            e.Bounds.Offset(nImageWidth, 0);
            // The label is drawn after the icon's width plus the level margin, the same way as in
            // the firmware tree.
            e.Graphics.DrawString(e.Node.Text, DEFAULT_FONT, oColour, Rectangle.Inflate(e.Bounds, -(nImageWidth + nMargin), 0).X, e.Bounds.Y);
        }

        private void m_oConfigListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            using (StringFormat oFormat = new StringFormat())
            {
                // Left-aligned headers keep StringFormat's default Near alignment, so only Center
                // and Right need a case.
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        oFormat.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        oFormat.Alignment = StringAlignment.Far;
                        break;
                }

                // The header is filled white and drawn in black, unlike the dark rows below it.
                e.Graphics.FillRectangle(Brushes.White, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

                e.Graphics.DrawString(e.Header.Text, DEFAULT_FONT, Brushes.Black, e.Bounds, oFormat);
            }
        }

        private void m_oConfigListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // Selection takes priority over the checked state, so a checked row shows red only
            // while it is not selected.
            if (e.Item.Selected)
            {
                e.Graphics.FillRectangle(Brushes.Peru, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            }
            else if (e.Item.Checked)
            {
                e.Graphics.FillRectangle(Brushes.Red, e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            }
            else
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 51, 51, 51)), e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            }

            // In Details view, the row text is drawn by m_oConfigListView_DrawSubItem, column by
            // column. Only the other views need the default text drawing here.
            if (m_oConfigListView.View != View.Details)
            {
                e.DrawText();
            }
        }

        private void m_oConfigListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            using (StringFormat oFormat = new StringFormat())
            {
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        oFormat.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        oFormat.Alignment = StringAlignment.Far;
                        break;
                }

                var oRect = new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

                // Only the text is drawn here, over the background that m_oConfigListView_DrawItem
                // already painted for the row.
                e.Graphics.DrawString(e.SubItem.Text, DEFAULT_FONT, Brushes.White, oRect, oFormat);
            }
        }

        private void m_oTypeCommUnitTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Don't reset the ACM count by default, 
            // and clear the image if the CommUnit was not selected:
            UpdateRankSwitchButtonStates(false);
            ValidateRankSwitchAcmCount();
        }

        private void m_oFirmwareRankSwitchButton_Click(object sender, EventArgs e)
        {
            // The update runs only after the user confirms with OK. Cancel or closing the box does
            // nothing.
            if (CustomMessageBox.Show(FIRMWARE_UPDATE_MSG,
                    "Proceed with update?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                PrepareToExecuteFirmwareRankSwitch(sender, e, false);
            }
        }

        #endregion

        #region Event Handlers

        private void HiddenTitleBar_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the mouse ends the drag, so later moves no longer shift the window.
            m_bHiddenTitleBarDrag = false;
        }

        private void HiddenTitleBar_MouseDown(object sender, MouseEventArgs e)
        {
            // The press point is stored as an offset within the title bar, so the window keeps the
            // same point under the cursor while it moves.
            m_oHiddenTitleBarMoveStartPoint = e.Location;
            m_bHiddenTitleBarDrag = true;
        }

        private void HiddenTitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bHiddenTitleBarDrag)
            {
                Point oPoint = PointToScreen(new Point(e.X, e.Y));
                // Subtracting the stored press offset from the cursor's screen position gives the
                // window's new top-left corner.
                Location = new Point(oPoint.X - m_oHiddenTitleBarMoveStartPoint.X, oPoint.Y - m_oHiddenTitleBarMoveStartPoint.Y);
            }
        }

        private void HiddenTitleBarControl_MouseEnter(object sender, EventArgs e)
        {
            m_oHiddenTitleBarCloseButton.ForeColor = Color.Orange;
        }

        private void HiddenTitleBarControl_MouseLeave(object sender, EventArgs e)
        {
            m_oHiddenTitleBarCloseButton.ForeColor = Color.White;
        }

        private void Control_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicking the close control closes the form through the normal Close path, so
            // form-closing handling still runs.
            this.Close();
        }

        private void MainForm_Layout(object sender, LayoutEventArgs e)
        {
            // Bringing the title bar and its close button to the front on every layout keeps them
            // above the other controls.
            m_oHiddenTitleBar.BringToFront();
            m_oHiddenTitleBarCloseButton.BringToFront();
        }

        private void OnButtonEnabledChanged(object sender, EventArgs e)
        {
            Button oButton = (Button)sender;
            // Enabled buttons get the dark background and disabled ones a light gray, so a
            // button's state is visible without focus.
            oButton.BackColor = oButton.Enabled? Color.FromArgb(34, 34, 34) : Color.FromArgb(169, 169, 169);
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only for an explicit dispose, not from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
