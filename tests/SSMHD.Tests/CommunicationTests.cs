/*
 * Runs CommJob's connect, password check and disconnect against a virtual sensor file, plus the
 * address book's export and import and LoadSaveLog's save and load. Each test gets its own temp
 * folder, writes a sensor file there, and names it in the current-user registry before building a
 * CommJob on a shown BaseForm. Connect opens modal windows, so a 100 ms WinForms timer from Answer
 * answers them while they run. It records message box texts in _messages and password popups in
 * _prompts, and gives _fileName to file dialogs. Dispose disposes the window, closes the static
 * HDDriver and deletes the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDCommunication;
using Xunit;

namespace SSMHD.Tests
{
	/// <summary>
	/// Connect, password check and address book of SSMHDCommunication, run as HomepageForm joins them: a CommJob
	/// on a shown window, settings from the registry, the virtual sensor behind the driver.
	/// </summary>
	[Collection( "VirtualSensor" )]
	public class CommunicationTests : IDisposable
	{
		private const uint HKCU = BaseRegistry.HKEY_CURRENT_USER;
		/// <summary>
		/// Connection type and simulator file are read by the job from these keys; NewJob writes
		/// both before the job is built.
		/// </summary>
		private const string CommKey = @"Software\OBDELIN\SSMCE\COMM";
		private const string SimKey = @"Software\OBDELIN\SSMCE\Simulator";
		private const string BooksKey = @"Software\OBDELIN\SSMCE\AddressBooks";
		/// <summary>
		/// A fresh folder per test instance, so sensor and .abf files never carry over; Dispose
		/// deletes it recursively.
		/// </summary>
		private readonly string _dir = Path.Combine( Path.GetTempPath(), "comm-" + Guid.NewGuid().ToString( "N" ) );
		/// <summary>
		/// Texts of the message boxes closed by the Answer timer, in the order they were seen;
		/// tests match whole strings in it.
		/// </summary>
		private readonly List<string> _messages = new List<string>();
		/// <summary>
		/// A set, so a popup that is still open on a later tick is counted once; tests count
		/// distinct prompts.
		/// </summary>
		private readonly HashSet<PasswordPopup> _prompts = new HashSet<PasswordPopup>();
		private BaseForm _host;
		/// <summary>
		/// Read by the timer whenever a file dialog appears, so it must be set before the call that
		/// opens the dialog.
		/// </summary>
		private string _fileName;

		public CommunicationTests()
		{
			Directory.CreateDirectory( _dir );
		}

		/// <summary>
		/// The host window exists only in tests that built one. The driver is closed even when a
		/// test failed mid-connect, so the next test starts with it shut.
		/// </summary>
		public void Dispose()
		{
			if ( _host != null )
				_host.Dispose();
			HDDriver.Close();
			Directory.Delete( _dir, true );
		}

		/// <summary>A virtual sensor file for ID 42 on subnet 7, password protected when a password is given.</summary>
		private string WriteSim( string password )
		{
			// The fourth and fifth lines give ID 42 and subnet 7, which the job shows as
			// "007/00042". The seventh line, index 6, is the one the flow theory replaces.
			List<string> lines = new List<string> { "HD Virtual Sensor", "20150309", "test", "42", "7", "Diagnostic", "1", "50", "false" };
			if ( password != null )
			{
				// Uses the protocol's own password encoding so the stored value matches what a
				// login sends.
				string encoded = new SensorLoginMsg( HDMsg.AccessType.read ).EncodePassword( password );
				// Each encoded char is cut to a byte and written as hex without dashes. For
				// example, bytes 0x0A and 0xFF become "0AFF".
				lines.Add( "password=" + BitConverter.ToString( encoded.Select( c => (byte) c ).ToArray() ).Replace( "-", "" ) );
			}
			string path = Path.Combine( _dir, "sensor.sim" );
			File.WriteAllLines( path, lines );
			return path;
		}

		/// <summary>A CommJob on a shown window, with the registry naming the virtual sensor file.</summary>
		private CommJob NewJob( string simFile )
		{
			BaseRegistry reg = new BaseRegistry( true );
			// "Simulator" makes the job open the virtual sensor named by the next value, not a
			// serial or network port.
			reg.SetString( HKCU, CommKey, "ConnectionType", "Simulator" );
			reg.SetString( HKCU, SimKey, "RecentSimulation", simFile );
			Form none = null;
			// No owner window is passed and the window sits at the origin; the three flags are
			// passed false.
			_host = new BaseForm( ref none, new Point( 0, 0 ), false, false, false );
			_host.Show();
			Form parent = _host;
			// CommJob takes its parent by ref, so a local copy of _host is passed.
			return new CommJob( ref parent );
		}

		private static void Click( Control button )
		{
			// Calls Control's protected OnClick through reflection, so the Click handlers run
			// without the control needing focus or a real mouse event.
			typeof( Control ).GetMethod( "OnClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( button, new object[] { EventArgs.Empty } );
		}

		/// <summary>
		/// Answers the windows a job opens while it runs: types password into the password
		/// popup (kept in _prompts) and presses OK, gives file dialogs _fileName, and closes each
		/// message box, keeping its text.
		/// </summary>
		private Timer Answer( string password )
		{
			// A WinForms timer ticks on the UI thread, so its answers run inside the message loops
			// of the modal windows Connect opens.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += ( s, e ) =>
			{
				// Copied with ToList because closing a form changes Application.OpenForms during
				// the loop.
				foreach ( Form form in Application.OpenForms.Cast<Form>().ToList() )
				{
					PopupForm popup = form as PopupForm;
					// Popups are told apart by the control they host, not by the window class.
					if ( popup != null && popup.Popup is PasswordPopup )
					{
						_prompts.Add( (PasswordPopup) popup.Popup );
						popup.Popup.Controls.OfType<TextBox>().First().Text = password;
						// The OK button is found by its text; First throws if the popup has none.
						Click( popup.Popup.Controls.Cast<Control>().First( c => c.Text == "OK" ) );
					}
					else if ( form is OpenSaveDialog )
					{
						( (OpenSaveDialog) form ).FileName = _fileName;
						// Setting DialogResult on a modal form ends its ShowDialog with OK, and
						// the dialog then reads the file name set above.
						form.DialogResult = DialogResult.OK;
					}
					else if ( form is MessageDlg )
					{
						// The message lines are joined with single spaces, so multi-line texts are
						// matched as one string.
						_messages.Add( string.Join( " ", form.Controls.OfType<MessageCtrl>().First().Message ) );
						form.Close();
					}
				}
			};
			timer.Start();
			// Tests dispose the timer with using, which stops answering as soon as the guarded
			// call returns.
			return timer;
		}

		[Fact]
		public void VirtualConnectReachesConnectedWithTheFilesDeviceIdAndDisconnects()
		{
			CommJob job = NewJob( WriteSim( null ) );
			using ( Timer timer = Answer( null ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			// No message box at all, not even a warning, appeared during the connect.
			Assert.Empty( _messages );

			Assert.Equal( CommStatus.connected, job.ConnectionInfo._status );
			Assert.Equal( "007/00042", job.ConnectionInfo._deviceId );
			// The virtual sensor's licence record grants nothing.
			Assert.Equal( 0, License.Instance.MaxLanesAllowed );

			// Disconnect must also close the static driver, as checked below.
			job.Disconnect();
			Assert.Equal( CommStatus.disconnected, job.ConnectionInfo._status );
			Assert.False( HDDriver.IsOpen );
		}

		[Fact]
		public void UserDisconnectWhileTheMonitorWaitsToReportNoResponseEnds()
		{
			CommJob job = NewJob( WriteSim( null ) );
			using ( Timer timer = Answer( null ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			// the sensor stops answering while the window is busy, so the monitor's report waits for the window
			HDDriver.Close();
			System.Threading.Thread.Sleep( 4000 );
			// Invokes the private status dialog handler as if the user pressed its button while
			// connected, which must end in a disconnect.
			typeof( CommJob ).GetMethod( "CommStatusDlgButtonClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( job, new object[] { null, CommStatus.connected } );
			Assert.Equal( CommStatus.disconnected, job.ConnectionInfo._status );
		}

		[Theory]
		[InlineData( "dotted.folder", "sensor.txt", "1" )]
		[InlineData( "folder", "sensor.sim", "fast" )]
		public void VirtualSensorFileInADottedFolderOrWithAWordForItsFlowConnects( string folder, string name, string flow )
		{
			// Reuses WriteSim's lines and writes them into a subfolder with the flow line
			// replaced.
			string[] lines = File.ReadAllLines( WriteSim( null ) );
			lines[6] = flow;
			Directory.CreateDirectory( Path.Combine( _dir, folder ) );
			File.WriteAllLines( Path.Combine( _dir, folder, "sensor.sim" ), lines );
			// In the first case the registry names sensor.txt, while only sensor.sim exists in the
			// dotted folder. The connect is still expected to succeed.
			CommJob job = NewJob( Path.Combine( _dir, folder, name ) );
			using ( Timer timer = Answer( null ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			Assert.Equal( CommStatus.connected, job.ConnectionInfo._status );
			Assert.Equal( "007/00042", job.ConnectionInfo._deviceId );
			job.Disconnect();
		}

		[Fact]
		public void VirtualConnectWithoutFileNameFailsWithItsMessage()
		{
			// An empty file name in the registry must stop the connect with a message, not throw.
			CommJob job = NewJob( "" );
			using ( Timer timer = Answer( null ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			Assert.Contains( "Please specify a virtual sensor file!", _messages );
			Assert.Equal( CommStatus.disconnected, job.ConnectionInfo._status );
		}

		[Theory]
		[InlineData( "abcd", CommStatus.connected )]
		[InlineData( "dcba", CommStatus.disconnected )]
		public void ProtectedVirtualSensorLetsInOnlyTheRightPassword( string typed, CommStatus expected )
		{
			// The file is protected with "abcd". Typing "abcd" connects, and "dcba" leaves the job
			// disconnected.
			CommJob job = NewJob( WriteSim( "abcd" ) );
			using ( Timer timer = Answer( typed ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			Assert.Equal( expected, job.ConnectionInfo._status );
			// The invalid password message appears exactly when the connect fails, and never on
			// success.
			Assert.Equal( expected == CommStatus.disconnected, _messages.Contains( "Invalid password, connection failed!" ) );
			job.Disconnect();
		}

		[Fact]
		public void RefusedPasswordLeavesTheTileAtConnectAndTheNextConnectAsksOnce()
		{
			CommJob job = NewJob( WriteSim( "abcd" ) );
			using ( Timer timer = Answer( "dcba" ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			// A refused password does not bring the prompt back within the same connect.
			Assert.Single( _prompts );
			Assert.Equal( CommStatus.disconnected, job.ConnectionInfo._status );
			// The connect panel's tile is checked as well as ConnectionInfo, so the two agree
			// after a failure.
			Assert.Equal( CommStatus.disconnected, job._connectPanel.ConnectionState );

			using ( Timer timer = Answer( "abcd" ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			// The second connect adds exactly one new popup instance, for two distinct prompts in
			// all.
			Assert.Equal( 2, _prompts.Count );
			Assert.Equal( CommStatus.connected, job._connectPanel.ConnectionState );
			job.Disconnect();
		}

		[Fact]
		public void ConnectionInfoClosedByItsXLetsALaterFailedMessagePass()
		{
			CommJob job = NewJob( WriteSim( null ) );
			using ( Timer timer = Answer( null ) )
			{
				job.Connect( new Point( 1, 1 ), true );
			}
			using ( Timer timer = new Timer { Interval = 300 } )
			{
				timer.Tick += ( s, e ) =>
				{
					// Looks for the status dialog's popup on each 300 ms tick until it exists.
					PopupForm popup = Application.OpenForms.OfType<PopupForm>().FirstOrDefault( f => f.Popup is CommStatusDlg );
					if ( popup != null )
						typeof( BaseDlgBox ).GetMethod( "OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance )
							.Invoke( popup.Popup, new object[] { new MouseEventArgs( MouseButtons.Left, 1, popup.Popup.Width - 4, 4, 0 ) } );
				};
				timer.Start();
				// ShowCommStatusDlg returns once the dialog is closed, and the timer is still
				// running inside its message loop.
				typeof( CommJob ).GetMethod( "ShowCommStatusDlg", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( job, null );
			}
			// The X closed the whole popup form, not only the dialog.
			Assert.Empty( Application.OpenForms.OfType<PopupForm>() );

			VersionInformationMsg other = new VersionInformationMsg();
			other.RequestPacket.Header.DestID = 4321;
			// Addressed to ID 4321 rather than the sensor's 42, the request fails and adds to the
			// error count.
			Assert.False( other.Communicate() );
			// the closed dialog's timer would resize its missing parent for the new error count
			for ( int i = 0; i < 100; i++ )
			{
				// About 2 s of pumping, 100 × 20 ms, gives the closed dialog's timer time to tick.
				// The test passes if nothing throws.
				Application.DoEvents();
				System.Threading.Thread.Sleep( 20 );
			}
			job.Disconnect();
		}

		[Fact]
		public void PressOnTheConnectMenusAddressBookIconReachesItsClick()
		{
			CommJob job = NewJob( WriteSim( null ) );
			ConnectMenuPanel menu = job._connectMenuPanel;
			// The panel gets a parent so its mouse coordinates have a window to work in.
			_host.Controls.Add( menu );
			// Chooses the Serial type through the job's private handler before the icon is looked
			// up.
			typeof( CommJob ).GetMethod( "CommTypeClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( job, new object[] { "Serial", 0 } );
			Rectangle icon = menu.Images.OfType<ImagePanelItem>().First( i => i.Name == "Phonebook" ).GetImageRect();
			// Press and release both use the centre of the Phonebook icon's rectangle.
			MouseEventArgs at = new MouseEventArgs( MouseButtons.Left, 1, icon.X + icon.Width / 2, icon.Y + icon.Height / 2, 0 );
			typeof( Control ).GetMethod( "OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( menu, new object[] { at } );
			// A menu hidden by the press gets no release.
			Assert.True( menu.Visible );

			bool opened = false;
			using ( Timer timer = new Timer { Interval = 100 } )
			{
				timer.Tick += ( s, e ) =>
				{
					foreach ( AddressBookForm book in Application.OpenForms.OfType<AddressBookForm>().ToList() )
					{
						// The book opens modally on release, so the timer cancels it, letting
						// OnMouseUp return, and records that it opened.
						opened = true;
						book.DialogResult = DialogResult.Cancel;
					}
				};
				timer.Start();
				typeof( Control ).GetMethod( "OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( menu, new object[] { at } );
			}
			Assert.True( opened );
		}

		[Fact]
		public void AddressBookExportedToAbfImportsBackWithTheSameEntries()
		{
			// Each entry uses the '?'-separated form that AddressBookItem.toString produces, so
			// the imported items can be compared as strings.
			string[] entries = { "Serial?003/00012?SN1?Depot?COM1?9600 bps", "Internet?007/00042?SN2?Bridge?127.0.0.1?10001" };
			BaseRegistry reg = new BaseRegistry( true );
			// The books key is deleted first, so only the book written below exists.
			reg.DeleteKey( HKCU, BooksKey );
			// The book list is set up as one book, "Site", active, with the "All" filter and two
			// entries under its own subkey.
			reg.SetString( HKCU, BooksKey, "Book1", "Site" );
			reg.SetInt( HKCU, BooksKey, "ActiveBook", 1 );
			reg.SetString( HKCU, BooksKey, "TypeFilter", "All" );
			reg.SetString( HKCU, BooksKey + @"\Site", "entry0", entries[0] );
			reg.SetString( HKCU, BooksKey + @"\Site", "entry1", entries[1] );
			Form none = null;
			_host = new BaseForm( ref none, new Point( 0, 0 ), false, false, false );
			Form parent = _host;
			AddressBookForm book = new AddressBookForm( ref parent, new AddressBookItem(), new Point( 0, 0 ), false, false, false );
			book.Show();
			// The books are read from the registry on the form's first timer tick.
			for ( int i = 0; i < 25; i++ )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep( 20 );
			}

			using ( Timer timer = Answer( null ) )
			{
				_fileName = Path.Combine( _dir, "Site.abf" );
				typeof( AddressBookForm ).GetMethod( "ExportBook", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( book, null );
				// The import takes its name from the file, so a copy named Copy.abf arrives as a
				// second book, "Copy", beside "Site".
				File.Copy( Path.Combine( _dir, "Site.abf" ), Path.Combine( _dir, "Copy.abf" ) );
				_fileName = Path.Combine( _dir, "Copy.abf" );
				typeof( AddressBookForm ).GetMethod( "ImportBook", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( book, null );
			}
			// Neither export nor import showed a message box.
			Assert.Empty( _messages );

			// Names and book contents are parallel lists, so a name's index selects its Hashtable
			// of entries.
			ArrayList names = (ArrayList) typeof( AddressBookForm ).GetField( "_addressBookNames", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( book );
			ArrayList books = (ArrayList) typeof( AddressBookForm ).GetField( "_addressBookInfo", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( book );
			Hashtable imported = (Hashtable) books[names.IndexOf( "Copy" )];
			// Hashtable order is not fixed, so both sides are sorted before comparison.
			Assert.Equal( entries.OrderBy( x => x ), imported.Values.Cast<AddressBookItem>().Select( i => i.toString() ).OrderBy( x => x ) );
			book.Dispose();
		}

		[Fact]
		public void LoadSaveLogReadsBackWhatSaveFileWrote()
		{
			string path = Path.Combine( _dir, "backup.ssc" );
			// A LoadSaveLog in "write" mode keeps values in memory until SaveFile.
			LoadSaveLog save = new LoadSaveLog( path, "write" );
			save.SetStringData( "FileVersion", "1.0" );
			// A value that itself contains " = " must come back whole.
			save.SetStringData( "Description", "Depot = north" );
			save.SetStringData( "EventPushCfg.PushEnabled", true );
			// Nothing is on disk before SaveFile, which returns true once it writes.
			Assert.False( File.Exists( path ) );
			Assert.True( save.SaveFile() );

			bool category = true;
			LoadSaveLog load = new LoadSaveLog( path, "read" );
			Assert.Equal( "Depot = north", load.GetStringData( "Description", ref category ) );
			Assert.True( load.GetBoolData( "EventPushCfg.PushEnabled", ref category ) );
			// A key that was never saved reads as an empty string, not null or an error.
			Assert.Equal( "", load.GetStringData( "Location", ref category ) );
		}
	}
}
