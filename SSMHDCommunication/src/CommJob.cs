using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;

using LorvoRa;
using WxCommunication;
using HDProtocol;
using SSMHDLanguage;

namespace SSMHDCommunication
{
	public class CommJob : Control
	{
		public delegate void HomepageMessage(String msg);
		public delegate void UpdateFinishedEvent(String result);
		public delegate void ConnectionStatusEvent(CommStatus state);

		//---------- registry locations ------------
		private const uint CurrentUser = 0x80000001;
		private const string CommKey = "Software\\OBDELIN\\SSMCE\\COMM";
		private const string SimulatorKey = "Software\\OBDELIN\\SSMCE\\Simulator";

		//---------- driver error codes ------------
		private const int LocalOsError = 1107;

		//---------- public data ------------
		public ConnectPanel _connectPanel;
		public ConnectMenuPanel _connectMenuPanel;
		
		//----------- private data ----------
		private WxCommunication.WxCommPort.WxCommSettingsStruct _wxCommSettings;
		private String _portStr;
		private String _baudStr;
		private String _statusStr;
		private String _connectingStr;
		private Thread _connectionThread;
		public static CommInfoStruct _connectionInfo;
		private AddressBookForm _addressBookForm;
		private PasswordPopup _passwordPopup;
		private PasswordSettingsPopup _passwordSettingsPopup;
		private bool _protectionEnabled;
		private String _sensorPassword;
		private AutoDiscoveryDlg _sensorSearchDlg;
		private bool _stopStatusMonitor;
		private bool _statusMonitorStopped;
		private Thread _commMonitorThread;
		private int _monitorCycles;
		private CommStatus _monitorState;
		public ConnectionStatusEvent _connectionStatusEvent;
		private CommStatusDlg _commStatusDlg;
		public  ConnectionStatusEvent ConnectStatusChange;
		public  UpdateFinishedEvent UpdateFinished;
		private bool _cancelConnection;
		private VirtualFileProperties _virtualFileProperties;
		private AdvancedVirtualSettingsPopup _advancedSettingsPopup;


		//------------- constructor ---------------
		public CommJob( ref Form form )
		{
			this.Visible = false;
			this.Width = 1;
			this.Height = 1;
			Parent = form;
			// The connection threads Invoke the status handler on this hidden control; it needs a
			// handle to run it on the window's thread (Mono runs it on the calling thread otherwise).
			CreateHandle();
			_connectionStatusEvent = new ConnectionStatusEvent( ConnectionEventHandler );
			HDDriver.SerialTimeout = 300;
			HDDriver.NetworkTimeout = 300;
			_connectPanel = new ConnectPanel();
			_connectMenuPanel = new ConnectMenuPanel();
			_connectMenuPanel.VirtualFilePropsChanged += new ConnectMenuPanel.UpdateVirtualFileProperties( VirtualFilePropertiesChanged );
			_connectMenuPanel.VirtualSensorFilenameChanged += new EventHandler( VirtualSensorFilenameChangeHandler );

			RetrieveSettingsFromRegistry();

			RetrieveVirtualFileProperties( true );
			_connectMenuPanel.VirtualFilePropsStruct = _virtualFileProperties;

			_connectPanel.ConnectionType = _wxCommSettings._portType;
			_connectMenuPanel.ConnectionType = _wxCommSettings._portType;
			_connectMenuPanel.WxCommSettings = _wxCommSettings;
			_sensorPassword = "";
			_protectionEnabled = true;
			HDDriver.CancelUpload = false;

			_connectPanel.PanelClick += new TextImagePanel.PanelEvent( ConnectClick );
			_connectPanel.SerialClick += new TextImagePanel.PanelImageItemEvent( CommTypeClick );
			_connectPanel.CloudClick += new TextImagePanel.PanelImageItemEvent( CommTypeClick );
			_connectPanel.VirtualClick += new TextImagePanel.PanelImageItemEvent( CommTypeClick );
			
			_connectMenuPanel.ConnectClick += new TextImagePanel.PanelEvent( ConnectClick );
			_connectMenuPanel.MouseDown += new MouseEventHandler( ConnectMenuPanelMouseDown );
			_connectMenuPanel.SerialClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuSerialClick );
			_connectMenuPanel.CloudClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuCloudClick );
			_connectMenuPanel.VirtualClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuVirtualClick );
			_connectMenuPanel.SensorSearchClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuSensorSearchClick );
			_connectMenuPanel.PhoneBookClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuPhoneBookClick );
			_connectMenuPanel.PassKeyClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuPassKeyClick );
			_connectMenuPanel.ErrorLogClick += new TextImagePanel.PanelImageItemEvent( ConnectMenuErrorLogClick );
			_monitorState = CommStatus.undefined;

			_statusMonitorStopped = true;
			_commMonitorThread = null;
			_connectMenuPanel.LoadControls( _connectMenuPanel.ConnectionType );
		}

		//------------ public methods ----------------

		//-------- methods related to QuickConnect Bar ---------
		/// <summary>
		/// IsQuickConnectActive gets if QuickConnect bar is in the disconnected state
		/// </summary>
		public bool IsQuickConnectActive
		{
			get
			{
				if( ConnectionInfo._status == CommStatus.disconnected )
					return( true );
				return( false );
			}
		}

		/// <summary>
		/// AvailableBaudRates gets available baud rates
		/// </summary>
		public WxCommunication.SerialComm.Baud[] AvailableBaudRates
		{
			get
			{
				SerialComm.Baud[] returnRates = { SerialComm.Baud.baud9600, SerialComm.Baud.baud19200, SerialComm.Baud.baud38400, SerialComm.Baud.baud57600, SerialComm.Baud.baud115200};
				// A stored baud, meaning neither the sentinel nor invalid, limits the serial
				// search to that one rate. Otherwise all five rates are tried, from 9600 to
				// 115200.
				if ( _wxCommSettings._portBaud != SerialComm.Baud.baudSentinel && _wxCommSettings._portBaud != SerialComm.Baud.baudInvalid )
				{
					returnRates = new SerialComm.Baud[1];
					returnRates[0] = _wxCommSettings._portBaud;
				}
				return( returnRates );
			} //end get accessor
		}

		/// <summary>
		/// AvailableCOMPorts gets available COM ports for serial
		/// </summary>
		public String[] AvailableCOMPorts
		{
			get
			{
				if ( _wxCommSettings._portName != null )
				{
					string portName = _wxCommSettings._portName;
					// A stored port name other than empty, "Search" or "Auto-detect" limits the
					// search to that port. Otherwise the panel's port list is used.
					if ( ( portName != "" ) && (portName != "Search") && ( portName != "Auto-detect" ) )
					{
						return new String[1] { _wxCommSettings._portName };
					}
				}
				return ( _connectMenuPanel.COMPorts );
			} //end get accessor
		}

		/// <summary>
		/// BaudString gets baud rate description
		/// </summary>
		public String BaudString
		{
			get { return _baudStr; }
		} //end get accessor

		/// <summary>
		/// PortString gets port type string
		/// </summary>
		public String PortString
		{
			get { return _portStr; }
		} //end get accessor

		/// <summary>
		/// StatusString gets connection status string
		/// </summary>
		public String StatusString
		{
			get { return _statusStr; }
		} //end get accessor

		/// <summary>
		/// CancelConnection executes sensor connection if false, cancels connection screen if true
		/// </summary>
		public bool CancelConnection
		{
			get { return( _cancelConnection ); }
			set
			{
				_cancelConnection = value;
				if ( value == true )
				{
					_connectPanel.ConnectionState = CommStatus.canceling;
					_connectMenuPanel.ConnectionState = CommStatus.canceling;

				} //end if(value==true)
			} //end set accessor
		}

		/// <summary>
		/// ConnectionInfo gets and sets common information regarding communication
		/// </summary>
		public CommInfoStruct ConnectionInfo
		{
			get{ return( _connectionInfo ); }
			set{ _connectionInfo = value; }
		}

		/// <summary>
		/// StartJob always reports success
		/// </summary>
		/// <param name="pos"></param>
		/// <returns>Integer indicating success</returns>
		public int StartJob( Point pos )
		{
			return( 1 );
		}

		/// <summary>
		/// Automatically establishes a connection with currently stored settings
		/// </summary>
		public int Connect( Point pos, bool newSettings  )
		{
			if ( newSettings == true )
			{
				this.RetrieveSettingsFromRegistry();
				_connectMenuPanel.WxCommSettings = _wxCommSettings;
			}
			ConnectClick( this, pos );
			return 1;
		} //end Connect()

		/// <summary>
		/// Disconnects the currently connected unit
		/// </summary>
		/// <returns></returns>
		public int Disconnect()
		{
			this.TerminateConnection( false );
			return( 1 );
		}

		/// <summary>
		/// QuitJob does nothing
		/// </summary>
		public void QuitJob() {}


		/// <summary>
		/// ConnectionEventHandler is triggered by lower level code that signals changes in connection
		/// </summary>
		/// <param name="state"></param>
		private void ConnectionEventHandler( CommStatus state )
		{
			// A "No response!" from the monitor that is handled while StopMonitor waits belongs to
			// the connection being closed, so it does not change the panels or the status.
			if ( ( state == CommStatus.noresponse ) && _stopStatusMonitor )
				return;

			_connectPanel.ConnectionState = state;
			_connectMenuPanel.ConnectionState = state;

			if ( state == CommStatus.disconnected )
			{
				TerminateConnection( false );
			}

			// Make sure the taskbar is not visible if in serial mode (only on .NetCF)
			if ( ( _wxCommSettings._portType == CommType.serial ) && ( !BaseGlobals.FullFramework ) )
			{
				((BaseForm) Parent).HideTaskbar();
			}

			// The post-connect setup runs only on the connecting-to-connected transition. Later
			// connected events from the monitor skip this block, so the password prompt and
			// compatibility check do not repeat.
			if ( ( state == CommStatus.connected ) && (  ConnectionInfo._status == CommStatus.connecting ) )
			{
				_connectMenuPanel.Hide();

				//connection established, enable communication monitor
				HDDriver.SuspendPing = false;
				// The status is set to connected before CheckPassword and the other calls below.
				// The message calls and a dialog that reads the status then see a live connection.
				_connectionInfo._status = state;
				_connectionInfo._connectedTimestamp = new LorvoRa.Time.Timestamp();
				if ( _commStatusDlg != null )
				{
					_commStatusDlg.RefreshStatusDlg();
				}
				else
				{
					// When no status dialog exists, one is created briefly just to run
					// RefreshStatusDlg, then disposed straight away.
					_commStatusDlg = new CommStatusDlg( (Form) Parent );
					_commStatusDlg.RefreshStatusDlg();
					_commStatusDlg.Dispose();
					_commStatusDlg = null;
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				PasswordResult result = CheckPassword( true );
				if ( ( result != PasswordResult.valid ) && ( result != PasswordResult.loggedIn ) )
				{
					_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connect" );
					if ( HDDriver.CommandLineUpdate == true )
					{
						UpdateFinished( "Password" );
						ConnectionEventHandler( CommStatus.disconnected );
						return;
					}
					else
					{
						if ( ( result == PasswordResult.invalid ) || ( result == PasswordResult.loginFailed ) )
						{
							MessageDlg messageDlg = new MessageDlg( 	SSMHDLanguage.SSMHDStrings.STR( "Invalid password, connection failed!" ),
								MessageDlg.DlgType.TimedOk, true, 					((BaseForm) Parent).ActualBounds, 2000, 130, 80);
							messageDlg.Icon = ((Form) Parent).Icon;
							messageDlg.Text = SSMHDLanguage.SSMHDStrings.STR( "Invalid!" );
							messageDlg.ShowDialog();
							Update();
						}
						ConnectionEventHandler( CommStatus.disconnected );
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
						return;
					}
				}

				HDDriver.RouterErrorLog.ClearErrorLog();
				HDDriver.Errors.ErrorCount = 0;
				// Code 400 is logged with the connect timestamp as the first entry of a freshly
				// cleared error log for this session.
				HDDriver.RouterErrorLog.AddEntry( 400, (byte)0, ConnectionInfo._connectedTimestamp );

				//Connection is good here
				HDDriver.IsLegacy = true;	//until vespa connection determines otherwise
				GeneralConfigurationMsg genConfigMsg = new GeneralConfigurationMsg( HDMsg.AccessType.Get );
				// One failure is followed by up to 3 more attempts, so there are at most 4 general
				// configuration requests in all.
				if ( !genConfigMsg.Communicate() )
				{
					//modem can drop short messages during comm start-up
					for ( int i = 0; i < 3; i++ )
					{
						if ( genConfigMsg.Communicate() )
							break;
					}
				}
				
				UK200MhzSensors uk200MhzObj = new UK200MhzSensors();
				// When the conversion reports true, the sensor is rebooted. The system time
				// request is then given an extra 5000 timeout to allow for the restart.
				if( uk200MhzObj.Do200MhzConversion() )
				{
					//reboot as necessary for dynamic ethernet IP
					RebootSensorMsg rebootSensorMsg = new RebootSensorMsg();
					rebootSensorMsg.Communicate();

					// since can't redownload genConfig as only 9600bps, download time
					SystemTimeMsg sysTimeMsg = new SystemTimeMsg( HDMsg.AccessType.Get );
					sysTimeMsg.AddedTimeout = 5000;
					sysTimeMsg.Communicate();
				}

				VerifyCompatibility();
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

				// A monitor is started only if none is running. Its thread sets the reference back
				// to null when it exits, which allows a later restart.
				if ( _commMonitorThread == null )
				{
					//start the communication monitor to make sure device is still connected
					_stopStatusMonitor = false;
					_commMonitorThread = new Thread( new ThreadStart( this.MonitorCommStatusThread ) );
					_commMonitorThread.Start();
				}

				// Example of the device ID: net 7 and ID 42 become "007/00042". A virtual sensor
				// uses the simulator's own subnet and ID text instead.
				if ( _wxCommSettings._portType != CommType.virt )
					_connectionInfo._deviceId = HDDriver.DestNet.ToString().PadLeft( 3, '0' ) + "/" + HDDriver.DestID.ToString().PadLeft( 5, '0' );
				else
					_connectionInfo._deviceId = HDDriver.VirtualSensorSubnetAndID;
				
			}

			// The failure blip is shown only for disconnects whose status text is neither
			// "Connect" nor "Cancelled", so a user disconnect or a cancel shows nothing. Any other
			// status string is shown as the error.
			if ( ( state == CommStatus.disconnected ) && (StatusString != SSMHDLanguage.SSMHDStrings.STR( "Connect" ) ) && (StatusString != SSMHDLanguage.SSMHDStrings.STR( "Cancelled" ) ) )
			{
				//there was an error encountered, display it as blip message notifying user
				MessageDlg bl = new MessageDlg( 	SSMHDLanguage.SSMHDStrings.STR( StatusString ),
					MessageDlg.DlgType.TimedOk, true, ((BaseForm) Parent).ActualBounds, 2000, 160, 60);

				bl.Text = SSMHDLanguage.SSMHDStrings.STR( "Failure..." );
				bl.Icon = ((Form)Parent).Icon;
				bl.ShowDialog();
				bl.Dispose();

				if ( HDDriver.CommandLineUpdate == true )
					UpdateFinished( "Connection failed!" );

			} //end if error message
			// This is the final write of the status after the branches above, so it always ends
			// equal to the state passed in, even after TerminateConnection.
			_connectionInfo._status = state;
			if( ConnectStatusChange != null )
			{
				ConnectStatusChange( state );
			}

		} //end ConnectionEventHandler method


		/// <summary>
		/// ConnectClick executes depending on the connection state
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="p"></param>
		private void ConnectClick( Object sender, Point p )
		{
			_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connect" );
			if ( ConnectionInfo._status == CommStatus.disconnected )
			{
				//we need to retrieve setting from screen as may have changed
				_wxCommSettings = _connectMenuPanel.WxCommSettings;
				SaveSettingsToRegistry();
				_connectionInfo._status = CommStatus.connecting;
				// The handler is called with connecting before the worker thread starts. This puts
				// both panels into the connecting state, and the connected transition above
				// depends on that status.
				ConnectionEventHandler( _connectionInfo._status );

				EstablishConnection();
			} //end sensor is not connected
			else if ( ( ConnectionInfo._status == CommStatus.connected ) || ( ConnectionInfo._status == CommStatus.noresponse ) || ( ConnectionInfo._status == CommStatus.canceling ) || (  ConnectionInfo._status == CommStatus.connecting )  )
			{
				ShowCommStatusDlg( );
			} //end if(_connectionInfo!=CommStatus.disconnected)
		} //end ConnectClick method

		private void CommTypeClick( String name, int index )
		{
			if ( name == "Serial" )
			{
				_connectMenuPanel.LoadControls( CommType.serial );
			}
			else if ( name == "Cloud" )
			{
				_connectMenuPanel.LoadControls( CommType.inet );
			}
			else if ( name == "Virtual" )
			{
				_connectMenuPanel.LoadControls( CommType.virt );
			}
			else
			{
				return;
			}
			_connectMenuPanel.Show();
		} //end CommTypeClick method


		/// <summary>
		/// ConnectMenuPanelMouseDown hides the connect menu panel if it is visible
		/// </summary>
		private void ConnectMenuPanelMouseDown( Object sender, MouseEventArgs e )
		{
			if( _connectMenuPanel.Visible == true )
			{
				_connectMenuPanel.Hide();
			}
		} //end ConnectMenuPanelMouseDown



		/// <summary>
		/// ConnectMenuSerialClick triggers serial icon image change
		/// </summary>
		/// <param name="name"></param>
		/// <param name="index"></param>
		private void ConnectMenuSerialClick( String name, int index )
		{
			_connectPanel.ConnectionType = CommType.serial;
		} //end click event method

		/// <summary>
		/// ConnectMenuCloudClick triggers inet icon image change
		/// </summary>
		/// <param name="name"></param>
		/// <param name="index"></param>
		private void ConnectMenuCloudClick( String name, int index )
		{
			_connectPanel.ConnectionType = CommType.inet;
		} //end click event method

		/// <summary>
		/// ConnectMenuVirtualClick triggers virtual icon image change
		/// </summary>
		/// <param name="name"></param>
		/// <param name="index"></param>
		private void ConnectMenuVirtualClick( String name, int index )
		{
			_connectPanel.ConnectionType = CommType.virt;
		} //end click event method


		/// <summary>
		/// Called by SSMHD's main form on Application.Exit...
		/// </summary>
		public void SystemExit()
		{
			try
			{
				GlobalPushEnableDisableMsg globalPushEnableDisableMsg = new GlobalPushEnableDisableMsg( HDMsg.AccessType.Reset );
				globalPushEnableDisableMsg.GlobalPushState = true;
				globalPushEnableDisableMsg.Communicate();
				HDDriver.Close();

				//stop thread
				this.StopMonitor();
			}
			catch{}
			return;
		}


		//////////////////////////////////
		// Registry Handling Methods
		/////////////////////////////////

		/// <summary>
		/// RetrieveSettingsFromRegistry pattern matches registry strings to common communication stucture
		/// </summary>
		private void RetrieveSettingsFromRegistry()
		{
			_wxCommSettings = new WxCommunication.WxCommPort.WxCommSettingsStruct( CommType.serial );
			BaseRegistry reg = new BaseRegistry( BaseGlobals.FullFramework );

			//handle common settings

			//handle connection type
			string temp = reg.GetString( CurrentUser, CommKey, "ConnectionType" );
			if ( temp == "Serial" )
				_wxCommSettings._portType = CommType.serial;
			else if ( temp == "Internet" )
				_wxCommSettings._portType = CommType.inet;
			else if ( temp == "Simulator" )
				_wxCommSettings._portType = CommType.virt;
			else
				_wxCommSettings._portType = CommType.serial;

			this.SetupSensorSubnetSlashID( reg.GetString( CurrentUser, CommKey, "DeviceID" ), true );

			//handle SensorConfig key
			temp = reg.GetString( CurrentUser, CommKey, "SensorConfig" );
			if ( ( temp == "Search" ) || ( temp == "UseID" ) || ( temp == "AutoDetect" ) )
				_wxCommSettings._targetNet = TargetNetwork.specificSensor;
			else
				_wxCommSettings._targetNet = TargetNetwork.isolatedSensor;

			//handle serial settings
			string tempStr = reg.GetString( CurrentUser, CommKey + "\\Serial", "Port" );
			// An empty stored port means search all ports.
			if ( tempStr == "" )
				_wxCommSettings._portName = "Search";
			else
				_wxCommSettings._portName = tempStr;

			temp = reg.GetString( CurrentUser, CommKey + "\\Serial", "Baud" );
			switch( temp )
			{
				case "115200 bps":
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baud115200;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "115200 bps" );
					break;
				case "57600 bps":
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baud57600;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "57600 bps" );
					break;
				case "38400 bps":
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baud38400;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "38400 bps" );
					break;
				case "19200 bps":
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baud19200;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "19200 bps" );
					break;
				case "9600 bps":
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baud9600;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "9600 bps" );
					break;
				default:
					_wxCommSettings._portBaud = WxCommunication.SerialComm.Baud.baudInvalid;
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR( "Search" );
					break;
			} //end switch

			tempStr = reg.GetString( CurrentUser, CommKey + "\\Serial", "AddedDelaySerial" );
			if ( tempStr == "" )
				tempStr = "300"; //default
			try
			{
				// A delay outside 0..65535, or one that is not a number, falls back to 300.
				HDDriver.SerialTimeout = (int) Convert.ToUInt16( tempStr, 10 );
			}
			catch
			{
				HDDriver.SerialTimeout = 300;
			}

			_wxCommSettings._portFlow = WxCommunication.SerialComm.Handshake.none;
			temp = reg.GetString( CurrentUser, CommKey + "\\Serial", "FlowControl" );
			if ( ( temp != "" ) && ( temp == "Hardware" ) )
				_wxCommSettings._portFlow = WxCommunication.SerialComm.Handshake.hardware;

			//handle network settings
			_wxCommSettings._netAddress.AddressString = reg.GetString( CurrentUser, CommKey + "\\Network", "IPAddress" );
			tempStr = reg.GetString( CurrentUser, CommKey + "\\Network", "PortNumber" );
			if ( tempStr == "" )
				tempStr = "10001";
			try
			{
				// A port number outside 0..65535 falls back to 10001, the same default used when
				// it is empty.
				_wxCommSettings._portNum.Port = (int) Convert.ToUInt16( tempStr, 10 );
			}
			catch
			{
				_wxCommSettings._portNum.Port = 10001;
			}
			tempStr = reg.GetString( CurrentUser, CommKey + "\\Network", "AddedDelayNetwork" );
			if ( tempStr == "" )
				tempStr = "300"; //default
			try
			{
				HDDriver.NetworkTimeout = (int) Convert.ToUInt16( tempStr, 10 );
			}
			catch
			{
				HDDriver.NetworkTimeout = 300;
			}

			//handle simulator settings
			HDDriver.VirtualSensorFile = reg.GetString( CurrentUser, SimulatorKey, "RecentSimulation" );
		} //end RetrieveSettingsFromRegistry method

		/// <summary>
		/// SaveSettingsToRegistry saves common communication structure into registry for later quickconnect
		/// </summary>
		private void SaveSettingsToRegistry()
		{
			BaseRegistry reg = new BaseRegistry( BaseGlobals.FullFramework );
			string value = "Serial";
			if ( _wxCommSettings._portType == CommType.serial )
				value = "Serial";
			else if ( _wxCommSettings._portType == CommType.inet )
				value = "Internet";
			else if ( _wxCommSettings._portType == CommType.virt )
				value = "Simulator";
			reg.SetString( CurrentUser, CommKey, "ConnectionType", value );

			if ( _wxCommSettings._portType != CommType.virt )
			{
				value = string.Format( "{0:000}/{1:00000}", _connectMenuPanel.DestNet, _connectMenuPanel.DestID );
				reg.SetString( CurrentUser, CommKey, "DeviceID", value );

				if ( _wxCommSettings._targetNet == TargetNetwork.specificSensor )
				{
					reg.SetString( CurrentUser, CommKey, "SensorConfig", "UseID" );
				}
				else
				{
					reg.SetString( CurrentUser, CommKey, "SensorConfig", "Isolated" );
				}
			}

			if ( _wxCommSettings._portType == CommType.serial )
			{
				switch( _wxCommSettings._portBaud )
				{
					case WxCommunication.SerialComm.Baud.baud115200:
						value = "115200 bps";
						break;
					case WxCommunication.SerialComm.Baud.baud57600:
						value = "57600 bps";
						break;
					case WxCommunication.SerialComm.Baud.baud38400:
						value = "38400 bps";
						break;
					case WxCommunication.SerialComm.Baud.baud19200:
						value = "19200 bps";
						break;
					case WxCommunication.SerialComm.Baud.baud9600:
						value = "9600 bps";
						break;
					case WxCommunication.SerialComm.Baud.baudInvalid:
						value = "Search";
						break;
					default:
						value = "Search";
						break;
				} //end switch
				reg.SetString( CurrentUser, CommKey + "\\Serial", "Baud", value );
				reg.SetString( CurrentUser, CommKey + "\\Serial", "Port", _wxCommSettings._portName );
				reg.SetString( CurrentUser, CommKey + "\\Serial", "AddedDelaySerial", HDDriver.SerialTimeout.ToString() );
				if ( _wxCommSettings._portFlow == WxCommunication.SerialComm.Handshake.hardware )
				{
					reg.SetString( CurrentUser, CommKey + "\\Serial", "FlowControl", "Hardware" );
				}
				else
				{
					reg.SetString( CurrentUser, CommKey + "\\Serial", "FlowControl", "None" );
				}
			}
			else if ( _wxCommSettings._portType == CommType.inet )
			{
				reg.SetString( CurrentUser, CommKey + "\\Network", "IPAddress", _wxCommSettings._netAddress.AddressString );
				reg.SetString( CurrentUser, CommKey + "\\Network", "PortNumber", _wxCommSettings._portNum.Port.ToString() );
				reg.SetString( CurrentUser, CommKey + "\\Network", "AddedDelayNetwork", HDDriver.NetworkTimeout.ToString() );
			}
			else if ( _wxCommSettings._portType == CommType.virt )
			{
				if( HDDriver.VirtualSensorFile != null )
				{
					reg.SetString( CurrentUser, SimulatorKey, "RecentSimulation", HDDriver.VirtualSensorFile );
				}
			}
		} //end SaveSettingToRegistry method

		/// <summary>
		/// EstablishConnection opens communication with sensor and performs API communication if applicable
		/// </summary>
		private void EstablishConnection()
		{
			// The setter also only pushes the canceling state to the panels when true, so
			// resetting to false here does not touch the panels.
			this.CancelConnection = false;

			//sensor network search?
			if ( ( _wxCommSettings._portType == CommType.serial ) || ( _wxCommSettings._portType == CommType.inet ) )
			{
				if ( _wxCommSettings._targetNet == TargetNetwork.specificSensor )
				{
					HDDriver.DestNet = (byte) _connectMenuPanel.DestNet;
					HDDriver.DestID = (ushort) _connectMenuPanel.DestID;
				}
				else
				{
					// With no specific sensor chosen, net 0xff and ID 0xffff are used as the
					// all-sensor address.
					HDDriver.DestNet = 0xff;
					HDDriver.DestID = 0xffff;
				} //end if/else is using search net/deviceid
			} //end outside if uses internet/serial communications

			if ( _wxCommSettings._portType == CommType.serial )
			{
				if ( !BaseGlobals.FullFramework )
				{
					((BaseForm) Parent).ShowTaskbar();
				}

				_connectionThread = new Thread( new ThreadStart( this.SerialConnectionThread ) );
				_connectionThread.Start();

			}
			else if ( _wxCommSettings._portType == CommType.inet )
			{
				_connectionThread = new Thread( new ThreadStart( this.NetworkConnectionThread ) );
				_connectionThread.Start();
			}
			else if ( _wxCommSettings._portType == CommType.virt )
			{
				if ( HDDriver.VirtualSensorFile == "" )
				{
					_connectionInfo._status = CommStatus.disconnected;
					ConnectionEventHandler( ConnectionInfo._status );
					MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Please specify a virtual sensor file!" ), MessageDlg.DlgType.Ok, true, ((BaseForm) Parent).ActualBounds );
					msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Please..." );
					msg.Icon = ((Form) Parent).Icon;
					msg.ShowDialog();
					msg.Dispose();
				}
				else
				{
					//fix so not ss125.txt file extension causing open failure!
					if ( ( ! HDDriver.VirtualSensorFile.EndsWith( ".ss125.sim" ) ) && ( ! HDDriver.VirtualSensorFile.EndsWith( ".sim" ) ) )
					{
                        string fileName = Path.GetFileName( HDDriver.VirtualSensorFile );
                        if( fileName.IndexOf( "." ) > 0 )
                            HDDriver.VirtualSensorFile = HDDriver.VirtualSensorFile.Substring( 0, HDDriver.VirtualSensorFile.Length - fileName.Length + fileName.IndexOf( "." ) ) + ".sim";
					} //end if(filename check)

					_wxCommSettings._portName = HDDriver.VirtualSensorFile;
					Cursor.Current = Cursors.WaitCursor;

					//
					//until we do Vespa virtual simulator, legacy (No ASCII) command set must be used for virtual connection
					//
					HDDriver.IsLegacy = true;
					// The panel's virtual properties are written into the file, or into the
					// registry for short files, before the driver opens it.
					SaveVirtualFileProperties();
					if ( HDDriver.Open( _wxCommSettings ) )
					{
						//broadcast mode one b/c we know it's one virtual unit and also want broadcasts
						BroadcastOnOffMsg broadcastOnMsg = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
						broadcastOnMsg.MsgType = BroadcastOnOffMsg.BroadcastType.TrafficView;
						broadcastOnMsg.MsgState = BroadcastOnOffMsg.State.On;
						if (broadcastOnMsg.Communicate())
						{
							Cursor.Current = Cursors.Default;
							HDDriver.SuspendPing = false;
							_connectionInfo._connectedTimestamp = new LorvoRa.Time.Timestamp();
							HDDriver.RouterErrorLog.AddEntry( 400, broadcastOnMsg.RequestPacket.Payload.MsgID, _connectionInfo._connectedTimestamp );
							ConnectionEventHandler( CommStatus.connected );
							if ( ConnectionInfo._status == CommStatus.connected )
								License.Instance.Init();
							return;
							//end if sensor has responded
						}
					} //end if file opened

					// This path is reached when the open fails, or when the file opens but the
					// broadcast request does not succeed. The driver is closed before the error is
					// reported.
					HDDriver.Close();
					Cursor.Current = Cursors.Default;
					// Error 1107 is the driver's local OS error code, and here it is treated as
					// the file being impossible to open.
					if ( HDDriver.Errors.LastError == LocalOsError )
					{
						MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Cannot open virtual sensor file!" ), MessageDlg.DlgType.Ok, true, ((BaseForm) Parent).ActualBounds); 
						msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Cannot open..." );
						msg.Icon = ((BaseForm) Parent).Icon;
						msg.ShowDialog();
					}
					else
					{
						MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Connection failed!" ), MessageDlg.DlgType.TimedOk, true, ((BaseForm) Parent).ActualBounds, 2000, 100, 75); 
						msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Failed!" );
						msg.Icon = ((BaseForm) Parent).Icon;
						msg.ShowDialog();
					}

					BroadcastOnOffMsg broadcast = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
                    broadcast.MsgState =  BroadcastOnOffMsg.State.On;
                    broadcast.MsgType = BroadcastOnOffMsg.BroadcastType.AllBroadcast;
					broadcast.Communicate();

					_connectionInfo._status = CommStatus.disconnected;
					ConnectionEventHandler( ConnectionInfo._status );
				}
			}
		} //end EstablishConnection method

		private void SerialConnectionThread()
		{
			Object[] args = new Object[1];

			//each time set one port to test with group bauds
			WxCommunication.WxCommPort.WxCommSettingsStruct tempSettings = _wxCommSettings;
			// Each port is tried at every candidate baud rate. If a port or baud is fixed in the
			// settings, that list has a single entry.
			for ( int parts = 0; parts < AvailableCOMPorts.Length; parts++ )
			{
				tempSettings._portName = "";
				// On the full framework the port is opened as "//./COMn". Otherwise a colon is
				// appended, giving "COMn:".
				if ( BaseGlobals.FullFramework ) tempSettings._portName = "//./";
				tempSettings._portName += AvailableCOMPorts[parts];

				if ( !BaseGlobals.FullFramework ) tempSettings._portName += ":";

				for ( int bauds = 0; bauds < AvailableBaudRates.Length; bauds++ )
				{
					tempSettings._portBaud = AvailableBaudRates[bauds];
					if ( HDDriver.Open( tempSettings ) == true )
					{
						// The cancel flag is checked after this pause, so a cancel takes effect
						// only once a port has opened.
						Thread.Sleep( 500 ); //just long enough

						//user canceled
						if ( this.CancelConnection == true )
						{
							_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
							CommStatus state = CommStatus.disconnected;
							state = CommStatus.disconnected;
							args[0] = state;
							this.Invoke( this._connectionStatusEvent, args );
							return;
						}

						_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connecting" );
						_portStr = SSMHDLanguage.SSMHDStrings.STR( "Port" ) + ": " + AvailableCOMPorts[parts];
						_baudStr = SSMHDLanguage.SSMHDStrings.STR( "Baud" ) + ": ";
						// The enum value is the rate itself, so baud57600 displays as "57600".
						_baudStr += ((int) tempSettings._portBaud).ToString();
						_baudStr = _baudStr + " " + SSMHDLanguage.SSMHDStrings.STR( "bps" );

						BroadcastOnOffMsg saveInfoBroadcast = new BroadcastOnOffMsg( HDMsg.AccessType.Reset, false );
						saveInfoBroadcast.MsgType = BroadcastOnOffMsg.BroadcastType.TrafficView;
						saveInfoBroadcast.MsgState = BroadcastOnOffMsg.State.On;
						// The message's original destination is kept so the enable request below
						// goes to that address. The broadcast itself is sent to 0xff/0xffff.
						ushort addrID = saveInfoBroadcast.RequestPacket.Header.DestID;
						byte addrNet = saveInfoBroadcast.RequestPacket.Header.DestNet;

						//broadcast mode one -- for addressing communication
						saveInfoBroadcast.RequestPacket.Header.DestID = 0xffff;
						saveInfoBroadcast.RequestPacket.Header.DestNet = 0xff;
						// The four unanswered broadcasts are spaced 60, 40 and 20 ms apart and
						// ignore timeouts. Only the enable request below decides success.
						saveInfoBroadcast.IgnoreTimeout = true;
						saveInfoBroadcast.Communicate();
						Thread.Sleep( 60 );
						saveInfoBroadcast.Communicate();
						Thread.Sleep( 40 );
						saveInfoBroadcast.Communicate();
						Thread.Sleep( 20 );
						saveInfoBroadcast.Communicate();

						GlobalPushEnableDisableMsg globalPushEnableMsg = new GlobalPushEnableDisableMsg( HDMsg.AccessType.Reset );
						globalPushEnableMsg.RequestPacket.Header.DestID = addrID;
						globalPushEnableMsg.RequestPacket.Header.DestNet = addrNet;

						// Cancel is checked both before and after the enable request, so a cancel
						// made during that request's wait still wins.
						if ( ( this.CancelConnection == false ) && ( globalPushEnableMsg.Communicate() ) && ( this.CancelConnection == false ) )
						{
							// The address of the responding sensor is taken from the reply, and
							// becomes the driver's destination for the rest of the session.
							HDDriver.DestNet = globalPushEnableMsg.ResponsePacket.Header.SourceNet;
							HDDriver.DestID = globalPushEnableMsg.ResponsePacket.Header.SourceID;

							CommStatus state = CommStatus.disconnected;
							state = CommStatus.connected;
							args[0] = state;
							this.Invoke( this._connectionStatusEvent, args );
							return;
						} //end is sensor responds
						else
						{
							// When there is no reply, all broadcasts are turned back on before the
							// next baud or port is tried.
							BroadcastOnOffMsg traffViewBroadcastOn = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
							traffViewBroadcastOn.MsgType = BroadcastOnOffMsg.BroadcastType.AllBroadcast;
							traffViewBroadcastOn.MsgState = BroadcastOnOffMsg.State.On;
							traffViewBroadcastOn.RequestPacket.Header.DestID = 0xffff;
							traffViewBroadcastOn.RequestPacket.Header.DestNet = 0xff;
							traffViewBroadcastOn.Communicate();
							// The driver's destination is the last request's: the next try asks the chosen address again.
							HDDriver.DestNet = addrNet;
							HDDriver.DestID = addrID;

							//user canceled
							if ( this.CancelConnection == true )
							{
								_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
								CommStatus state = CommStatus.disconnected;
								state = CommStatus.disconnected;
								args[0] = state;
								this.Invoke( this._connectionStatusEvent, args );
								return;
							}
						} //end if not responed
					} //end open successful

					else if ( AvailableCOMPorts.Length == 1 )
					{
						_statusStr = AvailableCOMPorts[parts] + SSMHDLanguage.SSMHDStrings.STR( " not available" );
						CommStatus state = CommStatus.disconnected;
						state = CommStatus.disconnected;
						args[0] = state;
						this.Invoke( this._connectionStatusEvent, args );
						return;
					}

				} //end for(AvailableBaudRates)
			} //end for(AvailableComPorts)

			//exit if connection failed
			this._connectingStr = _statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connection failed!" );
			args[0] = CommStatus.disconnected;
			this.Invoke( this._connectionStatusEvent, args );

		} //end SerialConnection Thread method


		/// <summary>
		/// NetworkConnectionThread opens and runs in thread if communications is through UDP
		/// </summary>
		private void NetworkConnectionThread()
		{
			if ( HDDriver.IsOpen == false )
			{
				HDDriver.Open( _wxCommSettings );
			}
			CommStatus status = CommStatus.disconnected;
			Object[] args = new Object[1];

			if ( HDDriver.IsOpen == true )
			{
				// There is a 1.5 s pause after the network open before the cancel check and the
				// addressing exchange.
				Thread.Sleep( 1500 ); //just enough

				//user canceled
				if ( this.CancelConnection == true )
				{
					_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
					status = CommStatus.disconnected;
					args[0] = status;
					this.Invoke( this._connectionStatusEvent, args );
					return;
				}

				_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connecting" );
				_portStr = "";

				BroadcastOnOffMsg saveInfoBroadcast = new BroadcastOnOffMsg( HDMsg.AccessType.Reset, false );
				saveInfoBroadcast.MsgType = BroadcastOnOffMsg.BroadcastType.TrafficView;
				saveInfoBroadcast.MsgState = BroadcastOnOffMsg.State.On;
				ushort addrID = saveInfoBroadcast.RequestPacket.Header.DestID;
				byte addrNet = saveInfoBroadcast.RequestPacket.Header.DestNet;

				//broadcast mode one -- for addressing communication so we can get response back
				saveInfoBroadcast.RequestPacket.Header.DestID = 0xffff;
				saveInfoBroadcast.RequestPacket.Header.DestNet = 0xff;
				saveInfoBroadcast.IgnoreTimeout = true;
				saveInfoBroadcast.Communicate();
				Thread.Sleep( 60 );
				saveInfoBroadcast.Communicate();
				Thread.Sleep( 40 );
				saveInfoBroadcast.Communicate();
				Thread.Sleep( 20 );
				saveInfoBroadcast.Communicate();

				GlobalPushEnableDisableMsg globalPushEnableMsg = new GlobalPushEnableDisableMsg( HDMsg.AccessType.Reset );
				globalPushEnableMsg.RequestPacket.Header.DestID = addrID;
				globalPushEnableMsg.RequestPacket.Header.DestNet = addrNet;

				//send normal import message if sensor responds to global enable command
				if ( ( CancelConnection == false ) && ( globalPushEnableMsg.Communicate() == true ) && ( CancelConnection == false ) )
				{
					HDDriver.DestNet = globalPushEnableMsg.ResponsePacket.Header.SourceNet;
					HDDriver.DestID = globalPushEnableMsg.ResponsePacket.Header.SourceID;

					_statusStr = SSMHDLanguage.SSMHDStrings.STR( "You are connected!" );
					status = CommStatus.connected;
					args[0] = status;
					this.Invoke( this._connectionStatusEvent, args );
					return;
				} //end if sensor had responded
				else
				{
					BroadcastOnOffMsg traffViewBroadcastOn = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
					traffViewBroadcastOn.MsgType = BroadcastOnOffMsg.BroadcastType.AllBroadcast;
					traffViewBroadcastOn.MsgState = BroadcastOnOffMsg.State.On;
					traffViewBroadcastOn.RequestPacket.Header.DestID = 0xffff;
					traffViewBroadcastOn.RequestPacket.Header.DestNet = 0xff;
					traffViewBroadcastOn.Communicate();

					//user canceled
					if ( this.CancelConnection == true )
					{
						_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
						status = CommStatus.disconnected;
						args[0] = status;
						this.Invoke( this._connectionStatusEvent, args );
						return;
					}
				} //end if at sensor
			} //end if port successfully opened

			//close connection if we didn't establish communication with sensor...
			if ( CancelConnection == true )
			{
				_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
				status = CommStatus.disconnected;
				args[0] = status;
			}
			else
			{
				_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connection failed!" );
				status = CommStatus.disconnected;
				args[0] = status;
			}
			this.Invoke( this._connectionStatusEvent, args );

		} //end NetworkConnection Thread method

		/// <summary>
		/// SensorSearch initializes one-time popup window to show user progress on searching for sensors on network
		/// </summary>
		private void SensorSearch()
		{
			_wxCommSettings = _connectMenuPanel.WxCommSettings;
			_sensorSearchDlg = new AutoDiscoveryDlg( _wxCommSettings, _connectMenuPanel._portCombo.Items );
			_sensorSearchDlg.Location = BaseGlobals.MultiAdjust( 4, 62, true, true, true );
			_sensorSearchDlg.ButtonClicked += new AutoDiscoveryDlg.OkCancelEvent( this.AutoDetectionButtonClicked );
			_sensorSearchDlg.Parent = this;

			AddressBookItem formItem = new AddressBookItem();
			switch( _connectMenuPanel.ConnectionType )
			{
				case CommType.serial:
					formItem.Type = "Serial";
					break;
				case CommType.inet:
					formItem.Type = "Internet";
					break;
				case CommType.virt:
					formItem.Type = "Simulator";
					break;
			}
			formItem.IP_Address = _wxCommSettings._netAddress.AddressString;
			formItem.IP_Port = _wxCommSettings._portNum.Port.ToString();

			_sensorSearchDlg.BookItem = formItem;
			_sensorSearchDlg.BaudRates = _connectMenuPanel._baudCombo.Items;

			((BaseForm) Parent).CreatePopup( _sensorSearchDlg, SSMHDLanguage.SSMHDStrings.STR( "Sensor Search" ), true );
		} //end SensorSearch method

		private void AutoDetectionButtonClicked( Object sender, Boolean result )
		{
			if ( ( result == true ) )
			{
				_connectMenuPanel.AddUpdatedwxInfoFromAddressItem( _sensorSearchDlg.BookItem, true );
				this.ConnectClick( null, new Point( 1, 1 ) );
			} //end OK button clicked
		}

		/// <summary>
		/// UsePhonebook creates one-time popup window for user to retrieve phonebook item
		/// </summary>
		private void UsePhonebook()
		{
			AddressBookItem item = new AddressBookItem();
			switch( _wxCommSettings._portType )
			{
				case CommType.serial:
					item.Type = "Serial";
					break;
				case CommType.inet:
					item.Type = "Internet";
					break;
				case CommType.virt:
					item.Type = "Simulator";
					break;
			}
			if ( this.ConnectionInfo._status == CommStatus.connected )
			{
				item.SubnetID = this.ConnectionInfo._deviceId;
				item.COM_Port = this._wxCommSettings._portName;
				item.Baud = this.ConnectionInfo._speed;
				item.IP_Address = this._wxCommSettings._netAddress.AddressString;
				item.IP_Port = this._wxCommSettings._portNum.Port.ToString();
			}

			Form tempParent = (Form) Parent;
			_addressBookForm = new AddressBookForm( ref tempParent, item, this.Location, false, false, false );
			_addressBookForm.ActualLocation = ((BaseForm) Parent).ActualLocation;
			_addressBookForm.ComPorts = _connectMenuPanel._portCombo.Items;
			_addressBookForm.BaudRates = _connectMenuPanel._baudCombo.Items;

			_addressBookForm.ConnectionTypes = new String[2]{SSMHDLanguage.SSMHDStrings.STR("Serial"), SSMHDLanguage.SSMHDStrings.STR("Internet")};
			if ( this.ConnectionInfo._status == CommStatus.connected )
			{
				//attempt to grab connected device's description & serial number from sensor before popup initialized!
				GeneralConfigurationMsg generalConfigMsg = new GeneralConfigurationMsg( HDMsg.AccessType.Get );
				if ( generalConfigMsg.Communicate() )
				{
					_addressBookForm.Description = generalConfigMsg.Description;
					_addressBookForm.SerialNumber = generalConfigMsg.SerialNumber;
				}
				_addressBookForm.Connected = true;
			}

			_addressBookForm.Visible = false;

			if ( _addressBookForm.ShowDialog() == DialogResult.OK )
			{
				_connectMenuPanel.AddUpdatedwxInfoFromAddressItem( _addressBookForm.FormItem, false );
				_connectPanel.ConnectionType = _connectMenuPanel.ConnectionType;
				this.ConnectClick( null, new Point( 1, 1 ) );
			} //end if form is ok

		} //end UsePhonebook method


		/// <summary>
		/// AdvancedSetitngsShow pops up a form for user that involves virtual sensor properties--settings not in virtual sensor file or supported via UI
		/// </summary>
		public void AdvancedSettingsShow()
		{
			_advancedSettingsPopup = new AdvancedVirtualSettingsPopup();
			_advancedSettingsPopup.Location = BaseGlobals.MultiAdjust( 33, 60, true, true, true );
            Stream iconFile = Assembly.GetExecutingAssembly().GetManifestResourceStream( "SSMHDCommunication.graphics.gearT.ico" );
            Icon icon = new Icon( iconFile);
            ((BaseForm) Parent).CreatePopup( _advancedSettingsPopup, "Advanced Virtual Settings", icon, true );
            Invalidate( _advancedSettingsPopup.Bounds );
			Update();
		} //end AdvancedSettingsShow method


		/// <summary>
		/// UsePassKey lets the user change the sensor password protection settings
		/// </summary>
		private void UsePassKey()
		{
			bool doProcess = false;
			PasswordResult status = this.CheckPassword( false );
			if ( ( status == PasswordResult.valid ) || ( status == PasswordResult.loggedIn ) )
			{
				doProcess = true;
			}
			else if ( status == PasswordResult.invalid )
			{
				MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Invalid password!" ), MessageDlg.DlgType.TimedOk, true, ((BaseForm) Parent).ActualBounds, 2000, 130, 60); 
				msg.Icon = ((Form) Parent).Icon; 
				msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Invalid!" );
				msg.ShowDialog();
				Update();
			}

			if ( doProcess == true )
			{
				_passwordSettingsPopup = new PasswordSettingsPopup( _protectionEnabled, _sensorPassword );
				_passwordSettingsPopup.Location = BaseGlobals.MultiAdjust( 33, 60, true, true, true );
				Stream iconFile = Assembly.GetExecutingAssembly().GetManifestResourceStream( "SSMHDCommunication.graphics.passwordKey.ico" );
				Icon icon = new Icon( iconFile);
				((BaseForm) Parent).CreatePopup( _passwordSettingsPopup, SSMHDLanguage.SSMHDStrings.STR( "Sensor Password Protection" ), icon, true);
				Invalidate( _passwordSettingsPopup.Bounds );
				Update();

				bool enable = _passwordSettingsPopup.ProtectionEnabled;
				String password = _passwordSettingsPopup.SensorPassword;
				bool doSaveError = false;
				bool doPassLengthError = false;
				if ( enable != _protectionEnabled )
				{
					// Turning protection on needs a password of at least 4 characters. Turning it
					// off is sent with whatever password the popup holds.
					if ( ( (bool) enable == true ) && ( password.Length < 4 ) )
					{
						doPassLengthError = true;
					}
					else
					{
						PasswordEnableDisableMsg passwordEnableDisableMsg = new PasswordEnableDisableMsg( HDMsg.AccessType.Reset, false );
						passwordEnableDisableMsg.PasswordEnabled = enable;
						passwordEnableDisableMsg.Password = password;
						if ( passwordEnableDisableMsg.Communicate() )
						{
							_protectionEnabled = passwordEnableDisableMsg.PasswordEnabled;
							_sensorPassword = password;
						}
						else
						{
							doSaveError = true;
						}
					}
				}
				else
				{
					// A change request is sent only when protection stays on and the text differs
					// from the cached password. The old cached password is passed as the current
					// one.
					if ( ( _protectionEnabled == true ) && ( password != _sensorPassword ) )
					{
						if ( password.Length < 4 )
						{
							doPassLengthError = true;
						}
						else
						{
							ChangePasswordMsg changePasswordMsg = new ChangePasswordMsg();
							changePasswordMsg.SetPassword( _sensorPassword, password );
							if ( changePasswordMsg.Communicate() )
							{
								_sensorPassword = password;
							}
							else
							{
								doSaveError = true;
							}
						}
					}
				}

				if ( doPassLengthError == true )
				{
					MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Password must be at least 4 characters." ), MessageDlg.DlgType.TimedOk, true, ((BaseForm) Parent).ActualBounds, 2000, 135, 96); 
					msg.Icon = ((Form) Parent).Icon; 
					msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Invalid!" );
					msg.ShowDialog();
					Update();
				}
				else if ( doSaveError == true )
				{
					MessageDlg msg = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR( "Failed to save password!" ), MessageDlg.DlgType.TimedOk, true, ((BaseForm) Parent).ActualBounds, 2000, 135, 96); 
					msg.Icon = ((Form) Parent).Icon; 
					msg.Text = SSMHDLanguage.SSMHDStrings.STR( "Invalid!" );
					msg.ShowDialog();
					Update();
				}
			}

		} //end UsePassKey method

		public PasswordResult CheckPassword( bool doLogin )
		{
			if ( IsPasswordProtectionEnabled() == true )
			{
                // A command-line update cannot show the password popup, so a protected sensor is
                // reported as invalid. The connect handler then reports "Password" and drops the
                // link.
                if ( HDDriver.CommandLineUpdate )
                {
                    return (PasswordResult.invalid);
                }

                _passwordPopup = new PasswordPopup( _sensorPassword );
				_passwordPopup.Location = BaseGlobals.MultiAdjust( 33, 60, true, true, true );
				Stream iconFile = Assembly.GetExecutingAssembly().GetManifestResourceStream( "SSMHDCommunication.graphics.passwordKey.ico" );
				Icon icon = new Icon( iconFile);
				((BaseForm) Parent).CreatePopup( _passwordPopup, SSMHDLanguage.SSMHDStrings.STR( "Password" ), icon, true);
				Invalidate( _passwordPopup.Bounds );
				Update();

				PasswordResult result = _passwordPopup.LoginResult;
				if ( result == PasswordResult.valid )
				{
					if ( doLogin == true )
					{
						SensorLoginMsg sensorLoginMsg = new SensorLoginMsg( HDMsg.AccessType.Reset, false, _passwordPopup.Password );
						// A login is sent first with the second argument false, and its result is
						// ignored as the trailing comment says. The result is preset to
						// loginFailed, so only a successful second login returns loggedIn.
						sensorLoginMsg.Communicate();	//intentionally invalid
						result = PasswordResult.loginFailed; 
						sensorLoginMsg = new SensorLoginMsg( HDMsg.AccessType.Reset, true, _passwordPopup.Password );
						if (sensorLoginMsg.Communicate() )
						{
							_sensorPassword = _passwordPopup.Password;
							result = PasswordResult.loggedIn;

							//set default inactivity timeout...  --drops connection after two minutes (telneted terminal or SensorManager...)
							PasswordInactivityTimeoutMsg timeoutMsg = new PasswordInactivityTimeoutMsg( HDMsg.AccessType.Reset );
							// This sets the sensor's inactivity timeout to 120, two minutes going
							// by the comment above, after a successful login.
							timeoutMsg.InactivityTimeout = 120;
							timeoutMsg.Communicate();
						} //end if sensor responds and valid
					}
					else
					{
						//we're just checking...
						if ( _passwordPopup.Password != _sensorPassword )
						{
							// In check-only mode, a password the popup accepts still counts as
							// invalid unless it matches the one cached from the last successful
							// login or change.
							return( PasswordResult.invalid );
						}
					}
				}
				else if ( result == PasswordResult.forgot )
				{
					//first retrieve the random filler password...
					RetrieveTempPasswordMsg retrTempPassMsg = new RetrieveTempPasswordMsg();
					if ( retrTempPassMsg.Communicate() )
					{
						ForgottenPasswordDlg passwordDlg = new ForgottenPasswordDlg( retrTempPassMsg.TempPassword );
						((BaseForm) Parent).CreatePopup( passwordDlg, "Forgotten Password", true );
						Invalidate(passwordDlg.Bounds);
						Update();
					}
				} //end if user clicked "Forgot Password"

				// When the user chooses "forgot", this method returns forgot even after showing
				// the temporary password. Callers then treat it as a failure, but not as a wrong
				// password.
				return( result );
            }
            //end if password protection is enabled
            return( PasswordResult.valid );
		} //end CheckPassword

		public bool IsPasswordProtectionEnabled()
		{
			IsPasswordEnabledMsg isPswdEnabledMsg = new IsPasswordEnabledMsg();
			isPswdEnabledMsg.Communicate();
			// This assignment also caches the sensor's answer in _protectionEnabled, which
			// UsePassKey compares against later. If the request fails, the value comes from the
			// message's default PasswordEnabled.
			return( _protectionEnabled = isPswdEnabledMsg.PasswordEnabled );
		} //end IsPasswordEnabled method

        /// <summary>
        /// Created for SensorManager Stand-Alone version to show just the Error Log recordings...
        /// </summary>
        public void ShowErrorLog()
        {
            CommStatusDlg commStatusDlg = new CommStatusDlg( ( Form ) this.Parent );
            commStatusDlg.BuildErrorLog();
            commStatusDlg.DisplayErrorLog();
            commStatusDlg.Dispose();
        }


		//--------------- private methods ------------------
		/// <summary>
		/// TerminateConnection is called when user disconnects sensor or communication fails
		/// </summary>
		/// <param name="call"></param>
		private void TerminateConnection( bool call )
		{
			// The status is set to disconnected first, so the monitor loop exits on its next check
			// while StopMonitor waits.
			_connectionInfo._status = CommStatus.disconnected;
			StopMonitor();
			BroadcastOnOffMsg allBroadcastOn = new BroadcastOnOffMsg( HDMsg.AccessType.Reset );
			allBroadcastOn.MsgState = BroadcastOnOffMsg.State.On;
			allBroadcastOn.MsgType = BroadcastOnOffMsg.BroadcastType.AllBroadcast;
            allBroadcastOn.RequestPacket.Header.DestNet = 0xff;
            allBroadcastOn.RequestPacket.Header.DestID = 0xffff;
			allBroadcastOn.Communicate();
			HDDriver.Close();
			if ( call == true )
			{
				ConnectionEventHandler( ConnectionInfo._status );
			}

			// Pings are suspended only after the driver is closed, and the monitor skips liveness
			// checks while they are suspended.
			HDDriver.SuspendPing = true;

		} //end TerminateConnection method


		private void MonitorCommStatusThread()
		{
			_statusMonitorStopped = false;
			Object[] args = new Object[1];
			CommStatus status = CommStatus.disconnected;

			while( true )
			{
				_monitorCycles++;

				// The cached time zone is reset by reflection on cycles 5, 10 and 15, so about
				// every half second while the loop runs at 100 ms per cycle. A time zone change
				// made while connected is then picked up. The private field name "currentTimeZone"
				// must exist in the runtime, or GetField returns null and the SetValue call throws
				// on this thread.
				if( ( _monitorCycles == 5 ) || ( _monitorCycles == 10  ) || ( _monitorCycles == 15  ) )
				{
					//reset the cached time zone
					typeof( TimeZone ).GetField( "currentTimeZone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance ).SetValue( null, null );
				}

				//no reason to monitor a connection not established yet
				if ( ( ConnectionInfo._status == CommStatus.disconnected ) || ( ConnectionInfo._status == CommStatus.disconnecting ) )
				{
					break; //goto end of thread...
				}

				// A liveness check runs only every 15 cycles, about 1.5 s at 100 ms per sleep, and
				// only while pings are not suspended. Setting _monitorCycles back to 0 here
				// restarts the count.
				if ( ( !HDDriver.SuspendPing ) && ( _monitorCycles == 15 ) )
				{
					_monitorCycles = 0;
					// If StatusFlag is false, no traffic was seen since the last check. A system
					// time request is sent only when MonitorFlag is also false. A successful reply
					// keeps the state at connected, and anything else reports noresponse.
					if ( HDDriver.StatusFlag == false )
					{
						//if we got no response, ask the driver if a system time message confirmed connection, if not, it's down for sure
						status = CommStatus.noresponse;
						if ( ! HDDriver.MonitorFlag )
						{
							SystemTimeMsg systemTimeMsg = new SystemTimeMsg( HDMsg.AccessType.Get );
							if ( systemTimeMsg.Communicate() )
							{
								status = CommStatus.connected;
							}
						}
						// The UI event is raised only when the state changes, so a sensor that
						// stays silent raises one "No response!" and not a dialog every 1.5 s.
						if ( _monitorState != status )
						{
							if ( status == CommStatus.connected )
								_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connected" );
							else
								_statusStr = SSMHDLanguage.SSMHDStrings.STR( "No response!" );

							args[0] = status;
							this.Invoke( _connectionStatusEvent, args );
							_monitorState = status;
						}
					}
					else
					{
						if ( _monitorState != CommStatus.connected )
						{
							_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connected" );
							status = CommStatus.connected;
							args[0] = status;
							// BeginInvoke is used here while the no-response branch uses Invoke.
							// This branch therefore does not wait for the UI thread to handle the
							// event.
							this.BeginInvoke( _connectionStatusEvent, args );
						}
						_monitorState = CommStatus.connected;
						// Both flags are cleared after each check, so the next check only counts
						// responses that arrive in the next window.
						HDDriver.StatusFlag = false;
					} //end if response status flag...
					HDDriver.MonitorFlag = false;
				} //end monitor cycles nt 15
				if ( _monitorCycles > 15 )
				{
					//should never get here...
					_monitorCycles = 0;
				}

				_connectionInfo._newInfo = true;
				// This stop flag is read once per 100 ms cycle, so StopMonitor can wait up to
				// about one cycle plus any message in progress.
				if ( _stopStatusMonitor )
					break;
				Thread.Sleep( 100 );

			} //end while true...

			// StopMonitor spins until this flag is true, and ConnectionEventHandler starts a new
			// monitor only when the thread reference is null.
			_statusMonitorStopped = true;
			_commMonitorThread = null;
		} //end MonitorStatusThread method


		/// <summary>
		/// Displays Version Control Dialog
		/// </summary>
		public void VerifyCompatibility()
		{
			if ( _wxCommSettings._portType != CommType.virt )
			{
				Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				Form parent = ( Form ) this.Parent;
				VersionControlForm _versionControlForm = new VersionControlForm( ref parent, ((BaseForm) Parent).ActualLocation, false, false, false );
				Cursor.Current = System.Windows.Forms.Cursors.Default;

				// Checks for the presence of the commandline indicator and does not display the version control dialoge if found
				if ( HDDriver.CommandLineUpdate == false )
				{
					//only show screen to user when updates are available
					if ( _versionControlForm.Status == VersionControlForm.CompatibilityStatus.updateAvailable )
					{
						// MODAL dialog
						_versionControlForm.ShowDialog();
					}
					_versionControlForm.Dispose();

					Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					License.Instance.Init();
					Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
				else
				{
					// The command line install does not permit user iteractions like clicking on the "Yes" button. We need to programmatically
					// initiate the install procedure.
					_versionControlForm.CommandlineInstall();

					// display the progress informaiton in the version control dialog
					_versionControlForm.ShowDialog();
					if ( _versionControlForm.Status == VersionControlForm.CompatibilityStatus.failure )
					{
						// report back to the main form about the update results
						UpdateFinished( "Failure" );
					}
					else
					{
						// report back to the main form about the update results
						UpdateFinished( "Success" );
					}

					_versionControlForm.Dispose();

					Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					License.Instance.Init();
					Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		} //end VerifyCompatibility method


		/// <summary>
		/// StopMonitor turns off the global monitor thread flag which in turn kills the thread
		/// </summary>
		public void StopMonitor()
		{
			_stopStatusMonitor = true;
			// This waits with no timeout. Pending window messages are handled while it waits, so a
			// monitor thread blocked in Invoke on this (UI) thread can finish and stop.
			while ( _statusMonitorStopped == false )
			{
				Application.DoEvents();
				Thread.Sleep( 30 );
			}
		} //end StopPingThread method


		/// <summary>
		/// ConnectMenuSensorSearchClick initializes connection search of sensors
		/// </summary>
		private void ConnectMenuSensorSearchClick( String name, int index )
		{
			//sensor search
			SensorSearch();
		}

		/// <summary>
		/// ConnectMenuPhoneBookClick opens phonebook dialog
		/// </summary>
		private void ConnectMenuPhoneBookClick( String name, int index )
		{
			//phonebook
			UsePhonebook();
		}

		/// <summary>
		/// ConnectMenuPassKeyClick displays pass-key dialog
		/// </summary>
		private void ConnectMenuPassKeyClick( String name, int index )
		{
			UsePassKey();

		} //end ConnectMenuPassKeyClick method

		/// <summary>
		/// ConnectMenuErrorLogClick displays error log dialog
		/// </summary>
		private void ConnectMenuErrorLogClick( String name, int index )
		{
			ShowErrorLog();
		} //ConnectMenuErrorLogClick method

		/// <summary>
		/// Initializes Advanced Settings popup according to click event..
		/// </summary>
		/// <param name="name"></param>
		/// <param name="index"></param>
		private void ConnectMenuAdvancedSettingsClick( String name, int index )
		{
			this.AdvancedSettingsShow();
		} //end ConnectMenuAdvancedSettingsClick method

		/// <summary>
		/// ShowCommStatusDlg opens communication status popup
		/// </summary>
		private void ShowCommStatusDlg()
		{
			//make sure old one is disposed and refreshed to current status
			if ( _commStatusDlg != null )
			{
				_commStatusDlg.Dispose();
				_commStatusDlg = null;
			}
			_commStatusDlg = new CommStatusDlg( (Form) this.Parent );
			_commStatusDlg.Location = BaseGlobals.MultiAdjust( 26, 45, true, true, true );
			_commStatusDlg.ButtonClick += new CommStatusDlg.CommStatusDlgEvent( CommStatusDlgButtonClick );
			((BaseForm) Parent).CreatePopup( _commStatusDlg, SSMHDLanguage.SSMHDStrings.STR( "Connection Info" ), true);
			Invalidate( _commStatusDlg.Bounds );
			Update();
			// Only the reference is cleared here, without disposing. The popup holds the dialog,
			// and this field is left free for the connect path's use.
			_commStatusDlg = null;
		} //end ShowCommStatusDlg method

		private void CommStatusDlgButtonClick( Object sender, CommStatus state )
		{
			if ( state == CommStatus.canceling )
			{
				this.CancelConnection = true;
				_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Cancelled" );
			}
			else if ( state == CommStatus.disconnected )
			{
				ConnectClick( null, new Point( 1, 1 ) );
			}
			else
			{
				_statusStr = SSMHDLanguage.SSMHDStrings.STR( "Connect" );
				this.TerminateConnection( true );
			}
		} //end CommStatusDlgButtonClick method

		public void RetrieveVirtualFileProperties( bool firstRun )
		{
			System.Collections.ArrayList properties = new System.Collections.ArrayList();
			bool enoughProperties = false;
			try
			{
				StreamReader readFile = new StreamReader( HDDriver.VirtualSensorFile );
				string line = readFile.ReadLine();
				while( line != null )
				{
					properties.Add( line );
					line = readFile.ReadLine();
				}
				readFile.Close();

				// More than 5 lines counts as a file with properties, but parsing below needs at
				// least 7. A file of exactly 6 lines therefore falls through without updating
				// anything, and does not use the registry either.
				if ( properties.Count > 5 )
					enoughProperties = true;
			}
			catch
			{
			}

			if ( enoughProperties == true )
			{
				if ( properties.Count >= 7 ) //need at least 7 to avoid error
				{
					//for forward compatibility, let old properties unonchanged...

					// 0 header
					if ( ((string) properties[0]) != "HD Virtual Sensor" )
					{
						if( firstRun == false )
						{
							MessageDlg dialog = new MessageDlg( SSMHDLanguage.SSMHDStrings.STR("Invalid virtual sensor file!"), MessageDlg.DlgType.Ok, true, ((BaseForm) Parent).ActualBounds );
							dialog.Text = SSMHDLanguage.SSMHDStrings.STR("Warning!");
							dialog.ShowDialog();
                        }
                        //don't overwrite connection info or go any further w/ improper file...
						return;
					}

					// 4 subnetID
                    // 3 deviceID
					SetupSensorSubnetSlashID( ((string) properties[4]) + "/" + ((string) properties[3]), false );
					_connectionInfo._speed = SSMHDLanguage.SSMHDStrings.STR("virtual");

					//5 layout option
					if ( ((string) properties[5]) == SSMHDLanguage.SSMHDStrings.STR("Diagnostic") )
						_virtualFileProperties._style = 0;
					else
						_virtualFileProperties._style = 1;

					//6 traffic flow
					int protocol;
					// A line 6 that is not a number gives flow 0, as one out of range does.
					if ( !int.TryParse( ((string) properties[6]), out protocol ) || protocol < 0 || protocol > 2 )
						protocol = 0;
					_virtualFileProperties._flow = protocol;

					//7 traffic speed
					try
					{
						// Index 7 exists only when there are 8 or more lines. With exactly 7, the
						// exception is caught and the speed defaults to 50.
						protocol = int.Parse( ((string) properties[7]) );
						if ( protocol < 0 )
							protocol = 50;
                    }
					catch
					{
						protocol = 50;
                    }
					_virtualFileProperties._aveSpeed = protocol;

					//8 traffic speed units
					if ( properties.Count > 8 )
					{
						if ( ((string) properties[8]) == "True" || ((string) properties[8]) == "true" )
						{
							_virtualFileProperties._aveSpeedUnits = 1;
						}
						else
						{
							_virtualFileProperties._aveSpeedUnits = 0;
						}
					}
					else
					{
						_virtualFileProperties._aveSpeedUnits = 0;
                    }
				}
            }
			else
			{
				BaseRegistry reg = new BaseRegistry( BaseGlobals.FullFramework );

				//get old registry properties...
				if ( reg.GetString( CurrentUser, SimulatorKey, "Diagnostic" ) == "true" )
					_virtualFileProperties._style = 0;
				else
					_virtualFileProperties._style = 1;

				// Short or unreadable files fall back to the registry values, with flow clamped to
				// 0..2 and a negative speed replaced by 50.
				int protocol = reg.GetInt( CurrentUser, SimulatorKey, "TrafficFlow" );
				if ( protocol < 0 || protocol > 2 )
					protocol = 0;
				_virtualFileProperties._flow = protocol;


				protocol = reg.GetInt( CurrentUser, SimulatorKey, "TrafficSpeed" );
				if ( protocol < 0 )
					protocol = 50;
				_virtualFileProperties._aveSpeed = protocol;

				//do this last...
				string aveSpeedUnits = reg.GetString( CurrentUser, SimulatorKey, "InKPH" );
				_virtualFileProperties._aveSpeedUnits = 0;
				if ( aveSpeedUnits == "true" || aveSpeedUnits == "True" )
				{
					_virtualFileProperties._aveSpeedUnits = 1;
				}
			}
		} //end RetrieveVirtualFileProperties

		public void SaveVirtualFileProperties()
		{
			System.Collections.ArrayList properties = new System.Collections.ArrayList();
			bool enoughProperties = false;
            StreamReader readFile = null;
			try
			{
				readFile = new StreamReader( HDDriver.VirtualSensorFile );
				string line = readFile.ReadLine();
				while( line != null )
				{
					properties.Add( line );
					line = readFile.ReadLine();
				}
				readFile.Close();

				if ( properties.Count > 5 )
					enoughProperties = true;
			}
			catch{ if ( readFile != null ) readFile.Close(); }

			bool gotName = false;
			if ( enoughProperties == true )
			{
				// Update the virtual file name
				try
				{
					// The file is rewritten in place, keeping every line except 5 to 8. Line 5 is
					// written in the localized wording, which RetrieveVirtualFileProperties
					// compares against STR("Diagnostic").
					StreamWriter writeFile = new StreamWriter( HDDriver.VirtualSensorFile, false );
					for( int index = 0; index < properties.Count; index++ )
					{
						if ( index == 5 ) //layout
						{
							if ( this._virtualFileProperties._style == 1 )
								writeFile.WriteLine( SSMHDLanguage.SSMHDStrings.STR( "Real Time Traffic" ) );
							else
								writeFile.WriteLine( SSMHDLanguage.SSMHDStrings.STR( "Diagnostic" ) );
						}
						else if ( index == 6 ) //traffic flow
						{
							switch( _virtualFileProperties._flow )
							{
								case 0:
									writeFile.WriteLine( 0 );
									break;
								case 1:
									writeFile.WriteLine( 1 );
									break;
								case 2:
									writeFile.WriteLine( 2 );
									break;
								default:
									writeFile.WriteLine( 0 );
									break;
							}
						}
						else if ( index == 7 ) //traffic speed
						{
							//update traffic speed (mph indicator below)
							writeFile.WriteLine( this._virtualFileProperties._aveSpeed );
						}
						else if ( index == 8 ) //speed units (maybe...)
						{
							string legacyLine = "";
							// A non-boolean line 8 comes from an older layout. The units line is
							// inserted and the old line is kept after it, so that file grows by
							// one line.
							if ( ( (string) properties[8] ) != "true" && ( (string) properties[8] ) != "True" && ( (string) properties[8] ) != "False" && ( (string) properties[8] ) != "false" )
							{
								legacyLine = (string) properties[8];
							}

							if ( this._virtualFileProperties._aveSpeedUnits == 1 )
								writeFile.WriteLine( "true" );
							else
								writeFile.WriteLine( "false" );
							
							if ( legacyLine != "" )
								writeFile.WriteLine( legacyLine );
						}
						else
						{
							//everything else is the same...
							writeFile.WriteLine( properties[index] ); //write old info
						}
					} //end for(each property line in virtual file)
					writeFile.Close();
					if ( properties.Count > 0 )
						gotName = true;
				}
				catch
				{
				}
			} //end if we have enough properties to stash bandwidth and layout...

			//for old virtual files as is...
			if ( gotName == false )
			{
				BaseRegistry reg = new BaseRegistry( BaseGlobals.FullFramework );

				string trueOrFalse = "false";
				if ( this._virtualFileProperties._style == 0 )
					trueOrFalse = "true";

				//set old registry settings...
				reg.SetString( CurrentUser, SimulatorKey, "Diagnostic", trueOrFalse );

				int protocol = this._virtualFileProperties._flow;
				if ( protocol < 0 || protocol > 2 )
					protocol = 0;
				reg.SetInt( CurrentUser, SimulatorKey, "TrafficFlow", protocol );
				
				
				reg.SetInt( CurrentUser, SimulatorKey, "TrafficSpeed",  this._virtualFileProperties._aveSpeed );

				trueOrFalse = "false";
				if ( this._virtualFileProperties._aveSpeedUnits == 1 )
					trueOrFalse = "true";
				reg.SetString( CurrentUser, SimulatorKey, "InKPH", trueOrFalse );
			}
		} //end SaveVirtualFileProperties method

		private void VirtualFilePropertiesChanged( VirtualFileProperties props )
		{
			this._virtualFileProperties = props;
		}

		private void VirtualSensorFilenameChangeHandler( Object sender, EventArgs e )
		{
			if ( sender == _connectMenuPanel )
			{
				this.RetrieveVirtualFileProperties( false );
				_connectMenuPanel.VirtualFilePropsStruct = _virtualFileProperties;

				//most recent virtual file may have a subnet/id different than currently stored in registry...
				_connectMenuPanel.LoadControls( CommType.virt );
			}

		} //end VirtualSensorFilenameChangeHandler method

		private void SetupSensorSubnetSlashID( String value, bool fromRegistry )
		{
			//no value, both subnet and id are 0
			if( value == "" )
			{
				if ( fromRegistry == true )
				{
					_connectMenuPanel.DestNet = 0;
					_connectMenuPanel.DestID = 0;
				}
				_connectionInfo._deviceId = "000/00000";
				return;
			}
			else if( value.IndexOf( "65535" ) >= 0 )
			{
				//remaining funky value, both IP and ID are max value (bug before 2.25.3.5, easier to deal with this here then changing behavior...)
				if ( fromRegistry == true )
				{
					_connectMenuPanel.DestNet = 255;
					_connectMenuPanel.DestID = 65535;
				}
				_connectionInfo._deviceId = "255/65535";
				return;
			}
			//else for all the rest...

			_connectionInfo._deviceId = value;
			value = value.Replace( " ", "" ); //fake trimming...

			string[] parts = value.Split( new Char[] { '/' } );
			if ( ( fromRegistry == true ) && ( parts != null ) && ( parts.Length == 2 ) )
			{
				try
				{
					// The panel address is taken only from registry input in "net/id" form.
					// Example: "007/00042" gives net 7 and ID 42, while values out of byte or
					// ushort range fall back to 000/00000.
					_connectMenuPanel.DestNet = Convert.ToByte( parts[0], 10 );
					_connectMenuPanel.DestID = Convert.ToUInt16( parts[1], 10 );
				}
				catch
				{
					//can't decipher string from registry/file
					_connectionInfo._deviceId = "000/00000";
					_connectMenuPanel.DestNet = 0;
					_connectMenuPanel.DestID = 0;
				}
			} //end if(decipherable device id)

		} //end SetupSensorSubnetSlashID method

	} //end CommJob class

} //end namespace
