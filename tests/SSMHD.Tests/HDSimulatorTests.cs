/*
 * Talks to the virtual sensor through HDDriver.Open with virtual settings whose port name is a
 * temp .sim path, then exchanges protocol messages with it. The tests cover settings that survive
 * a close and reopen, refused requests that come back as error codes, a file refused by its
 * header, events decoded with the sensor's units, and interval storage. Reading the units sets
 * static HDDriver flags, so Dispose resets them along with closing the driver and deleting the
 * file.
 */
using System;
using System.IO;
using System.Threading;
using HDProtocol;
using WxCommunication;
using Xunit;

namespace SSMHD.Tests
{
	/// <summary>The virtual sensor, reached as the program reaches it: HDDriver.Open with virtual settings.</summary>
	[Collection("HDDriver")]
	public class HDSimulatorTests : IDisposable
	{
		/// <summary>
		/// The first test opens this path without writing it first, and the settings it writes are
		/// found again on reopen.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), "sim" + Guid.NewGuid().ToString("N") + ".sim");

		private bool Open()
		{
			// Set before every Open, including the reopen, so each test uses the same message set.
			HDDriver.IsLegacy = true;
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
			settings._portName = _file;
			return HDDriver.Open(settings);
		}

		public void Dispose()
		{
			HDDriver.Close();
			// These static flags follow the units last read and would carry into later tests.
			HDDriver.IsMetric = HDDriver.UseUKMeasurement = false;
			File.Delete(_file);
		}

		[Fact]
		public void SettingsWrittenAreReadBackAfterCloseAndReopen()
		{
			Assert.True(Open());
			GeneralConfigurationMsg read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(read.Communicate());
			GeneralConfigurationMsg write = new GeneralConfigurationMsg(HDMsg.AccessType.write);
			// Orientation, location and serial number are copied from the read, so only the
			// description and units change.
			write.Orientation = read.Orientation;
			write.Location = read.Location;
			write.SerialNumber = read.SerialNumber;
			write.Description = "North ramp";
			write.Units = 1;
			Assert.True(write.Communicate());
			DataConfigurationMsg data = new DataConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(data.Communicate());
			Assert.Equal(60, data.DataInterval);
			DataConfigurationMsg dataWrite = new DataConfigurationMsg(HDMsg.AccessType.write);
			// The whole read payload is cloned into the request, so every other data field keeps
			// its value and only the interval changes. The clone leaves the read message's buffer
			// untouched.
			dataWrite.RequestPacket.Payload.Data = (byte[])data.ResponsePacket.Payload.Data.Clone();
			dataWrite.DataInterval = 30;
			Assert.True(dataWrite.Communicate());
			ApproachInformationMsg approachWrite = new ApproachInformationMsg(HDMsg.AccessType.write);
			approachWrite.Approaches = new[] { new ApproachInformation { Description = "North", Direction = 'L', Lanes = new[] { 0 } } };
			approachWrite.NumConfiguredApproaches = 1;
			Assert.True(approachWrite.Communicate());
			// Closing and reopening reads everything back from the file, not from memory.
			HDDriver.Close();

			Assert.True(Open());
			read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(read.Communicate());
			Assert.Equal("North ramp", read.Description);
			Assert.Equal(1, read.Units);
			// Units 1, written above, makes the driver switch to metric when it reads the
			// configuration.
			Assert.True(HDDriver.IsMetric);
			data = new DataConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(data.Communicate());
			Assert.Equal(30, data.DataInterval);
			ApproachInformationMsg approaches = new ApproachInformationMsg(HDMsg.AccessType.read);
			Assert.True(approaches.Communicate());
			Assert.Equal('L', approaches.Approaches[0].Direction);
		}

		[Fact]
		public void RefusalsComeBackAsErrorReplies()
		{
			Assert.True(Open());
			// the licence record grants nothing and licence writes are refused
			LicensedFeaturesReadMsg licence = new LicensedFeaturesReadMsg();
			Assert.True(licence.Communicate());
			Assert.Equal(0, licence.LicensedLanes);
			LicensedSensorFeaturesWriteMsg licenceWrite = new LicensedSensorFeaturesWriteMsg();
			licenceWrite.LicenseData = new byte[64];
			// Licence data is refused with a serial number mismatch, reported both as the message
			// result and as the last error.
			Assert.False(licenceWrite.Communicate());
			Assert.Equal(CommErrors.LICENSING_SERIAL_NUM_MISMATCH, licenceWrite.MessageResult);
			Assert.Equal(CommErrors.LICENSING_SERIAL_NUM_MISMATCH, licenceWrite.LastError);

			// a wrong password does not log in
			PasswordEnableDisableMsg enable = new PasswordEnableDisableMsg(HDMsg.AccessType.write, true);
			// Turning the password on with "secret" makes the logins below check it.
			enable.Password = "secret";
			Assert.True(enable.Communicate());
			Assert.False(new SensorLoginMsg(HDMsg.AccessType.write, true, "guess!").Communicate());
			Assert.True(new SensorLoginMsg(HDMsg.AccessType.write, true, "secret").Communicate());

			// a message to another sensor's address
			VersionInformationMsg other = new VersionInformationMsg();
			// Net 9 and ID 4321 are not the sensor's address from the file, so the simulator
			// answers with a wrong-ID error.
			other.RequestPacket.Header.DestNet = 9;
			other.RequestPacket.Header.DestID = 4321;
			Assert.False(other.Communicate());
			Assert.Equal(CommErrors.HD_SIMULATE_WRONGID, other.LastError);
		}

		[Fact]
		public void FileWithWrongFirstLineIsRefused()
		{
			File.WriteAllLines(_file, new[] { "Some other file", "20150309", "", "1", "1", "Diagnostic", "0", "50", "false" });
			Assert.False(Open());
			// The refusal is logged in the driver's error log, not only returned as false.
			Assert.Equal(CommErrors.HD_SIMULATE_INVALIDFILE, HDDriver.Errors.LastError);
		}

		[Fact]
		public void EventsAreDecodedFromTheEncodedForm()
		{
			// The seventh line is 2 and the eighth 55, which the asserts below read back as the
			// vehicle speed.
			File.WriteAllLines(_file, new[] { "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "2", "55", "false" });
			Assert.True(Open());
			Assert.True(new GeneralConfigurationMsg(HDMsg.AccessType.read).Communicate());	// takes the sensor's units, as the program does
			GetEventsMsg events = new GetEventsMsg();
			// Polls at most 50 times, 100 ms apart, about 5 s, until a read succeeds with a valid
			// event.
			for (int i = 0; i < 50 && !(events.Communicate() && events.ValidEvent); i++)
				Thread.Sleep(100);
			Assert.True(events.ValidEvent);
			Assert.Equal(55, events.Velocity);
			Assert.True(events.ValidSpeed);
			// The range is checked against the centre of the lane the event reports, indexed 0 to
			// 3.
			Assert.Equal(new[] { 26, 38, 54, 66 }[events.Lane], events.Range);		// lane centres of a new sensor (ft)
			Assert.Equal(events.Lane >= 2, events.IsDirectionNegative);		// lanes 3 and 4 are left lanes
			Assert.Equal(18, events.Length);
		}

		[Fact]
		public void StoredIntervalsFollowTheEpochAndAreCleared()
		{
			DateTime epoch = DateTime.UtcNow.AddMinutes(-10);
			// Removes the sub-second ticks. For example, 12:00:00.4567 becomes 12:00:00.
			epoch = epoch.AddTicks(-(epoch.Ticks % TimeSpan.TicksPerSecond));
			File.WriteAllLines(_file, new[] { "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "1", "50", "false",
				"epoch=" + epoch.Ticks, "m768=FF003C01" + new string('0', 44) });
			Assert.True(Open());
			GetIntervalStorageMsg storage = new GetIntervalStorageMsg();
			Assert.True(storage.Communicate());
			// Ten minutes since the epoch fill ten records, so ten fewer are free.
			Assert.Equal(storage.Capacity - 10, storage.Available);
			StoredIndexIntervalDataMsg records = new StoredIndexIntervalDataMsg();
			// Index 9 is the tenth record. It holds four entries, the last for lane 3.
			Assert.True(records.Communicate(9));
			Assert.Equal(4, records.Data.Count);
			StoredIndexIntervalData last = (StoredIndexIntervalData)records.Data[3];
			Assert.Equal(3, last.LaneOrApproachNum);
			Assert.Equal(15, last.Volume);		// 900 vehicles an hour in 60 s
			// The record at index 9 is stamped 9 minutes after the epoch, in local time.
			Assert.Equal(epoch.AddMinutes(9).ToLocalTime().Minute, last.Timestamp.Minute);
			// Index 10 has not been filled yet, so reading it fails.
			Assert.False(records.Communicate(10));

			Assert.True(new ClearStoredIntervalDataMsg().Communicate());
			Assert.True(storage.Communicate());
			// Clearing frees the whole capacity again.
			Assert.Equal(storage.Capacity, storage.Available);
		}
	}
}
