/*
 * Copies a sensor's configuration into a key/value LoadSaveLog and writes it back from a saved
 * file. Each Backup method sends one or two read messages, checks that they communicated (most
 * also check for a valid response) and stores the fields under dotted keys such as
 * "Lane3.NearRange". RestoreSensorSettings opens auto-backup.txt.ssc, and each Restore method
 * parses the same keys into a write message and sends it. Both top-level chains stop at the first
 * step that fails. License limits decide which lanes, approaches and bins are written back. The
 * chosen lanes are kept in a shared list between restore steps, and the address captured while
 * restoring IDs is reused by RebootSensor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HDProtocol;
using SSMHDLanguage;
using WxCommunication;

namespace SSMHDCommunication {
	internal class UpgradeBackupRestoreTool {
		/// <summary>
		/// Set by RestoreIDConfig from the ID request's destination header and handed back by
		/// RebootSensor. It stays 0 until RestoreIDConfig has reached that point.
		/// </summary>
		private byte _changeSubnet;
		/// <summary>
		/// Paired with _changeSubnet: the destination ID captured before the ID write, later passed
		/// to the reboot message.
		/// </summary>
		private ushort _changeSensorID;
		/// <summary>
		/// Saved-file lane numbers that survive LanePrep's beam and license filtering.
		/// RestoreLaneConfig, RestoreLaneInfo and RestoreLanes index into this list, so LanePrep
		/// must fill it first.
		/// </summary>
		private List<int> _restorableLaneIndices;

		public UpgradeBackupRestoreTool() {
			_restorableLaneIndices = new List<int>();
		}

		/// <summary>
		/// Fills the log in a fixed order, and || short-circuits at the first failing step. On
		/// failure the keys already written stay in the log and the later sections are never read.
		/// </summary>
		public bool BackupSensorSettings(ref LoadSaveLog save) {
			// Stamps the file with the last entry of the driver's compatible-version list.
			save.SetStringData("FileVersion", HDDriver.CompatibleVersions[(HDDriver.CompatibleVersions.Length - 1)]);
			bool ok = true;
			if (!BackupGeneralConfig(ref save) ||
				!BackupIDConfig(ref save) ||
				!BackupLaneInfo(ref save) ||
				!BackupApproachInfo(ref save) ||
				!BackupDataConfig(ref save) ||
				!BackupUARTConfig(ref save) ||
				!BackupClassConfig(ref save) ||
				!BackupBroadcastOnOff(ref save) ||
				!BackupPushEnableDisable(ref save) ||
				!BackupCommunicationProtocol(ref save) ||
				!BackupRadarChannel(ref save) ||
				!BackupRadarTuning(ref save) ||
				!BackupDAQConfig(ref save) ||
				!BackupSpeedBinConfig(ref save) ||
				!BackupDirectionBinConfig(ref save)) {
				
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Reads the general configuration. The text fields are stored with trailing NUL padding
		/// removed, and the numeric unit code is stored as a word.
		/// </summary>
		private bool BackupGeneralConfig(ref LoadSaveLog save) {
			GeneralConfigurationMsg generalConfigMsg=new GeneralConfigurationMsg(HDMsg.AccessType.Read);

			if (generalConfigMsg.Communicate() && generalConfigMsg.ValidResponse) {
				save.SetStringData("Description", generalConfigMsg.Description.Trim('\0'));
				save.SetStringData("Location", generalConfigMsg.Location.Trim('\0'));
				save.SetStringData("Orientation", generalConfigMsg.Orientation.Trim('\0'));
				save.SetStringData("SerialNumber", generalConfigMsg.SerialNumber.Trim('\0'));

				// Code 1 becomes "Metric" and 2 becomes "UK". Every other code, 0 included, is
				// saved as "English", which RestoreGeneralConfig turns back into 0.
				string units = "English";
				if (generalConfigMsg.Units == 1) {
					units = "Metric";
				}
				if (generalConfigMsg.Units == 2) {
					units = "UK";
				}
				save.SetStringData("Units", units);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stores the four identity numbers as decimal text. RestoreIDConfig parses them back with
		/// int.Parse.
		/// </summary>
		private bool BackupIDConfig(ref LoadSaveLog save) {
			IDConfigurationMsg idConfigMsg=new IDConfigurationMsg(HDMsg.AccessType.Read);
			if (idConfigMsg.Communicate() && idConfigMsg.ValidResponse) {
				save.SetStringData("ID", idConfigMsg.SensorID.ToString());
				save.SetStringData("SubnetID", idConfigMsg.SubnetID.ToString());
				save.SetStringData("RTMSID", idConfigMsg.RTMSID.ToString());
				save.SetStringData("SlotSelect", idConfigMsg.SlotSelect.ToString());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Legacy sensors report lanes through two messages, so both must succeed. Newer sensors
		/// are asked one lane at a time, and their per-lane radar tuning is saved here instead of
		/// in BackupRadarTuning.
		/// </summary>
		private bool BackupLaneInfo(ref LoadSaveLog save) {
			if (HDDriver.IsLegacy) {
				LaneInformationMsg laneInfoMsg = new LaneInformationMsg(HDMsg.AccessType.Read);
				SavedCfgMsg cfgMsg = new SavedCfgMsg(HDMsg.AccessType.Read);

				if (laneInfoMsg.Communicate() && laneInfoMsg.ValidResponse
					&& cfgMsg.Communicate() && cfgMsg.ValidResponse) {
					save.SetStringData("Lanes.Configured", laneInfoMsg.ConfiguredLanes.ToString());
					save.SetStringData("Lanes.Active", laneInfoMsg.ActiveLanes.ToString());
					save.SetStringData("Lanes.Count", laneInfoMsg.LaneCount.ToString());
					// Lane names and directions come from the lane-information reply, and the
					// ranges come from the saved-config reply at the same index.
					for (int i = 0; i < laneInfoMsg.LaneCount; i++) {
						save.SetStringData("Lane" + i + ".Description", laneInfoMsg.Lanes[i].Description.Trim('\0'));
						save.SetStringData("Lane" + i + ".Direction", laneInfoMsg.Lanes[i].Direction.ToString());
						save.SetStringData("Lane" + i + ".State", laneInfoMsg.Lanes[i].State.ToString());
						save.SetStringData("Lane" + i + ".NearRange", cfgMsg.LanesArr[i]._nearRange.ToString("0.00"));
						save.SetStringData("Lane" + i + ".FarRange", cfgMsg.LanesArr[i]._farRange.ToString("0.00"));
						// Legacy lanes have no approach bitmap, so a zero bitmap is written to
						// keep the key set uniform for restore.
						save.SetStringData("Lane" + i + ".ApproachesBitmap", "0");
					}
					return true;
				}
			}
			else {
				// The index-0 request is sent first only to learn how many lanes are configured.
				// Each lane, 0 included, is then fetched again by its own index.
				SavedLaneMsg savedLaneMsg = new SavedLaneMsg(0, HDMsg.AccessType.Read);
				if (savedLaneMsg.Communicate() && savedLaneMsg.ValidResponse) {
					int numLanes = savedLaneMsg.NumConfiguredLanes;
					// The active count is derived while walking the lanes, because the per-lane
					// reply carries only its own state. It is written after the loop.
					int numActive = 0;
					char dir = 'R';
					save.SetStringData("Lanes.Configured", numLanes.ToString());
					save.SetStringData("Lanes.Count", numLanes.ToString());
					for (int i = 0; i < numLanes; i++) {
						savedLaneMsg = new SavedLaneMsg((byte)i, HDMsg.AccessType.Read);
						if (savedLaneMsg.Communicate() && savedLaneMsg.ValidResponse) {
							if (savedLaneMsg.State == LaneState.ACTIVE) {
								numActive++;
							}
							save.SetStringData("Lane" + i + ".Description", savedLaneMsg.Description.Trim('\0'));
							// Maps directions to the letters RestoreLanes and RestoreLaneConfig
							// read back: APPROACHING is "L", DEPARTING is "B", and anything else
							// is "R".
							switch (savedLaneMsg.Direction) {
								case LaneDirection.APPROACHING: dir = 'L'; break;
								case LaneDirection.DEPARTING: dir = 'B'; break;
								default: dir = 'R'; break;
							}
							save.SetStringData("Lane" + i + ".Direction", dir.ToString());
							// The state is stored as its numeric enum value. Restore maps 0, 1 and
							// 2 back to ACTIVE, OFF and EXCLUDED.
							save.SetStringData("Lane" + i + ".State", ((int)savedLaneMsg.State).ToString());
							save.SetStringData("Lane" + i + ".NearRange", savedLaneMsg.NearBoundary.ToString("0.00"));
							save.SetStringData("Lane" + i + ".FarRange", savedLaneMsg.FarBoundary.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".DefaultLoopSizeFactor", savedLaneMsg.DefaultLoopSizeAddFactor.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".SpeedMultiplier", savedLaneMsg.SpeedMultiplier.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".ThresholdMultiplier", savedLaneMsg.ThresholdMultiplier.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".VolumeMultiplier", savedLaneMsg.VolumeMultiplier.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".MinGapMultiplier", savedLaneMsg.MinGapMultiplier.ToString("0.00"));
							save.SetStringData("RadarTuning.Lane" + i + ".DirectionProtection", savedLaneMsg.DirectionProtection.ToString());
							save.SetStringData("Lane" + i + ".ApproachesBitmap", savedLaneMsg.ApproachesBitmap.ToString());
						}
						else {
							// A single failed lane read aborts the lane backup. The keys already
							// written for earlier lanes remain in the log.
							return false;
						}
					}
					save.SetStringData("Lanes.Active", numActive.ToString());
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saves each approach group with its lane list under "Group{i}.Lane{j}" keys.
		/// "Group{i}.Lane.Count" lets restore size the array.
		/// </summary>
		private bool BackupApproachInfo(ref LoadSaveLog save) {
			ApproachInformationMsg approachInfoMsg=new ApproachInformationMsg(HDMsg.AccessType.Read);
			if (approachInfoMsg.Communicate() && approachInfoMsg.ValidResponse) {
				save.SetStringData("Groups.Count", approachInfoMsg.NumConfiguredApproaches.ToString());
				for (int i = 0; i < approachInfoMsg.NumConfiguredApproaches; i++) {
					save.SetStringData("Group" + i + ".Description", approachInfoMsg.Approaches[i].Description.Trim('\0'));
					save.SetStringData("Group" + i + ".Direction", approachInfoMsg.Approaches[i].Direction.ToString());
					save.SetStringData("Group" + i + ".Lane.Count", approachInfoMsg.Approaches[i].Lanes.Length.ToString());
					for (int j = 0; j < approachInfoMsg.Approaches[i].Lanes.Length; j++) {
						save.SetStringData("Group" + i + ".Lane" + j, approachInfoMsg.Approaches[i].Lanes[j].ToString());
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Saves the interval settings and the three push configurations, each with its return
		/// address split into ID and subnet. The loop distances are turned into readable text by
		/// FormatFeet.
		/// </summary>
		private bool BackupDataConfig(ref LoadSaveLog save) {
			DataConfigurationMsg dataConfigMsg=new DataConfigurationMsg(HDMsg.AccessType.Read);
			if (dataConfigMsg.Communicate() && dataConfigMsg.ValidResponse) {
				save.SetStringData("DataInterval", dataConfigMsg.DataInterval.ToString());
				save.SetStringData("IntervalMode", dataConfigMsg.IntervalMode.ToString());
				save.SetStringData("EventPushCfg.DataFormat", dataConfigMsg.EventPushCFG.DataFormat.ToString());
				save.SetStringData("EventPushCfg.OutputPort", dataConfigMsg.EventPushCFG.OutputPort.ToString());
				save.SetStringData("EventPushCfg.PushEnabled", dataConfigMsg.EventPushCFG.PushEnabled);
				save.SetStringData("EventPushCfg.PushReturnID", dataConfigMsg.EventPushCFG.PushReturnId.Id.ToString());
				save.SetStringData("EventPushCfg.PushReturnSubnetID", dataConfigMsg.EventPushCFG.PushReturnId.Subnet.ToString());
				save.SetStringData("IntervalPushCfg.DataFormat", dataConfigMsg.IntervalPushCFG.DataFormat.ToString());
				save.SetStringData("IntervalPushCfg.OutputPort", dataConfigMsg.IntervalPushCFG.OutputPort.ToString());
				save.SetStringData("IntervalPushCfg.PushEnabled", dataConfigMsg.IntervalPushCFG.PushEnabled.ToString());
				save.SetStringData("IntervalPushCfg.PushReturnID", dataConfigMsg.IntervalPushCFG.PushReturnId.Id.ToString());
				save.SetStringData("IntervalPushCfg.PushReturnSubnetID", dataConfigMsg.IntervalPushCFG.PushReturnId.Subnet.ToString());
				save.SetStringData("PresencePushCFG.DataFormat", dataConfigMsg.PresencePushCFG.DataFormat.ToString());
				save.SetStringData("PresencePushCFG.OutputPort", dataConfigMsg.PresencePushCFG.OutputPort.ToString());
				save.SetStringData("PresencePushCFG.PushEnabled", dataConfigMsg.PresencePushCFG.PushEnabled.ToString());
				save.SetStringData("PresencePushCFG.PushReturnID", dataConfigMsg.PresencePushCFG.PushReturnId.Id.ToString());
				save.SetStringData("PresencePushCFG.PushReturnSubnetID", dataConfigMsg.PresencePushCFG.PushReturnId.Subnet.ToString());
				save.SetStringData("LoopSeparation", FormatFeet(dataConfigMsg.LoopSeparation));
				save.SetStringData("LoopSize", FormatFeet(dataConfigMsg.LoopSize));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Decodes a 16-bit distance word whose high byte is the whole part and whose low byte is
		/// 1/256ths. For example, 0x0A80 is 10 and 128/256, which gives "10.5" in metric or UK
		/// units. In English units the same fraction is 6 inches, which rounds up to "11".
		/// </summary>
		public string FormatFeet(int size) {
			string res = "";

			// Metric and UK units both keep one decimal place of meters. Otherwise the value is
			// rounded to whole feet, so restore parses it as an integer.
			if (HDDriver.IsMetric || HDDriver.UseUKMeasurement) {
				float sizeInMeters = (size & 0xFF00) >> 8;
				sizeInMeters += ((size & 0x00FF) / 256.0f);
				res = sizeInMeters.ToString("0.0");
			}
			else {
				int feet = (size & 0xFF00) >> 8;
				// The fraction is scaled to inches and truncated. At 6 inches or more the feet
				// round up, so 0x0A7F (about 5.95 inches) stays at 10.
				int inches = (((int)((size & 0x00FF) * 12 / 256.0)));
				if (inches >= 6) {
					feet++;
				}
				res = "" + (feet);
			}
			return res;
		}

		/// <summary>
		/// Maps the physical ports to UART numbers: RS232 is UART1, RS485 is UART0, ExpansionPort0
		/// is UART2 and ExpansionPort1 is UART3. RestoreUARTConfig reads the keys back with the
		/// same mapping.
		/// </summary>
		private bool BackupUARTConfig(ref LoadSaveLog save) {
			UARTConfigurationMsg uartConfigMsg=new UARTConfigurationMsg(HDMsg.AccessType.Read);
			if (uartConfigMsg.Communicate() && uartConfigMsg.ValidResponse) {
				save.SetStringData("RS232.HWHandshake", uartConfigMsg.RS232HWHandshake.ToString());
				save.SetStringData("RS232.BaudRate", uartConfigMsg.UART1BaudRate.ToString());
				save.SetStringData("RS232.TurnAroundTime", uartConfigMsg.UART1TurnAroundTime.ToString());
				
				save.SetStringData("RS485.Termination", uartConfigMsg.RS485Termination.ToString());
				save.SetStringData("RS485.BaudRate", uartConfigMsg.UART0BaudRate.ToString());
				save.SetStringData("RS485.TurnAroundTime", uartConfigMsg.UART0TurnAroundTime.ToString());

				save.SetStringData("ExpansionPort0.HWHandshake", uartConfigMsg.ExpPort0HWHandshake.ToString());
				save.SetStringData("ExpansionPort0.Termination", uartConfigMsg.ExpPort0Termination.ToString());
				save.SetStringData("ExpansionPort0.BaudRate", uartConfigMsg.UART2BaudRate.ToString());
				save.SetStringData("ExpansionPort0.TurnAroundTime", uartConfigMsg.UART2TurnAroundTime.ToString());

				save.SetStringData("ExpansionPort1.HWHandshake", uartConfigMsg.ExpPort1HWHandshake.ToString());
				save.SetStringData("ExpansionPort1.Termination", uartConfigMsg.ExpPort1Termination.ToString());
				save.SetStringData("ExpansionPort1.BaudRate", uartConfigMsg.UART3BaudRate.ToString());
				save.SetStringData("ExpansionPort1.TurnAroundTime", uartConfigMsg.UART3TurnAroundTime.ToString());
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Only Communicate's result gates this step. The boundary count from the reply sets how
		/// many "Class{i}.UpperBound" keys are written.
		/// </summary>
		private bool BackupClassConfig(ref LoadSaveLog save) {
			ClassificationConfigMsg classConfigMsg=new ClassificationConfigMsg(HDMsg.AccessType.Read);
			if (classConfigMsg.Communicate()) {
				save.SetStringData("Classification.Count", classConfigMsg.BoundaryCount.ToString());
				for (int i = 0; i < classConfigMsg.BoundaryCount; i++) {
					save.SetStringData("Class" + i + ".UpperBound", classConfigMsg.ClassificationBoundaries[i].ToString("0.00"));
				}
				return true;
			}
			return false;
		}

		private bool BackupBroadcastOnOff(ref LoadSaveLog save) {
			// Stores the broadcast state as the literal "on" or "off". RestoreBroadcastOnOff
			// compares against "on".
			BroadcastOnOffMsg broadcastOnOffMsg=new BroadcastOnOffMsg(HDMsg.AccessType.Read, false);
			if (broadcastOnOffMsg.Communicate() && broadcastOnOffMsg.ValidResponse) {
				save.SetStringData("BroadcastMsg.State", (broadcastOnOffMsg.MsgState == BroadcastOnOffMsg.State.on) ? "on" : "off");
				return true;
			}
			return false;
		}

		private bool BackupPushEnableDisable(ref LoadSaveLog save) {
			PushEnableDisableMsg pushEnableDisableMsg=new PushEnableDisableMsg(HDMsg.AccessType.Read);
			if (pushEnableDisableMsg.Communicate() && pushEnableDisableMsg.ValidResponse) {
				save.SetStringData("Push.Enabled", pushEnableDisableMsg.Enabled);
				return true;
			}
			return false;
		}

		private bool BackupCommunicationProtocol(ref LoadSaveLog save) {
			CommunicationProtocolMsg commProtocolMsg=new CommunicationProtocolMsg(HDMsg.AccessType.Read);
			if (commProtocolMsg.Communicate() && commProtocolMsg.ValidResponse) {
				save.SetStringData("RTMS.Protocol.Enabled", commProtocolMsg.RTMSProtocolEnabled);
				save.SetStringData("SS105.Protocol.Enabled", commProtocolMsg.SS105ProtocolEnabled);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The channel is stored in its byte form through RdrGetChannelByte. RestoreRadarChannel
		/// sends it back through RdrSetChannelByte.
		/// </summary>
		private bool BackupRadarChannel(ref LoadSaveLog save) {
			RadarChannelMsg radarChannelMsg=new RadarChannelMsg(HDMsg.AccessType.Read);
			if (radarChannelMsg.Communicate() && radarChannelMsg.ValidResponse) {
				save.SetStringData("Radar.Channel", radarChannelMsg.RdrGetChannelByte(radarChannelMsg.Channel).ToString());
				return true;
			}
			return false;
		}

		private bool BackupRadarTuning(ref LoadSaveLog save) {
			// Non-legacy sensors return true at once, because BackupLaneInfo already wrote the
			// same "RadarTuning.Lane{i}" keys from the per-lane messages.
			if (HDDriver.IsLegacy) {
				//store both kind of radar tunings
				RadarTuningMsg oldRadarTuningMsg = new RadarTuningMsg(HDMsg.AccessType.Read);
				if (oldRadarTuningMsg.Communicate() && oldRadarTuningMsg.ValidResponse) {
					save.SetStringData("RadarTuning.ConfiguredLanes", oldRadarTuningMsg.ConfiguredLanes.ToString());
					for (int i = 0; i < oldRadarTuningMsg.ConfiguredLanes; i++) {
						save.SetStringData("RadarTuning.Lane" + i + ".DefaultLoopSizeFactor", oldRadarTuningMsg.TuningParams[i].DefaultLoopSizeFactor.ToString("0.00"));
						save.SetStringData("RadarTuning.Lane" + i + ".MinGapMultiplier", oldRadarTuningMsg.TuningParams[i].MinGapMultiplier.ToString("0.00"));
						save.SetStringData("RadarTuning.Lane" + i + ".SpeedMultiplier", oldRadarTuningMsg.TuningParams[i].SpeedMultiplier.ToString("0.00"));
						save.SetStringData("RadarTuning.Lane" + i + ".ThresholdMultiplier", oldRadarTuningMsg.TuningParams[i].ThresholdMultiplier.ToString("0.00"));
						save.SetStringData("RadarTuning.Lane" + i + ".VolumeMultiplier", oldRadarTuningMsg.TuningParams[i].VolumeMultiplier.ToString("0.00"));
					}

					// Direction protection comes from a second tuning message. It is indexed by
					// the first message's configured-lane count, so both replies must cover the
					// same lanes.
					RadarTuningMsg2 newRadarTuningMsg=new RadarTuningMsg2(HDMsg.AccessType.Read);
					if (newRadarTuningMsg.Communicate() && newRadarTuningMsg.ValidResponse) {
						for (int i = 0; i < oldRadarTuningMsg.ConfiguredLanes; i++) {
							save.SetStringData("RadarTuning.Lane" + i + ".DirectionProtection", newRadarTuningMsg.TuningParams[i].ToString());
						}
						return true;
					}
				}
			}
			else {
				return true;
			}
			return false;
		}

		private bool BackupDAQConfig(ref LoadSaveLog save) {
			DAQConfigMsg daqConfigMsg=new DAQConfigMsg(HDMsg.AccessType.Read);
			if (daqConfigMsg.Communicate() && daqConfigMsg.ValidResponse) {
				save.SetStringData("DAQ.ConfigMode", daqConfigMsg.ConfigMode.ToString());
				return true;
			}
			return false;
		}

		/// <summary>
		/// The loop stops at whichever is smaller, the reported boundary count or the array length.
		/// The saved count can therefore exceed the number of "SpeedBin{i}" keys written.
		/// </summary>
		private bool BackupSpeedBinConfig(ref LoadSaveLog save) {
			AdvancedSpeedClassificationConfigMsg speedBinsMsg=new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.Write);
			if (speedBinsMsg.Communicate()) {
				save.SetStringData("SpeedBin.Count", speedBinsMsg.BoundaryCount.ToString());
				for (int i = 0; i < speedBinsMsg.BoundaryCount && i < speedBinsMsg.SpeedBoundaries.Length; i++) {
					save.SetStringData("SpeedBin" + i + ".UpperBound", speedBinsMsg.SpeedBoundaries[i].ToString("0.00"));
				}
				return true;
			}
			return false;
		}


		/// <summary>
		/// Stores only whether direction bins are enabled. Only Communicate's result is checked
		/// here.
		/// </summary>
		private bool BackupDirectionBinConfig(ref LoadSaveLog save) {
			DirectionClassificationConfigMsg dirBinMsg=new DirectionClassificationConfigMsg(HDMsg.AccessType.Read);
			if (dirBinMsg.Communicate()) {
				save.SetStringData("DirectionBins.Enabled", dirBinMsg.Enabled);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Issues a single save-to-flash request and reports whether it communicated and got a
		/// valid response.
		/// </summary>
		public bool SaveConfigToFlash() {
			SaveToFlashMsg saveToFlashMsg=new SaveToFlashMsg();
			if (saveToFlashMsg.Communicate() && saveToFlashMsg.ValidResponse) {
				return true;
			}
			return false;
		}


		#region RESTORE

		/// <summary>
		/// Opening the file and reading FileVersion are wrapped together, so a missing or
		/// unreadable backup makes restore return false before anything is sent to the sensor.
		/// </summary>
		public bool RestoreSensorSettings() {
			LoadSaveLog load;
			// The same flag is passed by reference through every GetStringData and GetBoolData
			// call, so each read shares it.
			bool category = true;
			try {
				load = new LoadSaveLog("auto-backup.txt.ssc", "read");
				load.GetStringData("FileVersion", ref category);
			}
			catch (Exception) {
				return false;
			}
			bool ok = true;
			// Steps run in this order and stop at the first failure. An early failure, such as an
			// unparsable ID, leaves every later setting unwritten on the sensor.
			if (!RestoreGeneralConfig(ref load, ref category) ||
				!RestoreIDConfig(ref load, ref category) ||
				!RestoreLanes(ref load, ref category) ||
				!RestoreApproachInfo(ref load, ref category) ||
				!RestoreDataConfig(ref load, ref category) ||
				!RestoreUARTConfig(ref load, ref category) ||
				!RestoreClassConfig(ref load, ref category) ||
				!RestoreBroadcastOnOff(ref load, ref category) ||
				!RestorePushEnableDisable(ref load, ref category) ||
				!RestoreCommunicationProtocol(ref load, ref category) ||
				!RestoreRadarChannel(ref load, ref category) ||
				!RestoreDAQConfig(ref load, ref category) ||
				!RestoreSpeedBinConfig(ref load, ref category) ||
				!RestoreDirectionBinConfig(ref load, ref category))
				{ ok = false; }
			return ok;
		}

		/// <summary>
		/// Reads the current general configuration first, with extra timeout, and copies its
		/// payload into the write request. Fields that are not set from the file, such as the
		/// serial number, therefore keep the sensor's own values.
		/// </summary>
		private bool RestoreGeneralConfig(ref LoadSaveLog load, ref bool category) {
			GeneralConfigurationMsg generalConfigMsg=new GeneralConfigurationMsg(HDMsg.AccessType.Read);
			generalConfigMsg.AddedTimeout = 1000;
			// Only Communicate is checked on the read. The copied payload is used even if the
			// reply was not flagged valid.
			if (generalConfigMsg.Communicate()) {
				GeneralConfigurationMsg generalConfigRestoreMsg=new GeneralConfigurationMsg(HDMsg.AccessType.Write);
				generalConfigRestoreMsg.RequestPacket.Payload.Data = generalConfigMsg.ResponsePacket.Payload.Data;
				try {
					generalConfigRestoreMsg.Description = load.GetStringData("Description", ref category);
					generalConfigRestoreMsg.Location = load.GetStringData("Location", ref category);
					generalConfigRestoreMsg.Orientation = load.GetStringData("Orientation", ref category);
					// Defaults to 0 (English). Only the exact strings "Metric" and "UK" select 1
					// or 2.
					generalConfigRestoreMsg.Units = 0;
					string temp=load.GetStringData("Units", ref category);
					if (temp == "Metric") { generalConfigRestoreMsg.Units = 1; }
					else if(temp=="UK") { generalConfigRestoreMsg.Units = 2; }
				}
				catch {
					return false;
				}
				if (generalConfigRestoreMsg.Communicate() && generalConfigRestoreMsg.ValidResponse) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Any missing key or non-integer value returns false before the write is sent.
		/// </summary>
		private bool RestoreIDConfig(ref LoadSaveLog load, ref bool category) {
			IDConfigurationMsg idConfigMsg=new IDConfigurationMsg(HDMsg.AccessType.Write);
			try {
				idConfigMsg.SensorID = int.Parse(load.GetStringData("ID", ref category));
				idConfigMsg.SubnetID = int.Parse(load.GetStringData("SubnetID", ref category));
				idConfigMsg.RTMSID = int.Parse(load.GetStringData("RTMSID", ref category));
				idConfigMsg.SlotSelect = int.Parse(load.GetStringData("SlotSelect", ref category));
			}
			catch {
				return false;
			}
			// Captures the address the ID write is sent to, before the write changes it.
			// RebootSensor hands these values back later, so RebootSensor should run after this
			// method.
			_changeSubnet = idConfigMsg.RequestPacket.Header.DestNet;
			_changeSensorID = idConfigMsg.RequestPacket.Header.DestID;
			if (idConfigMsg.Communicate() && idConfigMsg.ValidResponse) {
				// After a valid reply, the request payload is copied into the response, and the
				// restored subnet and ID are set as the message's ChangeComm values.
				idConfigMsg.ResponsePacket.Payload.Data = idConfigMsg.RequestPacket.Payload.Data;
				idConfigMsg.ChangeCommSubnet = idConfigMsg.SubnetID;
				idConfigMsg.ChangeCommID = idConfigMsg.SensorID;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Legacy sensors take three separate writes: lane config, lane info, then approaches.
		/// Newer sensors take one SavedLaneMsg per restorable lane, after a single clear.
		/// </summary>
		private bool RestoreLanes(ref LoadSaveLog load, ref bool category) {
			if (HDDriver.IsLegacy) {
				if (
					!RestoreLaneConfig(ref load, ref category) ||
					!RestoreLaneInfo(ref load, ref category) ||
					!RestoreApproachInfo(ref load, ref category)) {
					return false;
				}
				return true;
			}
			else {
				try {
					// Selects the lane numbers to restore. Each loop pass reads keys for the
					// original saved number, not the position i.
					LanePrep(ref load, ref category);
					int total = _restorableLaneIndices.Count;
					for (int i = 0; i < total; i++) {
						HDLane lane = new HDLane();
						lane.Description = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Description", ref category);
						// Saved states 0, 1 and 2 map to ACTIVE, OFF and EXCLUDED. Any other
						// number becomes ERROR.
						int state = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
						switch (state) {
							case 0: lane.State = LaneState.ACTIVE; break;
							case 1: lane.State = LaneState.OFF; break;
							case 2: lane.State = LaneState.EXCLUDED; break;
							default: lane.State = LaneState.ERROR; break;
						}
						lane.NearRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".NearRange", ref category));
						lane.FarRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".FarRange", ref category));
						// An empty direction string throws here and ends the whole lane restore
						// with false. A letter other than L, R or B leaves the lane's default
						// direction.
						char laneDir = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
						if (laneDir == 'L') { lane.Direction = LaneDirection.APPROACHING; }
						else if (laneDir == 'R') { lane.Direction = LaneDirection.INDETERMINATE; }
						else if (laneDir == 'B') { lane.Direction = LaneDirection.DEPARTING; }
						lane.DefaultLoopSizeFactor = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DefaultLoopSizeFactor", ref category));
						lane.MinGapMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".MinGapMultiplier", ref category));
						lane.SpeedMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".SpeedMultiplier", ref category));
						lane.ThresholdMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".ThresholdMultiplier", ref category));
						lane.VolumeMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".VolumeMultiplier", ref category));
						lane.DirectionProtection = bool.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DirectionProtection", ref category));
						// byte.Parse rejects values above 255. Bit j sets approach j, so a saved
						// bitmap of 5 (binary 101) marks approaches 0 and 2.
						byte appBitmap = byte.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".ApproachesBitmap", ref category));
						for (int j = 0; j < lane.Approaches.Length; j++) {
							lane.Approaches[j] = false;
							if ((appBitmap & (1 << j)) > 0) {
								lane.Approaches[j] = true;
							}
						}
						// The sensor's lane configuration is cleared once, before the first write.
						// If no lane survives LanePrep, the loop never runs and nothing is
						// cleared.
						if (i == 0) {
							ClearLaneConfigMsg clearMsg=new ClearLaneConfigMsg(true, 0, 0);
							clearMsg.Communicate();
						}
						SavedLaneMsg msg = new SavedLaneMsg(0, lane, HDMsg.AccessType.Write);
						// Only Communicate is checked for each lane write. The first failure stops
						// the loop, leaving the remaining lanes unwritten after the clear.
						if (!msg.Communicate()) {
							return false;
						}
					}
				}
				catch {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Legacy path, first of the lane writes. It runs LanePrep, which fills
		/// _restorableLaneIndices for RestoreLaneInfo and RestoreRadarTuning-style readers that
		/// follow.
		/// </summary>
		private bool RestoreLaneConfig(ref LoadSaveLog load, ref bool category) {
			SavedCfgMsg savedCfgMsg=new SavedCfgMsg(HDMsg.AccessType.Write);
			try {
				LanePrep(ref load, ref category);
				// The array is sized to the filtered list, so the sensor receives only the lanes
				// LanePrep kept, packed in their original order.
				LaneStruct[] activeLanes = new LaneStruct[_restorableLaneIndices.Count];
				for (int i = 0; i < activeLanes.Length; i++) {
					activeLanes[i] = new LaneStruct();
					int state = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
					switch (state) {
						case 0: activeLanes[i]._state = LaneState.ACTIVE; break;
						case 1: activeLanes[i]._state = LaneState.OFF; break;
						case 2: activeLanes[i]._state = LaneState.EXCLUDED; break;
						default: activeLanes[i]._state = LaneState.ERROR; break;
					}
					activeLanes[i]._nearRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".NearRange", ref category));
					activeLanes[i]._farRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".FarRange", ref category));
					char laneDir = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
					if (laneDir == 'L') { activeLanes[i]._direction = LaneDirection.APPROACHING; }
					else if (laneDir == 'R') { activeLanes[i]._direction = LaneDirection.INDETERMINATE; }
					else if (laneDir == 'B') { activeLanes[i]._direction = LaneDirection.DEPARTING; }
				}
				savedCfgMsg.LanesArr = activeLanes;
			}
			catch {
				return false;
			}
			if (savedCfgMsg.Communicate() && savedCfgMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Depends on _restorableLaneIndices already filled by RestoreLaneConfig. It sends names,
		/// directions and states for the same lanes.
		/// </summary>
		private bool RestoreLaneInfo(ref LoadSaveLog load, ref bool category) {
			LaneInformationMsg laneInfoMsg=new LaneInformationMsg(HDMsg.AccessType.Write);
			try {
				LaneInformation[] lanes = new LaneInformation[_restorableLaneIndices.Count];
				int numActive = 0;
				// Shared counter for RenameDefaultLaneNames, so default-named active or off lanes
				// are renumbered consecutively across the kept lanes.
				int renameIndex = 0;
				for (int i = 0; i < _restorableLaneIndices.Count; i++) {
					lanes[i] = new LaneInformation();
					lanes[i].Direction = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
					lanes[i].State = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
					string laneName = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Description", ref category);
					RenameDefaultLaneNames(ref laneName, ref renameIndex, lanes[i].State);
					lanes[i].Description = laneName;
					// State 0 is ACTIVE, so the active count sent to the sensor is recomputed from
					// the kept lanes rather than taken from the file.
					if (lanes[i].State == 0) {
						numActive++;
					}
				}
				// Configured and total counts are both the kept-lane count, truncated to a byte.
				laneInfoMsg.LaneCount = (byte)_restorableLaneIndices.Count;
				laneInfoMsg.ConfiguredLanes = (byte)_restorableLaneIndices.Count;
				laneInfoMsg.ActiveLanes = (byte)numActive;
				laneInfoMsg.Lanes = lanes;
			}
			catch {
				return false;
			}
			if (laneInfoMsg.Communicate() && laneInfoMsg.ValidResponse) {
				return true;
			}
            return false;
		}

		/// <summary>
		/// When the license does not allow approaches, this step succeeds without writing anything,
		/// so the chain continues.
		/// </summary>
		private bool RestoreApproachInfo(ref LoadSaveLog load, ref bool category) {
            if (!License.Instance.ApproachesAllowed) {
                return true;
            }
            ApproachInformationMsg approachInfoMsg=new ApproachInformationMsg(HDMsg.AccessType.Write);
			try {
				// Groups are read by their saved number from 0 to the count. Each group's lane
				// list is sized from its own "Lane.Count" key, and a missing key or bad number
				// returns false.
				int groupCount = int.Parse(load.GetStringData("Groups.Count", ref category));
				// The count is cast to a byte, so values above 255 wrap.
				approachInfoMsg.NumApproachesInMsg = (byte)groupCount;
				ApproachInformation[] newApps = new ApproachInformation[groupCount];
				for (int i = 0; i < newApps.Length; i++) {
					newApps[i] = new ApproachInformation();
					newApps[i].Description = load.GetStringData("Group" + i + ".Description", ref category);
					newApps[i].Direction = load.GetStringData("Group" + i + ".Direction", ref category)[0];
					int[] lanes = new int[int.Parse(load.GetStringData("Group" + i + ".Lane.Count", ref category))];
					for (int j = 0; j < lanes.Length; j++) {
						lanes[j] = int.Parse(load.GetStringData("Group" + i + ".Lane" + j, ref category));
					}
					newApps[i].Lanes = lanes;
				}
				approachInfoMsg.Approaches = newApps;
				approachInfoMsg.NumConfiguredApproaches = (byte)newApps.Length;
			}
			catch {
				return false;
			}
            if (approachInfoMsg.Communicate() && approachInfoMsg.ValidResponse) {
				return true;
			}
            return false;
		}

		/// <summary>
		/// Rebuilds the data configuration from scratch in a new 25-byte payload rather than from
		/// the sensor's current values.
		/// </summary>
		private bool RestoreDataConfig(ref LoadSaveLog load, ref bool category) {
			DataConfigurationMsg dataConfigMsg=new DataConfigurationMsg(HDMsg.AccessType.Write);
			dataConfigMsg.RequestPacket.Payload.Data = new byte[25];
			try {
				dataConfigMsg.DataInterval = int.Parse(load.GetStringData("DataInterval", ref category));
				// The enum names are matched case-insensitively against the text the backup wrote
				// with ToString.
				dataConfigMsg.IntervalMode = (DataConfigurationMsg.IntervalModeValue)Enum.Parse(typeof(DataConfigurationMsg.IntervalModeValue), load.GetStringData("IntervalMode", ref category), true);
				DataPushConfiguration pushConfig=new DataPushConfiguration();
				pushConfig.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("EventPushCfg.DataFormat", ref category), true);
				pushConfig.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("EventPushCfg.OutputPort", ref category), true);
				pushConfig.PushEnabled = load.GetBoolData("EventPushCfg.PushEnabled", ref category);
				pushConfig.PushReturnId.Id = int.Parse(load.GetStringData("EventPushCfg.PushReturnID", ref category));
				pushConfig.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("EventPushCfg.PushReturnSubnetID", ref category));
				dataConfigMsg.EventPushCFG = pushConfig;
				DataPushConfiguration pushConfig2=new DataPushConfiguration();
				pushConfig2.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("IntervalPushCfg.DataFormat", ref category), true);
				pushConfig2.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("IntervalPushCfg.OutputPort", ref category), true);
				pushConfig2.PushEnabled = load.GetBoolData("IntervalPushCfg.PushEnabled", ref category);
				pushConfig2.PushReturnId.Id = int.Parse(load.GetStringData("IntervalPushCfg.PushReturnID", ref category));
				pushConfig2.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("IntervalPushCfg.PushReturnSubnetID", ref category));
				dataConfigMsg.IntervalPushCFG = pushConfig2;
				DataPushConfiguration pushConfig3=new DataPushConfiguration();
				pushConfig3.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("PresencePushCFG.DataFormat", ref category), true);
				pushConfig3.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("PresencePushCFG.OutputPort", ref category), true);
				pushConfig3.PushEnabled = load.GetBoolData("PresencePushCFG.PushEnabled", ref category);
				pushConfig3.PushReturnId.Id = int.Parse(load.GetStringData("PresencePushCFG.PushReturnID", ref category));
				pushConfig3.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("PresencePushCFG.PushReturnSubnetID", ref category));
				dataConfigMsg.PresencePushCFG = pushConfig3;

				//LoopSeparation & LoopSize need to be word encoded feet & inches
				double loopSeparation = (double.Parse(load.GetStringData("LoopSeparation", ref category)));
				double loopSize = (double.Parse(load.GetStringData("LoopSize", ref category)));
				if (HDDriver.IsMetric || HDDriver.UseUKMeasurement) {
					dataConfigMsg.LoopSeparation = FormatForMsg(loopSeparation);
					dataConfigMsg.LoopSize = FormatForMsg(loopSize);
				}
				else {
					// The cast truncates, so an English value that holds a decimal part loses it.
					// For example, "11" becomes FormatForMsg(11, 0), which is 0x0B01.
					dataConfigMsg.LoopSeparation = FormatForMsg((int)loopSeparation, 0);
					dataConfigMsg.LoopSize = FormatForMsg((int)loopSize, 0);
				}
			}
			catch {
				return false;
			}
			if (dataConfigMsg.Communicate() && dataConfigMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes all port settings into a new 18-byte payload, then moves the PC's serial rate to
		/// match if the port it is connected through was changed.
		/// </summary>
		private bool RestoreUARTConfig(ref LoadSaveLog load, ref bool category) {
			UARTConfigurationMsg uartConfigMsg=new UARTConfigurationMsg(HDMsg.AccessType.Write);
			uartConfigMsg.RequestPacket.Payload.Data = new byte[18];
			// Default PC-side rate, used when the stored code is not between 3 and 7.
			SerialComm.Baud portRsB = SerialComm.Baud.BAUD_9600;
			SerialComm.Baud portRsC = SerialComm.Baud.BAUD_9600;
			try {
				int uart;
				int uart0;
				uartConfigMsg.RS232HWHandshake = int.Parse(load.GetStringData("RS232.HWHandshake", ref category));
				uartConfigMsg.UART1BaudRate = uart = int.Parse(load.GetStringData("RS232.BaudRate", ref category));
				uartConfigMsg.UART1TurnAroundTime = int.Parse(load.GetStringData("RS232.TurnAroundTime", ref category));

				uartConfigMsg.RS485Termination = int.Parse(load.GetStringData("RS485.Termination", ref category));
				uartConfigMsg.UART0BaudRate = uart0 = int.Parse(load.GetStringData("RS485.BaudRate", ref category));
				uartConfigMsg.UART0TurnAroundTime = int.Parse(load.GetStringData("RS485.TurnAroundTime", ref category));

				uartConfigMsg.ExpPort0HWHandshake = int.Parse(load.GetStringData("ExpansionPort0.HWHandshake", ref category));
				uartConfigMsg.ExpPort0Termination = int.Parse(load.GetStringData("ExpansionPort0.Termination", ref category));
				uartConfigMsg.UART2BaudRate = int.Parse(load.GetStringData("ExpansionPort0.BaudRate", ref category));
				uartConfigMsg.UART2TurnAroundTime = int.Parse(load.GetStringData("ExpansionPort0.TurnAroundTime", ref category));

				uartConfigMsg.ExpPort1HWHandshake = int.Parse(load.GetStringData("ExpansionPort1.HWHandshake", ref category));
				uartConfigMsg.ExpPort1Termination = int.Parse(load.GetStringData("ExpansionPort1.Termination", ref category));
				uartConfigMsg.UART3BaudRate = int.Parse(load.GetStringData("ExpansionPort1.BaudRate", ref category));
				uartConfigMsg.UART3TurnAroundTime = int.Parse(load.GetStringData("ExpansionPort1.TurnAroundTime", ref category));
				
				//ADJUST THE PC SIDE BAUDRATES IF NECESSARY
				switch (uart0) {
					case 3: portRsB = SerialComm.Baud.BAUD_115200; break;
					case 4: portRsB = SerialComm.Baud.BAUD_57600; break;
					case 5: portRsB = SerialComm.Baud.BAUD_38400; break;
					case 6: portRsB = SerialComm.Baud.BAUD_19200; break;
					case 7: portRsB = SerialComm.Baud.BAUD_9600; break;
				}
				switch (uart) {
					case 3: portRsC = SerialComm.Baud.BAUD_115200; break;
					case 4: portRsC = SerialComm.Baud.BAUD_57600; break;
					case 5: portRsC = SerialComm.Baud.BAUD_38400; break;
					case 6: portRsC = SerialComm.Baud.BAUD_19200; break;
					case 7: portRsC = SerialComm.Baud.BAUD_9600; break;
				}
			}
			catch {
				return false;
			}
			// The connected port's identity is asked before the configuration write, while the
			// link still runs at its current settings. If the query fails, id stays empty and the
			// PC rate is left alone.
			UARTIDMsg uartIdMsg=new UARTIDMsg();
			string id = "";
			if (uartIdMsg.Communicate()) {
				id = uartIdMsg.CurrentID;
			}

			if (uartConfigMsg.Communicate() && uartConfigMsg.ValidResponse) {
				// RS485 follows UART0's code and RS232 follows UART1's. The PC port is adjusted
				// only after a valid reply, and only when its rate differs.
				if (id == "RS485") {
					if (HDDriver._port.PortBaud != portRsB) {
						HDDriver.AdjustSerialBaudrate(portRsB);
					}
				}
				else if (id == "RS232") {
					if (HDDriver._port.PortBaud != portRsC) {
						HDDriver.AdjustSerialBaudrate(portRsC);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Caps the count sent to the sensor at the licensed maximum while still parsing every
		/// saved boundary. For example, 12 saved classes with a maximum of 8 send a count of 8 with
		/// 12 boundaries.
		/// </summary>
		private bool RestoreClassConfig(ref LoadSaveLog load, ref bool category) {
			ClassificationConfigMsg classConfigMsg=new ClassificationConfigMsg(HDMsg.AccessType.Write);
            try {
				int classCount = int.Parse(load.GetStringData("Classification.Count", ref category));
				classConfigMsg.BoundaryCount = classCount > License.Instance.MaxClassBinsAllowed ? License.Instance.MaxClassBinsAllowed : classCount;
				float[] boundaries = new float[classCount];
				for (int i = 0; i < boundaries.Length; i++) {
					boundaries[i] = float.Parse(load.GetStringData("Class" + i + ".UpperBound", ref category));
				}
				classConfigMsg.ClassificationBoundaries = boundaries;
			}
			catch {
				return false;
			}

            if (classConfigMsg.Communicate() && classConfigMsg.ValidResponse) {
				return true;
			}
            return false;
        }

		/// <summary>
		/// Any stored text other than "on" restores the state as OFF. The message sub-ID is forced
		/// to 0 before sending.
		/// </summary>
		private bool RestoreBroadcastOnOff(ref LoadSaveLog load, ref bool category) {
			BroadcastOnOffMsg broadcastOnOffMsg=new BroadcastOnOffMsg(HDMsg.AccessType.Write, false);
			try {
				string temp = load.GetStringData("BroadcastMsg.State", ref category);
				broadcastOnOffMsg.MsgState = BroadcastOnOffMsg.State.OFF;
				if (temp == "on") { broadcastOnOffMsg.MsgState = BroadcastOnOffMsg.State.ON; }
				broadcastOnOffMsg.RequestPacket.Payload.MsgSubID = 0x00;
			}
			catch {
				return false;
			}
			if (broadcastOnOffMsg.Communicate() && broadcastOnOffMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restores the single push enable flag. A missing or unparsable value returns false before
		/// sending.
		/// </summary>
		private bool RestorePushEnableDisable(ref LoadSaveLog load, ref bool category) {
			PushEnableDisableMsg pushEnableDisableMsg=new PushEnableDisableMsg(HDMsg.AccessType.Write);
			try {
				pushEnableDisableMsg.Enabled = load.GetBoolData("Push.Enabled", ref category);
			}
			catch {
				return false;
			}
			if (pushEnableDisableMsg.Communicate() && pushEnableDisableMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both protocol flags must parse before either is sent.
		/// </summary>
		private bool RestoreCommunicationProtocol(ref LoadSaveLog load, ref bool category) {
			CommunicationProtocolMsg commProtocolMsg=new CommunicationProtocolMsg(HDMsg.AccessType.Write);
			try {
				commProtocolMsg.RTMSProtocolEnabled = load.GetBoolData("RTMS.Protocol.Enabled", ref category);
				commProtocolMsg.SS105ProtocolEnabled = load.GetBoolData("SS105.Protocol.Enabled", ref category);
			}
			catch {
				return false;
			}
			if (commProtocolMsg.Communicate() && commProtocolMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The stored number is cast to a byte, so values above 255 wrap before RdrSetChannelByte
		/// receives them.
		/// </summary>
		private bool RestoreRadarChannel(ref LoadSaveLog load, ref bool category) {
			RadarChannelMsg radarChannelMsg=new RadarChannelMsg(HDMsg.AccessType.Write);
			try {
				radarChannelMsg.RdrSetChannelByte((byte)int.Parse(load.GetStringData("Radar.Channel", ref category)));
			}
			catch {
				return false;
			}
			if (radarChannelMsg.Communicate() && radarChannelMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		private bool RestoreRadarTuning(ref LoadSaveLog load, ref bool category) {
			RadarTuningMsg radarTuningMsg=new RadarTuningMsg(HDMsg.AccessType.Write);
			try {
				radarTuningMsg.ConfiguredLanes = _restorableLaneIndices.Count;
				RadarTuningParams[] dynamicTuningParams = new RadarTuningParams[_restorableLaneIndices.Count];
				for (int i = 0; i < _restorableLaneIndices.Count; i++) {
					dynamicTuningParams[i] = new RadarTuningParams();
					dynamicTuningParams[i].DefaultLoopSizeFactor = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DefaultLoopSizeFactor", ref category));
					dynamicTuningParams[i].MinGapMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".MinGapMultiplier", ref category));
					dynamicTuningParams[i].SpeedMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".SpeedMultiplier", ref category));
					dynamicTuningParams[i].ThresholdMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".ThresholdMultiplier", ref category));
					dynamicTuningParams[i].VolumeMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".VolumeMultiplier", ref category));
				}
				radarTuningMsg.TuningParams = dynamicTuningParams;
			}
			catch {
				return false;
			}
			if (radarTuningMsg.Communicate() && radarTuningMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses a new 2-byte payload before setting the mode, so only the mode comes from the file.
		/// </summary>
		private bool RestoreDAQConfig(ref LoadSaveLog load, ref bool category) {
			DAQConfigMsg daqConfigMsg=new DAQConfigMsg(HDMsg.AccessType.Write);
			try {
				daqConfigMsg.RequestPacket.Payload.Data = new byte[2];
				daqConfigMsg.ConfigMode = int.Parse(load.GetStringData("DAQ.ConfigMode", ref category));
			}
			catch {
				return false;
			}
			if (daqConfigMsg.Communicate() && daqConfigMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the saved bin count exceeds the license, the boundaries are sent as an empty array
		/// and BoundaryCount is left as constructed. The message is still sent, and its result
		/// decides success.
		/// </summary>
		private bool RestoreSpeedBinConfig(ref LoadSaveLog load, ref bool category) {
			AdvancedSpeedClassificationConfigMsg speedBinsMsg=new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.Write);
			try {
				int speedBinCount = int.Parse(load.GetStringData("SpeedBin.Count", ref category));
				if (speedBinCount > License.Instance.SpeedBinsAllowed) {
					//skip this config
					speedBinsMsg.SpeedBoundaries = new float[0];
				}
				else {
					speedBinsMsg.BoundaryCount = speedBinCount;
					float[] boundaries = new float[speedBinCount];
					for (int i = 0; i < speedBinCount; i++) {
						boundaries[i] = float.Parse(load.GetStringData("SpeedBin" + i + ".UpperBound", ref category));
					}
					speedBinsMsg.SpeedBoundaries = boundaries;
				}
			}
			catch {
				return false;
			}
			if (speedBinsMsg.Communicate() && speedBinsMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Without the direction-bin license this step reports success and sends nothing. Otherwise
		/// it restores only the enable flag.
		/// </summary>
		private bool RestoreDirectionBinConfig(ref LoadSaveLog load, ref bool category) {
			DirectionClassificationConfigMsg dirBinMsg=new DirectionClassificationConfigMsg(HDMsg.AccessType.Write);
            if (!License.Instance.DirectionBinsAllowed) {
                return true;
            }
            try {
				dirBinMsg.Enabled = load.GetBoolData("DirectionBins.Enabled", ref category);
			}
			catch {
				return false;
			}
			if (dirBinMsg.Communicate() && dirBinMsg.ValidResponse) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds _restorableLaneIndices as 0 to Lanes.Count-1, then removes lanes outside the
		/// licensed beam area and trims active lanes beyond the licensed count.
		/// </summary>
		private void LanePrep(ref LoadSaveLog load, ref bool category) {
			_restorableLaneIndices.Clear();
			// This is the saved active count. Lanes dropped by the beam check are not subtracted
			// from it, so the trimming below compares the original count with the license.
			int numActive = int.Parse(load.GetStringData("Lanes.Active", ref category));
			int numLanes = int.Parse(load.GetStringData("Lanes.Count", ref category));
			for (int i = 0; i < numLanes; i++) {
				_restorableLaneIndices.Add(i);
			}
			// Without the full-beamwidth license, the sensor's beam offset sets the allowed
			// window. If the read fails, the window is offset 0 with width 250.
			if (!License.Instance.FullBeamwidthAllowed) {
				LimitBeamAreaReadMsg limitBeamAreaReadMsg=new LimitBeamAreaReadMsg();
				int offset = 0;
				int width = 250;
				if (limitBeamAreaReadMsg.Communicate()) {
					offset = (int)limitBeamAreaReadMsg.BeamOffset;
					width = CalculateBeamWidth(offset);
				}
				// Walks from the last lane down, so each RemoveAt(i) hits lane i while the list
				// still holds 0 to n-1 at those positions.
				for (int i = (numLanes - 1); i >= 0; i--) {
					double near = double.Parse(load.GetStringData("Lane" + i + ".NearRange", ref category));
					// The cast applies to the range sum before the integer halving. For near 20.5
					// and far 31.0 the sum 51.5 becomes 51, and the center is 25.
					int center = (int)(double.Parse(load.GetStringData("Lane" + i + ".FarRange", ref category)) + near) / 2;
					if (center < offset || center > (offset + width)) {
						_restorableLaneIndices.RemoveAt(i);
					}
				}
			}
			// Removes active lanes from the end of the kept list until the active count is within
			// the license. Inactive lanes are never removed here.
			for (int i = (_restorableLaneIndices.Count - 1); i >= 0; i--) {
				if (numActive <= License.Instance.MaxLanesAllowed) {
					break;
				}
				int index = _restorableLaneIndices[i];
				string state = load.GetStringData("Lane" + index + ".State", ref category);
				if (int.Parse(state) == (int)(LaneState.ACTIVE)) {
					_restorableLaneIndices.RemoveAt(i);
					numActive--;
				}
			}
		}

		/// <summary>
		/// Renumbers default-named active or off lanes as LANE_01, LANE_02 and so on, using the
		/// shared counter. Excluded lanes get the localized "EXCLUDED" name whatever they were
		/// called, and ERROR lanes keep their name.
		/// </summary>
		public void RenameDefaultLaneNames(ref string name, ref int index, int state) {
			LaneState laneState = LaneState.ERROR;
			switch (state) {
				case 0: laneState = LaneState.ACTIVE; break;
				case 1: laneState = LaneState.OFF; break;
				case 2: laneState = LaneState.EXCLUDED; break;
				default: laneState = LaneState.ERROR; break;
			}
			if (IsDefaultName(name)) {
				if (laneState == LaneState.ACTIVE || laneState == LaneState.OFF) {
					index++;
					string newLaneName = "LANE_";
					// Pads to two digits below 10. A counter of 0 becomes "LANE_01", and a counter
					// of 9 becomes "LANE_10".
					if (index < 10) {
						newLaneName += "0";
					}
					newLaneName += (index);
					name = newLaneName;
					return;
				}
			}
			if (laneState == LaneState.EXCLUDED) {
				name = SSMHDStrings.STR("EXCLUDED");
			}
		}

		/// <summary>
		/// Packs whole feet into the high byte and inches as 1/256ths into the low byte, adding 1
		/// after scaling. For example, 6 feet 0 inches gives 0x0601, which FormatFeet reads back as
		/// "6".
		/// </summary>
		public int FormatForMsg(int feet, int inches) {
			return (feet << 8) + (int)((inches * 256.0 / 12.0) + 1);
		}

		/// <summary>
		/// Packs the whole meters into the high byte and rounds the fraction to 1/256ths in the low
		/// byte. For example, 3.5 gives 3 shifted left by 8, plus 128, which is 0x0380.
		/// </summary>
		private int FormatForMsg(double meters) {
            int m = (int)meters;
            int r = (int)((meters - m) * 256 + 0.5);
            m <<= 8;
            m += r;
			return m;
		}

		/// <summary>
		/// A name counts as default when it appears anywhere inside the concatenated list, matched
		/// by substring. An empty name also matches, because IndexOf of an empty string returns 0,
		/// and a null name throws.
		/// </summary>
		public bool IsDefaultName(string name) {
			string defNames="NO_NAMESDEFAULTDDEFAULTLANE_01\0LANE_02\0LANE_03\0LANE_04\0LANE_05\0LANE_06\0LANE_07\0LANE_08\0LANE_09\0LANE_10\0LANE_11\0LANE_12\0LANE_13\0LANE_14\0LANE_15\0LANE_16\0LANE_17\0LANE_18\0LANE_19\0LANE_20\0LANE_21\0LANE_22\0LANE_??\0";
			if (defNames.IndexOf(name) < 0 && defNames != "") {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Derives the beam width from the offset, with a floor of 50, and clips it so offset plus
		/// width never exceeds 250. For example, offset 10 gives 83, offset 0 gives 50, and offset
		/// 30 gives 271, clipped to 220.
		/// </summary>
		public static int CalculateBeamWidth(int offset) {
			int width = (int)(offset * 9.429 - 11.1429);
			if (width < 50) { width = 50; }
			if ((width + offset) > 250) {
				width = 250 - offset;
			}
			return width;
		}

		/// <summary>
		/// Sends the reboot without checking the result, then sets the message's ChangeComm values
		/// to the address captured in RestoreIDConfig. Before that method has run, both are 0.
		/// </summary>
		public void RebootSensor() {
			RebootSensorMsg rebootSensorMsg=new RebootSensorMsg();
			rebootSensorMsg.Communicate();
			rebootSensorMsg.ChangeCommSubnet = (int)_changeSubnet;
			rebootSensorMsg.ChangeCommID = _changeSensorID;
		}

		#endregion RESTORE
	}
}
