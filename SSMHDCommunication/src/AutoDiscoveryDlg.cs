/*
 * Runs a sensor search on a background thread and lets the user pick one of the sensors that
 * answer. SearchBtnClick starts SearchThread, which calls TrySettings once per port and rate pair,
 * or once for the network link. Each answering sensor is posted back to the UI thread with
 * BeginInvoke, where AddFound appends it to _found and to the list box together. OK and Cancel
 * first call StopSearch, which sets _stopSearch and joins the thread. Then they close the dialog
 * and raise ButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using WxCommunication;
using HDProtocol;

namespace SSMHDCommunication
{
	/// <summary>
	/// Searches for sensors: every COM port and baud rate it is given (serial), or the network
	/// address in the settings (internet), is opened and sent the broadcast CommJob uses to
	/// connect. Each sensor that answers is listed; OK hands the chosen one back as BookItem.
	/// </summary>
	public class AutoDiscoveryDlg : BaseDlgBox
	{
		public delegate void OkCancelEvent( object sender, bool result );
		public event OkCancelEvent ButtonClicked;

		#region variables
		private WxCommPort.WxCommSettingsStruct _settings;
		private List<string> _comPorts;
		private List<string> _baudRates;
		private AddressBookItem _bookItem;
		/// <summary>
		/// Kept in step with _sensorList.Items, because AddFound adds to both. OkBtnClick relies on
		/// this when it uses the list's selected index to index this list.
		/// </summary>
		private List<AddressBookItem> _found;
		private ListBox _sensorList;
		private CALDAVIOBaseButton _searchBtn;
		private CALDAVIOBaseButton _okBtn;
		private CALDAVIOBaseButton _cancelBtn;
		private CALDAVIOBaseLabel _statusLabel;
		/// <summary>
		/// Non-null while a search runs. SearchFinished or StopSearch sets it back to null, and
		/// SearchBtnClick uses it to refuse a second search.
		/// </summary>
		private Thread _searchThread;
		/// <summary>
		/// The worker checks this before each port and rate pair. A stop therefore takes effect
		/// only after the current TrySettings call returns.
		/// </summary>
		private bool _stopSearch;
		#endregion // variables

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settings">link settings; their type says what is searched</param>
		/// <param name="comPorts">the COM port list of the connect panel ("Search" is skipped)</param>
		public AutoDiscoveryDlg( WxCommPort.WxCommSettingsStruct settings, ComboBox.ObjectCollection comPorts )
		{
			_settings = settings;
			_comPorts = new List<string>();
			if ( comPorts != null )
			{
				foreach ( object port in comPorts )
				{
					if ( (string) port != SSMHDLanguage.SSMHDStrings.STR( "Search" ) )
						_comPorts.Add( (string) port );
				}
			}
			_baudRates = new List<string>();
			_found = new List<AddressBookItem>();
			_bookItem = new AddressBookItem();

			Width = BaseGlobals.MultiAdjust( 228, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Height = BaseGlobals.MultiAdjust( 190, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Title = SSMHDLanguage.SSMHDStrings.STR( "Sensor Search" );
			ShowTitleBar = false;
			DragAbility = BaseDlgBox.DragState.NoMove;

			Font f = BaseGlobals.MultiAdjust( new Font( "Tahoma", 8, FontStyle.Bold ), PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );

			_statusLabel = new CALDAVIOBaseLabel( new Rectangle( 5, 5, 218, 14 ), false );
			_statusLabel.TextFont = new Font( "Tahoma", 8.0f, FontStyle.Bold );
			_statusLabel.TextColor = Color.Black;
			_statusLabel.Text = SSMHDLanguage.SSMHDStrings.STR( "Press Search to find sensors" );
			_statusLabel.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			AddLabel( _statusLabel );

			_sensorList = new ListBox();
			_sensorList.Font = f;
			_sensorList.Bounds = BaseGlobals.MultiAdjust( 5, 22, 218, 128, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Controls.Add( _sensorList );

			_searchBtn = NewButton( SSMHDLanguage.SSMHDStrings.STR( "Search" ), 10, f );
			_searchBtn.Click += new EventHandler( SearchBtnClick );
			_okBtn = NewButton( SSMHDLanguage.SSMHDStrings.STR( "OK" ), 82, f );
			_okBtn.Click += new EventHandler( OkBtnClick );
			_cancelBtn = NewButton( SSMHDLanguage.SSMHDStrings.STR( "Cancel" ), 154, f );
			_cancelBtn.Click += new EventHandler( CancelBtnClick );
		}

		private CALDAVIOBaseButton NewButton( string text, int x, Font f )
		{
			CALDAVIOBaseButton btn = new CALDAVIOBaseButton();
			btn.MaxWidth = BaseGlobals.MultiAdjust( 70, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			btn.GrowDirection = CALDAVIOBaseButton.Grow.Horizontal;
			btn.Font = f;
			btn.Text = text;
			btn.BackColor = Color.FromArgb( 211, 211, 211 );
			btn.Bounds = BaseGlobals.MultiAdjust( x, 162, 64, 18, PROG_WIDTH_ADJUST, PROG_HEIGHT_ADJUST );
			Controls.Add( btn );
			return btn;
		}

		#region Properties
		/// <summary>
		/// In: the entry to fill (type, network address). Out: the sensor chosen.
		/// </summary>
		public AddressBookItem BookItem
		{
			get { return _bookItem; }
			set { _bookItem = value; }
		}

		/// <summary>
		/// The baud rates to try ("Search" is skipped)
		/// </summary>
		public ComboBox.ObjectCollection BaudRates
		{
			set
			{
				_baudRates.Clear();
				foreach ( object baud in value )
				{
					// Only texts that GetBaud maps to one of its five rates are kept, so
					// SearchThread never hands baudInvalid to the driver. A "Search" entry, for
					// example, has no digits and is dropped.
					if ( GetBaud( (string) baud ) != SerialComm.Baud.baudInvalid )
						_baudRates.Add( (string) baud );
				}
			}
		}
		#endregion // Properties

		/// <summary>
		/// The rate named in a text such as "19200 bps", baudInvalid for any other text
		/// </summary>
		private static SerialComm.Baud GetBaud( string text )
		{
			// Keeps only the digit characters and compares them as a whole. For example, "19200
			// bps" becomes "19200" and maps to baud19200, while "Search" becomes "" and maps to
			// baudInvalid.
			string digits = "";
			foreach ( char c in text )
			{
				if ( Char.IsDigit( c ) )
					digits += c;
			}
			switch ( digits )
			{
				case "9600": return SerialComm.Baud.baud9600;
				case "19200": return SerialComm.Baud.baud19200;
				case "38400": return SerialComm.Baud.baud38400;
				case "57600": return SerialComm.Baud.baud57600;
				case "115200": return SerialComm.Baud.baud115200;
			}
			return SerialComm.Baud.baudInvalid;
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			using ( Graphics graphics = Graphics.FromImage( _bitmap ) )
			{
				// The status label is drawn by hand into _bitmap before the base paint runs.
				_statusLabel.OnDraw( graphics, false );
			}
			base.OnPaint( e );
		}

		private void SearchBtnClick( object sender, EventArgs e )
		{
			// A click while a search is still running is ignored.
			if ( _searchThread != null )
				return;
			_found.Clear();
			_sensorList.Items.Clear();
			_stopSearch = false;
			// Stays disabled until SearchFinished turns it back on.
			_searchBtn.Enabled = false;
			ShowStatus( SSMHDLanguage.SSMHDStrings.STR( "Searching..." ) );
			_searchThread = new Thread( new ThreadStart( SearchThread ) );
			_searchThread.Start();
		}

		/// <summary>
		/// Tries every port and rate (serial) or the one address (internet)
		/// </summary>
		private void SearchThread()
		{
			WxCommPort.WxCommSettingsStruct tempSettings = _settings;
			if ( _settings._portType == CommType.serial )
			{
				// Every port is tried with every rate. For example, two ports and three rates give
				// six TrySettings calls. The break leaves only the inner loop, but each later port
				// stops at its first check.
				foreach ( string port in _comPorts )
				{
					foreach ( string baud in _baudRates )
					{
						if ( _stopSearch )
							break;
						// On the full framework the port name becomes "//./COM1"; otherwise it
						// becomes "COM1:".
						tempSettings._portName = ( BaseGlobals.FullFramework ? "//./" + port : port + ":" );
						tempSettings._portBaud = GetBaud( baud );
						TrySettings( tempSettings, port, baud );
					}
				}
			}
			else if ( !_stopSearch )
			{
				// The network link is tried once with the settings as given. The port and baud are
				// empty, so AddFound shows only the subnet/ID.
				TrySettings( tempSettings, "", "" );
			}
			// The driver is closed once, after all attempts, and also when the search was stopped.
			HDDriver.Close();
			// After a stop, SearchFinished is not posted, because StopSearch clears _searchThread
			// itself.
			if ( !_stopSearch )
				BeginInvoke( new MethodInvoker( SearchFinished ) );
		}

		/// <summary>
		/// Opens one link and sends the connect broadcast; the sensor that answers is listed
		/// </summary>
		private void TrySettings( WxCommPort.WxCommSettingsStruct settings, string port, string baud )
		{
			// A link that cannot be opened is skipped without any message.
			if ( !HDDriver.Open( settings ) )
				return;

			// The all-sensor address, as CommJob uses without a specific sensor.
			HDDriver.DestNet = 0xff;
			HDDriver.DestID = 0xffff;
			BroadcastOnOffMsg broadcast = new BroadcastOnOffMsg( HDMsg.AccessType.Reset, false );
			broadcast.MsgType = BroadcastOnOffMsg.BroadcastType.TrafficView;
			broadcast.MsgState = BroadcastOnOffMsg.State.On;
			broadcast.IgnoreTimeout = true;
			// The broadcast is sent four times, 20 ms apart. IgnoreTimeout is set, so no reply is
			// waited for here.
			for ( int i = 0; i < 4; i++ )
			{
				broadcast.Communicate();
				Thread.Sleep( 20 );
			}

			GlobalPushEnableDisableMsg globalPushEnableMsg = new GlobalPushEnableDisableMsg( HDMsg.AccessType.Reset );
			// Only a reply to this request lists a sensor. The reply header's source net and ID
			// form the SubnetID; for example, net 5 and ID 123 give "005/00123".
			if ( globalPushEnableMsg.Communicate() )
			{
				AddressBookItem item = new AddressBookItem();
				item.Type = _bookItem.Type;
				item.SubnetID = string.Format( "{0:000}/{1:00000}", globalPushEnableMsg.ResponsePacket.Header.SourceNet, globalPushEnableMsg.ResponsePacket.Header.SourceID );
				item.COM_Port = port;
				item.Baud = baud;
				item.IP_Address = _bookItem.IP_Address;
				item.IP_Port = _bookItem.IP_Port;
				// The item is built on the worker thread. WinForms controls must be changed on the
				// UI thread, so it is added there through BeginInvoke.
				BeginInvoke( new MethodInvoker( delegate { AddFound( item ); } ) );
			}

			// All broadcasts back on, as after a disconnect.
			BroadcastOnOffMsg allBroadcastOn = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
			allBroadcastOn.MsgType = BroadcastOnOffMsg.BroadcastType.AllBroadcast;
			allBroadcastOn.MsgState = BroadcastOnOffMsg.State.On;
			allBroadcastOn.RequestPacket.Header.DestID = 0xffff;
			allBroadcastOn.RequestPacket.Header.DestNet = 0xff;
			allBroadcastOn.Communicate();
		}

		private void AddFound( AddressBookItem item )
		{
			_found.Add( item );
			string text = item.SubnetID;
			// Serial finds also show their port and baud. Network finds have an empty COM_Port and
			// show only the ID.
			if ( item.COM_Port != "" )
				text += "   " + item.COM_Port + "   " + item.Baud;
			_sensorList.Items.Add( text );
		}

		private void SearchFinished()
		{
			_searchThread = null;
			_searchBtn.Enabled = true;
			ShowStatus( _found.Count.ToString() + " " + SSMHDLanguage.SSMHDStrings.STR( "sensor(s) found" ) );
		}

		private void ShowStatus( string text )
		{
			_statusLabel.Text = text;
			Invalidate();
		}

		/// <summary>
		/// Waits for a running search to stop
		/// </summary>
		private void StopSearch()
		{
			_stopSearch = true;
			if ( _searchThread != null )
			{
				// Blocks the UI thread until the worker leaves its current attempt and closes the
				// driver.
				_searchThread.Join();
				_searchThread = null;
			}
		}

		private void OkBtnClick( object sender, EventArgs e )
		{
			// With nothing selected, OK does nothing and the search keeps running.
			if ( _sensorList.SelectedIndex < 0 )
				return;
			StopSearch();
			// The selected list index is valid in _found because both lists are filled in the same
			// order.
			_bookItem = _found[_sensorList.SelectedIndex];
			// BookItem is set before the dialog closes and before ButtonClicked is raised, so a
			// handler already reads the chosen sensor.
			Close();
			if ( ButtonClicked != null )
				ButtonClicked( this, true );
		}

		private void CancelBtnClick( object sender, EventArgs e )
		{
			StopSearch();
			Close();
			if ( ButtonClicked != null )
				ButtonClicked( this, false );
		}
	}
}
