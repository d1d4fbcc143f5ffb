using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDCommunication;
using WxCommunication;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace SSMHD.Tests
{
	/// <summary>
	/// The TCP and serial links, sensor search, firmware upgrade and bulk upgrade file, against the
	/// sensor stand-in (stubs/SensorStandIn) run in this process on 127.0.0.1.
	/// </summary>
	public class LinkTests : IDisposable
	{
		private const uint HKCU = BaseRegistry.HKEY_CURRENT_USER;
		private const string CommKey = @"Software\OBDELIN\SSMCE\COMM";
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "link-" + Guid.NewGuid().ToString("N"));
		private HDSimulator _sensor;
		private TcpListener _listener;
		private Thread _standIn;
		private Process _socat;
		private BaseForm _host;
		private CommJob _job;

		public LinkTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			HDDriver.CommandLineUpdate = false;
			// Stops the job's link monitor before its window goes.
			if (_job != null && _job.ConnectionInfo._status != CommStatus.disconnected)
				_job.Disconnect();
			HDDriver.Close();
			if (_host != null)
				_host.Dispose();
			if (_socat != null)
			{
				_socat.Kill();
				_socat.WaitForExit();
			}
			if (_listener != null)
			{
				_listener.Stop();
				_standIn.Join(5000);
				_sensor.Stop();
			}
			Directory.Delete(_dir, true);
		}

		/// <summary>A new sensor (serial VSLINK01) behind the stand-in; a CommJob set to reach it over TCP.</summary>
		private CommJob StandInAndJob()
		{
			string sim = Path.Combine(_dir, "standin.sim");
			File.WriteAllLines(sim, new[] { "HD Virtual Sensor", "20150309", "", "42", "7", "Diagnostic", "0", "50", "false", "serial=VSLINK01" });
			_sensor = new HDSimulator(sim, 0, 0);
			Assert.Equal(1, _sensor.Start());
			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();
			_standIn = new Thread(() => SensorStandIn.Program.Listen(_listener, _sensor)) { IsBackground = true };
			_standIn.Start();

			BaseRegistry reg = new BaseRegistry(true);
			reg.SetString(HKCU, CommKey, "ConnectionType", "Internet");
			reg.SetString(HKCU, CommKey, "SensorConfig", "Isolated");
			reg.SetString(HKCU, CommKey + @"\Network", "IPAddress", "127.0.0.1");
			reg.SetString(HKCU, CommKey + @"\Network", "PortNumber", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
			Form none = null;
			_host = new BaseForm(ref none, new Point(0, 0), false, false, false);
			_host.Show();
			Form parent = _host;
			_job = new CommJob(ref parent);
			return _job;
		}

		/// <summary>
		/// Connects with the stored settings and waits until the connect handler (version check
		/// included) has run to its end; tick runs every 100 ms, also inside modal dialogs.
		/// </summary>
		private static void Connect(CommJob job, EventHandler tick)
		{
			bool done = false;
			job.ConnectStatusChange += state => done |= state != CommStatus.connecting;
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += tick;
				timer.Start();
				job.Connect(new Point(1, 1), true);
				DateTime end = DateTime.Now.AddSeconds(90);
				while (!done && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
			}
		}

		[Fact]
		public void TcpConnectReachesConnectedAndReadsTheSerialNumber()
		{
			CommJob job = StandInAndJob();
			bool upgradeOffered = false;
			// The new sensor's firmware is older than the program's: decline the upgrade.
			Connect(job, (sender, e) =>
			{
				foreach (VersionControlForm form in Application.OpenForms.OfType<VersionControlForm>().ToList())
				{
					upgradeOffered = form.Status == VersionControlForm.CompatibilityStatus.updateAvailable;
					form.Close();
				}
			});

			Assert.Equal(CommStatus.connected, job.ConnectionInfo._status);
			Assert.True(upgradeOffered);
			Assert.Equal("007/00042", job.ConnectionInfo._deviceId);
			GeneralConfigurationMsg config = new GeneralConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(config.Communicate());
			Assert.StartsWith("VSLINK01", config.SerialNumber);
		}

		[Fact]
		public void SevenCharacterPasswordIsSetOverTcpAndOnlyItLogsIn()
		{
			CommJob job = StandInAndJob();
			Connect(job, (sender, e) => Application.OpenForms.OfType<VersionControlForm>().ToList().ForEach(form => form.Close()));
			// as the connect menu's password key turns protection on; 7 characters make an 11-byte payload
			PasswordEnableDisableMsg enable = new PasswordEnableDisableMsg(HDMsg.AccessType.Reset, false);
			enable.PasswordEnabled = true;
			enable.Password = "tr4ffic";
			Assert.True(enable.Communicate());

			Assert.False(new SensorLoginMsg(HDMsg.AccessType.Reset, true, "tr4ffix").Communicate());
			Assert.True(new SensorLoginMsg(HDMsg.AccessType.Reset, true, "tr4ffic").Communicate());
		}

		private static void Click(Control button)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void SensorSearchSearchesThePortTypedInTheConnectMenu()
		{
			CommJob job = StandInAndJob();
			// The connect menu shows the stand-in's port; the stored settings name a port where
			// nothing listens.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			new BaseRegistry(true).SetString(HKCU, CommKey + @"\Network", "PortNumber", ((IPEndPoint)closed.LocalEndpoint).Port.ToString());
			closed.Stop();
			typeof(CommJob).GetMethod("RetrieveSettingsFromRegistry", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(job, null);

			// Presses Search, and Cancel once the search has ended, keeping the sensors listed.
			string[] found = null;
			bool searched = false;
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (PopupForm popup in Application.OpenForms.OfType<PopupForm>().Where(p => p.Popup is AutoDiscoveryDlg).ToList())
					{
						Control search = popup.Popup.Controls.Cast<Control>().First(c => c.Text == "Search");
						if (!searched)
							Click(search);
						else if (search.Enabled && found == null)
						{
							found = popup.Popup.Controls.OfType<ListBox>().First().Items.Cast<string>().ToArray();
							Click(popup.Popup.Controls.Cast<Control>().First(c => c.Text == "Cancel"));
						}
						searched = true;
					}
				};
				timer.Start();
				typeof(CommJob).GetMethod("SensorSearch", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(job, null);
			}
			Assert.Equal(new[] { "007/00042" }, found);
		}

		[Fact]
		public void SerialConnectThroughAPseudoTerminalReadsTheSerialNumber()
		{
			StandInAndJob();
			// socat joins a pseudo-terminal to the stand-in. The port is opened as the serial connect
			// opens each port it tries (CommJob's search would walk every port the system lists).
			string tty = Path.Combine(_dir, "tty");
			_socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " tcp:127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port) { UseShellExecute = false });
			for (DateTime end = DateTime.Now.AddSeconds(10); !File.Exists(tty) && DateTime.Now < end; )
				Thread.Sleep(50);
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.serial);
			settings._portName = "//./" + tty;
			// an isolated sensor, legacy until its versions are read, as CommJob connects
			HDDriver.DestNet = 0xff;
			HDDriver.DestID = 0xffff;
			HDDriver.IsLegacy = true;
			Assert.True(HDDriver.Open(settings));

			GeneralConfigurationMsg config = new GeneralConfigurationMsg(HDMsg.AccessType.read);
			Assert.True(config.Communicate());
			Assert.StartsWith("VSLINK01", config.SerialNumber);
		}

		[Fact]
		public void FirmwareUpgradeInstallsThePlaceholderVersions()
		{
			CommJob job = StandInAndJob();
			string result = null;
			job.UpdateFinished = r => result = r;
			// The command line path installs without asking.
			HDDriver.CommandLineUpdate = true;
			Connect(job, (sender, e) => { });

			Assert.Equal("Success", result);
			VersionInformationMsg version = new VersionInformationMsg();
			Assert.True(version.Communicate());
			Assert.Equal(new[] { "13013150", "04000100", "00000200", "00001000" },
				new[] { version.DSPCodeRev, version.AlgorithmRev, version.FPGAVersion, version.FPAAVersion });
		}

		/// <summary>Sends one upload chunk as BaseUpgradeMsg does.</summary>
		private class Chunk : BaseUpgradeMsg
		{
			public Chunk(byte sub, byte[] data)
			{
				RequestPacket.Payload = new Z1Payload(PacketMode.request, 0x92, sub, (byte)AccessType.write, data);
			}
		}

		[Fact]
		public void UploadWithABadImageCrcIsRefusedAndKeepsTheVersion()
		{
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
			settings._portName = Path.Combine(_dir, "virtual.sim");
			Assert.True(HDDriver.Open(settings));
			VersionInformationMsg before = new VersionInformationMsg();
			Assert.True(before.Communicate());

			byte[] image = new byte[244];
			image[3] = 0x10;		// revision word 00000010, then a CRC32 trailer that does not match
			Assert.True(new Chunk(0, image.Take(240).ToArray()).Communicate());
			Chunk last = new Chunk(2, image.Skip(240).ToArray());
			Assert.False(last.Communicate());
			Assert.Equal(CommErrors.UPGRADE_CRC_ERROR, last.MessageResult);
			// The refused image is dropped: a further chunk has no upload to join.
			Chunk again = new Chunk(1, new byte[4]);
			Assert.False(again.Communicate());
			Assert.Equal(CommErrors.UPGRADE_NOT_STARTED_ERROR, again.MessageResult);

			VersionInformationMsg after = new VersionInformationMsg();
			Assert.True(after.Communicate());
			Assert.Equal(before.FPAAVersion, after.FPAAVersion);
		}

		[Fact]
		public void BulkUpgradeFileIsReadIntoItsSensorsInTurn()
		{
			string file = Path.Combine(_dir, "sensors.txt");
			File.WriteAllLines(file, new[] { "# sensors to upgrade", "", "Internet Isolated null 127.0.0.1 10001", "Serial null 007/00042 COM4 9600" });
			BulkUpgrade bulk = new BulkUpgrade(file);
			BaseRegistry reg = new BaseRegistry(true);

			Assert.True(bulk.startUpgrades());
			Assert.Equal("Internet", reg.GetString(HKCU, CommKey, "ConnectionType"));
			Assert.Equal("10001", reg.GetString(HKCU, CommKey + @"\Network", "PortNumber"));
			Assert.False(bulk.finishedUpgrades());
			bulk.nextUpgrade();
			Assert.Equal("Serial", reg.GetString(HKCU, CommKey, "ConnectionType"));
			Assert.Equal("007/00042", reg.GetString(HKCU, CommKey, "DeviceID"));
			Assert.Equal("9600 bps", reg.GetString(HKCU, CommKey + @"\Serial", "Baud"));
			Assert.True(bulk.finishedUpgrades());
			Assert.False(new BulkUpgrade(Path.Combine(_dir, "missing.txt")).startUpgrades());
		}
	}
}
