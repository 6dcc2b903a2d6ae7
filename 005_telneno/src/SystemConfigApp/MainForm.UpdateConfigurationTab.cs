/*
 * Drives the configuration tab of the main form. When a comm unit and platform are chosen, it
 * derives the ACM count, actuator count, DOF code and covered axes from the matching
 * ConfigDeviceInfo, found at the platform number minus one. It then rebuilds the candidate
 * configuration list from the manager, filtered by encoder type, supported connector slots, the
 * typed code prefix and ACM model rules. Checking or selecting a row keeps a single choice and
 * enables Apply for admins. Apply checks encoder masks, asks for confirmation and runs the update
 * on a worker thread; Refresh runs enumeration the same way. Both marshal UI changes back with
 * Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.Windows.Forms;
namespace telneno.SystemConfigApp {
	public partial class MainForm : Form {
		#region User Interface Events
		/// <summary>
		/// The count and code boxes must be filled before UpdateConfigurationList, because it reads
		/// its ACM and actuator counts back from their text.
		/// </summary>
		private void m_oConfigPlatformCombo_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateConfigurationAcmCountBox();
			UpdateConfigurationActuatorCountBox();
			UpdateConfigurationCodeBox();
			UpdateAxesSupportedBox();
			UpdateConfigurationList(null);
		}
		private void UpdateConfigurationAcmCountBox() {
			int nAcmCount = 0;

			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null) {
				// The platform combo holds a one-based number, so "2" selects m_cConfigDevices[1].
				// The ACM count is the master plus its slaves, so two slaves give 3. It stays 0
				// when nothing is selected or the device cannot be configured.
				var oConfigInfo = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
				if(oConfigInfo.m_bCanBeConfigured) {
					nAcmCount = 1 + oConfigInfo.m_cSlaves.Count;
				}
			}

			m_oConfigAcmTextBox.Text = nAcmCount.ToString();
		}
		private void UpdateConfigurationActuatorCountBox() {
			int nActuatorCount = 0;

			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null) {
				var oConfigInfo = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
				if(oConfigInfo.m_bCanBeConfigured) {
					// Sums actuators over the master and every slave. For example, a master with 2
					// actuators and two slaves with 1 each gives 4.
					nActuatorCount = oConfigInfo.m_oMaster.GetActuators().Count;
					foreach(Acm oAcm in oConfigInfo.m_cSlaves) {
						nActuatorCount += oAcm.GetActuators().Count;
					}
				}
			}

			m_oConfigActuatorBox.Text = nActuatorCount.ToString();
		}
		private void UpdateConfigurationCodeBox() {
			uint nCode = 0;

			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null) {
				var oConfigInfo = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
				if(oConfigInfo.m_bCanBeConfigured) {
					// Only the master's DofConfiguration is shown. The label reads 0 when there is
					// no selection or the device is not configurable.
					nCode = oConfigInfo.m_oMaster.DofConfiguration;
				}
			}

			m_oActualCodeLbl.Text = nCode.ToString();
		}
		private void UpdateAxesSupportedBox() {
			uint nAxesMask = 0;

			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null) {
				var oConfigInfo = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
				if(oConfigInfo.m_bCanBeConfigured) {
					// ORs together the Axis bits of every actuator on the master and its slaves,
					// so the mask covers every axis driven by any ACM.
					foreach(Acm.Actuator oActuator in oConfigInfo.m_oMaster.GetActuators()) {
						nAxesMask |= oActuator.Axis;
					}
					foreach(Acm oAcm in oConfigInfo.m_cSlaves) {
						foreach(Acm.Actuator oActuator in oAcm.GetActuators()) {
							nAxesMask |= oActuator.Axis;
						}
					}
				}
			}

			// Bits are read as 0x1 roll, 0x2 pitch, 0x4 heave, 0x8 yaw, 0x10 sway and 0x20 surge.
			// For example, mask 0x7 ticks Roll, Pitch and Heave only.
			m_oActualRollCheckLabel.Text = string.Format("Roll{0}", (nAxesMask & 0x1) == 0x1 ? " ✓" : "");
			m_oActualPitchCheckLabel.Text = string.Format("Pitch{0}", (nAxesMask & 0x2) == 0x2 ? " ✓" : "");
			m_oActualHeaveCheckLabel.Text = string.Format("Heave{0}", (nAxesMask & 0x4) == 0x4 ? " ✓" : "");
			m_oActualYawCheckLabel.Text = string.Format("Yaw{0}", (nAxesMask & 0x8) == 0x8 ? " ✓" : "");
			m_oActualSurgeCheckLabel.Text = string.Format("Surge{0}", (nAxesMask & 0x20) == 0x20 ? " ✓" : "");
			m_oActualSwayCheckLabel.Text = string.Format("Sway{0}", (nAxesMask & 0x10) == 0x10 ? " ✓" : "");
		}
		/// <summary>
		/// Builds the connector identifiers the hardware offers. The master takes the first
		/// GetSupportedSlotCount entries of CONNECTOR_IDENT_SERIES. Slave n, counted from 1, starts
		/// at MAX_SLOT_SUPPORTED_BY_SEAT * n. So with that constant as M, a first slave with two
		/// slots adds entries M and M+1. The list is empty when nothing is selected.
		/// </summary>
		private List<string> GetSupportedSlot() {
			var cSupportedSlot = new List<string>();
			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigPlatformCombo.SelectedItem != null) {
				var oConfigInfo = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
				ushort nSlotIndex;
				for(nSlotIndex = 0; nSlotIndex < oConfigInfo.m_oMaster.GetSupportedSlotCount(); nSlotIndex++) {
					cSupportedSlot.Add(CONNECTOR_IDENT_SERIES[nSlotIndex]);
				}
				// Restarts at 1 so the first slave's block begins right after the master's
				// reserved block.
				nSlotIndex = 1;
				foreach(Acm oSlaveAcm in oConfigInfo.m_cSlaves) {
					for(ushort i = 0; i < oSlaveAcm.GetSupportedSlotCount(); i++) {
						cSupportedSlot.Add(CONNECTOR_IDENT_SERIES[i + Acm.MAX_SLOT_SUPPORTED_BY_SEAT * nSlotIndex]);
					}
					nSlotIndex++;
				}
			
			}
			return cSupportedSlot;
		}

		/// <summary>
		/// Keeps only configurations in which each slave of model eType has exactly one actuator
		/// entry, at nExpectedSlotNumber. Actuator keys are (ACM number, slot) pairs: slaves are
		/// numbered i + 1, which leaves 0 for the master. The input comes back unchanged when
		/// nothing is selected or no slave has that model. The result is a lazy Where, so callers
		/// materialise it with ToList.
		/// </summary>
		private IEnumerable<XMLConfigExtractor.AifConfigurationData> FilterSlaveAcmsSingleActuatorSlotNumber(
			IEnumerable<XMLConfigExtractor.AifConfigurationData> cConfigurations,
			Acm.ModelType eType, // Slave acm type
			int nExpectedSlotNumber // Expected slot number (single (1) actuator slave acm)
		) {
			if(m_oConfigCommUnitSelection.SelectedItem == null || m_oConfigPlatformCombo.SelectedItem == null) {
				return cConfigurations;
			}

			CommUnitInfo.ConfigDeviceInfo oDeviceConfig = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
			List<int> cSlaveIndices = new List<int>();
			for(int i = 0; i < oDeviceConfig.m_cSlaves.Count; i++) {
				if(oDeviceConfig.m_cSlaves[i].AcmModel == eType) {
					cSlaveIndices.Add(i + 1);
				}
			}
			if(cSlaveIndices.Count == 0) {
				return cConfigurations;
			}
			var cResults = cConfigurations.Where((oConfig) => {
				foreach(int nAcmNumber in cSlaveIndices) {
					// Example: with slave indices {1, 2} and expected slot 0, entries (1,0),(2,0)
					// pass. Entries (1,0),(1,1) fail because ACM 1 has two entries, and a missing
					// ACM 2 also fails.
					if(oConfig.m_cActuatorData.Count(
						cActuatorDataPair => cActuatorDataPair.Key.Key == nAcmNumber
					) == 1
					) {
						if(!oConfig.m_cActuatorData.Any(
							cActuatorDataPair => cActuatorDataPair.Key.Key == nAcmNumber && cActuatorDataPair.Key.Value == nExpectedSlotNumber
						)
						) {
							return false;
						}
					} else {
						return false;
					}
				}
				return true;
			});
			return cResults;
		}

		/// <summary>
		/// Applies only when the master is of model eType. It then keeps configurations whose count
		/// of entries keyed to ACM 0 equals nExpectedActuatorCount. Otherwise, or with no
		/// selection, the input is returned as is.
		/// </summary>
		private IEnumerable<XMLConfigExtractor.AifConfigurationData> FilterMasterAcmActuatorCount(
			IEnumerable<XMLConfigExtractor.AifConfigurationData> cConfigurations,
			Acm.ModelType eType, // Master acm type
			int nExpectedActuatorCount // Expected actuator count (empty master acm)
		) {
			if(m_oConfigCommUnitSelection.SelectedItem == null || m_oConfigPlatformCombo.SelectedItem == null) {
				return cConfigurations;
			}

			CommUnitInfo.ConfigDeviceInfo oDeviceConfig = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[int.Parse(m_oConfigPlatformCombo.Text) - 1];
			if(oDeviceConfig.m_oMaster.AcmModel != eType) {
				return cConfigurations;
			}

			var cResults = cConfigurations.Where((oConfig) => {
				return oConfig.m_cActuatorData.Count(
					cActuatorDataPair => cActuatorDataPair.Key.Key == 0
				) == nExpectedActuatorCount;
			});
			return cResults;
		}

		private void UpdateConfigurationList(ItemCheckEventArgs oAxesChangeEvent) {
			// The axis filter is the sum of the checked boxes, using the same bit values as the
			// supported-axes labels. For example, Roll plus Heave gives 1 + 4 = 5.
			int nAcmCount, nAxisFilter = 0;
			// TryParse leaves 0 when the ACM box is not a number. The actuator box below goes
			// through int.Parse, which throws on non-numeric text.
			int.TryParse(m_oConfigAcmTextBox.Text, out nAcmCount);
			if(m_oRollCheckBox.Checked) ++nAxisFilter;
			if(m_oPitchCheckBox.Checked) nAxisFilter += 2;
			if(m_oHeaveCheckBox.Checked) nAxisFilter += 4;
			if(m_oYawCheckBox.Checked) nAxisFilter += 8;
			if(m_oSwayCheckBox.Checked) nAxisFilter += 16;
			if(m_oSurgeCheckBox.Checked) nAxisFilter += 32;

			// Clearing the selection first drops the Apply state tied to rows about to be removed.
			m_oConfigListView.SelectedItems.Clear();
			m_oConfigListView.Items.Clear();

			var cSupportedSlot = GetSupportedSlot();

			//Get Configuration List
			var cConfigList = m_oManager.GetConfigurations(
					nAcmCount,
					int.Parse(m_oConfigActuatorBox.Text),
					nAxisFilter
				)
				.Where((oConfigEncoding) => oConfigEncoding.AcmEncoding == XMLConfigExtractor.AifConfigurationData.EncoderType.Absolute)
				.Where((oConfig) => {
					// Except keeps a configuration only when all of its slots are among the
					// connectors the hardware supports. A configuration listing no slots passes.
					return !oConfig.m_cSlots.Except(cSupportedSlot).Any();
				})
				.Where((oConfig) => {
					// This is a prefix match on the ID text. An empty code box keeps every
					// configuration, because StartsWith("") is true.
					return oConfig.m_nConfigurationId.ToString().StartsWith(m_oSpecifiesCodeBox.Text);
				})
				.ToList();
			// ScorpionEndDriver slaves must carry a single actuator at slot 0, and a
			// ScorpionCentral master must carry no actuators at all.
			cConfigList = FilterSlaveAcmsSingleActuatorSlotNumber(cConfigList, Acm.ModelType.ScorpionEndDriver, 0).ToList();
			cConfigList = FilterMasterAcmActuatorCount(cConfigList, Acm.ModelType.ScorpionCentral, 0).ToList();
			foreach(var oConfig in cConfigList) {
				var oItem = m_oConfigListView.Items.Add(new ListViewItem(oConfig.m_nConfigurationId.ToString()));
				oItem.SubItems.Add(oConfig.m_sDescription);
				// The Tag pairs the ACM count with the configuration so ItemSelectionChanged can
				// hand both to SelectConfiguration.
				oItem.Tag = new KeyValuePair<int, XMLConfigExtractor.AifConfigurationData>(nAcmCount, oConfig);
			}

			// Apply starts disabled after a rebuild because no row is selected or checked any
			// more.
			m_oConfigApplyButton.Enabled = false;
		}
		private void m_oConfigAxisListBox_ItemCheck(object sender, ItemCheckEventArgs e) {
			UpdateConfigurationList(e);
		}
		private void m_oConfigListView_ItemCheck(object sender, ItemCheckEventArgs e) {
			// ItemCheck fires before the new state is applied, so the new check lands after this
			// loop clears the others. The handler is detached so those unchecks do not re-enter
			// it, and finally reattaches it even on an exception.
			if(e.NewValue == CheckState.Checked) {
				m_oConfigListView.ItemCheck -= new ItemCheckEventHandler(m_oConfigListView_ItemCheck);
				try {
					for(int i = 0; i < m_oConfigListView.Items.Count; i++) {
						m_oConfigListView.Items[i].Checked = false;
					}
				}
				finally {
					m_oConfigListView.ItemCheck += new ItemCheckEventHandler(m_oConfigListView_ItemCheck);
				}
			}

			// Apply is enabled only for admins and only while a row is becoming checked.
			m_oConfigApplyButton.Enabled = m_bIsAdmin && e.NewValue == CheckState.Checked;
		}
		private void m_oConfigActuatorBox_ValueChanged(object sender, EventArgs e) {
			if(!string.IsNullOrEmpty(m_oConfigActuatorBox.Text)) {
				UpdateConfigurationList(null);
			}
		}
		private void m_oConfigApplyButton_Click(object sender, EventArgs e) {
			var nEncoderMask = 0;
			string sSelectedCommUnit;
			int nPlatformIndex;
			int nConfigurationId;
			uint nHubNumber;
			try {
				if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigCommUnitSelection.Items.Count > 0) {
					sSelectedCommUnit = m_oConfigCommUnitSelection.SelectedItem.ToString();
					nPlatformIndex = int.Parse(m_oConfigPlatformCombo.SelectedItem.ToString()) - 1;
					// This throws when no list row is selected; the catch at the end reports the
					// message through Notify.
					nConfigurationId = int.Parse(m_oConfigListView.SelectedItems[0].Text);
					var oData = m_oManager.GetConfigurationsKey(nConfigurationId);
					// The encoder mask check runs only when the lookup returns the same
					// configuration ID that was asked for.
					if(oData.Value.m_nConfigurationId == nConfigurationId) {
						nEncoderMask = oData.Value.m_nEncoderMask;
						//Compute all encoder mask for acm associated to comm unit
						int? nAllEncoderMask = 0;
						foreach(var oDevice in ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices) {
							if(oDevice.m_nEncoderMask != null && nAllEncoderMask!=null) {
								nAllEncoderMask = nAllEncoderMask | oDevice.m_nEncoderMask;
							}
							else {
								nAllEncoderMask = null;
								break;
							}
						}
						//Check if configuration mask is the same as system comm unit mask
						if(nAllEncoderMask != null) {
							if(nEncoderMask != nAllEncoderMask) {
								var sConfigurationMsg = "";
								// A warning is shown only when exactly one side is zero. Two
								// differing nonzero masks, such as 0x3 and 0x5, pass silently.
								// Cancelling returns before the update confirmation.
								if(nAllEncoderMask > 0 && nEncoderMask == 0) {
									sConfigurationMsg = SYSTEM_ABS_MISMATCH_MSG;
								}
								else if(nAllEncoderMask == 0 && nEncoderMask > 0) {
									sConfigurationMsg = SYSTEM_RELATIVE_MISMATCH_MSG;
								}
								if(!string.IsNullOrEmpty(sConfigurationMsg)) {
									if(CustomMessageBox.Show(sConfigurationMsg, CONFIG_MISMATCH_MSG, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.OK) {
										Notify("Configuration update cancelled by user");
										return;
									}
								}
							}
						}
					}

					if(CustomMessageBox.Show(CONFIG_UPDATE_MSG, "Proceed with update?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.OK) {
						// The hub number comes from the first connected KcUsbHub device. Indexing
						// throws when there is none, and the catch below reports it.
						nHubNumber = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub][0].Key.Hub;
						m_oCancelProcessThreadTokenSource = CreateCancelTokenSource(m_oCancelProcessThreadTokenSource);
						// Values are read on the UI thread and passed to the worker, so the worker
						// never reads the combo boxes or the list itself.
						m_oProcessThread = new Thread(() => _ExecuteConfigurationUpdate(sSelectedCommUnit, nHubNumber, nPlatformIndex, nConfigurationId, m_oCancelProcessThreadTokenSource.Token));
						m_oProcessThread.Start();
					}
				}
			}
			catch(Exception ex) {
				Notify(ex.Message);
			}
		}
		#endregion
		#region User Interface Thread Routines
		/// <summary>
		/// Runs on the worker thread. It switches the UI into processing state through Invoke, runs
		/// the manager update and reports the outcome. On cancellation or an exception,
		/// sResultMessage stays empty and the final box uses the error icon.
		/// </summary>
		private void _ExecuteConfigurationUpdate(string sCommUnit, uint nHubNumber, int nPlatformIndex, int nConfigurationId, CancellationToken oCancelToken) {
			bool bSuccess = false;
			string sResultMessage = "";

			try {
				Invoke(new MethodInvoker(() => UpdateConfigurationProcessingStates(true, nHubNumber)));
				Notify(string.Format("Starting {0} configuration update process...", sCommUnit));

				// The assignment inside the condition records success so the completion box can
				// choose its icon.
				if(bSuccess = m_oManager.ExecuteConfigurationUpdate(sCommUnit, nPlatformIndex, nConfigurationId, oCancelToken))
					Notify(sResultMessage = "Update process completed successfully");
				else
					Notify(sResultMessage = "Update process failed");
			}
			catch(OperationCanceledException) {}
			catch(Exception ex) {
				Notify(string.Format("Update process failed: {0}", ex.Message));
			}
			finally {
				// Skips Invoke once the form is disposed or closing, because invoking on a
				// disposed control throws.
				if(!IsDisposed && !m_bFormClosing) {
					Invoke(new MethodInvoker(() => UpdateConfigurationProcessingStates(false, nHubNumber)));
					Invoke(new MethodInvoker(() => CustomMessageBox.Show(sResultMessage, "Operation completed", MessageBoxButtons.OK, bSuccess ? MessageBoxIcon.Information: MessageBoxIcon.Error)));
				}
			}
		}
		#endregion

		#region User Interface Events
		private void m_oConfigRefreshButton_Click(object sender, EventArgs e) {
			if(m_oConfigCommUnitSelection.SelectedItem != null && m_oConfigCommUnitSelection.Items.Count > 0) {
				string sCommUnit = m_oConfigCommUnitSelection.SelectedItem.ToString();
				uint nHubNumber = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConnectedDevices[CommUnitInfo.DeviceType.KcUsbHub][0].Key.Hub;
				m_oCancelProcessThreadTokenSource = CreateCancelTokenSource(m_oCancelProcessThreadTokenSource);
				// Same worker pattern as Apply, but without a confirmation prompt or encoder
				// checks.
				m_oProcessThread = new Thread(() => _RefreshConfiguration(sCommUnit, nHubNumber, m_oCancelProcessThreadTokenSource.Token));
				m_oProcessThread.Start();
			}
		}
		#endregion
		#region User Interface Thread Routines
		private void _RefreshConfiguration(string sCommUnit, uint nHubNumber, CancellationToken oCancelToken) {
			// Progress is shown with the hub number, while the finally block calls
			// ProgressionStatus(false) without one.
			Invoke(new MethodInvoker(() => ProgressionStatus(true, nHubNumber)));
			try {
				// Success means the enumeration request was accepted, hence the "in progress"
				// wording rather than completion.
				if(m_oManager.ExecuteEnumerationRequest(sCommUnit, ENUMERATION_TIMEOUT_MS, oCancelToken))
					Notify(string.Format("{0} refresh in progress.", sCommUnit));
				else
					Notify(string.Format("Failed to refresh {0}.", sCommUnit));
			}
			catch(OperationCanceledException) {}
			catch(Exception ex) {
				Notify(string.Format("Failed to refresh {0}: {1}.", sCommUnit, ex.Message));
			}
			finally {
				if(!IsDisposed && !m_bFormClosing) {
					Invoke(new MethodInvoker(() => ProgressionStatus(false)));
				}
			}
		}
		#endregion

		#region User Interface Events
		private void m_oConfigListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
			if(m_oConfigListView.SelectedItems.Count == 1) {
				// Falls back to Acm2 when the comm unit has no config devices. Otherwise it uses
				// the master model of the first device, not of the selected platform.
				var eModelType = Acm.ModelType.Acm2;

				//Find command unit model type
				var oConfigInfo = ((KeyValuePair<int, XMLConfigExtractor.AifConfigurationData>)m_oConfigListView.SelectedItems[0].Tag);

				if(((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices.Count > 0) {
					eModelType = ((CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem).m_cConfigDevices[0].m_oMaster.AcmModel;
				}
				bool bMixedAcmTypes = HasMixedAcmTypesDetectedOnHardware();

				SelectConfiguration(oConfigInfo.Key, oConfigInfo.Value, eModelType, bMixedAcmTypes);
			}
			else {
				UnselectConfiguration();
			}

			// Apply requires admin rights and exactly one selected row.
			m_oConfigApplyButton.Enabled = m_bIsAdmin && m_oConfigListView.SelectedItems.Count == 1;
		}

		/// <summary>
		/// Determines if the connected hardware has mixed ACM types.
		/// Returns true if any slave has a different AcmModel than the master.
		/// </summary>
		private bool HasMixedAcmTypesDetectedOnHardware() {
			// Unlike the other helpers, this bounds-checks the platform index. It returns false
			// with no selection, an index out of range or no slaves.
			if(m_oConfigCommUnitSelection.SelectedItem == null || m_oConfigPlatformCombo.SelectedItem == null) { return false; }
			var oCommUnit = (CommUnitInfo)m_oConfigCommUnitSelection.SelectedItem;
			int nPlatformIndex = int.Parse(m_oConfigPlatformCombo.Text) - 1;

			if(nPlatformIndex < 0 || nPlatformIndex >= oCommUnit.m_cConfigDevices.Count) { return false; }
			var oDeviceConfig = oCommUnit.m_cConfigDevices[nPlatformIndex];

			if(oDeviceConfig.m_cSlaves.Count == 0) { return false; }

			Acm.ModelType eMasterModelType = oDeviceConfig.m_oMaster.AcmModel;

			return oDeviceConfig.m_cSlaves.Any(oSlave => oSlave.AcmModel != eMasterModelType);
		}

		private void m_oConfigListView_ItemChecked(object sender, ItemCheckedEventArgs e) {
			// Checking a row also selects it, which raises ItemSelectionChanged and loads that
			// configuration.
			if(e.Item.Checked) {
				e.Item.Selected = true;
			}
		}
		private void m_oSpecifiesCodeBox_TextChanged(object sender, EventArgs e) {
			UpdateConfigurationList(null);
		}
		private void m_oSpecifiesCodeBox_KeyPress(object sender, KeyPressEventArgs e) {
			// Only digits and control keys such as Backspace reach the code box, so the prefix
			// filter compares digits.
			if(!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar)) {
				e.Handled = true;
			}
		}
		#endregion
		#region Private Routines
		private string GetActuatorSlotName(int nAcm, int nSlot) {
			// The letter is 'A' plus nAcm * MAX_SLOT_SUPPORTED_BY_SEAT + nSlot. For example, nAcm
			// 0 and nSlot 2 give 'C'.
			int nTotalSlot = nAcm * Acm.MAX_SLOT_SUPPORTED_BY_SEAT + nSlot;
			return ((Char)(Convert.ToUInt16('A') + nTotalSlot)).ToString();
		}
		#endregion
	}
}
