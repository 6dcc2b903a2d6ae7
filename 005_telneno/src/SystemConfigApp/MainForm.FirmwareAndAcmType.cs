/*
 * Keeps the firmware-update tree, the rank-switch tree and the configuration comm-unit combo in
 * step with the device manager's list of comm units, and runs firmware update and ACM rank switch
 * operations on a background thread. OnCommUnitUpdate moves onto the UI thread, rebuilds both
 * trees under m_oFirmwareCommUnitTreeViewLock, then syncs the combo and refreshes every
 * configuration control from its selection. Button clicks go through a PrepareToExecute method,
 * which clears old warning labels, replaces the cancellation token source and starts
 * m_oProcessThread. That worker reads the selection through Invoke, enumerates, clears child
 * nodes, calls the manager, and in its finally block restores the controls through
 * UpdateFirmwareProcessingStates(false). The button-state methods share m_oProcessThread and treat
 * the work as busy until Join(0) reports that the thread has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using telneno.KineChain;
using System.Reflection;
using System.Security.Principal;
using System.Diagnostics;
using System.Resources;
using System.Net.Sockets;
using static telneno.KineChain.KineChainDeviceManager;
namespace telneno.SystemConfigApp{
    /// <summary>
    /// Main window of MINERIA Kine Control Center
    /// </summary>
    public partial class MainForm : Form{
        #region [ Local Methods ]

        /// <summary>
        /// Rebuilds the rank-switch tree from the comm units of type Kcu1P only. Top-level nodes
        /// are keyed by the dictionary key and tagged with their CommUnitInfo. Each AcmLite or
        /// AcmLiteDualVolt Acm gets a child node keyed by its seat address and tagged with a (Hub,
        /// Chain, Seat, !IsSlave) tuple. It is called from OnCommUnitUpdate on the UI thread while
        /// the tree lock is held.
        /// </summary>
        private void UpdateCommUnitForRankSwitch(Dictionary<string, CommUnitInfo> cCommUnits)
        {
            // Filtering first means units of other types count as missing below, so their nodes
            // are removed.
            Dictionary<string, CommUnitInfo> cCommUnitInfos = cCommUnits.Where(oItem => oItem.Value.m_eType == CommUnitInfo.KineChainDeviceType.Kcu1P).ToDictionary(oItem => oItem.Key, oItem => oItem.Value);
            
            // Walking backwards lets nodes be removed without shifting the indices still to be
            // visited. A node goes when its key is gone or its unit is no longer available.
            for (int nIdx = m_oRankSwitchCommUnitTreeView.Nodes.Count - 1; nIdx >= 0; nIdx--)
            {
                if (!cCommUnitInfos.ContainsKey(m_oRankSwitchCommUnitTreeView.Nodes[nIdx].Name) || !cCommUnitInfos[m_oRankSwitchCommUnitTreeView.Nodes[nIdx].Name].m_bAvailable)
                {
                    m_oRankSwitchCommUnitTreeView.Nodes.Remove(m_oRankSwitchCommUnitTreeView.Nodes[nIdx]);
                }
            }

            foreach (KeyValuePair<string, CommUnitInfo> oCommUnitInfo in cCommUnitInfos)
            {
                if (oCommUnitInfo.Value.m_bAvailable)
                {
                    string sText = oCommUnitInfo.Value.m_sName;
                    TreeNode oHostNode;

                    // An existing node is updated in place rather than replaced, so its selection
                    // and child nodes survive the refresh.
                    if (!m_oRankSwitchCommUnitTreeView.Nodes.ContainsKey(oCommUnitInfo.Key))
                    {
                        oHostNode = m_oRankSwitchCommUnitTreeView.Nodes.Add(oCommUnitInfo.Key, sText);
                        oHostNode.Tag = oCommUnitInfo.Value;
                        oHostNode.ImageIndex = oHostNode.SelectedImageIndex = (int)MenuImageKey.Main;
                    }
                    else
                    {
                        oHostNode = m_oRankSwitchCommUnitTreeView.Nodes[oCommUnitInfo.Key];
                        oHostNode.Text = sText;
                        oHostNode.Tag = oCommUnitInfo.Value;
                        oHostNode.ImageIndex = oHostNode.SelectedImageIndex = (int)MenuImageKey.Main;
                    }

                    // Only the Acm2 device list is scanned. Child nodes are added or relabelled
                    // here but never removed; stale ones disappear only when
                    // CleanRankSwitchCommUnitTreeView clears them.
                    foreach (KeyValuePair<CommUnitInfo.DeviceType, List<KeyValuePair<SeatNumber, object>>> oPair in oCommUnitInfo.Value.m_cConnectedDevices)
                    {
                        if(oPair.Key == CommUnitInfo.DeviceType.Acm2)
                        {
                            foreach (KeyValuePair<SeatNumber, object> oInnerPair in oPair.Value)
                            {
                                Acm oAcm = oInnerPair.Value as Acm;
                                if (oAcm.AcmModel == Acm.ModelType.AcmLite || oAcm.AcmModel == Acm.ModelType.AcmLiteDualVolt)
                                {
                                    TreeNode oSubNode;
                                    // The label shows the ACM's current rank, taken from IsSlave.
                                    string sSubText = string.Format(FIRMWARE_RANK_FORMAT, (oAcm.IsSlave ? "Secondary" : "Main"));

                                    // Keying by the seat address string lets a repeated update
                                    // find and relabel the same child instead of adding a
                                    // duplicate.
                                    if (!oHostNode.Nodes.ContainsKey(oInnerPair.Key.GetSeatAddress().ToString()))
                                    {
                                        oSubNode = oHostNode.Nodes.Add(oInnerPair.Key.GetSeatAddress().ToString(), sSubText);   
                                    }
                                    else
                                    {
                                        oSubNode = oHostNode.Nodes[oInnerPair.Key.GetSeatAddress().ToString()];
                                        oSubNode.Text = sSubText;
                                    }
                                    // Item4 is true when the ACM is currently main.
                                    // UpdateRankSwitchButtonStates and
                                    // _PrepareToExecuteFirmwareRankSwitch read it, so an Acm with
                                    // IsSlave false gives Item4 true, a "Switch to Secondary ACM"
                                    // button and a request for eForceSlave.
                                    oSubNode.Tag = new Tuple<ushort, ushort, ushort, bool>(oInnerPair.Key.Hub, oInnerPair.Key.Chain, oInnerPair.Key.Seat, !oAcm.IsSlave);
                                    oSubNode.ImageIndex = (int)MenuImageKey.Sub;
                                }
                            }
                        }                        
                    }
                }
            }

            // The first host is selected by default so the button state below has a node to work
            // from.
            if (m_oRankSwitchCommUnitTreeView.SelectedNode == null && m_oRankSwitchCommUnitTreeView.Nodes.Count > 0)
            {
                m_oRankSwitchCommUnitTreeView.SelectedNode = m_oRankSwitchCommUnitTreeView.Nodes[0];
            }
            // Passing true refreshes the button even while a worker thread is still running.
            UpdateRankSwitchButtonStates(true);
            m_oRankSwitchCommUnitTreeView.ExpandAll();
            // This must come after the tree is built, because it counts the nodes just added and
            // can disable the button again.
            ValidateRankSwitchAcmCount();
        }
        /// <summary>
        /// This function gets called when some CommUnits  are changes list
        /// (connected/disconnected)
        /// </summary>
        /// <param name="cCommUnits">List of available units with their information</param>
        protected void OnCommUnitUpdate(Dictionary<string, CommUnitInfo> cCommUnits)
        {
            // Invoke blocks the calling thread until the UI thread has run the delegate, so all
            // tree and combo changes happen on the UI thread whatever thread raised the update.
            Invoke((MethodInvoker)delegate
            {
                // The same lock guards the button-state methods and the worker's reads of the
                // selected node, so they never see a half-rebuilt tree.
                lock (m_oFirmwareCommUnitTreeViewLock)
                {
                    UpdateCommUnitForFirmwareUpdate(cCommUnits);
                    UpdateCommUnitForRankSwitch(cCommUnits);
                }

                // Walking backwards keeps indices valid while removing entries. Items are matched
                // by their ToString value against the dictionary key.
                for (int nIdx = m_oConfigCommUnitSelection.Items.Count - 1; nIdx >= 0; nIdx--)
                {
                    if (!cCommUnits.ContainsKey(m_oConfigCommUnitSelection.Items[nIdx].ToString()) || !cCommUnits[m_oConfigCommUnitSelection.Items[nIdx].ToString()].m_bAvailable)
                    {
                        m_oConfigCommUnitSelection.Items.RemoveAt(nIdx);
                    }
                }
                foreach (KeyValuePair<string, CommUnitInfo> oCommUnitInfo in cCommUnits)
                {
                    if (oCommUnitInfo.Value.m_bAvailable)
                    {
                        KeyValuePair<string, CommUnitInfo> oUnit = oCommUnitInfo;
                        // A unit already listed is replaced with the new info object at the same
                        // index, so later casts of SelectedItem read current data.
                        if (!m_oConfigCommUnitSelection.Items.Cast<CommUnitInfo>().Any(oItem => oItem.ToString() == oUnit.Key))
                        {
                            m_oConfigCommUnitSelection.Items.Add(oCommUnitInfo.Value);
                        }
                        else
                        {
                            int nIndex = m_oConfigCommUnitSelection.Items.IndexOf(m_oConfigCommUnitSelection.Items.Cast<CommUnitInfo>().Single(oItem => oItem.ToString() == oUnit.Key));
                            m_oConfigCommUnitSelection.Items[nIndex] = oCommUnitInfo.Value;
                        }
                    }
                }

                // With nothing selected, the first unit is chosen. When the list is empty, the
                // remembered name is cleared so the next selection counts as a change in
                // m_oConfigCommUnitSelection_SelectedIndexChanged.
                if (m_oConfigCommUnitSelection.SelectedItem == null)
                {
                    if (m_oConfigCommUnitSelection.Items.Count > 0)
                    {
                        m_oConfigCommUnitSelection.SelectedIndex = 0;
                    }
                    else
                    {
                        m_sConfigPreviousCommUnitSelection = null;
                    }
                }

                // These refreshes run after every update, even when the selection did not change,
                // so the controls follow the new unit data.
                UpdateConfigurationPlatformCombo();
                UpdateConfigurationAcmCountBox();
                UpdateConfigurationActuatorCountBox();
                UpdateConfigurationCodeBox();
                UpdateAxesSupportedBox();
                UpdateConfigurationWarning();
                SetConfigurationAvailability();
            });
        }

        /// <summary>
        /// Shows the configuration editing controls only when a unit is selected and it does not
        /// need a forced update. Otherwise it hides them and shows the mismatch panel, so having no
        /// selection also counts as unavailable.
        /// </summary>
        private void SetConfigurationAvailability()
        {            
            bool bAvailable = false;
            if (m_oConfigCommUnitSelection.SelectedItem != null)
            { 
                bAvailable = !((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).IsForcedUpdateNeeded();
            }
            
            // Each child of the option group is switched individually as well as the group itself.
            foreach (var oElement in m_oConfigOptionGroup.Controls)
            {
                ((Control)oElement).Enabled = bAvailable;
            }     
            m_oConfigVisualGroup.Visible = bAvailable;
            m_oConfigOptionGroup.Enabled = bAvailable;
            m_oConfigOptionGroup.Visible = bAvailable;
            m_oConfigListView.Enabled = bAvailable;
            m_oConfigListView.Visible = bAvailable;
            m_oGroupActualDofConfiguration.Visible = bAvailable;
            m_oConfigApplyButton.Visible = bAvailable;
            m_oConfigRefreshButton.Visible = bAvailable;
            // The mismatch panel is always the inverse of the editing controls.
            m_oPanelMismatchMessage.Visible = !bAvailable;
        }

        /// <summary>
        /// Invoked when the "Advanced" is clicked. Makes the advanced controls appear.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_oAdvancedButton_Click(object sender, EventArgs e)
        {
            // Each click flips the panel, so the same button both shows and hides it.
            m_oAdvancedPanel.Visible = !m_oAdvancedPanel.Visible;
        }

        /// <summary>
        /// Updates the "Update" button state using the device's information
        /// </summary>
        /// <param name="bIgnoreProcessing">If enabled, the available processing state will be ignored while updating the button states</param>
        private void UpdateFirmwareButtonStates(bool bIgnoreProcessing=false)
        {
            // Unless bIgnoreProcessing is set, the button is left untouched while the worker is
            // alive; Join(0) returns at once and is true only after the thread has ended. The
            // button is enabled only for an admin with a selected unit whose status is not
            // UpToDate. The Tag is cast to CommUnitInfo, which holds because AfterSelect moves the
            // selection to a top-level node.
            lock (m_oFirmwareCommUnitTreeViewLock)
            {
                if (bIgnoreProcessing || m_oProcessThread == null || m_oProcessThread.Join(0))
                {
                    m_oFirmwareUpdateButton.Enabled = (m_bIsAdmin && m_oFirmwareCommUnitTreeView.SelectedNode != null && ((CommUnitInfo)m_oFirmwareCommUnitTreeView.SelectedNode.Tag).UnitStatus() != CommUnitInfo.Status.UpToDate);

                    if (m_oFirmwareCommUnitTreeView.SelectedNode != null)
                    {
                        if (((CommUnitInfo)m_oFirmwareCommUnitTreeView.SelectedNode.Tag).UnitStatus() != CommUnitInfo.Status.UpToDate)
                        {
                            m_oFirmwareUpdateButton.Text = "Update Firmware";
                        }
                        else
                        {
                            m_oFirmwareUpdateButton.Text = "Updated";
                        }
                    }
                    else
                    {
                        m_oFirmwareUpdateButton.Text = "No Comm. Unit";
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing when no node is selected. The button is enabled only for an admin on a leaf
        /// node with a parent (an ACM child) whose host has exactly one child. For example, a host
        /// with two ACM children leaves it disabled, matching the error shown by
        /// ValidateRankSwitchAcmCount.
        /// </summary>
        private void UpdateRankSwitchButtonStates(bool bIgnoreProcessing=false)
        {
            lock (m_oFirmwareCommUnitTreeViewLock)
            {
                if (m_oRankSwitchCommUnitTreeView.SelectedNode != null)
                {
                    if (bIgnoreProcessing || m_oProcessThread == null || m_oProcessThread.Join(0))
                    {
                        m_oFirmwareRankSwitchButton.Enabled = (m_bIsAdmin && m_oRankSwitchCommUnitTreeView.SelectedNode.FirstNode == null && m_oRankSwitchCommUnitTreeView.SelectedNode.Parent != null && m_oRankSwitchCommUnitTreeView.SelectedNode.Parent.Nodes.Count == 1);
                        if (m_oRankSwitchCommUnitTreeView.SelectedNode.FirstNode == null && m_oRankSwitchCommUnitTreeView.SelectedNode.Parent != null)
                        {
                            // The tuple is the one stored by UpdateCommUnitForRankSwitch. Item4
                            // true, meaning currently main, gives "Switch to Secondary ACM".
                            Tuple<ushort, ushort, ushort, bool> oTuple = (Tuple<ushort, ushort, ushort, bool>)m_oRankSwitchCommUnitTreeView.SelectedNode.Tag;
                            m_oFirmwareRankSwitchButton.Text = string.Format("Switch to {0} ACM", (oTuple.Item4 ? "Secondary" : "Main")); 
                        }
                        else
                        {
                            m_oFirmwareRankSwitchButton.Text = "Select ACM first";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refresh reuses the update path in test mode (bTest true), which skips the final dialog.
        /// </summary>
        private void m_oFirmwareRefreshButton_Click(object sender, EventArgs e)
        {
            PrepareToExecuteFirmwareUpdate(sender, e, true);
        }

        /// <summary>
        /// Refresh reuses the rank-switch path in test mode, which enumerates and keeps the current
        /// rank.
        /// </summary>
        private void m_oFirmwareRankRefreshButton_Click(object sender, EventArgs e)
        {
            PrepareToExecuteFirmwareRankSwitch(sender, e, true);
        }

        /// <summary>
        /// Asks up to two confirmations. If the unit needs a forced update, the user must first
        /// accept the mismatch, and that choice is passed down as bForceAct. A "No" at either
        /// prompt returns without starting anything.
        /// </summary>
        private void m_oFirmwareUpdateButton_Click(object sender, EventArgs e)
        {
            bool bForceAct = false;

            if (((CommUnitInfo)m_oFirmwareCommUnitTreeView.SelectedNode.Tag).IsForcedUpdateNeeded())
            {
                DialogResult dialogResult = CustomMessageBox.Show("Actuator(s) do not match with current configuration.", "Proceed with update?", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                if (dialogResult != DialogResult.Yes)
                {
                    return;
                }
                bForceAct = true;
            }

            DialogResult result = CustomMessageBox.Show(FIRMWARE_UPDATE_MSG, "Proceed with update?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                // Level above zero means a child node is selected, but the update always covers
                // the whole comm unit, so the user is told.
                if (m_oFirmwareCommUnitTreeView.SelectedNode.Level > 0)
                {
                    CustomMessageBox.Show("All devices of this setup will be updated.", "Update notification", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                PrepareToExecuteFirmwareUpdate(sender, e, false, bForceAct);
            }
        }
 
        /// <summary>
        /// Runs on the UI thread and returns without starting work when the configuration combo has
        /// no selection. Otherwise it frees the previous warning labels, hands the old token source
        /// to CreateCancelTokenSource for a new one, and starts the worker thread.
        /// </summary>
        private void PrepareToExecuteFirmwareUpdate(object sender, EventArgs e, bool bTest, bool bForceAct=false)
        {
            if (m_oConfigCommUnitSelection.SelectedItem == null)
            {
                return;
            }

            foreach (Label lblWarning in m_cWarninglbl)
                FreeNotificationFirmwarePanel(lblWarning);
            m_cWarninglbl.Clear();

            m_oCancelProcessThreadTokenSource = CreateCancelTokenSource(m_oCancelProcessThreadTokenSource);
            m_oProcessThread = new Thread(() => _PrepareToExecuteFirmwareUpdate(bTest, bForceAct, m_oCancelProcessThreadTokenSource.Token));
            m_oProcessThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It reads the selection through Invoke, disables the tab with
        /// a progress display, sends an enumeration request and reads the selection again because
        /// the tree may have been rebuilt meanwhile. It then clears child nodes and runs the
        /// update. Cancellation ends quietly, other exceptions go to Notify, and the finally block
        /// re-enables the tab unless the form is disposed or closing.
        /// </summary>
        private void _PrepareToExecuteFirmwareUpdate(bool bTest, bool bForceAct, CancellationToken oCancelToken)
        {
            try
            {
                CommUnitInfo oUnitInfo;
                // the lock is taken on the UI thread, so that no worker holds it while it waits for that thread
                oUnitInfo = (CommUnitInfo)Invoke((Func<CommUnitInfo>)delegate
                {
                    lock (m_oFirmwareCommUnitTreeViewLock)
                    {
                        return GetSelectedCommUnitInfo(m_oFirmwareCommUnitTreeView);
                    }
                });    

                if (oUnitInfo != null)
                {
                    // A refresh passes no hub number to the progress display. A real update uses
                    // the Hub of the first KcUsbHub entry.
                    uint? nHubNumber = (bTest ? null : (uint?)oUnitInfo.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub][0].Key.Hub);
                    Invoke((MethodInvoker)delegate
                    {
                        UpdateFirmwareProcessingStates(true, nHubNumber);
                    });
                    
                    string sCommUnit = oUnitInfo.m_sName;

                    // The result of the enumeration is not checked here; the second selection read
                    // below decides whether to continue.
                    m_oManager.ExecuteEnumerationRequest(sCommUnit, ENUMERATION_TIMEOUT_MS, oCancelToken);

                    oUnitInfo = (CommUnitInfo)Invoke((Func<CommUnitInfo>)delegate
                    {
                        lock (m_oFirmwareCommUnitTreeViewLock)
                        {
                            return GetSelectedCommUnitInfo(m_oFirmwareCommUnitTreeView);
                        }
                    });    
                }

                if (oUnitInfo != null)
                {
                    string sCommUnit = oUnitInfo.m_sName;

                    Invoke((MethodInvoker)delegate
                    {
                        // Child nodes are cleared before the update, so a later comm-unit update
                        // rebuilds them from fresh device data.
                        CleanFirmwareCommUnitTreeView();
                    });

                    _ExecuteFirmwareUpdate(sCommUnit, bTest, bForceAct, oCancelToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Do nothing; thread was cancelled
            }
            catch (Exception oException)
            {
                Notify(oException.Message);
            }
            finally
            {
                // Invoke on a disposed or closing form would fail, so the controls are restored
                // only while the form is still live.
                if (!IsDisposed && !m_bFormClosing)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        UpdateFirmwareProcessingStates(false);
                    });
                }
            }
        }

        /// <summary>
        /// Same start-up pattern as PrepareToExecuteFirmwareUpdate, but without the
        /// configuration-selection check. It clears the rank panel's warning labels instead.
        /// </summary>
        private void PrepareToExecuteFirmwareRankSwitch(object sender, EventArgs e, bool bTest)
        {
            foreach (Label lblWarning in m_cRankWarninglbl)
                FreeNotificationFirmwareRankPanel(lblWarning);
            m_cRankWarninglbl.Clear();

            m_oCancelProcessThreadTokenSource = CreateCancelTokenSource(m_oCancelProcessThreadTokenSource);
            m_oProcessThread = new Thread(() => _PrepareToExecuteFirmwareRankSwitch(bTest, m_oCancelProcessThreadTokenSource.Token));
            m_oProcessThread.Start();
        }

        /// <summary>
        /// Worker for rank switch and refresh. In refresh mode it enumerates first and throws if
        /// that fails; the throw is reported through Notify. It then resolves the hub, chain and
        /// seat from the selected node and runs the switch. Failure handling and the final restore
        /// match the firmware-update worker.
        /// </summary>
        private void _PrepareToExecuteFirmwareRankSwitch(bool bTest, CancellationToken oCancelToken)
        {
            try
            {
                CommUnitInfo oUnitInfo;
                oUnitInfo = (CommUnitInfo)Invoke((Func<CommUnitInfo>)delegate
                {
                    lock (m_oFirmwareCommUnitTreeViewLock)
                    {
                        return GetSelectedCommUnitInfo(m_oRankSwitchCommUnitTreeView);
                    }
                });
                if (oUnitInfo != null)
                {
                    // As in the firmware worker, a refresh gives the progress display no hub
                    // number.
                    uint? nHubNumber = (bTest ? null : (uint?)oUnitInfo.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub][0].Key.Hub);
                    Invoke((MethodInvoker)delegate
                    {
                        UpdateFirmwareProcessingStates(true, nHubNumber);
                    });

                    string sCommUnit = oUnitInfo.m_sName;
                    if (bTest)
                    {
                        if(!m_oManager.ExecuteEnumerationRequest(sCommUnit, ENUMERATION_TIMEOUT_MS, oCancelToken))
                        {
                            throw new Exception("Enumeration failed");
                        }
                    }

                    oUnitInfo = (CommUnitInfo)Invoke((Func<CommUnitInfo>)delegate
                    {
                        lock (m_oFirmwareCommUnitTreeViewLock)
                        {
                            return GetSelectedCommUnitInfo(m_oRankSwitchCommUnitTreeView);
                        }
                    });

                    // the unit went away or its selection was cleared meanwhile, as the firmware path checks
                    if (oUnitInfo == null)
                    {
                        return;
                    }
                    sCommUnit = oUnitInfo.m_sName;
                    // eKeepActual stays in force for a refresh or when no ACM node is selected.
                    Manager.Rank eNewRank = Manager.Rank.eKeepActual;
                    // These stay zero unless an ACM node or a hub entry supplies them.
                    ushort nHub = 0, nChain = 0, nSeat = 0;

                    // Reading the selected node goes through Invoke because the tree belongs to
                    // the UI thread.
                    TreeNode oNode = (TreeNode)Invoke((Func<TreeNode>)delegate
                    {
                        return GetSelectedNode(m_oRankSwitchCommUnitTreeView);
                    });
                    // A leaf with a parent is an ACM child, whose tag holds its address and rank.
                    if (oNode.FirstNode == null && oNode.Parent != null)
                    {
                        Tuple<ushort, ushort, ushort, bool> oTuple = (Tuple<ushort, ushort, ushort, bool>)oNode.Tag;
                        nHub = oTuple.Item1;
                        nChain = oTuple.Item2;
                        nSeat = oTuple.Item3;
                        if (!bTest)
                        {
                            // The request is the opposite of the current rank: Item4 true
                            // (currently main) asks for eForceSlave, and false asks for
                            // eForceMaster.
                            if (oTuple.Item4)
                            {
                                eNewRank = Manager.Rank.eForceSlave;
                            }
                            else
                            {
                                eNewRank = Manager.Rank.eForceMaster;
                            }
                        }
                    }
                    else if (oUnitInfo.m_cConnectedDevices.ContainsKey(CommUnitInfo.DeviceType.KcUsbHub))
                    {
                        nHub = oUnitInfo.m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub].First().Key.Hub;
                    }

                    Invoke((MethodInvoker)delegate
                    {
                        // Child nodes are dropped before the operation, so the tree is rebuilt by
                        // the next comm-unit update.
                        CleanRankSwitchCommUnitTreeView();
                    });
                    _ExecuteFirmwareRankSwitch(sCommUnit, nHub, nChain, nSeat, eNewRank, bTest, oCancelToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Do nothing; thread was cancelled
            }
            catch (Exception oException)
            {
                Notify(oException.Message);
            }
            finally
            {
                if (!IsDisposed && !m_bFormClosing)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        UpdateFirmwareProcessingStates(false);
                    });
                }
            }
        }

        /// <summary>
        /// Removes the children of every top-level node but keeps the top-level nodes and their
        /// selection. The firmware version below does the same for the other tree.
        /// </summary>
        private void CleanRankSwitchCommUnitTreeView()
        {
            if (m_oRankSwitchCommUnitTreeView.Nodes != null)
            { 
                for (int nIdx = m_oRankSwitchCommUnitTreeView.Nodes.Count - 1; nIdx >= 0; nIdx--)
                {
                    m_oRankSwitchCommUnitTreeView.Nodes[nIdx].Nodes.Clear();
                }
            }
        }

        private void CleanFirmwareCommUnitTreeView()
        {
            if (m_oFirmwareCommUnitTreeView.Nodes != null)
            {
                for (int nIdx = m_oFirmwareCommUnitTreeView.Nodes.Count - 1; nIdx >= 0; nIdx--)
                {
                    m_oFirmwareCommUnitTreeView.Nodes[nIdx].Nodes.Clear();
                }
            }
        }

        /// <summary>
        /// Shows one error label when the tree has more than one host, or a single host with more
        /// than one ACM child; for example, two Kcu1P units trigger it. The label is kept in
        /// m_oOnlyOneAcmError so repeated calls do not stack duplicates, and it is freed once the
        /// condition clears.
        /// </summary>
        private void ValidateRankSwitchAcmCount()
        {
            if (m_oRankSwitchCommUnitTreeView.Nodes != null && (m_oRankSwitchCommUnitTreeView.Nodes.Count > 1 || (m_oRankSwitchCommUnitTreeView.Nodes.Count > 0 && m_oRankSwitchCommUnitTreeView.Nodes[0].Nodes.Count > 1)))
            {
                if (m_oOnlyOneAcmError == null)
                {
                    m_oOnlyOneAcmError = NotifyFirmwareRankPanel("Connect only one ACM to the communication device - KCU-1P -  for this operation", 2);
                    // The button is disabled only when the label is first created, overriding the
                    // state set just before by UpdateRankSwitchButtonStates.
                    m_oFirmwareRankSwitchButton.Enabled = false;
                }
            }
            else
            {
                if (m_oOnlyOneAcmError != null)
                {
                    FreeNotificationFirmwareRankPanel(m_oOnlyOneAcmError);
                    m_oOnlyOneAcmError = null;
                }
            }
        }

        /// <summary>
        /// Shared by both workers through Invoke. Beginning disables every control in the firmware
        /// tab and shows the wait cursor; ending re-enables them.
        /// </summary>
        private void UpdateFirmwareProcessingStates(bool bBegin, uint? nHubNumber=null)
        {
            // "Update to progress"
            ProgressionStatus(bBegin, nHubNumber);

            // Disable the other controls
            foreach (Control oControl in m_oUpdateFirmwareTab.Controls)
            {
                oControl.Enabled = !bBegin;
            }

            // Change the cursor state
            if (!bBegin)
            {
                // Passing true is needed here: this runs while the worker is still blocked in
                // Invoke, so Join(0) would report it as busy and leave the buttons unchanged.
                UpdateFirmwareButtonStates(true);
                UpdateRankSwitchButtonStates(true);
            }
            UseWaitCursor = bBegin;
            if (!bBegin)
            {
                // Setting the cursor position to itself makes the cursor redraw, so the wait
                // cursor goes away without the mouse moving.
                Cursor.Position = Cursor.Position;
            }
        }

        /// <summary>
        /// Runs on the worker thread. bSuccess stays false unless the manager returns true. An
        /// exception is reported and also added as a panel label. The finally block always reports
        /// the outcome, adds a label on failure, and for a real update ends the progress display
        /// and shows a modal result box.
        /// </summary>
        private void _ExecuteFirmwareUpdate(string sCommUnit, bool bTest, bool bForceAct, CancellationToken oCancelToken)
        {
            string sOperationMessage = "";
            bool bSuccess = false;

            try
            {
                Notify(string.Format("Starting firmware {0} {1} process...", sCommUnit, bTest ? "refresh" : "update"));
                bSuccess = m_oManager.ExecuteFirmwareUpdate(sCommUnit, bTest, bForceAct, oCancelToken); // throws
            }
            catch (ThreadAbortException)
            {
                // Do nothing
            }
            catch (Exception oException)
            {
                Notify(string.Format("Firmware {0} process failed: {1}", bTest ? "refresh" : "update", oException.Message));
                // The label is collected in m_cWarninglbl so the next run can free it.
                m_cWarninglbl.Add(NotifyFirmwarePanel(string.Format("Firmware {0} process failed: {1}", bTest ? "refresh" : "update", oException.Message), 2));
            }
            finally
            {
                // Print information
                sOperationMessage = string.Format("{0} process {1}", bTest ? "Refresh" : "Update", bSuccess ? "completed" : "failed");
                Notify(sOperationMessage);
                if (!bSuccess)
                {
                    m_cWarninglbl.Add(NotifyFirmwarePanel(sOperationMessage, 1));
                }
                // Dialog box (but not during an update test)
                if (!bTest)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        // The progress display is ended before the modal box, which blocks the UI
                        // thread until dismissed.
                        ProgressionStatus(false);
                    });
                    Invoke((MethodInvoker)delegate
                    {
                        CustomMessageBox.Show(sOperationMessage, "Operation completed", MessageBoxButtons.OK, bSuccess ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                    });
                }
            }
        }

        /// <summary>
        /// After a successful real switch, the same call is repeated in test mode, and its failure
        /// turns the result into failure. For example, a switch returning true followed by a
        /// refresh returning false reports "Switch process failed". A successful eForceMaster adds
        /// a configuration-change note to the rank panel.
        /// </summary>
        private void _ExecuteFirmwareRankSwitch(string sCommUnit, ushort nHub, ushort nChain, ushort nSeat, Manager.Rank eRank, bool bTest, CancellationToken oCancelToken)
        {
            string sOperationMessage = "";
            bool bSuccess = false;

            try
            {
                Notify(string.Format("Starting firmware rank {0} {1} process...", sCommUnit, bTest?"refresh":"switch"));
                bSuccess = m_oManager.ExecuteFirmwareRankSwitch(sCommUnit, nHub, nChain, nSeat, eRank, bTest, oCancelToken); // throws
                // The single & evaluates both operands, which are plain bools, so the result is
                // the same as &&.
                if (!(bTest) & bSuccess)
                {
                    if(!m_oManager.ExecuteFirmwareRankSwitch(sCommUnit, nHub, nChain, nSeat, eRank, true, oCancelToken))
                    {
                        bSuccess = false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // An aborted thread is reported with an empty reason; bSuccess stays false, so the
                // finally block still reports failure.
                Notify(string.Format("Firmware rank {0} process failed: {1}", bTest ? "refresh" : "switch", ""));
            }
            catch (Exception oException)
            {
                Notify(string.Format("Firmware rank {0} process failed: {1}", bTest ? "refresh" : "switch", oException.Message));
            }
            finally
            {
                // Print information
                sOperationMessage = string.Format("{0} process {1}", bTest ? "Refresh" : "Switch", bSuccess ? "completed" : "failed");
                Notify(sOperationMessage);
                if (bSuccess && eRank == Manager.Rank.eForceMaster)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        // The label is added through Invoke and kept in m_cRankWarninglbl so the
                        // next run frees it.
                        m_cRankWarninglbl.Add(NotifyFirmwareRankPanel(FIRMWARE_RANK_CONFIG_CHANGE_NEEDED, 1));
                    });
                }
                // Dialog box (but not during an update test)
                if (!bTest)
                {
                    Invoke((MethodInvoker)delegate
                    {
                        ProgressionStatus(false);
                    });
                    Invoke((MethodInvoker)delegate
                    {
                        CustomMessageBox.Show(sOperationMessage, "Operation completed", MessageBoxButtons.OK, bSuccess ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                    });
                }
            }
        }
        /// <summary>
        /// Invoked when the firmware commUnitTreeView selection changes. Updates the buttons' states.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The new selected item: can be null</param>
        private void m_oFirmwareCommUnitTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selecting a child redirects the selection to its parent. Setting SelectedNode raises
            // AfterSelect again for the parent, so button states are always computed for a
            // top-level node.
            TreeNode oNode = e.Node;
            if (oNode.Parent != null)
            {
                m_oFirmwareCommUnitTreeView.SelectedNode = oNode.Parent; //This forces a selection on parent node
            }        
            UpdateFirmwareButtonStates();
        }

        /// <summary>
        /// Updates the current processing state: can be disable or enable the current control
        /// </summary>
        /// <param name="bBegin">True to begin a processing; false to end it</param>
        private void UpdateConfigurationProcessingStates(bool bBegin, uint? nHubNumber)
        {
            // Progress bar
            ProgressionStatus(bBegin, nHubNumber);
            // Disable the other controls
            foreach (Control oControl in m_oConfigurationTab.Controls)
            {
                oControl.Enabled = !bBegin;
            }
            m_oConfigApplyButton.Enabled = (!bBegin && m_bIsAdmin && m_oConfigListView.CheckedItems.Count == 1);
            // Change the cursor state
            UseWaitCursor = bBegin;
            if (!bBegin)
            {
                Cursor.Position = Cursor.Position;
            }

            if (!bBegin)
            {
                m_oConfigListView.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Invoked when the config device selection changes. Updates the controls checked states.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">The new selected item: can be null</param>
        private void m_oConfigCommUnitSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refreshes only when the selected unit's name differs from the remembered one, so
            // reselecting the same unit does nothing. For example, "A" to "A" skips the refresh,
            // while no selection to "B" runs it.
            if (m_sConfigPreviousCommUnitSelection != (m_oConfigCommUnitSelection.SelectedItem == null ? null :
                                                       m_oConfigCommUnitSelection.SelectedItem.ToString()) ||
                    (m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigCommUnitSelection.SelectedItem.ToString() != m_sConfigPreviousCommUnitSelection))
            {
                m_sConfigPreviousCommUnitSelection = m_oConfigCommUnitSelection.SelectedItem == null ? null :
                                                     m_oConfigCommUnitSelection.SelectedItem.ToString();

                UpdateConfigurationPlatformCombo();
                UpdateConfigurationAcmCountBox();
                UpdateConfigurationActuatorCountBox();
                UpdateConfigurationCodeBox();
                UpdateAxesSupportedBox();
                UpdateConfigurationWarning();
                SetConfigurationAvailability();
            }
        }

        /// <summary>
        /// The warning text comes from the selected unit; an empty or missing warning hides the
        /// label.
        /// </summary>
        private void UpdateConfigurationWarning()
        {
            if (m_oConfigCommUnitSelection.SelectedItem != null &&
                !string.IsNullOrEmpty(((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_sConfigWarning))
            { 
                m_oConfigurationWarning.Text = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_sConfigWarning;
                m_oConfigurationWarning.Visible = true;
            }
            else
            {
                m_oConfigurationWarning.Visible = false;
            }           
        }

        /// <summary>
        /// Lists one entry per configuration device, numbered from 1; three devices give 1, 2, 3,
        /// with the first selected. The combo is enabled only when there is more than one choice,
        /// and it stays empty with no selection.
        /// </summary>
        private void UpdateConfigurationPlatformCombo()
        {
            m_oConfigPlatformCombo.SelectedItem = null;
            m_oConfigPlatformCombo.Items.Clear();
            if (m_oConfigCommUnitSelection.SelectedItem != null)
            {
                for (int nIdxDevice = 0; nIdxDevice < ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices.Count; nIdxDevice++)
                {
                    m_oConfigPlatformCombo.Items.Add(nIdxDevice + 1);
                }
            }
            if (m_oConfigPlatformCombo.Items.Count > 0)
            {
                m_oConfigPlatformCombo.SelectedIndex = 0;
            }
            m_oConfigPlatformCombo.Enabled = m_oConfigPlatformCombo.Items.Count > 1;
        }

        #endregion
    }
}
