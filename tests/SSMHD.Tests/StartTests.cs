/*
 * Starts the home window in two ways: through its private Main with command-line arguments, and by
 * direct construction. Each test then pumps messages so that timers and queued calls run. xUnit
 * makes a new instance per test, so each test gets a fresh temporary simulation file, and Dispose
 * closes HDDriver and deletes the file. Private members such as Main, _timer, _zoomToolRect, and
 * the mouse and menu handlers are reached by reflection. Results are read from the registry keys
 * under the current user that Main writes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDCommunication;
using SSMHDJobs;
using Xunit;

namespace SSMHD.Tests
{
	/// <summary>
	/// The program's start: Main's command line, the home window's tiles and PortalKeeper.
	/// </summary>
	public class StartTests : IDisposable
	{
		private const uint HKCU = BaseRegistry.HKEY_CURRENT_USER;
		private const string CommKey = @"Software\OBDELIN\SSMCE\COMM";
		private const string SimKey = @"Software\OBDELIN\SSMCE\Simulator";
		private readonly string _sim = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".sim");
		private readonly BaseRegistry _reg = new BaseRegistry(true);

		public StartTests()
		{
			File.WriteAllLines(_sim, new[] { "HD Virtual Sensor", "20150309", "test", "42", "7", "Diagnostic", "1", "50", "false" });
		}

		public void Dispose()
		{
			HDDriver.Close();
			File.Delete(_sim);
		}

		/// <summary>
		/// Runs the message loop in 20 ms steps for the given time, so window timers, BeginInvoke
		/// calls and connection work run on the test thread.
		/// </summary>
		private static void Pump(int ms)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>Runs Main with args and closes the home window as soon as it shows.</summary>
		private static void RunMain(params string[] args)
		{
			HomepageForm home = null;
			double zoom = BaseGlobals.ZoomFactor;	// Main applies the stored zoom; later tests expect theirs
			using (Timer timer = new Timer { Interval = 300 })
			{
				// Main blocks in its message loop. This timer ticks inside that loop every 300 ms,
				// and once it finds the home window it closes it so Main returns.
				timer.Tick += (s, e) => { home = Application.OpenForms.OfType<HomepageForm>().FirstOrDefault(); if (home != null) home.Close(); };
				timer.Start();
				typeof(HomepageForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
			}
			// The closed window's own timer would go on to the command-line connect.
			((Timer) typeof(HomepageForm).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home)).Dispose();
			BaseGlobals.ZoomFactor = zoom;
		}

		[Fact]
		public void MainWritesTheCommandLineToTheRegistryAndNullKeepsAValue()
		{
			// These preset values show that a "null" argument leaves a stored setting alone, as
			// SensorConfig stays UseID.
			_reg.SetString(HKCU, CommKey, "SensorConfig", "UseID");
			_reg.SetString(HKCU, SimKey, "Diagnostic", "false");
			// The first argument picks the connection type, and the others are read by their
			// position for that type. The test expects TrafficSpeed to read 50 after the
			// non-numeric "fast".
			RunMain("Simulator", "null", "007/00042", _sim, "null", "12", "fast", "true");
			Assert.Equal("Simulator", _reg.GetString(HKCU, CommKey, "ConnectionType"));
			Assert.Equal("UseID", _reg.GetString(HKCU, CommKey, "SensorConfig"));
			Assert.Equal("007/00042", _reg.GetString(HKCU, CommKey, "DeviceID"));
			Assert.Equal(_sim, _reg.GetString(HKCU, SimKey, "RecentSimulation"));
			Assert.Equal("false", _reg.GetString(HKCU, SimKey, "Diagnostic"));
			Assert.Equal(12, _reg.GetInt(HKCU, SimKey, "TrafficFlow"));
			Assert.Equal(50, _reg.GetInt(HKCU, SimKey, "TrafficSpeed"));

			RunMain("Serial", "Isolated", "null", "COM3", "9600", "250");
			Assert.Equal("COM3", _reg.GetString(HKCU, CommKey + @"\Serial", "Port"));
			// The baud argument is stored with " bps" appended, so 9600 becomes "9600 bps".
			Assert.Equal("9600 bps", _reg.GetString(HKCU, CommKey + @"\Serial", "Baud"));
			Assert.Equal("250", _reg.GetString(HKCU, CommKey + @"\Serial", "AddedDelaySerial"));

			RunMain("Internet", "null", "null", "127.0.0.1", "10002", "400");
			Assert.Equal("Internet", _reg.GetString(HKCU, CommKey, "ConnectionType"));
			Assert.Equal("10002", _reg.GetString(HKCU, CommKey + @"\Network", "PortNumber"));
			Assert.Equal("400", _reg.GetString(HKCU, CommKey + @"\Network", "AddedDelayNetwork"));
		}

		[Fact]
		public void ConnectedHomeWindowEnablesItsTilesAndPortalKeeperKeepsOneJobOpen()
		{
			// The registry settings must be in place before the home window is built, so that it
			// starts on the simulator with the temporary file.
			_reg.SetString(HKCU, CommKey, "ConnectionType", "Simulator");
			_reg.SetString(HKCU, SimKey, "RecentSimulation", _sim);
			Form none = null;
			HomepageForm home = new HomepageForm(ref none, new Point(0, 0), false, false, false);
			home.Show();
			// Three seconds of pumping lets the window finish starting. Before any connection, the
			// settings tile is disabled.
			Pump(3000);
			Assert.False(home.Controls.OfType<SettingsPanel>().Single().Enabled);

			// The connection status is kept statically on CommJob. Pumping for 200 ms gives the
			// simulator time to connect and the tiles time to enable.
			home._commJob.Connect(home.ActualLocation, false);
			Pump(200);
			Assert.Equal(CommStatus.connected, CommJob._connectionInfo._status);
			Assert.True(home.Controls.OfType<SettingsPanel>().Single().Enabled);
			Assert.True(home.Controls.OfType<LanesPanel>().Single().Enabled);
			Assert.True(home.Controls.OfType<DataPanel>().Single().Enabled);
			Assert.True(home.Controls.OfType<ToolsPanel>().Single().Enabled);

			Form parent = home;
			PortalKeeper keeper = new PortalKeeper(ref parent);
			keeper.EnterPortal("Settings");
			Assert.Single(Application.OpenForms.OfType<SettingsForm>());
			// Entering a second portal closes the first, so only PowerForm stays open.
			keeper.EnterPortal("Portal9");
			Assert.Single(Application.OpenForms.OfType<PowerForm>());
			Assert.Empty(Application.OpenForms.OfType<SettingsForm>());
			keeper.CloseOpenPortals(null, null);

			home._commJob.Disconnect();
			home.Dispose();
		}

		[Fact]
		public void PressAndReleaseOnTheZoomControlsEdgeKeepsTheZoom()
		{
			Form none = null;
			HomepageForm home = new HomepageForm(ref none, new Point(0, 0), false, false, false);
			home.Show();
			Pump(3000);
			double zoom = BaseGlobals.ZoomFactor;
			Rectangle zoomTool = (Rectangle) typeof(HomepageForm).GetField("_zoomToolRect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home);
			// The press and release fall one pixel inside the zoom control's left edge, at half
			// its height.
			MouseEventArgs edge = new MouseEventArgs(MouseButtons.Left, 1, zoomTool.X + 1, zoomTool.Y + zoomTool.Height / 2, 0);
			typeof(HomepageForm).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(home, new object[] { edge });
			typeof(HomepageForm).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(home, new object[] { edge });
			Assert.Equal(zoom, BaseGlobals.ZoomFactor);
			home.Dispose();
		}

		[Fact]
		public void BuildVersionClosesFromItsTitleBarX()
		{
			Form none = null;
			HomepageForm home = new HomepageForm(ref none, new Point(0, 0), false, false, false);
			home.Show();
			Pump(3000);
			int ticks = 0;
			bool closedByX = false;
			using (Timer timer = new Timer { Interval = 300 })
			{
				timer.Tick += (s, e) =>
				{
					PopupForm popup = Application.OpenForms.OfType<PopupForm>().FirstOrDefault();
					if (popup == null)
						return;
					BaseDlgBox dlg = (BaseDlgBox) popup.Popup;
					if (ticks++ == 0)
					{
						// The popup gets a press 4 pixels in from the dialog's top-right corner,
						// and closedByX records whether that press alone hid or disposed it.
						typeof(BaseDlgBox).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
							.Invoke(dlg, new object[] { new MouseEventArgs(MouseButtons.Left, 1, dlg.Width - 4, 4, 0) });
						closedByX = popup.IsDisposed || !popup.Visible;
					}
					else
						popup.Close();	// a dialog without its X would keep the home window locked
				};
				timer.Start();
				// The handler does not return until its popup closes, so the timer above does the
				// pressing while the test waits here.
				typeof(HomepageForm).GetMethod("ContextMenuItem2Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(home, new object[] { null, EventArgs.Empty });
			}
			Assert.True(closedByX);
			Assert.Empty(Application.OpenForms.OfType<PopupForm>());
			home.Dispose();
		}
	}
}
